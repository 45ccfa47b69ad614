/*
 * Tracks the server connection's sessions in a Hashtable keyed by session ID and dispatches
 * incoming session packets to them. Table reads and writes lock _syncObj, while dispatch runs
 * outside the lock so that sessions can remove themselves. Sessions are created through
 * GetSession, which makes one the first time it sees an unknown correlation ID.
 */
using System.Collections;

using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Transport.Exceptions;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport {
	internal sealed class ServerSessionManager 
	{
		private Hashtable _sessions;
		private object _syncObj;
		private BBServerConnection _conn;

		internal ServerSessionManager(BBServerConnection conn) 
		{
			_sessions = new Hashtable();
			_syncObj = new object();
			_conn = conn;
		}

		private ServerSession getSession(uint sessionID) 
		{
			ServerSession session = null;
			object sessionObj = null;
			lock (_syncObj) 
			{
				sessionObj = _sessions[sessionID];
			}
			if (sessionObj != null) 
			{
				session = (ServerSession)sessionObj;
			}
			return session;
		}

		private void addSession(ServerSession session) 
		{
			lock (_syncObj) 
			{
				// Throws on a duplicate session ID, as Hashtable.Add does.
				_sessions.Add(session.SessionID, session);
			}
		}

		internal void RemoveSession(ServerSession session) 
		{
			lock (_syncObj) 
			{
				_sessions.Remove(session.SessionID);
			}
		}
		
		public ServerSession GetSession(Message msg, out bool newSession) 
		{
			newSession = false;
			ServerSession session = getSession(msg.CorrelationID);
			if (session == null) 
			{
				newSession = true;
				session = new ServerSession(msg.CorrelationID, _conn, this);
				addSession(session);
			}
			return session;
		}

		/// <summary>
		/// Non-session packet types return false. A session packet whose ID has no session throws
		/// SessionNotFoundException, so the session must already exist, for example through
		/// GetSession.
		/// </summary>
		public bool ProcessMessage(Message msg) 
		{
			if (!isSessionMessage(msg)) 
			{
				return false;
			}

			ServerSession session = getSession(msg.CorrelationID);

			if (session == null) 
			{
				throw new SessionNotFoundException(msg.CorrelationID);
			}

			session.DispatchMessage(msg);

			return true;
		}

		private bool isSessionMessage(Message msg) 
		{
			// Downstream session messages are included here; the client-side list has generic
			// replies in their place.
			return 
				msg.PacketType == PacketTypeCode.DEPRECATED_AckClientSession ||
				msg.PacketType == PacketTypeCode.DEPRECATED_ClientSessionLostMessage ||
				msg.PacketType == PacketTypeCode.DEPRECATED_ControlRequest ||
				msg.PacketType == PacketTypeCode.DEPRECATED_DownstreamSessionMessage ||
				msg.PacketType == PacketTypeCode.DEPRECATED_EchoSessionMessage ||
				msg.PacketType == PacketTypeCode.DEPRECATED_EchoSessionMessage1 ||

				msg.PacketType == PacketTypeCode.SessionRoutingMessage ||
				msg.PacketType == PacketTypeCode.SessionRoutingMessage1;
		}
	}
}
