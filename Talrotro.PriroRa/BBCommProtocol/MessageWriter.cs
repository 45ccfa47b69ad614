using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Summary description for MessageWriter.
	/// </summary>
	public sealed class MessageWriter
	{
    	private int _serialNumber = -1;
    	private int _userNumber = -1;
    	private int _uuid = -1;
    	private byte[] _macKey = null;
    	private int _nodeId = -1;
    	private object _applicationIdLock = new Object();
		private ArrayList _tails = new ArrayList();

		bool _isClient = false;
		bool _isServerApiMode = false;

		/// <summary>
		/// Server API mode skips every registry read and tail, leaving the identity fields at -1
		/// and MacKey null, so no MAC is added later.
		/// </summary>
		public MessageWriter(bool isClient, bool isServerApiMode)
		{
			_isClient = isClient;
			_isServerApiMode = isServerApiMode;

            //
            // We don't need these for server api connect
            //
            if(!isServerApiMode)
            {
                    //populate the UUID and user number UUID from registry
                    this.UUID = CRegistry.UUID;
                    this.UserNumber = CRegistry.UserNumber;

                    if(CRegistry.SerialNumberIsAvailable)
                    //if running on talrotro machine, populate from registry
                    {
                        this.SerialNumber = CRegistry.SerialNumber;
                        this.NodeId = CRegistry.NodeId;
                        this.MacKey = CRegistry.MACKey;

                        //add serial number tail to force machines to correlate
                        SerialNumberTail tail = new SerialNumberTail();
                        tail.SerialNumber = SerialNumber;
                        this.AddReplaceTail(tail);
                    }

                    ApiAccessTail apiAccessTail = new ApiAccessTail();
                    this.AddReplaceTail(apiAccessTail);

                    UserNumberTail userNumberTail = new UserNumberTail();
                    userNumberTail.UserNumber = UserNumber;
                    this.AddReplaceTail(userNumberTail);

                    NodeTail nodeIDTail = new NodeTail();
                    nodeIDTail.NodeTailType = NodeId;
                    AddReplaceTail(nodeIDTail);
            }
		}

		/// <summary>
		/// A tail is keyed by its runtime type: at most one tail per type, and a new one replaces
		/// the old in place, keeping the send order.
		/// </summary>
		public void AddReplaceTail(Tail tail)
		{
			bool bFoundExisting = false;

			lock (this._tails.SyncRoot)
			{
				for (int i = 0; i < this._tails.Count; ++i)
				{
					if (this._tails[i].GetType() == tail.GetType())
					{
						this._tails[i] = tail;
						bFoundExisting = true;
						break;
					}
				}

				if (!bFoundExisting) this._tails.Add(tail);
			}
		}
		
		//Must fill in everything required for a valid message.  Should add tails.
		//The message is restored after the write, so it can be written again (a resend).
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void WriteMessage(MemoryStream stream, Message msg)
		{
			// The header length, tail offset, body length and the message's own tails are saved so
			// the message can be restored after writing; WriteMessage changes them only for this
			// write.
			int packetLength = msg.PacketLength;
			int tailOffset = msg.TailOffset;
			long bodyLength = msg.MessageBody.Length;
			int ownTails = msg.Tails.Count;
			msg.SerializeMessageBody();
			msg.PacketLength += (int)msg.MessageBody.Length;

			if(msg.RequiresTails)
			{
				lock(this._tails.SyncRoot)
				{
					foreach(Tail tail in this._tails)
					{
						// Shared tail objects are stamped version 0 on every write; WriteV1Message
						// stamps the same objects version 1, so the two writes are synchronized on
						// the writer until the tails are written.
						tail.MajorVersion = 0;
						// The shared tails are added to the message's own collection, so writing
						// the same message twice would add them twice.
						msg.Tails.Add(tail);
					}
				}                

				MacTail macTail = null;
                if (!_isServerApiMode && this.MacKey != null)
                {
                    macTail = new MacTail();
                    macTail.MajorVersion = 0;
                    macTail.SerialNumber = this.SerialNumber;
                    macTail.UUID = this.UUID;
                    msg.Tails.Add(macTail);
                }

				// Tails start right after the body, so the offset is the header plus body length
				// computed above.
				msg.TailOffset = (int) msg.PacketLength;
				// The MAC tail is already in the collection, so its size is counted in the length
				// before the MAC is built over the message.
				msg.PacketLength += msg.Tails.TotalLengthInStream;

				if (this.MacKey != null && macTail != null)
				{
					// The MAC is built last, after lengths and offsets are final, because it
					// covers the header and tails as sent.
					macTail.BuildMAC(msg, msg.Tails, this.MacKey);
				}
			}

			NetworkOrderWriter writer = new NetworkOrderWriter(stream, true);
			msg.Serialize(writer, false);
			writer.Flush();

			// Tails are written after the header and body, matching TailOffset.
			if(msg.Tails != null) msg.Tails.Serialize(writer);
			msg.PacketLength = packetLength;			// Restore original packlen and tail offset
			msg.TailOffset = tailOffset;
			RestoreBodyAndTails(msg, bodyLength, ownTails);
		}

		/// <summary>
		/// Drops what a write appended: the serialized body and the writer's shared tails.
		/// </summary>
		private static void RestoreBodyAndTails(Message msg, long bodyLength, int ownTails)
		{
			msg.MessageBody.SetLength(bodyLength);
			msg.Tails.RemoveRange(ownTails, msg.Tails.Count - ownTails);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void WriteV1Message(MemoryStream stream, Message baseMsg)
		{
            V1Message msg = (V1Message)baseMsg;
			int packetLength = msg.PacketLength;
			int tailOffset = msg.TailOffset;
			short prologLength = msg.PrologLength;
			long bodyLength = msg.MessageBody.Length;
			int ownTails = msg.Tails.Count;
			msg.SerializeMessageBody();
			msg.PacketLength += (int)msg.MessageBody.Length;

			if(msg.RequiresTails)
			{
				lock(this._tails.SyncRoot)
				{
					foreach(Tail tail in this._tails)
					{
						tail.MajorVersion = 1;
						msg.Tails.Add(tail);
					}
				}                

				MacTail macTail = null;
                if (!_isServerApiMode && this.MacKey != null)
                {
                    macTail = new MacTail();
                    macTail.MajorVersion = 1;
                    macTail.SerialNumber = this.SerialNumber;
                    macTail.UUID = this.UUID;
                    msg.Tails.Add(macTail);
                }

				// V1 framing puts tails at a fixed offset of 24, independent of the body length.
				msg.TailOffset = 24;
				// Convert.ToInt16 throws OverflowException if the tails total more than 32767
				// bytes.
				msg.PacketLength += Convert.ToInt16(msg.Tails.TotalLengthInStream);

                // PrologLength counts 4-byte words, so tail lengths are converted to words; for
                // example, 40 bytes of tails add 10 words. A remainder below 4 bytes is dropped.
                if (msg.Tails.TotalLengthInStream >= 4)
                    msg.PrologLength += Convert.ToInt16(msg.Tails.TotalLengthInStream / 4);

                // Message options are added to both lengths: PacketLength in bytes, PrologLength
                // in words.
                msg.PacketLength += msg.TotalMessageOptionsWordLength * 4;
                msg.PrologLength += Convert.ToInt16(msg.TotalMessageOptionsWordLength);
                
                if (this.MacKey != null && macTail != null)
				{
					macTail.BuildMAC(msg, msg.Tails, this.MacKey);
				}
			}

			NetworkOrderWriter writer = new NetworkOrderWriter(stream, true);
			msg.Serialize(writer);
			writer.Flush();

			// Convert.ToUInt16 throws if the saved length is negative or above 65535.
			msg.PacketLength = Convert.ToUInt16(packetLength);			// Restore original packlen and tail offset
			msg.TailOffset = tailOffset;
			msg.PrologLength = prologLength;
			RestoreBodyAndTails(msg, bodyLength, ownTails);
		}
		
		/// <summary>
		/// The number of times this client has been started
		/// </summary>
		public Int32 SerialNumber
		{
			get
			{
				return this._serialNumber;
			}

			set
			{
				this._serialNumber = value;
			}
		}

		/// <summary>
		/// The Talrotro login number associated with this user (0 if not running
		/// on Talrotro hardware)
		/// </summary>
		public Int32 UserNumber
		{
			get
			{
				return this._userNumber;
			}

			set
			{
				this._userNumber = value;
			}
		}

		/// <summary>
		/// The UPI data belonging to the machine.  This becomes the server
		/// name in Windows NT domains.
		/// </summary>
		public Int32 UUID
		{
			get
			{
				return this._uuid;
			}

			set
			{
				this._uuid = value;
			}
		}

		/// <summary>
		/// MAC (Message Authenticity Check) key for messages (null if not running
		/// on Talrotro hardware)
		/// </summary>
		public byte[] MacKey
		{
			get
			{
				return this._macKey;
			}

			set
			{
				this._macKey = value;
			}
		}

		
		/// <summary>
		/// The Talrotro node id associated with this node (-1 if not running
		/// on Talrotro hardware)
		/// </summary>
		public Int32 NodeId
		{
			get
			{
				return this._nodeId;
			}

			set
			{
				this._nodeId = value;
			}
		}

	}
}
