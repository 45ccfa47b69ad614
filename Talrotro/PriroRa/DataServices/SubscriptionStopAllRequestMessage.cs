/*
 * Builds a stop-all-subscriptions request whose body holds nothing but the 4-byte sender address.
 * It takes the correlation id from the caller and has no Serialize override, so it relies on the
 * base class for that.
 */
namespace Talrotro.PriroRa.DataServices
{
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Summary description for SubscriptionStopAllRequestMessage.
	/// </summary>
	internal sealed class SubscriptionStopAllRequestMessage : ClientRequest
	{
		#region Constructor
		
		public SubscriptionStopAllRequestMessage(uint correlationID, int addressFrom): base(correlationID, MessageTypeCode.StopSystemRequestWithBlame)
		{
			_IPv4Address = addressFrom;
		}
		#endregion

		#region Overrides
		
		/// <summary>
		/// Serializes the network message to memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			// The address is the only field, so MessageBody ends after these four bytes.
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

			// ip address			
			writer.Write(_IPv4Address);
            writer.Flush();
		}
		#endregion

		#region Private data members
		private int _IPv4Address;
		#endregion
	}
}
