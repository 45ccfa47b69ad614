/*
 * Decodes one raw reply header into price, quote, yield, size, volume and tick fields, each with a
 * "today" (_tdy) twin, and exposes them through read-only properties. The constructor copies the
 * base fields and then calls bb_decode_headerx, which picks a path from raw_header.Version. Below
 * 2, the old layout is decoded by bb_decode_header, and the plain values come from the raw
 * header's Last_* fields. From 2 up, the header is first rewritten into a ReplyHeaderRawOld by
 * GetOldRawHeader and decoded by the same routine; API flag bits then decide which today values
 * survive and fill a version-gated XHeaderX extension. Decoding writes swapped dates back into the
 * caller's raw header and, on the newer path, briefly forces and then restores its flag arrays;
 * Serialize writes the result in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Factory;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
    /// <summary>
    /// Every field is set during construction and only read afterwards, so one instance holds
    /// exactly one decode, and Serialize can be called repeatedly with the same output.
    /// </summary>
    internal sealed class ReplyHeaderX
    {
        /// <summary>
        /// Copied unchanged from the raw header and written first by Serialize as an int. Decoding
        /// still runs when it is negative; bb_decode_header then returns only zeros, a null rt_pcs
        /// and an empty key.
        /// </summary>
        public readonly Enums.eREPLY_XHEADERX_STATUSES Status;
        #region Fields
        /// <summary>
        /// Most values come in plain/_tdy pairs. In the version-below-2 path, _tdy is the decoded
        /// value and the plain one comes from the raw Last_* field. From version 2, both start from
        /// the same decoded value, and API flag bits may then set the _tdy copy, or for indicative
        /// quotes both copies, to a FloatConv missing value.
        /// </summary>
        private double price_open;
        private double price_open_tdy;
        private double price_high;
        private double price_high_tdy;
        private double price_low;
        private double price_low_tdy;
        private double price_last;
        private double price_last_tdy;
        private double price_settle;
        private double price_bid;
        private double price_bid_tdy;
        private double price_ask;
        private double price_ask_tdy;
        private double yield_bid;
        private double yield_bid_tdy;
        private double yield_ask;
        private double yield_ask_tdy;
        private double limit_up;
        private double limit_down;
        private double open_interest;
        private double yest_price_last;
        /// <summary>
        /// Multiplier applied to raw prices, yields, trade and mid values. For example, a raw price
        /// of 12345 with scale 0.01 becomes 123.45.
        /// </summary>
        private double scale;
        private int time_last;
        private int exchange_last;
        private int tick_direction;
        private int size_bid;
        private int size_bid_tdy;
        private int size_ask;
        private int size_ask_tdy;
        private int condition_bid;
        private int condition_ask;
        private int condition_last;
        private int condition_market;
        private int monitorable;
        private int volume_total;
        private int volume_total_tdy;
        /// <summary>
        /// Assigned only in the version 10 and above branch of bb_decode_headerx_small. In every
        /// other case it keeps its default of 0 rather than a missing value.
        /// </summary>
        private UInt64 volume_total_tdy_64;
        private int ticks_total;
        private int ticks_total_tdy;
        private int time_start;
        private int time_end;
        /// <summary>
        /// Taken from the decoded header, so it is null when bb_decode_header returned early for a
        /// negative status.
        /// </summary>
        private byte[] rt_pcs;
        private int format;
        /// <summary>
        /// Fixed at 32 bytes and filled with CopyTo, so a source key longer than 32 bytes throws
        /// ArgumentException; a shorter one leaves the trailing bytes at zero.
        /// </summary>
        private byte[] sec_key = new byte[32];
        private int date;
        private int date_tdy;

        /// <summary>
        /// Stays null on the version-below-2 path. Otherwise it is built at the factory's maximum
        /// version with its Version lowered to the header's, which drives both the property gates
        /// and the extra block that Serialize writes.
        /// </summary>
        private XHeaderXReplyBase _xheaderx;
        #endregion

        #region
        /// <summary>
        /// Trailer values written after any extension: dummy stays 0, future_use takes four filler
        /// words plus a zero, and extra_size takes the extension's size or 0.
        /// </summary>
        private int dummy;
        private int[] future_use = new int[5];
        private int extra_size;

        #endregion

        #region Constructors
        /// <summary>
        /// raw_header must be non-null; its Status, plain fields and Sec_key are read before any
        /// decoding.
        /// </summary>
        public ReplyHeaderX(ReplyHeaderBase raw_header)
        {
            Status = raw_header.Status;
            this.price_open  = raw_header.Price_open;
            this.price_high  = raw_header.Price_high;
            this.price_low   = raw_header.Price_low;
            this.price_last  = raw_header.Price_last;
            this.price_bid   = raw_header.Price_bid;
            this.price_ask   = raw_header.Price_ask;
            this.limit_up    = raw_header.Limit_up;
            this.limit_down  = raw_header.Limit_down;
            this.open_interest = raw_header.Open_interest;
            this.yest_price_last = raw_header.Yest_price_last;
            this.scale           = raw_header.Scale;
            this.time_last       = raw_header.Time_last;
            this.time_start      = raw_header.Time_start;
            this.time_end        = raw_header.Time_end;
            this.rt_pcs          = raw_header.Rt_pcs;
            this.format   	     = raw_header.Format;
            // Sec_key must hold at most 32 bytes, or CopyTo throws.
            raw_header.Sec_key.CopyTo(sec_key, 0);
            this.date = raw_header.Date;
            this.volume_total = raw_header.Volume_total;
            this.ticks_total = raw_header.Ticks_total;

            // Runs after the plain copies above, so its decoded and scaled values replace almost
            // all of them; Status is the main field kept as copied.
            bb_decode_headerx(raw_header);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes the fields in declaration-like order, then the optional extension, then dummy,
        /// extra_size and future_use. A reader must consume the same order. The extension block
        /// appears only when _xheaderx is set, so output from the two decode paths differs in
        /// length, and extra_size reports that extension's size.
        /// </summary>
        public void Serialize(NetworkOrderWriter writer)
        {
            writer.Write((int)Status);
            writer.Write(price_open);
            writer.Write(price_open_tdy);
            writer.Write(price_high);
            writer.Write(price_high_tdy);
            writer.Write(price_low);
            writer.Write(price_low_tdy);
            writer.Write(price_last);
            writer.Write(price_last_tdy);
            writer.Write(price_settle);
            writer.Write(price_bid);
            writer.Write(price_bid_tdy);
            writer.Write(price_ask);
            writer.Write(price_ask_tdy);
            writer.Write(yield_bid);
            writer.Write(yield_bid_tdy);
            writer.Write(yield_ask);
            writer.Write(yield_ask_tdy);
            writer.Write(limit_up);
            writer.Write(limit_down);
            writer.Write(open_interest);
            writer.Write(yest_price_last);
            writer.Write(scale);
            writer.Write(time_last);
            writer.Write(exchange_last);
            writer.Write(tick_direction);
            writer.Write(size_bid);
            writer.Write(size_bid_tdy);
            writer.Write(size_ask);
            writer.Write(size_ask_tdy);
            writer.Write(condition_bid);
            writer.Write(condition_ask);
            writer.Write(condition_last);
            writer.Write(condition_market);
            writer.Write(monitorable);
            writer.Write(volume_total);
            writer.Write(volume_total_tdy);
            writer.Write(ticks_total);
            writer.Write(ticks_total_tdy);
            writer.Write(time_start);
            writer.Write(time_end);
            writer.Write(rt_pcs);
            writer.Write(format);
            writer.Write(sec_key);
            writer.Write(date);
            writer.Write(date_tdy);

            // Absent for headers decoded by the version-below-2 path, where _xheaderx is null and
            // extra_size is 0.
            if(_xheaderx != null)
            {
                _xheaderx.Serialize(writer);
            }

            // Written after the extension so that the trailer keeps the same relative order in
            // both layouts.
            writer.Write(dummy);
            writer.Write(extra_size);
            writer.Write(future_use);
        }
        #endregion

        #region Properties
        //For DataServices API.
        public double Price_open
        {
            get{return price_open;}
        }
        public double Price_open_tdy
        {
            get { return price_open_tdy; }
        }
        public double Price_high
        {
            get { return price_high; }
        }
        public double Price_high_tdy
        {
            get { return price_high_tdy; }
        }
        public double Price_low
        {
            get { return price_low; }
        }
        public double Price_low_tdy
        {
            get { return price_low_tdy; }
        }
        public double Price_last
        {
            get { return price_last; }
        }
        public double Price_last_tdy
        {
            get { return price_last_tdy; }
        }
        public double Price_settle
        {
            get { return price_settle; }
        }
        public double Price_bid
        {
            get { return price_bid; }
        }
        public double Price_bid_tdy
        {
            get { return price_bid_tdy; }
        }
        public double Price_ask
        {
            get { return price_ask; }
        }
        public double Price_ask_tdy
        {
            get { return price_ask_tdy; }
        }
        public double Yield_bid
        {
            get { return yield_bid; }
        }
        public double Yield_bid_tdy
        {
            get { return yield_bid_tdy; }
        }
        public double Yield_ask
        {
            get { return yield_ask; }
        }
        public double Yield_ask_tdy
        {
            get { return yield_ask_tdy; }
        }
        public double Limit_up
        {
            get { return limit_up; }
        }
        public double Limit_down
        {
            get { return limit_down; }
        }
        public double Open_interest
        {
            get { return open_interest; }
        }
        public double Yest_price_last
        {
            get { return yest_price_last; }
        }
        public double Scale
        {
            get { return scale; }
        }
        public int Time_last
        {
            get { return time_last; }
        }
        public int Exchange_last
        {
            get { return exchange_last; }
        }
        public int Tick_direction
        {
            get { return tick_direction; }
        }
        public int Size_bid
        {
            get { return size_bid; }
        }
        public int Size_bid_tdy
        {
            get { return size_bid_tdy; }
        }
        public int Size_ask
        {
            get { return size_ask; }
        }
        public int Size_ask_tdy
        {
            get { return size_ask_tdy; }
        }
        public int Condition_bid
        {
            get { return condition_bid; }
        }
        public int Condition_ask
        {
            get { return condition_ask; }
        }
        public int Condition_last
        {
            get { return condition_last; }
        }
        public int Condition_market
        {
            get { return condition_market; }
        }
        public int Monitorable
        {
            get { return monitorable; }
        }
        public int Volume_total
        {
            get { return volume_total; }
        }
        public int Volume_total_tdy
        {
            get { return volume_total_tdy; }
        }
        public int Ticks_total
        {
            get { return ticks_total; }
        }
        public int Ticks_total_tdy
        {
            get { return ticks_total_tdy; }
        }
        public int Time_start
        {
            get { return time_start; }
        }
        public int Time_end
        {
            get { return time_end; }
        }
        public byte[] Rt_pcs
        {
            get { return rt_pcs; }
        }
        public int Format
        {
            get { return format; }
        }
        public byte[] Sec_key
        {
            get { return sec_key; }
        }

        public int Date
        {
            get { return date; }
        }
        public int Date_tdy
        {
            get { return date_tdy; }
        }

        public int[] Future_use
        {
            get { return future_use; }
        }

        #region XHeaderX specific properties

        /// <summary>
        /// Versions 9 and up return 1 or 0 from the intraday-adjustment API flag. For example,
        /// Version 8 returns BBValMissingShort.
        /// </summary>
        public int Cash_div_adjustment_intraday
        {
            get
            {
                if (_xheaderx == null || _xheaderx.Version < 9)
                {
                    return FloatConv.BBValMissingShort;
                }
                else
                {
                    return ((XHeaderXReplyV9)_xheaderx).Cash_div_adjustment_intraday;
                }
            }
        }

        public double Yest_Price_Last_Pdfe
        {
            get {
                // Gated at version 10. The value is copied unscaled from the raw V5 layout during
                // decoding.
                if (_xheaderx == null || _xheaderx.Version < 10)
                {
                    return (double)FloatConv.BBValMissing;                    
                }
                else
                {
                    return ((XHeaderXReplyV10)_xheaderx).Yest_Price_Last_Pdfe;
                }
            }
        }

        public UInt64 Volume_Total_64
        {
            get
            {
                // A stored zero is replaced by BBValMissingULong during decoding, so for Version
                // 10 and up this returns either a nonzero total or the missing value.
                if (_xheaderx == null || _xheaderx.Version < 10)
                {
                    return FloatConv.BBValMissingULong;
                }
                else
                {
                    return ((XHeaderXReplyV10)_xheaderx).Volume_Total_64;
                }
            }
        }

        public UInt64 Volume_total_tdy_64
        {
            // Not gated. It reads 0 whenever the version 10 and above branch did not run, such as
            // on the old path.
            get { return volume_total_tdy_64; }
        }

        public double Equity_Turnover
        {
            get
            {
                // Gated at version 14; the value is copied from the raw V6 layout during decoding.
                if (_xheaderx == null || _xheaderx.Version < 14)
                {
                    return (UInt64)FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV14)_xheaderx).Equity_Turnover;
                }
            }
        }

        public short Weather_sflag
        {
            get {
                // Versions 8 and up return the raw Subflag as copied during decoding;
                // Weather_ssflag does the same with Subsubflag.
                if (_xheaderx == null || _xheaderx.Version < 8)
                {
                    return FloatConv.BBValMissingShort;
                }
                else
                {
                    return ((XHeaderXReplyV8)_xheaderx).Weather_sflag;
                }
            }
        }

        public short Weather_ssflag
        {
            get {
                if (_xheaderx == null || _xheaderx.Version < 8)
                {
                    return FloatConv.BBValMissingShort;
                }
                else
                {
                    return ((XHeaderXReplyV8)_xheaderx).Weather_ssflag;
                }
            }
        }

        public double Vwap
        {
            get 
            {
                // Vwap is copied as is for versions 7 and up. Vwap_tdy equals it only when the
                // PRICE_VALID API flag was set, and is missing otherwise.
                if (_xheaderx == null || _xheaderx.Version < 7)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV7)_xheaderx).Vwap;
                }
            }
        }
        public double Vwap_tdy
        {
            get 
            {
                if (_xheaderx == null || _xheaderx.Version < 7)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV7)_xheaderx).Vwap_tdy;
                }
            }
        }

        public double Last_trade
        {
            get 
            {
                // Versions 6 and up hold the raw last trade times scale, or missing when the raw
                // value equals the int form of BBValMissing. Last_trade_tdy is also missing when
                // PRICE_VALID was clear.
                if (_xheaderx == null || _xheaderx.Version < 6)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV6)_xheaderx).Last_trade;
                }
            }
        }
        public double Last_trade_tdy
        {
            get 
            {
                if (_xheaderx == null || _xheaderx.Version < 6)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV6)_xheaderx).Last_trade_tdy;
                }
            }
        }

        public int Use_prev_close_prior_to_open
        {
            get
            {
                // Versions 5 and up return 1 when the USE_PREV_CLOSE API flag was set, otherwise
                // 0.
                if (_xheaderx == null || _xheaderx.Version < 5)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV5)_xheaderx).Use_prev_close_prior_to_open;
                }
 
            }
        }

        public int Lse_flags
        {
            get
            {
                // Holds 0, 3 or 5 as chosen from the IS_STATIC and IS_INDICATIVE_QUOTE flags in
                // the version 3 block. A header of Version 3 still gets the missing value here
                // because the gate is 4.
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                } 
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Lse_flags;
                }
            }
        }

        public double Price_AT_trade
        {
            get 
            {
                // Versions 4 and up hold the scaled raw AT trade price; the _tdy form is also
                // missing when PRICE_VALID was clear.
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Price_AT_trade;
                }
            }
        }

        public double Price_AT_trade_tdy
        {
            get 
            {
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Price_AT_trade_tdy;
                }
            }
        }

        public double Price_bid_indicative
        {
            get 
            {
                // The four indicative values are non-missing only when BID_IS_INDICATIVE was set.
                // They then hold the bid/ask price and yield that decoding moved out of Price_bid,
                // Price_ask, Yield_bid and Yield_ask.
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Price_bid_indicative;
                }
            }
        }

        public double Yield_bid_indicative
        {
            get 
            {
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Yield_bid_indicative;
                }
            }
        }

        public double Price_ask_indicative
        {
            get 
            {
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Price_ask_indicative;
                }
            }
        }

        public double Yield_ask_indicative
        {
            get { 
                if (_xheaderx == null || _xheaderx.Version < 4)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV4)_xheaderx).Yield_ask_indicative;
                }
            }
        }

        public double Yest_yield_last
        {
            get 
            {
                // Versions 3 and up return Yest_yield_last as copied from the raw V2 layout,
                // without scaling.
                if (_xheaderx == null || _xheaderx.Version < 3)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV3)_xheaderx).Yest_yield_last;
                }
            }
        }

        public double Price_mid
        {
            get 
            {
                // Versions 3 and up return the raw mid price times scale, or missing when the raw
                // value was missing.
                if (_xheaderx == null || _xheaderx.Version < 3)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV3)_xheaderx).Price_mid;
                }
            }
        }

        public double Price_mid_tdy
        {
            get 
            {
                if (_xheaderx == null || _xheaderx.Version < 3)
                {
                    return FloatConv.BBValMissing;
                }
                else
                {
                    return ((XHeaderXReplyV3)_xheaderx).Price_mid;
                }
            }
        }

        public double Yield_open
        {
            get 
            {
                // Only null is checked here. A non-null extension is created only when the decoded
                // version is at least 2, so the V2 cast target always matches the version range
                // that can reach it.
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_open : FloatConv.BBValMissing);
            }
        }

        public double Yield_open_tdy
        {
            get 
            {
                // Missing whenever the raw yield was missing or the PRICE_VALID API flag was
                // clear; otherwise it equals Yield_open.
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_open_tdy : FloatConv.BBValMissing);
            }
        }

        public double Yield_high
        {
            get 
            {
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_high : FloatConv.BBValMissing);
            }
        }

        public double Yield_high_tdy
        {
            get 
            {
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_high_tdy : FloatConv.BBValMissing);
            }
        }

        public double Yield_low
        {
            get 
            {
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_low : FloatConv.BBValMissing);
            }
        }

        public double Yield_low_tdy
        {
            get 
            {
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_low_tdy : FloatConv.BBValMissing);
            }
        }


        public double Yield_last
        {
            get
            {
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_last : FloatConv.BBValMissing);
            }
        }

        public double Yield_last_tdy
        {
            get
            {
                return (_xheaderx != null ? ((XHeaderXReplyV2)_xheaderx).Yield_last_tdy : FloatConv.BBValMissing);
            }
        }

        /// <summary>
        /// Returns the decoded, possibly clamped header version, or BBValMissing when no extension
        /// exists, as for every header taken through the version-below-2 path.
        /// </summary>
        public int Version
        {
            get
            {
                return (_xheaderx != null ? _xheaderx.Version : FloatConv.BBValMissing);
            }
        }

        #endregion
        #endregion

        #region Helper Methods
        /// <summary>
        /// Chooses the decode path. The cast on each path requires raw_header to be the matching
        /// concrete layout; a mismatched object fails the cast with InvalidCastException.
        /// </summary>
        private void bb_decode_headerx(ReplyHeaderBase raw_header)
        {
            // Versions 2 and up are rewritten into the old layout and decoded with extra API
            // flags. The code below handles the older layout directly.
            if (raw_header.Version >= 2)
            {
                bb_decode_headerx_small((ReplyHeaderRaw)raw_header);
                return;
            }


            int tmp_date;

            bb_decode_header_t header;
            // swap dates so that today's date is the first date
            // as dates are little endianized already, this swap is valid.
            tmp_date = raw_header.Date;
            // The swap is written back into the caller's raw_header. If Date is A and Last_date is
            // B, decoding sees B as the date, and date_tdy later reads A from Last_date.
            raw_header.Date = raw_header.Last_date;
            raw_header.Last_date = tmp_date;

            // Produces the today values, already scaled and with missing values where valid bits
            // were absent.
            header = bb_decode_header((ReplyHeaderRawOld)raw_header);

            // The _tdy value is the decoded one; the plain value is the raw field, scaled below.
            this.price_open_tdy = header.price_open;
            this.price_open     =
                raw_header.Price_open;

            // Scaling is skipped for the missing value so that the sentinel stays recognisable;
            // multiplying it would produce an ordinary-looking number.
            if (this.price_open != FloatConv.BBValMissing)
            {
                this.price_open *= header.scale;
            }

            this.price_high_tdy = header.price_high;
            this.price_high     =
                raw_header.Price_high;

            if (this.price_high != FloatConv.BBValMissing)
            {
                this.price_high *= header.scale;
            }

            this.price_low_tdy  = header.price_low;
            // The plain low, last, bid and ask come from the raw Last_* fields and are scaled the
            // same way when present.
            this.price_low      =
                raw_header.Last_price_low;

            if (this.price_low != FloatConv.BBValMissing)
            {
                this.price_low *= header.scale;
            }

            this.price_last_tdy = header.price_last;
            this.price_last     =
                raw_header.Last_price_last;

            if (this.price_last != FloatConv.BBValMissing)
            {
                this.price_last *= header.scale;
            }

            // Settle has no plain/_tdy pair; it is only the decoded value.
            this.price_settle   = header.price_settle;
            this.price_bid_tdy  = header.price_bid;
            this.price_bid      =
                raw_header.Last_price_bid;

            if (this.price_bid != FloatConv.BBValMissing)
            {
                this.price_bid *= header.scale;
            }

            this.price_ask_tdy  = header.price_ask;
            this.price_ask      =
                raw_header.Last_price_ask;

            if (this.price_ask != FloatConv.BBValMissing)
            {
                this.price_ask *= header.scale;
            }

            // Yields come from Last_bid_yield and Last_ask_yield and, unlike the prices above, are
            // copied without scaling or a missing check.
            this.yield_bid_tdy  = header.yield_bid;
            this.yield_bid      =
                raw_header.Last_bid_yield;

            this.yield_ask_tdy  = header.yield_ask;
            this.yield_ask      =
                raw_header.Last_ask_yield;

            this.limit_up       = header.limit_up;
            this.limit_down     = header.limit_down;
            this.open_interest  = header.open_interest;
            this.yest_price_last= header.yest_price_last;
            this.scale          = header.scale;
            this.time_last      = header.time_last;
            this.exchange_last  = header.exchange_last;
            this.tick_direction = header.tick_direction;
            // Sizes follow the same split: decoded sizes go to _tdy, and raw Last_size_* values go
            // to the plain fields unchanged.
            this.size_bid_tdy   = header.size_bid;
            this.size_bid       =
                raw_header.Last_size_bid;

            this.size_ask_tdy   = header.size_ask;
            this.size_ask       =
                raw_header.Last_size_ask;

            this.condition_bid  = header.condition_bid;
            this.condition_ask  = header.condition_ask;
            this.condition_last = header.condition_last;
            this.condition_market = header.condition_market;
            this.monitorable      = header.monitorable;
            // A zero volume counts as missing only when there is no last price. For example,
            // volume 0 with price_last_tdy missing becomes BBValMissing, while volume 0 with a
            // valid last price stays 0.
            if ((header.volume_total == 0) &&
                (price_last_tdy == (double)FloatConv.BBValMissing))
            {
                this.volume_total_tdy = FloatConv.BBValMissing;
            }else{
                  this.volume_total_tdy = header.volume_total;
            }

            // The plain total comes from Last_volume_total and is tested against price_last, not
            // price_last_tdy.
            this.volume_total     =
                    raw_header.Last_volume_total;

            if ((this.volume_total == 0) &&
                (price_last == (double)FloatConv.BBValMissing))
            {
                this.volume_total = FloatConv.BBValMissing;
            }

            // Tick counts use the same zero-and-no-last-price rule as volumes, for both today and
            // plain values.
            if ((header.ticks_total == 0) &&
                (price_last_tdy == (double)FloatConv.BBValMissing))
            {
                this.ticks_total_tdy = FloatConv.BBValMissing;
            }else
            {
                this.ticks_total_tdy = header.ticks_total;
            }

            this.ticks_total = 
                raw_header.Last_ticks_total;

            if ((this.ticks_total == 0)&&
                (price_last == (double)FloatConv.BBValMissing))
            {
                this.ticks_total = FloatConv.BBValMissing;
            }

            this.time_start   = header.time_start;
            this.time_end     = header.time_end;
            this.rt_pcs       = header.rt_pcs;
            this.format       = header.format;
            // The decoded key is always 32 bytes, so this copy fits sec_key exactly.
            header.sec_key.CopyTo(sec_key,0 );
            // After the swap above, date holds the original Last_date and date_tdy the original
            // Date.
            this.date         = header.date;
            this.date_tdy     =
                raw_header.Last_date;

            // Compilation of future use
            for (int i = 0; i < 4; i++)
            {
                // Needs raw_header.Filler to hold at least four entries; the fifth slot is forced
                // to 0.
                this.future_use[i] = raw_header.Filler[i];
            }
            this.future_use[4] = 0;
            // With no extension, Version and all version-gated properties report missing values,
            // and Serialize writes no extension block.
            _xheaderx = null;
            dummy = 0;
            extra_size = 0;
        }

        /// <summary>
        /// Scratch result of bb_decode_header. Present values are already scaled, and absent ones
        /// hold FloatConv missing values. For a negative status, everything but status and a zeroed
        /// 32-byte key is left at default zero or null.
        /// </summary>
        private struct bb_decode_header_t
        {
            internal Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums.eREPLY_XHEADERX_STATUSES status;
            internal double price_open;
            internal double price_high;
            internal double price_low;
            internal double price_last;
            internal double price_settle;
            internal double price_bid;
            internal double price_ask;
            internal double yield_bid;
            internal double yield_ask;
            internal double limit_up;
            internal double limit_down;
            internal double open_interest;
            internal double yest_price_last;
            internal double scale;
            internal int time_last;
            internal int exchange_last;
            internal int tick_direction;
            internal int size_bid;
            internal int size_ask;
            internal int condition_bid;
            internal int condition_ask;
            internal int condition_last;
            internal int condition_market; 
            internal int monitorable;
            internal int volume_total;
            internal int ticks_total;
            internal int time_start;
            internal int time_end;
            internal byte[] rt_pcs;
            internal int format;
            internal byte[] sec_key;
            internal int date;
        }

        /// <summary>
        /// Holds copies of the four raw flag arrays so they can be put back after decoding.
        /// </summary>
        private struct header_flags_t
        {
            internal byte[] flags_open;
            internal byte[] flags_high;
            internal byte[] flags_low;
            internal byte[] flags_last;
        }



        /// <summary>
        /// Saves the four flag arrays, then forces their first bytes. The copies are 4 bytes long,
        /// so any source array longer than 4 bytes makes CopyTo throw.
        /// </summary>
        private void make_all_header_flags_valid(
            ReplyHeaderRaw raw_header,
            ref header_flags_t orig_flags)
        {
            orig_flags.flags_high = new byte[4];
            orig_flags.flags_last = new byte[4];
            orig_flags.flags_low = new byte[4];
            orig_flags.flags_open = new byte[4];
            raw_header.Flags_high.CopyTo(orig_flags.flags_high, 0);
            raw_header.Flags_last.CopyTo(orig_flags.flags_last, 0);
            raw_header.Flags_low.CopyTo(orig_flags.flags_low, 0);
            raw_header.Flags_open.CopyTo(orig_flags.flags_open, 0);

            // Each first byte is replaced whole, so its other bits are gone until
            // reset_all_header_flags runs. With Flags_last[0] at 0x40, bb_decode_header's 0x40
            // tests pass for open (which reads Flags_last), last, high and low. Bit 0x80 is clear,
            // so price_settle is not taken from price_last.
            raw_header.Flags_open[0] = 0xc0;
            raw_header.Flags_high[0] = raw_header.Flags_low[0] =
            raw_header.Flags_last[0] = (byte)0x40;
        }

        /// <summary>
        /// Builds an old-layout header from the factory with the same status, copies the shared
        /// fields, and then rewrites selected fields. A null input returns null, which the caller
        /// turns into an XHeaderReplyException.
        /// </summary>
        private ReplyHeaderRawOld
            GetOldRawHeader(ReplyHeaderRaw raw_header)
        {
            if(raw_header == null) return null;
            ReplyHeaderRawOld old_raw_header =
                (ReplyHeaderRawOld)HeaderReplyFactory.GetHeader(
                    (int)Enums.eREPLY_TYPE.eREPLY_HEADER_RAW_OLD,
                    raw_header.Status);

                // Copies the common fields first; every assignment below comes after this so that
                // its value wins over whatever CopyTo wrote.
                raw_header.CopyTo(old_raw_header);

                // Packs four property values into one word, one per byte from high to low. For
                // example, values 1, 2, 0, 1 give (1<<24)|(2<<16)|(0<<8)|1 = 0x01020001 =
                // 16908289. A value above 255 would overlap the next byte.
                old_raw_header.Filler[0] = 
                    (raw_header.Properties_header_info_is_set << 24) |
                    (raw_header.Properties_yellow_key << 16) |
                    (raw_header.Properties_is_yield_quoted << 8) |
                    (raw_header.Properties_has_second_header)
                    ;

                // Packs the second-header flag with expansion bytes 0 to 2; the next word packs
                // expansion bytes 3 to 6, so Properties_future_expansion needs at least seven
                // entries.
                old_raw_header.Filler[1] =
                    (raw_header.Properties_second_header_exists << 24) |
                    (raw_header.Properties_future_expansion[0] << 16) |
                    (raw_header.Properties_future_expansion[1] << 8) |
                    (raw_header.Properties_future_expansion[2])
                    ;

                old_raw_header.Filler[2] =
                    (raw_header.Properties_future_expansion[3] << 24) |
                    (raw_header.Properties_future_expansion[4] << 16) |
                    (raw_header.Properties_future_expansion[5] << 8) |
                    (raw_header.Properties_future_expansion[6])
                    ;

                // The raw header's first two filler words are shifted to Filler[3] and Filler[4],
                // behind the three packed property words.
                old_raw_header.Filler[3] = raw_header.Filler[0];

                old_raw_header.Filler[4] = raw_header.Filler[1];

                // Each operand is cast to UInt16 first, so only its low 16 bits are used. For
                // example, Subflag 3 and Subsubflag 7 give 0x00030007 = 196615.
                old_raw_header.Filler[5] = ((UInt16)(raw_header.Subflag) << 16) |
                                                (UInt16)raw_header.Subsubflag
                                            ;

                // These three are set explicitly after CopyTo, so they come straight from
                // raw_header.
                old_raw_header.Rt_pcs = raw_header.Rt_pcs;
                old_raw_header.Dbday  = raw_header.Dbday;
                old_raw_header.Date   = raw_header.Date;
                return old_raw_header;
        
        }
        /// <summary>
        /// Assigns the saved arrays back, undoing the forced first bytes. It must run only after
        /// bb_decode_header, which depends on the forced values.
        /// </summary>
        private void reset_all_header_flags(
            ref ReplyHeaderRaw raw_header,
            header_flags_t orig_flags)
        {
            raw_header.Flags_high = orig_flags.flags_high;
            raw_header.Flags_last = orig_flags.flags_last;
            raw_header.Flags_low = orig_flags.flags_low;
            raw_header.Flags_open = orig_flags.flags_open;
        }

        /// <summary>
        /// Decodes version 2 and above headers. The steps are: force the flag bytes, convert to the
        /// old layout, swap dates, decode, restore the flags, then apply API flag rules and fill
        /// the extension. raw_header must be at least ReplyHeaderRawV2, because it is cast to that
        /// type throughout.
        /// </summary>
        private void bb_decode_headerx_small(ReplyHeaderRaw raw_header)
        {
            int tmp_date;

            header_flags_t flags;
            flags = new header_flags_t();
            // Must come before GetOldRawHeader, whose CopyTo reads raw_header after the first flag
            // bytes have been forced.
            make_all_header_flags_valid(raw_header,ref flags);
            ReplyHeaderRawOld old_raw_header = GetOldRawHeader(raw_header);
            // Reached only when GetOldRawHeader returns null; an exception is thrown so that
            // decoding never continues without the old-layout copy.
            if(old_raw_header == null)
                throw new XHeaderReplyException("Unable to get old raw header " +
                    "from raw header.");
            
            // swap dates so that today's date is the first date
            // as dates are little endianized already, this swap is valid.
            tmp_date = old_raw_header.Date;
            // The swap touches both objects. If the old copy's Date is A and Earlier_date is B,
            // decoding sees B, and raw_header.Earlier_date becomes A, which later becomes
            // date_tdy.
            old_raw_header.Date = ((ReplyHeaderRawV2)raw_header).Earlier_date;
            ((ReplyHeaderRawV2)raw_header).Earlier_date = tmp_date;

            bb_decode_header_t header;
            header = bb_decode_header(old_raw_header);

            // Restores the caller's original flag bytes now that decoding no longer needs the
            // forced values.
            reset_all_header_flags(ref raw_header, flags);

            // Both copies start equal; the API flag checks below may then replace the _tdy copies
            // with missing values.
            this.price_open = this.price_open_tdy = header.price_open;

            this.price_high     = this.price_high_tdy = header.price_high;

            this.price_low  = this.price_low_tdy = header.price_low;

            this.price_last = this.price_last_tdy = header.price_last;

            this.price_settle   = header.price_settle;

            this.price_bid = this.price_bid_tdy = header.price_bid;
            this.yield_bid = this.yield_bid_tdy = header.yield_bid;
            this.size_bid = this.size_bid_tdy = header.size_bid;

            this.price_ask = this.price_ask_tdy = header.price_ask;
            this.yield_ask = this.yield_ask_tdy = header.yield_ask;
            this.size_ask = this.size_ask_tdy = header.size_ask;

            this.limit_up       = header.limit_up;
            this.limit_down     = header.limit_down;
            this.open_interest  = header.open_interest;
            this.yest_price_last= header.yest_price_last;
            this.scale          = header.scale;
            this.time_last      = header.time_last;
            this.exchange_last  = header.exchange_last;
            this.tick_direction = header.tick_direction;

            this.size_bid = this.size_bid_tdy = header.size_bid;
            this.size_ask = this.size_ask_tdy = header.size_ask;

            this.condition_bid  = header.condition_bid;
            this.condition_ask  = header.condition_ask;
            this.condition_last = header.condition_last;
            this.condition_market = header.condition_market;
            this.monitorable      = header.monitorable;

            // Overwritten below: _tdy by the zero-volume rule, and the plain value by
            // Earlier_volume_total.
            this.volume_total = this.volume_total_tdy = header.volume_total;

            this.ticks_total = this.ticks_total_tdy = header.ticks_total;

            this.time_start       = header.time_start;
            this.time_end         = header.time_end;

            this.rt_pcs       = header.rt_pcs;
            this.format       = header.format;
            header.sec_key.CopyTo(sec_key, 0);
            this.date         = header.date;
            this.date_tdy     =
                ((ReplyHeaderRawV2)raw_header).Earlier_date;

            // Runs before the volume and tick rules on purpose. Clearing price_last_tdy here makes
            // a zero today volume or tick count become missing below.
            if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                (uint)Enums.eAPI_HEADER_FLAGS.eAPI_HEADER_PRICE_VALID) == 0)
            {
                this.price_open_tdy = 
                    FloatConv.BBValMissing;
                this.price_high_tdy = 
                    FloatConv.BBValMissing;
                this.price_low_tdy  = 
                    FloatConv.BBValMissing;
                
                this.price_last_tdy = 
                    FloatConv.BBValMissing;
            }

            // For example, with PRICE_VALID clear and a decoded volume of 0, volume_total_tdy
            // becomes BBValMissing. With a decoded volume of 500, it stays 500.
            if ((header.volume_total == 0)  &&
                (this.price_last_tdy == (double)FloatConv.BBValMissing))
            {
                this.volume_total_tdy = FloatConv.BBValMissing;
            }else{
                
                this.volume_total_tdy = header.volume_total;
            }


            // The plain total comes from the earlier-day field, not from the decoded header.
            this.volume_total  =
                ((ReplyHeaderRawV2)raw_header).Earlier_volume_total;

            // The FIELDS RTAPI IFA shows that if volume is 0 and last 
            // price is missing then volume is missing.       
            if ((this.volume_total == 0)  &&
                (this.price_last == (double)FloatConv.BBValMissing))
            {
                this.volume_total = FloatConv.BBValMissing;
            }

            // Same rule as volume: a zero tick count is missing only when today's last price is
            // missing.
            if ((header.ticks_total == 0) &&
                (this.price_last_tdy == (double)FloatConv.BBValMissing))
            {
                this.ticks_total_tdy = FloatConv.BBValMissing;
            }else
            {
                this.ticks_total_tdy = header.ticks_total;
            }

            this.ticks_total = 
                ((ReplyHeaderRawV2)raw_header).Earlier_ticks_total;

            // The FIELDS RTAPI IFA shows that if ticks is 0 and last price is 
            // missing then ticks is missing.    
            if ((this.ticks_total == 0) &&
                (this.price_last == (double)FloatConv.BBValMissing))
            {
                this.ticks_total = FloatConv.BBValMissing;
            }

            // A clear BID_VALID bit blanks only the _tdy bid price, yield and size; the plain bid
            // values stay as decoded.
            if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                (uint)Enums.eAPI_HEADER_FLAGS.eAPI_HEADER_BID_VALID) == 0)
            {
                this.price_bid_tdy  = 
                    FloatConv.BBValMissing;
                this.yield_bid_tdy  = 
                    FloatConv.BBValMissing;

                this.size_bid_tdy   = 
                    FloatConv.BBValMissing;
            }

            // The ask side follows the same rule with its own ASK_VALID bit.
            if ((((ReplyHeaderRawV2)raw_header).Api_flags &
                    (uint)Enums.eAPI_HEADER_FLAGS.eAPI_HEADER_ASK_VALID) == 0)
            {
                this.price_ask_tdy  = 
                    FloatConv.BBValMissing;
                this.yield_ask_tdy  = 
                    FloatConv.BBValMissing;

                this.size_ask_tdy   = 
                    FloatConv.BBValMissing;
            }

            

            // Versions above 14 are clamped to the factory maximum. For example, 16 becomes
            // GetMaxSupportedVersion(), while 2 to 14 are kept as they are.
            int version = raw_header.Version;
            if(version > 14)
                version = XHeaderXReplyFactory.GetMaxSupportedVersion();
            // The extension and future_use are filled only when the clamped version is still at
            // least 2.
            if (version >= 2)
            {
                // Compilation of future use
                for (int i = 0; i < 4; i++)
                {
                    // Takes the old copy's first four filler words: the three packed property
                    // words from GetOldRawHeader, then the raw header's first filler word.
                    this.future_use[i] = old_raw_header.Filler[i];
                }
                this.future_use[4] = 0;

                // Always built at the maximum supported version, so every version cast below
                // matches the object. The Version set after this, not the object's type, decides
                // what the properties expose.
                _xheaderx = version > 1 ? XHeaderXReplyFactory.GetXHeaderX(
                    XHeaderXReplyFactory.GetMaxSupportedVersion()) : null;
                if (_xheaderx != null)
                {
                    // The _tdy yields start as missing; the version 2 block below assigns them
                    // again from the raw yields.
                    _xheaderx.Yield_open_tdy =
                                            (double)FloatConv.BBValMissing;
                    _xheaderx.Yield_high_tdy =
                                            (double)FloatConv.BBValMissing;
                    _xheaderx.Yield_low_tdy =
                                            (double)FloatConv.BBValMissing;
                    _xheaderx.Yield_last_tdy =
                                            (double)FloatConv.BBValMissing;
                    // The stored Version is the clamped header version, which the property getters
                    // compare against.
                    _xheaderx.Version = version;
                    // extra_size is written by Serialize after the extension. The blocks below run
                    // from the highest version down, and each test is at least that version, so a
                    // version 7 header fills the V7, V6, V5, V4, V3 and V2 fields. Each block
                    // casts raw_header to the raw layout carrying its fields, such as
                    // ReplyHeaderRawV6 for the version 14 value.
                    extra_size = _xheaderx.GetSize();                    
                    if (version <= 1)
                        return;

                    // V14 Fields                    
                    if (version >= 14)
                    {
                        ((XHeaderXReplyV14)_xheaderx).Equity_Turnover =
                            ((ReplyHeaderRawV6)raw_header).Equity_Turnover;
                    }

                    // V10 fields                    
                    if (version >= 10)
                    {
                        ((XHeaderXReplyV10)_xheaderx).Yest_Price_Last_Pdfe =
                            ((ReplyHeaderRawV5)raw_header).Yest_Price_Last_Pdfe;
                        ((XHeaderXReplyV10)_xheaderx).Volume_Total_64 =
                            ((ReplyHeaderRawV5)raw_header).Volume_Total_64;

                        // The FIELDS RTAPI IFA shows that if the 64 bit volume
                        // total is zero and last price is missing then 
                        // volume (64 bit) is missing   
                        if ((header.volume_total == 0)  &&
                            (this.price_last_tdy == (double)FloatConv.BBValMissing))
                        {
                            // The 64-bit today volume uses the 32-bit decoded volume and
                            // price_last_tdy for the missing test, then otherwise copies the
                            // 64-bit raw total.
                            this.volume_total_tdy_64 = FloatConv.BBValMissingULong;
                        }else
                        {
                            this.volume_total_tdy_64 =
                                ((XHeaderXReplyV10)_xheaderx).Volume_Total_64;
                        }

                        
                        // Runs after the copy above, so a raw 64-bit total of 0 with a valid last
                        // price leaves volume_total_tdy_64 at 0 while Volume_Total_64 becomes
                        // BBValMissingULong.
                        if (((XHeaderXReplyV10)_xheaderx).Volume_Total_64       
                            == 0) ((XHeaderXReplyV10)_xheaderx).Volume_Total_64 =
                            FloatConv.BBValMissingULong;
                    }

                    // V9 fields                    
                    if (version >= 9)
                    {
                        // Converts one API flag bit into 1 or 0.
                        if ((((ReplyHeaderRawV2)
                                raw_header).Api_flags &
                                (uint)(Talrotro.PriroRa.DataServices.
                                    Replies.HeaderReplies.Enums.
                                        eAPI_HEADER_FLAGS.
                                        eAPI_HEADER_INTRADAY_ADJUSTMENT_VALID)) !=
                                        0)
                        {
                            ((XHeaderXReplyV9)_xheaderx).
                                    Cash_div_adjustment_intraday = 1;
                        }else{
                            ((XHeaderXReplyV9)_xheaderx).
                                    Cash_div_adjustment_intraday = 0;
                        }
                    }

                    // V8 fields                    
                    if (version >= 8)
                    {
                        ((XHeaderXReplyV8)_xheaderx).Weather_sflag =
                            ((ReplyHeaderRawV2)raw_header).Subflag;
                        ((XHeaderXReplyV8)_xheaderx).Weather_ssflag =
                            ((ReplyHeaderRawV2)raw_header).Subsubflag;

                        

                    }

                    // V7 fields                    
                    if (version >= 7)
                    {
                        ((XHeaderXReplyV7)_xheaderx).Vwap =
                            ((ReplyHeaderRawV2)raw_header).Vwap;

                        
                        // Vwap_tdy mirrors Vwap only when PRICE_VALID is set; otherwise it is
                        // missing.
                        if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                            (uint)Enums.eAPI_HEADER_FLAGS.
                                eAPI_HEADER_PRICE_VALID) != 0)
                        {
                            ((XHeaderXReplyV7)_xheaderx).Vwap_tdy =
                                ((ReplyHeaderRawV2)raw_header).Vwap;
                        }else
                        {
                            ((XHeaderXReplyV7)_xheaderx).Vwap_tdy =
                                FloatConv.BBValMissing;
                        }
                    }

                    // V6 fields                    
                    if (version >= 6)
                    {
                        // The raw value is compared with the int form of the missing value before
                        // scaling, so the sentinel is never multiplied. For example, a raw 250
                        // with scale 0.5 gives 125 in both fields.
                        if (((ReplyHeaderRawV4)raw_header).Last_trade ==
                            (int)FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV6)_xheaderx).Last_trade_tdy =
                            ((XHeaderXReplyV6)_xheaderx).Last_trade =
                            FloatConv.BBValMissing;
                        }else
                        {
                            ((XHeaderXReplyV6)_xheaderx).Last_trade_tdy =
                            ((XHeaderXReplyV6)_xheaderx).Last_trade =
                                ((ReplyHeaderRawV4)raw_header).Last_trade *
                                this.scale;
                        }

                        // Clearing only the _tdy copy here keeps Last_trade as the scaled value.
                        if ((((ReplyHeaderRawV2)raw_header).Api_flags &
                            (uint)Enums.eAPI_HEADER_FLAGS.eAPI_HEADER_PRICE_VALID) 
                                == 0)
                        {            
                            ((XHeaderXReplyV6)_xheaderx).Last_trade_tdy = 
                                FloatConv.BBValMissing;   
                        }

                    }

                    // V5 fields
                    if (version >= 5)
                    {
                        // Converts the USE_PREV_CLOSE API flag bit into 1 or 0.
                        if((((ReplyHeaderRawV2)raw_header).Api_flags & 
                                (uint)(Enums.eAPI_HEADER_FLAGS.
                                    eAPI_HEADER_USE_PREV_CLOSE)) 
                                    != 0)
                        {
                            ((XHeaderXReplyV5)_xheaderx).
                            Use_prev_close_prior_to_open = 1;
                        }else
                        {
                            ((XHeaderXReplyV5)_xheaderx).
                            Use_prev_close_prior_to_open = 0;
                        }
                    }
                    
                    // V4 fields
                    if (version >= 4)
                    {
                        
                        // Uses the same missing-check-then-scale pattern as the last trade,
                        // writing both the plain and _tdy fields.
                        if (((ReplyHeaderRawV4)raw_header).Price_AT_trade ==
                            (int)FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV4)_xheaderx).Price_AT_trade_tdy =
                            ((XHeaderXReplyV4)_xheaderx).Price_AT_trade =
                            FloatConv.BBValMissing;
                        }else
                        {
                            ((XHeaderXReplyV4)_xheaderx).Price_AT_trade_tdy =
                            ((XHeaderXReplyV4)_xheaderx).Price_AT_trade =
                                ((ReplyHeaderRawV4)raw_header).Price_AT_trade *
                                this.scale;
                        }
                        
                        // A clear PRICE_VALID bit blanks only the _tdy AT trade price.
                        if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                            (uint)Enums.eAPI_HEADER_FLAGS.
                                    eAPI_HEADER_PRICE_VALID) == 0 )
                        {
                            ((XHeaderXReplyV4)_xheaderx).Price_AT_trade_tdy
                                = FloatConv.BBValMissing;
                       }

                    }

                    // V3 fields
                    if (version >= 3)
                    {
                        ((XHeaderXReplyV3)_xheaderx).Yest_yield_last =
                            ((ReplyHeaderRawV2)raw_header).Yest_yield_last;
                            
        
                        // Scales the raw mid price into both fields unless it equals the missing
                        // value.
                        if (((ReplyHeaderRawV3)raw_header).Price_mid == 
                            FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV3)_xheaderx).Price_mid =
                            ((XHeaderXReplyV3)_xheaderx).Price_mid_tdy =
                            FloatConv.BBValMissing;
                        }else
                        {
                            ((XHeaderXReplyV3)_xheaderx).Price_mid =
                            ((XHeaderXReplyV3)_xheaderx).Price_mid_tdy =
                                ((ReplyHeaderRawV3)raw_header).Price_mid *
                                    this.scale;
                        }
                        
                        ((XHeaderXReplyV4)_xheaderx).Lse_flags = 0;

                        // The later test wins. With IS_STATIC alone Lse_flags is 3; with
                        // IS_INDICATIVE_QUOTE, alone or together with IS_STATIC, it is 5; with
                        // neither it stays 0.
                        if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                            (uint)Enums.eAPI_HEADER_FLAGS.eAPI_HEADER_IS_STATIC)
                                != 0)
                        {
                            ((XHeaderXReplyV4)_xheaderx).Lse_flags = 3;
                        }

                        if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                            (uint)Enums.eAPI_HEADER_FLAGS.
                                    eAPI_HEADER_IS_INDICATIVE_QUOTE) != 0)
                        {
                            ((XHeaderXReplyV4)_xheaderx).Lse_flags = 5;
                        }

                        // Moves the current plain bid/ask price and yield into the indicative
                        // fields, then marks the plain and _tdy bid/ask values and sizes as
                        // missing. This runs after the BID_VALID and ASK_VALID checks, which only
                        // touched the _tdy copies.
                        if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                            (uint)Enums.eAPI_HEADER_FLAGS.
                                eAPI_HEADER_BID_IS_INDICATIVE) != 0)
                        {
                            // Set today's bid price invalid since bid sec key quote
                            // timestamp is the same as security key quote 
                            this.price_bid_tdy = FloatConv.BBValMissing;
                            this.yield_bid_tdy = FloatConv.BBValMissing;
                            this.size_bid_tdy = FloatConv.BBValMissing;

                            ((XHeaderXReplyV4)_xheaderx).Price_bid_indicative =
                                this.price_bid;
                            // Must follow the indicative assignment above, which reads price_bid
                            // before it is overwritten; the yield and ask lines follow the same
                            // order.
                            this.price_bid = (double)FloatConv.BBValMissing;

                            ((XHeaderXReplyV4)_xheaderx).Yield_bid_indicative =
                                this.yield_bid;
                            this.yield_bid = (double)FloatConv.BBValMissing;
                            this.size_bid = FloatConv.BBValMissing;

                            // Set today's ask price invalid since ask sec key quote
                            // timestamp is the same as security key quote 
                            this.price_ask_tdy = FloatConv.BBValMissing;
                            this.yield_ask_tdy = FloatConv.BBValMissing;
                            this.size_ask_tdy = FloatConv.BBValMissing;

                            ((XHeaderXReplyV4)_xheaderx).Price_ask_indicative =
                                this.price_ask;
                            this.price_ask = (double)FloatConv.BBValMissing;
                            ((XHeaderXReplyV4)_xheaderx).Yield_ask_indicative =
                                this.yield_ask;
                            this.yield_ask = (double)FloatConv.BBValMissing;
                            this.size_ask = FloatConv.BBValMissing;

                            

                        }else{
                            ((XHeaderXReplyV4)_xheaderx).Price_bid_indicative =
                                FloatConv.BBValMissing;
                            ((XHeaderXReplyV4)_xheaderx).Yield_bid_indicative =
                                FloatConv.BBValMissing;
                            ((XHeaderXReplyV4)_xheaderx).Price_ask_indicative =
                                FloatConv.BBValMissing;
                            ((XHeaderXReplyV4)_xheaderx).Yield_ask_indicative =
                                FloatConv.BBValMissing;
                            
                        }
                    }

                    // V2 fields
                    if (version >= 2)
                    {
                        // Each raw yield is scaled into both the plain and _tdy fields unless it
                        // equals the missing value. For example, a raw 420 with scale 0.01 gives
                        // 4.2.
                        if (((ReplyHeaderRawV2)raw_header).Yield_open ==
                                                    FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV2)_xheaderx).Yield_open =
                                ((XHeaderXReplyV2)_xheaderx).Yield_open_tdy =
                                            FloatConv.BBValMissing;
                        }else
                        {
                            ((XHeaderXReplyV2)_xheaderx).Yield_open =
                                ((XHeaderXReplyV2)_xheaderx).Yield_open_tdy =
                                    ((ReplyHeaderRawV2)raw_header).Yield_open *
                                        this.scale;
                        }

                        if (((ReplyHeaderRawV2)raw_header).Yield_high ==
                                                    FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV2)_xheaderx).Yield_high =
                                ((XHeaderXReplyV2)_xheaderx).Yield_high_tdy =
                                            FloatConv.BBValMissing;
                        }else{

                            ((XHeaderXReplyV2)_xheaderx).Yield_high =
                                ((XHeaderXReplyV2)_xheaderx).Yield_high_tdy =
                                    ((ReplyHeaderRawV2)raw_header).Yield_high *
                                        this.scale;
                        }

                        if (((ReplyHeaderRawV2)raw_header).Yield_low ==
                                                    FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV2)_xheaderx).Yield_low =
                                ((XHeaderXReplyV2)_xheaderx).Yield_low_tdy =
                                            FloatConv.BBValMissing;
                        }else{

                            ((XHeaderXReplyV2)_xheaderx).Yield_low =
                                ((XHeaderXReplyV2)_xheaderx).Yield_low_tdy =
                                    ((ReplyHeaderRawV2)raw_header).Yield_low *
                                        this.scale;
                        }

                        if (((ReplyHeaderRawV2)raw_header).Yield_last ==
                                                    FloatConv.BBValMissing)
                        {
                            ((XHeaderXReplyV2)_xheaderx).Yield_last =
                                ((XHeaderXReplyV2)_xheaderx).Yield_last_tdy =
                                            FloatConv.BBValMissing;
                        }else{

                            ((XHeaderXReplyV2)_xheaderx).Yield_last =
                                ((XHeaderXReplyV2)_xheaderx).Yield_last_tdy =
                                    ((ReplyHeaderRawV2)raw_header).Yield_last *
                                        this.scale;
                        }

                    }else
                    {
                        extra_size = 0;

                    }

                    // Must stay after the version 2 block, because it replaces the _tdy yields
                    // just assigned there with missing values whenever PRICE_VALID is clear.
                    if ((((ReplyHeaderRawV2)raw_header).Api_flags & 
                            (uint)Enums.eAPI_HEADER_FLAGS.
                                eAPI_HEADER_PRICE_VALID)
                            ==0)
                    {
                        _xheaderx.Yield_open_tdy = 
                                    (double)FloatConv.BBValMissing;

                        _xheaderx.Yield_high_tdy = 
                                    (double)FloatConv.BBValMissing;
                        
                        _xheaderx.Yield_low_tdy = 
                                    (double)FloatConv.BBValMissing;
                        
                        _xheaderx.Yield_last_tdy = 
                                    (double)FloatConv.BBValMissing;

                    }
                }
            }   
        }

        /// <summary>
        /// Produces scaled values from an old-layout header. Each field defaults to a FloatConv
        /// missing value and is filled only when its valid bit, or for quotes a nonzero non-missing
        /// price, is present.
        /// </summary>
        private bb_decode_header_t bb_decode_header(
            ReplyHeaderRawOld raw_header)
              {
                bb_decode_header_t header;

                header = new bb_decode_header_t();

                /* If the status is negative the field values will not be usable 
                   anyway so return immediately */

                header.sec_key = new byte[32];

                header.status = raw_header.Status;
                // A negative status returns before any field is filled, leaving numeric fields at
                // zero rather than at missing values.
                if (header.status < 0)
                {
                    return header;
                }

                header.sec_key = new byte[32];
                raw_header.Sec_key.CopyTo(header.sec_key, 0);    
                header.format = raw_header.Format;
                header.scale = raw_header.Scale;
                header.date = raw_header.Date;

                /*********************************************************
                 * Valid Bit's are all 0.
                 /********************************************************/
                header.exchange_last    = FloatConv.BBValMissing;
                // Every field starts as missing, so any field whose test below fails stays
                // missing.
                header.time_last        = FloatConv.BBValMissing;
                header.price_open      = FloatConv.BBValMissing;
                header.price_high      = FloatConv.BBValMissing;
                header.price_low       = FloatConv.BBValMissing;
                header.price_last      = FloatConv.BBValMissing;
                header.price_settle    = FloatConv.BBValMissing;
                header.tick_direction   = FloatConv.BBValMissing;
                header.price_settle    = FloatConv.BBValMissing;
                header.price_bid       = FloatConv.BBValMissing;
                header.size_bid        = FloatConv.BBValMissing;
                header.price_ask       = FloatConv.BBValMissing;
                header.size_ask        = FloatConv.BBValMissing;
                header.yield_bid       = FloatConv.BBValMissing;
                header.limit_up        = FloatConv.BBValMissing;
                header.yield_ask       = FloatConv.BBValMissing;
                header.limit_down      = FloatConv.BBValMissing;
                header.open_interest   = FloatConv.BBValMissing;
                header.yest_price_last = FloatConv.BBValMissing;
                header.condition_bid    = FloatConv.BBValMissing;
                header.condition_ask    = FloatConv.BBValMissing;
                header.condition_last   = FloatConv.BBValMissing;
                header.condition_market = FloatConv.BBValMissing;
                header.rt_pcs   = FloatConv.BBValMissingByteArr;
                
                header.rt_pcs = raw_header.Rt_pcs;

                

                /* Valid Bits set?
                   Yes? Set fields to Talrotro values otherwise leave set to 
                        Talrotro MIssing values */

                if(((raw_header.Flags_last[0] & 0x40)  !=0 ) ||
                    ((raw_header.Flags_last[0] & 0x80) !=0) )
                {
                    // The open price is gated on Flags_last, bits 0x40 or 0x80.
                    header.price_open = raw_header.Price_open * header.scale;
                }
                // High and low each need bit 0x40 in the first byte of their own flag array.
                if((raw_header.Flags_high[0] & 0x40) !=0 ) 
                {
                    header.price_high = raw_header.Price_high * header.scale;
                }
                if((raw_header.Flags_low[0] & 0x40) !=0)
                {
                    header.price_low = raw_header.Price_low * header.scale;
                }        
                // When either bit is set, the exchange comes from Flags_last[1], the time is
                // copied, and the price is scaled.
                if(((raw_header.Flags_last[0] & 0x40) !=0 )||
                    ((raw_header.Flags_last[0] & 0x80) !=0) )
                {
                header.exchange_last  = raw_header.Flags_last[1];
                header.time_last      = raw_header.Time_last; 
                header.price_last     = raw_header.Price_last * header.scale;
                 // With bit 0x80, settle is the just-scaled last price; otherwise settle stays
                 // missing.
                 if((raw_header.Flags_last[0] & 0x80) !=0)
                    {
                    header.price_settle = header.price_last;
                    }
                    // Within mask 0x03, only bit 0x02 alone gives -1. Any value with bit 0x01 set
                    // reaches the later 0x01 branch and gives 1.
                    if ((raw_header.Flags_last[2] & 0x03) == 0x02) 
                    {
                        header.tick_direction = -1;
                    }
                    else if ((raw_header.Flags_last[2] & 0x01) !=0) 
                    {
                        header.tick_direction = 1;
                    }
                    else 
                    {
                        // For example, Flags_last[2] of 0x04 has neither low bit set, so the
                        // direction is 0.
                        header.tick_direction = 0;
                    }    

                }
                 // Both zero and missing count as absent. For example, Price_bid 100 with scale
                 // 0.5 and Size_bid 0 gives price_bid 50, while size_bid stays missing.
                 if((raw_header.Price_bid != (double)0) &&
                            (raw_header.Price_bid != FloatConv.BBValMissing))
                 {
                     header.price_bid = raw_header.Price_bid * header.scale;
                     if(raw_header.Size_bid != 0)
                     {
                         header.size_bid  = raw_header.Size_bid;
                     }
                 }

                 // The ask side uses the same test, and its size is likewise copied only when
                 // nonzero.
                 if((raw_header.Price_ask != 0) &&
                    (raw_header.Price_ask != FloatConv.BBValMissing))
                 {
                     header.price_ask = raw_header.Price_ask * header.scale;
                     if(raw_header.Size_ask != 0)
                     {
                         header.size_ask = raw_header.Size_ask;
                     }
                 }
                 // Set to 1 for every header that passes the status check.
                 header.monitorable = 1;

            /*Are the yield valid?
               Yes? Set contents of fields to Talrotro values. Otherwise leave contents 
               to Talrotro Missing Values */

                if((raw_header.Limit_up !=0) &&
                     (raw_header.Limit_up !=FloatConv.BBValMissing)) 
                {
                    // A present Limit_up fills both yield_bid and limit_up with the same scaled
                    // value; Limit_down fills yield_ask and limit_down in the same way below.
                    header.yield_bid   = raw_header.Limit_up * header.scale; 
                    header.limit_up    = raw_header.Limit_up * header.scale; 
                }
                if((raw_header.Limit_down!=0)&&
                     (raw_header.Limit_down!=FloatConv.BBValMissing))
                {
                    header.yield_ask = raw_header.Limit_down * header.scale; 
                    header.limit_down = raw_header.Limit_down * header.scale; 
                }

                //No flags to check, so just copy over
                header.volume_total = raw_header.Volume_total;
                // Volumes, ticks and start/end times are copied raw, even when zero; the callers
                // apply the zero-means-missing rules.
                header.ticks_total  = raw_header.Ticks_total;
                header.time_start   = raw_header.Time_start;
                header.time_end     = raw_header.Time_end;
    

                // Open interest is copied unscaled and only when nonzero; otherwise it stays
                // missing.
                if (raw_header.Open_interest !=0 )
                {
                    header.open_interest = 
                                    raw_header.Open_interest;
                }

                // Either of the two top bits of Yest_flags_last[0] enables the scaled previous
                // last price.
                if((raw_header.Yest_flags_last[0] & 0xC0) !=0 )
                {
                    header.yest_price_last = raw_header.Yest_price_last * header.scale;
        
                }

                // Returned by value; the caller copies sec_key out and keeps the rt_pcs reference.
                return header;


            }

        #endregion

    }
}
