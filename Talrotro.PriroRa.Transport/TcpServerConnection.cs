/*
 * Server side of one accepted TCP socket. Endpoint details are captured in the constructor; reads
 * start only when ScheduleReceive is called and then repeat through ProcessRead. ScheduleSend
 * queues bytes that ProcessWrite sends one chunk at a time, and the queue holds plain chunks with
 * no message markers, accessed under its SyncRoot lock from caller and callback threads. A socket
 * error, a zero-byte read or a false result from DataReceived closes the socket and raises
 * ConnectionClosed with this connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Diagnostics;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.Transport
{
	public class TcpServerConnection
	{
		public delegate void ConnectionClosedHandler(TcpServerConnection conn);
		/// <summary>
		/// The connection itself is passed as tag; returning false closes it, while true reuses the
		/// same buffer for the next read.
		/// </summary>
		public delegate bool DataReceivedHandler(object tag, byte[] data, int count);

		public event ConnectionClosedHandler ConnectionClosed;
		public DataReceivedHandler DataReceived;

		AsyncCallback _processRead;
		AsyncCallback _processWrite;
		
		//for BBComm
		int _addrTo;
		int _portTo;
		int _addrFrom;
		int _portFrom;
		IPEndPoint _remoteEndPoint;
		IPEndPoint _localEndPoint;

		protected Socket _socket;
		protected Queue  _queue;

		/// <summary>
		/// Takes an already connected socket; the endpoints and the address and port fields are
		/// read once here, so the properties keep their values after the socket closes.
		/// </summary>
		public TcpServerConnection (Socket socket)
		{
			_queue = new Queue(50);
			_processRead = new AsyncCallback(ProcessRead);
			_processWrite = new AsyncCallback(ProcessWrite);

			_socket = socket;
			_remoteEndPoint = (IPEndPoint)_socket.RemoteEndPoint;
			_localEndPoint = (IPEndPoint)_socket.LocalEndPoint;
	
			//for BBComm
			_addrTo = NetworkUtil.GetIPv4Address(((IPEndPoint)_socket.RemoteEndPoint).Address);
			_portTo = ((IPEndPoint)_socket.RemoteEndPoint).Port;
			_addrFrom = NetworkUtil.GetIPv4Address(((IPEndPoint)_socket.LocalEndPoint).Address);
			_portFrom = ((IPEndPoint)_socket.LocalEndPoint).Port;
		}

		/// <summary>
		/// Shuts down both directions before closing and discards anything still queued; errors
		/// from an already closed socket are ignored.
		/// </summary>
		public virtual void Close()
		{
			ClearSendQueue();
			try
			{
				_socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
				_socket.Close();
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		public void ClearSendQueue()
		{
			lock(_queue.SyncRoot)
			{
				_queue.Clear();
			}
		}

		public bool Connected
		{
			get { return _socket.Connected; }
		}

		/// <summary>
		/// After a chunk completes, it is removed from the head and the next one, if any, is sent,
		/// so a single BeginSend is outstanding per connection.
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

						if(_queue.Count > 0)
						{
							SendData data = (SendData)_queue.Peek();
							_socket.BeginSend(data.Data, 0, data.Count, SocketFlags.None, 
								_processWrite, _socket);

							if (Logger.Level >= TraceLevel.Info)
								Logger.WriteLine(	 string.Format("ServerConnection: scheduled send to client {0}:{1} of size {2}. Data follows >>>>",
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

		/// <summary>
		/// The async state is the buffer itself, and a 0-byte read means the peer closed.
		/// </summary>
		protected virtual void ProcessRead(IAsyncResult res)
		{
			int bytesRead = 0;

			try
			{
				bytesRead = _socket.EndReceive(res);
				if(bytesRead > 0)
				{
					byte[] rcvBuf = (byte[])res.AsyncState;

					if (Logger.Level >= TraceLevel.Info)
						Logger.WriteLine(	 string.Format("ServerConnection: received data from client {0}:{1} of size {2}. Data follows >>>>",
						RemoteEndPoint.Address.ToString(), RemoteEndPoint.Port, bytesRead), rcvBuf, bytesRead) ;
					
					if (DataReceived == null || !DataReceived(this, rcvBuf, bytesRead))
					{
						ConnectionClosedNotify();
					}
					else
					{
						ScheduleReceive(rcvBuf);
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

		/// <summary>
		/// Empty input returns at once, since no chunk would be queued and the Peek below would
		/// throw on an empty queue. Otherwise the data is copied into 102400-byte chunks; for
		/// example, 250000 bytes become 102400, 102400 and 45200.
		/// </summary>
		public void ScheduleSend(byte[] data, int count)
		{
			if (count == 0) 
			{
				return;
			}

			try 
			{
				lock(_queue.SyncRoot)
				{
					// An empty queue means no send is in flight, so only then does this call start
					// one.
					bool atBeginning = (_queue.Count == 0);

					int CHUNK = 102400;

					//break data into chunks if larger than CHUNK
					for (int i = 0; i < count; i += CHUNK)
					{
						if (i + CHUNK > count)
							_queue.Enqueue(new SendData(data, i, count-i));
						else
							_queue.Enqueue(new SendData(data, i, CHUNK));
					}

					//send the first chunk
					if (Connected && atBeginning)
					{
						SendData s = (SendData)_queue.Peek();
						_socket.BeginSend(s.Data, 0, s.Count, SocketFlags.None, 
							_processWrite, _socket);
		
						if (Logger.Level >= TraceLevel.Info)
							Logger.WriteLine(	 string.Format("ServerConnection: scheduled send to client {0}:{1} of size {2}. Data follows >>>>",
							RemoteEndPoint.Address.ToString(), RemoteEndPoint.Port, s.Count), s.Data, s.Count) ;
					}
				}
			}
			catch(SocketException) { ConnectionClosedNotify(); }
			catch(ObjectDisposedException) { ConnectionClosedNotify(); }
		}

		/// <summary>
		/// The owner must call this once with a buffer to begin reading; the buffer's length caps
		/// the byte count of each DataReceived call.
		/// </summary>
		internal void ScheduleReceive(byte[] rcvBuf)
		{
			try
			{
				_socket.BeginReceive(rcvBuf, 0, rcvBuf.Length, 
					SocketFlags.None, _processRead, rcvBuf); 
			}
			catch(SocketException) { ConnectionClosedNotify(); }
			catch(ObjectDisposedException) { ConnectionClosedNotify(); }
		}

		/// <summary>
		/// Runs Close first and then raises ConnectionClosed, possibly on a socket callback thread.
		/// </summary>
		protected virtual void ConnectionClosedNotify()
		{
			this.Close();
			if (ConnectionClosed != null)
				ConnectionClosed(this);
		}
		

		//SendData class to cache data
		private class SendData
		{
			private readonly byte[] _data;
			private readonly int _count;
			private TimeSpan _timeSpan;

			/// <summary>
			/// Copies the slice so the caller's array can be reused once ScheduleSend returns.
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

		//BBComm specific
		public int AddressTo
		{
			get { return _addrTo; }
		}
		public int PortTo
		{
			get { return _portTo; }
		}

		public int AddressFrom
		{
			get { return _addrFrom; }
		}
		public int PortFrom
		{
			get { return _portFrom; }
		}

		public IPEndPoint RemoteEndPoint
		{
			get { return _remoteEndPoint; }
		}
		public IPEndPoint LocalEndPoint
		{
			get { return _localEndPoint; }
		}
	}
}
