using System;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Opens a logical session over a connection; the session is keyed by the correlation ID. The
	/// body is one int, the session ID.
	/// </summary>
	public class SessionInitMessage : UpstreamSessionMessage
	{
		public Int32 SessionId;

		protected internal SessionInitMessage() : base()
		{
		}

		public SessionInitMessage(uint correlationID, int serviceCode) : base(correlationID, serviceCode)
		{
			SessionId = (int)correlationID;
		}

		public override void SerializeMessageBody()
		{
			base.SerializeMessageBody();
			NetworkOrderWriter writer = new NetworkOrderWriter(MessageBody, false);
			writer.Write(SessionId);
			writer.Flush();
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			SessionId = reader.ReadInt32();
		}
	}

	/// <summary>
	/// Tells a session's peer that the other end of the session is gone.
	/// </summary>
	public class ClientSessionLostMessage : SessionControlMessage
	{
		protected internal ClientSessionLostMessage() : base()
		{
			PacketType = PacketTypeCode.ClientSessionLostMessage;
		}

		public ClientSessionLostMessage(uint correlationID) : base(correlationID)
		{
			PacketType = PacketTypeCode.ClientSessionLostMessage;
			SessionId = (int)correlationID;
		}
	}
}
