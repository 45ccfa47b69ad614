/*
 * Builds a request for the application-info service whose body carries an XML document as text.
 * The constructor stores the text, and SerializeMessageBody writes it into the inherited
 * MessageBody stream.
 */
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
            // A null or empty document leaves the body unwritten.
            if ((null != this.XmlDocText) && (this.XmlDocText.Length > 0))
            {
                NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);
                // The document text is sent as UTF-8 bytes.
                byte[] utf8Buffer = Encoding.UTF8.GetBytes(this.XmlDocText);

                // Every non-empty body starts with two fixed Int32 values, 0 and then 3, before
                // the text.
                writer.Write((Int32)0);
                writer.Write((Int32)3);
                writer.Write(utf8Buffer);
                // GetBytes adds no terminator, so a single zero byte follows the text.
                writer.Write((byte)0);
                writer.Flush();
            }
        }
        #endregion
    }
}
