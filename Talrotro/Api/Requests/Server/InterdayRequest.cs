/*
 * Converts a client request for daily-or-longer history into an EnhancedHistoryRequestMessage for
 * the data services connection. The constructor copies the client's period, date range, currency
 * and override settings into this server request and keeps the factory's constraints.
 * GetDataServicesMessage then builds one currency code per security, pairs override fields with
 * their values, and casts the request's periodicity and non-trading-day settings onto the
 * message's flag enums. Clone goes through the base copy constructor.
 */
namespace Talrotro.Api.Requests.Server {
    using System;
    using System.Collections.Generic;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.DataTypes.MetaData;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;
    using Talrotro.PriroRa.Util;

    /// <summary>
    /// InterdayRequest
    /// </summary>
    sealed class InterdayRequest : ServerRequest, ICloneable {

        /// <summary>
        /// Initializes a new instance of the InterdayRequest class.
        /// </summary>
        public InterdayRequest(){}
        /// <summary>
        /// Initializes a new instance of the InterdayRequest class.
        /// </summary>
        /// <param name="obj"></param>
        public InterdayRequest(InterdayRequest obj) : base(obj) {}

        /// <summary>
        /// Initializes a new instance of the InterdayRequest class.
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <param name="constraints"></param>
        public InterdayRequest(RequestContainer clientRequest,RequestConstraints constraints) {
            // Only these settings are carried over from the client request; anything not copied
            // here keeps the value this object was created with.
            Request.SubscriptionMode = clientRequest.Request.SubscriptionMode;
            Request.Periodicity = clientRequest.Request.Periodicity;
            // Prefers an extended date the client already supplied; otherwise builds one from
            // StartDateTime when its year is 1900 or later, so a DateTime dated 1899 leaves
            // StartExtendedDate as the client's null.
            if(clientRequest.Request.StartExtendedDate == null) {
                if(clientRequest.Request.StartDateTime.Year >= 1900)
                    Request.StartExtendedDate = new ExtendedDate(clientRequest.Request.StartDateTime);
                else Request.StartExtendedDate = clientRequest.Request.StartExtendedDate;
            } else
                Request.StartExtendedDate = clientRequest.Request.StartExtendedDate;
            // Same rule as the start date: a supplied EndExtendedDate wins, then an EndDateTime
            // from 1900 onward, otherwise the client's null is kept.
            if(clientRequest.Request.EndExtendedDate == null) {
                if(clientRequest.Request.EndDateTime.Year >= 1900)
                    Request.EndExtendedDate = new ExtendedDate(clientRequest.Request.EndDateTime);
                else 
                    Request.EndExtendedDate = clientRequest.Request.EndExtendedDate;
            } else 
                Request.EndExtendedDate = clientRequest.Request.EndExtendedDate;
            Request.DisplayNonTradingDays = clientRequest.Request.DisplayNonTradingDays;
            Request.NonTradingDayValue = clientRequest.Request.NonTradingDayValue;
            Request.License = clientRequest.Request.License;
            // Clears before copying so the list holds exactly the client's currencies in order;
            // position x is read as the currency for security x when the message is built.
            Request.Currencies.Clear();
            foreach(Currency cur in clientRequest.Request.Currencies)
                Request.Currencies.Add(cur);
            // Replaces any existing overrides with the client's, keeping their order for the
            // paired arrays built later.
            Request.OverrideFieldValues.Clear();
            Request.OverrideFieldValues.AddRange(clientRequest.Request.OverrideFieldValues);
            _requestConstraints = constraints;
            Request.ReverseChronological = clientRequest.Request.ReverseChronological;
            Request.DisplayAsYield = clientRequest.Request.DisplayAsYield;
            Request.QuoteGPA = clientRequest.Request.QuoteGPA;
            Request.MaxPoints = clientRequest.Request.MaxPoints;
            Request.StatisticalData = clientRequest.Request.StatisticalData;
        }

