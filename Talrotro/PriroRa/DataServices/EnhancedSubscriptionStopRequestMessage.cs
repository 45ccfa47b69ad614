/*
 * Builds a request that stops enhanced subscriptions by monitor ID. The constructor stores the IDs
 * and the type set and caps the ID count at 100,000. SerializeMessageBody writes the IP address,
 * the ID count, each ID in array order, then the type count and the type values. The type section
 * uses the same counting and fixed order as the enhanced-subscription request.
 */
using System;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    // The EnhancedSubscriptionStopRequestMessage is used to request for enhanced subscriptions
    // The client must expect a enhanced subscription response.
    //
    // Enhanced subscription services are a synchronous (non-blocking) API
    // Enhanced subscription requests allows a maximum of 100k subscriptions per request
    // 

    internal sealed class EnhancedSubscriptionStopRequestMessage : ClientRequest
    {
        #region Fields
        Int32 _IPv4Address;
        Int32[] _monitorIDs;
        EnhancedSubscriptionType _subscriptionType;
        /// <summary>
        /// The limit on IDs per request; going over it makes the constructor throw
        /// ArgumentException.
        /// </summary>
        readonly int _DefaultMaxSubscriptions = 100000;
        #endregion

        #region Constructor
        // Constructor for the Sender
        // Requires the IP address passed in host-normal order.
        public EnhancedSubscriptionStopRequestMessage(UInt32 correlationID, Int32 addressFrom, Int32[] monitorIDs, EnhancedSubscriptionType subscriptionType) :
            base(correlationID, (byte)ServiceID.EnhancedSubscriptionStopServiceID)
        {
            _IPv4Address = addressFrom;
            _monitorIDs = monitorIDs;
            _subscriptionType = subscriptionType;
            #region Nulls, Ranges, Lengths, etc Checks
            // monitorIDs must be non-null because its Length is read here. An empty array passes
            // and sends a count of 0 with no IDs.
            if (_monitorIDs.Length > _DefaultMaxSubscriptions)
            {
                throw new System.ArgumentException("Number of subscriptions is greater than maximum of " + _DefaultMaxSubscriptions, "monitorIDs");
            }
            #endregion
        }
        #endregion

        #region ClientRequest Implementation 

        public override void SerializeMessageBody()
        {
            NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

            // write network normal data unchanged otherwise

            // write network normal IP address
            writer.Write(_IPv4Address);

            // write # of subscriptionIds
            writer.Write(_monitorIDs.Length);

            // write subscriptionIds
            for (int i = 0; i < _monitorIDs.Length; i++)
            {
                writer.Write(_monitorIDs[i]);
            }

            // The count must come from the same six tests as the writes below, so that it matches
            // the number of values written. For example, MarketDepth | ConditionCodes yields a
            // count of 2 followed by those two values.
            int numberOfTypes = 0;
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.Core) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.MarketDepth) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.Greeks) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.ConditionCodes) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.BidAskFiltered) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.BidAskOnly) != 0)
            {
                numberOfTypes += 1;
            }
            writer.Write(numberOfTypes);

            // Types go out in the fixed order Core, MarketDepth, Greeks, ConditionCodes,
            // BidAskFiltered, BidAskOnly. A type set with none of these yields a count of 0 and no
            // values.
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.Core) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.Core);
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.MarketDepth) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.MarketDepth);
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.Greeks) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.Greeks);
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.ConditionCodes) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.ConditionCodes);
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.BidAskFiltered) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.BidAskFiltered);
            }
            if ((Int32)(_subscriptionType & EnhancedSubscriptionType.BidAskOnly) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.BidAskOnly);
            }
            // Flushes so that every buffered value reaches the MessageBody stream.
            writer.Flush();
        }
        #endregion
    }
}
