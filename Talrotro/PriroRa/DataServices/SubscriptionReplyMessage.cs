/*
 * Parses a service-code-49 reply that holds an int32 count followed by three blocks. The first
 * block is count monitor IDs, the second is 12 bytes per item that are skipped, and the third is
 * count error codes. The results are two parallel arrays that pair by index.
 */
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(49)]
    class SubscriptionReplyMessage : ServerResponse
    {
        int[] _monitorIDs;
        int[] _errorCodes;

        public SubscriptionReplyMessage()
            : base()
        { }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            int count = reader.ReadInt32();
            // Each item takes 20 bytes across the three blocks, so count 2 needs 4 + 40 = 44 bytes
            // of body.
            if (count < 0 || (long)count * 20 > (long)bodyLen - 4)
            {
                throw new BBCommProtocol.Exceptions.ProtocolException(
                        string.Format("Subscription count {0} doesn't fit body length {1}", count, bodyLen));
            }
            _monitorIDs = new int[count];
            _errorCodes = new int[count];

            reader.ReadInt32Array(_monitorIDs, 0, count);
            // Moves the stream position past the middle block without reading it.
            reader.BaseStream.Position += 12 * count; // skip over concatenated data
            reader.ReadInt32Array(_errorCodes, 0, count);
        }

        public int[] MonitorIDs { get { return _monitorIDs; } }
        public int[] ErrorCodes { get { return _errorCodes; } }

    }
}
