/*
 * Checks whether a Talrotro host can be reached by reading the bbcomm route file named in the
 * registry, collecting each TcpClientIP route and opening TCP connections to all of them at once,
 * with the first one to connect ending the check. BeginPingAllConnections validates its arguments,
 * waits on an AutoResetEvent so only one check runs at a time, then queues PingAllConnections on
 * the thread pool. That worker calls BuildConnectionList (which uses FindConfigFileName and
 * CreateConnection) and then DoConnects, reports to the caller's delegate, and finally closes
 * every socket and releases the barrier. The connection list, error list, result fields and
 * disposed flag are shared between the caller and worker threads and guarded by _synchObj. Each
 * step appends its failures to _errList, and these are joined into the failure message.
 */
namespace Talrotro.Api
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.IO;
    using System.Collections;
    using System.Threading;
    using Talrotro.PriroRa.Util;

    ///<summary>
    /// <p>This class is used to ascertain connectivity between a client 
    /// system and a Talrotro host.  The standard way to invoke this class
    /// is to call the constructor, then use the delegate object's
    /// ConnectToTalrotro method to start the check.</p>
    /// <p>NOTE: This class must be used from the same process that uses the
    /// Api service, since the local_route file is located in a process-dependent 
    /// directory (either IExplore, or RightCLick).  The class section of the 
    /// route file is decorated with a client_id, so the connection check must
    /// be well-known to the bbcomm.exe process or it will wait out a timeout waiting
    /// for a connection (that it will never receive.)</p> 
    /// <p>NOTE 2: This security check is necessary because it could be a 
    /// denial-of-service attack on a target system to spam a recipient 
    /// with extraneous connections.  </p> 
    /// </summary>
    internal class HostConnectionChecker : IDisposable
    {
        /// <summary>
        /// Invoked on a thread-pool thread; on success msg names the host, address and port, and on
        /// failure it holds the collected error lines.
        /// </summary>
        public delegate void HostConnectionCheckerDelegate(bool isHostAvailable, string msg);
        
        /// <summary>
        /// DoConnects sets this only together with _connectedState when a socket connects;
        /// PingAllConnections reads it to pick the success report.
        /// </summary>
        private bool _connectionSuccessful;

        /// <summary>
        /// The route that connected; its socket is already closed by then, so only Host and
        /// RemoteEndPoint are read when building the message.
        /// </summary>
        private ConnectionState _connectedState;

        /// <summary>
        /// One candidate route: its resolved endpoint, its own TCP socket, and the pending
        /// BeginConnect result whose wait handle DoConnects waits on.
        /// </summary>
        private class ConnectionState
        {
            private IPEndPoint _remoteEndPoint;
            private Socket _socket;
            private IAsyncResult _ar;
            private string _host;

            /// <summary>
            /// Close errors are swallowed and the field is nulled, so a second call (Cleanup after
            /// DoConnects already closed it) does nothing; after this the Socket property returns
            /// null.
            /// </summary>
            public void CloseSocket()
            {
                if (_socket != null)
                {
                    try
                    {
                        _socket.Close();
                    }
                    catch
                    {
                    }
                    _socket = null;
                }
            }

            /// <summary>
            /// The socket family follows the address, so an IPv6 address gets an IPv6 socket;
            /// timeout is applied in milliseconds as the receive timeout, while the wait for the
            /// connect itself is bounded by WaitAny in DoConnects.
            /// </summary>
            public ConnectionState(string host, IPAddress ipAddr,
                int port, int timeout)
            {
                _host = host;
                _remoteEndPoint = new IPEndPoint(ipAddr, port);
                _socket = new Socket(ipAddr.AddressFamily, SocketType.Stream, 
                                     ProtocolType.Tcp);
                                
                _socket.SetSocketOption(SocketOptionLevel.Socket, 
                           SocketOptionName.ReceiveTimeout, timeout);
            }

            /// <summary>
            /// Set by DoConnects only for connects that did not complete synchronously; both the
            /// wait handle and the later EndConnect call need it.
            /// </summary>
            public IAsyncResult ConnectAsyncResult
            {
                get
                {
                    return _ar;
                }
                set
                {
                    _ar = value;
                }
            }

            public Socket Socket
            {
                get
                {
                    return _socket;
                }
            }

            public IPEndPoint RemoteEndPoint
            {
                get
                {
                    return _remoteEndPoint;
                }
            }

            public string Host
            {
                get
                {
                    return _host;
                }
            }
        }

        /// <summary>
        /// Entries that fail are closed and removed, so DoConnects rebuilds _waitHandles each pass
        /// to keep handle indexes equal to list indexes.
        /// </summary>
        private ArrayList _connectionList;
        private HostConnectionCheckerDelegate _delegate;
        private int _timeout;
        private object _synchObj;
        private ArrayList _errList;
        /// <summary>
        /// Set by Dispose and checked by the worker so it stops without calling the delegate;
        /// BeginPingAllConnections clears it again, so the object can be used for another check.
        /// </summary>
        private bool _isDisposed;
        private WaitHandle[] _waitHandles;
        /// <summary>
        /// Starts signaled so the first call passes; as an AutoResetEvent it admits one caller and
        /// resets, and is set again when the worker finishes or when queueing fails.
        /// </summary>
        private AutoResetEvent _connectBarrier;

        public HostConnectionChecker()
        {
            _connectionList = new ArrayList();
            _errList = new ArrayList();
            _synchObj = new object();
            _connectionSuccessful = false;
            _isDisposed = false;
            _connectBarrier = new AutoResetEvent(true);
            _waitHandles = null;
        }

        /// <summary>
        /// Closing the sockets under the lock makes pending connects finish; the worker then sees
        /// the flag and returns without reporting.
        /// </summary>
        public void Dispose()
        {
            lock(_synchObj)
            {
                if (!_isDisposed)
                {
                    _isDisposed = true;
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// The timeout (0 to 120000 ms) covers both waiting for a previous check and the connect
        /// attempts; time spent at the barrier is taken out of it, so with 5000 ms and a 1200 ms
        /// wait the worker gets 3800 ms.
        /// </summary>
        public void BeginPingAllConnections(HostConnectionCheckerDelegate cb, 
                                        int timeout)
        {
            if (cb == null)
            {
                throw new ArgumentException(
                    "Must supply a non-null delegate", "cb");
            }

            if (timeout < 0 || timeout > 120000)
            {
                throw new ArgumentException(
                    "timeout must be >= 0 and <= 120,000 milliseconds", 
                    "timeout");
            }

            DateTime beforeTime = DateTime.Now;
            // Throws if a previous check still holds the barrier when the timeout runs out; the
            // barrier stays with that check.
            if (!_connectBarrier.WaitOne(timeout, false))
            {
                throw new ApplicationException(
                    "Timed out waiting for a previous " +
                    "call to complete.");
            }

            // Closes sockets left over from the previous check before the list is rebuilt.
            Cleanup();

            DateTime afterTime = DateTime.Now;
            TimeSpan delta = afterTime - beforeTime;
            timeout -= (int)delta.TotalMilliseconds;
                            
            lock(_synchObj)
            {
                _isDisposed = false;
                _errList.Clear();
                _connectionSuccessful = false;
                _connectedState = null;
                _delegate = cb;
                _timeout = timeout;
                
                if (!ThreadPool.QueueUserWorkItem(PingAllConnections, this))
                {
                    // No worker will run to release the barrier, so it is set here or every later
                    // call would time out.
                    _connectBarrier.Set();
                    throw new ApplicationException(
                        "Failed QueueUserWorkItem - unable " +
                        "to try connections.");
                }
            }
        }

        /// <summary>
        /// Closes and drops every route; called at the start of a check, from Dispose and from the
        /// worker's finally block.
        /// </summary>
        private void Cleanup()
        {
            lock(_synchObj)
            {
                foreach (ConnectionState cs in _connectionList)
                {
                    cs.CloseSocket();
                }
                _connectionList.Clear();
            }
        }
        
        /// <summary>
        /// Worker body: exceptions are swallowed, in which case no delegate call happens, but the
        /// finally block still cleans up and sets the barrier so the next BeginPingAllConnections
        /// can proceed.
        /// </summary>
        private void PingAllConnections(object state)
        {
            try
            {
                if (!BuildConnectionList())
                {
                    string errmsg = "Failed BuildConnectionList:";
                    
                    foreach (string err in _errList)
                    {
                        errmsg += "\n" + err;
                    }
                    
                    _delegate(false, errmsg);
                }
                else
                {
                    bool bContinue = DoConnects();
                    // A Dispose during the connects suppresses the callback.
                    if (_isDisposed)
                    {
                        return;
                    }

                    if (!bContinue)
                    {
                        string errmsg = 
                            "Unable to connect to a remote bbcomm: ";
                        foreach (string err in _errList)
                        {
                            errmsg += "\n" + err;
                        }
                        _delegate(false, errmsg);
                    }
                    else if (_connectionSuccessful)
                    {
                        _delegate(_connectionSuccessful,
                            string.Format("Connected to: {0} ({1}) Port: {2}", 
                            _connectedState.Host,
                            _connectedState.RemoteEndPoint.Address.ToString(),
                            _connectedState.RemoteEndPoint.Port));
                    }
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    Cleanup();
                    _connectBarrier.Set();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Works in two phases: first it starts BeginConnect on every route under the lock,
        /// returning at once if one completes synchronously and dropping routes whose start throws;
        /// then it loops on WaitAny over the remaining handles, succeeding on a connected socket
        /// and removing failed ones until none are left or the time budget runs out. Returns true
        /// only when a connection was made.
        /// </summary>
        private bool DoConnects()
        {
            int timeout;
            bool rc;
            
            lock(_synchObj)
            {
                ArrayList removeList = new ArrayList();

                foreach (ConnectionState cs in _connectionList)
                {
                    try 
                    {
                        IAsyncResult ar = cs.Socket.BeginConnect(
                            (EndPoint) cs.RemoteEndPoint, null, null);
                        
                        if (ar.CompletedSynchronously)
                        {
                            _connectedState = cs;
                            _connectionSuccessful = true;
                            // Only reachability is being checked, so the connected socket is
                            // closed straight away.
                            cs.CloseSocket();
                            return true;
                        }
                        else
                        {
                            cs.ConnectAsyncResult = ar;
                        }
                    }
                    catch (Exception ex)
                    {
                        _errList.Add(string.Format("Error encountered while " +
                            "trying to connect to {0}. Exception: {1}", 
                            cs.RemoteEndPoint.ToString(), ex.ToString()));
                        removeList.Add(cs);
                    }
                }
            
                // Failed routes are removed after the loop because the list cannot be changed
                // while it is being enumerated.
                foreach (ConnectionState cs in removeList)
                {
                    cs.CloseSocket();
                    _connectionList.Remove(cs); 
                }

                if (_connectionList.Count == 0)
                {
                    _errList.Add("No valid connections in list.");
                    return false;
                }
            }
            
            timeout = _timeout;
            rc = false;

            while (!_isDisposed)
            {
                lock (_synchObj)
                {
                    // Rebuilt on each pass because failed routes are removed, keeping index so
                    // from WaitAny equal to the index into _connectionList.
                    _waitHandles = new WaitHandle[_connectionList.Count];
                    for (int i = 0; i < _connectionList.Count; i++)
                    {
                        _waitHandles[i] = 
                            ((ConnectionState)_connectionList[i]).
                            ConnectAsyncResult.AsyncWaitHandle;
                    }
                }
                    
                // 258 equals WaitHandle.WaitTimeout, the value WaitAny returns on timeout;
                // prefilling it makes a zero or used-up budget count as a timeout without waiting.
                int so = 258;
                DateTime beforeTime = DateTime.Now;

                if (timeout > 0)
                {
                    try
                    {
                        // WaitAny returns the lowest index among the signaled handles.
                        so = WaitHandle.WaitAny(_waitHandles, 
                            timeout, false);
                    }
                    catch (Exception ex)
                    {
                        _errList.Add(
                            "Exception encountered on WaitAny: " + 
                             ex.ToString());
                        rc = false;
                        break;
                    }
                }
                else
                {
                    so = 258;
                }

                lock(_synchObj)
                {
                    if (_isDisposed)
                    {
                        rc = false;
                        break;
                    }
                    
                    if (so == 258)
                    {
                        // The message reports the full _timeout, not the remaining budget.
                        _errList.Add(string.Format("Timed out after " +
                        "{0} milliseconds, waiting for a connection to " +
                        "complete", _timeout));

                        rc = false;
                        break;
                    }
                    
                    DateTime afterTime = DateTime.Now;
                    TimeSpan delta = afterTime - beforeTime;
                    // Each pass subtracts its own wait, so with 10000 ms and a route failing after
                    // 3000 ms the next wait gets 7000 ms.
                    timeout -= (int)delta.TotalMilliseconds;

                    ConnectionState cs = _connectionList[so] as ConnectionState;
                    
                    // A signaled handle only means the attempt finished; Connected tells success
                    // from refusal or error.
                    if (cs.Socket.Connected)
                    {
                        _connectionSuccessful = true;
                        _connectedState = cs;
                        cs.CloseSocket();
                        rc = true;
                        break;
                    }
                    else
                    {
                        string errstr = "Failed to connect to Talrotro " +
                                        "host: " + cs.RemoteEndPoint.ToString();

                        try 
                        {
                            // EndConnect rethrows the connect error, whose text is added to the
                            // message for this route.
                            cs.Socket.EndConnect(cs.ConnectAsyncResult);
                        }
                        catch (Exception ex)
                        {
                            errstr += "\n" + ex.ToString();
                        }
                        
                        _errList.Add(errstr);

                        cs.CloseSocket();
                        _connectionList.Remove(cs);
                        
                        // With the last route gone there is nothing left to wait on, so the loop
                        // ends as a failure.
                        if (_connectionList.Count == 0)
                        {
                            rc = false;
                            break;
                        }
                    }
                }
            }

            return rc;
        }

        private const string REGISTRY_BBCOMM_CONFIG_PATH = 
            "BBComm\\Parameters";

        /// <summary>
        /// Returns false with an entry in _errList when no route file is named, the file is absent,
        /// or it yields no usable route.
        /// </summary>
        private bool BuildConnectionList()
        {
            lock(_synchObj)
            {
                string routeFileName = FindConfigFileName();
                if (routeFileName == null)
                {
                    return false;
                }

                if (!File.Exists(routeFileName))
                {
                    _errList.Add("Unable to locate " +
                         "bbcomm configuration file: " + routeFileName);
                    return false;
                }

                using (TextReader rdr = File.OpenText(routeFileName))
                {
                    string line; 

                    string delimStr = " \t";
                    char[] delimiters = delimStr.ToCharArray();

                    while ((line = rdr.ReadLine()) != null)
                    {
                        string trimLine = line.Trim();
                        
                        //
                        // Check for empty line
                        //
                        if (trimLine.Length == 0)
                        {
                            continue;
                        }

                        //
                        // Check for comment
                        //
                        if (trimLine.Substring(0, 1).CompareTo("#") == 0)
                        {
                            continue;
                        }

                        // Runs of spaces or tabs produce empty tokens; these are skipped by the
                        // length check below, so iFieldCount counts only real fields.
                        string[] splits = trimLine.Split(delimiters);
                        string host = null;
                        int port = 0;
                        int iFieldCount = 0;
                        bool isClient = false;

                        // The Talrotro BBComm Route file consists of 
                        // local and remote routes.  (i.e. Local to here 
                        // (our end) , and remote to there (their end).  The
                        // only remote route that we care about is the one
                        // preceeded by the TcpClientIP keyword.
                        //
                        // ex. ("Remote Route" is not needed, and
                        // "TcpServer" would be for an incoming connection.)
                        // ---------------------------------------
                        // Remote Route *TcpServer * *13030 * *6515 
                        // TcpClientIP 10.6.132.44 13030 6515 
                        // Priority 1 Enabled 0 Keepalive 5000 3 1200000 

                        foreach (string s in splits)
                        {
                            string field = s.Trim();
                            
                            if (field.Length > 0)
                            {
                                iFieldCount++;
                                
                                // The first field decides the line: anything but TcpClientIP
                                // (compared case-insensitively) stops the scan. For "TcpClientIP
                                // hostA 13030 6515" host is hostA, port is 13030, and the fourth
                                // field is ignored.
                                if (iFieldCount == 1)
                                {
                                    isClient = String.Compare(field, "TcpClientIP", true) == 0;
                                }
                                else if (!isClient)
                                {
                                    break;
                                }
                                else if (iFieldCount == 2)
                                {
                                    host = field;
                                }
                                else if (iFieldCount == 3)
                                {
                                    // A non-numeric port throws out of BuildConnectionList into
                                    // the worker's catch, so no callback is made; a line with only
                                    // two fields keeps port 0.
                                    port = Int32.Parse(field);
                                }
                            }
                        }

                        if (!isClient)
                        {
                            continue;
                        }

                        // A bare TcpClientIP line leaves host null; both lookups in
                        // CreateConnection then throw and are caught, so the route is reported as
                        // an invalid host and skipped.
                        ConnectionState cs = CreateConnection(host, port);
                        
                        if (cs != null) 
                        {
                            _connectionList.Add(cs);
                        }
                    }
                }

                if (_connectionList.Count == 0)
                {
                    _errList.Add("No valid routes found in: " + 
                                 routeFileName);
                    return false;
                }

            }
            return true;
        }

        //
        // Validate an IP address of dotted notation 
        // (regex precompiles aren't yet supported)
        //
        private const string DOTTED_IPADDR_PATTERN = 
        @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";

        /// <summary>
        /// A dotted IPv4 string is parsed directly; anything else goes through DNS. Returns null
        /// and records an error when neither yields an address.
        /// </summary>
        private ConnectionState CreateConnection(string host, int port)
        {
            IPAddress ipAddr = null;
            
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(
                    host, DOTTED_IPADDR_PATTERN))
                {
                    ipAddr = IPAddress.Parse(host);
                }
            }
            catch
            {
            }

            if (ipAddr == null)
            {
                try
                {
                    IPHostEntry entry = Dns.GetHostEntry(host);

                    if (entry.AddressList.Length > 0)
                    {
                        // Only the first resolved address is tried, which may be IPv4 or IPv6.
                        ipAddr = entry.AddressList[0];
                    }
                }
                catch
                {
                }
            }

            if (ipAddr == null)
            {
                _errList.Add(string.Format(
                    "Invalid host: {0} in routing table.", host));
                return null;
            }

            // Uses the _timeout that BeginPingAllConnections stored before queueing the worker.
            return 
                new ConnectionState(host, ipAddr, port, _timeout);
        }

        /// <summary>
        /// Reads the Route value from the BBComm\Parameters key through TalrotroRegistryKey;
        /// returns null and records an error when no value is found.
        /// </summary>
        private string FindConfigFileName()
        {
            string configFileName = null;
            using (IRegistryKey regKey = 
                   new TalrotroRegistryKey<HKeyLocalMachine>(REGISTRY_BBCOMM_CONFIG_PATH, false)
                   )
            {
                if (null != regKey)
                    configFileName = regKey.Key.GetValue("Route") as string;
            }

            if (configFileName == null)
            {
                _errList.Add(
                    "No valid Route found in Route " +
                    "Configuration Registry Key: " +
                    REGISTRY_BBCOMM_CONFIG_PATH);
            }

            return configFileName;
        }
    }
}
