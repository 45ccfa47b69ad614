/*
 * Builds a long-header heartbeat packet that sends no tails; its empty Deserialize means nothing
 * past the header is read back.
 */
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.BBCommProtocol
{
	public class HeartbeatMessage : LongHeaderMessage
	{
		/// <summary>
		/// Chains to the main constructor so a zero-addressed instance still gets its type and
		/// service key.
		/// </summary>
		internal HeartbeatMessage() : this( 0, 0, 0, 0 )
		{
		}

		public HeartbeatMessage( int packetToAddress, int packetToPort, int packetFromAddress, int packetFromPort ) :
			base( packetToAddress, packetToPort, packetFromAddress, packetFromPort )
		{
			RequiresTails = false;
			PacketType = PacketTypeCode.Heartbeat;
			CorrelationID = BBCommNan;								// Heartbeat messages use NAN
			ServiceKey = ".NET Client Hello";
		}

		public override void Deserialize( HostOrderReader reader )
		{
		}
	}
}
