/*
 * Keeps the client connection's sessions in a Hashtable keyed by session ID and hands incoming
 * session packets to the matching ClientSession. Table access is serialized on _syncObj. Dispatch
 * runs outside the lock, so a session can remove itself while it handles a message.
 */
using System.Collections;

using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport {
	internal sealed class ClientSessionManager 
	{
		private Hashtable _sessions;
		private object _syncObj;
		private BBClientConnection _conn;

		public ClientSessionManager(BBClientConnection conn) 
		{
			_sessions = new Hashtable();
			_syncObj = new object();
			_conn = conn;
		}

		private ClientSession getSession(uint sessionID) 
		{
			ClientSession session = null;
			object sessionObj = null;
			lock (_syncObj) 
			{
				sessionObj = _sessions[sessionID];
			}
			if (sessionObj != null) 
			{
				session = (ClientSession)sessionObj;
			}
			return session;
		}

		private void addSession(ClientSession session) 
		{
			lock (_syncObj) 
			{
				// Hashtable.Add throws on a duplicate key, so creating a session for an ID that is
				// already present fails.
				_sessions.Add(session.SessionID, session);
			}
		}

		internal void RemoveSession(ClientSession session) 
		{
			lock (_syncObj) 
			{
				_sessions.Remove(session.SessionID);
			}
		}

		public ClientSession CreateSession(uint sessionID) 
		{
			ClientSession session = new ClientSession(sessionID, _conn, this);
			addSession(session);
			return session;
		}
		
		/// <summary>
		/// Returns the existing session for the message's correlation ID or creates one, and
		/// reports which through newSession.
		/// </summary>
		public ClientSession GetSession(Message msg, out bool newSession) 
		{
			newSession = false;
			ClientSession session = getSession(msg.CorrelationID);
			if (session == null) 
			{
				newSession = true;
				session = new ClientSession(msg.CorrelationID, _conn, this);
				addSession(session);
			}
			return session;
		}

		/// <summary>
		/// Returns false for non-session packet types and for IDs that have no session, which
		/// leaves those messages to the caller. Returns true once the message is dispatched.
		/// </summary>
		public bool ProcessMessage(Message msg) 
		{
			if (!isSessionMessage(msg)) 
			{
				return false;
			}

			ClientSession session = getSession(msg.CorrelationID);

			if (session == null) 
			{
				return false;
			}

			session.DispatchMessage(msg);

			return true;
		}

		private bool isSessionMessage(Message msg) 
		{
			// Acknowledgements and generic replies count as session messages and reach the
			// session's MessageReady.
			return 
				msg.PacketType == PacketTypeCode.DEPRECATED_AckClientSession ||
				msg.PacketType == PacketTypeCode.DEPRECATED_ClientSessionLostMessage ||
				msg.PacketType == PacketTypeCode.DEPRECATED_ControlRequest ||
				msg.PacketType == PacketTypeCode.DEPRECATED_GenericReplyMessage ||
				msg.PacketType == PacketTypeCode.DEPRECATED_EchoSessionMessage ||
				msg.PacketType == PacketTypeCode.DEPRECATED_EchoSessionMessage1 ||

				msg.PacketType == PacketTypeCode.SessionRoutingMessage ||
				msg.PacketType == PacketTypeCode.SessionRoutingMessage1;
		}
	}
}
