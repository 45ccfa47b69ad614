/*
 * Converts a client request for intraday data into one of two data services messages. The
 * constructor copies the date range, bar size, aspect fields and display settings from the client
 * and keeps the factory's constraints. GetDataServicesMessage chooses a bar request when a
 * positive bar size is set and a raw tick request otherwise; RequiresConditionCodes feeds the tick
 * options.
 */
namespace Talrotro.Api.Requests.Server {
    using System;
    using System.Collections.Generic;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;

    /// <summary>
    /// IntradayRequest
    /// </summary>
    sealed class IntradayRequest : ServerRequest, ICloneable {

        /// <summary>
        /// Initializes a new instance of the IntradayRequest class.
        /// </summary>
        public IntradayRequest(){}
        /// <summary>
        /// Initializes a new instance of the IntradayRequest class.
        /// </summary>
        /// <param name="obj"></param>
        public IntradayRequest(IntradayRequest obj) : base(obj) {}

        /// <summary>
        /// Initializes a new instance of the IntradayRequest class.
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <param name="restraints"></param>
        public IntradayRequest(RequestContainer clientRequest,RequestConstraints restraints) {
            // Start and end are copied as plain DateTime values, unlike the extended-date handling
            // of interday requests.
            Request.StartDateTime = clientRequest.Request.StartDateTime;
            Request.EndDateTime = clientRequest.Request.EndDateTime;
            Request.SubscriptionMode = clientRequest.Request.SubscriptionMode;
            Request.AspectTimeBarSize = clientRequest.Request.AspectTimeBarSize;
            // Clears first so the aspect fields are exactly the client's, in the client's order.
            Request.AspectFields.Clear();
            Request.AspectFields.AddRange(clientRequest.Request.AspectFields);
            Request.NonTradingDayValue = clientRequest.Request.NonTradingDayValue;
            Request.License = clientRequest.Request.License;
            _requestConstraints = restraints;
            Request.ReverseChronological = clientRequest.Request.ReverseChronological;
            Request.DisplayAsQRM = clientRequest.Request.DisplayAsQRM;
            Request.StatisticalData = clientRequest.Request.StatisticalData;
        }

        /// <summary>
        /// Provides access to the Request's DataServices BBComm message.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            TimeseriesRequestMessage.Flags barDataFlags;
            // Tick options start at zero, meaning no option bits set, and gain bits below.
            EnhancedTimeseriesRequestMessage.IntradayRawTickOptions tickDataFlags = (EnhancedTimeseriesRequestMessage.IntradayRawTickOptions)0;
            Message retMsg = null;
            // A bar size of zero or less selects raw ticks. The bar message takes only the first
            // security and the first field's reference, so both lists must have at least one
            // entry.
            if(Request.AspectTimeBarSize > 0) {
                barDataFlags = TimeseriesRequestMessage.Flags.BTimeSeriesBARS;
                // Requests filled bars only when non-trading periods should show the previous
                // value.
                if(Request.NonTradingDayValue == NonTradingDayValue.PreviousDay)
                    barDataFlags |= TimeseriesRequestMessage.Flags.BTimeSeriesBARSFILL;
                retMsg = new TimeseriesRequestMessage(
                                      (UInt32)_requestID,
                                      addressFrom,
                                      barDataFlags,
                                      Request.Securities[0],
                                      Request.StartDateTime,
                                      Request.EndDateTime,
                                      Request.AspectTimeBarSize,
                                      (TimeseriesRequestMessage.FieldReference)Request.Fields[0].FieldReference
                                      );
            } else {
                // NOFILTER is assigned, not ORed, which is harmless because the options are still
                // zero here; a QRM display with a condition code field ends with both NOFILTER and
                // CC set.
                if(Request.DisplayAsQRM)
                    tickDataFlags = EnhancedTimeseriesRequestMessage.IntradayRawTickOptions.bIntraDayRawTickOptionNOFILTER;
                // The tick message carries all requested fields but, like the bar path, only the
                // first security.
                if(RequiresConditionCodes)
                    tickDataFlags |= EnhancedTimeseriesRequestMessage.IntradayRawTickOptions.bIntraDayRawTickOptionCC;
                retMsg = new EnhancedTimeseriesRequestMessage(
                                      (UInt32)_requestID,
                                      addressFrom,
                                      tickDataFlags,
                                      Request.Securities[0],
                                      Request.Fields.ToArray(),
                                      Request.StartDateTime,
                                      Request.EndDateTime
                                      );
            }
            return retMsg;
        }

        /// <summary>
        /// Returns true if the underlying request
        /// requires the messages generated to have the
        /// extended flags set.
        /// </summary>
        public bool RequiresConditionCodes {
            get {
                // Stops at the first condition code field; an empty field list gives false.
                foreach(Field f in Request.Fields) {if(f.IsConditionCode) return true;}
                return false;
            }
        }

        /// <summary>
        /// Returns a clone of the object.
        /// </summary>
        /// <returns></returns>
        public override Object Clone() { return new IntradayRequest(this); }
    }
}
