/*
 * Creates a disconnect packet: a long-header message with no body fields or tails, tagged with the
 * Disconnect type, a Disconnect service key and a service code of -1.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.PriroRaProtocol
{
	public class DisconnectMessage : LongHeaderMessage
	{
		public DisconnectMessage(int packetToAddress, int packetToPort, 
			                     int packetFromAddress, int packetFromPort)
			: base(packetToAddress, packetToPort, packetFromAddress, packetFromPort)
		{
			RequiresTails = false;  
			PacketType = PacketTypeCode.Disconnect;
			ServiceKey = "Disconnect";
            PacketServiceCode = -1;
		}
    }
}
