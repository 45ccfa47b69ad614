/*
 * Appends one int, use_prev_close_prior_to_open, after the V4 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
	internal class XHeaderXReplyV5 : XHeaderXReplyV4
	{
		private int use_prev_close_prior_to_open;
		
		public XHeaderXReplyV5()
		{
		}

		public override int GetSize()
		{
			// Adds 4 for the int, taking the running size from 144 to 148.
			return (base.GetSize() + 4);
		}


		public override void Serialize(NetworkOrderWriter writer)
		{
      base.Serialize(writer);			
			// Written last, after every V4 field.
			writer.Write(use_prev_close_prior_to_open);
		}
		
		public int Use_prev_close_prior_to_open
    {
		  get 
		  { 
			return (use_prev_close_prior_to_open); 
		  }
		  set 
		  { 
			use_prev_close_prior_to_open = value; 
		  }
		}

	}
}
