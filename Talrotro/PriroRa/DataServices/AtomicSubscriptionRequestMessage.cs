/*
 * Builds a data request for the private service that asks to subscribe to a single topic, and
 * writes that request as XML. Each constructor turns the upper-cased security name and the field
 * mnemonics into a topic string through the inherited ConstructTopicString. It then puts that
 * topic into a SubscriptionRequest with resolveRequired set to true. Serialize hands the work to
 * the base serializer and flushes the writer. SerializeMessageBody writes the request as XML into
 * MessageBody, pads it to a word boundary and flushes.
 */
using System;
using System.IO;

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;
using System.Xml.Serialization;


using Talrotro.Api.DataTypes;
using System.Globalization;


namespace Talrotro.PriroRa.DataServices
{
    internal sealed class AtomicSubscriptionRequestMessage : V1ClientRequest
    {
        /// <summary>
        /// Builds the topic from the VWAP type, the security name and pairs of override fields and
        /// values. A null overrideFields fails at its Length before any topic is built.
        /// </summary>
        public AtomicSubscriptionRequestMessage(uint correlationID, int addressFrom, Security security, VWAPType vwapType, Field[] overrideFields, string[] overrideValues)
            : base(correlationID, (int)ServiceCode.PRIVATE_SERVICE)
        {
            PacketType = PacketTypeCode.DATA_REQUEST_TYPE;
            AtomicSubscriptionServiceSchema = new AtomicSubscriptionService();
            AtomicSubscriptionServiceSchema.SubscriptionRequest = new BBCommProtocol.SubscriptionRequest();
            // The mnemonics keep the order of overrideFields, so both arrays passed on stay
            // aligned by index. For example, overrideFields[1] and overrideValues[1] still sit at
            // the same position.
            string[] overrides = new string[overrideFields.Length];
            for (int i = 0; i < overrideFields.Length; ++i)
                overrides[i] = overrideFields[i].Mnemonic;

            // The invariant culture keeps the upper-cased name the same on every machine culture.
            ConstructTopicString(vwapType, security.Name.ToUpper(CultureInfo.InvariantCulture), overrides, overrideValues);
            // Must follow ConstructTopicString, because that call sets TopicString. The list
            // carries exactly that one topic.
            AtomicSubscriptionServiceSchema.SubscriptionRequest.topicStringList = new String[] { base.TopicString };
            AtomicSubscriptionServiceSchema.SubscriptionRequest.availableDataDictionaryList = new string[1] { "" };
            AtomicSubscriptionServiceSchema.SubscriptionRequest.resolveRequired = true;
        }

        /// <summary>
        /// Builds the topic from the security name and the requested field mnemonics only, with no
        /// VWAP type or overrides. Apart from that, the setup matches the other constructor.
        /// </summary>
        public AtomicSubscriptionRequestMessage(uint correlationID, int addressFrom, Security security, Field[] fields)
            : base(correlationID, (int)ServiceCode.PRIVATE_SERVICE)
        {
            PacketType = PacketTypeCode.DATA_REQUEST_TYPE;
            AtomicSubscriptionServiceSchema = new AtomicSubscriptionService();
            AtomicSubscriptionServiceSchema.SubscriptionRequest = new BBCommProtocol.SubscriptionRequest();
            string[] mnemonics = new string[fields.Length];
            for (int i = 0; i < fields.Length; ++i)
                mnemonics[i] = fields[i].Mnemonic;

            ConstructTopicString(security.Name.ToUpper(CultureInfo.InvariantCulture), mnemonics);
            AtomicSubscriptionServiceSchema.SubscriptionRequest.topicStringList = new String[] { base.TopicString };
            AtomicSubscriptionServiceSchema.SubscriptionRequest.availableDataDictionaryList = new string[1] { "" };
            AtomicSubscriptionServiceSchema.SubscriptionRequest.resolveRequired = true;
        }

        public override void Serialize(NetworkOrderWriter writer)
        {
            base.Serialize(writer);
            // Flushing here pushes anything the base serializer left in the writer's buffer out to
            // the stream.
            writer.Flush();
        }

        /// <summary>
        /// The body is the SubscriptionRequest alone as XML, without the AtomicSubscriptionService
        /// wrapper.
        /// </summary>
        public override void SerializeMessageBody()
        {
            // Each call makes fresh writers over MessageBody, so any earlier writers are replaced.
            _msgBodyWriter = new NetworkOrderWriter(MessageBody, false);
            _streamWriter = new StreamWriter(_msgBodyWriter.BaseStream);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SubscriptionRequest));
                serializer.Serialize(_streamWriter, AtomicSubscriptionServiceSchema.SubscriptionRequest);
            }
            catch (Exception e)
            {
                // A serialization failure is only logged, so whatever was written is still
                // flushed, aligned and sent.
                Logger.WriteLine("Exception: " + e + " thrown for serializing xml in SerializeMessageBody() in AtomicSubscriptionRequestMessage!");
            }
            // The StreamWriter must flush before alignment, or buffered XML would land after the
            // padding.
            _streamWriter.Flush();
            // The padding is written through _msgBodyWriter, and the flush that follows makes sure
            // it reaches MessageBody.
            AlignMessageBodyToWords();
            _msgBodyWriter.Flush();
        }
    }
}
