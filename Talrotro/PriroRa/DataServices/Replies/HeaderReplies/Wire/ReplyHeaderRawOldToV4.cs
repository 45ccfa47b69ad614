/*
 * Reads and writes a chain of versioned reply headers, where each newer class extends an older one
 * and appends its own fields after those of its base. Every Serialize and Deserialize override
 * calls the base method first, so the byte layout is the base header followed by each version's
 * additions in inheritance order: ReplyHeaderRaw, then V2, V3 and V4. Writing goes through
 * NetworkOrderWriter, with double fields narrowed to 4-byte floats. Reading goes through
 * HostOrderReader, with each 4-byte float converted by FloatConv.NetworkToHostFloat and passed
 * through FloatConv.bRound6. Each Deserialize adds the bytes it consumed to the shared
 * deserialized_byte_count.
 */
using System;

using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire
{
    /// <summary>
    /// Version 0 raw reply header.
    /// </summary>
    internal class ReplyHeaderRawOld : ReplyHeaderBase
    {
        #region Constructors

        /// <summary>
        /// Allocates the filler array at FILLER_ARR_SIZE_OLD ints, so Serialize has an array to
        /// write even on an instance that was never deserialized.
        /// </summary>
        public ReplyHeaderRawOld(eREPLY_XHEADERX_STATUSES status, int version)
            : base(status, version)
        {
            filler = new int[FILLER_ARR_SIZE_OLD];
        }
        #endregion
        #region Serialize / Deserialize methods

        public override void Serialize(NetworkOrderWriter writer)
        {
            // The base fields go first; everything below is written after them.
            base.Serialize(writer);

            // Each price and yield is cast from double to float, so it takes 4 bytes and keeps
            // only the precision a float holds.
            writer.Write((float)this.last_set_t_price_open);
            writer.Write((float)this.last_set_t_price_high);
            writer.Write((float)this.last_set_t_price_low);
            writer.Write((float)this.last_set_t_price_last);
            writer.Write((float)this.last_set_t_price_bid);
            writer.Write((float)this.last_set_t_price_ask);
            writer.Write((float)this.last_set_t_bid_yield);
            writer.Write((float)this.last_set_t_ask_yield);
            writer.Write(this.last_set_t_volume_total);
            writer.Write(this.last_set_t_ticks_total);
            writer.Write(this.last_set_t_size_bid);
            writer.Write(this.last_set_t_size_ask);
            writer.Write(this.last_set_t_date);
            // The filler block sits between last_set_t_date and rt_pcs, so its length shifts the
            // position of every field after it.
            writer.Write(this.filler);


            writer.Write(this.rt_pcs);
            writer.Write(this.dbday);
            writer.Write(this.date);

        }

        public override void Deserialize(HostOrderReader reader)
        {
            base.Deserialize(reader);

            // Reads the filler ints, the 4 rt_pcs bytes, dbday and date in that order, starting
            // where the base header's read stopped.
            filler = new int[FILLER_ARR_SIZE_OLD];
            for (int i = 0; i < FILLER_ARR_SIZE_OLD; ++i)
            {
                filler[i] = reader.ReadInt32();
            }
            rt_pcs = new byte[4];
            rt_pcs = reader.ReadBytes(4);
            dbday = reader.ReadInt32();
            date = reader.ReadInt32();
            // 44 bytes consumed here: 8 filler ints at 4 bytes each is 32, plus 4 rt_pcs bytes,
            // plus 4 each for dbday and date.
            deserialized_byte_count += 44;
        
        }
        #endregion
        /// <summary>
        /// Count of ints in the filler block; changing it changes both the allocated array and the
        /// number of ints Deserialize consumes.
        /// </summary>
        private const int FILLER_ARR_SIZE_OLD = 8;


    }

    /// <summary>
    /// /ReplyHeaderRawV2 version 1, includes: yield fields, size, api_flags, earlier_date, earlier_volume_total, earlier_ticks_total fields 
    /// </summary>
    internal class ReplyHeaderRawV2 : ReplyHeaderRaw
    {

        #region Constructors

        public ReplyHeaderRawV2(eREPLY_XHEADERX_STATUSES status, int version) : base(status, version) { }
        #endregion
        #region Serialize / Deserialize methods

        public override void Serialize(NetworkOrderWriter writer)
        {
            base.Serialize(writer);

            // The write order must match the reads in Deserialize: the five ints first, then the
            // seven yields as floats.
            writer.Write(size);
            writer.Write(api_flags);
            writer.Write(earlier_date);
            writer.Write(earlier_volume_total);
            writer.Write(earlier_ticks_total);

            writer.Write((float)this.yield_set_t_yield_open);
            writer.Write((float)this.yield_set_t_yield_high);
            writer.Write((float)this.yield_set_t_yield_low);
            writer.Write((float)this.yield_set_t_yield_last);
            writer.Write((float)this.yield_set_t_yield_bid);
            writer.Write((float)this.yield_set_t_yield_ask);
            writer.Write((float)this.yield_set_t_yest_yield_last);

        }

        public override void Deserialize(HostOrderReader reader)
        {
            // The base header is read first, so the reader is already positioned at size when this
            // method's reads begin.
            base.Deserialize(reader);
            this.size = reader.ReadInt32();
            this.api_flags = reader.ReadInt32();
            this.earlier_date = reader.ReadInt32();
            this.earlier_volume_total = reader.ReadInt32();
            this.earlier_ticks_total = reader.ReadInt32();
            // Each yield is read as 4 raw bytes, converted by FloatConv.NetworkToHostFloat, then
            // passed through FloatConv.bRound6 before being stored as a double.
            this.yield_set_t_yield_open = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.yield_set_t_yield_high = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.yield_set_t_yield_low = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.yield_set_t_yield_last = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));

            this.yield_set_t_yield_bid = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.yield_set_t_yield_ask = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.yield_set_t_yest_yield_last = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            // 48 bytes consumed here: five ints at 4 bytes each is 20, plus seven 4-byte floats is
            // 28.
            this.deserialized_byte_count += 48;
        }
        #endregion
        #region Members
        private double yield_set_t_yield_open;
        private double yield_set_t_yield_high;
        private double yield_set_t_yield_low;
        private double yield_set_t_yield_last;

        private double yield_set_t_yield_bid;
        private double yield_set_t_yield_ask;
        private double yield_set_t_yest_yield_last;
        private int size;
        private int api_flags;
        private int earlier_date;
        private int earlier_volume_total;
        private int earlier_ticks_total;
        #endregion
        #region Properties

        public double Yield_open
        {
            get { return this.yield_set_t_yield_open; }
        }

        public double Yield_high
        {
            get { return this.yield_set_t_yield_high; }
        }

        public double Yield_low
        {
            get { return this.yield_set_t_yield_low; }
        }

        public double Yield_last
        {
            get { return this.yield_set_t_yield_last; }
        }

        public double Yield_bid
        {
            get { return this.yield_set_t_yield_bid; }
        }

        public double Yield_ask
        {
            get { return this.yield_set_t_yield_ask; }
        }

        /// <summary>
        /// Unlike the other yields, this value has a setter, so callers can replace the
        /// deserialized value, and Serialize writes whatever was set last.
        /// </summary>
        public double Yest_yield_last
        {
            get { return this.yield_set_t_yest_yield_last; }
            set { this.yield_set_t_yest_yield_last = value; }
        }

        public int Size
        {
            get { return this.size; }
        }

        public int Api_flags
        {
            get { return this.api_flags; }
        }

        /// <summary>
        /// Writable like Yest_yield_last; a value set here is what Serialize writes in the third
        /// int slot after the base header.
        /// </summary>
        public int Earlier_date
        {
            get { return this.earlier_date; }
            set { this.earlier_date = value; }
        }

        public int Earlier_volume_total
        {
            get { return this.earlier_volume_total; }
        }

        public int Earlier_ticks_total
        {
            get { return this.earlier_ticks_total; }
        }

        #endregion

    }

    /// <summary>
    /// ReplyHeaderRawV3 version 2 , includes: price_mid
    /// </summary>
    internal class ReplyHeaderRawV3 : ReplyHeaderRawV2
    {

        #region Constructors

        public ReplyHeaderRawV3(eREPLY_XHEADERX_STATUSES status, int version) : base(status, version) { }
        #endregion
        #region Serialize / Deserialize methods

        public override void Serialize(NetworkOrderWriter writer)
        {
            base.Serialize(writer);
            // price_mid follows all V2 fields, so a V3 header is a V2 header with 4 more bytes at
            // the end.
            writer.Write((float)this.price_mid);
        }

        public override void Deserialize(HostOrderReader reader)
        {
            base.Deserialize(reader);
            this.price_mid = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            // 4 bytes for the single float, keeping the running count in step with the reader
            // position.
            this.deserialized_byte_count += 4;
        }
        #endregion
        #region Members
        private double price_mid;
        #endregion
        #region Properties
        public double Price_mid
        {
            get { return this.price_mid; }
        }
        #endregion

    }

    /// <summary>
    /// reply version 3 , includes: price_AT_trade, last_trade
    /// </summary>
    internal class ReplyHeaderRawV4 : ReplyHeaderRawV3
    {

        #region Constructors


        public ReplyHeaderRawV4(eREPLY_XHEADERX_STATUSES status, int version) : base(status, version) { }
        #endregion
        #region Serialize / Deserialize methods

        public override void Serialize(NetworkOrderWriter writer)
        {
            base.Serialize(writer);
            // Appended after price_mid; the order price_AT_trade then last_trade must match the
            // reads in Deserialize.
            writer.Write((float)this.price_AT_trade);
            writer.Write((float)this.last_trade);
        }

        public override void Deserialize(HostOrderReader reader)
        {
            base.Deserialize(reader);
            this.price_AT_trade = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            this.last_trade = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
            // 8 bytes for the two floats, so the V2, V3 and V4 additions total 48 + 4 + 8 = 60
            // bytes beyond what ReplyHeaderRaw reads.
            this.deserialized_byte_count += 8;
        }
        #endregion
        #region Members
        private double price_AT_trade;
        private double last_trade;
        #endregion
        #region Properties
        public double Price_AT_trade
        {
            get { return this.price_AT_trade; }
        }
        
        public double Last_trade
        {
            get { return this.last_trade; }
        }
        #endregion

    }
}
