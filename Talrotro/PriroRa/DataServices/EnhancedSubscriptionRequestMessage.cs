/*
 * Builds an enhanced-subscription request for 1 to 10 securities. The constructor checks and
 * stores the securities and a set of subscription types. SerializeMessageBody then writes the IP
 * address, the security count, all qualifiers, all normalized names, a data-name limit and the
 * chosen types. The types go out as a count followed by one Int32 for each type present in _type.
 */
using System;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa;
using Talrotro.PriroRa.Util;
using Talrotro.Api.DataTypes;

namespace Talrotro.PriroRa.DataServices
{
    // The EnhancedSubscriptionRequestMessage is used to request for enhanced subscriptions
    // The client must expect a enhanced subscription response.
    //
    // Enhanced subscription services are a synchronous (non-blocking) API
    // Enhanced subscription requests allows a maximum of 10 securities per request
    // 
    // Although there is no limit to the number of fields per request, there is a maximum
    // limit of 50k secXfield subscriptions per request

    internal sealed class EnhancedSubscriptionRequestMessage : ClientRequest
    {
        #region Fields
        Int32 _IPv4Address;
        Security[] _securities;
        /// <summary>
        /// The constructor always replaces this Core initializer with its type argument.
        /// </summary>
        EnhancedSubscriptionType _type = EnhancedSubscriptionType.Core;
        readonly int _DefaultMaxSecurities = 10;
        #endregion


        #region Constructor
        // Constructor for the Sender
        // Requires the IP address passed in host-normal order.
        public EnhancedSubscriptionRequestMessage(UInt32 correlationID, Int32 addressFrom, Security[] securities, EnhancedSubscriptionType type) : 
                    base(correlationID, (byte)ServiceID.EnhancedSubscriptionServiceID)
        {
            _securities = securities;
            _IPv4Address = addressFrom;
            _type = type;
            #region Nulls, Ranges, Lengths, etc Checks

            // A null or empty array, or more than 10 securities, throws ArgumentException before
            // anything is serialized.
            if (_securities == null || _securities.Length == 0)
            {
                throw new System.ArgumentException("No securities specified", "securities");
            }

            if (_securities.Length > _DefaultMaxSecurities)
            {
                throw new System.ArgumentException("number of securities is greater than maximum of " + _DefaultMaxSecurities.ToString(), "securities");
            }

            #endregion
        }
        #endregion

        
        #region Properties
        /// <summary>
        /// Read-only, so the type set is fixed once the request is built.
        /// </summary>
        public EnhancedSubscriptionType Type
        {
            get { return _type; }
        }
        #endregion
        

        #region ClientRequest Implementation 

        public override void SerializeMessageBody()
        {
            NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

            // write network normal data unchanged otherwise

            // write network normal IP address
            writer.Write(_IPv4Address);

            // write # of securities
            writer.Write(_securities.Length);

            // write data
            for (int i = 0; i < _securities.Length; i++)
            {
                // Qualifiers for every security come first, then every normalized name, both in
                // array order, so position i in each block is the same security.
                _securities[i].SerializeQualifier(writer);
            }

            for (int i = 0; i < _securities.Length; i++)
            {
                _securities[i].SerializeNormalizedSecurityName(writer.BaseStream);
            }
            // The value of EnhancedSubscription.MaxNumberOfDataNames is written here whatever the
            // request contains.
            writer.Write(EnhancedSubscription.MaxNumberOfDataNames);

            // Counts the type bits present in _type. These six tests must match the six writes
            // below in their conditions, or the count will not match the values that follow.
            // Example: Core | Greeks gives a count of 2, then the Core value and the Greeks value.
            int numberOfTypes = 0;
            if ((Int32)(_type & EnhancedSubscriptionType.Core) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_type & EnhancedSubscriptionType.MarketDepth) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_type & EnhancedSubscriptionType.Greeks) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_type & EnhancedSubscriptionType.ConditionCodes) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_type & EnhancedSubscriptionType.BidAskFiltered) != 0)
            {
                numberOfTypes += 1;
            }
            if ((Int32)(_type & EnhancedSubscriptionType.BidAskOnly) != 0)
            {
                numberOfTypes += 1;
            }
            // A type set with none of the six types gives a count of 0 and no type values.
            writer.Write(numberOfTypes);

            // Each present type is written as its own Int32 value. The order is fixed (Core,
            // MarketDepth, Greeks, ConditionCodes, BidAskFiltered, BidAskOnly) whatever the order
            // in which the flags were combined.
            if ((Int32)(_type & EnhancedSubscriptionType.Core) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.Core);
            }
            if ((Int32)(_type & EnhancedSubscriptionType.MarketDepth) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.MarketDepth);
            }
            if ((Int32)(_type & EnhancedSubscriptionType.Greeks) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.Greeks);
            }
            if ((Int32)(_type & EnhancedSubscriptionType.ConditionCodes) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.ConditionCodes);
            }
            if ((Int32)(_type & EnhancedSubscriptionType.BidAskFiltered) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.BidAskFiltered);
            }
            if ((Int32)(_type & EnhancedSubscriptionType.BidAskOnly) != 0)
            {
                writer.Write((Int32)EnhancedSubscriptionType.BidAskOnly);
            }
            writer.Flush();
        }
        #endregion
    }
}
