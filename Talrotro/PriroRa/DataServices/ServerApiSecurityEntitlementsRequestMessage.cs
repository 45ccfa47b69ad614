/*
 * Builds the outgoing query for server API entitlements on a set of securities. The constructor
 * takes a new request id from MarketDataAdapter and accepts between one and ten securities.
 * SerializeMessageBody writes the adapter's address and the security count, then every qualifier
 * followed by every normalized name, each block in array order. Reading such a message back is not
 * supported.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	
	using Talrotro.Api;
	using Talrotro.Api.DataTypes;
	using Talrotro.PriroRa.Util;
	using Talrotro.PriroRa.BBCommProtocol;

	internal sealed class ServerApiSecurityEntitlementsRequestMessage : ClientRequest
	{
		#region Data Members

		internal const int DefaultMaxSecurities = 10;
		internal const int SlidingWindowSize = 4;

		Security[] _securities;

		public Security[] Securities
		{
			get
			{
				return _securities;
			}
		}
		#endregion

		#region Constructor Methods

		public ServerApiSecurityEntitlementsRequestMessage(Security[] securities) :
			base((uint)Talrotro.Api.MarketDataAdapter.GetNextRequestId(), (int)BBCommMessageValue.BBCOMM_SERVERAPI_SECURITY_ENTITLEMENTS_QUERY)
		{
			_securities = securities;

			// A null or empty array, or one longer than DefaultMaxSecurities (10), throws
			// ArgumentException.
			if ((_securities == null) || (_securities.Length == 0))
			{
				throw new ArgumentException("No securities specified", "securities");
			}

			if (_securities.Length > DefaultMaxSecurities)
			{
				throw new ArgumentException(String.Format("Number of securities is greater than maximum of {0} allowed.", DefaultMaxSecurities), "securities");
			}
		}
		#endregion

		#region Overrides
		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			base.Serialize(writer, mac);

			writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			throw new NotImplementedException();
		}

		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writerBody = new NetworkOrderWriter(this.MessageBody, false);

			// The address is taken from the adapter at serialization time, not from a constructor
			// argument.
			writerBody.Write(Talrotro.Api.MarketDataAdapter.GetAddressFrom());

			writerBody.Write(_securities.Length);

			for (int i = 0; i < _securities.Length; ++i)
			{
				_securities[i].SerializeQualifier(writerBody);
			}

			for (int i = 0; i < _securities.Length; ++i)
			{
				_securities[i].SerializeNormalizedSecurityName(writerBody.BaseStream);
			}

			writerBody.Flush();
		}
		#endregion
	}
}
