/*
 * Adds adjusted and pdef previous prices, two earlier closes, exchange codes, firm statuses,
 * padding and a 64-bit total volume after the V9 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
  internal class XHeaderXReplyV10 : XHeaderXReplyV9
  {
    /* Added new data fields for v10 of the reply header. */
    private double yest_price_last_adjusted = FloatConv.BBValMissing;
    /// <summary>
    /// Unlike its neighbours, this starts at 0, not the missing marker, until it is set through
    /// Yest_Price_Last_Pdfe.
    /// </summary>
    private double yest_price_last_pdef;
    private double day1_close = FloatConv.BBValMissing;
    private double day2_close = FloatConv.BBValMissing;
    private byte bid_exchange_code = FloatConv.BBValMissingByte;

    private byte ask_exchange_code = FloatConv.BBValMissingByte;
    private byte last_exchange_code = FloatConv.BBValMissingByte;
    private byte bid_firm_status = FloatConv.BBValMissingByte;
    private byte ask_firm_status = FloatConv.BBValMissingByte;
    private byte[] exchange_code_padding = FloatConv.BBValMissingByteArr;
    private ulong volume_total_64;

    public XHeaderXReplyV10()
    {
    }

    /// <summary>
    /// Adds 48 to V9's size; summed through the chain, that is 68+24+52+4+16+16+4+4+48 = 236.
    /// </summary>
    public override int GetSize()
    {
      return (base.GetSize() + 48);
    }

    public override void Serialize(NetworkOrderWriter writer)
    {
       base.Serialize(writer);
      // The pdef value is written before the adjusted one, the reverse of declaration order. The
      // write order, not the declaration order, defines the layout.
      writer.Write(yest_price_last_pdef);
      writer.Write(yest_price_last_adjusted);
      writer.Write(day1_close);
      writer.Write(day2_close);
      writer.Write(bid_exchange_code);
      writer.Write(ask_exchange_code);
      writer.Write(last_exchange_code);
      writer.Write(bid_firm_status);
      writer.Write(ask_firm_status);
      writer.Write(exchange_code_padding);
      writer.Write(volume_total_64);
    }

    public double Yest_Price_Last_Pdfe
    {
      get
      {
        return (this.yest_price_last_pdef);
      }
      set
      {
        this.yest_price_last_pdef = value;
      }
    }
            
    public ulong Volume_Total_64
    {
      get
      {
        return (this.volume_total_64);
      }
      set
      {
        this.volume_total_64 = value;
      }
    }
  }
}
