using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// The agent's answer to a connect ask: it echoes the ask's correlation ID and carries the
	/// agent's protocol version.
	/// </summary>
	public class ConnectAcceptMessage : LongHeaderMessage
	{
		/// <summary>
		/// The version a .NET peer reports when it accepts a connection.
		/// </summary>
		public const int CurrentBBCommVersion = 3000000;

		internal ConnectAcceptMessage() : this(0, 0, 0, 0, 0)
		{
		}

		public ConnectAcceptMessage(uint correlationID, int packetToAddress, int packetToPort, int packetFromAddress, int packetFromPort)
			: base(packetToAddress, packetToPort, packetFromAddress, packetFromPort)
		{
			PacketType = PacketTypeCode.ConnectAccept;
			RequiresTails = false;
			PacketServiceCode = -1;
			CorrelationID = correlationID;
			BBCommVersion = CurrentBBCommVersion;
			// The version follows the header.
			PacketLength += 4;
		}

		public int BBCommVersion { get; private set; }

		public override void Serialize(NetworkOrderWriter writer, bool useMasking)
		{
			base.Serialize(writer, useMasking);
			writer.Write(BBCommVersion);
			writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			base.Deserialize(reader);
			BBCommVersion = reader.ReadInt32();
		}
	}
}
