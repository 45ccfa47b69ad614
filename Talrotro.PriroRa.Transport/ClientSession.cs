/*
 * Represents one client-side session multiplexed over a shared BBClientConnection and identified
 * by the session ID carried in each message's CorrelationID. ClientSessionManager routes incoming
 * session packets to DispatchMessage, which raises the event matching the packet type. Outgoing
 * requests are stamped with the session ID and sent on the connection. Losing or closing the
 * session marks it closed and removes it from the manager; after that, sends throw.
 */
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Transport.Exceptions;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport {
	public sealed class ClientSession 
	{
		public delegate void ClientSessionLostHandler(ClientSessionLostMessage msg, object state);
		public delegate void SessionRoutingHandler(SessionRoutingMessage msg, object state);

		public BBClientConnection.MessageReadyHandler MessageReady;
		public BBClientConnection.MessageReadyHandler MessageEcho;
		public BBClientConnection.MessageReadyHandler ControlRequest;
		public ClientSessionLostHandler ClientSessionLost;
		public SessionRoutingHandler SessionRoutingMessage;
				
		private bool _open;
		private BBClientConnection _conn;
		private uint _sessionID;
		private ClientSessionManager _sessionMgr;	

		internal ClientSession(uint sessionID, BBClientConnection conn, ClientSessionManager mgr) 
		{
			_sessionID = sessionID;
			_conn = conn;
			_sessionMgr = mgr;
			_open = true;
		}

		public BBClientConnection Connection 
		{
			get 
			{
				return _conn;
			}
		}

		public uint SessionID 
		{
			get 
			{
				return _sessionID;
			}
		}

		internal void DispatchMessage(Message msg) 
		{
			// Packet types without a case, such as acknowledgements and generic replies, fall
			// through to MessageReady.
			switch(msg.PacketType) 
			{
			case PacketTypeCode.SessionRoutingMessage:
			case PacketTypeCode.SessionRoutingMessage1:
				if (SessionRoutingMessage != null) 
				{
					SessionRoutingMessage((SessionRoutingMessage)msg, this);
				}
				break;

			case PacketTypeCode.DEPRECATED_EchoSessionMessage:
			case PacketTypeCode.DEPRECATED_EchoSessionMessage1:
				if (MessageEcho != null) 
				{
					MessageEcho(msg);
				}
				break;					

			case PacketTypeCode.DEPRECATED_ControlRequest:
				if (ControlRequest != null) 
				{
					ControlRequest(msg);
				}
				break;					

			case PacketTypeCode.DEPRECATED_ClientSessionLostMessage:
				// The session is marked closed before the handler runs, so any send from inside
				// the handler throws SessionClosedException.
				_open = false;
				if (ClientSessionLost != null) 
				{
					ClientSessionLost((ClientSessionLostMessage)msg, this);
				}
				_sessionMgr.RemoveSession(this);
				break;
			
			default:
				if (MessageReady != null) 
				{
					MessageReady(msg);
				}
				break;
			}
		}
		
		public void SendBBMessage(ClientRequest msg) 
		{
			if (!_open) 
			{
				throw new SessionClosedException(SessionID);
			}
			// Everything except the two control request types is sent as an upstream session
			// message.
			if (msg.PacketType != PacketTypeCode.DEPRECATED_ControlRequest && msg.PacketType != PacketTypeCode.ControlRequest1) 
			{
				msg.PacketType = PacketTypeCode.DEPRECATED_UpstreamSessionMessage;
			}
			msg.CorrelationID = SessionID;
			_conn.SendBBmessage(msg);
		}
		
		public void Close(ClientRequest msg) 
		{
			msg.CorrelationID = SessionID;
			// The message is sent before the session is marked closed, because SendBBMessage
			// throws once the session is closed.
			SendBBMessage(msg);
			_open = false;
			_sessionMgr.RemoveSession(this);
		}
	}

}
