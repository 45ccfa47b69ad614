/*
 * Client side of a TCP link. The constructor resolves the host to an endpoint, and Connect opens a
 * socket and starts a receive loop that hands each read to DataReceived. ScheduleSend queues
 * outgoing bytes, and ProcessWrite sends them one chunk at a time. Caller threads and socket
 * callbacks share the send queue and access it under its SyncRoot lock; null markers frame each
 * message in it, so a reconnect through Close(false) drops only the partly sent message and keeps
 * later ones. A socket error, a zero-byte read or a false return from DataReceived closes the
 * connection and raises ConnectionClosed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Diagnostics;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.Transport
{
	public class TcpClientConnection
	{
		public delegate void ConnectionClosedHandler(object state);
		/// <summary>
		/// Returning false closes the connection; returning true schedules the next read into the
		/// same buffer, so a handler must copy any bytes it keeps.
		/// </summary>
		public delegate bool DataReceivedHandler(byte[] data, int count, object state);

		public virtual event ConnectionClosedHandler ConnectionClosed;
		public DataReceivedHandler DataReceived;

		protected string _host;
		protected int _port;
		protected IPEndPoint _endPoint;
		protected IPEndPoint _localPoint;
		AsyncCallback _processRead;
		AsyncCallback _processWrite;
		//for BBComm
		int _addrTo;
		int _portTo;
		int _addrFrom;
		int _portFrom;

		protected Socket _socket;
		/// <summary>
		/// Holds SendData chunks and null markers; each queued message is laid out as null, its
		/// chunks in order, then null, and once sending has begun the head is the chunk in flight.
		/// </summary>
		protected Queue  _queue;

		/// <summary>
		/// The host is tried as an IP literal first and looked up in DNS only if that parse fails;
		/// a failed lookup or an empty address list ends in ArgumentException. No connection is
		/// made here.
		/// </summary>
		public TcpClientConnection(string host, int port)
		{
			_queue = new Queue(20);
			_host = host;
			_port = port;
			IPAddress address = null;
			try
			{
				address = IPAddress.Parse(_host);
			}
			catch {}
			if (address == null)
			{
				try
				{
					// The first IPv4 DNS address is preferred, and Connect always opens an IPv4 socket.
					IPHostEntry ipEntry = Dns.GetHostEntry(_host);
					if (ipEntry.AddressList.Length > 0)
						address = ipEntry.AddressList[0];
					foreach (IPAddress candidate in ipEntry.AddressList)
					{
						if (candidate.AddressFamily == AddressFamily.InterNetwork)
						{
							address = candidate;
							break;
						}
					}
				}
				catch 
				{
				}
			}
			if (address == null)
				throw new System.ArgumentException("Invalid host", "host");
			_endPoint = new IPEndPoint(address, _port);
			_localPoint = new IPEndPoint(0, 0);

			_processRead = new AsyncCallback(ProcessRead);
			_processWrite = new AsyncCallback(ProcessWrite);
		}

		public IPEndPoint RemoteEndPoint
		{
			get
			{
				return _endPoint;
			}
		}
		public IPEndPoint LocalEndPoint
		{
			get
			{
				return _localPoint;
			}
		}

		public string Host
		{
			get
			{
				return _host;
			}
		}

		/// <summary>
		/// This and the next three values come from the socket, with addresses converted by
		/// NetworkUtil.GetIPv4Address; they are set by each successful Connect and stay 0 before
		/// the first one.
		/// </summary>
		public int AddressTo
		{
			get 
			{
				return _addrTo;
			}
		}
		public int PortTo
		{
			get 
			{
				return _portTo;
			}
		}

		public int AddressFrom
		{
			get 
			{
				return _addrFrom;
			}
		}
		public int PortFrom
		{
			get 
			{
				return _portFrom;
			}
		}

		public virtual bool Connect()
		{
			return Connect(true);
		}

		/// <summary>
		/// Any previous socket is closed first, so this also serves as a reconnect; with
		/// clearSendQueue false, queued messages survive it and only the partly sent one is
		/// dropped. Failure returns false instead of throwing.
		/// </summary>
		protected virtual bool Connect(bool clearSendQueue)
		{
			// Counted on every attempt, including ones that fail.
			GlobalPerfCounters.PriroRaTransportSocketConnects++;

			Close(clearSendQueue);
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try
			{
				// Synchronous: the calling thread blocks until the connection is made or fails.
				_socket.Connect(_endPoint);
				_localPoint = (IPEndPoint)_socket.LocalEndPoint;
				//for BBComm
				_addrTo = NetworkUtil.GetIPv4Address(((IPEndPoint)_socket.RemoteEndPoint).Address);
				_portTo = ((IPEndPoint)_socket.RemoteEndPoint).Port;
				_addrFrom = NetworkUtil.GetIPv4Address(((IPEndPoint)_socket.LocalEndPoint).Address);
				_portFrom = ((IPEndPoint)_socket.LocalEndPoint).Port;			

				// This 4096-byte buffer is reused by every later read on this socket.
				byte[] rcvBuf = new byte[4096];
				ScheduleReceive(rcvBuf);
				return true;
			}
			catch(SocketException) { Close(clearSendQueue); }
			catch(ObjectDisposedException) { Close(clearSendQueue); }

			return false;
		}

		public virtual void Close()
		{
			Close(true);
		}

		/// <summary>
		/// Close(true) empties the send queue; Close(false) keeps it through
		/// ResetToNextSendMessage. The socket field is not cleared, so Connected then reports the
		/// closed socket's state.
		/// </summary>
		protected virtual void Close(bool clearSendQueue)
		{
			if (clearSendQueue)
				ClearSendQueue();
			else
				ResetToNextSendMessage();

			if (_socket == null)
				return;
			try
			{
				_socket.Close();
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Before the first Connect there is no socket, and the catch turns that access into false.
		/// </summary>
		public virtual bool Connected
		{
			get
			{
				try
				{
					return _socket.Connected;
				}
				catch
				{
					return false;
				}
			}
		}

		public void ClearSendQueue()
		{
			lock(_queue.SyncRoot)
			{
				_queue.Clear();
			}
		}

		protected virtual void ProcessRead(IAsyncResult res)
		{
			int bytesRead = 0;

			try
			{
				RecvData recv = (RecvData)res.AsyncState;
				// Ends the receive on the socket stored with the request, which may differ from
				// _socket if Connect has since made a new one.
				bytesRead = recv.Sock.EndReceive(res);

				if (Logger.Level >= TraceLevel.Info)
					Logger.WriteLine(	 string.Format("ClientConnection: received data from client {0}:{1} of size {2}. Data follows >>>>",
					RemoteEndPoint.Address.ToString(), RemoteEndPoint.Port, bytesRead), recv.Buffer, bytesRead) ;
					
				// A read of 0 bytes means the remote side closed the stream.
				if(bytesRead > 0)
				{
					if (DataReceived == null || !DataReceived(recv.Buffer, bytesRead, this))
					{
						ConnectionClosedNotify();
					}
					else
					{
						ScheduleReceive(recv.Buffer);
					}
				}
				else
				{
					ConnectionClosedNotify();				
				}
			}
			catch(SocketException) { ConnectionClosedNotify(); }
			catch(ObjectDisposedException) { ConnectionClosedNotify(); }
			catch(Exception exc) { Logger.WriteLineIf(TraceLevel.Error, "ClientConnection: {0}", exc.ToString()); ConnectionClosedNotify(); }
		}

		//SendData class to cache data
		protected class SendData
		{
			private readonly byte[] _data;
			private readonly int _count;
			private TimeSpan _timeSpan;

			/// <summary>
			/// Copies the slice into a private array, so the caller may reuse its buffer as soon as
			/// ScheduleSend returns; Time records the creation moment as ticks.
			/// </summary>
			internal SendData(byte[] data, int offset, int count)
			{
				_data = new byte[count];
				System.Buffer.BlockCopy(data, offset, _data, 0, _data.Length);
				_count = count;
				_timeSpan = new TimeSpan(DateTime.Now.Ticks);
			}

			internal byte[] Data
			{
				get { return _data; }
			}

			internal int Count
			{
				get { return _count; }
			}

			internal TimeSpan Time
			{
				get { return _timeSpan; }
			}
		}

		/// <summary>
		/// Restarts sending from the queue head, such as after a reconnect; leading null markers
		/// are skipped so only chunks are passed to BeginSend.
		/// </summary>
		protected void ScheduleSend()
		{
			lock(_queue.SyncRoot)
			{
				if(Connected && _queue.Count > 0)
				{
					if(_queue.Count > 0)
					{
						while(_queue.Count > 0 && _queue.Peek() == null)
							_queue.Dequeue();
					}

					if(_queue.Count > 0)
					{
						SendData data = (SendData)_queue.Peek();
						_socket.BeginSend(data.Data, 0, data.Count, SocketFlags.None, _processWrite, _socket);

						if (Logger.Level >= TraceLevel.Info)
							Logger.WriteLine(	 string.Format("ClientConnection: send scheduled to server {0}:{1} of size {2}. Data follows >>>>",
							RemoteEndPoint.Address.ToString(), RemoteEndPoint.Port, data.Count), data.Data, data.Count) ;
							
					}
				}
			}		
		}

		/// <summary>
		/// Runs when a chunk send completes. It removes that chunk, then up to two null markers
		/// (the end of the finished message and the start of the next), so the head is again a
		/// chunk; for example, [c3, null, null, d1] becomes [d1] and d1 is sent.
		/// </summary>
		protected virtual void ProcessWrite(IAsyncResult res)
		{
			int bytesSent = 0;

			try
			{
				Socket sock = (Socket)res.AsyncState;

				bytesSent = sock.EndSend(res);
				if(bytesSent > 0)
				{
					lock(_queue.SyncRoot)
					{
						if(_queue.Count > 0)
							_queue.Dequeue();

						if(_queue.Count > 0 && _queue.Peek() == null) // discard first message null
							_queue.Dequeue();

						if(_queue.Count > 0 && _queue.Peek() == null) // discard second message null
							_queue.Dequeue();

						if(_queue.Count > 0)
						{
							SendData data = (SendData)_queue.Peek();
							_socket.BeginSend(	data.Data, 0, data.Count, SocketFlags.None, 
								_processWrite, _socket);

							if (Logger.Level >= TraceLevel.Info)
								Logger.WriteLine(	 string.Format("ClientConnection: send scheduled to server {0}:{1} of size {2}. Data follows >>>>",
								RemoteEndPoint.Address.ToString(), RemoteEndPoint.Port, data.Count), data.Data, data.Count) ;
						}
					}
				}
				else
				{
					ConnectionClosedNotify();
				}
			}
			catch(SocketException) { ConnectionClosedNotify(); }
			catch(ObjectDisposedException) { ConnectionClosedNotify(); }
			catch(Exception exc) { Logger.WriteLineIf(TraceLevel.Error, "ClientConnection: {0}", exc.ToString()); ConnectionClosedNotify(); }
		}

		//new method to send byte buffer in chunks.
		public virtual void ScheduleSend(byte[] data, int count)
		{
			try 
			{
				lock(_queue.SyncRoot)
				{
					// Checked before enqueuing: an empty queue means no chunk is in flight, so
					// this call must start the send itself.
					bool atBeginning = (_queue.Count == 0);

					_queue.Enqueue(null);//mark beginning of msg
					int CHUNK = 102400;

					for (int i = 0; i < count; i += CHUNK)
					{
						if (i + CHUNK > count)
							_queue.Enqueue(new SendData(data, i, count-i));
						else
							_queue.Enqueue(new SendData(data, i, CHUNK));
					}
					_queue.Enqueue(null);//mark end

					if (Connected & atBeginning)
					{
						// Drops the start marker so the first chunk is at the head; with count 0
						// the head is the end marker, which is dropped as well.
						_queue.Dequeue();
						SendData s = (SendData)_queue.Peek();
						if (s == null)
						{
							_queue.Dequeue();
							return;
						}
						_socket.BeginSend(	s.Data, 0, s.Count, SocketFlags.None, 
							_processWrite, _socket);
		
						if (Logger.Level >= TraceLevel.Info)
							Logger.WriteLine(	 string.Format("ClientConnection: send scheduled to server {0}:{1} of size {2}. Data follows >>>>",
							RemoteEndPoint.Address.ToString(), RemoteEndPoint.Port, s.Count), s.Data, s.Count) ;
					}
				}
			}
			catch(SocketException) { ConnectionClosedNotify(); }
			catch(ObjectDisposedException) { ConnectionClosedNotify(); }
		}

		/// <summary>
		/// Passed as the async state so ProcessRead gets the exact socket and buffer its receive
		/// was started with.
		/// </summary>
		protected class RecvData
		{
			readonly Socket _sock;
			readonly byte[] _buf;

			internal RecvData(Socket sock, byte[] buf)
			{
				_sock = sock;
				_buf = buf;
			}

			internal Socket Sock
			{
				get { return _sock; }
			}
			internal byte[] Buffer
			{
				get { return _buf; }
			}
		}
		/// <summary>
		/// Starts one asynchronous read; ProcessRead calls this again after each successful
		/// delivery, so a single receive is outstanding at a time.
		/// </summary>
		internal virtual void ScheduleReceive(byte[] rcvBuf)
		{
			try
			{
				RecvData recv = new RecvData(_socket, rcvBuf); 
				_socket.BeginReceive(	rcvBuf, 0, rcvBuf.Length, 
									SocketFlags.None, _processRead, recv);
			}
			catch(SocketException) { ConnectionClosedNotify(); }
			catch(ObjectDisposedException) { ConnectionClosedNotify(); }
		}

		/// <summary>
		/// Close() clears the send queue before ConnectionClosed is raised, and this can run on a
		/// socket callback thread.
		/// </summary>
		protected virtual void ConnectionClosedNotify()
		{
			this.Close();
			if (ConnectionClosed != null)
				ConnectionClosed(this);
		}

		/// <summary>
		/// If the head is a start marker, no chunk of that message was sent and the queue is kept
		/// whole. Otherwise, chunks are dropped up to the next null; for example, [c2, c3, null,
		/// null, d1] becomes [null, null, d1], which ScheduleSend() then skips to d1.
		/// </summary>
		private void ResetToNextSendMessage()
		{
			lock(_queue.SyncRoot)
			{
				int count = _queue.Count;

				if (count > 0)
				{
					if (_queue.Peek() == null) // are we in the middle of a new send, don't reset
						return;

					while (_queue.Count > 0)
					{
						if(_queue.Peek() == null)
							break;

						_queue.Dequeue();
						count = _queue.Count;
					}
				}
			}
		}
	}
}
