/*
 * Turns a classic market-data tick into a reply object. The reply holds the tick's scalar fields,
 * its flag and data byte arrays, and a union of value structs, one per tick type. The internal
 * constructor gives BaseTickReply the tick's monitor ID, the given securities and the tick type.
 * It then copies the scalar and array fields and fills the union through the Trade member and
 * BidMktMaker.Value, since every union member starts at the same byte. To read a value, pick the
 * TickValues member that matches the tick type; GetBaseTickReply returns the same object typed as
 * its base.
 */
using System;
using System.Runtime.InteropServices;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.DataServices;

namespace Talrotro.Api
{
	public partial class ClassicTickReply : BaseTickReply
	{
        /// <summary>
        /// Union of the per-tick-type layouts: every member sits at offset zero, so they all
        /// overlap and a write through any one of them changes the bytes the others read. For
        /// example, Trade.Price and Bid.Price are the same eight bytes, so after the constructor
        /// stores a trade price of 101.5, Bid.Price also reads 101.5.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct TickData 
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
            [FieldOffset(0)]
            public RT_API_MACHINE RtApiMachine;
        }

        public struct ALL_PRICE 
        {
            public double Price;
            public int Size;

        }
        public struct ASK 
        {
            public double Price;
            public int Size;
        }
		public struct ASK_BEST 
        {
			public double Price;
			public int Size;
		}
        public struct ASK_MKT_MAKER 
        {
            public double Price;
            public int Size;
            public int MktMaker;
            public int Value;
        }
        public struct ASK_WEIGHTED_AVG_SPREAD 
        {
            public double Price;
        }
		public struct ASK_YIELD 
        {
			public double Yield;
			public int Size;
		}
        public struct AT_TRADE 
        {
			public double Price;
			public int Size;
		}
		
        public struct BID 
        {
            public double Price;
            public int Size;
        }
		public struct BID_BEST 
        {
			public double Price;
			public int Size;
		}
        public struct BID_MKT_MAKER 
        {
            public double Price;
            public int Size;
            public int MktMaker;
            /// <summary>
            /// With sequential layout, Price takes bytes 0 to 7, Size 8 to 11, MktMaker 12 to 15,
            /// and Value 16 to 19, past the sixteen bytes TRADE covers; ASK_MKT_MAKER.Value uses
            /// the same four bytes.
            /// </summary>
            public int Value;
        }
        public struct BID_WEIGHTED_AVG_SPREAD 
        {
            public double Price;
        }
		public struct BID_YIELD 
        {
			public double Yield;
			public int Size;
		}
        public struct BT_LSE_LAST 
        {
			public double Price;
			public int Size;
		}
        public struct BT_MID_PRICE 
        {
			public double Price;
			public int Size;
		}
        public struct BT_SEC_ASK 
        {
			public double Price;
		}
        public struct BT_SEC_BID 
        {
			public double Price;
		}
        public struct EVAL_JAPANESE 
        {
			public double Price;
		}
        public struct HIGH 
        {
			public double Price;
		}
		public struct HIGH_YIELD 
        {
			public double Yield;
		}
        public struct HIT 
        {
			public double Price;
			public int Size;
		}
        public struct INDICATIVE_ASK 
        {
			public double Price;
		}
        public struct INDICATIVE_BID 
        {
			public double Price;
		}
        public struct LOW 
        {
			public double Price;
		}
		public struct LOW_YIELD 
        {
			public double Yield;
		}
        public struct MAX_LIMIT 
        {
            public double Price;
        }
        public struct MAX_LIMIT_OUT_OF_SESSION 
        {
            public double Price;
        }
        public struct MIN_LIMIT 
        {
            public double Price;
        }
        public struct MIN_LIMIT_OUT_OF_SESSION 
        {
            public double Price;
        }
        public struct MKT_INDICATOR
        {
            public bool Trading;
            public bool Quotation;
            public int ExchMktStatus;
            public int SimplSecStatus;
        }
        public struct NYSE_LIQUIDITY_ASK 
        {
            public double Price;
            public int Size;
        }
        public struct NYSE_LIQUIDITY_BID 
        {
            public double Price;
            public int Size;
        }
        public struct OPEN 
        {
			public double Price;
		}
        public struct PRE_POST_MARKET 
        {
			public double Price;
			public int Size;
		}
        public struct SETTLE 
        {
			public double Price;
		}
        public struct TAKE 
        {
			public double Price;
			public int Size;
		}
        public struct THEO_PRICE 
        {
			public double Price;
			public int Size;
		}
        /// <summary>
        /// Price occupies bytes 0 to 7, Size 8 to 11 and Time 12 to 15, so writing all three sets
        /// the leading sixteen bytes that lie under the first fields of every other union member.
        /// </summary>
        public struct TRADE
        {
			public double Price;
			public int Size;
			public int Time;
		}
        public struct TRADING_PERIOD 
        {
            public bool Trading;
            public bool Quotation;
            public int TradingPeriod;
            public int SimplSecStatus;
        }
        public struct VOLUME 
        {
			public int Volume;
		}
        public struct VOLUME_UPDATE 
        {
			public double Price;
			public int Size;
		}
        public struct VWAP
        {
			public double Price;
			public int Size;
		}
        public struct YIELD 
        {
			public double Yield;
		}

        public int Size;
        /// <summary>
        /// The byte arrays start out empty, but the constructor replaces them with whatever the
        /// tick holds, so after construction they are null if the tick's are.
        /// </summary>
        public byte[] Flags = new byte[0];
        public float Value;
        public int Seconds;
        public byte[] LongFlags = new byte[0];
        public byte[] LongData = new byte[0];
        /// <summary>
        /// The constructor fills this only through Trade and BidMktMaker.Value; the other members
        /// read the same overlapping bytes.
        /// </summary>
        public TickData TickValues;

		/// <summary>
		/// The base constructor receives the tick's monitor ID, the given securities and the tick
		/// type cast to int; the fields below are copied straight from the tick.
		/// </summary>
		internal ClassicTickReply(Security[] securities,
                                  ClassicTick tick)
            : base(tick.MonitorID, securities, (int)tick.TickType)
        {
            Size = tick.Size;
            Flags = tick.Flags;
            Value = tick.Value;
            Seconds = tick.Seconds;
            LongFlags = tick.LongFlags;
            LongData = tick.LongData;

            // Because the members overlap, setting Trade's Price, Size and Time also sets, for
            // example, Bid.Price and Bid.Size or High.Price, which sit at the same offsets.
            TickValues.Trade.Price = tick.TickValues.Trade.Price;
            TickValues.Trade.Size = tick.TickValues.Trade.Size;
            TickValues.Trade.Time = tick.TickValues.Trade.Time;

            // Value sits at offset 16, beyond the bytes the Trade copy covers, so it is copied on
            // its own; AskMktMaker.Value reads the same int.
            TickValues.BidMktMaker.Value = tick.TickValues.BidMktMaker.Value;

            // Set the reply type
            _replyType = ReplyType.ClassicTickReply;
		}

        /// <summary>
        /// For getting the tick as a BaseTickReply type, you can then determine which the actual type.
        /// </summary>
        [CLSCompliant(false)]
        public override BaseTickReply GetBaseTickReply()
        {
            return this;
        }
	}
}
