/*
 * Builds the outgoing logon status query for a user and a terminal. The constructor draws a fresh
 * request id from MarketDataAdapter and stores the identifiers and the terminal's IP address.
 * SerializeMessageBody writes the adapter's address, then the five ints in parameter order, then
 * the IP address bytes. Reading such a message back is not supported.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using System.Net;

	using Talrotro.PriroRa.Util;
	using Talrotro.PriroRa.BBCommProtocol;

	internal sealed class LogonStatusRequestMessage : ClientRequest
	{
		#region Data Members

		internal const int DefaultMaxSecurities = 10;
		internal const int SlidingWindowSize = 4;

		int _uuid;
		int _sid;
		int _sidInstance;
		int _terminalSid;
		int _terminalSidInstance;
		IPAddress _terminalHostIP;

		#endregion

		#region Constructor Methods

		public LogonStatusRequestMessage(int uuid,
			int sid, int sidInstance, 
			int terminalSid, int terminalSidInstance,
			IPAddress terminalHostIP) 
			:
			base((uint)Talrotro.Api.MarketDataAdapter.GetNextRequestId(), (int)BBCommMessageValue.BBCOMM_HOST_LOGON_QUERY)
		{
			this._uuid = uuid;
			this._sid = sid;
			this._sidInstance = sidInstance;
			this._terminalSid = terminalSid;
			this._terminalSidInstance = terminalSidInstance;
			// Rebuilds the address from its text form, which gives this message its own IPAddress
			// instance.
			this._terminalHostIP = IPAddress.Parse(terminalHostIP.ToString());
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

			writerBody.Write(Talrotro.Api.MarketDataAdapter.GetAddressFrom());

			writerBody.Write(_uuid);
			writerBody.Write(_sid);
			writerBody.Write(_sidInstance);
			writerBody.Write(_terminalSid);
			writerBody.Write(_terminalSidInstance);
			// The address bytes are written one at a time in address order; only the first four
			// are used, which is the whole address for IPv4.
			writerBody.Write(_terminalHostIP.GetAddressBytes()[0]);
			writerBody.Write(_terminalHostIP.GetAddressBytes()[1]);
			writerBody.Write(_terminalHostIP.GetAddressBytes()[2]);
			writerBody.Write(_terminalHostIP.GetAddressBytes()[3]);

			writerBody.Flush();
		}
		#endregion
	}
}
