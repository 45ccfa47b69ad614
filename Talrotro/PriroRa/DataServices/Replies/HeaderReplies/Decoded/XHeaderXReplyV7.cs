/*
 * Appends vwap and vwap_tdy as two doubles after the V6 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
  internal class XHeaderXReplyV7 : XHeaderXReplyV6
  {
    /* Added new data fields for v7 of the reply header. */
    private double vwap;
    private double vwap_tdy; 

    public XHeaderXReplyV7()
    {
    }

    public override int GetSize()
    {
      // Two doubles add 16, giving 164 + 16 = 180 for this version.
      return (base.GetSize() + 16);
    }

    public override void Serialize(NetworkOrderWriter writer)
    {
      base.Serialize(writer);
      // Since the base call runs first, these come right after V6's last_trade_tdy, with vwap
      // before vwap_tdy.
      writer.Write(vwap);
      writer.Write(vwap_tdy);
    }

	public double Vwap
    {
      get 
      { 
        return (this.vwap); 
      }
      set 
      { 
        vwap = value; 
      }
    }

	public double Vwap_tdy
    {
      get 
      { 
        return (this.vwap_tdy); 
      }
      set 
      { 
        this.vwap_tdy = value; 
      }
    }
  }
}
