/*
 * Appends a last trade price and its _tdy pair after the V5 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
	internal class XHeaderXReplyV6 : XHeaderXReplyV5
	{
		private double last_trade;
		private double last_trade_tdy;

		public XHeaderXReplyV6()
		{
		}

		public override int GetSize()
		{
			// Two doubles add 16, so this version totals 148 + 16 = 164.
			return (base.GetSize() + 16);
		}

		public override void Serialize(NetworkOrderWriter writer)
		{
      base.Serialize(writer);			
			// last_trade goes before last_trade_tdy; swapping them would swap the values a reader
			// sees.
			writer.Write(last_trade);
			writer.Write(last_trade_tdy);
		}

		public double Last_trade
		{
		  get 
		  { 
			return (last_trade); 
		  }
		  set 
		  { 
			last_trade = value; 
		  }
		}

		public double Last_trade_tdy
		{
		  get 
		  { 
			return (last_trade_tdy); 
		  }
		  set 
		  { 
			  last_trade_tdy = value; 
		  }
		}
	}
}
