/*
 * Decodes a classic market-data tick into raw fields and then into a typed view of its price,
 * size, yield or status data. DecodeTick reads a fixed 16-byte basic part, then an optional
 * variable-length long section, and finally calls DecodeTickData. DecodeTickData switches on the
 * tick type given at construction and writes into TickValues. TickValues is a union whose members
 * all start at byte zero, so after decoding only the member matching TickType holds meaningful
 * data. The raw fields stay public, so callers can also read Value, Size, Seconds and the flag
 * bytes directly.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Class to represent Classic Tick.
	/// </summary>
    class ClassicTick : BaseTick
    {
        #region Private Member Variables
        /// <summary>
        /// Bit in the monitor ID showing that a long section, with extra flag bytes and data words,
        /// follows the basic fields; hybrid ticks never read that section.
        /// </summary>
        private readonly int LongTickBit = 0x08000000;
        /// <summary>
        /// Position, counted from one, of the data word carrying a trade time; LongFlags[1] must
        /// reach this count before that word exists.
        /// </summary>
        private readonly int LocOfTimeLong = 3;
        /// <summary>
        /// Bit in LongFlags[2] that must be set before the trade time is taken from the long data.
        /// </summary>
        private readonly int TaggedDataPairBit = 0x80;


        /// <summary>
        /// Raw values as read. Most cases of DecodeTickData turn a Size of zero into the missing
        /// marker, while Seconds is kept only here.
        /// </summary>
        public int Size;
        public float Value;
        public int Seconds;

        /// <summary>
        /// These start as empty arrays so that the length checks in DecodeTickData work when no
        /// long section was read; DecodeTick replaces them.
        /// </summary>
        public byte[] Flags = new byte[] { };
        public byte[] LongFlags = new byte[] { };
        public byte[] LongData = new byte[] { };


        #endregion

        /// <summary>
        /// Class constructor.
        /// </summary>
        internal ClassicTick(int monid, int type)
        {
            // The type is a plain cast, so an int with no matching TickType member still builds a
            // tick and reaches the default case when decoded.
            _monitorID = monid;
            _tickType = (TickType)type;
            _isHybridTick = false;
        }

        internal ClassicTick(int monid, int type, bool isHybridTick)
        {
            _monitorID = monid;
            _tickType = (TickType)type;
            // A hybrid tick skips the long section even when its monitor ID carries LongTickBit.
            _isHybridTick = isHybridTick;
        }

        internal override void DecodeTick(HostOrderReader reader)
        {
            // FloatConv.r4ieeeIntel converts the first word from its wire float format to an IEEE
            // float. The basic fields follow in a fixed order, 16 bytes in all, and must be read
            // in this order to keep the reader aligned.
            this.Value = FloatConv.r4ieeeIntel(reader.ReadBytes(4));
            
            this.Size = reader.ReadInt32();
            
            this.Flags = reader.ReadBytes(4);
            
            this.Seconds = reader.ReadInt32();

            // The long section must be consumed whenever it is present, or later reads on the same
            // reader would start in the middle of this tick.
            if ((MonitorID & LongTickBit) != 0 && !_isHybridTick)
            {
                this.LongFlags = reader.ReadBytes(4);
                // LongFlags[1] counts 4-byte data words: a value of 3 reads 12 bytes, and zero
                // reads none and leaves LongData empty.
                int nBytes = LongFlags[1] * 4;
                if (nBytes > 0)
                    this.LongData = reader.ReadBytes(nBytes);
            }

            // This call must come after the reads above, since the switch uses Flags, LongFlags
            // and LongData.
            DecodeTickData();

        }


        /// <summary>
        /// Maps the raw fields onto the TickValues member for TickType. Prices go through
        /// FloatConv.bRound6, which keeps six significant digits: 12.345678 scales by 10000 to
        /// 123456.78, rounds to 123457 and gives 12.3457. Zero and the missing marker pass through
        /// unchanged.
        /// </summary>
        private void DecodeTickData()
        {
            switch (TickType)
            {
                case TickType.bTickTRADE:
                {
                    TickValues.Trade.Price = FloatConv.bRound6(this.Value);
                    // A Size of zero is stored as FloatConv.BBValMissing instead; the same pattern
                    // repeats in the cases below.
                    TickValues.Trade.Size = (Size != 0) ? Size : FloatConv.BBValMissing;
                    // Time starts as missing and is overwritten only when the long section holds
                    // at least three words and its tagged bit is set.
                    TickValues.Trade.Time = FloatConv.BBValMissing;
                    // For example, LongFlags[1] = 3 with bit 0x80 set in LongFlags[2] gives a
                    // 12-byte LongData, and the time is read from bytes 8 to 11 in the machine's
                    // byte order.
                    if (LongFlags.Length != 0 && LongFlags[1] >= LocOfTimeLong
                        && (LongFlags[2] & TaggedDataPairBit) != 0)
                    {
                        // The time is the third 4-byte word of LongData.
                        TickValues.Trade.Time = System.BitConverter.ToInt32(LongData, (LocOfTimeLong - 1) * 4);
                    }
                    break;
                }
                case TickType.bTickBT_LSE_LAST:
                {
                    // No time is decoded for this type, only price and size.
                    TickValues.BtLseLast.Price = FloatConv.bRound6(this.Value);
                    TickValues.BtLseLast.Size = (Size != 0) ? Size : FloatConv.BBValMissing;


                    break;
                }
                case TickType.bTickBID:
                {
                    TickValues.Bid.Price = FloatConv.bRound6(this.Value);
                    TickValues.Bid.Size = (Size != 0) ? Size : FloatConv.BBValMissing;
                    break;
                }
                case TickType.bTickBT_SEC_BID:
                {
                    // Secondary bid and ask carry a price only; Size is not copied.
                    TickValues.BtSecBid.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickASK:
                {
                    TickValues.Ask.Price = FloatConv.bRound6(this.Value);
                    TickValues.Ask.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickBT_SEC_ASK:
                {
                    TickValues.BtSecAsk.Price = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickBT_MID_PRICE:
                {
                    TickValues.BtMidPrice.Price = FloatConv.bRound6(this.Value);
                    TickValues.BtMidPrice.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }

                case TickType.bTickHIT:
                {
                    TickValues.Hit.Price = FloatConv.bRound6(this.Value);
                    TickValues.Hit.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickTAKE:
                {
                    TickValues.Take.Price = FloatConv.bRound6(this.Value);
                    TickValues.Take.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }

                case TickType.bTickVOLUME_UPDATE:
                {
                    TickValues.VolumeUpdate.Price = FloatConv.bRound6(this.Value);
                    TickValues.VolumeUpdate.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickSETTLE:
                {
                    TickValues.Settle.Price = FloatConv.bRound6(this.Value);
                    TickValues.AllPrice.Size = FloatConv.BBValMissing;

                    break;
                }

                case TickType.bTickBID_YIELD:
                {
                    TickValues.BidYield.Yield = FloatConv.bRound6(this.Value);
                    TickValues.BidYield.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickASK_YIELD:
                {
                    TickValues.AskYield.Yield = FloatConv.bRound6(this.Value);
                    TickValues.AskYield.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }

                case TickType.bTickVOLUME:
                {
                    // Volume keeps Size exactly as read, with no rounding and no missing
                    // substitution, so a zero volume stays zero.
                    TickValues.Volume.Volume = Size;

                    break;
                }

                case TickType.bTickOPEN:
                {
                    TickValues.Open.Price = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickHIGH:
                {
                    TickValues.High.Price = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickLOW:
                {
                    TickValues.Low.Price = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickMKT_INDICATOR:
                {

                    // Bit 0x08 of the first flag byte sets Trading and bit 0x04 sets Quotation;
                    // all other bits are ignored.
                    TickValues.MktIndicator.Trading = (((Flags[0] & 0x08) >> 3) != 0) ? true : false;
                    TickValues.MktIndicator.Quotation = (((Flags[0] & 0x04) >> 2) != 0) ? true : false;

                    byte[] exchMktStatus = new byte[4];
                    byte[] simplSecStatus = new byte[4];
                    // When the long section holds fewer than one or two words, the missing status
                    // falls back to four ASCII spaces. These read back as the integer 0x20202020
                    // (538976288) on either byte order.
                    if (LongData.Length < 4)
                    {
                        exchMktStatus = Encoding.UTF8.GetBytes("    ");
                    }
                    else
                    {
                        // Otherwise the first data word is the exchange status and the second is
                        // the simplified security status.
                        System.Buffer.BlockCopy(LongData, 0, exchMktStatus, 0, 4);
                    }

                    if (LongData.Length < 8)
                    {
                        simplSecStatus = Encoding.UTF8.GetBytes("    ");
                    }
                    else
                    {
                        System.Buffer.BlockCopy(LongData, 4, simplSecStatus, 0, 4);
                    }
                    TickValues.MktIndicator.ExchMktStatus = System.BitConverter.ToInt32(exchMktStatus, 0);
                    TickValues.MktIndicator.SimplSecStatus = System.BitConverter.ToInt32(simplSecStatus, 0);

                    break;
                }


                case TickType.bTickHIGH_YIELD:
                {
                    TickValues.HighYield.Yield = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickLOW_YIELD:
                {
                    TickValues.LowYield.Yield = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickYIELD:
                {
                    TickValues.Yield.Yield = FloatConv.bRound6(this.Value);

                    break;
                }

                case TickType.bTickAT_TRADE:
                {
                    TickValues.AtTrade.Price = FloatConv.bRound6(this.Value);
                    TickValues.AtTrade.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }


                case TickType.bTickVWAP:
                {
                    // VWAP uses its own rounding: values under 1000 keep four decimals, and each
                    // further power of ten drops one. For example, 1234.5678 becomes 1234.568, and
                    // values of 1000000 and above are rounded to whole numbers.
                    TickValues.Vwap.Price = FloatConv.bRoundVWAP(this.Value);
                    TickValues.Vwap.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }

                case TickType.bTickTHEO_PRICE:
                {
                    TickValues.TheoPrice.Price = FloatConv.bRound6(this.Value);
                    TickValues.TheoPrice.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }

                case TickType.bTickBID_WEIGHTED_AVG_SPREAD:
                {
                    TickValues.BidWeightedAvgSpread.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickASK_WEIGHTED_AVG_SPREAD:
                {
                    TickValues.AskWeightedAvgSpread.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickMIN_LIMIT:
                {
                    TickValues.MinLimit.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickMAX_LIMIT:
                {
                    TickValues.MaxLimit.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickMIN_LIMIT_OUT_OF_SESSION:
                {
                    TickValues.MinLimitOutOfSession.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickMAX_LIMIT_OUT_OF_SESSION:
                {
                    TickValues.MaxLimitOutOfSession.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickTRADING_PERIOD:
                {
                    
                    // This case uses the same layout as the market indicator case, except that the
                    // first data word is the trading period.
                    TickValues.TradingPeriod.Trading = (((Flags[0] & 0x08) >> 3) != 0) ? true : false;
                    TickValues.TradingPeriod.Quotation = (((Flags[0] & 0x04) >> 2) != 0) ? true : false;

                    byte[] tradingPeriod = new byte[4];
                    byte[] simplSecStatus = new byte[4];
                    if (LongData.Length < 4)
                    {
                        tradingPeriod = Encoding.UTF8.GetBytes("    ");
                    }
                    else
                    {
                        System.Buffer.BlockCopy(LongData, 0, tradingPeriod, 0, 4);
                    }
                    
                    if (LongData.Length < 8)
                    {
                        simplSecStatus = Encoding.UTF8.GetBytes("    ");
                    }
                    else
                    {
                        System.Buffer.BlockCopy(LongData, 4, simplSecStatus, 0, 4);
                    }
                    TickValues.TradingPeriod.TradingPeriod = System.BitConverter.ToInt32(tradingPeriod, 0);
                    TickValues.TradingPeriod.SimplSecStatus = System.BitConverter.ToInt32(simplSecStatus, 0);

                    break;
                }
                case TickType.bTickNYSE_LIQUIDITY_BID:
                {
                    TickValues.NyseLiquidityBid.Price = FloatConv.bRound6(this.Value);
                    TickValues.NyseLiquidityBid.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickNYSE_LIQUIDITY_ASK:
                {
                    TickValues.NyseLiquidityAsk.Price = FloatConv.bRound6(this.Value);
                    TickValues.NyseLiquidityAsk.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickEVAL_JAPANESE:
                {
                    TickValues.EvalJapanese.Price = FloatConv.bRound6(this.Value);
                    TickValues.AllPrice.Size = FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickINDICATIVE_BID:
                {
                    TickValues.IndicativeBid.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickINDICATIVE_ASK:
                {
                    TickValues.IndicativeAsk.Price = FloatConv.bRound6(this.Value);

                    break;
                }
                case TickType.bTickSETS_MID_PRICE:
                {
                    TickValues.AllPrice.Price = FloatConv.bRound6(this.Value);
                    // This type always stores a missing size, whatever Size holds.
                    TickValues.AllPrice.Size = FloatConv.BBValMissing;

                    break;
                }
                // Both types write to the shared AllPrice member.
                case TickType.bTickPRICE_UPDATE:
                case TickType.bTickMAN_TRADE_WITH_SIZE:
                {
                    TickValues.AllPrice.Price = FloatConv.bRound6(this.Value);
                    TickValues.AllPrice.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                case TickType.bTickPRE_POST_MARKET:
                {
                    TickValues.PrePostMarket.Price = FloatConv.bRound6(this.Value);
                    TickValues.PrePostMarket.Size = (Size != 0) ? Size : FloatConv.BBValMissing;

                    break;
                }
                // These types, and any value without a case, leave TickValues untouched, so it
                // keeps whatever this instance held before: zeros for a new tick.
                case TickType.bTickBT_BID_RECAP:
                case TickType.bTickBT_ASK_RECAP:
                case TickType.bTickBT_MKT_TURN:
                case TickType.bTick_API_INTERNAL:
                case TickType.bTickMARKET_DEPTH:
                case TickType.bTickALL_PRICE:
                default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Explicit layout with every member at offset 0 makes this a union. Its size is that of
        /// the largest member, and writing one member overwrites the bytes seen through all the
        /// others. Reading a member other than the one for TickType therefore gives reinterpreted
        /// data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct TickData
        {
            [FieldOffset(0)]
            public TRADE Trade;
            [FieldOffset(0)]
            public BID Bid;
            [FieldOffset(0)]
            public ASK Ask;
            [FieldOffset(0)]
            public HIT Hit;
            [FieldOffset(0)]
            public TAKE Take;
            [FieldOffset(0)]
            public SETTLE Settle;
            [FieldOffset(0)]
            public VOLUME Volume;
            [FieldOffset(0)]
            public OPEN Open;
            [FieldOffset(0)]
            public HIGH High;
            [FieldOffset(0)]
            public LOW Low;
            [FieldOffset(0)]
            public BID_YIELD BidYield;
            [FieldOffset(0)]
            public ASK_YIELD AskYield;
            [FieldOffset(0)]
            public BID_MKT_MAKER BidMktMaker;
            [FieldOffset(0)]
            public ASK_MKT_MAKER AskMktMaker;
            [FieldOffset(0)]
            public MKT_INDICATOR MktIndicator;
            [FieldOffset(0)]
            public BT_MID_PRICE BtMidPrice;
            [FieldOffset(0)]
            public BT_LSE_LAST BtLseLast;
            [FieldOffset(0)]
            public VOLUME_UPDATE VolumeUpdate;
            [FieldOffset(0)]
            public HIGH_YIELD HighYield;
            [FieldOffset(0)]
            public LOW_YIELD LowYield;
            [FieldOffset(0)]
            public YIELD Yield;
            [FieldOffset(0)]
            public THEO_PRICE TheoPrice;
            [FieldOffset(0)]
            public BID_WEIGHTED_AVG_SPREAD BidWeightedAvgSpread;
            [FieldOffset(0)]
            public ASK_WEIGHTED_AVG_SPREAD AskWeightedAvgSpread;
            [FieldOffset(0)]
            public MIN_LIMIT MinLimit;
            [FieldOffset(0)]
            public MAX_LIMIT MaxLimit;
            [FieldOffset(0)]
            public MIN_LIMIT_OUT_OF_SESSION MinLimitOutOfSession;
            [FieldOffset(0)]
            public MAX_LIMIT_OUT_OF_SESSION MaxLimitOutOfSession;
            [FieldOffset(0)]
            public TRADING_PERIOD TradingPeriod;
            [FieldOffset(0)]
            public NYSE_LIQUIDITY_BID NyseLiquidityBid;
            [FieldOffset(0)]
            public NYSE_LIQUIDITY_ASK NyseLiquidityAsk;
            [FieldOffset(0)]
            public EVAL_JAPANESE EvalJapanese;
            [FieldOffset(0)]
            public INDICATIVE_BID IndicativeBid;
            [FieldOffset(0)]
            public INDICATIVE_ASK IndicativeAsk;
            [FieldOffset(0)]
            public ALL_PRICE AllPrice;
            [FieldOffset(0)]
            public PRE_POST_MARKET PrePostMarket;
            [FieldOffset(0)]
            public BT_SEC_BID BtSecBid;
            [FieldOffset(0)]
            public BT_SEC_ASK BtSecAsk;
            [FieldOffset(0)]
            public AT_TRADE AtTrade;
            [FieldOffset(0)]
            public VWAP Vwap;
            /// <summary>
            /// DecodeTickData never writes RtApiMachine.
            /// </summary>
            [FieldOffset(0)]
            public RT_API_MACHINE RtApiMachine;

        }
        /// <summary>
        /// DecodeTickData fills this struct. As a struct field it is stored inline in the tick and
        /// starts zeroed.
        /// </summary>
        public ClassicTick.TickData TickValues;
    }
}
