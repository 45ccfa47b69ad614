using System;
using System.Text;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    internal sealed class ApplicationInfoRequestMessage : ClientRequest
    {
        #region Fields
        public readonly string XmlDocText;
        #endregion

        #region Constructor
        // Constructor for the Sender
        public ApplicationInfoRequestMessage(UInt32 correlationId, string xmlMsgBody) : base(correlationId, (byte)ServiceID.ApplicationInfoServiceID)
        {
            this.XmlDocText = xmlMsgBody;
        }
        #endregion

        #region ClientRequest Implementation 

        public override void SerializeMessageBody()
        {
            // A null or empty document leaves the message body unwritten.
            if ((null != this.XmlDocText) && (this.XmlDocText.Length > 0))
            {
                NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);
                // ASCII encoding turns any non-ASCII character into a question mark, so the bytes
                // sent are only UTF-8 for pure ASCII text.
                byte[] utf8Buffer = Encoding.ASCII.GetBytes(this.XmlDocText);

                // Two fixed 32-bit words precede the document text; the server reads the text
                // after them.
                writer.Write((Int32)0);
                writer.Write((Int32)3);
                writer.Write(utf8Buffer);
                // The text is sent zero-terminated, with no length prefix.
                writer.Write((byte)0);
                writer.Flush();
            }
        }
        #endregion
    }
}
