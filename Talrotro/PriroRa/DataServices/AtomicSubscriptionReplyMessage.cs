using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
  /// <summary>
  /// The message container for an AtomicSubscriptionReply message from the server.
  /// </summary>
  [ServiceCode((int) BBCommProtocol.eServiceCodes.SC_SUBSCRIPTION_ATOMIC_SUBSCRIPTION_REPLY)]
  internal sealed class AtomicSubscriptionReplyMessage : V1ServerResponse
  {
    /// <summary>
    /// Creates a new instance of the AtomicSubscriptionReplyMessage.
    /// </summary>
    public AtomicSubscriptionReplyMessage()
    {
      // The schema container is created here so DeserializeMessageBody can assign
      // SubscriptionResponse into it without a null check.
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
    protected override void DeserializeMessageBody(
      HostOrderReader reader,
      int bodyLen)
    {
      if (PacketType == BBCommProtocol.eATOMIC_SUBSCRIPTION_REPLY_MESSAGE_ID.SUBSCRIPTIONRESPONSE)
      {
        // Serializers come from a pool because building an XmlSerializer is costly; the finally
        // block returns this one even when parsing throws.
        XmlSerializer serializer = XmlSerializerPool<SubscriptionResponse>.GetSerializer();
        try
        {
          using (MemoryStream stream = new MemoryStream(reader.ReadBytes(bodyLen)))
            AtomicSubscriptionServiceSchema.SubscriptionResponse = serializer.Deserialize(stream) as SubscriptionResponse;
        }
        finally
        {
          // Each serializer must be released once only, since the pool does not check for
          // duplicates and two callers could otherwise share one instance.
          XmlSerializerPool<SubscriptionResponse>.ReleaseSerializer(serializer);
        }
      }
      else
      {
        Logger.WriteLineIf(TraceLevel.Warning,
                           "Incorrect PacketType for AtomicSubscriptionReplyMessage: " + PacketType);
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

    /// <summary>
    /// A helper class which creates a small pool of cached XmlSerializers 
    /// which can be used for type T. Previously, if we only deserialized an object
    /// Schema of type SubscriptionResponse a few times, the cost of creating the
    /// serializer was greater than creating it directly without a serializer.
    /// Now, we can use a pool of serializers and avoid the overhead of creating
    /// them.
    /// </summary>
    /// <typeparam name="T">The type to create serializers for. The base case requires T to be
    /// a reference type in order to simplify the cache handling.</typeparam>
    private static class XmlSerializerPool<T> where T : class
    {
      /// <summary>
      /// Gets the serializer. This method returns a cached XmlSerializer if it is available, or
      /// creates a new one if not.
      /// </summary>
      /// <returns>An XmlSerializer for type T.</returns>
      public static XmlSerializer GetSerializer()
      {
        XmlSerializer serializer = null;

        // Every closed type T has its own lock, cap and queue, so pools for different types never
        // contend.
        lock (_lock)
        {
          // An empty pool never blocks; a new serializer is built inside the lock, so the number
          // handed out is unbounded while at most five stay cached.
          if (_pool.Count == 0)
          {
            serializer = new XmlSerializer(typeof (T));
          }
          else
            serializer = _pool.Dequeue();
        }

        return serializer;
      }

      /// <summary>
      /// Puts the serializer back into the cache if not yet full.
      /// </summary>
      /// <param name="ser">The ser.</param>
      public static void ReleaseSerializer(XmlSerializer ser)
      {
        lock (_lock)
        {
          // Once five are cached, further released serializers are dropped and left to the garbage
          // collector.
          if (_pool.Count < _count)
            _pool.Enqueue(ser);
        }
      }

      #region Private members

      private static readonly object _lock = new object();

      /// <summary>
      /// Limits only the idle serializers kept in the queue, not how many are in use at once.
      /// </summary>
      private static readonly int _count = 5;

      private static readonly Queue<XmlSerializer> _pool = new Queue<XmlSerializer>();

      #endregion
    }
  }
}
