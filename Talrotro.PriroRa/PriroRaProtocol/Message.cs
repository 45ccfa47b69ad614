/*
 * Defines the message base classes and how their fixed headers go to and from a stream. Message
 * writes and reads the common words: type, length, correlation id and service flags. It lends each
 * message a pooled body stream and creates a tail collection when first asked for it. It can also
 * render its fields as indented XML. ShortHeaderMessage adds two more header words and, while
 * reading, uses the tail offset to decide how many following bytes form the body. It then hands
 * those bytes to the DeserializeMessageBody override of the subclass.
 */
using System;
using System.IO;
using Talrotro.PriroRa.Util;
using System.Xml;

using DWORD=System.UInt32;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.PriroRaProtocol
{
	/// <summary>
	/// The base class for all messages.
	/// </summary>
	public abstract class Message
	{
		internal const uint PriroRaNan = 0xC0000000;
		#region Creation
		/// <summary>
		/// The base constructor sets some specific message fields to known values.
		/// </summary>
		protected Message()
		{
			// Messages need tails unless a subclass clears this. The body hint sets the capacity
			// requested from the pool on first access to MessageBody.
			RequiresTails = true;
			_MessageBodyCapacityHint = 5000;
		}
		#endregion
		#region Serialization
		/// <summary>
		/// Common message serialization -- 
		/// </summary>
		public virtual void Serialize(NetworkOrderWriter writer, bool mac)
		{
			// Field order is type, length, optional correlation id, then flags. Readers rely on
			// this order.
			writer.Write((Int32)PacketType);
			writer.Write(PacketLength);

            // With mac set, the correlation id is left out of the stream entirely.
            if (!mac)
            {
                writer.Write(CorrelationID);
            }

            writer.Write(ServiceFlags);

			writer.Flush();
		}

        internal const int ShortHeaderServiceFlag = 0x0100;
		#endregion
		#region Deserialization
		/// <summary>
		/// Common message deserialization -- 
		/// Derived classes can call this to get these fields filled in.
		/// </summary>
		public virtual void Deserialize(HostOrderReader reader)
        {
            // For any message with a nonzero major version this returns at once and reads nothing,
            // so those classes must read their own header.
            if (MajorVersion > 0)
            { return; } // skip this for now...

            PacketType = (PacketTypeCode)reader.ReadInt32();
            PacketLength = reader.ReadInt32();
            CorrelationID = reader.ReadUInt32();
            ServiceFlags = reader.ReadInt32();

        }

        /// <summary>
        /// Receives a reader over only the body bytes plus their count. Subclasses override it to
        /// parse their payload.
        /// </summary>
        protected virtual void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
        }
        #endregion
		#region Properties
        private byte _majorVersion;
        public byte MajorVersion
        {
            get { return _majorVersion; }
            set { _majorVersion = value; }
        }
        private byte _minorVersion;
        public byte MinorVersion
        {
            get { return _minorVersion; }
            set { _minorVersion = value; }
        }

		private PacketTypeCode _packetType;
		/// <summary>
		/// The <c>PacketTypeCode</c> for this message
		/// </summary>
		public PacketTypeCode PacketType { get { return _packetType; } set { _packetType = value; } }

        private int _packetServiceCode;
        public int PacketServiceCode
        {
            get { return _packetServiceCode; }
            set { _packetServiceCode = value; }
        }

		private int _packetLength;
		/// <summary>
		/// The sum of all data in the packet -- Header + MessageBody + FooterValidationData, 
		/// but EXCLUDING the PacketType and the PacketLength field
		/// </summary>
		public int PacketLength { get { return _packetLength; } set { _packetLength = value; } }

		private int _headerLength;
		protected internal int HeaderLength
        { get { return _headerLength; } set { _headerLength = value; } }

		private DWORD _correlationId;
		public DWORD CorrelationID { get { return _correlationId; } set { _correlationId = value; } }

        private int _packetServiceFlags;
        protected internal int ServiceFlags
        {
            get { return _packetServiceFlags; }
            set { _packetServiceFlags = value; }
        }

		/// <summary>
		/// Packet length less one 4-byte word. For example, a PacketLength of 24 gives 20.
		/// </summary>
		protected internal int LengthForMAC
		{
			get { return PacketLength - 4; }
		}

		private int _tailoffset;
		protected internal bool RequiresTails { get { return _requiresTails; } set { _requiresTails = value; } }
		protected internal int TailOffset
		{
            get { return _tailoffset; }
            set { _tailoffset = value; }
		}

		private TailCollection _tails;
        public TailCollection Tails
        {
            get
            {
                // The collection is created on first access and takes the version numbers current
                // at that moment. Later version changes are not copied to it.
                if (_tails == null)
                {
                    _tails = new TailCollection();
                    _tails.MajorVersion = MajorVersion;
                    _tails.MinorVersion = MinorVersion;
                }
                return _tails;
            }

            set { _tails = value; }
        }

        private bool _requiresTails;
        protected int _MessageBodyCapacityHint;
        private MemoryStream _msgBody;
        public virtual MemoryStream MessageBody
        {
            get 
            {
                // The stream comes from the shared pool and is sized by the capacity hint. Setting
                // the hint after this first access has no effect until the body is released.
                if (_msgBody == null)
                { _msgBody = MemoryPoolMgr.Instance[_MessageBodyCapacityHint]; }                

                return _msgBody;
            }
            // we cant allow the _msgBody to be set, since it may have come from the pool...
        }

        /// <summary>
        /// Hands the body back to the pool under its capacity and clears the field. Any reference
        /// still held to the old stream must not be used afterwards, and the next MessageBody
        /// access takes a new stream.
        /// </summary>
        public void ReleaseMessageBodyToPool()
        {
            if (_msgBody != null)
            {
                MemoryPoolMgr.Instance[_msgBody.Capacity] = _msgBody;
                _msgBody = null;
            }
        }
        #endregion

        #region Serialization used for sending existing message across to another Ip
        public virtual void SerializeMessageBody()
		{
			// if you have overrides, implement them....
		}
		#endregion

        #region Xml SERIALIZATION
        /// <summary>
        /// Produces indented XML (three spaces per level). If anything throws, it returns a bare
        /// Message element instead, and both writers are closed either way.
        /// </summary>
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

        public void SerializeToXml(XmlTextWriter writer, string tagName)
        {
            // A null or empty tag name falls back to "Message".
            if ((tagName == null) || (tagName.Length < 1))
            { tagName = "Message"; }

            writer.WriteStartElement(tagName);
            try
            {
                writer.WriteAttributeString("type", this.GetType().FullName);
                writer.WriteElementString("PacketType", _packetType.ToString());
                writer.WriteElementString("PacketLength", _packetLength.ToString());
                writer.WriteElementString("HeaderLength", _headerLength.ToString());
                writer.WriteElementString("CorrelationId", _correlationId.ToString());
                writer.WriteElementString("PacketServiceFlags", _packetServiceFlags.ToString());
                writer.WriteElementString("PacketServiceCode", _packetServiceCode.ToString());
                writer.WriteElementString("RequiresTails", this._requiresTails.ToString());
                writer.WriteElementString("TailOffset", _tailoffset.ToString());

                // Reads the backing fields directly, so rendering never takes a pool stream or
                // creates an empty tail collection.
                byte[] body = _msgBody != null ? _msgBody.ToArray() : null;
                if ((body != null) && (body.Length != 0))
                {
                    writer.WriteStartElement("Body");
                    writer.WriteAttributeString("length", body.Length.ToString());
                    writer.WriteBinHex(body, 0, body.Length);
                    writer.WriteEndElement();
                }

                // The Tails element appears only when at least one tail exists, and each tail's
                // data is written as BinHex with its length.
                if ((_tails != null) && (_tails.Count > 0))
                {
                    writer.WriteStartElement("Tails");
                    foreach (Tail t in _tails)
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
            // Exceptions from the inner writes are swallowed, so this closing call still runs
            // after a partial write.
            writer.WriteEndElement();
        }
        #endregion
	}

	/// <summary>
	/// A message with short headers (24 bytes).
	/// </summary>
	public abstract class ShortHeaderMessage : Message
	{
        #region Creation
        /// <summary>
		/// The base constructor sets some specific message fields to known values.
		/// </summary>
        protected ShortHeaderMessage()
		{
			// Header is 24 bytes. The packet length starts at the header size, and the
			// short-header bit goes into the service flags.
			HeaderLength = 24;
			PacketLength = HeaderLength;
			ServiceFlags = Message.ShortHeaderServiceFlag;
		}
        #endregion

        #region Serialization
        /// <summary>
		/// The short header messages contain a lot more fields per their spec than other messages.  This
		/// method serializes these messages.
		/// </summary>
		public override void Serialize(NetworkOrderWriter writer, bool useMasking)
		{
			base.Serialize(writer, useMasking);
			// PacketMisc is refreshed from TailOffset on every write, so setting PacketMisc
			// directly before Serialize has no effect.
			PacketMisc = TailOffset;
			writer.Write(PacketMisc);
			writer.Write(PacketServiceCode);
			writer.Flush();
		}
		#endregion
 
        #region Deserialization
        /// <summary>
		/// The short header messages contain a lot more fields per their spec than other messages.  This
		/// method deserializes these messages.
		/// </summary>
		public override void Deserialize(HostOrderReader reader)
		{
			base.Deserialize(reader); // Get PacketType, etc...
			// PacketMisc carries the tail offset on the wire, mirroring Serialize.
			PacketMisc = reader.ReadInt32();
			TailOffset = PacketMisc;
			PacketServiceCode = reader.ReadInt32();

            int bodyLen;
			// The tail offset counts only when it lies inside the stream, beyond the current read
			// position and past the header. In that case bodyLen is set to 1 just as a flag.
			if (   (TailOffset < reader.BaseStream.Length)
                && (TailOffset - reader.BaseStream.Position > 0)
                && (TailOffset > HeaderLength) 
               )
            { bodyLen = 1; }
            else
            { bodyLen = 0; }

			// Example: stream length 100, position 24, TailOffset 80 and tails required give a
			// body of 80 - 24 = 56 bytes, with the tails left after it.
			if (RequiresTails && bodyLen != 0)
            { bodyLen = TailOffset - (int)reader.BaseStream.Position; }
			else
			{
                // Otherwise every remaining byte is body. With length 100 and position 24, bodyLen
                // is 76.
                TailOffset = 0;	// we don't need any tails for most packets, so tail offset is 0
                bodyLen = (int)reader.BaseStream.Length - (int)reader.BaseStream.Position;
			}

			// A PacketMisc of 999 or an empty body skips body parsing entirely.
			if (PacketMisc != 999 && bodyLen > 0)
			{
                // The hint only sizes the stream if MessageBody has not been taken from the pool
                // yet. SetLength then fixes the length at bodyLen either way.
                _MessageBodyCapacityHint = bodyLen;
                MessageBody.SetLength(bodyLen);

                // Copies the body straight into the pooled stream's buffer, then parses it through
                // a separate reader so the subclass sees only body bytes.
                reader.Read(MessageBody.GetBuffer(), 0, bodyLen);
				HostOrderReader msgReader = new HostOrderReader(MessageBody, false);
				this.DeserializeMessageBody(msgReader, bodyLen);
			}
		}

        #endregion

        #region Properties
		private int _packetMisc;
        public int PacketMisc
        {
            get { return _packetMisc; }
            set { _packetMisc = value; }
        }
        #endregion
    }
}
