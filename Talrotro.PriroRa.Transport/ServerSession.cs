/*
 * Represents one server-side session multiplexed over a BBServerConnection and identified by the
 * CorrelationID of its messages. ServerSessionManager routes incoming session packets to
 * DispatchMessage, which raises the event for the packet type and passes this session as state.
 * Responses are stamped with the session ID and sent on the connection. A lost-session packet or
 * Close marks the session closed and removes it from the manager.
 */
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Transport.Exceptions;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport {
	public sealed class ServerSession 
	{
		public delegate void ClientSessionLostHandler(ClientSessionLostMessage msg, object state);
		public delegate void SessionRoutingHandler(SessionRoutingMessage msg, object state);

		public BBServerConnection.MessageReadyHandler MessageReady;
		public BBServerConnection.MessageReadyHandler MessageEcho;
		public BBServerConnection.MessageReadyHandler ControlRequest;
		public ClientSessionLostHandler ClientSessionLost;
		public SessionRoutingHandler SessionRoutingMessage;
				
		private bool _open;
		private BBServerConnection _conn;
		private uint _sessionID;
		private ServerSessionManager _sessionMgr;	

		internal ServerSession(uint sessionID, BBServerConnection conn, ServerSessionManager mgr) 
		{
			_sessionID = sessionID;
			_conn = conn;
			_sessionMgr = mgr;
			_open = true;
		}

		public BBServerConnection Connection 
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
					MessageEcho(msg, this);
				}
				break;					

			case PacketTypeCode.DEPRECATED_ControlRequest:
				if (ControlRequest != null) 
				{
					ControlRequest(msg, this);
				}
				break;					

			case PacketTypeCode.DEPRECATED_ClientSessionLostMessage:
				// The session is marked closed before the handler runs, so a response sent from
				// inside the handler throws SessionClosedException.
				_open = false;
				if (ClientSessionLost != null) 
				{
					ClientSessionLost((ClientSessionLostMessage)msg, this);
				}
				_sessionMgr.RemoveSession(this);
				break;
			
			// Unmatched types, including acknowledgements and downstream session messages, go to
			// MessageReady.
			default:
				if (MessageReady != null) 
				{
					MessageReady(msg, this);
				}
				break;
			}
		}
		
		public void SendBBMessage(ServerResponse msg) 
		{
			if (!_open) 
			{
				throw new SessionClosedException(SessionID);
			}
			// Only the deprecated control request keeps its type; every other response goes out as
			// a downstream session message.
			if (msg.PacketType != PacketTypeCode.DEPRECATED_ControlRequest)
            {
				msg.PacketType = PacketTypeCode.DEPRECATED_DownstreamSessionMessage;
			}
			msg.CorrelationID = SessionID;
			_conn.SendBBmessage(msg);
		}
		
		public void Close(ServerResponse msg) 
		{
			msg.CorrelationID = SessionID;
			// The message is sent before the session is marked closed, because SendBBMessage
			// refuses closed sessions.
			SendBBMessage(msg);
			_open = false;
			_sessionMgr.RemoveSession(this);
		}
	}

}
