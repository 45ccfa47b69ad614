/*
 * Builds a realtime-permission request message. The constructor takes a request id from
 * MarketDataAdapter.GetNextRequestId and stores five identity values, and SerializeMessageBody
 * writes them in network byte order into MessageBody after the sender address. Serialize defers to
 * the base serializer and then flushes, and Deserialize throws because this message is only sent.
 */
using System;

using Talrotro.Api;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;
using Talrotro.Api.DataTypes;


namespace Talrotro.PriroRa.DataServices
{
    internal sealed class RealtimePermissionRequestMessage : ClientRequest
    {
        private int _uuid;
        private int _sid;
        private int _sidInst;
        private int _terminalSid;
        private int _terminalSidInst;
        private int _isRealtimeEnabled;

        /// <summary>
        /// Each construction draws a fresh id from MarketDataAdapter, even if the message is never
        /// sent.
        /// </summary>
        public RealtimePermissionRequestMessage(int uuid, int sid,
            int sidInst, int terminalSid, int terminalSidInst)
            : base((uint)MarketDataAdapter.GetNextRequestId(),
            (int)MessageType.RtPermissionReq)
        {
            _uuid = uuid;
            _sid = sid;
            _sidInst = sidInst;
            _terminalSid = terminalSid;
            _terminalSidInst = terminalSidInst;
        }


        public int Uuid
        {
            get { return _uuid; }
        }
        public int Sid
        {
            get { return _sid; }
        }
        public int SidInst
        {
            get { return _sidInst; }
        }
        public int TerminalSid
        {
            get { return _terminalSid; }
        }
        public int TerminalSidInst
        {
            get { return _terminalSidInst; }
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            base.Serialize(writer, mac);
            writer.Flush(); // flush since we are probably done
        }

        /// <summary>
        /// Never read back, so there is nothing to deserialize.
        /// </summary>
        public override void Deserialize(HostOrderReader reader)
        {
            throw new NotImplementedException();
        }

        public override void SerializeMessageBody()
        {
            NetworkOrderWriter writer = new NetworkOrderWriter(MessageBody, false);
            // The sender address is read when the body is built, not when the message is
            // constructed.
            writer.Write(MarketDataAdapter.GetAddressFrom());
            // The write order here fixes the field layout of the body, so reordering these lines
            // changes the message format.
            writer.Write(_uuid);
            writer.Write(_sid);
            writer.Write(_sidInst);
            writer.Write(_terminalSid);
            writer.Write(_terminalSidInst);
            writer.Write(_isRealtimeEnabled);

            writer.Flush();
        }
    }
}
