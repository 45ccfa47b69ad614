namespace Talrotro.PriroRa.DataServices
{
	using System;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Summary description for TimezoneRequestMessage.
	/// </summary>
	internal sealed class TimezoneRequestMessage : ClientRequest
	{
		#region Constructor
		/// <summary>
		/// Time zone lookup, sent as a static request with a placeholder security and one fixed
		/// field.
		/// </summary>
		public TimezoneRequestMessage(uint correlationID, int addressFrom): base(correlationID, MessageTypeCode.StaticRequest)
		{
			_IPv4Address = addressFrom;

			// Make sure there's a dummy in there
			_dummySec = new byte[32];
			// The name is copied into a zeroed 32-byte slot, so the remaining bytes act as
			// padding.
			byte[] d = System.Text.Encoding.ASCII.GetBytes("USD Curncy");
			Buffer.BlockCopy(d, 0, _dummySec, 0, d.Length);

			// Adjust packetlength to account for dummy sec and changed stuff
			this.PacketLength += 32 + 20;
		}

		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			// The body is written directly after the header rather than through
			// SerializeMessageBody. PacketLength must stay in step with what is written here.
			base.Serialize(writer, mac);

			// ip address
			writer.Write(_IPv4Address);

			// dummy sec
			writer.Write(_dummySec);

			// count # of securities, 730
			writer.Write(730);

			// count # of fields, 1
			writer.Write(1);

			// write out time zone field
			writer.Write(_timeZoneField);

			// write out override count # 0
			writer.Write(0);

			writer.Flush();
		}
		#endregion

		#region Private data members
		private int _IPv4Address;

		private readonly int _timeZoneField = 6996;

		private byte[] _dummySec;
		#endregion
	}
}