        /// <summary>
        /// Provides access to the request's DataServices BBComm message.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            // Override fields and values go into two parallel arrays of equal length, so index x
            // in one matches index x in the other.
            string[] overrideFieldValues = new string[Request.OverrideFieldValues.Count];
            Field[] overrideFields = new Field[Request.OverrideFieldValues.Count];
            EnhancedHistoryRequestMessage retMsg = null;
            // One currency code per security, in security order.
            int[] codes = new int[Request.Securities.Count];
            // With more securities than currencies, the supplied codes fill the front and the rest
            // are padded; for example 3 securities and 1 currency give codes {code of currency 0,
            // 1, 1}.
            if((Request.Securities != null)
                && (Request.Securities.Count > Request.Currencies.Count)) {
                Logger.WriteLineIf(
                    System.Diagnostics.TraceLevel.Warning,
                    "Number of supplied currencies is less than number of supplied securities: appending currencies with default USD values");
                codes = new int[Request.Securities.Count];
                for(int x = 0; x < Request.Currencies.Count; x++) {
                    codes[x] = Request.Currencies[x].BLPCode;
                }
                for(int x = Request.Currencies.Count; x < Request.Securities.Count; x++) {
                    // Each unmatched security gets the value 1.
                    codes.SetValue(1, x);
                }
            } else {
                // Otherwise each security reads the currency at its own index, so currency x pairs
                // with security x and any extra currencies are never read.
                for(int x = 0; x < Request.Securities.Count; x++) {
                    codes[x] = Request.Currencies[x].BLPCode;
                }
            }
            // These checks only log; they do not alter the codes already built above.
            if((Request.Currencies == null)
                || (Request.Currencies.Count <= 0)) {
                if(Logger.Level >= System.Diagnostics.TraceLevel.Info) {
                    Logger.WriteLine(
                        "Zero-length array of currencies supplied: defaulting to USD");
                }
            } else if((Request.Securities != null)
                && (Request.Securities.Count < Request.Currencies.Count)) {
                Logger.WriteLineIf(
                    System.Diagnostics.TraceLevel.Warning,
                    "Number of supplied currencies is greater than number of supplied securities: ignoring extra-currencies...");
            }

            // Splits each override entry into its field and its value at the same index.
            for(int x = 0; x < Request.OverrideFieldValues.Count; x++) {
                overrideFieldValues[x] = Request.OverrideFieldValues[x].Value;
                overrideFields[x] = Request.OverrideFieldValues[x].Field;
            }
            retMsg = new EnhancedHistoryRequestMessage(
                                           (UInt32)_requestID,
                                           addressFrom,
                                           Request.Securities.ToArray(),
                                           Request.Fields.ToArray(),
                                           codes,
                                           Request.StartExtendedDate,
                                           Request.EndExtendedDate,
                                           Request.MaxPoints,
                                           overrideFields,
                                           overrideFieldValues);
            // These casts keep the numeric value, so the request's periodicity, non-trading-day
            // and non-trading-value enums must line up number for number with the message's flag
            // enums.
            retMsg.Periodicity = (EnhancedHistoryRequestMessage.PeriodicityFlag)Request.Periodicity;
            retMsg.NonActiveDate = (EnhancedHistoryRequestMessage.NonActiveDateFlag)Request.DisplayNonTradingDays;
            retMsg.NonActiveDateDisplayFormat = (EnhancedHistoryRequestMessage.NonActiveDateDisplayFormatFlag)Request.NonTradingDayValue;
            // Yield is quoted when DisplayAsYield is set; otherwise price is used.
            if(Request.DisplayAsYield)
                retMsg.Quote = EnhancedHistoryRequestMessage.QuoteFlag.BHistoryxYIELD;
            else retMsg.Quote = EnhancedHistoryRequestMessage.QuoteFlag.BHistoryxPRICE;
            // QuoteGPA selects the GPA function; otherwise the close function is sent.
            if(Request.QuoteGPA)
                retMsg.Function = EnhancedHistoryRequestMessage.FunctionFlag.BHistoryxGPA;
            else retMsg.Function = EnhancedHistoryRequestMessage.FunctionFlag.BHistoryxCLOSE;
            return retMsg;
        }

        /// <summary>
        /// Ability to make a deep clone of a request.
        /// </summary>
        /// <returns></returns>
        public override Object Clone() {return new InterdayRequest(this); }
    }
}
