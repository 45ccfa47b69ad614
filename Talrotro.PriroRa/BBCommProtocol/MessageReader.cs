using System;
using System.Collections;
using System.IO;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// The counterpart of <see cref="MessageWriter"/>: turns one complete packet into a message.
	/// Handshake, error and session packets map to their classes by packet type; requests and
	/// replies map by service code through the registered factories, with the reader at the body
	/// start so that an <see cref="IMessageFactory"/> can look into the body. Unknown service codes
	/// give a <see cref="GenericMessage"/>, error responses a <see cref="ServerResponseErrorMessage"/>.
	/// </summary>
	public sealed class MessageReader
	{
		private const int ShortHeaderLength = 24;
		private const int V1HeaderLength = 24;
		private const int MaxPacketLength = 2097152;

		private readonly MessageFactory _messageFactory = new MessageFactory();
		private readonly MessageFactory _upstreamSessionMessageFactory = new MessageFactory();
		private readonly MessageFactory _echoSessionMessageFactory = new MessageFactory();
		private readonly TailFactory _tailFactory = new TailFactory();

		public MessageFactory MessageFactory
		{
			get { return _messageFactory; }
		}

		public MessageFactory UpstreamSessionMessageFactory
		{
			get { return _upstreamSessionMessageFactory; }
		}

		public MessageFactory EchoSessionMessageFactory
		{
			get { return _echoSessionMessageFactory; }
		}

		/// <summary>
		/// Reads a legacy (version 0) packet: header, body, then the tails at the tail offset.
		/// </summary>
		public Message ReadMessage(MemoryStream stream)
		{
			HostOrderReader reader = new HostOrderReader(stream);
			stream.Position = 0;
			PacketTypeCode packetType = (PacketTypeCode)reader.ReadInt32();

			Message msg = CreateByPacketType(packetType);
			if (msg == null)
			{
				if (stream.Length < ShortHeaderLength)
				{
					throw new MessageDeserializationException("Packet of type {0} is too short ({1} bytes)", packetType, stream.Length);
				}
				stream.Position = 16;
				int packetMisc = reader.ReadInt32();
				int serviceCode = reader.ReadInt32();
				// A response whose PacketMisc can't be a tail offset (negative, or past the longest
				// packet) carries an error code there instead of its reply.
				if (packetType == PacketTypeCode.ServerResponse && (packetMisc < 0 || packetMisc > MaxPacketLength))
				{
					msg = new ServerResponseErrorMessage();
				}
				else
				{
					msg = FactoryFor(packetType).CreateMessageFromServiceCode(serviceCode, reader) ?? new GenericMessage();
				}
			}

			stream.Position = 0;
			msg.Deserialize(reader);

			if (msg.RequiresTails && msg.TailOffset > 0 && msg.TailOffset < stream.Length)
			{
				stream.Position = msg.TailOffset;
				ReadLegacyTails(msg, reader);
			}
			return msg;
		}

		/// <summary>
		/// Reads a version 1 packet: header, the options and tails of the prolog, then the body.
		/// </summary>
		public Message ReadV1Message(MemoryStream stream)
		{
			HostOrderReader reader = new HostOrderReader(stream);
			stream.Position = 2;
			PacketTypeCode packetType = (PacketTypeCode)reader.ReadInt16();
			stream.Position = 8;
			int prologBytes = reader.ReadInt16() * 4;
			stream.Position = 12;
			int serviceCode = reader.ReadInt32();
			if (prologBytes < V1HeaderLength || prologBytes > stream.Length)
			{
				throw new MessageDeserializationException("V1 packet of type {0} has a bad prolog length {1}", packetType, prologBytes);
			}

			stream.Position = prologBytes;
			Message created = FactoryFor(packetType).CreateMessageFromServiceCode(serviceCode, reader);
			V1Message msg = created as V1Message ?? new V1Header();

			stream.Position = 0;
			msg.Deserialize(reader);

			ArrayList options = new ArrayList();
			while (stream.Position + 4 <= prologBytes)
			{
				short type = reader.ReadInt16();
				short length = reader.ReadInt16();
				// Tails of the option range give their length in words, header included; a tail
				// that keeps its version 0 form (the node tail) gives it in bytes, body only; a
				// message option gives it in bytes, header included.
				bool isTail = type >= (short)OptionType.TailOptionTypeStart && type <= (short)OptionType.TailOptionTypeEnd;
				Tail legacyTail = isTail ? null : _tailFactory.CreateTailFromTailType(type);
				int size = isTail ? length * 4 - 4 : (legacyTail != null ? length : length - 4);
				if (size < 0 || stream.Position + size > prologBytes)
				{
					throw new MessageDeserializationException("V1 packet of type {0} has a bad prolog entry {1}", packetType, type);
				}
				if (!isTail && legacyTail == null)
				{
					options.Add(new MessageOption((OptionType)type, (ushort)length, reader.ReadBytes(size)));
					continue;
				}
				Tail tail = legacyTail;
				if (tail == null)
				{
					tail = new GenericTail(size);
					((GenericTail)tail).TailType = type;
				}
				tail.MajorVersion = 1;
				tail.Deserialize(reader, size);
				msg.Tails.Add(tail);
			}
			if (options.Count > 0)
			{
				msg.MessageOptions = (MessageOption[])options.ToArray(typeof(MessageOption));
			}

			stream.Position = prologBytes;
			msg.DeserializeV1MessageBody(reader);
			return msg;
		}

		private MessageFactory FactoryFor(PacketTypeCode packetType)
		{
			switch (packetType)
			{
				case PacketTypeCode.UpstreamSessionMessage:
				case PacketTypeCode.DEPRECATED_UpstreamSessionMessage:
					return _upstreamSessionMessageFactory;
				case PacketTypeCode.Return2ServerSessionMessage:
				case PacketTypeCode.Return2ClientSessionMessage:
				case PacketTypeCode.DEPRECATED_EchoSessionMessage:
				case PacketTypeCode.DEPRECATED_EchoSessionMessage1:
					return _echoSessionMessageFactory;
				default:
					return _messageFactory;
			}
		}

		private static Message CreateByPacketType(PacketTypeCode packetType)
		{
			switch (packetType)
			{
				case PacketTypeCode.Heartbeat:
					return new HeartbeatMessage();
				case PacketTypeCode.ConnectAsk:
					return new ConnectAskMessage();
				case PacketTypeCode.ConnectAccept:
					return new ConnectAcceptMessage();
				case PacketTypeCode.Disconnect:
					return new DisconnectMessage(0, 0, 0, 0);
				case PacketTypeCode.ErrorCom:
					return new ErrorMessage();
				case PacketTypeCode.ControlRequestMessage:
				case PacketTypeCode.DEPRECATED_ControlRequest:
				case PacketTypeCode.ControlRequest1:
					return new SessionControlMessage();
				case PacketTypeCode.ClientSessionLostMessage:
				case PacketTypeCode.DEPRECATED_ClientSessionLostMessage:
					return new ClientSessionLostMessage();
				case PacketTypeCode.SessionRoutingMessage:
				case PacketTypeCode.SessionRoutingMessage1:
					return new SessionRoutingMessage();
				case PacketTypeCode.UpstreamSessionUpMessage:
					return new UpstreamSessionUpMessage();
				default:
					return null;
			}
		}

		/// <summary>
		/// Legacy tails: the tails' total length less 4, their count, then each tail as type,
		/// length in bytes and data. Types the tail factory doesn't know become generic tails.
		/// </summary>
		private void ReadLegacyTails(Message msg, HostOrderReader reader)
		{
			reader.ReadInt32();
			int count = reader.ReadInt32();
			TailCollection tails = new TailCollection();
			for (int i = 0; i < count; i++)
			{
				short type = reader.ReadInt16();
				short size = reader.ReadInt16();
				Tail tail = _tailFactory.CreateTailFromTailType(type);
				if (tail == null)
				{
					tail = new GenericTail(size);
					((GenericTail)tail).TailType = type;
				}
				tail.Deserialize(reader, size);
				tails.Add(tail);
			}
			msg.Tails = tails;
		}
	}
}
