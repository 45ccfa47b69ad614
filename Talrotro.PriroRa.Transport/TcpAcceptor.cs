/*
 * Listens for TCP clients and wraps each accepted socket in a caller-chosen TcpServerConnection
 * subclass, created by reflection through its Socket constructor. The accept loop re-arms
 * BeginAccept after every accept, raises NewConnection and then starts receiving. Live connections
 * are tracked in a list under its SyncRoot and dropped when they report closing. Stop closes every
 * tracked connection and the listening socket, which ends the loop.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.Transport {

	public sealed class TcpAcceptor 
	{
		public delegate void NewConnectionHandler(TcpServerConnection conn);

		public NewConnectionHandler NewConnection;

		private EndPoint _endPoint;
		private Socket _socket;
		private int _port;
		private ArrayList _connections;
		private AsyncCallback _acceptConnection;
		private TcpServerConnection.ConnectionClosedHandler _connectionClosed;
		private Type _connType;

		/// <summary>
		/// Defaults to listening on the loopback address only.
		/// </summary>
		public TcpAcceptor(int port, Type connType) : this("127.0.0.1", port, connType)
		{
		}

		public TcpAcceptor(string host, int port, Type connType) 
		{
			validateConnectionType(connType);
			_connType = connType;
			_acceptConnection = new AsyncCallback(AcceptConnection);
			_connectionClosed = new TcpServerConnection.ConnectionClosedHandler(ProcessConnectionClose);

			_port = port;

			IPAddress ipAddr = null;

			// Host resolution order: an empty string binds to all interfaces, then a literal IP
			// address is tried, then the first DNS result. Failures are swallowed until the final
			// check throws.
			if (host == string.Empty) 
			{
				ipAddr = IPAddress.Any;
			} 
			else 
			{
				try 
				{
					ipAddr = IPAddress.Parse(host);
				} 
				catch 
				{
				}
				if (ipAddr == null) 
				{
					try 
					{
						IPHostEntry hostEntry = Dns.GetHostEntry(host);
						if (hostEntry.AddressList.Length > 0) 
						{
							ipAddr = hostEntry.AddressList[0];
						}
					}
					catch
					{
					}
				}
			}

			if (ipAddr == null) 
			{
				throw new ArgumentException("Invalid host", "host");
			}

			_endPoint = new IPEndPoint(ipAddr, _port);
			_connections = new ArrayList();
		}

		private void validateConnectionType(Type connType) 
		{
			if (connType == null)
			{
				throw new ArgumentNullException("connType");
			}
			if (!typeof(TcpServerConnection).IsAssignableFrom(connType))
			{
				throw new ArgumentException("Registered server connection type must be descendant classes of Talrotro.BBComm.Transport.TcpServerConnection");
			}
			// GetConstructor with a type array finds only public instance constructors, which
			// matches what CreateConnection invokes.
			System.Reflection.ConstructorInfo ci = connType.GetConstructor(new Type[] {typeof(Socket)});
			if (ci == null) 
			{
				throw new ArgumentException("Registered server connection type must have a public constructor that takes a System.Net.Socket object");
			}
		}

		public void Start() 
		{
			// Stop runs first, so calling Start again tears down the previous listener and its
			// connections.
			Stop();

			// An IPv4 socket with a backlog of 5 pending connections.
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			_socket.Bind(_endPoint);
			_socket.Listen(5);
			
			_socket.BeginAccept(_acceptConnection, null);
			
			if (Logger.Level >= TraceLevel.Info)
			{
				Logger.WriteLine(string.Format("Listener: started on {0}:{1}", ((IPEndPoint)_endPoint).Address.ToString(), _port));
			}
		}

		public void Stop() 
		{
			if (_socket == null) 
			{
				return;
			}

			if (Logger.Level >= TraceLevel.Info)
				Logger.WriteLine(string.Format("Listener: stoped on {0}:{1}", ((IPEndPoint)_endPoint).Address.ToString(), _port));

			lock (_connections.SyncRoot) 
			{
				foreach (TcpServerConnection conn in _connections) 
				{
					conn.Close();
				}
				_connections.Clear();
			}

			try
			{
				_socket.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private TcpServerConnection CreateConnection(Type connType, Socket sockClient) 
		{
			object instance = Activator.CreateInstance(connType, new object[] {sockClient});
			return (TcpServerConnection)instance;
		}

		private void AcceptConnection(IAsyncResult res) 
		{
			try 
			{
				// An ObjectDisposedException from the closed listener ends the loop, because the
				// outer catch skips re-arming.
				Socket sockClient = _socket.EndAccept(res);

				try 
				{
					sockClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1); 

					IPEndPoint clientEndPoint = (IPEndPoint)sockClient.RemoteEndPoint;

					if (Logger.Level >= TraceLevel.Info)
					{
						Logger.WriteLine(string.Format("Listener: new client connection from {0}:{1}", clientEndPoint.Address.ToString(), clientEndPoint.Port));
					}
					TcpServerConnection conn = CreateConnection(_connType, sockClient);

					conn.ConnectionClosed += _connectionClosed;
					lock (_connections.SyncRoot) 
					{
						_connections.Add(conn);
					}
					
					// Handlers are raised before receiving starts, so they can subscribe to the
					// connection before any data arrives.
					if (NewConnection != null) 
					{
						NewConnection(conn);
					}

					// start receiving
					byte[] recvBuf = new byte[8192];
					conn.ScheduleReceive(recvBuf);
				}
				catch (Exception ex) 
				{
					// A failure while setting up one client is logged, and the listener keeps
					// accepting.
					Logger.WriteLineIf(TraceLevel.Error, "Listener: failed to accept client client connection. {0}", ex.ToString());
				}
				_socket.BeginAccept(_acceptConnection, null);
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Raised by a closing connection. Removes it from the list and unsubscribes, so the list
		/// holds only live connections.
		/// </summary>
		private void ProcessConnectionClose(TcpServerConnection conn) 
		{
			lock (_connections.SyncRoot) 
			{
				if (Logger.Level >= TraceLevel.Info)
				{
					Logger.WriteLine(string.Format("Listener: client connection closed with {0}:{1}", conn.RemoteEndPoint.Address.ToString(), conn.RemoteEndPoint.Port));
				}
				_connections.Remove(conn);
				conn.ConnectionClosed -= _connectionClosed;
			}
		}
	}

}
