/*
 * Runs a background thread that takes outgoing request messages from an unbounded hostbound queue
 * and writes them to one or two SlidingWindowConnection sockets. Reply messages arrive through the
 * connections' MessageReady callback and go into a bounded clientbound queue, which the client
 * drains with Dequeue. Start reads the configuration, builds the queues and connections and
 * launches the thread. Stop marks the manager Stopped, disposes the queues so the thread's
 * blocking dequeue throws, and joins the thread for up to 500 ms. The connection mode (none,
 * single, dual) decides whether subscription requests use a separate realtime connection, and
 * status changes reach the caller through the status delegate. USE_REFACTORED selects one of two
 * thread bodies: ConnectionManagerThreadAlt, which reconnects through ConnectionRecovery, or
 * ConnectionManagerThread, which swaps connection roles through the AllPurposeConnection and
 * RealtimeConnection setters.
 */
using System;
using System.Threading;
using System.Diagnostics;
#pragma warning disable 0168

using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.Transport.Exceptions;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.Util;


namespace Talrotro.Api
{
    /// <summary>
    /// ConnectionManager controls the private message processing thread.
    /// It owns the hostbound and clientbound queues and the connections to bbcomm.
    /// </summary>
    internal class ConnectionManager : IConnectionManager, IDisposable
    {     
        /// <summary>Default BBCOMM location.</summary>
        public const string DefaultBbcommLocation = "";

        /// <summary>
        /// Used when the configuration gives a SlidingWindowThreshold of zero or less; the
        /// threshold is passed to every SlidingWindowConnection built by
        /// CreateSlidingWindowConnection.
        /// </summary>
        public const int DefaultSlidingWindowThreshold = 50;
        private const int InvalidTza = -1;

        /// <summary>
        /// Set by Start. InvokeStatusDelegate calls it only while the manager is not Stopped and
        /// MarketDataAdapter reports the adapter as started.
        /// </summary>
        public ConnectionManagerStatusDelegate _ConnectionManagerStatusDelegate;
        /// <summary>
        /// Written only by Start and Stop while they hold _ControllerStateLock, and read through
        /// GetState under the same lock, so the thread and callers see a consistent Started/Stopped
        /// value.
        /// </summary>
        private ConnectionManagerState _ConnectionManagerState;
        /// <summary>
        /// Read and written by the Alt thread body and by OnClientConnectionClosedAlt, which runs
        /// from a connection's close event. SendMessage and ConfirmConnectionState route and
        /// validate by this value.
        /// </summary>
        private ConnectionMode _connectionMode;

        /// <summary>
        /// Guards _ConnectionManagerState and the bodies of Start and Stop, so one call cannot run
        /// while the other is halfway through swapping queues and threads.
        /// </summary>
        private Object _ControllerStateLock;

        /// <summary>
        /// Requests waiting to be sent. A null entry is a wake-up marker from ShutdownQueues, not a
        /// message.
        /// </summary>
        private BlockingQueue<Message> _HostboundQueue;
        /// <summary>
        /// Replies waiting for the client. Its capacity is _ReplyProcessorQueueSize, and any
        /// message it discards is returned to the pool by OnQueueMessageDisposed.
        /// </summary>
        private BlockingQueue<Message> _ClientboundQueue;

        private Thread _thread;
        /// <summary>
        /// Signalled by Stop and reset by Start. Reconnect waits use WaitOne on it, so a Stop cuts
        /// a wait short instead of letting it run the full _ReconnectInterval.
        /// </summary>
        private ManualResetEvent _StopEvent;

        /// <summary>
        /// Created in Start. In the non-Alt thread it is the session connection that StartSession
        /// replaces through its ref parameter; PriroRaVersion always reads from it.
        /// </summary>
        private SlidingWindowConnection _Connection;

        /// <summary>
        /// Created in Start and not connected there; the non-Alt thread uses it as the first
        /// realtime connection.
        /// </summary>
        private SlidingWindowConnection _Connection2;

        /// <summary>
        /// Carries every request except subscription requests in dual mode. The Alt thread creates
        /// its own instance, while the non-Alt thread starts from _Connection and later swaps roles
        /// through the setters.
        /// </summary>
        private SlidingWindowConnection _allPurposeConnection;
        /// <summary>
        /// Carries the subscription request types picked out by isARealTimeDataMessage, when both
        /// connections are up.
        /// </summary>
        private SlidingWindowConnection _realtimeConnection;
        /// <summary>
        /// Used only by the non-Alt path. It is true while subscription traffic travels over the
        /// all-purpose connection, and it decides which status is reported when that connection is
        /// lost.
        /// </summary>
        private bool _isMonitoringRealtimeDataViaAllPurposeConnection;

        /// <summary>
        /// Guards _BbcommSessionState, which SetSessionStatus reads and writes together.
        /// </summary>
        private Object _SessionStatusLock;
        /// <summary>
        /// Holds only Connected or Disconnected; SetSessionStatus ignores every other status.
        /// </summary>
        private PriroraSessionStatus _BbcommSessionState;

        // Config variables
        /// <exclude/>
        public static int DefaultReconnectInterval = 3000;
        /// <exclude/>
        public static int DefaultConnectTimeout = 30000;
        /// <exclude/>
        public static int DefaultReplyProcessorQueueSize = 65536;
        /// <exclude/>
        public static string DefaultHost = "127.0.0.1";
        /// <exclude/>
        public static int DefaultPort = 8194;

        /// <summary>
        /// Taken from the configuration only for the server API; otherwise DefaultHost is used (see
        /// ProcessConfig).
        /// </summary>
        private string _Host;
        private int _Port;
        /// <summary>
        /// Falls back to the resolved _Port when the configuration gives no positive SecondaryPort.
        /// </summary>
        private int _SecondaryPort;

        private int _SlidingWindowThreshold;

        /// <summary>
        /// Milliseconds passed to each Connect call, so one connection attempt can block the thread
        /// for up to this long.
        /// </summary>
        private int _ConnectTimeout;
        
        /// <summary>
        /// Milliseconds between reconnect attempts; the waits use _StopEvent so that Stop can end
        /// them early.
        /// </summary>
        private int _ReconnectInterval;
        /// <summary>
        /// Number of clientbound messages dropped since the last "now continuing" log. Start resets
        /// it, and OnClientMessageReady resets it after logging the total.
        /// </summary>
        private int _clientboundMessagesDropped;
        /// <summary>
        /// Set by Start. For the server API it turns off the host connection checker and the port
        /// override in CreateSlidingWindowConnection.
        /// </summary>
        private bool _isServerApi;

        /// <summary>
        /// Capacity of the clientbound queue. A positive configured value below 2048 is raised to
        /// 2048.
        /// </summary>
        private int _ReplyProcessorQueueSize;
        private string _bbcommLocation;

        // Helper for checking remote connection availability
        private HostConnectionChecker _hostConnectionChecker;

