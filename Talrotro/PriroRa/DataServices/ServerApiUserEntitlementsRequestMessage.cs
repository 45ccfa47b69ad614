/*
 * Builds an API-user entitlements request whose correlation id comes from MarketDataAdapter's
 * request counter, not from the caller. SerializeMessageBody fills MessageBody with the address
 * from MarketDataAdapter.GetAddressFrom followed by five user and terminal integers, and Serialize
 * delegates to the base class and then flushes.
 */
namespace Talrotro.PriroRa.DataServices
{
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.Util;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api;

    internal sealed class ServerApiUserEntitlementsRequestMessage : ClientRequest
    {
        public const int SlidingWindowSize = 2;

        #region Constructor

        /// <summary>
        /// The base constructor receives MarketDataAdapter.GetNextRequestId cast to uint, so each
        /// new instance draws its id at the moment it is created.
        /// </summary>
        public ServerApiUserEntitlementsRequestMessage(
            int uuid,
            int sid,
            int sidInst,
            int terminalSid,
            int terminalSidInst)
            : base((uint)MarketDataAdapter.GetNextRequestId(), MessageTypeCode.ApiUserEntitlementsReq)
        {
            _uuid = uuid;
            _sid = sid;
            _sidInst = sidInst;
            _terminalSid = terminalSid;
            _terminalSidInst = terminalSidInst;
        }

        #endregion

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            base.Serialize(writer, mac);
            writer.Flush();
        }

        #region Overrides

        /// <summary>
        /// Serializes the message body into memory.
        /// </summary>
        public override void SerializeMessageBody()
        {
            NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);
			
            // The field order is fixed: address, uuid, sid, sidInst, terminalSid, terminalSidInst,
            // each written through NetworkOrderWriter.
            writer.Write(MarketDataAdapter.GetAddressFrom());

            writer.Write(_uuid);
            writer.Write(_sid);
            writer.Write(_sidInst);
            writer.Write(_terminalSid);
			writer.Write(_terminalSidInst);

            writer.Flush();
        }
        #endregion

        private int _uuid;
        private int _sid;
        private int _sidInst;
        private int _terminalSid;
        private int _terminalSidInst;
    }
}
