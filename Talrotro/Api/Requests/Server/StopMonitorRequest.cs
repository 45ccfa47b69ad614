/*
 * Turns a stop request into one of three outgoing messages. A non-enhanced request gives a plain
 * subscription stop. An enhanced request whose category set is exactly AtomicSubscription gives an
 * atomic desubscription carrying subscription handles. Any other enhanced request gives an
 * enhanced stop carrying monitor IDs and the category set. The constructors and AddCategory fix
 * the category set, and callers set MonIDs, SubscriptionHandles and EnhancedRequest before
 * GetDataServicesMessage builds the message from them, the inherited request ID and the caller's
 * address.
 */
using System;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.DataServices;
using CategorySubscription = Talrotro.Api.Replies.SubscriptionManager.CategorySubscription;

namespace Talrotro.Api.Requests.Server
{
    /// <summary>
    /// Builds the message that stops real-time subscriptions, by monitor IDs or, for atomic
    /// subscriptions, by subscription handles.
    /// </summary>
    internal sealed class StopMonitorRequest : ServerRequest, ICloneable
    {
        /// <summary>
        /// Monitor IDs are held as long and narrowed to int only when the message is built.
        /// </summary>
        private long[] _monIds;
        /// <summary>
        /// Read only on the atomic desubscription path; the other two messages never see the
        /// handles.
        /// </summary>
        private long[] _subscriptionHandles;
        /// <summary>
        /// False selects the plain stop message, which does not carry the category set at all.
        /// </summary>
        private bool _enhancedRequest;
        /// <summary>
        /// By default every category except AtomicSubscription is set, so a plain stop covers all
        /// of them.
        /// </summary>
        private EnhancedSubscriptionType _enhancedType = EnhancedSubscriptionType.Core |
            EnhancedSubscriptionType.MarketDepth |
            EnhancedSubscriptionType.Greeks |
            EnhancedSubscriptionType.ConditionCodes |
            EnhancedSubscriptionType.BidAskFiltered |
            EnhancedSubscriptionType.BidAskOnly;

        /// <summary>
        /// Gives a plain, non-enhanced stop with the same non-atomic category set as the field
        /// initializer.
        /// </summary>
        public StopMonitorRequest()
        {
            _enhancedRequest = false;
            _enhancedType = EnhancedSubscriptionType.Core |
            EnhancedSubscriptionType.MarketDepth |
            EnhancedSubscriptionType.Greeks |
            EnhancedSubscriptionType.ConditionCodes |
            EnhancedSubscriptionType.BidAskFiltered |
            EnhancedSubscriptionType.BidAskOnly;
        }

        /// <summary>
        /// Takes the category set as given, so enhancedRequest true with exactly AtomicSubscription
        /// selects the handle-based message.
        /// </summary>
        public StopMonitorRequest(bool enhancedRequest, EnhancedSubscriptionType enhancedType)
        {
            _enhancedRequest = enhancedRequest;
            _enhancedType = enhancedType;
        }

        /// <summary>
        /// Both VWAP categories map to AtomicSubscription, which is stopped by handle and not by
        /// monitor ID.
        /// </summary>
        public StopMonitorRequest(CategorySubscription.CategoryNames category)
        {
            // Always enhanced, so a request built here never produces the plain stop message.
            _enhancedRequest = true;
            // A category matched by no case leaves _enhancedType at its field-initializer value,
            // the full non-atomic set.
            switch (category)
            {
                case CategorySubscription.CategoryNames.Core:
                    _enhancedType = EnhancedSubscriptionType.Core;
                    break;
                case CategorySubscription.CategoryNames.BidAskFiltered:
                    _enhancedType = EnhancedSubscriptionType.BidAskFiltered;
                    break;
                case CategorySubscription.CategoryNames.BidAskOnly:
                    _enhancedType = EnhancedSubscriptionType.BidAskOnly;
                    break;
                case CategorySubscription.CategoryNames.TalrotroVWAP:
                    _enhancedType = EnhancedSubscriptionType.AtomicSubscription;
                    break;
                case CategorySubscription.CategoryNames.ConditionCodes:
                    _enhancedType = EnhancedSubscriptionType.ConditionCodes;
                    break;
                case CategorySubscription.CategoryNames.Greeks:
                    _enhancedType = EnhancedSubscriptionType.Greeks;
                    break;
                case CategorySubscription.CategoryNames.MarketDefinedVWAP:
                    _enhancedType = EnhancedSubscriptionType.AtomicSubscription;
                    break;
                case CategorySubscription.CategoryNames.MarketDepth:
                    _enhancedType = EnhancedSubscriptionType.MarketDepth;
                    break;
            }

        }

