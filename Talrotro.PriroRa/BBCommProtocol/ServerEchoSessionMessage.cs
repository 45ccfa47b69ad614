/*
 * Short-header message that sends a correlation ID and service code back with the
 * Return2ServerSessionMessage packet type; its whole body is read by the base class.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;


namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Summary description for ServerEchoSessionMessage.
	/// </summary>
	public class ServerEchoSessionMessage : ShortHeaderMessage
	{
		/// <summary>
		/// Chains with zeros so an instance built without arguments still carries the packet type.
		/// </summary>
		protected internal ServerEchoSessionMessage() : this( 0, 0 )
		{
		}

		public ServerEchoSessionMessage( uint correlationID, int serviceCode ) : base()
		{
			PacketType = PacketTypeCode.Return2ServerSessionMessage;
			CorrelationID = correlationID;
			PacketServiceCode = serviceCode;
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			// Skip over the service code
			base.DeserializeMessageBody (reader, bodyLen);
		}
	}
}
