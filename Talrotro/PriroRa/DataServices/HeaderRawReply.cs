/*
 * Decodes one security's header record from a HostOrderReader and exposes its fields as read-only
 * properties. Deserialize reads the status and version prefix and asks HeaderReplyFactory for the
 * matching raw header type. That object reads the rest of the record, any declared surplus is
 * skipped for version 2 and above, and the result is wrapped in a ReplyHeaderX. Most properties
 * forward to that ReplyHeaderX; the others read the raw header, and some of those return a
 * FloatConv missing sentinel when the version is too low for the field. Both fields start null, so
 * Deserialize must run before any property is read, and Serialize writes the decoded form to a
 * NetworkOrderWriter.
 */
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Factory;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded;
using System;

namespace Talrotro.PriroRa.DataServices
{
    /// <summary>
    /// One security's header record from a header reply. The wire form depends on the version read
    /// first; the class then serves each field either from the decoded ReplyHeaderX or directly
    /// from the raw header.
    /// </summary>
    internal sealed class HeaderRawReply
    {
        /// <summary>
        /// Built from the raw header at the end of Deserialize. Until Deserialize runs, every
        /// property that reads it throws, and Serialize writes nothing.
        /// </summary>
        private ReplyHeaderX _hdrx;

        /// <summary>
        /// Holds the concrete header object the factory chose, and every version-gated getter casts
        /// it back to that type. It is assigned before its own Deserialize runs. If reading then
        /// throws, this field is set while _hdrx stays null, and Serialize still writes nothing.
        /// </summary>
        private ReplyHeaderBase _raw_header;

        /// <summary>
        /// Reads status and version first, because the factory picks the concrete header type from
        /// them. The cast below assumes that version 2 and above yield a ReplyHeaderRawV2 and lower
        /// versions a ReplyHeaderRawOld.
        /// </summary>
        public void Deserialize(HostOrderReader reader)
        {
            int                   version;
            eREPLY_XHEADERX_STATUSES status;

            // The enum cast accepts any 32-bit value, including ones with no named member, and the
            // factory receives it unchanged.
            status = (eREPLY_XHEADERX_STATUSES)reader.ReadInt32();
            // Status and version are the first 8 bytes of every record, the same prefix
            // HeaderReplyMessage counts when it bounds the number of securities against the body
            // length.
            version = reader.ReadInt32();
            _raw_header = HeaderReplyFactory.GetHeader(version, status);
            // The version is taken from the object the factory built, not from the value just
            // read. Old headers carry no Size field, so only V2 can skip any trailing bytes.
            if (_raw_header.Version < 2)
            {
                ((ReplyHeaderRawOld)_raw_header).Deserialize(reader);
            }
            else
            {
                // The skip computed next depends on DeserializedByteCount as this call leaves it,
                // so both must agree on what counts as consumed.
                _raw_header.Deserialize(reader);

                //Read extra bytes count specified in the header. Remaining bytes would add up to 0 if all known header data was consumed.
                int extraByteCount = ((ReplyHeaderRawV2)_raw_header).Size - _raw_header.DeserializedByteCount;
                // Skipping the surplus keeps the reader aligned on the next security's record when
                // the server sends a newer, longer header. For example, Size 600 with 560 bytes
                // consumed skips 40 bytes. A zero or negative result skips nothing.
                if (extraByteCount > 0) reader.ReadBytes(extraByteCount);
            }
            // This assignment comes last, after any surplus bytes are skipped. A non-null _hdrx
            // therefore means the whole record was read and the reader sits at the start of the
            // next one.
            _hdrx = new ReplyHeaderX(_raw_header);
        }


        /// <summary>
        /// Writes nothing for a reply that was never deserialized, rather than failing.
        /// </summary>
        public void Serialize(NetworkOrderWriter writer)
        {
            // This test is the only guard against an incomplete read. Because _hdrx is set only at
            // the end of Deserialize, a failed or missing read produces no output instead of an
            // exception.
            if (_hdrx != null)
                _hdrx.Serialize(writer);
        }
        public eREPLY_XHEADERX_STATUSES Status
        {
            // Status and Version come from ReplyHeaderX, but the version gates further down test
            // _raw_header.Version instead.
            get { return _hdrx.Status; }
        }
        public int Version
        {
            get { return _hdrx.Version; }
        }
        /// <summary>
        /// This getter and the other raw-header getters below bypass ReplyHeaderX and expose the
        /// raw field as received.
        /// </summary>
        public byte[] Objectid
        {
            get { return _raw_header.Objectid; }
        }
        public double Scale
        {
            get { return _hdrx.Scale; }
        }
        public int Format
        {
            get { return _hdrx.Format; }
        }
        public byte[] Sec_key
        {
            get { return _hdrx.Sec_key; }
        }
        public double Price_open
        {
            get { return _hdrx.Price_open; }
        }
        public double Price_open_tdy
        {
            get { return _hdrx.Price_open_tdy; }
        }
        public double Price_high
        {
            get { return _hdrx.Price_high; }
        }
        public double Price_high_tdy
        {
            get { return _hdrx.Price_high_tdy; }
        }
        public double Price_low
        {
            get { return _hdrx.Price_low; }
        }
        public double Price_low_tdy
        {
            get { return _hdrx.Price_low_tdy; }
        }
        public double Price_last
        {
            get { return _hdrx.Price_last; }
        }
        public double Price_last_tdy
        {
            get { return _hdrx.Price_last_tdy; }
        }
        public double Price_settle
        {
            get { return _hdrx.Price_settle; }
        }

