using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
  /// <summary>
  /// The message container for an AtomicDesubscriptionReply message from the server.
  /// </summary>
  [ServiceCode((int)BBCommProtocol.eServiceCodes.SC_SUBSCRIPTION_ATOMIC_DESUBSCRIPTION_REPLY)]
  internal sealed class AtomicDesubscriptionReplyMessage : V1ServerResponse
  {
    /// <summary>
    /// Creates a new instance of the AtomicDesubscriptionReplyMessage.
    /// </summary>
    public AtomicDesubscriptionReplyMessage()
    {
      // The schema container is created here so DeserializeMessageBody can assign
      // DesubscriptionResponse into it without a null check.
      this.AtomicSubscriptionServiceSchema = new AtomicSubscriptionService();
    }

    /// <summary>
    /// Deserializes the message body.  This method should be overloaded by all of
    /// the messages that have a non-empty message body.
    /// </summary>
    /// <param name="reader">The byte oriented reader, already set to the beginning of the
    /// message body, which can be wrapped to make deserialization easier
    /// based on the message body's defined type.</param>
    /// <param name="bodyLen">The length of the body.</param>
    protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
    {
      if (PacketType == BBCommProtocol.eATOMIC_SUBSCRIPTION_REPLY_MESSAGE_ID.DESUBSCRIPTIONRESPONSE)
      {
        XmlSerializer serializer = new XmlSerializer(typeof(DesubscriptionResponse));

        // The whole body is read into memory before parsing, so exactly bodyLen bytes are taken
        // from the reader even when the XML is rejected.
        using (MemoryStream stream = new MemoryStream(reader.ReadBytes(bodyLen)))
          AtomicSubscriptionServiceSchema.DesubscriptionResponse = serializer.Deserialize(stream) as DesubscriptionResponse;
      }
      else
      {
        // For any other packet type the body is left unread and DesubscriptionResponse stays
        // unset; only a warning is logged.
        Logger.WriteLineIf(TraceLevel.Warning,
          "Incorrect PacketType for AtomicDesubscriptionReplyMessage: " + PacketType);
      }
    }

    /// <summary>
    /// Deserializes the V1ServerResponse message using the byte oriented reader, and creates
    /// the message subclass, using that to assist the deserialization process.
    /// </summary>
    /// <param name="reader">The lower level byte oriented reader.</param>
    public override void Deserialize(HostOrderReader reader)
    {
      base.Deserialize(reader);
    }
  }
}
