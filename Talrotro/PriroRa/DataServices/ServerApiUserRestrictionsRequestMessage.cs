/*
 * Builds an API-user restrictions request with an id from MarketDataAdapter's counter and the same
 * five user and terminal identifiers as the entitlements request, exposing them through read-only
 * properties. Serialize runs the base serialization, then rebuilds the body into MessageBody, then
 * flushes the writer it was given.
 */
namespace Talrotro.PriroRa.DataServices
{
	using Talrotro.Api;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Description of ServerApiUserRestrictionsRequestMessage.	
	/// </summary>
	internal sealed class ServerApiUserRestrictionsRequestMessage : ClientRequest
	{
		
		#region Constructor
		
		public ServerApiUserRestrictionsRequestMessage(
			int uuid,
			int sid,
			int sidInst,
			int terminalSid,
			int terminalSidInst) : base((uint)MarketDataAdapter.GetNextRequestId(), MessageTypeCode.ApiUserRestrictionsReq)
		{
			_uuid = uuid;
			_sid = sid;
			_sidInst = sidInst;
			_terminalSid = terminalSid;
			_terminalSidInst = terminalSidInst;
		}
		#endregion
		#region Properties
		public int Uuid
		{
			get {return _uuid;}
		}
		public int Sid
		{
			get {return _sid;}
		}
		public int SidInst
		{
			get {return _sidInst;}
		}
		public int TerminalSid
		{
			get {return _terminalSid;}
		}
		public int TerminalSidInst
		{
			get {return _terminalSidInst;}
		}
		
		#endregion
		
		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			base.Serialize(writer, mac);
			// The body goes into MessageBody through its own writer, not into the writer passed
			// in, and this happens after base.Serialize has run.
			SerializeMessageBody();
			writer.Flush();
		}
		
		#region Overrides
		
		/// <summary>
		/// Serializes the message body into memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);
			
			// The layout is the address, the five identifiers in constructor order, then the
			// _isRealtimeEnabled integer as the last field.
			writer.Write(MarketDataAdapter.GetAddressFrom());
			
			writer.Write(_uuid);
			writer.Write(_sid);
			writer.Write(_sidInst);
			writer.Write(_terminalSid);
			writer.Write(_terminalSidInst);
			writer.Write(_isRealtimeEnabled);
			writer.Flush();
		}
		#endregion

		private int _uuid;
		private int _sid;
		private int _sidInst;
		private int _terminalSid;
		private int _terminalSidInst;
        private int _isRealtimeEnabled;
	}
}