        /// <exclude/>
        private static object _connectionClosedLock = new object();

        /// <exclude/>
        private static object _connectionCreateLock = new object();

        // Used to block if client has filled the clientbound queue
        public ManualResetEvent _messageProcessedEvent;

        /// <summary>
        /// Only these two states exist. Stopped is the enum's zero value, so a new instance is
        /// Stopped until Start runs.
        /// </summary>
        private enum ConnectionManagerState
        {
            Stopped = 0,
            Started = 1,
        }

        /// <summary>
        /// SingleConnection means only the all-purpose connection is up; DualConnection means both
        /// are up. A connected realtime connection alone still counts as NoConnection.
        /// </summary>
        private enum ConnectionMode
        {
            NoConnection = 0,
            SingleConnection = 1,
            DualConnection = 2,
        }


        /// <summary>
        /// Returns the message body to its pool and swallows any exception, including the one a
        /// null message raises. This lets the dropped-message and discard paths release messages
        /// without risking a failure.
        /// </summary>
        public static void ReleaseMessage(Message msg)
        {
            try
            {
                msg.ReleaseMessageBodyToPool();
            }
            catch (Exception ex) { };
        }

        /// <summary>
        /// Chooses the thread body in Start and the close handler in CreateSlidingWindowConnection.
        /// Both must agree so that the handler updates the state the running thread reads.
        /// </summary>
        private bool USE_REFACTORED = true;

        /// <summary>Constructor</summary>
        public ConnectionManager()
        {
            // Created non-signalled, so reconnect waits last their full interval until Stop
            // signals the event.
            _StopEvent = new ManualResetEvent(false);

            _ControllerStateLock = new Object();
            _SessionStatusLock = new Object();

            // Starting at Disconnected means the first StopSession finds no change in
            // SetSessionStatus and reports no Disconnected event.
            _BbcommSessionState = PriroraSessionStatus.Disconnected;

            // Initialize config from defaults. Can be reset by calling start.
            _Port = DefaultPort;
            _Host           = DefaultHost;
            _ReconnectInterval = DefaultReconnectInterval;
            _ConnectTimeout = DefaultConnectTimeout;

            _ConnectionManagerStatusDelegate = null;
            
            _ReplyProcessorQueueSize = DefaultReplyProcessorQueueSize;
            _bbcommLocation = DefaultBbcommLocation;

            _clientboundMessagesDropped = 0;

            // Matches the primary default until ProcessConfig resolves a value.
            _SecondaryPort = DefaultPort;
            _SlidingWindowThreshold = DefaultSlidingWindowThreshold;

            //starts off true so that in the beginning of the program no thread gets blocked.
            _messageProcessedEvent = new ManualResetEvent(true);
        }

        /// <summary>
        /// Prefers the all-purpose connection and falls back to _Connection before a thread body
        /// has assigned one.
        /// </summary>
        public int getAddressFrom()
        {
            return (_allPurposeConnection ?? _Connection).AddressFrom;
        }

        /// <summary>
        /// Ignores Stop's result, so if the thread does not finish within Stop's 500 ms join,
        /// Dispose still returns.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        ///<summary>Version number of the bbcomm exchange protocol used by the backend bbcomm</summary>
        public int PriroRaVersion
        {
            // Always reads from _Connection, whichever connection the running thread is using.
            get { return _Connection.BBCommVersion; }
        }

        ///<summary>Connect timeout</summary>
        public int ConnectTimeout
        {
            get { return _ConnectTimeout; }
        }

        ///<summary>Handle for message discard event from Clientbound queue</summary>
        private void OnQueueMessageDisposed(Message disposedMessage)
        {
            // Passed to the clientbound queue as its discard callback, so messages the queue
            // throws away still give their bodies back to the pool.
            try
            {
                ReleaseMessage(disposedMessage);
            }
            catch (Exception ex) { }
        }

        /// <summary>Start the manager thread.</summary>
        public void Start(IApiConfigurator config, ConnectionManagerStatusDelegate callback, bool isServerApi)
        {
            // Tears down any previous thread and queues first, so calling Start twice restarts the
            // manager instead of running two threads. This runs outside the lock because Stop
            // takes the lock itself.
            Stop();

            lock (_ControllerStateLock)
            {
                _isServerApi = isServerApi;

                // A null config returns at once, leaving the values from the constructor or from
                // an earlier Start.
                ProcessConfig(config);

                _ConnectionManagerStatusDelegate = callback;

                // Set before the thread starts, so the thread's loop condition sees Started on its
                // first check.
                _ConnectionManagerState = ConnectionManagerState.Started;
                // Clears the signal left by an earlier Stop; without this every reconnect wait
                // would return at once.
                _StopEvent.Reset();
                _HostboundQueue = new BlockingQueue<Message>();                                         /* Unbounded */
                // Bounded at _ReplyProcessorQueueSize, with OnQueueMessageDisposed releasing the
                // messages the queue discards.
                _ClientboundQueue = new BlockingQueue<Message>((uint)_ReplyProcessorQueueSize, OnQueueMessageDisposed);
    
                _clientboundMessagesDropped = 0;

                // Only the client API gets a host checker; StartSession uses it to ping the remote
                // hosts.
                if(!_isServerApi)
                    _hostConnectionChecker = new HostConnectionChecker();
                else
                    _hostConnectionChecker = null;

                // Neither connection is connected here. The non-Alt thread starts from this pair,
                // while the Alt thread creates and connects its own pair.
                _Connection = CreateSlidingWindowConnection();
                _Connection2 = CreateSlidingWindowConnection();
                if (USE_REFACTORED)
                {
                    _thread = new Thread(ConnectionManagerThreadAlt);
                }
                else
                {
                    _thread = new Thread(ConnectionManagerThread);
                }
                _thread.Name = "ConnectionManager";
                // A background thread, so it does not keep the process alive on exit.
                _thread.IsBackground = true;
                _thread.Start();
            }
        }