        public double Yield_bid_tdy
        {
            get { return _hdrx.Yield_bid_tdy; }
        }
        public double Yield_ask_tdy
        {
            get { return _hdrx.Yield_ask_tdy; }
        }

        public byte[] Flags_last
        {
            get { return _raw_header.Flags_last; }
        }
        public double Price_bid
        {
            get { return _hdrx.Price_bid; }
        }
        public double Price_bid_tdy
        {
            get { return _hdrx.Price_bid_tdy; }
        }
        public double Price_ask
        {
            get { return _hdrx.Price_ask; }
        }
        public double Price_ask_tdy
        {
            get { return _hdrx.Price_ask_tdy; }
        }
        public double Limit_up
        {
            get { return _hdrx.Limit_up; }
        }
        public double Limit_down
        {
            get { return _hdrx.Limit_down; }
        }
        public int Volume_total
        {
            get { return _hdrx.Volume_total; }
        }
        public int Volume_total_tdy
        {
            get { return _hdrx.Volume_total_tdy; }
        }
        public int Monitorable
        {
            get { return _hdrx.Monitorable; }
        }
        public int Ticks_total
        {
            get { return _hdrx.Ticks_total; }
        }
        public int Ticks_total_tdy
        {
            get { return _hdrx.Ticks_total_tdy; }
        }
        public int Time_start
        {
            get { return _hdrx.Time_start; }
        }
        public int Time_end
        {
            get { return _hdrx.Time_end; }
        }
        public double Open_interest
        {
            get { return _hdrx.Open_interest; }
        }
        public int Time_last
        {
            get { return _hdrx.Time_last; }
        }
        public int Exchange_last
        {
            get { return _hdrx.Exchange_last; }
        }
        public int Tick_direction
        {
            get { return _hdrx.Tick_direction; }
        }
        public byte[] Option_key
        {
            get { return _raw_header.Option_key; }
        }
        public double Yest_price_last
        {
            get { return _hdrx.Yest_price_last; }
        }
        public byte[] Yest_flags_last
        {
            get { return _raw_header.Yest_flags_last; }
        }
        public byte[] Flags_open
        {
            get { return _raw_header.Flags_open; }
        }
        public byte[] Flags_high
        {
            get { return _raw_header.Flags_high; }
        }
        /// <summary>
        /// Time_high and Time_low come from the raw header with no version gate, like the flag
        /// arrays around them.
        /// </summary>
        public int Time_high
        {
            get { return _raw_header.Time_high; }
        }
        public byte[] Flags_low
        {
            get { return _raw_header.Flags_low; }
        }
        public int Time_low
        {
            get { return _raw_header.Time_low; }
        }
        public int Size_bid
        {
            get { return _hdrx.Size_bid; }
        }
        public int Size_bid_tdy
        {
            get { return _hdrx.Size_bid_tdy; }
        }
        public int Size_ask
        {
            get { return _hdrx.Size_ask; }
        }
        public int Size_ask_tdy
        {
            get { return _hdrx.Size_ask_tdy; }
        }
        public int Condition_bid
        {
            get { return _hdrx.Condition_bid; }
        }
        public int Condition_ask
        {
            get { return _hdrx.Condition_ask; }
        }
        public int Condition_last
        {
            get { return _hdrx.Condition_last; }
        }
        public int Condition_market
        {
            get { return _hdrx.Condition_market; }
        }
        /// <summary>
        /// From here through Last_date every Last_ field is read from the raw header with no
        /// version gate. An old header must therefore supply them through the ReplyHeaderBase
        /// members these getters use.
        /// </summary>
        public double Last_price_open
        {
            get { return _raw_header.Last_price_open; }
        }

        public double Last_price_high
        {
            get { return _raw_header.Last_price_high; }
        }

        public double Last_price_low
        {
            get { return _raw_header.Last_price_low; }
        }

