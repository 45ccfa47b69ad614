/*
 * Appends one int, cash_div_adjustment_intraday, after the V8 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
  internal class XHeaderXReplyV9 : XHeaderXReplyV8
  {
    private int cash_div_adjustment_intraday;

    public XHeaderXReplyV9()
    {
    }
    public override int GetSize()
    {
      // Adds 4 for the int, bringing the total from 184 to 188; V10 builds on this value.
      return (base.GetSize() + 4);
    }

    public override void Serialize(NetworkOrderWriter writer)
    {
      base.Serialize(writer);
      // Written after the base call, so it follows weather_ssflag directly.
      writer.Write(cash_div_adjustment_intraday);
    }

    public int Cash_div_adjustment_intraday
    {
      get 
      { 
        return (cash_div_adjustment_intraday); 
      }
      set 
      { 
        cash_div_adjustment_intraday = value; 
      }
    }
  }
}
