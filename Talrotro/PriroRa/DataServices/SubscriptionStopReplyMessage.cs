using System;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    /// <summary>
    /// This message is sent by the server in response to a request to terminate a
    /// real-time subscription.  The message contains an array of Monitor ID's for
    /// which the client was successfully unsubscribed.  The expectation is that the
    /// produced IDataPacket is being locally tracked and closed accordingly.
    /// </summary>
    [ServiceCode(5)]
    internal class SubscriptionStopReplyMessage : ServerResponse
    {
        /// <summary>
        /// MonitorIDs returns this array itself, not a copy.
        /// </summary>
        private int[] _monitorIDs;

        /// <summary>
        /// This message is sent by the server in response to a request to terminate a
        /// real-time subscription.  The message contains an array of Monitor ID's for
        /// which the client was successfully unsubscribed.  The expectation is that the
        /// produced IDataPacket is being locally tracked and closed accordingly.
        /// </summary>
        public SubscriptionStopReplyMessage()
        {
            // Starts as an empty array, so MonitorIDs does not return null before a body is read.
            this._monitorIDs = new int[0];
        }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get monitor ids for which the unsubscription was successfull
        /// </summary>
        public int[] MonitorIDs { get { return _monitorIDs; } }
    }
}
