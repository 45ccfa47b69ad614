using System;
using System.Text;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// A message with a long header: the common header, the service code, the addresses and ports
	/// of both ends and a service key. The connection handshake (heartbeat, connect ask and accept)
	/// and the disconnect use it.
	/// </summary>
	public abstract class LongHeaderMessage : Message
	{
		/// <summary>
		/// Correlation ID that long-header messages such as the heartbeat send for "no request".
		/// </summary>
		internal const uint BBCommNan = PriroRaNan;

		/// <summary>
		/// Bytes of the service key field; the key is ASCII, NUL padded.
		/// </summary>
		private const int ServiceKeyLength = 32;

		/// <summary>
		/// Type, length, correlation ID, service flags, service code, four address fields, key.
		/// </summary>
		private const int LongHeaderLength = 9 * 4 + ServiceKeyLength;

		private string _serviceKey = string.Empty;

		protected LongHeaderMessage(int packetToAddress, int packetToPort, int packetFromAddress, int packetFromPort)
		{
			HeaderLength = LongHeaderLength;
			PacketLength = HeaderLength;
			PacketToAddress = packetToAddress;
			PacketToPort = packetToPort;
			PacketFromAddress = packetFromAddress;
			PacketFromPort = packetFromPort;
		}

		public int PacketToAddress { get; set; }
		public int PacketToPort { get; set; }
		public int PacketFromAddress { get; set; }
		public int PacketFromPort { get; set; }

		/// <summary>
		/// Names the service or purpose of the packet; longer keys are cut to the field size.
		/// </summary>
		public string ServiceKey
		{
			get { return _serviceKey; }
			set { _serviceKey = value ?? string.Empty; }
		}

		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			base.Serialize(writer, mac);
			writer.Write(PacketServiceCode);
			writer.Write(PacketToAddress);
			writer.Write(PacketToPort);
			writer.Write(PacketFromAddress);
			writer.Write(PacketFromPort);
			byte[] key = new byte[ServiceKeyLength];
			Encoding.ASCII.GetBytes(_serviceKey, 0, Math.Min(_serviceKey.Length, ServiceKeyLength - 1), key, 0);
			writer.Write(key);
			writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			base.Deserialize(reader);
			PacketServiceCode = reader.ReadInt32();
			PacketToAddress = reader.ReadInt32();
			PacketToPort = reader.ReadInt32();
			PacketFromAddress = reader.ReadInt32();
			PacketFromPort = reader.ReadInt32();
			byte[] key = reader.ReadBytes(ServiceKeyLength);
			int end = Array.IndexOf(key, (byte)0);
			_serviceKey = Encoding.ASCII.GetString(key, 0, end < 0 ? key.Length : end);
		}
	}
}
