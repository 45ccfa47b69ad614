/*
 * Represents the version-1 packet layout: a 24-byte fixed prolog with its own length, prolog,
 * padding, header, encoding, protocol and flag fields. Those fields live in this class beside the
 * Message base fields. Serialize and Deserialize move those fields in one fixed order.
 * DeserializeV1MessageBody then reads the body, leaving out the padding counted in the top two
 * bits of the padding byte. The class keeps its own pooled body stream and XML rendering, and it
 * holds the option array that V1Header writes.
 */
using System;
using System.IO;
using System.Xml;

using DWORD=System.UInt32;

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;


namespace Talrotro.PriroRa.PriroRaProtocol
{
	public class V1Message : Message
	{
        #region Creation

        public V1Message()
			: base()
		{
			this.RequiresTails = true;
			this._MessageBodyCapacityHint = 5000;

            // Sets this class's byte-typed HeaderLength, which is separate from the int
            // HeaderLength in Message.
            this.HeaderLength = v1HeaderLength;
            // The prolog is counted in 4-byte words: a header length of 5 gives 5 + 1 = 6.
            this.PrologLength += (byte)(this.HeaderLength + 1);
            // 6 words times 4 gives 24 bytes. That is exactly the size of the fields Serialize
            // writes: 1+1+2+4+2+1+1+4+1+1+2+4.
            this.PacketLength += this.PrologLength * 4;
            this.PayloadEncoding = PayloadEncodingType.Raw;
			this.MajorVersion = 1;
			this.MinorVersion = 0;
		}

        #endregion

		private const byte v1HeaderLength = 5;

		#region computed properties

		/// <summary>
		/// Sums the option lengths in bytes and converts them to 4-byte words. For example, options
		/// of 8 and 4 bytes give 3. No options, or a total of 0, gives 0.
		/// </summary>
		public int TotalMessageOptionsWordLength
		{
			get
			{
				if (this._collOptions == null)
					return 0;
				int bs = 0;
				foreach (MessageOption option in this._collOptions)
					bs += option.OptionLength;
				if (bs == 0)
					return 0;
				// A total such as 6 bytes is not a whole number of words and throws.
				if (bs % 4 != 0)
					throw new Exception("TotalMessageOptionsWordLength is not an EXACT WORD size!");
				return bs / 4;
			}
		}

		#endregion


        #region Specific PACKET FIELD handling
        /// <summary>
        /// A separate backing field from Message.PacketLength. Code holding this object as a
        /// Message reads and writes the other value.
        /// </summary>
        private Int32 _packetLength;
        public int PacketLength
        {
            get { return _packetLength; }
            set { _packetLength = value; }
        }

		private Int16 _prologLength;
        public Int16 PrologLength
		{
			get { return _prologLength; }
			set { _prologLength = value; }
		}

		private byte _contextLengthPayloadPadding;
        public byte ContextPaddingLength
		{
			get { return _contextLengthPayloadPadding; }
			set { _contextLengthPayloadPadding = value; }
		}

        private byte _headerLength;
        public byte HeaderLength
        {
            get { return _headerLength; }
            set { _headerLength = value; }
        }

        private PayloadEncodingType _payloadEncoding;
        public PayloadEncodingType PayloadEncoding
        {
            get { return _payloadEncoding; }
            set { _payloadEncoding = value; }
        }

        private byte _protocolId;
        public byte ProtocolId
        {
            get { return _protocolId; }
            set { _protocolId = value; }
        }
        
		private Int16 _flags;
        public Int16 Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        #endregion

        #region V1 Serialization
        /// <summary>
        /// A separate one-argument overload. Calling Serialize(writer, mac) on this type still runs
        /// the Message layout.
        /// </summary>
        public virtual void Serialize(NetworkOrderWriter writer)
        {
            writer.Write(this.MajorVersion);
            writer.Write(this.MinorVersion);
            writer.Write((Int16) this.PacketType);
            writer.Write((Int32) this._packetLength);
            writer.Write((Int16) this._prologLength);
            writer.Write((byte) this._contextLengthPayloadPadding);
            writer.Write((byte)this._headerLength);
            writer.Write((Int32)this.PacketServiceCode);
            writer.Write((byte) this._payloadEncoding);
            writer.Write((byte) this._protocolId);
            writer.Write((Int16) this._flags);
            // Field order here must stay in step with Deserialize below.
            writer.Write(this.CorrelationID);
			writer.Flush();
        }

		public override void SerializeMessageBody()
		{
			
		}
		
		public void DeserializeV1MessageBody(HostOrderReader reader)
		{
			int bodyLen;
			int paddingbytes;
			// The top two bits of the byte give 0 to 3 trailing padding bytes. For example, 0x80
			// gives 2.
			paddingbytes = this._contextLengthPayloadPadding >> 6;
			
			if (paddingbytes < 0) paddingbytes = 0;
			// With stream length 100, position 24 and 2 padding bytes, the body is 74 bytes. The
			// override must consume exactly that many bytes so the padding skip lines up.
			bodyLen = (int)reader.BaseStream.Length - paddingbytes - (int)reader.BaseStream.Position;
			this.DeserializeMessageBody(reader, bodyLen);
			
			if (paddingbytes > 0) { reader.ReadBytes(paddingbytes); }
		}

        #endregion

        #region Specific Deserialization
  

