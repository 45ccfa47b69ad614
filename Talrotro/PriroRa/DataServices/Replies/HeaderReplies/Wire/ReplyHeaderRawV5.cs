/*
 * Extends the V4 raw reply header with a further block of fields, which are read and written after
 * everything the base class handles. Deserialize reads four prices as network-order floats rounded
 * by bRound6, then five single-byte codes, three padding bytes and an unsigned 64-bit volume.
 * Serialize writes the same fields in the same order, so the two methods must change together.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire
{
    class ReplyHeaderRawV5 : ReplyHeaderRawV4
    {
        private double yest_price_last_pdef = 0, yest_price_last_adjusted = 0, day1_close = 0, day2_close = 0;
        private byte bid_exchange_code = 0, ask_exchange_code = 0, last_exchange_code = 0, bid_firm_status = 0,
            ask_firm_status = 0;
        private byte[] exchange_code_padding;

        private ulong volume_total_64 = 0;
        
        //3 extra bytes, dynamically allocated

        public ReplyHeaderRawV5(eREPLY_XHEADERX_STATUSES status, int version)
            : base(status, version)
        {

        }
        
        public override void Serialize(NetworkOrderWriter writer)
        {
            //serialize all the fields from the base ...
            base.Serialize(writer);

            // Doubles are narrowed to floats so that each price takes the same 4 bytes that
            // Deserialize reads back.
            writer.Write((float)this.yest_price_last_pdef);
            writer.Write((float)this.yest_price_last_adjusted);
            writer.Write((float)this.day1_close);
            writer.Write((float)this.day2_close);
            writer.Write(this.bid_exchange_code);
            writer.Write(this.ask_exchange_code);
            writer.Write(this.last_exchange_code);
            writer.Write(this.bid_firm_status);
            writer.Write(this.ask_firm_status);
            writer.Write(this.exchange_code_padding);
            writer.Write(this.volume_total_64);
        }

        public override void Deserialize(HostOrderReader reader)
        {
            //deserialize all the fields from the base ...
            base.Deserialize(reader);

            this.yest_price_last_pdef = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            // Only this first price is scaled, and only when Scale is neither 0 nor the
            // missing-value marker; for example, a raw 12.5 with a Scale of 0.01 becomes 0.125.
            if (this.Scale != 0 && this.Scale != FloatConv.BBValMissing)
            {
                this.yest_price_last_pdef *= this.Scale;
            }
            this.yest_price_last_adjusted = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.day1_close = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.day2_close = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));

            this.bid_exchange_code = reader.ReadByte();
            this.ask_exchange_code = reader.ReadByte();
            this.last_exchange_code = reader.ReadByte();
            this.bid_firm_status = reader.ReadByte();
            this.ask_firm_status = reader.ReadByte();
            this.exchange_code_padding = new byte[3];
            this.exchange_code_padding = reader.ReadBytes(3);

            this.volume_total_64 = reader.ReadUInt64();

            // Four 4-byte floats, five code bytes, three padding bytes and 8 volume bytes make up
            // the 32 bytes added to the running total that subclasses extend.
            this.deserialized_byte_count += 32;
        }

        /// <summary>
        /// Returns the first price as scaled during Deserialize.
        /// </summary>
        public double Yest_Price_Last_Pdfe
        {
            get { return yest_price_last_pdef; }
        }
        public ulong Volume_Total_64
        {
            get { return volume_total_64; }
        }

    }
}
