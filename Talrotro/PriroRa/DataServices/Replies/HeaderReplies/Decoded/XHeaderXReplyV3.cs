/*
 * Appends the previous yield last, the mid price and its _tdy pair after the V2 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
	internal class XHeaderXReplyV3 : XHeaderXReplyV2
	{
		private double yest_yield_last;
		
		private double price_mid;

		private double price_mid_tdy;

		public XHeaderXReplyV3()
		{
		}

		public override void Serialize(NetworkOrderWriter writer)
		{
      // Base fields go out first, then these three doubles in this order.
      base.Serialize(writer);
			writer.Write(yest_yield_last);
			writer.Write(price_mid);
			writer.Write(price_mid_tdy);

		}

		public override int GetSize()
		{
			// Three doubles at 8 bytes each give 24, so with the base 68 this version totals 92.
			return (base.GetSize() + 24);
		}

    public double Yest_yield_last
    {
      get 
      { 
        return (yest_yield_last); 
      }
      set 
      { 
        yest_yield_last = value; 
      }
    }

    public double Price_mid 
    {
      get 
      { 
        return (price_mid); 
      }
      set 
      { 
        price_mid = value; 
      }
    }

    public double Price_mid_tdy 
	{
      get 
      { 
        return (price_mid_tdy); 
      }
      set 
      { 
        price_mid_tdy = value; 
      }
    }
	}
}
