/*
 * Wraps a protocol UserBlock as RawData for a request's reply.
 */
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.Api
{
	internal class RawDataReply : Reply
	{
		private RawData _rawData;
		
		/// <summary>
		/// Leaves _rawData unset, so GetRawData returns null for replies built this way.
		/// </summary>
		public RawDataReply()
		{
			_replyType = ReplyType.RawDataReply;
		}

		internal RawDataReply(long requestID, UserBlock userBlock)
			: base(requestID)
		{
			_rawData = new RawData(userBlock);
			_replyType = ReplyType.RawDataReply;
		}

		internal override RawData GetRawData()
		{
			return _rawData;
		}
	}
}
