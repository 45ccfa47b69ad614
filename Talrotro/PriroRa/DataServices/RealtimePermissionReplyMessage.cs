/*
 * Reads a realtime permission reply as six consecutive 32-bit values, exposed as read-only
 * properties. Also defines a holder that pairs a status with an array of entitlement ids.
 */
using System;

using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.DataServices
{
	[ServiceCode(67)]
    internal sealed class RealtimePermissionReplyMessage : ServerResponse
    {
		private int _uuid, _sid, _sidInst, _terminalSid, _terminalSidInst, _isRealtimeEnabled;
		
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

		public bool IsRealtimeEnabled
		{
			// Any nonzero value counts as enabled.
			get { return (_isRealtimeEnabled != 0); }
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, Int32 bodyLen)
		{
			_uuid = reader.ReadInt32();
			_sid = reader.ReadInt32();
			_sidInst = reader.ReadInt32();
			_terminalSid = reader.ReadInt32();
			_terminalSidInst = reader.ReadInt32();
			// The six reads take 24 bytes in this fixed order, whatever bodyLen says.
			_isRealtimeEnabled = reader.ReadInt32();
		}
	}

    internal sealed class ServerApiSecurityEntitlementsElement
    {
        private int _status;
        private Int32[] _eids;

        /// <summary>
        /// Keeps a reference to the caller's array, not a copy, so later changes to that array show
        /// through Eids.
        /// </summary>
        public ServerApiSecurityEntitlementsElement(int status, int[] eids)
        {
            _status = status;
            _eids = eids;
        }
        public Int32[] Eids
        {
            get { return _eids; }
        }

        public Int32 Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Replaces the stored array reference and leaves the status unchanged.
        /// </summary>
        internal void setEids( int[] eids )
        {
            _eids = eids;
        }
    }
}