        /// <summary>
        /// Reads the prolog in the same order Serialize writes it and does not call the Message
        /// reader.
        /// </summary>
        public override void Deserialize(HostOrderReader reader)
        {
            this.MajorVersion = reader.ReadByte();
            this.MinorVersion = reader.ReadByte();
            this.PacketType = (PacketTypeCode)reader.ReadInt16();
            this._packetLength = reader.ReadInt32();
            this._prologLength = reader.ReadInt16();
            this._contextLengthPayloadPadding = reader.ReadByte();
            this._headerLength = reader.ReadByte();
            this.PacketServiceCode = reader.ReadInt32();
            this._payloadEncoding = (PayloadEncodingType)reader.ReadByte();
            this._protocolId = reader.ReadByte();
            this._flags = reader.ReadInt16();
            this.CorrelationID = reader.ReadUInt32();
        }
        #endregion

        #region Specific Message Body handling
        private MemoryStream _msgBody;
        public override MemoryStream MessageBody
        {
            get
            {
                // Uses this class's own field, pooled like the one in Message.
                // Message.ReleaseMessageBodyToPool leaves this stream untouched.
                if (_msgBody == null)
                { _msgBody = MemoryPoolMgr.Instance[_MessageBodyCapacityHint]; }                

                return _msgBody;
            }
            // we cant allow the _msgBody to be set, since it may have come from the pool...
        }

        public void ReleaseMessageBodyToPool()
        {
            if (_msgBody != null)
            {
                // Returns the stream to the pool under its capacity and clears the field, so the
                // next access takes a new one.
                MemoryPoolMgr.Instance[_msgBody.Capacity] = _msgBody;
                _msgBody = null;
            }
        }
        #endregion

        #region Xml SERIALIZATION
        public override string ToString()
        {
            StringWriter sw = null;
            XmlTextWriter xml = null;
            try
            {
                sw = new StringWriter();
                xml = new XmlTextWriter(sw);
                xml.Formatting = Formatting.Indented;
                xml.Indentation = 3;
                xml.IndentChar = ' ';
                this.SerializeToXml(xml, null);
                xml.Flush();
                return sw.ToString();
            }
            catch
            {
                return "<Message/>";
            }
            finally
            {
                if (xml != null)
                { xml.Close(); }
                if (sw != null)
                { sw.Close(); }
            }
        }

        /// <summary>
        /// Has the same shape as the Message renderer but covers the V1 fields. Exceptions inside
        /// are swallowed, and the outer element is still closed.
        /// </summary>
        public virtual void SerializeToXml(XmlTextWriter writer, string tagName)
        {
            if ((tagName == null) || (tagName.Length < 1))
            { tagName = "Message"; }

            writer.WriteStartElement(tagName);
            try
            {
                writer.WriteAttributeString("type", this.GetType().FullName);
				writer.WriteElementString("VersionMajor", this.MajorVersion.ToString());
				writer.WriteElementString("VersionMinor", this.MinorVersion.ToString());
				writer.WriteElementString("PacketType", this.PacketType.ToString());
				writer.WriteElementString("PacketLength", _packetLength.ToString());
				writer.WriteElementString("PrologLength", _prologLength.ToString());
				writer.WriteElementString("ContextLengthPayloadPadding", _contextLengthPayloadPadding.ToString());
				writer.WriteElementString("PacketType", PacketType.ToString());
				writer.WriteElementString("HeaderLength", _headerLength.ToString());
				writer.WriteElementString("PacketServiceCode", PacketServiceCode.ToString());
				writer.WriteElementString("PayloadEncoding", _payloadEncoding.ToString());
				writer.WriteElementString("ProtocolId", _protocolId.ToString());
				writer.WriteElementString("Flags", _flags.ToString());
				writer.WriteElementString("CorrelationId", CorrelationID.ToString());
                writer.WriteElementString("RequiresTails", this.RequiresTails.ToString());
                writer.WriteElementString("TailOffset", TailOffset.ToString());
				
				// The body field is read directly, so rendering never takes a stream from the
				// pool.
				byte[] body = _msgBody != null ? _msgBody.ToArray() : null;
				if ((body != null) && (body.Length != 0))
				{
					writer.WriteStartElement("Body");
					writer.WriteAttributeString("length", body.Length.ToString());
					writer.WriteBinHex(body, 0, body.Length);
					writer.WriteEndElement();
				}
				
				// Going through the Tails property creates an empty collection if none exists. An
				// empty collection writes no Tails element.
				if ((this.Tails != null) && (this.Tails.Count > 0))
				{
					writer.WriteStartElement("Tails");
					foreach (Tail t in this.Tails)
					{
						writer.WriteStartElement("Tail");
						writer.WriteAttributeString("type", t.GetType().FullName);
						if ((t.RawTailData != null) && (t.RawTailData.Length != 0))
						{
							writer.WriteStartElement("Data");
							writer.WriteAttributeString("length", t.RawTailData.Length.ToString());
							writer.WriteBinHex(t.RawTailData, 0, t.RawTailData.Length);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
            }
            catch
            {
            }
            writer.WriteEndElement();
            return;
        }
        #endregion

		#region Message Options handling   
		/// <summary>
		/// May be null. V1Header skips writing options, and the word total returns 0, in that case.
		/// </summary>
		private MessageOption[] _collOptions;
        public MessageOption[] MessageOptions
        {
            get { return _collOptions; }
            set { _collOptions = value; }
        }
        #endregion
	}
}
