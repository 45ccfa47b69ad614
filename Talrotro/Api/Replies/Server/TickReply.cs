using System;

namespace Talrotro.Api.Replies.Server
{
	/// <summary>
	/// The values a realtime tick of one type brings, by security and field.
	/// </summary>
	internal sealed class TickReply : MarketReply
	{
		private readonly int _type;

		public TickReply(int tickType)
		{
			_type = tickType;
			_replyType = Talrotro.Api.ReplyType.TickReply;
		}

		public TickReply(int tickType, int securityCapacity, int fieldCapacity, float loadFactor)
			: base(securityCapacity, fieldCapacity, loadFactor)
		{
			_type = tickType;
			_replyType = Talrotro.Api.ReplyType.TickReply;
		}

		/// <summary>The tick type the values came with.</summary>
		public int Type
		{
			get { return _type; }
		}
	}

	/// <summary>
	/// The reply to a realtime subscription request, by correlation id.
	/// </summary>
	internal sealed class RealTimeReply : MarketReply
	{
		public RealTimeReply(uint correlationId) : base(correlationId)
		{
			_replyType = Talrotro.Api.ReplyType.TickReply;
		}
	}
}