        /// <summary>
        /// Builds a new, unconnected connection from the current host, port, bbcomm location and
        /// threshold. It wires the close and message handlers and registers the reply types; both
        /// thread bodies and OnClientConnectionClosed call it whenever they need a fresh socket.
        /// </summary>
        private SlidingWindowConnection CreateSlidingWindowConnection() {
            
            int port = _Port;
            
            // For the client API, when CRegistry flags the environment, the port comes from
            // CRegistry.BBCommPort instead of the configured _Port.
            if (CRegistry.IsThisPossiblyACitrixEnvironment && ! _isServerApi)           
            {
                Logger.WriteLine("Detected that this is possibly a Citrix environment.");
                port = CRegistry.BBCommPort;
            }

            // The string is formatted only at Verbose level, so normal logging pays nothing for
            // it.
            if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
            {
                Logger.WriteLine(string.Format("Creating SlidingWindowConnection with Host={0} Port={1} IsServerAPI={2} BBCommLocation={3} SlidingWindowThreshold={4}",
                            _Host, port, _isServerApi, _bbcommLocation, _SlidingWindowThreshold));
            }

            SlidingWindowConnection connection =  new SlidingWindowConnection(_Host, port, _isServerApi, _bbcommLocation, _SlidingWindowThreshold);

            // Wires the close handler that matches the thread body Start chose, so a lost socket
            // updates the state that thread reads.
            if(USE_REFACTORED)
            {
                connection.ConnectionClosed +=new TcpClientConnection.ConnectionClosedHandler(OnClientConnectionClosedAlt);
            }
            else
            {
                connection.ConnectionClosed += new TcpClientConnection.ConnectionClosedHandler(OnClientConnectionClosed);
            }

            // Assigned with "=", not "+=", so OnClientMessageReady is the one handler set here; it
            // feeds the clientbound queue.
            connection.MessageReady = new BBClientConnection.MessageReadyHandler(OnClientMessageReady);

            // Every connection built here registers the same list of reply message types.
            connection.RegisterMessageType(typeof(TimezoneReplyMessage));
            connection.RegisterMessageType(typeof(StaticReplyMessage));
            connection.RegisterMessageType(typeof(TimeseriesReplyMessage));
            connection.RegisterMessageType(typeof(HistoryReplyMessage));
            connection.RegisterMessageType(typeof(HeaderReplyMessage));
            connection.RegisterMessageType(typeof(SubscriptionReplyMessage));
            connection.RegisterMessageType(typeof(EnhancedSubscriptionReplyMessage));
            connection.RegisterMessageType(typeof(EnhancedTimeseriesReplyMessage));
            connection.RegisterMessageType(typeof(SubscriptionTickDataReplyMessage));
            connection.RegisterMessageType(typeof(TickerLookupReplyMessage));
            connection.RegisterMessageType(typeof(EnableFeaturesReply));
            connection.RegisterMessageType(typeof(ClientReportReplyFactory));
            connection.RegisterMessageType(typeof(RealtimePermissionReplyMessage));
            connection.RegisterMessageType(typeof(SubscriptionStopReplyMessage));
            connection.RegisterMessageType(typeof(EnhancedSubscriptionStopReplyMessage));
            connection.RegisterMessageType(typeof(ServerApiUserRestrictionsReplyMessage));
            connection.RegisterMessageType(typeof(ServerApiSecurityEntitlementsReplyMessage));
            connection.RegisterMessageType(typeof(ServerApiUserEntitlementsReplyMessage));
            connection.RegisterMessageType(typeof(LogonStatusReplyMessage));

            //add response types for new atomic replies.
            connection.RegisterMessageType(typeof(AtomicSubscriptionReplyMessage));          
            connection.RegisterMessageType(typeof(AtomicDesubscriptionReplyMessage));        
            connection.RegisterMessageType(typeof(AtomicSubscriptionTickDataReplyMessage));        
            connection.RegisterMessageType(typeof(SAPIUserExchEntitlementsReplyMessage));        

            return connection;
        }


        /// <summary>Stop the manager thread.</summary>
        public bool Stop()
        {
            // Stays true when no join is needed, so calling Stop on a manager that is already
            // stopped returns true.
            bool joined = true;
            bool join = false;
            lock (_ControllerStateLock)
            {
                // Disposes the checker on every call, even when the manager is already Stopped.
                if (_hostConnectionChecker != null)
                {
                    _hostConnectionChecker.Dispose();
                }
                // Only the first Stop after a Start does the teardown; later calls only dispose
                // the checker.
                if (_ConnectionManagerState != ConnectionManagerState.Stopped)
                {
                    _ConnectionManagerState = ConnectionManagerState.Stopped;
                    // Wakes any reconnect wait in the thread so it can see the Stopped state.
                    _StopEvent.Set();
                    // Disposing the hostbound queue makes the thread's blocked Dequeue throw
                    // ObjectDisposedException, which the Alt thread treats as the signal to leave
                    // its loop.
                    if (_HostboundQueue != null)
                        _HostboundQueue.Dispose();
                    if (_ClientboundQueue != null)
                        _ClientboundQueue.Dispose();
                    // The join itself happens after the lock is released, because the thread's
                    // loop calls GetState, which needs _ControllerStateLock.
                    if (_thread != null)
                    {
                        // First check whether we intend to join with the thread.
                        join = true;
                    }
                }
            }

            // We expect the blocking call _HostboundQueue.Dequeue() to
            // throw an ObjectDisposedException... so wait long enough
            // for this exception to be thrown inside Join().
            //
            // The timeout may lead to occasional exceptions (i.g. within the
            // private thread some component is disposed and blocks for a while
            // trying to access it and the Join() times out, etc)
            if (join)
            {
                // On timeout the thread and queue fields are kept and Stop returns false; only a
                // successful join clears them.
                if (joined = _thread.Join(500))
                {
                    _thread = null;
                    _HostboundQueue = null;
                    _ClientboundQueue = null;
                    _hostConnectionChecker = null;
                }
            }

            return joined;
        }

        /// <summary>Count of messages in client-bound queue.</summary>
        public long ClientBoundQueueCount
        {
            get
            {
                // Counts replies the client has not yet taken with Dequeue.
                return _ClientboundQueue.Count;
            }
        }
        /// <summary>Remove a BBCommProtocol message from the clientbound queue.</summary>
        /// <returns>
        /// <para>A new BBCommProtocol message (as IMessage).</para>
        /// <para>When there are no messages in the queue, Dequeue blocks.</para>
        /// <para>Returns null if the ConnectionManager has stopped.</para>
        /// </returns>
        public Message Dequeue()
        {
            // Blocks on the clientbound queue. A null result means either the manager was already
            // Stopped or the client received the null marker from ShutdownQueues.
            Message msg = null;
            if (GetState() != ConnectionManagerState.Stopped)
            {
                if (_ClientboundQueue != null)
                    msg = _ClientboundQueue.Dequeue();
            }
            // Copied into a local because a concurrent Stop that joins the thread sets the field
            // to null.
            BlockingQueue<Message> clientboundQueue = _ClientboundQueue;
            // When the client has drained the queue, this releases OnClientMessageReady, which
            // waits on the event once 25 or more replies are queued.
            if(clientboundQueue != null && clientboundQueue.Count == 0)
                _messageProcessedEvent.Set();
            return msg;
        }

        /// <summary>Add a hostbound BBCommProtocol message to the hostbound queue.</summary>
        /// <param name="msg">BBCommProtocol message to be added to the hostbound queue.</param>
        /// <returns>
        /// <para>Returns true if the message is successfully enqueued.</para>
        /// <para>Returns false if the ConnectionManager is stopped.</para>
        /// </returns>
        public bool Enqueue(Message msg)
        {
            // Returns false when the manager is Stopped; otherwise it returns whatever the
            // hostbound queue's Enqueue reports.
            bool ret = false;
            if (GetState() != ConnectionManagerState.Stopped)
            {
                ret = _HostboundQueue.Enqueue(msg);
            }
            return ret;
        }