        public double Last_price_last
        {
            get { return _raw_header.Last_price_last; }
        }

        public double Last_price_bid
        {
            get { return _raw_header.Last_price_bid; }
        }

        public double Last_price_ask
        {
            get { return _raw_header.Last_price_ask; }
        }

        public double Last_bid_yield
        {
            get { return _raw_header.Last_bid_yield; }
        }

        public double Last_ask_yield
        {
            get { return _raw_header.Last_ask_yield; }
        }

        public int Last_volume_total
        {
            get { return _raw_header.Last_volume_total; }
        }

        public int Last_ticks_total
        {
            get { return _raw_header.Last_ticks_total; }
        }

        public int Last_size_bid
        {
            get { return _raw_header.Last_size_bid; }
        }

        public int Last_size_ask
        {
            get { return _raw_header.Last_size_ask; }
        }

        public int Last_date
        {
            get { return _raw_header.Last_date; }
        }

        /// <summary>
        /// This field exists from version 1. The other Properties_ fields need version 2, and below
        /// that the missing-value sentinel is returned instead.
        /// </summary>
        public byte Properties_header_info_is_set
        {
            get 
            {
                // The cast assumes every version 1 and above header derives from ReplyHeaderRaw.
                return (_raw_header.Version >= 1) ? ((ReplyHeaderRaw)_raw_header).Properties_header_info_is_set : FloatConv.BBValMissingByte;
            }
        }
        /// <summary>
        /// Version-gated getters return a FloatConv missing sentinel of the field's type, so
        /// callers must check for that sentinel rather than use the value as real data.
        /// </summary>
        public byte Properties_yellow_key
        {
            // A version 1 header gets the sentinel here, even though Properties_header_info_is_set
            // reads a real value from the same object.
            get
            {
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Properties_yellow_key : FloatConv.BBValMissingByte;
            }
        }
        public byte Properties_is_yield_quoted
        {
            get
            {
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Properties_is_yield_quoted : FloatConv.BBValMissingByte;
            }
        }
        public byte Properties_has_second_header
        {
            get
            {
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Properties_has_second_header : FloatConv.BBValMissingByte;
            }
        }
        public byte Properties_second_header_exists
        {
            get
            {
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Properties_second_header_exists : FloatConv.BBValMissingByte;
            }
        }
        public byte[] Properties_future_expansion
        {
            get
            {
                // The array field gets an array sentinel rather than null, so callers must compare
                // it with FloatConv.BBValMissingByteArr.
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Properties_future_expansion : FloatConv.BBValMissingByteArr;
            }
        }
        /// <summary>
        /// Unlike the Properties_ fields, this is returned ungated for every version.
        /// </summary>
        public int[] Filler
        {
            // Filler is declared on ReplyHeaderBase, so no cast is needed and every header type
            // answers it.
            get { return _raw_header.Filler; }
        }
        public short Subflag
        {
            // Each gated getter returns the sentinel that matches its return type: byte, byte
            // array, short, double or int.
            get
            {
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Subflag : FloatConv.BBValMissingShort;
            }
        }
        public short Subsubflag
        {
            get
            {
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Subsubflag : FloatConv.BBValMissingShort;
            }
        }
        public double Volume_scale
        {
            get
            {
                // This returns the same FloatConv.BBValMissing constant that the int-valued V2
                // getters below use, here as a double.
                return (_raw_header.Version >= 2) ? ((ReplyHeaderRaw)_raw_header).Volume_scale : FloatConv.BBValMissing;
            }
        }

        public byte[] Rt_pcs
        {
            get { return _hdrx.Rt_pcs; }
        }

        /// <summary>
        /// Dbday comes from the raw header ungated, while Date and Date_tdy just below go through
        /// ReplyHeaderX.
        /// </summary>
        public int Dbday
        {
            get { return _raw_header.Dbday; }
        }

        public int Date
        {
            get { return _hdrx.Date; }
        }
        public int Date_tdy
        {
            get { return _hdrx.Date_tdy; }
        }

        public int[] Future_use
        {
            get { return _hdrx.Future_use; }
        }

        /// <summary>
        /// This is the declared byte length of a V2 header. Deserialize relies on it to skip
        /// trailing bytes.
        /// </summary>
        public int Size
        {
            // These five getters cast to ReplyHeaderRawV2, the same type Deserialize assumes for
            // version 2 and above. Any header the factory returns with version 2 or higher must be
            // of that type, or the cast throws InvalidCastException.
            get { return (_raw_header.Version >= 2) ? ((ReplyHeaderRawV2)_raw_header).Size : FloatConv.BBValMissing; }
        }
        public int Api_flags
        {
            get { return (_raw_header.Version >= 2) ? ((ReplyHeaderRawV2)_raw_header).Api_flags : FloatConv.BBValMissing; }
        }

