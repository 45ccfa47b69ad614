/*
 * Extends the V5 header with one equity turnover value. It is read after all V5 fields as a
 * network-order 4-byte float rounded by bRound6, written back as a float in the same position, and
 * counted as 4 more deserialized bytes.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire
{
    class ReplyHeaderRawV6 : ReplyHeaderRawV5
    {
        private double equity_turnover;

        public ReplyHeaderRawV6(eREPLY_XHEADERX_STATUSES status, int version)
            : base(status, version)
        {

        }

        public override void Serialize(NetworkOrderWriter writer)
        {
            //serialize all the fields from the base ...
            base.Serialize(writer);

            writer.Write((float)this.equity_turnover);
        }

        public override void Deserialize(HostOrderReader reader)
        {
            //deserialize all the fields from the base ...
            base.Deserialize(reader);

            // Unlike the first V5 price, this value is not multiplied by Scale.
            this.equity_turnover = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));

            this.deserialized_byte_count += 4;
        }

        public double Equity_Turnover
        {
            get { return equity_turnover; }
        }
    }
}
