/*
 * Builds a desubscribe request that carries subscription handles as XML. The constructor stores
 * the handles in an AtomicSubscriptionService schema object held by the base class.
 * SerializeMessageBody serializes that object's DesubscriptionRequest part into MessageBody
 * through a StreamWriter. Serialize defers to the base class and then flushes the writer.
 */
#region Using directives

using System;
using System.IO;
using System.Xml.Serialization;
using Talrotro.PriroRa;
using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;
#endregion

namespace Talrotro.PriroRa.DataServices
{
    // The AtomicDesubscriptionRequestMessage is used to stop the subscriptions
    // identified by the given subscription handles.
    internal sealed class AtomicDesubscriptionRequestMessage : V1ClientRequest 
    {
        #region Constructor

        public AtomicDesubscriptionRequestMessage(UInt32 correlationID, Int32 addressFrom, long[] monIds)
            :
            base(correlationID, (byte)V1APIMessageCodes.DESUBSCRIBE)
        {
            base.PacketType = PacketTypeCode.PKT_TYPE_DESUBSCRIBE_REQUEST;
            base.AtomicSubscriptionServiceSchema = new BBCommProtocol.AtomicSubscriptionService();
            base.AtomicSubscriptionServiceSchema.DesubscriptionRequest = new BBCommProtocol.DesubscriptionRequest();
            base.AtomicSubscriptionServiceSchema.DesubscriptionRequest.subscriptionHandle = monIds;
        }
        #endregion

        public override void Serialize(NetworkOrderWriter writer)
        {
            base.Serialize(writer);
            writer.Flush();
        }

        public override void SerializeMessageBody()
        {
            _msgBodyWriter = new NetworkOrderWriter(this.MessageBody, false);
            _streamWriter = new StreamWriter(_msgBodyWriter.BaseStream);
            try
            {
                XmlSerializer s = new XmlSerializer(typeof(DesubscriptionRequest));
                s.Serialize(_streamWriter, base.AtomicSubscriptionServiceSchema.DesubscriptionRequest);
            }
            catch (Exception ex)
            {
                // If XML serialization throws, the exception is only logged and the method goes
                // on. The body may then hold partial XML or none, and it is still flushed and
                // aligned.
                Logger.WriteLine("Exception: " + ex.Message + " thrown for serializing xml in SerializeMessageBody() in AtomicSubscriptionRequestMessage!");
            }
            // The StreamWriter buffers text, so it is flushed first; otherwise the XML bytes could
            // reach the stream after the alignment step and the final flush.
            _streamWriter.Flush();
            base.AlignMessageBodyToWords();
            _msgBodyWriter.Flush();
        }
    }
}
