/*
 * Builds a request that stops a list of subscriptions by monitor id. It writes the sender address,
 * the id count, and each id as a 4-byte integer into MessageBody.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using Talrotro.Api.DataTypes;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Summary description for SubscriptionStopRequestMessage.
	/// </summary>
	internal sealed class SubscriptionStopRequestMessage : ClientRequest
	{
		#region Constructor
		
		public SubscriptionStopRequestMessage(uint correlationID, int addressFrom, int[] monitorIDs): base(correlationID, MessageTypeCode.StopMonitorRequestWithBlame)
		{
			_IPv4Address = addressFrom;
			_monitorIDs = monitorIDs;
			
			// A null monitorIDs fails here with NullReferenceException. An empty array passes and
			// is sent with a count of 0. More than 100000 ids raise ArgumentException.
			if (_monitorIDs.Length > _DefaultMaxSubscriptions)
				throw new ArgumentException("Number of subscriptions is greater than maximum of " + _DefaultMaxSubscriptions, "monitorIDs");
		}
		#endregion

		#region Overrides
		
		/// <summary>
		/// Serializes the network message to memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

			// ip address			
			writer.Write(_IPv4Address);

			// security count
			writer.Write(_monitorIDs.Length);		// security count	

			// Get monitor IDs
			for (int i=0; i < _monitorIDs.Length; i++)
			{
				// The ids keep the order of the caller's array.
				writer.Write(_monitorIDs[i]);
			}
            writer.Flush();
		}
		#endregion

		#region Private data members
		private int _IPv4Address;

		private int[] _monitorIDs;

		private readonly int _DefaultMaxSubscriptions = 100000;
		#endregion
	}
}
