using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// A request from a client: short header, message body and tails (the identity and MAC tails
	/// that the writer adds).
	/// </summary>
	public class ClientRequest : ShortHeaderMessage
	{
		protected internal ClientRequest() : base()
		{
			PacketType = PacketTypeCode.ClientRequest;
		}

		public ClientRequest(uint correlationID, int serviceCode) : this()
		{
			CorrelationID = correlationID;
			PacketServiceCode = serviceCode;
		}

		/// <summary>
		/// Writes the header followed by the body; the tails follow from the writer.
		/// </summary>
		public override void Serialize(NetworkOrderWriter writer, bool useMasking)
		{
			base.Serialize(writer, useMasking);
			writer.Write(MessageBody.GetBuffer(), 0, (int)MessageBody.Length);
			writer.Flush();
		}

		public bool IsEcho
		{
			get
			{
				return (PacketType == PacketTypeCode.Return2ServerSessionMessage || PacketType == PacketTypeCode.Return2ClientSessionMessage);
			}
		}
	}
}
