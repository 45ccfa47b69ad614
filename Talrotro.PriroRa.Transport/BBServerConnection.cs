/*
 * Runs the server side of one TCP link: the constructor sends a heartbeat to the client, and each
 * async read feeds bytes to a BBStateMachine, which calls BBComMessageReceived for every parsed
 * message. That handler answers ConnectAsk with ConnectAccept and ignores heartbeats. SessionInit
 * goes to the session manager, which raises NewSession for a new session or dispatches to an
 * existing one; other messages reach MessageReady only when the session manager does not claim
 * them. Outbound responses are serialized by the same MessageWriter into a pooled stream and
 * queued with ScheduleSend. State machine errors and unexpected read failures go to OnError, which
 * logs them and raises Error.
 */
using System;
using System.IO;

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport
{
    /// <summary>
    /// Encapsulates a server-side transport connection.
    /// </summary>
    public sealed class BBServerConnection : TcpServerConnection
	{
		#region Message ready event delegate
        /// <summary>
        /// Handlers get this connection as the state argument (see the MessageReady call in
        /// BBComMessageReceived), not the state the state machine passed in.
        /// </summary>
        public delegate void MessageReadyHandler(Message msg, object state);
        public event ErrorHandler Error;
        public delegate void ErrorHandler(Exception ex);        

        public MessageReadyHandler MessageReady;

		#endregion

		#region New session event delegate
        /// <summary>
        /// Raised only for a session the session manager reports as newly created, together with
        /// its SessionInitMessage.
        /// </summary>
        public delegate void NewSessionHandler (ServerSession session, SessionInitMessage msg, object state);
        public NewSessionHandler NewSession;
		#endregion

		#region Privates
		private BBStateMachine _stateMachine;
        private MessageWriter _msgWriter;
        private ServerSessionManager _sessionMgr;
		#endregion
                
		#region Construction
        /// <summary>
        /// Creates an instance of a server connection.
        /// </summary>
        /// <param name="sock">Connected socket.</param>
        public BBServerConnection (System.Net.Sockets.Socket sock):base(sock)
        {
            _stateMachine = new BBStateMachine (this);
            _stateMachine.MessageReady = new BBStateMachine.MessageReadyHandler(this.BBComMessageReceived);
            _stateMachine.Error = new BBStateMachine.ErrorHandler(this.OnError);
            // The writer must exist before the heartbeat below is serialized with it.
            _msgWriter = new MessageWriter(false, true);

            _sessionMgr = new ServerSessionManager (this);

            // im sending the heartbeat message here to indicate that the .net server is ready for connections
            HeartbeatMessage req = new HeartbeatMessage (this.AddressTo, this.PortTo, this.AddressFrom, this.PortFrom);            
            // The stream is pre-sized to the packet, but GetBuffer returns the whole backing
            // array, so the send is bounded by ms.Length.
            MemoryStream ms = new MemoryStream (req.PacketLength);
            _msgWriter.WriteMessage (ms, req);
            try
            {
                // A failed heartbeat send is ignored here; a broken socket shows up later when a
                // read fails or returns zero bytes.
                _socket.Send (ms.GetBuffer(), (int)ms.Length, System.Net.Sockets.SocketFlags.None);
            }
            catch {}

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine (String.Format ("ServerConnection: sending Heartbeat to client {0}:{1}.",
                this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port));
        }
		#endregion

		#region Event handling
		private void BBComMessageReceived (Message msg, object state)
        {
            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine(String.Format("ServerConnection: received {0} from client {1}:{2}.", 
                msg.GetType().Name, this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port));

            // receive connection request and reply
            // Note that we don't check explicitly for BBCom version here - state machine already
            // ensures that current version BBCom protocol connection is established
            if (msg is ConnectAskMessage)
            {
                // The accept echoes the asker's CorrelationID so the client can match it.
                BBComConnectAsked (msg.CorrelationID, state);
                return;
            }

            // heartbeat, ignore
            if (msg is HeartbeatMessage)
                return;

            // see if it's a new session...
            if (msg is SessionInitMessage)
            {
                bool newSession;
                // The out flag tells whether GetSession created the session or found an existing
                // one.
                ServerSession session = _sessionMgr.GetSession (msg, out newSession);

                if (newSession)
                {
                    // With no NewSession handler attached, a new session's init message is not
                    // passed on anywhere from here.
                    if (NewSession != null)
                    {
                        SessionInitMessage sim = (SessionInitMessage)msg;
		                NewSession (session, sim, this);
                    }
                }
                else
                {
                    // dispatch to established session for processing
                    session.DispatchMessage (msg);
                }
                // SessionInit messages never reach MessageReady, whichever branch ran.
                return;
            }

            // see if it's a session message..call into the session manager and dispatch
            // if we get true, it was a session message to an established instance and we don't need to notify
            // the big issue here is updates, norequest notifies, subscribes/unsubscribes etc...
            if (false == _sessionMgr.ProcessMessage (msg))
            {
                // notify the other guys
                if (MessageReady != null)
                {
                    // Only messages the session manager did not consume (it returned false) get
                    // here.
                    MessageReady (msg, this);
                }
            }
        }

        protected override void ProcessRead (IAsyncResult res)
        {
            int read = 0;
            try
            {
                // Zero bytes means the client closed the link; control then falls to the
                // ConnectionClosedNotify below.
                if ((read = _socket.EndReceive (res)) > 0)
                {
                    // The async state is the receive buffer itself, and it is handed back to
                    // ScheduleReceive once ConsumeData has finished with it.
                    byte[] buffer = (byte[]) res.AsyncState;
                    // This log call is not guarded by a level check, unlike the others in this
                    // class.
                    Logger.WriteLine(String.Format("ServerConnection: received data from client {0}:{1} of size {2}. Data follows >>>>",
                        this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port, read), buffer, read);        

                    // False means the state machine rejected the data, so no further receive is
                    // scheduled.
                    if (! _stateMachine.ConsumeData (buffer, 0, read))
                    {
                        // we've been rejected...end the connection
                        ConnectionClosedNotify ();
                        return;
                    }

                    ScheduleReceive (buffer);
                    return;
                }

                ConnectionClosedNotify ();
            }
            catch (System.Net.Sockets.SocketException)
            {
                // most likely we're disconnected
                ConnectionClosedNotify ();
            }
            catch (System.ObjectDisposedException)
            {
                ConnectionClosedNotify ();
            }
            catch (System.NullReferenceException)
            {
                // Treated as a close, like socket and dispose failures.
                ConnectionClosedNotify ();
            }
            catch (Exception ex)
            {
                // Other failures are reported through OnError; no close is signalled and no new
                // receive is scheduled here.
                this.OnError (ex);
            }
        }
		#endregion

		#region BBCom handshake operations
		/// <summary>
		/// Serializes and sends ConnectAccept synchronously on the socket, outside the ScheduleSend
		/// queue.
		/// </summary>
		private void BBComConnectAsked (uint correlationID, object state)
        {
            ConnectAcceptMessage req = new ConnectAcceptMessage (correlationID, this.AddressTo, this.PortTo, 
                this.AddressFrom, this.PortFrom);            
            MemoryStream ms = new MemoryStream (req.PacketLength);
            _msgWriter.WriteMessage (ms, req);
            try
            {
                _socket.Send (ms.GetBuffer(), (int)ms.Length, System.Net.Sockets.SocketFlags.None);
            }
            catch (Exception) 
            {
                // we didn't need it in the construction step because the 
                // normal async receive event process end event will get the error
                this.ConnectionClosedNotify ();
            }

            // This log line is written whether or not the send succeeded.
            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine(String.Format("ServerConnection: sending ConnectAccept to client {0}:{1}.",
                this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port));

        }
		#endregion
                
		#region RegisterMessageType
		public void RegisterMessageType(int serviceCode, Type messageType)
        {
            _stateMachine.RegisterMessageType(serviceCode, messageType);
        }
        /// <summary>
        /// Passed straight to the state machine, like the other registration methods.
        /// </summary>
        public void RegisterUpstreamSessionMessageType(int serviceCode, Type messageType)
        {
            _stateMachine.RegisterUpstreamSessionMessageType(serviceCode, messageType);
        }
        public void RegisterEchoSessionMessageType(int serviceCode, Type messageType)
        {
            _stateMachine.RegisterEchoSessionMessageType(serviceCode, messageType);
        }
		#endregion

		#region Outbound sending

        public void SendBBmessage (ServerResponse msg)
        {            
            // The pool is indexed by the needed length; the stream goes back under its Capacity
            // once the send is scheduled.
            MemoryStream ms = MemoryPoolMgr.Instance[msg.PacketLength];
            _msgWriter.WriteMessage (ms, msg);

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine(String.Format("ServerConnection: scheduling send for message {0} to client {1}:{2}.",
                    msg.GetType().Name, this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port));

            // Only ms.Length bytes are queued, since the pooled buffer may be larger than the
            // packet.
            ScheduleSend (ms.GetBuffer(), (int) ms.Length);
            MemoryPoolMgr.Instance[ms.Capacity] = ms;
        }
		#endregion

		#region TcpConnection overrides
		/// <summary>
		/// Adds nothing to the base behaviour.
		/// </summary>
		protected override void ConnectionClosedNotify () 
        {
            base.ConnectionClosedNotify ();
        }

        private void OnError (Exception ex)
        {
            Logger.WriteLineIf (System.Diagnostics.TraceLevel.Error, "ServerConnection: BBCOM Protocol Error: {0} {1} with {2}:{3}.",
                ex.Message, ex.TargetSite, this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port);
            // With no subscriber, an error is only logged.
            if (Error != null)
            {
                Error (ex);
            }
        }
        #endregion
    }
}
