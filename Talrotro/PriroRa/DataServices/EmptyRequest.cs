/*
 * Builds an EMPTY-service client request whose body holds only the sender's address as one int.
 * Serializing lets the base class write the message, then flushes the writer.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;

using Talrotro.Api.DataTypes;

namespace Talrotro.PriroRa.DataServices {
    internal sealed class EmptyRequest : ClientRequest {
        private int _IPv4Address;

        public EmptyRequest(uint correlationID,int addressFrom)
            : base(correlationID, (int)ServiceCode.EMPTY) {
                _IPv4Address = addressFrom;
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac) {
                base.Serialize(writer,mac);
                // Flush only after the base class has written everything, so the whole message
                // leaves the writer.
                writer.Flush();
        }


        public override void SerializeMessageBody()
        {
            NetworkOrderWriter w = new NetworkOrderWriter(MessageBody, false);
            w.Write(_IPv4Address);
        }
    }
}
