using System;
using System.IO;

using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;
using Talrotro.Api.DataTypes;

namespace Talrotro.PriroRa.DataServices
{
    /// <summary>
    /// Header lookup request carrying one to ten securities, always with the same search flags.
    /// </summary>
    internal sealed class HeaderRequestMessage : ClientRequest
    {
        #region Constructors and Enums

        /// <summary>
        /// Constructs a new DS Header Request BBComm message object.
        /// </summary>
        public HeaderRequestMessage(uint correlationID, int addressFrom, Security[] securities)
            : base(correlationID, (int)MessageType.ScRequestType)
        {
            // 0x3 | 0x10 | 0x40000000 | 0x80000000 gives 0xC0000013 on every request.
            _flags = (uint)(HeaderFlags.BHeaderENHANCEDSEARCH | HeaderFlags.BHeaderIGNOREVWAP
                | HeaderFlags.BHeaderEXTENSION | HeaderFlags.EXTENDED_HEADER);
            _securities = securities;
            _IPv4Address = addressFrom;

            // A null or empty array throws, and so do more than ten entries. Exactly ten is
            // accepted.
            if (_securities == null || _securities.Length == 0)
            {
                throw new ArgumentException("No securities specified", "securities");
            }
            else if (_securities.Length > _DefaultMaxSecurities)
            {
                throw new ArgumentException(
                    "number of securities is greater than maximum of " + _DefaultMaxSecurities, "securities");
            }
        }

        /// <summary>
        /// Values 1 to 6 share low bits, so they act as one search mode and cannot be combined.
        /// 0x10 and the top two bits are independent flags.
        /// </summary>
        internal enum HeaderFlags : uint
        {
            BHeaderDEFAULTSEARCH = 0x00000001,  /// Regular search.
            BHeaderTODAYONLY     = 0x00000002,
            BHeaderENHANCEDSEARCH= 0x00000003,  /// Enhanced search.
            BHeaderGARYPSEARCH   = 0x00000004,
            BHeaderGETSECINFO_ONLY = 0x00000005,
            BHeaderBYOBJECTID    = 0x00000006,
            BHeaderIGNOREVWAP    = 0x00000010,  /// Ignore VWAP data.
            EXTENDED_HEADER      = 0x80000000,
            BHeaderEXTENSION     = 0x40000000, 
        }
        #endregion

        #region Methods

        /// <summary>
        /// Serializes the SC header request  message.
        /// </summary>
        /// <param name="writer">Stream to write to in network byte order.
        ///                      Underlying stream must be pre-positioned.</param>
        /// <param name="mac">Passed on to the base class serializer.</param>
        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            base.Serialize(writer, mac);
            writer.Flush(); // flush since we are probably done
        }

        /// <summary>
        /// Deserialize message from reader.
        /// </summary>
        /// <param name="reader">Stream to read from in host byte order.
        ///                      Underlying stream must be pre-positioned.</param>
        public override void Deserialize(HostOrderReader reader)
        {
            // not used for SC request
            throw new NotImplementedException();
        }

        public override void SerializeMessageBody()
        {
            NetworkOrderWriter writer = new NetworkOrderWriter(MessageBody, false);
            writer.Write(_IPv4Address);
            writer.Write((uint)_flags);
            writer.Write(0); // reserved

            // The count goes first, then all qualifiers, then all names. Both loops must keep the
            // same order so the i-th qualifier and the i-th name describe the same security.
            writer.Write(_securities.Length);
            for (int i = 0; i < _securities.Length; ++i)
            {
                _securities[i].SerializeQualifier(writer);
            }

            for (int i = 0; i < _securities.Length; ++i)
            {
                _securities[i].SerializeNormalizedSecurityName(writer.BaseStream);
            }


            // Pushes any buffered body bytes into MessageBody.
            writer.Flush();
        }
        #endregion

        #region Fields

        private int _IPv4Address;
        private uint _flags;
        private Security[] _securities;
        private readonly int _DefaultMaxSecurities = 10;

        #endregion
    }
}
