/*
 * Holds the fixed header fields of a diagnostics packet and writes them, followed by an XML
 * payload, into an in-memory stream in network byte order. Subclasses set PacketType and seed
 * PacketLength with the header size. SerailizeMessage then adds the payload size and writes,
 * through NetworkOrderWriter, the 100-byte header, the ASCII XML and a four-byte zero terminator.
 * Callers send MessageBuffer limited to MessageLength, because the stream's backing array can be
 * longer than the data written.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
	/// <summary>
    /// Document MessageHeader block type
    /// </summary>
    public enum PacketTypes
    {
        /// <summary>
        /// The numeric value is what SerailizeMessage writes as the first header int and what the
        /// parser casts back, so changing a value changes the wire format.
        /// </summary>
        APID_MSG_TYPE_XML_INQUIRY_RESP = 1,
        APID_MSG_TYPE_XML_REGISTER_MSG = 2,
        APID_MSG_TYPE_XML_UPDATE = 3,
        APID_MSG_TYPE_BINARY_UPDATE = 4,
        APID_MSG_TYPE_BBCOMM_CLIENT_MSG = 5,
        APID_MSG_TYPE_FT_BINARY_UPDATE = 6
    };
    /// <summary>
    /// Derived constructors choose the packet type and starting length; the parameterless base
    /// constructor gives each instance an empty, growable stream to serialize into.
    /// </summary>
    abstract internal class ApidMessage
	{
        # region Private Data Members
        private PacketTypes _packetType;
        private int _packetLength;
        private int _serialNo;
        private int _sequenceNo;
        private int _flags;
        /// <summary>
        /// Eight zero bytes written after Flags; they fill the two reserved ints the parser skips,
        /// which keeps the header at 100 bytes.
        /// </summary>
        private byte[] _paddBytes;
        private string _toComponentName;
        private uint _toComponentId;
        private string _fromComponentName;
        private uint _fromComponentId;
        /// <summary>
        /// Seven 4-byte slots (type, length, serial, sequence, flags and the 8 pad bytes as two
        /// reserved ints), plus a 32-byte name and 4-byte id for each end: 28 + 32 + 4 + 32 + 4 =
        /// 100.
        /// </summary>
        public const int XmlInquiryResponseHeaderSize = 4 + 4 + 4 + 4 + 4 + 4 + 4 + 32 + 4 + 32 + 4;
        private System.IO.MemoryStream _msgMem;
        # endregion

        public ApidMessage()
        {
            // Empty and expandable, so SerailizeMessage can append to it; writes go at the current
            // position, so serializing twice appends the second packet after the first.
            _msgMem = new System.IO.MemoryStream();
            _paddBytes = new byte[8];
        }
        public ApidMessage(byte [] buffer, int length)
        {
            // Wraps the given bytes read-only, so a stream made here cannot receive a serialized
            // packet.
            _msgMem = new System.IO.MemoryStream(buffer, 0, length, false);
            _paddBytes = new byte[8];
        }
		# region Properties
	    public PacketTypes PacketType
	    {
	        get
	        { return _packetType;}
	        set
	        { _packetType = value; }
	    }
	    public int PacketLength
	    {
	        get
	        { return _packetLength;}
	        set
	        { _packetLength = value; }
	    }
	    public int SerialNumber
	    {
	        get
	        { return _serialNo;}
	        set
	        { _serialNo = value; }
	    }
	    public int SequenceNumber
	    {
	        get
	        { return _sequenceNo;}
	        set
	        { _sequenceNo = value; }
	    }
	    public int Flags
	    {
	        get
	        { return _flags;}
	        set
	        { _flags = value; }
	    }

        public byte[] PaddBytes
        {
            get { return _paddBytes; }
            set { _paddBytes = value; }
        }
	    public string ToComponentName
	    {
	        get
	        { return _toComponentName;}
	        set
	        { _toComponentName = value; }
	    }
	    public uint ToComponentId
	    {
	        get
	        { return _toComponentId;}
	        set
	        { _toComponentId= value; }
	    }
	    public string FromComponentName
	    {
	        get
	        { return _fromComponentName;}
	        set
	        { _fromComponentName = value; }
	    }
	    public uint FromComponentId
	    {
	        get
	        { return _fromComponentId;}
	        set
	        { _fromComponentId = value; }
	    }

	    public MemoryStream MessageMem
	    {
	        get
	        { return _msgMem;}
	    }

        /// <summary>
        /// GetBuffer returns the whole backing array, which is usually larger than the data
        /// written; pair it with MessageLength when sending.
        /// </summary>
        public byte[] MessageBuffer
        {
            get {
                return _msgMem.GetBuffer();
            }
        }
        public long MessageLength
        {
            get {
                return _msgMem.Length;
            }
        }
		# endregion

        /// <summary>
        /// PacketLength must hold the header size before the call, because the XML length plus 4 is
        /// added to it. Example: a 60-character XML string with PacketLength 100 gives 164, which
        /// equals the bytes written (100 + 60 + 4).
        /// </summary>
        public virtual void SerailizeMessage(XmlDocument XmlMsg)
        {

            NetworkOrderWriter bw = new NetworkOrderWriter(MessageMem);

            
            bw.Write((int)PacketType);



            PacketLength += (XmlMsg.InnerXml.Length);
            PacketLength += 4; // NULL Byte

            bw.Write(PacketLength);
            bw.Write(SerialNumber);
            bw.Write(SequenceNumber);
            bw.Write(Flags);
            bw.Write(PaddBytes);

            // Fixed 32-byte field: the ASCII name is cut at 32 bytes and NUL-padded when shorter,
            // so a name of 32 or more characters has no terminating NUL.
            byte[] tempBuff = new byte[32];
            for ( int i = 0 ; i < tempBuff.Length ; ++i )
            {
                tempBuff[i] = 0;
            }
            byte[] b = Encoding.ASCII.GetBytes(ToComponentName);
            System.Buffer.BlockCopy(b, 0, tempBuff, 0, Math.Min(b.Length, tempBuff.Length));
            bw.Write(tempBuff);
            bw.Write(ToComponentId);

            tempBuff = new byte[32];
            for ( int i = 0 ; i < tempBuff.Length ; ++i )
            {
                tempBuff[i] = 0;
            }
            b = Encoding.ASCII.GetBytes(FromComponentName);
            System.Buffer.BlockCopy(b, 0, tempBuff, 0, Math.Min(b.Length, tempBuff.Length));
            bw.Write(tempBuff);
            bw.Write(FromComponentId);

            bw.Write(Encoding.ASCII.GetBytes(XmlMsg.InnerXml));
            // These four zero bytes are the +4 counted above, so PacketLength matches the bytes
            // actually written.
            bw.Write((int) 0); // end with null
            bw.Flush();
        }
	}
}
