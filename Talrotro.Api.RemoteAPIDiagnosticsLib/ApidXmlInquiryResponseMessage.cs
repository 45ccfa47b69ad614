/*
 * Defines two concrete packet kinds: an inquiry/response packet that can be parsed from received
 * bytes and reserialized as a reply, and a register packet that is only built and sent. The
 * parsing constructor reads the 100-byte header big-endian through HostOrderReader, then loads the
 * remaining PacketLength - 100 bytes as XML. When built for sending, both set PacketLength to the
 * header size, which SerailizeMessage relies on.
 */
using System.Xml;
using System.IO;
using System;
using System.Text;
namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
    sealed internal class ApidXmlInquiryResponseMessage : ApidMessage
    {
        # region data members
        private XmlDocument _xmlDoc;
        /// <summary>
        /// Set in place of throwing when the payload fails to load; XmlDoc then holds the empty
        /// document created before the failed load.
        /// </summary>
        public Exception ParseError;
        # endregion

        # region Construction
        public ApidXmlInquiryResponseMessage()
        {
            PacketType = PacketTypes.APID_MSG_TYPE_XML_INQUIRY_RESP;
            PacketLength = XmlInquiryResponseHeaderSize;
        }

        /// <summary>
        /// The base constructor still gives this instance its own empty writable stream, separate
        /// from the one read here, so the parsed message can be reserialized as a reply.
        /// </summary>
        public ApidXmlInquiryResponseMessage(byte[] buffer, int Length)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer, 0, Length, false);
            HostOrderReader br = new HostOrderReader(ms); 

            PacketType = (PacketTypes) br.ReadInt32();
            PacketLength = br.ReadInt32();
            SerialNumber = br.ReadInt32();
            SequenceNumber = br.ReadInt32();
            Flags = br.ReadInt32();
            // These two reserved ints consume the 8 pad bytes.
            int reserved1 = br.ReadInt32();
            int reserved2 = br.ReadInt32();
            byte[] toName = br.ReadBytes(32);
            // All 32 bytes are decoded, so a shorter name keeps its trailing NUL characters, and a
            // reply writes them back unchanged.
            ToComponentName = Encoding.ASCII.GetString(toName);

            ToComponentId = (uint) br.ReadInt32();
            byte[] fromName = br.ReadBytes(32);
            FromComponentName = Encoding.ASCII.GetString(fromName);
            FromComponentId = (uint) br.ReadInt32();

            // The payload count includes the 4-byte terminator. Example: a PacketLength of 164
            // gives 64 bytes, and ReadBytes returns fewer if the buffer ends first.
            int xmlPayloadLen = PacketLength - XmlInquiryResponseHeaderSize;
            byte[] MessageBody = br.ReadBytes(xmlPayloadLen);
            MemoryStream msXml = new MemoryStream(MessageBody);
            try
            {   
                _xmlDoc = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities named
                // in the payload.
                _xmlDoc.XmlResolver = null;
                _xmlDoc.Load(msXml);
            }
            catch ( System.Exception ex )
            {
                ParseError = new System.Exception(ex.Message);
            }
        }
        # endregion
        # region Properties
        public XmlDocument XmlDoc
        {
            get {
                return _xmlDoc;
            }
        }
        /// <summary>
        /// Returns the text of the first child of the first COMMAND element; with no COMMAND
        /// element Item(0) is null and the property throws NullReferenceException.
        /// </summary>
        public string CommandName
        {
            get {
                XmlNodeList xmlNodes = _xmlDoc.GetElementsByTagName("COMMAND");
                XmlNode node = xmlNodes.Item(0);
                XmlNode commandNode = node.FirstChild;
                return commandNode.InnerText;
            }
        }
        public int HeaderSize
        {
            get { return XmlInquiryResponseHeaderSize; }
        }
        # endregion
    }
    sealed internal class ApidXmlRegisterMessage : ApidMessage
	{
        # region Construction
        /// <summary>
        /// A register packet carries only the header plus whatever XML is passed to
        /// SerailizeMessage.
        /// </summary>
        public ApidXmlRegisterMessage()
		{
            PacketType = PacketTypes.APID_MSG_TYPE_XML_REGISTER_MSG;
            PacketLength = XmlInquiryResponseHeaderSize;
        }
        # endregion
	}

}
