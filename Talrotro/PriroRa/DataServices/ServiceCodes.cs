using System;

namespace Talrotro.PriroRa.DataServices
{
    // The code tables of the data service protocol. The shipment gives no values for them beyond
    // the DataServiceCode enum (DataTypes.cs) and the replies' [ServiceCode] attributes; each value
    // below is the DataServiceCode of its exchange, so that a request and its reply agree. The few
    // that no exchange gives are chosen here, once.

    /// <summary>
    /// Service codes of the requests, passed as the request's service code.
    /// </summary>
    internal static class MessageTypeCode
    {
        public const int StaticRequest = (int)DataServiceCode.TimezoneRequest;
        public const int StaticRequestWithBlame = (int)DataServiceCode.StaticRequest;
        public const int StartMonitorRequestWithBlame = (int)DataServiceCode.SubscriptionRequest;
        public const int StopMonitorRequestWithBlame = (int)DataServiceCode.StopSubscriptionRequest;
        public const int StopSystemRequestWithBlame = (int)DataServiceCode.StopAllSubscriptionsRequest;
        public const int TickerLookupRequest = (int)DataServiceCode.TickerLookup;
        public const int TimeSeriesRequest = (int)DataServiceCode.IntradayRequest;
        public const int VersionRequestWithBlame = (int)DataServiceCode.ClientReportRequestFactory;
        public const int ApiUserRestrictionsReq = (int)DataServiceCode.ServerApiUserRestrictions;
        public const int ApiUserEntitlementsReq = (int)DataServiceCode.ServerApiUserEntitlements;
    }

    /// <summary>
    /// Service ids of the local and enhanced services.
    /// </summary>
    internal enum ServiceID
    {
        ApplicationInfoServiceID = DataServiceCode.ClientReportRequestFactory,
        LocalFeatureServiceID = DataServiceCode.EnableFeatures,
        EnhancedSubscriptionServiceID = DataServiceCode.EnhancedSubscriptionRequest,
        EnhancedSubscriptionStopServiceID = DataServiceCode.EnhancedStopSubscriptionRequest,
        EnhancedHistoryServiceID = DataServiceCode.EnhancedHistoryRequest,
    }

    internal enum MessageType
    {
        RtPermissionReq = DataServiceCode.RealtimePermissionRequest,
        ScRequestType = DataServiceCode.HeaderRequest,
    }

    internal enum BBCommMessageValue
    {
        /// <summary>
        /// The history reply answers under the enhanced history code, so the request asks under it.
        /// </summary>
        BBCOMM_HISTORICAL_DATA_QUERY = DataServiceCode.EnhancedHistoryRequest,
        BBCOMM_HOST_LOGON_QUERY = DataServiceCode.LogonStatus,
        BBCOMM_INTRADAY_RAW_TICK_DATA_QUERY = DataServiceCode.EnhancedIntradayRequest,
        BBCOMM_SAPI_USER_EXCH_ENTITLEMENTS_QUERY = DataServiceCode.ServerApiUserExchEntitlements,
        BBCOMM_SERVERAPI_SECURITY_ENTITLEMENTS_QUERY = DataServiceCode.ServerApiSecurityEntitlements,
    }

    /// <summary>
    /// Service codes of the replies of the reference, market and history data services.
    /// </summary>
    internal enum DataServiceProtocolServiceCodes
    {
        DataServiceMarketData = DataServiceCode.TickDataReply,
        DataServiceReferenceData = DataServiceCode.TickerLookup,
        DataServiceHistoryData = DataServiceCode.IntradayRequest,
    }

    internal enum V1APIMessageCodes
    {
        DESUBSCRIBE = DataServiceCode.AtomicStopSubscriptionRequest,
    }

    internal static class DataServiceProtocol
    {
        /// <summary>
        /// Values of a reply's PacketMisc.
        /// </summary>
        internal enum DataServiceProtocolFlags
        {
            /// <summary>More parts of the reply follow.</summary>
            IS_INCOMPLETE = 1,
        }
    }

    internal static class EnhancedSubscription
    {
        /// <summary>
        /// The most data names an enhanced subscription asks for, as many as the securities it
        /// may hold.
        /// </summary>
        public const int MaxNumberOfDataNames = 10;
    }

    /// <summary>
    /// Field reference ids that an intraday raw tick request maps to tick types; all distinct.
    /// They are the ids of these fields in the field table (LAST_PRICE stands for the trades).
    /// </summary>
    internal static class SAPIFieldId
    {
        public const int TRADE = 0x0001;
        public const int BID = 0x0002;
        public const int ASK = 0x0003;
        public const int BEST_BID = 0x001F;
        public const int BEST_ASK = 0x0020;
        public const int MID = 0x0023;
        public const int LAST_PRICE_QUOTE = 0x1100;
        public const int LAST_PRICE_QUOTE_EST = 0x1101;
    }

    /// <summary>
    /// Field reference ids that stand for a whole category of tick types: the condition code
    /// fields of the trades, bids and asks.
    /// </summary>
    internal static class FieldCategory
    {
        public const int Trade = 0x03B8;
        public const int Bid = 0x03B9;
        public const int Ask = 0x03BA;
    }
}
