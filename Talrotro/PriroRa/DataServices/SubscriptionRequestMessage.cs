namespace Talrotro.PriroRa.DataServices
{
	using System;
	using Talrotro.Api.DataTypes;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Summary description for SubscriptionRequestMessage.
	/// </summary>
	internal sealed class SubscriptionRequestMessage : ClientRequest
	{  
		#region Constructor		
		/// <summary>
		/// Live subscription request for between 1 and 10 securities. Null or empty input is
		/// rejected.
		/// </summary>
		public SubscriptionRequestMessage(uint correlationID, int addressFrom, Security[] securities): base(correlationID, MessageTypeCode.StartMonitorRequestWithBlame)
		{
			_securities = securities;
			_IPv4Address = addressFrom;

			if ( (_securities == null) || (_securities.Length == 0) )
				throw new ArgumentException("No securities specified", "securities");

			if (_securities.Length > _DefaultMaxSecurities)
				throw new ArgumentException("number of securities is greater than maximum of 10", "securities");
		}
		#endregion

		#region Overrides
		
		/// <summary>
		/// Serializes the network message to memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

			writer.Write(_IPv4Address);			// ip address

			// security count
			writer.Write(_securities.Length);		// security count	

			// Get qualifier for each security
			for (int i=0; i < _securities.Length; i++)
			{
                _securities[i].SerializeQualifier(writer);
			}

			// Get names for each security
			for (int i=0; i < _securities.Length; i++)
			{
				// write out nul-format name
				_securities[i].SerializeNormalizedSecurityName(writer.BaseStream);
			}
            writer.Flush();
		}
		#endregion

		#region Private data members
		private int _IPv4Address;

		private Security[] _securities;

		private readonly int _DefaultMaxSecurities = 10;
		#endregion
	}
}
