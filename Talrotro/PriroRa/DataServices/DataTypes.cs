/*
 * Declares the request and reply codes, intraday reply kinds and subscription option flags of a
 * data service protocol, together with the value types that hold decoded ticks and history fields.
 * RawTick carries a tick's time, type, value, flags and size, plus a TickData union in which every
 * per-type payload struct sits at offset zero, so they share storage and writing one changes what
 * the others read. HistoryField holds one dated value of an enhanced history reply. The remaining
 * structs are per-tick-type payloads, and only some of them appear in the union.
 */
namespace Talrotro.PriroRa.DataServices
{
    using System;
    using System.Runtime.InteropServices;

    #region Enumeration

    /// <summary>
    /// Each member has an explicit, non-sequential value, so adding or reordering members leaves
    /// the others' numbers unchanged, while editing a value changes the number that member stands
    /// for.
    /// </summary>
    enum DataServiceCode
    {
        TickerLookup = 13,
        TimezoneRequest = 3,
        TickDataReply = 4,
        HistoryRequest = 61,
        IntradayRequest = 30,
        StaticRequest = 37,
        HeaderRequest = 87,
        SubscriptionRequest = 49,
        EnhancedSubscriptionRequest = 68,
        StopSubscriptionRequest = 5,
        EnhancedStopSubscriptionRequest = 69,
        StopAllSubscriptionsRequest = 6,
        EnableFeatures = 22,
        ClientReportRequestFactory = 17,
        RealtimePermissionRequest = 67,
        ServerApiUserRestrictions = 70,
        ServerApiUserEntitlements = 71,
        ServerApiSecurityEntitlements = 72,
        LogonStatus = 74,
        EnhancedIntradayRequest = 75,
        AtomicSubscriptionRequest = 76,
        AtomicStopSubscriptionRequest = 77,
        AtomicSubscriptionData = 78,
        ServerApiUserExchEntitlements = 80,
        EmptyRequest = 89,
        EnhancedHistoryRequest = 95,
    }

    /// <summary>
    /// The values 2, 256 and 1024 have no bits in common, so ENHANCED_EVENTS can't be mistaken for
    /// either request kind even when tested by mask.
    /// </summary>
    enum IntraDayType
    {
        BTimeSeriesBARS = 2,
        BTimeSeriesRAWTICKS = 256,
        /// <summary>
        /// The events of an enhanced time series reply; the value is chosen here, apart from the
        /// request flags.
        /// </summary>
        ENHANCED_EVENTS = 1024,
    }

    /// <summary>
    /// Each member is a single bit, so options combine with OR and are tested with AND; for example
    /// Core | Greeks is 0x05, and 0x05 &amp; Greeks is non-zero.
    /// </summary>
    [Flags]
    enum EnhancedSubscriptionType : int
    {
        Core = 0x01,
        MarketDepth = 0x02,
        Greeks = 0x04,
        ConditionCodes = 0x08,
        BidAskFiltered = 0x10,
        BidAskOnly = 0x20,
        AtomicSubscription = 0x40,
    }

    #endregion

    #region Data Types

    /// <summary>
    /// Flags is an array reference and is null in a default RawTick; copying the struct copies that
    /// reference, so both copies see the same array.
    /// </summary>
    struct RawTick
    {
        public DateTime Time;
        public MetaData.TickType Type;
        public double Value;
        public Byte[] Flags;
        public TickData TickValues;
        public int Size;

