using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Flow Communication message for upstream.
	/// </summary>
	public class UpstreamSessionMessage : ClientRequest
	{
		protected internal UpstreamSessionMessage() : base()
		{
			PacketType = PacketTypeCode.UpstreamSessionMessage;
		}

		public UpstreamSessionMessage( uint correlationID, int serviceCode ) : base( correlationID, serviceCode )
		{
			PacketType = PacketTypeCode.UpstreamSessionMessage;
		}
	}

	/// <summary>
	/// Sent When a downstream node joins.
	/// </summary>
	public class UpstreamSessionUpMessage : SessionRoutingMessage
	{
		/// <summary>
		/// Carries the same routing body as its base, so it is also receive-only.
		/// </summary>
		protected internal UpstreamSessionUpMessage() : base()
		{
		}
	}
}
