/*
 * Builds the outgoing query for a user's exchange entitlements on a set of securities. The
 * constructor takes a new request id from MarketDataAdapter, stores the uuid, sid and securities,
 * and accepts between one and ten securities. SerializeMessageBody writes the adapter's address,
 * the uuid, the sid and the security count, then every qualifier followed by every normalized
 * name. Reading such a message back is not supported.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;

	using Talrotro.Api;
	using Talrotro.PriroRa.Util;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.DataServices.MetaData;		
	using Talrotro.Api.DataTypes;

	internal sealed class SAPIUserExchEntitlementsRequestMessage : ClientRequest
	{
		#region Data Members

		internal const int DefaultMaxSecurities = 10;
		internal const int SlidingWindowSize = 4;

		readonly int _uuid;
		readonly int _sid;
		readonly Security[] _securities;
		
		#endregion Data Members

		#region Constructors
		
		/// <summary>
		/// Private, so the checked constructor is the only way to create an instance.
		/// </summary>
		SAPIUserExchEntitlementsRequestMessage()
		{
		}

		public SAPIUserExchEntitlementsRequestMessage(
			int uuid,
			int sid,
			Security[] securities
			)
			:
			base((uint)Talrotro.Api.MarketDataAdapter.GetNextRequestId(), (int)BBCommMessageValue.BBCOMM_SAPI_USER_EXCH_ENTITLEMENTS_QUERY)
		{
			_uuid = uuid;
			_sid = sid;
			_securities = securities;

			// Throws ArgumentException for a null array, an empty one, or one with more than
			// DefaultMaxSecurities (10) entries; exactly ten is accepted.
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

		#region Properties

		public int Uuid
		{
			get
			{
				return _uuid;
			}
		}

		public int Sid
		{
			get
			{
				return _sid;
			}
		}
		public Security[] Securities
		{
			get
			{
				return _securities;
			}
		}

		#endregion
		#region Methods

		#endregion

		#region Overrides
		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			// The base class writes the message, and the writer is flushed afterwards.
			base.Serialize(writer, mac);

			writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			throw new NotImplementedException();
		}

		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writerBody = new NetworkOrderWriter(MessageBody, false);

			writerBody.Write(Talrotro.Api.MarketDataAdapter.GetAddressFrom());

			writerBody.Write(_uuid);
			writerBody.Write(_sid);

			writerBody.Write(_securities.Length);

			// All qualifiers come first and all names after them, each block in array order.
			for (int i = 0; i < _securities.Length; ++i)
			{
				_securities[i].SerializeQualifier(writerBody);
			}

			for (int i = 0; i < _securities.Length; ++i)
			{
				int nBytesWritten = _securities[i].SerializeNormalizedSecurityName(writerBody.BaseStream);
			}

			writerBody.Flush();
		}
		#endregion
	}
}
