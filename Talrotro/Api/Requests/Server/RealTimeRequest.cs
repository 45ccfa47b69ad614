namespace Talrotro.Api.Requests.Server {
    using System;
    using Talrotro.Api.DataTypes;
    using CategorySubscription = Talrotro.Api.Replies.SubscriptionManager.CategorySubscription;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;

    /// <summary>
    /// RealTimeRequest
    /// </summary>
    sealed class RealTimeRequest : ServerRequest, ICloneable {
        /// <summary>
        /// The status starts as NoVWAP and only VWAPCheck can change it.
        /// </summary>
        private VWAPStatus _enumVWAPStatus;
        private bool _isCoreSubscriptionPresent; //prevents iterating through fields again
        private bool _isTickStream;

        /// <summary>
        /// Initializes a new instance of the RealtimeRequest class.
        /// </summary>
        public RealTimeRequest() {_enumVWAPStatus = VWAPStatus.NoVWAP;}
        /// <summary>
        /// Initializes a new instance of the RealtimeRequest class.
        /// </summary>
        /// <param name="obj"></param>
        public RealTimeRequest(RealTimeRequest obj) : base(obj) {
            // The copy constructor copies _enumVWAPStatus, so a clone keeps the VWAP status.
            _enumVWAPStatus = obj._enumVWAPStatus;
            _isCoreSubscriptionPresent = obj._isCoreSubscriptionPresent;
            _isTickStream = obj._isTickStream;
        }

        /// <summary>
        /// Initializes a new instance of the RealTimeRequest class.
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <param name="restraints"></param>
        public RealTimeRequest(RequestContainer clientRequest,RequestConstraints restraints) {
            _requestConstraints = restraints;
            _enumVWAPStatus = VWAPStatus.NoVWAP;
            Request.License = clientRequest.Request.License;
            Request.Monitor = clientRequest.Request.Monitor;
            Request.StatisticalData = clientRequest.Request.StatisticalData;
            _isTickStream = clientRequest.Request.IsTickStream;
            // The constructor never sets the core flag, so it stays false until a caller sets
            // IsCoreSubscriptionPresent.
            _isCoreSubscriptionPresent = false;
            Request.IsCCSubscription = clientRequest.Request.IsCCSubscription;
            Request.IsCoreSubscription = clientRequest.Request.IsCoreSubscription;
            Request.IsGreekSubscription = clientRequest.Request.IsGreekSubscription;
            Request.IsMarketDepthSubscription = clientRequest.Request.IsMarketDepthSubscription;
            Request.IsVWAPSubscription = clientRequest.Request.IsVWAPSubscription;
            Request.SubscriptionMode = clientRequest.Request.SubscriptionMode;
            Request.IsBidAskFilteredRequest = clientRequest.Request.IsBidAskFilteredRequest;
        }

        /// <summary>
        /// Returns true if the request is a tick stream.
        /// </summary>
        public bool IsTickStream {get {return _isTickStream;}}

        /// <summary>
        /// Determines whether or not the subscription
        /// definition requires the specified category.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public bool RequiresCategory(CategorySubscription.CategoryNames category) {
            switch(category) {
                case CategorySubscription.CategoryNames.Core:
                    return IsCoreSubscriptionPresent;
                case CategorySubscription.CategoryNames.ConditionCodes:
                    return RequiresConditionCodes;
                case CategorySubscription.CategoryNames.MarketDepth:
                    return RequiresMarketDepth;
                case CategorySubscription.CategoryNames.Greeks:
                    return RequiresGreek;
                // Each VWAP category uses its own check.
                case CategorySubscription.CategoryNames.TalrotroVWAP:
                    return RequiresTalrotroVWAP;
                case CategorySubscription.CategoryNames.MarketDefinedVWAP:
                    return RequiresMarketDefinedVWAP;
                case CategorySubscription.CategoryNames.BidAskFiltered:
                    return RequiresBidAskFiltered;
                case CategorySubscription.CategoryNames.BidAskOnly:
                    return RequiresBidAskOnly;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true if the Request includes fields
        /// that are basic (last_price, ask, bid, etc)
        /// </summary>
        public bool IsCoreSubscriptionPresent {
            get {return _isCoreSubscriptionPresent;}
            set {_isCoreSubscriptionPresent = value;}
        }

        /// <summary>
        /// Returns true if the Request includes BidAskFilter.
        /// </summary>
        public bool RequiresBidAskFiltered {
            get {
                foreach(Field f in Request.Fields) {
                    // A field counts here only if it is a plain core field and the request as a
                    // whole is bid/ask filtered.
                    if(!f.IsBidAskOnlyFiltered && !f.IsTalrotroVWAP && !f.IsConditionCode && !f.IsCustomVWAP && !f.IsGreek && !f.IsMarketDefinedVWAP && !f.IsMarketDepth && Request.IsBidAskFilteredRequest) { return true; }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns true if the Request includes BidAskOnly.
        /// </summary>
        public bool RequiresBidAskOnly {
            get {
                foreach(Field f in Request.Fields) {
                    if(f.IsBidAskOnlyFiltered && Request.IsBidAskFilteredRequest) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the Request includes
        /// Market Depth fields.
        /// </summary>
        public bool RequiresMarketDepth {
            get {
                // Market depth is reported whenever depth fields are present.
                foreach(Field f in Request.Fields) {
                    if(f.IsMarketDepth) {return true;}
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the Request includes
        /// Greek fields.
        /// </summary>
        public bool RequiresGreek {
            get {
                foreach(Field f in Request.Fields) {
                    if(f.IsGreek) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the Request includes
        /// Condition Code fields
        /// </summary>
        public bool RequiresConditionCodes {
            get {
                foreach(Field f in Request.Fields) {
                    if(f.IsConditionCode) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// If the Request requires custom
        /// VWAP Fields, it will return the custom field.
        /// Otherwise returns null;
        /// </summary>
        public Field RequiredCustomVWAPField {
            get {
                foreach(Field f in Request.Fields) {
                    // The first VWAP field in field order is the one that decides which VWAP type
                    // is subscribed.
                    if(f.IsMarketDefinedVWAP || f.IsTalrotroVWAP) return f;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns true if the Request contains
        /// Talrotro Vwap fields.
        /// </summary>
        public bool RequiresTalrotroVWAP {
            get {
                foreach(Field f in Request.Fields) {
                    if(f.IsTalrotroVWAP) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the Request contains
        /// Market Defined VWAP fields.
        /// </summary>
        public bool RequiresMarketDefinedVWAP {
            get {
                foreach(Field f in Request.Fields) {
                    if(f.IsMarketDefinedVWAP) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the Request contains
        /// any custom VWAP fields (Market Defined
        /// or Talrotro Vwap.
        /// </summary>
        public bool RequiresCustomVWAP {
            get {
                foreach(Field f in Request.Fields) {
                    if(f.IsCustomVWAP) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the category of the request.
        /// </summary>
        public CategorySubscription.CategoryNames GetCategory() {
            // Only the first field decides the category, and the fields list must not be empty.
            // The tests run in order, so a VWAP field wins over any other flag it also has.
            Field field = Request.Fields[0];
            if(field.IsTalrotroVWAP)
                return CategorySubscription.CategoryNames.TalrotroVWAP;
            if(field.IsMarketDefinedVWAP)
                return CategorySubscription.CategoryNames.MarketDefinedVWAP;
            if(field.IsConditionCode)
                return CategorySubscription.CategoryNames.ConditionCodes;
            else if(!field.IsBidAskOnlyFiltered && !field.IsTalrotroVWAP && !field.IsConditionCode && !field.IsCustomVWAP && !field.IsGreek && !field.IsMarketDefinedVWAP && !field.IsMarketDepth && Request.IsBidAskFilteredRequest) {
                return CategorySubscription.CategoryNames.BidAskFiltered;
            } else if(field.IsBidAskOnlyFiltered && Request.IsBidAskFilteredRequest) {
                return CategorySubscription.CategoryNames.BidAskOnly;
            } else if(field.IsMarketDepth)
                return CategorySubscription.CategoryNames.MarketDepth;
            else if(field.IsGreek)
                return CategorySubscription.CategoryNames.Greeks;
            return CategorySubscription.CategoryNames.Core;
        }

        /// <summary>
        /// Returns information informing SdkSession
        /// if the request is a VWAP subscription.
        /// </summary>
        public VWAPStatus VWAPStatus {get {return _enumVWAPStatus;}}

        /// <summary>
        /// Provides access to the BBComm DataServices Message.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            EnhancedSubscriptionType eServerSubscriptionType = (EnhancedSubscriptionType)0;
            bool isCoreSubscriptionPresent = false;
            bool isMarketDepthPresent = false;
            bool isGreeksPresent = false;
            bool isConditionCodesPresent = false;
            bool isBidAskOnlyFiltered = false;
            Message message;
            Field customVWAPField;
            // Each field is counted in just one group, in this order of priority: depth, then
            // greek, then condition code, then bid/ask-only, then core.
            foreach(Field f in Request.Fields) {
                if(f.IsMarketDepth)
                    isMarketDepthPresent = true;
                else if(f.IsGreek)
                    isGreeksPresent = true;
                else if(f.IsConditionCode)
                    isConditionCodesPresent = true;
                else if(f.IsBidAskOnlyFiltered)
                    isBidAskOnlyFiltered = true;
                else
                    isCoreSubscriptionPresent = true;

                // The loop stops early once every group has been seen, since more fields could not
                // change any flag.
                if(isMarketDepthPresent & isCoreSubscriptionPresent & isGreeksPresent & isConditionCodesPresent & isBidAskOnlyFiltered) {
                    // All the different types of subscriptions are present so might as well quit looping
                    break;
                }
            }

            // check for TalrotroVWAP or MarketDefinedVWAP cat
            customVWAPField = RequiredCustomVWAPField;
            // A VWAP field takes priority over everything else: the request becomes an atomic
            // subscription for the first security only, with the overrides sent as parallel
            // arrays.
            if(customVWAPField != null) {
                string[] overrideFieldValues = new string[Request.OverrideFieldValues.Count];
                Field[] overrideFields = new Field[Request.OverrideFieldValues.Count];
                int x = 0;
                foreach(OverrideFieldValue fieldValue in Request.OverrideFieldValues) {
                    overrideFieldValues[x] = fieldValue.Value;
                    overrideFields[x] = fieldValue.Field;
                    x++;
                }

                // We are requesting a custom VWAP cat subscription
                V1ClientRequest.VWAPType enVWAPType = (V1ClientRequest.VWAPType)0;
                if(customVWAPField.IsMarketDefinedVWAP) {
                    enVWAPType = (V1ClientRequest.VWAPType)1;
                }
                message = new AtomicSubscriptionRequestMessage((UInt32)_requestID,
                                                                addressFrom,
                                                                Request.Securities[0],
                                                                enVWAPType,
                                                                overrideFields,
                                                                overrideFieldValues);
            } else if(!isMarketDepthPresent && !isGreeksPresent && !isConditionCodesPresent && !Request.IsBidAskFilteredRequest) {
                message = (
                           new SubscriptionRequestMessage((UInt32)_requestID,
                                                          addressFrom,
                                                          Request.Securities.ToArray())
                          );
            } else {
                // With filtering on, core fields map to BidAskFiltered and bid/ask-only fields map
                // to BidAskOnly. With filtering off, both map to Core.
                if(Request.IsBidAskFilteredRequest) {
                    if(isCoreSubscriptionPresent) {
                        eServerSubscriptionType |= EnhancedSubscriptionType.BidAskFiltered;
                    }
                    if(isBidAskOnlyFiltered) {
                        eServerSubscriptionType |= EnhancedSubscriptionType.BidAskOnly;
                    }
                } else if(isCoreSubscriptionPresent || isBidAskOnlyFiltered) {
                    eServerSubscriptionType |= EnhancedSubscriptionType.Core;
                }
                if(isMarketDepthPresent) {
                    eServerSubscriptionType |= EnhancedSubscriptionType.MarketDepth;
                }
                if(isGreeksPresent) {
                    eServerSubscriptionType |= EnhancedSubscriptionType.Greeks;
                }
                if(isConditionCodesPresent) {
                    eServerSubscriptionType |= EnhancedSubscriptionType.ConditionCodes;
                }
                message =
                        new EnhancedSubscriptionRequestMessage((UInt32)_requestID,
                                        addressFrom,
                                        Request.Securities.ToArray(),
                                        eServerSubscriptionType);
            }
            return message;
        }

        /// <summary>
        /// Indidacte whether or not this subscription is a VWAP subscription.
        /// </summary>
        /// <param name="field"></param>
        public void VWAPCheck(Field field) {
            // The status moves from NoVWAP to VanillaVWAP only once, and only for monitored
            // requests whose field reference is 94.
            if(Request.Monitor && _enumVWAPStatus == VWAPStatus.NoVWAP && field.FieldReference == 94) {
                _enumVWAPStatus = VWAPStatus.VanillaVWAP;
            }
        }

        /// <summary>
        /// Returns a clone of the object.
        /// </summary>
        /// <returns></returns>
        public override Object Clone() {return new RealTimeRequest(this); }
    }
}