        /// <summary>
        /// The Earlier_ fields exist only on the V2 header, so every lower version gets the int
        /// sentinel.
        /// </summary>
        public int Earlier_date
        {
            get { return (_raw_header.Version >= 2) ? ((ReplyHeaderRawV2)_raw_header).Earlier_date : FloatConv.BBValMissing; }
        }
        public int Earlier_volume_total
        {
            get { return (_raw_header.Version >= 2) ? ((ReplyHeaderRawV2)_raw_header).Earlier_volume_total : FloatConv.BBValMissing; }
        }

        public int Earlier_ticks_total
        {
            get { return (_raw_header.Version >= 2) ? ((ReplyHeaderRawV2)_raw_header).Earlier_ticks_total : FloatConv.BBValMissing; }
        }

        /// <summary>
        /// The weather flags and everything after them come from ReplyHeaderX with no gate here.
        /// How they behave for an old header is decided inside ReplyHeaderX.
        /// </summary>
        public short Weather_sflag
        {
            get { return _hdrx.Weather_sflag; }
        }
        public short Weather_ssflag
        {
            get { return _hdrx.Weather_ssflag; }
        }
        public double Vwap
        {
            get { return _hdrx.Vwap; }
        }
        public double Vwap_tdy
        {
            get { return _hdrx.Vwap_tdy; }
        }
        public double Last_trade
        {
            get { return _hdrx.Last_trade; }
        }
        public double Last_trade_tdy
        {
            get { return _hdrx.Last_trade_tdy; }
        }
        public int Use_prev_close_prior_to_open
        {
            get { return _hdrx.Use_prev_close_prior_to_open; }
        }
        public int Lse_flags
        {
            get { return _hdrx.Lse_flags; }
        }
        public double Price_AT_trade
        {
            get { return _hdrx.Price_AT_trade; }
        }
        public double Price_AT_trade_tdy
        {
            get { return _hdrx.Price_AT_trade_tdy; }
        }
        public double Price_bid_indicative
        {
            get { return _hdrx.Price_bid_indicative; }
        }
        public double Yield_bid_indicative
        {
            get { return _hdrx.Yield_bid_indicative; }
        }
        public double Price_ask_indicative
        {
            get { return _hdrx.Price_ask_indicative; }
        }
        public double Yield_ask_indicative
        {
            get { return _hdrx.Yield_ask_indicative; }
        }
        public double Yest_yield_last
        {
            get { return _hdrx.Yest_yield_last; }
        }
        public double Price_mid
        {
            get { return _hdrx.Price_mid; }
        }
        public double Price_mid_tdy
        {
            get { return _hdrx.Price_mid_tdy; }
        }
        public double Yield_open
        {
            get { return _hdrx.Yield_open; }
        }
        public double Yield_open_tdy
        {
            get { return _hdrx.Yield_open_tdy; }
        }
        public double Yield_high
        {
            get { return _hdrx.Yield_high; }
        }
        public double Yield_high_tdy
        {
            get { return _hdrx.Yield_high_tdy; }
        }
        public double Yield_low
        {
            get { return _hdrx.Yield_low; }
        }
        public double Yield_low_tdy
        {
            get { return _hdrx.Yield_low_tdy; }
        }
        public double Yield_last
        {
            get { return _hdrx.Yield_last; }
        }
        public double Yield_last_tdy
        {
            get { return _hdrx.Yield_last_tdy; }
        }
        public double Yield_bid
        {
            get { return _hdrx.Yield_bid; }
        }
        public double Yield_ask
        {
            get { return _hdrx.Yield_ask; }
        }
        public int Cash_div_adjustment_intraday
        {
            get { return _hdrx.Cash_div_adjustment_intraday; }
        }
        public double Yest_Price_Last_Pdfe
        {
            get { return _hdrx.Yest_Price_Last_Pdfe; }
        }
        /// <summary>
        /// The 64-bit volumes sit alongside the int Volume_total and Volume_total_tdy above. Both
        /// sets are read from ReplyHeaderX, so callers can choose either width.
        /// </summary>
        public ulong Volume_Total_64
        {
            get { return _hdrx.Volume_Total_64; }
        }
        public ulong Volume_total_tdy_64
        {
            get { return _hdrx.Volume_total_tdy_64; }
        }
        /// <summary>
        /// Like the other ReplyHeaderX getters, this throws NullReferenceException if Deserialize
        /// has not completed, because _hdrx is still null.
        /// </summary>
        public double Equity_Turnover
        {
            get { return _hdrx.Equity_Turnover; }
        }
    }
}
