/*
 * Short-header server response that sends no tails; Serialize writes the base header and then
 * appends the raw body bytes, and IsEcho reports whether the packet type marks an echoed session
 * message.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
	public class ServerResponse : ShortHeaderMessage
	{
		protected internal ServerResponse() : base()
		{
			PacketType = PacketTypeCode.ServerResponse;
			RequiresTails = false;
		}
		
		///<summary>
		///The Standard user response 
		/// </summary>
		public ServerResponse( uint correlationID, int serviceCode ) : this()
		{
			CorrelationID = correlationID;
			PacketServiceCode = serviceCode;
		}

		public override void Serialize(NetworkOrderWriter writer, bool useMasking)
		{
			// Write the BBComm header to the stream
			base.Serialize (writer, useMasking);
            // Only the first Length bytes are written, because GetBuffer can return unused
            // capacity beyond them.
            writer.Write(this.MessageBody.GetBuffer(), 0, (int)this.MessageBody.Length);
			writer.Flush();
		}

		public bool IsEcho
		{
			get
			{ 
				return ( PacketType == PacketTypeCode.Return2ServerSessionMessage || PacketType == PacketTypeCode.Return2ClientSessionMessage );
			}
		}
	}
}
