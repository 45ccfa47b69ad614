/*
 * Reads a reply body that starts with a 32-bit security count followed by that many HeaderRawReply
 * records, each of which parses itself from the shared reader in turn. The count is checked
 * against the body length before the array is allocated. Serialize writes the parsed records back
 * out without the count.
 */
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(87)]
    internal sealed class HeaderReplyMessage : ServerResponse
    {
        private HeaderRawReply[]    _rawReplies;
        private int _cntSecurities;

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            _cntSecurities = reader.ReadInt32();
            // Allows at least 8 bytes per record after the 4-byte count. With bodyLen 100, a count
            // of 12 needs 4+96=100 and passes, while 13 needs 108 and throws. The long arithmetic
            // keeps a huge count from overflowing.
            if (_cntSecurities < 0 || 4L + 8L * _cntSecurities > bodyLen)
                throw new ProtocolException(string.Format("HeaderReplyMessage body length {0} too short for {1} securities", bodyLen, _cntSecurities));
            _rawReplies = new HeaderRawReply[_cntSecurities];
            for (int i = 0; i < _rawReplies.Length; ++i)
            {
                _rawReplies[i] = new HeaderRawReply();
                _rawReplies[i].Deserialize(reader);
            }
        }
        
        public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
            foreach (HeaderRawReply hdr in _rawReplies)
            {
                hdr.Serialize(writer);
            }
        }
        public int SecuritiesCount
        {
            get { return _cntSecurities; }
        }

        public HeaderRawReply[] RawReplies
        {
            get { return _rawReplies; }
        }
    }
}
