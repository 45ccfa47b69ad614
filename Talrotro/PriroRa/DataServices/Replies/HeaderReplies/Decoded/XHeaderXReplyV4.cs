/*
 * Appends indicative bid and ask prices and yields, an int of flags and two AT trade prices after
 * the V3 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
	internal class XHeaderXReplyV4 : XHeaderXReplyV3
	{
		private double price_bid_indicative;
		private double yield_bid_indicative;

		private double price_ask_indicative;
		private double yield_ask_indicative;
		private int LSE_flags;
    private double price_AT_trade;
    private double price_AT_trade_tdy;

		
		public XHeaderXReplyV4()
		{
		}

		public override int GetSize()
		{
			// Counts the int as 4 and each of the three double pairs as 2*8, so it adds 52; on top
			// of V3's 92, the total is 144.
			return ( base.GetSize() + 4 + (2*8) + (2*8) + (2*8) );
		}


		public override void Serialize(NetworkOrderWriter writer)
		{
      base.Serialize(writer);
      // Order is bid price, bid yield, ask price, ask yield, and a reader of this version expects
      // that pairing.
      writer.Write(price_bid_indicative);
      writer.Write(yield_bid_indicative);
      writer.Write(price_ask_indicative);
      writer.Write(yield_ask_indicative);
			// The int flags sit between the indicative yields and the AT trade prices, so the two
			// doubles after it start 4 bytes later than in a layout of doubles only.
			writer.Write(LSE_flags);
      writer.Write(price_AT_trade);
      writer.Write(price_AT_trade_tdy);
		}

    public int Lse_flags
    {
      get 
      { 
        return (LSE_flags); 
      }
      set 
      { 
        LSE_flags = value; 
      }
    }
	public double Price_AT_trade
    {
      get 
      { 
        return (price_AT_trade); 
      }
      set 
      { 
        price_AT_trade = value; 
      }
    }
	public double Price_AT_trade_tdy
    {
      get 
      { 
        return (price_AT_trade_tdy); 
      }
      set 
      { 
        price_AT_trade_tdy = value; 
      }
    }
	public double Price_bid_indicative
    {
      get 
      { 
        return (price_bid_indicative); 
      }
      set 
      { 
        price_bid_indicative = value; 
      }
    }
	public double Yield_bid_indicative
    {
      get 
      { 
        return (yield_bid_indicative); 
      }
      set 
      { 
        yield_bid_indicative = value; 
      }
    }
	public double Price_ask_indicative
    {
      get 
      { 
        return (price_ask_indicative); 
      }
      set 
      { 
        price_ask_indicative = value; 
      }
    }
	public double Yield_ask_indicative
    {
      get 
      { 
        return (yield_ask_indicative); 
      }
      set 
      { 
        yield_ask_indicative = value; 
      }
    }
	}
}
