using System;
using System.IO;
using System.Collections;
using System.Threading;

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Transport.Exceptions;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport
{
    /// <summary>
    /// Encapsulates a TCP client-side transport connection.
    /// </summary>
    public class BBClientConnection : TcpClientConnection
	{
		#region Message ready event delegate
        public delegate void MessageReadyHandler (Message msg);
        public delegate void ErrorHandler (Exception ex);
        public event ErrorHandler Error;
        public MessageReadyHandler MessageReady;

		#endregion

		#region Private members
        
		private MessageWriter _msgWriter;
        private bool _bbComConnected;
        private BBStateMachine _bbStateMachine;
        private object _bbComConnectedSync;
        private Queue _queReplies;

        /// <summary>
        /// Event used to wait untill the agent has acknowledged the connect.
        /// </summary>
        private ManualResetEvent _eventConnected;
        private ClientSessionManager _sessionMgr;

        /// <summary>
        /// Full path to the BBComm agent.
        /// </summary>
        private string _bbCommPath;

        /// <summary>
        /// A flag, that when true, indicates that the API is used in the context or .NET server
        /// </summary>
        private bool _isServerApi;

        private static int _bbcommVersion = 0;

        /// <summary>
        /// Tracks one blocking request. The wire message carries a private Id from the reserved
        /// sync range while OriginalId holds the caller's correlation ID, so the caller's value can
        /// be put back on both the request and the reply.
        /// </summary>
        private class SyncRequestObject
        {
            private ManualResetEvent _requestEvent;
            private readonly uint _id;
            private readonly uint _originalId;
            private Message _reply;

            public SyncRequestObject(uint originalId)
            {
                _originalId = originalId;
                // The counter is static and shared by every connection, so Ids stay unique across
                // all connections in the process. Interlocked keeps concurrent callers from
                // getting the same value. Past 4294959999 the Ids wrap to the start of the range.
                _id = (uint)(_startIdRange + (System.Threading.Interlocked.Increment(ref _synchRequestID) - _startIdRange) % (_endIdRange - _startIdRange + 1));
                _reply = null;
                _requestEvent = new ManualResetEvent(false);
            }

            public uint OriginalId 
            {
                get
                {
                    return _originalId;
                }
            }

            public uint Id
            {
                get
                {
                    return _id;
                }
            }

            public Message Reply
            {
                set
                {
                    _reply = value;
                }
                get
                {
                    return _reply;
                }
            }

            public ManualResetEvent RequestEvent
            {
                get
                {
                    return _requestEvent;
                }
            }
        }

        /// <summary>
        /// Each connection's waiting requests, keyed by the sync Id, so that a connection that closes
        /// releases only its own. Callers on several threads add to it, so the table is
        /// synchronized, and a close enumerates it under its lock.
        /// </summary>
        private readonly Hashtable _syncRequestMap = Hashtable.Synchronized(new Hashtable());
        private static long _synchRequestID = _startIdRange;
        // messageID range for synchronous request/replies
        private const long _startIdRange = 4294950000; // starting messageID

        private const long _endIdRange = 4294959999; // ending messageID
		#endregion

		#region Construction
		/// <summary>
		/// Creates an instance of a client connection to a server.
		/// </summary>
		/// <param name="host">Host to connect to.</param>
		/// <param name="port">Port to connect to.</param>
        public BBClientConnection(string host, int port, bool isServerApi, string bbCommPath)
            :base (host,port)
		{
            _isServerApi = isServerApi;
            _bbCommPath = bbCommPath;
            _queReplies = new Queue();
            // Replies may be enqueued on the receive thread while other threads read them, so the
            // queue is wrapped to lock each operation.
            _queReplies = Queue.Synchronized(_queReplies);            
            _eventConnected = new ManualResetEvent (false);
            _bbComConnectedSync = new object();
            _sessionMgr = new ClientSessionManager(this);
            _msgWriter = new MessageWriter(true, isServerApi);
            _bbComConnected = false;
            _bbStateMachine = new BBStateMachine(this);
            // Every decoded message goes through BBComMessageReceived, including the handshake
            // heartbeat and accept. Without this handler the connection never becomes connected.
            _bbStateMachine.MessageReady = new BBStateMachine.MessageReadyHandler(this.BBComMessageReceived);
            _bbStateMachine.Error = new BBStateMachine.ErrorHandler(OnBBStateMachineError);

        }

        /// <summary>
        /// Add or Replace a tail
        /// </summary>
        public void AddReplaceTail(Tail tail)
        {
            if (null != _msgWriter)
            {
                _msgWriter.AddReplaceTail(tail);
            }
        }

        public ClientSession CreateSession(uint SessionID)
        {
            return _sessionMgr.CreateSession(SessionID);
        }
		#endregion

		#region ConnectedWait
		public WaitHandle ConnectedWait 
        { 
            get
            {
                return _eventConnected;
            }
        }
		#endregion

		#region BBComConnected
        /// <summary>
        /// The flag is set under the lock so that Connected sees it together with the socket state.
        /// Only after that are queued sends flushed and waiters released. Setting the event first
        /// would let Connect return before sending is possible.
        /// </summary>
        private void BBComConnected(object state)
        {
            lock(_bbComConnectedSync)
            {
                _bbComConnected = true;
                if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                    Logger.WriteLine(String.Format("ClientConnection: BBCOMM handshake with {0}:{1} successfull.",
                        this.RemoteEndPoint.Address.ToString(),
                        this.RemoteEndPoint.Port));
            }            
            // This flushes anything queued while the handshake was still pending.
            ScheduleSend();
            _eventConnected.Set();
        }
		#endregion

		#region RegisterMessageType
		public void RegisterMessageType (int serviceCode, Type messageType)
        {
            _bbStateMachine.RegisterMessageType (serviceCode, messageType);
        }

        public void RegisterMessageType (Type messageType)
        {
            // Inherited attributes count too, so a subclass of a registered message type gets its
            // base's service code.
            ServiceCodeAttribute sca = (ServiceCodeAttribute) System.Attribute.GetCustomAttribute 
                (messageType, typeof(ServiceCodeAttribute), true);
            if (sca == null)
            {
                throw new ArgumentException ("ServiceCodeAttribute must be specified for given message type", 
                    "messageType");
            }
            RegisterMessageType (sca.Code, messageType);
        }
		#endregion

		#region Events handling
		private void OnBBStateMachineError (Exception ex)
        {
            GlobalPerfCounters.PriroRaTransportConnectErrors++;

            Logger.WriteLineIf (System.Diagnostics.TraceLevel.Error, "ClientConnection: BBCOM Protocol Error: {0} {1} with {2}:{3}.",
                ex.Message, ex.TargetSite, this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port);
            if (Error != null)
            {
                Error (ex);
            }
        }

        /// <summary>
        /// Runs on the receive thread. Heartbeats and the connect accept drive the handshake, and
        /// every other message goes either to the reply queue and sync waiters or to sessions and
        /// MessageReady.
        /// </summary>
        private void BBComMessageReceived (Message msg, object state)
        {
            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine (String.Format ("ClientConnection: received {0} from server {1}:{2}.",
                    msg.GetType ().Name, this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port));

            // receive bbcom heartbeat and enable request of connection, in case of TLS we don't want
            // to do this until the transport negotiation phase is finished.
            if (msg is HeartbeatMessage)
            {
                // A heartbeat only triggers a connect request before the handshake completes.
                // After that, heartbeats are dropped.
                if (! _bbComConnected)
                    BBCommHeartBeat (state);
                return;
            }
            // receive acceptation of connection and notify class
            if (msg is ConnectAcceptMessage)
            {
                GlobalPerfCounters.PriroRaTransportSuccessConnects++;
                // Static, so the version from the most recent accept on any connection is what
                // BBCommVersion reports on all of them.
                _bbcommVersion = ((ConnectAcceptMessage)msg).BBCommVersion;
                BBComConnected (state);
                return;
            }
            // we allow both replies with the callback style event and synchronous ones...
            // A synchronous caller waiting for this reply is woken whether or not a handler is
            // attached; with a handler, the reply goes to the waiting caller only.
            SyncRequestObject req = (SyncRequestObject)_syncRequestMap[msg.CorrelationID];
            if (null != req)
            {
                req.Reply = msg;
                req.RequestEvent.Set ();
            }
            if (MessageReady == null)
            {
                // enqueue because there's no event handler...sucks, but no way else
                _queReplies.Enqueue (msg);
            }
            else if (null == req)
            {
                // if it is a session message..call in to the session manager
                if (false == _sessionMgr.ProcessMessage (msg))
                {
                    // Counts only messages not consumed by a session.
                    GlobalPerfCounters.PriroRaTransportMessageCount++;

                    // notify the other guys
                    if (MessageReady != null)
                    {
                        MessageReady.Invoke (msg);
                    }
                }
            }
        }
		#endregion

		#region Overrides
		/// <summary>
		/// Clears the connected state and resets the connect event so a later Connect waits for a
		/// fresh handshake. It then wakes every blocked synchronous caller. Each of them finds a
		/// null Reply and returns null.
		/// </summary>
		protected override void ConnectionClosedNotify () 
        {
            GlobalPerfCounters.PriroRaTransportDisconnects++;

            lock(_bbComConnectedSync)
            {
                _bbComConnected = false;
            }
			_eventConnected.Reset();
            // release all waiting for a reply
            lock (_syncRequestMap.SyncRoot)
            {
                IDictionaryEnumerator e = _syncRequestMap.GetEnumerator ();
                while (e.MoveNext ())
                {
                    SyncRequestObject req = (SyncRequestObject)e.Value;
                    req.RequestEvent.Set ();
                }
                _syncRequestMap.Clear ();
            }
            base.ConnectionClosedNotify ();
        }

        
        /// <summary>
        /// Attempts to make a connection to the agent. Launches the agent if needed.
        /// </summary>
        public override bool Connect ()
        {
            // As with the synchronous send, the overload without a timeout waits without limit.
            return this.Connect(Timeout.Infinite, true);
        }

        public bool Connect(int handshakeTimeout)
        {
            return this.Connect(handshakeTimeout, true);
        }


        /// <summary>
        /// handshakeTimeout is in milliseconds. Both the socket connect and the protocol handshake
        /// must succeed for this to return true.
        /// </summary>
        public bool Connect(int handshakeTimeout, bool clearSendQueue)
        {
            // The event and the parser state are reset first, so a signal or a partial frame left
            // from an earlier connection can't satisfy this attempt.
            _eventConnected.Reset ();
            _bbStateMachine.ResetStateToNewMessage();
            int numRetries = 1;

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine ("ClientConnection: starting BBCOMM agent.");
            try
            {
                if(BBCommAgentLauncher.MakeBBCommAgentAlive(_isServerApi, _bbCommPath))
                {
                    // A newly launched agent needs time to start listening. This allows about 40
                    // attempts at 100 ms each, roughly 4 seconds, instead of a single try.
                    numRetries = 40;   // more retries if we might launch subproc
                }
                // Find the remapped connection port used by TSE
                if (CRegistry.IsThisPossiblyACitrixEnvironment)
                {
                    // On Citrix the agent may listen on a remapped port, which the launcher
                    // stored. The stored endpoint is updated as well so that base.Connect uses
                    // that port.
                    _port = CRegistry.BBCommPort;
                    _endPoint.Port = _port;
                }
            }
            catch (BBCommNotStartedException bex)
            {
                Logger.WriteLineIf (System.Diagnostics.TraceLevel.Warning, bex.ToString());
                return false;
            }

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine ("ClientConnection: BBCOMM agent started, Connecting to bbcomm.");
            bool ret = false;            
            while (numRetries-- > 0)
            {
                if (ret = base.Connect(clearSendQueue))
                    break;
                Thread.Sleep (100);
            }

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine ("Connect complete, waiting for handshake to complete.");

            // handshake...
            if (ret)
            {
                // The handshake is finished asynchronously by the receive thread, heartbeat then
                // accept, which sets this event.
                ret = ConnectedWait.WaitOne (handshakeTimeout, false);
            }

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
            {
                if (ret)
                    Logger.WriteLine ("Handshake complete.");
                else
                    Logger.WriteLine (String.Format ("Handshake timed out after {0} seconds", handshakeTimeout/1000));
            }
            return ret;
        }        
		#endregion

		#region BBCom handshake operations
		/// <summary>
		/// Answers the agent's heartbeat with a connect request. A failed send is ignored, and the
		/// next heartbeat tries again while the connection is not yet marked connected.
		/// </summary>
		private void BBCommHeartBeat (object state)
        {
            if (! _bbComConnected)
            {
                if (_socket.Connected)
                {
                    ConnectAskMessage req = new ConnectAskMessage (this.AddressTo, this.PortTo, this.AddressFrom, this.PortFrom);            
                    // The buffer is pre-sized to the packet length. GetBuffer may be longer than
                    // the data, so only ms.Length bytes are sent.
                    MemoryStream ms = new MemoryStream (req.PacketLength);
                    _msgWriter.WriteMessage (ms, req);
                    try
                    {
                        // This writes directly to the socket rather than queuing, because
                        // scheduled sends are only flushed once the handshake completes.
                        _socket.Send (ms.GetBuffer(), (int)ms.Length, System.Net.Sockets.SocketFlags.None);
                    }
                    catch {}
                    if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                        Logger.WriteLine ("ClientConnection: ConnectAskMessage sent.");
                }
            }
        }
		#endregion

		#region Sending over internal connection

		public override void Close()
		{
            // The disconnect message is sent only after a completed handshake. A failed send does
            // not stop the socket from being closed.
            if (this.Connected)
            {
                DisconnectMessage msg = new DisconnectMessage(this.AddressTo, this.PortTo, this.AddressFrom, this.PortFrom);            
                MemoryStream ms = new MemoryStream (msg.PacketLength);
                _msgWriter.WriteMessage (ms, msg);
                try
                {
                    _socket.Send (ms.GetBuffer(), (int)ms.Length, System.Net.Sockets.SocketFlags.None);
                }
                catch {}
                if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                    Logger.WriteLine ("ClientConnection: DisconnectMessage sent.");
            }
            base.Close();
        }

        public override bool Connected 
        {
            get
            {
                try 
                {
                    lock(_bbComConnectedSync)
                    {
                        // This is true only when the socket is up and the protocol handshake has
                        // finished. The catch turns a disposed socket into false.
                        return _socket != null && _socket.Connected && _bbComConnected;
                    }
                }
                catch 
                {
                    return false;
                }
            }
        }

        public int BBCommVersion
        {
            get
            {
                return _bbcommVersion;
            }
        }
        /// <summary>
        /// Send a message to API adapter on the other side and return a response. 
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Message SynchronousSendBBmessage (Message msg)
        {
            return SynchronousSendBBmessage (msg, -1); // infinite timeout
        }

        public Message SynchronousSendBBmessage (Message msg, int timeout)
        {
            // The Id is taken before send, and the caller's ID is kept so it can be restored.
            SyncRequestObject req = new SyncRequestObject(msg.CorrelationID);
            // make sure we have a unique correlation key for matching up the message responses
            // to the object sending and waiting for it
            msg.CorrelationID = req.Id;
            // record the outstanding request before sending, so a fast reply finds it
            _syncRequestMap.Add (req.Id, req);
            // send message
            SendBBmessage (msg);
            // infinite is -1
            if (timeout != -1)
            {
                req.RequestEvent.WaitOne (timeout, false);
            }
            else
            {
                req.RequestEvent.WaitOne ();
            }
            // make sure we remove this now in event we timed out!
            _syncRequestMap.Remove (req.Id);
            if (req.Reply != null)
                req.Reply.CorrelationID = req.OriginalId;
            // return message to original state after send
            msg.CorrelationID = req.OriginalId;
            return req.Reply;
        }

        public virtual void SendBBmessage (Message msg)
        {            
            MemoryStream ms = new MemoryStream ();
            // Version 1 messages use a separate writer format, and everything else uses the
            // current one.
            if (msg.MajorVersion == 1)
            {
                _msgWriter.WriteV1Message (ms, msg);
            }
            else
            {
                _msgWriter.WriteMessage (ms, msg);
            }
            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                Logger.WriteLine(String.Format("ClientConnection: scheduling send for message {0} to server {1}:{2}.",
                    msg.GetType().Name, this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port));

            // The send is queued rather than written directly. Before the handshake completes, the
            // data stays queued until BBComConnected flushes it.
            ScheduleSend (ms.GetBuffer(), (int) ms.Length); 
        }
		#endregion

		#region Receiving from internal connection
		protected override void ProcessRead (IAsyncResult res)
        {
            int read = 0;
            try
            {
                RecvData result = (RecvData)res.AsyncState;
                if (result.Sock.Connected)
                {
                    if ((read = result.Sock.EndReceive (res)) > 0)
                    {
                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                            Logger.WriteLine(String.Format("ClientConnection: received data from server {0}:{1} of size {2}. Data follows >>>>",
                                this.RemoteEndPoint.Address.ToString(), this.RemoteEndPoint.Port, read), 
                                result.Buffer, read);        

                        // The state machine may raise handlers, including the handshake ones,
                        // before this returns. A false return means the stream was rejected.
                        if (! _bbStateMachine.ConsumeData (result.Buffer, 0, read))
                        {
                            // we've been rejected - end the connection
                            ConnectionClosedNotify ();
                            return;
                        }

                        // The same buffer is reused for the next receive, so ConsumeData must not
                        // keep a reference to it.
                        ScheduleReceive (result.Buffer);
                        return;
                    }
                }
                // A zero-byte read or a socket that is no longer connected means the peer closed
                // the connection.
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
            catch (Exception ex)
            {
                // Unexpected errors are logged and also close the connection, so the caller is
                // never left with a dead reader.
                Logger.WriteLineIf (System.Diagnostics.TraceLevel.Error, "ClientConnection: {0}",
                    ex.ToString());
                ConnectionClosedNotify ();
            }
        }
		#endregion
    }
}
