/*
 * Defines the exception hierarchy of the BBComm protocol layer, all rooted in BBCommException,
 * which derives from ApplicationException. The subtypes carry extra data for the handler: the raw
 * bytes of an over-long packet, or the correlation id of a request that got an error reply. The
 * formatting constructors build their messages with String.Format.
 */
using System;

namespace Talrotro.PriroRa.BBCommProtocol.Exceptions
{
	public class BBCommException : ApplicationException
	{
		private ErrorMessage.ErrorCode _errcode;

		public BBCommException(string message) : base(message) {}
		public BBCommException(string message, Exception ex) : base(message,ex) {}
		public BBCommException()
		{
		}

		/// <summary>
		/// The only constructor that sets _errcode; the others leave it at the enum's zero value.
		/// The message embeds the code's enum name, or its number if the value is not defined.
		/// </summary>
		public BBCommException(ErrorMessage.ErrorCode code) 
			:  
			base(String.Format("BBCOMM returned code: {0}",code))
		{
				_errcode = code;
		}

		public ErrorMessage.ErrorCode BBCommErrorCode
		{
			get { return _errcode; }
		}
	}

	public class CorruptTailOffsetException : BBCommException 
	{
		public CorruptTailOffsetException(string message) : base(message){}
	}

	public class MessageBodyTooLongException : BBCommException 
	{
		private byte[] _packetBytes;
		public MessageBodyTooLongException(string message,byte[] packetBytes) : base(message)
		{
			_packetBytes = packetBytes;
		}

		public byte[] PacketBytes
		{
			get
			{
				return _packetBytes;
			}
		}
	}

	public class TailTooLongException : MessageBodyTooLongException 
	{
		public TailTooLongException(string message, byte[] extra): base(message,extra){}
	}

	public class CorruptMessageBodyException : BBCommException 
	{
		public CorruptMessageBodyException() : base() {}
		public CorruptMessageBodyException(string message) : base(message) {}
	}

	public class ProtocolException : BBCommException 
	{
		public ProtocolException():base(){}
		public ProtocolException(string message): base(message){}
	}
	/// <summary>
	/// The communication layer answered a request with an error message.
	/// </summary>
	public class BBCommRequestException : BBCommException
	{
		private uint _correlationId;

		/// <summary>
		/// The base constructor formats the message from the code, and the correlation id records
		/// which request drew the error.
		/// </summary>
		public BBCommRequestException(ErrorMessage.ErrorCode code, uint correlationId) : base(code)
		{
			_correlationId = correlationId;
		}

		public uint CorrelationID
		{
			get { return _correlationId; }
		}
	}

	/// <summary>
	/// A message body could not be decoded.
	/// </summary>
	public class MessageDeserializationException : BBCommException
	{
		/// <summary>
		/// If the format's placeholders do not match args, String.Format throws FormatException
		/// instead of this exception being built.
		/// </summary>
		public MessageDeserializationException(string format, params object[] args) : base(String.Format(format, args)) {}
	}

	/// <summary>
	/// A tick in a tick data reply could not be decoded.
	/// </summary>
	public class TickException : BBCommException
	{
		/// <summary>
		/// The inner exception is kept as InnerException, so the decoding failure behind the bad
		/// tick stays available.
		/// </summary>
		public TickException(Exception inner, string format, params object[] args) : base(String.Format(format, args), inner) {}
	}
}