        /// <summary>
        /// The ID and handle arrays are cloned, so changing the copy's arrays leaves the source
        /// untouched; the base constructor copies subscribers and clones the inner Request.
        /// </summary>
        public StopMonitorRequest(StopMonitorRequest obj)
            : base(obj)
        {
            _enhancedRequest = obj._enhancedRequest;
            _enhancedType = obj._enhancedType;
            _monIds = obj._monIds == null ? null : (long[])obj._monIds.Clone();
            _subscriptionHandles = obj._subscriptionHandles == null ? null : (long[])obj._subscriptionHandles.Clone();
        }

        /// <summary>
        /// ORs the category into the set; starting from the default constructor the set already
        /// holds every non-atomic category.
        /// </summary>
        public void AddCategory(CategorySubscription.CategoryNames category)
        {
            // Example: after the default constructor, adding TalrotroVWAP gives the non-atomic set
            // plus AtomicSubscription; that no longer equals AtomicSubscription alone, so
            // GetDataServicesMessage builds an enhanced stop by monitor ID and MonIDs must be set.
            switch (category)
            {
                case CategorySubscription.CategoryNames.Core:
                    _enhancedType |= EnhancedSubscriptionType.Core;
                    break;
                case CategorySubscription.CategoryNames.BidAskFiltered:
                    _enhancedType |= EnhancedSubscriptionType.BidAskFiltered;
                    break;
                case CategorySubscription.CategoryNames.BidAskOnly:
                    _enhancedType |= EnhancedSubscriptionType.BidAskOnly;
                    break;
                case CategorySubscription.CategoryNames.TalrotroVWAP:
                    _enhancedType |= EnhancedSubscriptionType.AtomicSubscription;
                    break;
                case CategorySubscription.CategoryNames.ConditionCodes:
                    _enhancedType |= EnhancedSubscriptionType.ConditionCodes;
                    break;
                case CategorySubscription.CategoryNames.Greeks:
                    _enhancedType |= EnhancedSubscriptionType.Greeks;
                    break;
                case CategorySubscription.CategoryNames.MarketDefinedVWAP:
                    _enhancedType |= EnhancedSubscriptionType.AtomicSubscription;
                    break;
                case CategorySubscription.CategoryNames.MarketDepth:
                    _enhancedType |= EnhancedSubscriptionType.MarketDepth;
                    break;
            }
        }

        public long[] MonIDs
        {
            get { return _monIds; }
            set { _monIds = value; }
        }

        public long[] SubscriptionHandles
        {
            get { return _subscriptionHandles; }
            set { _subscriptionHandles = value; }
        }

        public bool EnhancedRequest
        {
            get { return _enhancedRequest; }
            set { _enhancedRequest = value; }
        }

        /// <summary>
        /// Has no setter; only the constructors and AddCategory change the category set.
        /// </summary>
        public EnhancedSubscriptionType SubscriptionType
        {
            get { return _enhancedType; }
        }

        public override Message GetDataServicesMessage(int addressFrom)
        {
            Message message;
            // Stays null when there are no monitor IDs, and that null is what the built message
            // receives.
            int[] monIDsIntArray = null;
            // _monIds.Length may be 0 for Topic Subscription requests
            if (_monIds != null && _monIds.Length > 0)
                monIDsIntArray = new int[_monIds.Length];
            // Reads _monIds.Length without the null check above, so MonIDs must be set for any
            // type other than a lone AtomicSubscription.
            if (_enhancedType != EnhancedSubscriptionType.AtomicSubscription)
            {
                // Example: _monIds {5, 9} fills the int array as {5, 9}; with an empty _monIds the
                // loop does not run and the array stays null.
                for (int i = 0; i < _monIds.Length; ++i)
                {
                    // Convert.ToInt32 throws OverflowException when an ID does not fit in an int.
                    monIDsIntArray[i] = Convert.ToInt32(_monIds[i]);
                }
            }
            // Plain stop: the category set is left out and only the monitor IDs identify what
            // stops.
            if (!_enhancedRequest)
            {
                message = new SubscriptionStopRequestMessage(
                    (uint)_requestID,
                    addressFrom,
                    monIDsIntArray);
            }
            else
            {
                // Only the exact single AtomicSubscription flag takes this path; any combined set
                // goes by monitor ID.
                if (_enhancedType == EnhancedSubscriptionType.AtomicSubscription)
                {
                    // Monitor IDs are not passed here; the subscription handles alone identify the
                    // atomic subscriptions to stop.
                    message = new AtomicDesubscriptionRequestMessage(
                        (uint)_requestID,
                        addressFrom,
                        _subscriptionHandles);
                }
                else
                {
                    // Sends the monitor IDs together with the whole category set, so several
                    // categories can be stopped by one message.
                    message = new EnhancedSubscriptionStopRequestMessage(
                        (uint)_requestID,
                        addressFrom,
                        monIDsIntArray,
                        _enhancedType);
                }
            }
            return message;
        }

        public override object Clone()
        {
            return new StopMonitorRequest(this);
        }
    }
}
