/*
 * Reassembles length-prefixed packets from a byte stream that arrives in arbitrary chunks and
 * turns each packet into a message. ConsumeData fills an 8-byte header, validates it, then copies
 * body bytes into a pooled MemoryStream until the declared length is reached. CompleteMessage then
 * deserializes the packet, raises MessageReady or Error, and returns the stream to the pool.
 * Fields persist between calls, so one packet may span many calls and one call may carry many
 * packets.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;

using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport {
	public sealed class BBStateMachine
	{
		public delegate void ErrorHandler(Exception ex);
		public delegate void MessageReadyHandler(Message msg, object state);

		public MessageReadyHandler MessageReady;
		public ErrorHandler Error;

		private enum MessageState 
		{
			NewMessage = 0,
			Body = 1,
		}

		private MessageFactory _messageFactory;
		private MessageFactory _upstreamSessionMessageFactory;
        private MessageFactory _echoSessionMessageFactory;
		private MessageReader _msgReader;
		private byte[] _packetHeader;
		private MessageState _msgState;
		private int _headerPos;
		/// <summary>
		/// Total packet size including the header, because the header is also written into the body
		/// stream.
		/// </summary>
		private int _packetLength;
		private MemoryStream _bodyStream;
		private int _first8Bytes;
		private object _state;
		private byte _majorVersion;

		public BBStateMachine(object state) 
		{
			_state = state;
			_first8Bytes = 8; //sizeof(int) + sizeof(int);
			_msgReader = new MessageReader();
			_messageFactory = _msgReader.MessageFactory;
			_upstreamSessionMessageFactory = _msgReader.UpstreamSessionMessageFactory;
            _echoSessionMessageFactory = _msgReader.EchoSessionMessageFactory;

			_packetHeader = new byte[_first8Bytes];
			_msgState = MessageState.NewMessage;
			_headerPos = 0;
			_packetLength = 0;
			ResetStateToNewMessage();
		}

		public void RegisterMessageType(int serviceCode, Type messageType) 
		{
			_messageFactory.RegisterMessageType(serviceCode, messageType);
		}
		
		public void RegisterUpstreamSessionMessageType(int serviceCode, Type messageType) 
		{
			if (messageType == null) 
			{
				throw new ArgumentNullException("messageType");
			}
			if (!typeof(UpstreamSessionMessage).IsAssignableFrom(messageType)) 
			{
				throw new ArgumentException("Registered message types must be descendant classes of Talrotro.BBComm.Messaging.UpstreamSessionMessage");
			}
			_upstreamSessionMessageFactory.RegisterMessageType(serviceCode, messageType);
		}

        public void RegisterEchoSessionMessageType(int serviceCode, Type messageType)
        {
            if (messageType == null)
            {
                throw new ArgumentNullException("messageType");
            }
            if (!typeof(UpstreamSessionMessage).IsAssignableFrom(messageType))
            {
                throw new ArgumentException("Registered message types must be descendant classes of Talrotro.BBComm.Messaging.UpstreamSessionMessage");
            }
            _echoSessionMessageFactory.RegisterMessageType(serviceCode, messageType);
        }


		/// <summary>
		/// totCount is an end index, not a length. Returns false on a corrupt header or an
		/// unexpected deserialization failure, and the rest of the buffer is then left unconsumed.
		/// Example: with offset 0, totCount 30 and a header declaring 24, 8 header bytes and 16
		/// body bytes complete a packet, and the call recurses with offset 24 for the last 6 bytes.
		/// </summary>
		public bool ConsumeData(byte[] data, int offset, int totCount) 
		{
			int read = 0;
			int count = totCount - offset; // num of bytes not yet processed

			if (_msgState == MessageState.NewMessage) 
			{
				// Take only what the header still lacks, so a header split across calls is
				// completed without eating body bytes.
				read = (count <= _first8Bytes ? count : _first8Bytes);
				if (_headerPos + read > _first8Bytes) 
				{
					read = _first8Bytes - _headerPos;
				}
				Buffer.BlockCopy(data, offset, _packetHeader, _headerPos, read); // read packet header
				_headerPos += read;

				// if first 8 bytes is read, set msg sate to Body
				if (_headerPos >= _first8Bytes) 
				{
					// Both fields are big-endian. Bytes 4-7 hold the packet length. The variant is
					// a 32-bit value at byte 0 for major version 0, and a 16-bit value at byte 2
					// otherwise.
					int startingBytePos = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(_packetHeader, 4));

					int variant;
					_majorVersion = _packetHeader[0];
					if(_majorVersion == 0)
						variant = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(_packetHeader, 0));
					else
						variant = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(_packetHeader, 2));
					// An out-of-range packet resets the state, so the next call starts on a fresh
					// header.
					if(startingBytePos<24 || startingBytePos>2097152 || variant<900 || variant>1999)
					{
						ResetStateToNewMessage();
						string errMsg = "Corrupt packet received from BBCOMM";
						OnError(new Exception(errMsg));
						return false;
					}

					_packetLength = startingBytePos;

					_msgState = MessageState.Body;
					_bodyStream = MemoryPoolMgr.Instance[_packetLength];
					_bodyStream.Write(_packetHeader, 0, _headerPos);
					// Until the header is complete the state stays NewMessage, so the body block
					// below is skipped.
					count -= read;
                }
			}

			if (_msgState == MessageState.Body && count > 0) 
			{
				int msgEndPos = (int)_bodyStream.Position;
				int read2 = 0;
				
				if (msgEndPos + count <= _packetLength) 
				{
					read2 = count;
				}
				else 
				{
					read2 = _packetLength - msgEndPos;
				}
				// Body bytes start after any header bytes taken in this same call; read is 0 when
				// the call began in Body state.
				_bodyStream.Write(data, offset + read, read2); // read packet body
				msgEndPos = (int)_bodyStream.Position;

				// if packet is complete read, try to create message object out of it
				if (msgEndPos == _packetLength) 
				{
					count -= read2;
					if (!CompleteMessage(_majorVersion)) 
					{
						return false;
					}
					// if there are still unread data from network stream
					// try to get another message out of it.
					if (count > 0) 
					{
						return ConsumeData(data, offset + read2 + read, totCount);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Tick and deserialization failures are logged as far as SpewFilter allows and still
		/// return true, so parsing continues. Any other exception, including one thrown by a
		/// MessageReady handler, returns false.
		/// </summary>
		private bool CompleteMessage(byte majorVersion)
		{
			_bodyStream.Position = 0;

			try
			{
				Message msg;

				if(majorVersion>0)
					msg = _msgReader.ReadV1Message(_bodyStream);
				else
					msg = _msgReader.ReadMessage(_bodyStream);


				// An error reply is also passed on to MessageReady below.
				if(msg is ErrorMessage)
				{
					OnError(new BBCommRequestException(((ErrorMessage)msg).Error, ((ErrorMessage)msg).CorrelationID));
				}

				if(msg != null && MessageReady != null)
				{
					MessageReady(msg, _state);
				}
			}
			catch(TickException tickException)
			{
				if(SpewFilter.MustLogItem("TickException", 10000))
					OnError(tickException);
			}
			catch(MessageDeserializationException deserializationException)
			{
				if(SpewFilter.MustLogItem("MessageDeserializationException", 10000))
					OnError(deserializationException);
			}
            catch (Exception ex)
			{
				OnError(ex);
				return false;
			}
			finally
			{
				// OnError in the catch blocks runs before this, so its log still holds the packet
				// bytes. The stream then goes back to the pool, keyed by its capacity.
				ResetStateToNewMessage();
				MemoryPoolMgr.Instance[_bodyStream.Capacity] = _bodyStream;
				_bodyStream = null;
			}

			return true;
		}

		private void OnError(Exception ex) 
		{
			if (_bodyStream != null) 
			{
				Logger.WriteLineIf(TraceLevel.Error, string.Format("BBCOM Protocol Error: {0} {1}.", ex.Message, ex.StackTrace), _bodyStream.GetBuffer(), (int)_bodyStream.Length);
			}
			else 
			{
				Logger.WriteLineIf(TraceLevel.Error, "BBCOM Protocol Error: {0} {1}.", ex.Message, ex.StackTrace);
			}

			if (Error != null) 
			{
				Error(ex);
			}
		}

		public void ResetStateToNewMessage() 
		{
			_headerPos = 0;
			_msgState = MessageState.NewMessage;
			_packetLength = 0;
		}
	}

}