        /// <summary>
        /// Copies positive settings from the configuration and uses defaults for zero or negative
        /// ones. Host and ports come from the configuration only when MarketDataAdapter.IsServerApi
        /// is true; otherwise the defaults are always used.
        /// </summary>
        private void ProcessConfig(IApiConfigurator config)
        {
            if (config == null)
            {
                return;
            }

            if (config.Host != null && MarketDataAdapter.IsServerApi)
            {
                _Host = config.Host;
            }
            else
            {
                _Host = DefaultHost;
            }

            if (config.Port > 0 && MarketDataAdapter.IsServerApi)
            {
                _Port = config.Port;
            }
            else
            {
                _Port = DefaultPort;
            }

            // The secondary port falls back to the already resolved _Port. For example, with the
            // server API, Port 9000 and SecondaryPort 0, both become 9000.
            if (config.SecondaryPort > 0 && MarketDataAdapter.IsServerApi)
            {
                _SecondaryPort = config.SecondaryPort;
            }
            else
            {
                _SecondaryPort = _Port;
            }

            if (config.SlidingWindowThreshold > 0)
            {
                _SlidingWindowThreshold = config.SlidingWindowThreshold;
            }
            else
            {
                _SlidingWindowThreshold = DefaultSlidingWindowThreshold;
            }

            if (config.ReconnectInterval > 0)
            {
                _ReconnectInterval = config.ReconnectInterval;
            }
            else
            {
                _ReconnectInterval = DefaultReconnectInterval;
            }

            if (config.ConnectTimeout > 0)
            {
                _ConnectTimeout = config.ConnectTimeout;
            }
            else
            {
                _ConnectTimeout = DefaultConnectTimeout;
            }

            // A zero or negative queue size leaves the previous value in place, since there is no
            // else branch. A value of 100 becomes 2048, while 5000 stays 5000.
            if (config.ReplyProcessorQueueSize > 0)
            {
                // To eliminate any chance of deadlock limit the min
                // size to 2048.
                _ReplyProcessorQueueSize = (config.ReplyProcessorQueueSize < 2048) ? 2048 : config.ReplyProcessorQueueSize ;
            }
        }

