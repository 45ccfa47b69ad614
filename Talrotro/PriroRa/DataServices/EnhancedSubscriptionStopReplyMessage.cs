using System;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;
using System.Runtime.CompilerServices;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// iSubscriptionStopReplyMessage contains message for response to an iSubscriptionStop request.
	/// </summary>
	[ServiceCode(69)]
	internal class EnhancedSubscriptionStopReplyMessage : ServerResponse
	{
		private int[] _monitorIDs;
		/// <summary>
		/// default constructor for deserialization
		/// </summary>
		public EnhancedSubscriptionStopReplyMessage()
		{
			// The body is never read, so MonitorIDs always stays this empty array.
			_monitorIDs = new int[0];
		}

		/// <summary>
		/// deserialize the body of a received iSubscriptionStopReply message
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="bodyLen"></param>
		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
		}

		/// <summary>
		/// serialize is not meant to be called on a server reply
		/// </summary>
		/// <param name="writer"></param>
		public override void  Serialize(NetworkOrderWriter writer, bool mac)
		{
			// This reply is only received, never sent.
			throw new NotSupportedException();
		}
		/// <summary>
		/// get ids of all monitors for which we received data
		/// </summary>
		public int[] MonitorIDs
		{
			get
			{
				return _monitorIDs;
			}
		}
	}
}