        /// <summary>
        /// Every member starts at offset zero, so the union is as large as its largest member; a
        /// member holding an object reference here would stop the type from loading, because the
        /// runtime rejects a reference overlapping other fields.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct TickData
        {
            /// <summary>
            /// TRADE, HIT, TAKE and SETTLE all begin with a double Price, so after writing
            /// Trade.Price = 12.5, reading Settle.Price also yields 12.5.
            /// </summary>
            [FieldOffsetAttribute(0)]
            public TRADE Trade;

            [FieldOffsetAttribute(0)]
            public BID Bid;

            [FieldOffsetAttribute(0)]
            public ASK Ask;

            [FieldOffsetAttribute(0)]
            public BID_BEST BidBest;

            [FieldOffsetAttribute(0)]
            public ASK_BEST AskBest;

            [FieldOffsetAttribute(0)]
            public HIT Hit;

            [FieldOffsetAttribute(0)]
            public TAKE Take;

            [FieldOffsetAttribute(0)]
            public SETTLE Settle;

            [FieldOffsetAttribute(0)]
            public BID_YIELD BidYield;

            [FieldOffsetAttribute(0)]
            public ASK_YIELD AskYield;

            [FieldOffsetAttribute(0)]
            public BID_MKT_MAKER BidMktMaker;

            [FieldOffsetAttribute(0)]
            public ASK_MKT_MAKER AskMktMaker;

            [FieldOffsetAttribute(0)]
            public AT_TRADE AtTrade;

            [FieldOffsetAttribute(0)]
            public BT_MID_PRICE BtMidPrice;
        } 
    }
    #endregion

    #region Enhanced history request answer
    /// <summary>
    /// IsString tells which of DoubleValue or StringValue holds the value; in a default instance it
    /// is false and StringValue is null.
    /// </summary>
    struct HistoryField
    {
        public DateTime Date;
        public double DoubleValue;
        public string StringValue;
        public bool IsString;
    }
    #endregion

    #region RawTick fields declaration

    struct TRADE
    {
        public double Price;
        public int Size;
        public int Time;
    }

    struct HIT
    {
        public double Price;
        public int Size;
    }

    struct TAKE
    {
        public double Price;
        public int Size;
    }

    struct SETTLE
    {
        public double Price;
    }

    struct HIGH
    {
        public double Price;
    }

    struct LOW
    {
        public double Price;
    }

    struct OPEN
    {
        public double Price;
    }

    struct VOLUME
    {
        public int Volume;
    }

    struct VOLUME_UPDATE
    {
        public double Price;
        public int Size;
    }

    struct VWAP
    {
        public double Price;
        public int Size;
    }

    struct MAX_LIMIT
    {
        public double Price;
    }

    struct MAX_LIMIT_OUT_OF_SESSION
    {
        public double Price;
    }

    struct MIN_LIMIT
    {
        public double Price;
    }

    struct MIN_LIMIT_OUT_OF_SESSION
    {
        public double Price;
    }

    /// <summary>
    /// Same shape as MKT_INDICATOR except that the third field is TradingPeriod instead of
    /// ExchMktStatus.
    /// </summary>
    struct TRADING_PERIOD
    {
        public Boolean Trading;
        public Boolean Quotation;
        public int TradingPeriod;
        public int SimplSecStatus;
    }

    struct THEO_PRICE
    {
        public double Price;
        public int Size;
    }

    struct NYSE_LIQUIDITY_BID
    {
        public double Price;
        public int Size;
    }

    struct NYSE_LIQUIDITY_ASK
    {
        public double Price;
        public int Size;
    }

    struct PRE_POST_MARKET
    {
        public double Price;
        public int Size;
    }

    struct INDICATIVE_BID
    {
        public double Price;
    }

    struct INDICATIVE_ASK
    {
        public double Price;
    }

    struct EVAL_JAPANESE
    {
        public double Price;
    }

    struct BUY_SELL_INFO
    {
        public int BuyingInstitution;
        public int Buying;
        public int PreviousBuying;
        public int SellingInstitution;
        public int Selling;
        public int PreviousSelling;
    }

    struct YIELD
    {
        public double Yield;
    }

    struct HIGH_YIELD
    {
        public double Yield;
    }

    struct LOW_YIELD
    {
        public double Yield;
    }

    public struct RT_API_MACHINE
    {
        public int LiveDataSource;
    }

    struct ALL_PRICE_VALUE
    {
        /// <summary>
        /// Exchange is a raw pointer-sized value, and copying the struct copies only the address,
        /// not the data it points to.
        /// </summary>
        public IntPtr Exchange;
        public double Value;
    }

    struct MKT_INDICATOR
    {
        public Boolean Trading;
        public Boolean Quotation;
        public int ExchMktStatus;
        public int SimplSecStatus;  
    }
    #endregion
}
