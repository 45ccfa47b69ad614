/*
 * Builds and reads a connect-ask packet. The packet is a long-header message followed by three
 * 32-bit integers: peer number, process id and signal. The public constructor sets the type, grows
 * the length for those integers and stamps the current process id. Serialize and Deserialize
 * handle the base header first, then the three integers in one fixed order.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.PriroRaProtocol
{
	public class ConnectAskMessage : LongHeaderMessage
	{
        /// <summary>
        /// Runs the full constructor with zero endpoints, so type, length, process id and signal
        /// are set before a Deserialize call overwrites them.
        /// </summary>
        internal ConnectAskMessage() : this(0, 0, 0, 0) {}

        private readonly int PeerAlive = 1;

		public ConnectAskMessage(int packetToAddress, int packetToPort, int packetFromAddress, int packetFromPort)
			: base(packetToAddress, packetToPort, packetFromAddress, packetFromPort)
		{
			PacketType = PacketTypeCode.ConnectAsk;
			RequiresTails = false;  // not really required, but this will make all messages created thru this ctor work

            PacketServiceCode = -1;

            // Three Int32 fields of 4 bytes each, the same three that Serialize appends after the
            // base header.
            PacketLength += 3*4;

            this.ProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;
            Signal = PeerAlive;
		}

		public override void Serialize(NetworkOrderWriter writer, bool useMasking)
		{
			base.Serialize(writer, useMasking);
			// Order must match Deserialize: peer number, process id, signal.
			writer.Write(PeerNumber);
            writer.Write(ProcessID);
            writer.Write(Signal);
            writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			base.Deserialize(reader);
			PeerNumber = reader.ReadInt32();
            ProcessID = reader.ReadInt32();
            Signal = reader.ReadInt32();
		}
		private int _peerNumber;
        public int PeerNumber
        {
            get { return _peerNumber; }
            set { _peerNumber = value; }
        }

        private int _processID;
        public int ProcessID
        {
            get { return _processID; }
            set { _processID = value; }
        }
        
        private int _signal;
        public int Signal
        {
            get { return _signal; }
            set { _signal = value; }
        }
    }
}
