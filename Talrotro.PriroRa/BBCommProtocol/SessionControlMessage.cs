/*
 * Control-request message whose body holds two 32-bit integers, PeerInd then SessionId;
 * SerializeMessageBody appends them after the base body and DeserializeMessageBody reads them
 * back.
 */
using System;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;


namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Summary description for SessionControlMessage.
	/// </summary>
	public class SessionControlMessage : ShortHeaderMessage
	{
		public Int32 SessionId;
		/// <summary>
		/// Stays -1 unless set or read from a received body.
		/// </summary>
		public Int32 PeerInd = -1;

		protected internal SessionControlMessage() : base()
		{
			PacketType = PacketTypeCode.ControlRequestMessage;
		}

		public SessionControlMessage(uint correlationID) : base()
		{
			PacketType = PacketTypeCode.ControlRequestMessage;
			CorrelationID = correlationID;	
		}

		public override void SerializeMessageBody()
		{
			base.SerializeMessageBody ();

			NetworkOrderWriter writer = new NetworkOrderWriter(MessageBody, false);
			writer.Write((Int32) this.PeerInd);
			writer.Write((Int32) this.SessionId);
			writer.Flush();
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			// The read order must match the write order in SerializeMessageBody; exactly eight
			// bytes are read whatever bodyLen says.
			this.PeerInd   = reader.ReadInt32();
			this.SessionId = reader.ReadInt32();
		}
	}
}