        /// <summary>
        /// True only for the five subscription start/stop request types listed. Those go to the
        /// realtime connection in dual mode, and every other message uses the all-purpose
        /// connection.
        /// </summary>
        private bool isARealTimeDataMessage(Message msg)
        {
            if ( msg is SubscriptionRequestMessage || msg is EnhancedSubscriptionRequestMessage
                || msg is SubscriptionStopAllRequestMessage || msg is SubscriptionStopRequestMessage
                || msg is EnhancedSubscriptionStopRequestMessage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Thread body when USE_REFACTORED is true. It connects both connections, chooses a mode,
        /// then loops: it takes a request, makes sure the connections for the mode are up
        /// (reconnecting if not), and sends. Any exception other than a queue disposal stops the
        /// manager.
        /// </summary>
        private void ConnectionManagerThreadAlt()
        {
            try
            {
                _allPurposeConnection = CreateSlidingWindowConnection();
                _realtimeConnection = CreateSlidingWindowConnection();

                // Each Connect may block for up to _ConnectTimeout milliseconds, so startup can
                // take twice that when both fail.
                _allPurposeConnection.Connect(_ConnectTimeout, true);
                _realtimeConnection.Connect(_ConnectTimeout, true);

                // Both up gives DualConnection, all-purpose alone gives SingleConnection, and
                // anything else gives NoConnection.
                _connectionMode = GetCurrentConnectionMode();
                switch (_connectionMode)
                {
                    // In single mode the all-purpose connection also watches realtime data; in
                    // dual mode the realtime connection does.
                    case ConnectionMode.SingleConnection:
                        InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                        _allPurposeConnection.IsMonitoringRealtimedata = true;
                        break;
                    case ConnectionMode.DualConnection:
                        InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                        _realtimeConnection.IsMonitoringRealtimedata = true;
                        break;
                    // No status is reported. The first request or null marker then fails
                    // ConfirmConnectionState and enters ReconnectWithRetry.
                    case ConnectionMode.NoConnection:
                        break;
                    default:
                        break;
                }

                while (GetState() != ConnectionManagerState.Stopped)
                {
                    // Blocks until a message arrives. A null comes from ShutdownQueues and only
                    // triggers a connection check. Once Stop disposes the queue this call throws,
                    // which ends the loop, so the Close calls after it still run.
                    Message msg;
                    try
                    {
                        msg = _HostboundQueue.Dequeue();
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    
                    if (msg != null)
                    {
                        // Classified before any reconnect, because a reconnect can change the mode
                        // that SendMessage uses to route.
                        bool isRealtime = isARealTimeDataMessage(msg);
                            
                        // verify that the socket is valid before attempting to send
                        if (!ConfirmConnectionState())
                        {
                            // reconnect with retries until either fully connected or the manager has been stopped
                            ReconnectWithRetry();
                        }

                        // A failed send triggers one reconnect and one resend. If the resend also
                        // throws, the exception reaches the outer catch and stops the manager.
                        try
                        {                            
                            SendMessage(msg, isRealtime);
                          
                        }
                        catch (Exception e)
                        {
                            ReconnectWithRetry();
                            SendMessage(msg, isRealtime);
                        }
                    }
                    else // when msg is null
                    {
                        // reconnect if needed
                        if ((GetState() != ConnectionManagerState.Stopped) && !ConfirmConnectionState())
                        {
                            ReconnectWithRetry();
                        }
                    }
                }                
                    
                // Only connections that still report Connected are closed when the loop ends.
                if (_allPurposeConnection.Connected)
                {
                    _allPurposeConnection.Close();
                }
                if (_realtimeConnection.Connected)
                {
                    _realtimeConnection.Close();
                }
 
            }
            catch (Exception e)
            {
                try {
                    // Any other exception from the loop stops the manager. The warning is logged
                    // even if Stop throws.
                    Stop();
                }
                finally {
                    // The warning carries only the exception message, not its stack trace.
                    Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: Exiting. Caught unhandled exception in private thread: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Makes one recovery attempt at once, then keeps trying every _ReconnectInterval ms while
        /// the mode is NoConnection and the manager runs. With the 3000 ms default and bbcomm down
        /// for 10 s, attempts start at about 0, 3, 6 and 9 s, plus the time each Connect spends.
        /// </summary>
        private void ReconnectWithRetry()
        {
            // retries the connection with _ReconnectInterval delays between attempts, until reconnected or stopped
            ConnectionRecovery();
            while (_connectionMode == ConnectionMode.NoConnection && GetState() != ConnectionManagerState.Stopped)
            {
                // WaitOne returns true when Stop signals the event; recovery is then skipped and
                // the loop condition sees Stopped.
                if (!_StopEvent.WaitOne(_ReconnectInterval))
                {
                    ConnectionRecovery();
                }
            }
        }

        /// <summary>
        /// Single mode sends everything on the all-purpose connection, and dual mode routes by
        /// isRealtime. With NoConnection the method returns without sending, and the message is not
        /// put back in the queue.
        /// </summary>
        private void SendMessage(Message msg, bool isRealtime)
        {
            switch (_connectionMode)
            {
                default: return;
                case ConnectionMode.SingleConnection:
                    _allPurposeConnection.SendBBmessage(msg);
                    return;
                case ConnectionMode.DualConnection:
                    break;
                case ConnectionMode.NoConnection:
                    return; 
            }
            if (isRealtime)
                _realtimeConnection.SendBBmessage(msg);
            else
                _allPurposeConnection.SendBBmessage(msg);
        }

        /// <summary>
        /// Close handler for the Alt path, possibly raised on a connection's own thread. The lock
        /// and the mode check mean that when both connections drop, Disconnected is reported once
        /// and the mode becomes NoConnection.
        /// </summary>
        private void OnClientConnectionClosedAlt(Object conn)
        {
            lock (_connectionClosedLock)
            {
                // we check the current mode to avoid sending multiple Stop events
                if (_connectionMode != ConnectionMode.NoConnection)
                {
                    _connectionMode = ConnectionMode.NoConnection;
                    InvokeStatusDelegate(PriroraSessionStatus.Disconnected, null);
                }

            }
        }

        /// <summary>
        /// Reconnects the connections the current mode needs. If a single or dual reconnect leaves
        /// them down, the mode drops to NoConnection, so ReconnectWithRetry keeps trying, and later
        /// attempts go through the NoConnection branch, which picks a fresh mode.
        /// </summary>
        private void ConnectionRecovery()
        {
            // Reports Disconnected first when the mode still claimed a connection, for example
            // when ConfirmConnectionState failed before any close event reset the mode.
            if (_connectionMode != ConnectionMode.NoConnection)
            {
                InvokeStatusDelegate(PriroraSessionStatus.Disconnected, null);
            }

            //to ensure that the session has not been stopped in the meanwhile
            if (GetState() != ConnectionManagerState.Stopped)
            {
                switch (_connectionMode)
                {
                    default: return;
                    case ConnectionMode.SingleConnection:
                        _allPurposeConnection.Connect(_ConnectTimeout, true);
                        if (ConfirmConnectionState())
                        {
                            InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                        }
                        else
                        {
                            _connectionMode = ConnectionMode.NoConnection;
                        }
                        break;
                    // Both connections must come back, because ConfirmConnectionState in dual mode
                    // needs both connected.
                    case ConnectionMode.DualConnection:
                        _allPurposeConnection.Connect(_ConnectTimeout, true);
                        _realtimeConnection.Connect(_ConnectTimeout, true);

                        if (ConfirmConnectionState())
                        {
                            InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                        }
                        else
                        {
                            _connectionMode = ConnectionMode.NoConnection;
                        }
                        break;
                    case ConnectionMode.NoConnection:
                        // Always run the Connect procedure first
                        _allPurposeConnection.Connect(_ConnectTimeout, true);
                        _realtimeConnection.Connect(_ConnectTimeout, true);

                        // then we check the mode
                        _connectionMode = GetCurrentConnectionMode();
                         // Same mode handling as at thread start, except that a failed attempt
                         // reports Disconnected each time it runs.
                         switch (_connectionMode)
                         {
                             default: return;
                             case ConnectionMode.SingleConnection:
                                 InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                                 _allPurposeConnection.IsMonitoringRealtimedata = true;
                                 break;
                             case ConnectionMode.DualConnection:
                                 InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                                 _realtimeConnection.IsMonitoringRealtimedata = true;
                                 break;
                             case ConnectionMode.NoConnection:
                                 // Send Disconnect Notification 
                                 InvokeStatusDelegate(PriroraSessionStatus.Disconnected, null);
                                 break;
                         }
                         break;
                }
            }
        }

        /// <summary>
        /// True only when every connection the current mode uses reports Connected. For example, in
        /// dual mode with the realtime socket down the result is false, even though the all-purpose
        /// socket is up.
        /// </summary>
        private bool ConfirmConnectionState()
        {
            bool connectionIsGood = false;

            switch (_connectionMode)
            {
                case ConnectionMode.SingleConnection:
                    connectionIsGood = _allPurposeConnection.Connected;
                    break;
                case ConnectionMode.DualConnection:
                    connectionIsGood = _allPurposeConnection.Connected && _realtimeConnection.Connected; 
                    break;
                case ConnectionMode.NoConnection:
                    connectionIsGood = false;
                    break;
                default: break;
            }

            return connectionIsGood;
        }

        /// <summary>
        /// The realtime connection counts only when the all-purpose connection is up. For example,
        /// all-purpose down and realtime up gives NoConnection.
        /// </summary>
        private ConnectionMode GetCurrentConnectionMode()
        {
            ConnectionMode retMode = ConnectionMode.NoConnection;

            if (_allPurposeConnection.Connected)
            {
                retMode = ConnectionMode.SingleConnection;

                // a connected realtime connection allows the dual connection mode
                if (_realtimeConnection.Connected)
                {
                    retMode = ConnectionMode.DualConnection;
                }
            }

            return retMode;
        }

        /// <summary>
        /// Thread body when USE_REFACTORED is false. It opens a session on _Connection, then loops:
        /// it keeps a realtime connection up, sends requests while the all-purpose connection is
        /// up, and otherwise waits and starts a new session.
        /// </summary>
        private void ConnectionManagerThread()
        {
            // Tracks whether the ready message has been logged and whether sends are allowed; it
            // is cleared whenever the session is stopped.
            bool connectionEstablished = false;
            _isMonitoringRealtimeDataViaAllPurposeConnection = false;
            StartSession(ref _Connection);

            //by default, we are connecting on the same connection.

            _allPurposeConnection = _Connection;
            // _Connection2 was created unconnected in Start, so the first pass through the loop
            // replaces it with a new, connected connection.
            _realtimeConnection = _Connection2;

            showConnections();
            
            while (GetState() != ConnectionManagerState.Stopped)
            {
                // Each pass that finds the realtime connection down builds and connects a new one,
                // which can block for up to _ConnectTimeout. On success the setter swaps roles.
                // For example, with all-purpose A up and new R connected, all-purpose becomes R
                // and realtime becomes A.
                if (!_realtimeConnection.Connected)
                {
                    _realtimeConnection = CreateSlidingWindowConnection();
                    _realtimeConnection.Connect(_ConnectTimeout, true);
                    if (_realtimeConnection.Connected)
                    {
                        // If the all-purpose connection was also down, this reconnect restores the
                        // session, so Connected is reported.
                        if (!_allPurposeConnection.Connected)
                        {
                            InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                        }
                        else
                        {
                            _isMonitoringRealtimeDataViaAllPurposeConnection = false;
                        }
                        AllPurposeConnection = _realtimeConnection;
                    }
                }

                // Sending happens only while the all-purpose connection is up; otherwise the else
                // branch waits and starts a new session.
                if (_allPurposeConnection.Connected)
                {
                    if (connectionEstablished == false)
                    {
                        if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                        {
                            Logger.WriteLine("ConnectionManager: connected and ready to send messages.");
                        }
                        connectionEstablished = true;
                    }

                    //Dequeues the messages to be sent to the host
                    Message msg = _HostboundQueue.Dequeue();

                    // A null marker from ShutdownQueues skips sending, and the loop re-checks the
                    // state.
                    if (msg != null)
                    {
                        SlidingWindowConnection conn;
                        
                       
                        if (isARealTimeDataMessage(msg))
                        {

                            // If no realtime connection is up, subscription requests fall back to
                            // the all-purpose connection, and the flag records that.
                            if (_realtimeConnection.Connected)
                            {
                                conn = _realtimeConnection;
                                _isMonitoringRealtimeDataViaAllPurposeConnection = false;
                            }
                            else
                            {
                                _isMonitoringRealtimeDataViaAllPurposeConnection = true;
                                conn = _allPurposeConnection;
                            }
                        }
                        else
                        {
                            conn = _allPurposeConnection;
                        }

                        if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                        {
                            Logger.WriteLine("ConnectionManager: dequeued hostbound message. Id: " + msg.CorrelationID + ", Type: " + msg.GetType());
                        }

                        // The response type is registered for this request's service code on the
                        // chosen connection before sending. If registration fails, the session is
                        // stopped and the cleared flag skips the send.
                        if (msg is UserBlockClientRequest)
                        {
                            try
                            {
                                conn.RegisterMessageType(msg.PacketServiceCode,
                                   typeof(UserBlockServerResponse));
                            }
                            catch (Exception e)
                            {
                                Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: received exception on RegisterMessageType: " + e.Message);
                                InvokeStatusDelegate(PriroraSessionStatus.Disconnected,e);
                                StopSession(e);
                                connectionEstablished = false;
                            }
                        }

                        if (connectionEstablished == true)
                        {
                            try
                            {    
                                conn.SendBBmessage(msg); 
                                
                            }
                            catch (Exception e)
                            {
                                // After a failed send, the message is not resent. Both sockets
                                // down stops the session. All-purpose down promotes the realtime
                                // connection, and the status reported depends on whether
                                // subscriptions were using the all-purpose connection.
                                if ((!_realtimeConnection.Connected) && (!_allPurposeConnection.Connected))
                                {
                                    Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: received exception on SendBBMessage: " + e.Message);
                                    InvokeStatusDelegate(PriroraSessionStatus.Disconnected, e);
                                    StopSession(e);
                                    connectionEstablished = false;
                                }
                                else
                                {
                                    if (! _allPurposeConnection.Connected)
                                    {
                                        AllPurposeConnection = _realtimeConnection;
                                        if (_isMonitoringRealtimeDataViaAllPurposeConnection)
                                        {
                                            InvokeStatusDelegate(PriroraSessionStatus.AllPurposeConnectionWithSubscriptionsDisconnected, e);
                                        }
                                        else
                                        {
                                            InvokeStatusDelegate(PriroraSessionStatus.AllPurposeConnectionDisconnected, e);
                                        }
                                    }
                                    else if (!_realtimeConnection.Connected)
                                    {
                                        InvokeStatusDelegate(PriroraSessionStatus.RealtimeConnectionDisconnected, e);
                                        Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: Realtime connection lost.");
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    //still disconnected here
                    if (!_StopEvent.WaitOne(_ReconnectInterval))
                    {
                        // Logs the change to disconnected once, then clears the flag so that later
                        // waits stay quiet.
                        if (connectionEstablished)
                        {
                            Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: currently disconnected, will try to reconnect every " + _ReconnectInterval + " seconds.");
                            connectionEstablished = false;
                        }

                        
                        // Checked again after the wait, because Stop may have run during it;
                        // StartSession then replaces _Connection.
                        if (GetState() != ConnectionManagerState.Stopped)
                        {
                            StartSession(ref _Connection);
                        }
                        // A reconnected _Connection is promoted to all-purpose, and the setter
                        // moves the old all-purpose connection to the realtime role.
                        if (_Connection.Connected)
                        {
                            AllPurposeConnection = _Connection;
                        }
                    }
                }
            }

            //when thread loop ends, close connections open
                StopSession(null, _allPurposeConnection);
                // Closes both the all-purpose connection and _Connection, because after role swaps
                // they can be different objects.
                StopSession(null, _Connection);
     
        }

        /// <summary>
        /// Setting a different connection swaps roles: the new value becomes all-purpose and the
        /// previous all-purpose becomes realtime. Setting the same value only logs the roles.
        /// </summary>
        public SlidingWindowConnection AllPurposeConnection
        {
            set
            {
                if (value != _allPurposeConnection)
                {
                    SlidingWindowConnection old_all_purpose = _allPurposeConnection;
                    _allPurposeConnection = value;
                    _realtimeConnection = old_all_purpose;
                }
                showConnections();
            }
            get
            {
                return _allPurposeConnection;
            }
        }

        /// <summary>
        /// Logs both connection roles at Warning level, framed by "#" lines; it runs on every role
        /// assignment.
        /// </summary>
        private void showConnections()
        {
            Logger.WriteLineIf(TraceLevel.Warning,"");
            Logger.WriteLineIf(TraceLevel.Warning,"#");
            showAllPurposeConnection();
            showRealtimeConnection();
            Logger.WriteLineIf(TraceLevel.Warning,"#");
        }

        /// <summary>
        /// Logs the realtime connection's PortTo with UP or DOWN, or "null" when there is none.
        /// </summary>
        private void showRealtimeConnection()
        {
            if (_realtimeConnection != null)
            {
                string up_or_down;
                if (_realtimeConnection.Connected)
                {
                    up_or_down = "UP";
                }
                else
                {
                    up_or_down = "DOWN";
                }
                Logger.WriteLineIf(TraceLevel.Warning,"# RealtimeConnection: " + _realtimeConnection.PortTo + " (" + up_or_down + ")");
            }
            else
            {
                Logger.WriteLineIf(TraceLevel.Warning,"# RealtimeConnection: null");
            }
        }

        /// <summary>
        /// Same format as showRealtimeConnection, for the all-purpose connection.
        /// </summary>
        private void showAllPurposeConnection()
        {
            if (_allPurposeConnection != null)
            {
                string up_or_down;
                if (_allPurposeConnection.Connected)
                {
                    up_or_down = "UP";
                }
                else
                {
                    up_or_down = "DOWN";
                }
                Logger.WriteLineIf(TraceLevel.Warning,"# AllPurposeConnection: " + _allPurposeConnection.PortTo + " (" + up_or_down + ")");
            }
            else
            {
                Logger.WriteLineIf(TraceLevel.Warning,"# AllPurposeConnection: null");
            }
        }

        /// <summary>
        /// Mirror of the AllPurposeConnection setter: the new value becomes realtime and the
        /// previous realtime becomes all-purpose.
        /// </summary>
        public SlidingWindowConnection RealtimeConnection
        {
            set
            {
                if (value != _realtimeConnection)
                {
                    SlidingWindowConnection old_realtime = _realtimeConnection;
                    _realtimeConnection = value;
                    _allPurposeConnection = old_realtime;
                }
                showConnections();
            }

            get
            {
                return _realtimeConnection;
            }


        }

        /// <summary>
        /// Stores only Connected or Disconnected and returns the previous value, so callers can act
        /// only on a real change; other statuses leave the state as it was.
        /// </summary>
        private PriroraSessionStatus SetSessionStatus(PriroraSessionStatus newStatus)
        {
            PriroraSessionStatus oldStatus;
            lock (_SessionStatusLock)
            {
                oldStatus = _BbcommSessionState;

                switch (newStatus)
                {
                    case PriroraSessionStatus.Connected:
                    case PriroraSessionStatus.Disconnected:
                        _BbcommSessionState = newStatus;
                        break;
                    case PriroraSessionStatus.UnableToConnectUpstream:
                        break;
                    default:
                        break;
                }
            }
            return oldStatus;
        }

        /// <summary>
        /// Does nothing unless the manager is Started. Clearing throws away any pending messages,
        /// and the null pushed into each queue wakes whoever is blocked: the thread does a
        /// connection check, and the client's Dequeue returns null.
        /// </summary>
        public void ShutdownQueues()
        {
            if (GetState() == ConnectionManagerState.Started)
            {
                if (_HostboundQueue != null)
                {
                    // force the queue to be empty, so if we are blocked the Message Processor
                    // can wake up and see that we are trying to shutdown.
                    _HostboundQueue.Clear();
                    // Null object means shutdown...
                    _HostboundQueue.Enqueue(null);
                }
                if (_ClientboundQueue != null)
                {
                    // Null object means shutdown...
                    _ClientboundQueue.Clear();
                    _ClientboundQueue.Enqueue(null);
                }
            }
        }

        public void CancelRequest(params UInt32[] corrIDs)
        {
            // Cancels only on the all-purpose connection.
            _allPurposeConnection.CancelRequest(corrIDs);
        }


        /// <summary>
        /// Closes _Connection, the connection the non-Alt session is built on.
        /// </summary>
        private void StopSession(Exception ex)
        {
            StopSession(ex, _Connection);
        }

        /// <summary>
        /// Marks the session Disconnected, and reports it only when it was not already
        /// Disconnected. It then disposes the host checker and closes the connection if it is still
        /// connected.
        /// </summary>
        private void StopSession(Exception ex, BBClientConnection connection)
        {
            PriroraSessionStatus oldStatus = SetSessionStatus(PriroraSessionStatus.Disconnected);
            if (oldStatus != PriroraSessionStatus.Disconnected)
            {
                InvokeStatusDelegate(PriroraSessionStatus.Disconnected, null);
            }
            if (_hostConnectionChecker != null)
            {
                _hostConnectionChecker.Dispose();
            }

            if (connection != null)
            {
                // Locks on the connection object itself, so two concurrent stops cannot both close
                // the same socket.
                lock (connection)
                {
                    if (connection.Connected)
                    {
                        connection.Close();
                    }
                }
            }
        }


        private bool StartSession()
        {
            return StartSession(ref _Connection);
        }

        /// <summary>
        /// Replaces the connection through the ref parameter with a new connected one. It stops the
        /// old one first, starts host pings and connects under a lock shared by all instances. Only
        /// BBCommNotStartedException is caught here; other connect errors reach the caller.
        /// </summary>
        private bool StartSession(ref SlidingWindowConnection connection)
        {
            bool success = false;
            StopSession(null, connection);
            try
            {
                if (_hostConnectionChecker != null)
                {
                    _hostConnectionChecker.BeginPingAllConnections(new HostConnectionChecker.HostConnectionCheckerDelegate(HostConnectionCheckerCallback),
                                                                    60000);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: Unable to start HostConnectionChecker: " + e.ToString());
            }
            // The lock object is static, so connection creation and connecting are serialized
            // across all ConnectionManager instances.
            lock (_connectionCreateLock)
            {
                try
                {
                    connection = CreateSlidingWindowConnection();
                    success = connection.Connect(_ConnectTimeout, true);
                }
                catch (BBCommNotStartedException e)
                {
                    Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: failed connection to local bbcomm: " + e.Message);
                    InvokeStatusDelegate(PriroraSessionStatus.Disconnected, e);
                }
            }

            if (success)
            {
                // If Stop ran while the connect was in progress, the new connection is closed and
                // false is returned, so a stopped manager is not left holding an open socket.
                if (GetState() != ConnectionManagerState.Started)
                {
                    StopSession(null, connection);
                    success = false;
                }
                else
                {
                    SetSessionStatus(PriroraSessionStatus.Connected);
                    InvokeStatusDelegate(PriroraSessionStatus.Connected, null);
                }
            }

            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
            {
                Logger.WriteLine("ConnectionManager: Connect to local bbcomm, status: " + success.ToString());
            }

            return success;
        }

        /// <summary>
        /// Reports UnableToConnectUpstream with an ApplicationException when a ping fails.
        /// SetSessionStatus ignores that status, so the stored session state does not change.
        /// </summary>
        private void HostConnectionCheckerCallback(bool isHostAvailable, string msg)
        {
            if (!isHostAvailable)
            {
                string errMsg = "Unable to connect to a remote bbcomm host. Check your network connection and/or your local bbcomm configuration file.";
                Logger.WriteLineIf(TraceLevel.Warning, errMsg + "\n" + msg);
                InvokeStatusDelegate(PriroraSessionStatus.UnableToConnectUpstream, new ApplicationException(errMsg));
            }
        }

        private ConnectionManagerState GetState()
        {
            // The same lock that Start and Stop hold, so a reader never sees the state while they
            // are in the middle of a change.
            lock (_ControllerStateLock)
            {
                return _ConnectionManagerState;
            }
        }

        /// <summary>
        /// Skips the callback while Stopped, when no delegate is set, or while the adapter is not
        /// started, and swallows the callback's exceptions so they cannot end the thread. The state
        /// is read here without taking _ControllerStateLock.
        /// </summary>
        private void InvokeStatusDelegate(PriroraSessionStatus status,Exception ex)
        {
            if(_ConnectionManagerState == ConnectionManagerState.Stopped)
                return;

            if(_ConnectionManagerStatusDelegate == null)
                return;

            try
            {

                if (MarketDataAdapter.IsAdapterStarted())
                {
                    _ConnectionManagerStatusDelegate(status, ex);
                }
            }
            catch(Exception _ex)
            {
                //exceptions thrown by the status callback are ignored
            }
        }

        /// <summary>
        /// Close handler for the non-Alt path. If both sockets are down, it rebuilds the
        /// all-purpose connection, and failing that a realtime one that it then promotes. If still
        /// nothing is connected, it stops the session; otherwise it moves traffic off the closed
        /// connection and reports which role was lost.
        /// </summary>
        private void OnClientConnectionClosed(Object conn)
        {
            lock (_connectionClosedLock)
            {
                Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager has detected that there is a problem with the server connection.");

                if (!_realtimeConnection.Connected && !_allPurposeConnection.Connected)
                {
                    _allPurposeConnection = CreateSlidingWindowConnection();
                    _allPurposeConnection.Connect(_ConnectTimeout, true);
                    if (_allPurposeConnection.Connected)
                    {
                        InvokeStatusDelegate(PriroraSessionStatus.Connected,null);
                    }
                    else
                    {
                        _realtimeConnection = CreateSlidingWindowConnection();
                        _realtimeConnection.Connect(_ConnectTimeout, true);
                        if (_realtimeConnection.Connected)
                        {
                            AllPurposeConnection = _realtimeConnection;
                            InvokeStatusDelegate(PriroraSessionStatus.Connected,null);
                        }
                    }
                }
                // Both sockets still down after the rebuild attempts means the session on
                // _Connection is stopped and the handler exits.
                if (!_realtimeConnection.Connected && !_allPurposeConnection.Connected)
                {
                    StopSession(null);
                    return;
                }
                if (conn == _allPurposeConnection)
                {
                    // The closed all-purpose connection moves to the realtime role, and the
                    // surviving connection becomes all-purpose.
                    AllPurposeConnection = _realtimeConnection;  //switch conn
                    if (_isMonitoringRealtimeDataViaAllPurposeConnection)
                    {
                        Logger.WriteLineIf(TraceLevel.Warning, "All-Purpose connection with realtime subscription lost.");
                        InvokeStatusDelegate(PriroraSessionStatus.AllPurposeConnectionWithSubscriptionsDisconnected,null);
                    }
                    else
                    {
                        Logger.WriteLineIf(TraceLevel.Warning, "All-Purpose connection with realtime subscription lost.");
                        InvokeStatusDelegate(PriroraSessionStatus.AllPurposeConnectionDisconnected,null);
                        // From now on the one remaining connection carries subscription traffic as
                        // well.
                        _isMonitoringRealtimeDataViaAllPurposeConnection = true;
                    }
                }
                else if (conn == _realtimeConnection)
                {
                    Logger.WriteLineIf(TraceLevel.Warning, "Realtime connection lost.");
                    InvokeStatusDelegate(PriroraSessionStatus.RealtimeConnectionDisconnected,null);
                    // With the realtime connection gone, subscriptions are counted as travelling
                    // over the all-purpose connection.
                    _isMonitoringRealtimeDataViaAllPurposeConnection = true;
                }
            }
        }

        /// <summary>
        /// Runs on the connection's delivery path for each reply. It enqueues the reply even when
        /// the queue is full; the queue then hands back a dropped message, which is released and
        /// counted. Once 25 or more replies are queued, it blocks this path for up to 10 s until
        /// Dequeue drains the queue.
        /// </summary>
        private void OnClientMessageReady(Message msg)
        {
            GlobalPerfCounters.ConnectionManagerMessageRecievedCount++;
            if (GetState() != ConnectionManagerState.Stopped)
            {
                if (msg != null)
                {
                    if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                    {
                        Logger.WriteLine(String.Format("ConnectionManager: enqueuing clientbound message. CorrID={0}, Type: {1}, totalcount:{2}",
                        msg.CorrelationID, msg.GetType(), GlobalPerfCounters.ConnectionManagerMessageRecievedCount));
                    }
                }
                else
                {
                    if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                    {
                        Logger.WriteLine("ConnectionManager: will enqueue NULL clientbound message.");
                    }
                }

                // EnqueueUnconditional always accepts the message, and a non-null return is the
                // message the full queue gave up in its place.
                Message dropped = _ClientboundQueue.EnqueueUnconditional(msg);

                //we avoid the clientbound queue filling up too quickly by waiting until we process all
                //messages. 25 messages seems small enough for small api calls of one ticker, one field, and large
                //enough for historical calls that actually have 20 tickers per call.
                if (_ClientboundQueue.Count >= 25)
                {
                    // Reset before waiting, so only a Dequeue that empties the queue afterwards
                    // releases the wait. For example, with 30 queued, the wait lasts until the
                    // client has taken all 30 or 10000 ms have passed.
                    _messageProcessedEvent.Reset();       
                    _messageProcessedEvent.WaitOne(10000);
                }

                if (dropped != null)
                {
                    GlobalPerfCounters.ConnectionManagerMessageEnqueueFailCount++;
                    // The count is checked before it is incremented, so the first drop (count 0)
                    // and then every 4096th can be logged, and SpewFilter limits even those.
                    if ((_clientboundMessagesDropped % 4096) == 0 && SpewFilter.MustLogItem("EnqueueFailure", 10000))
                    {
                        Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: failed to enqueue clientbound message(s). Count: " + _clientboundMessagesDropped + ", Id: " + dropped.CorrelationID + ", Type: " + dropped.GetType());
                    }
                    ConnectionManager.ReleaseMessage(dropped);

                    _clientboundMessagesDropped++;
                }
                else
                {
                    // The total is logged and reset only when SpewFilter allows it; otherwise the
                    // count keeps growing across later drops.
                    if (_clientboundMessagesDropped > 0 && SpewFilter.MustLogItem("EnqueueContinue", 10000))
                    {
                        Logger.WriteLineIf(TraceLevel.Warning, "ConnectionManager: now continuing to enqueue clientbound messages, a total of " + _clientboundMessagesDropped + " have been dropped.");
                        _clientboundMessagesDropped = 0;
                    }

                    if (msg != null)
                    {
                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("ConnectionManager: has successfully enqueued clientbound message. Id: " +
                                        msg.CorrelationID + ", Type: " + msg.GetType());
                        }
                    }
                    else
                    {
                        if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                        {
                            Logger.WriteLine("ConnectionManager: has successfully enqueued NULL clientbound message.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or replaces an ApplicationInfoTail on the current all-purpose connection, or on
        /// _Connection before a thread body has set one, and on the realtime connection. Null
        /// entries are skipped.
        /// </summary>
        public void SetApplicationId(byte[] ApplicationId)
        {
            foreach (SlidingWindowConnection conn in new SlidingWindowConnection[] { _allPurposeConnection ?? _Connection, _realtimeConnection })
            {
                if (conn != null)
                    conn.AddReplaceTail(new ApplicationInfoTail(ApplicationId));
            }
        }
    }
}
