using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;

using Microsoft.Win32;

using Talrotro.PriroRa;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.DataServices;

namespace Talrotro.Api
{
    /// <summary>
    /// Central poing for enquiring the Talrotro logon status on the local terminal computer.
    /// </summary>
    /// <remarks>
    /// <para>
    /// An application can use the TerminalMonitor class to verify a user is logged 
    /// on to a local Talrotro terminal before making Server API requests.
    /// </para>
    /// <para>
    /// TerminalMonitor is a singleton class. It can be used directly from the static
    /// Instance property without constructing a TerminalMonitor.
    /// </para>
    /// </remarks>
    /// <example>
    /// <para>
    /// This an example of monitoring the Talrotro logon status with TerminalMonitor:
    /// </para>
    /// <code>
    /// [C#]
    /// class TerminalMonitorSnippet
    /// {
    ///    static void Main(string[] args)
    ///    {        
    ///        TerminalMonitor termMon = TerminalMonitor.Instance;
    ///        termMon.LogonStatusChangedEvent += new TerminalMonitor.LogonStatusChangedHandler(
    ///            HandleLogonStatusEvent);
    ///    }
    /// 
    ///    private static void HandleLogonStatusEvent(TerminalMonitor.LogonStatus status, long uuid)
    ///    {
    ///        Console.WriteLine("Talrotro is " +
    ///            (status == TerminalMonitor.LogonStatus.LoggedOn ? "Logged On" : "Logged Off") + " account uuid" +
    ///            uuid);
    ///    }
    ///
    /// }
    /// </code>
    /// </example>
    public class TerminalMonitor : IDisposable
    {
        /// <summary>
        /// The Talrotro logon status.
        /// </summary>
        public enum LogonStatus
        {
            /// <summary>
            /// Local user is logged on.
            /// </summary>
            LoggedOn = 0,
            /// <summary>
            /// Local user is logged off.
            /// </summary>
            LoggedOff = 1,
            /// <summary>
            /// Remote user is logged on.
            /// </summary>
            RemoteUserLoggedOn = 2,
            /// <summary>
            /// Remote user is logged off.
            /// </summary>
            RemoteUserLoggedOff = 3,
            /// <summary>
            /// Unable to determine remote user logon status.
            /// </summary>
            LogonStatusUnknown = 4,
            /// <summary>
            /// Remote user is not a Talrotro user.
            /// </summary>
            RemoteUserNotValid = 5,
            /// <summary>
            /// Returned for each entry still unanswered when the timeout runs out;
            /// RequestRemoteLogonStatus sets it on every request before waiting.
            /// </summary>
            UserSpecifiedTimeoutElapsed = 6, // Remote Logon Request is still outstanding  
            /// <summary>
            /// Also the mapped status for a query that timed out on the server side and for any
            /// unrecognised update status.
            /// </summary>
            RemoteLogonQueryError = 7 // Application error processing a logon request.
        }

        /// <summary>
        /// Defines the event handler structure for delegation of logon state change.
        /// </summary>
        public delegate void LogonStatusChangedHandler(LogonStatus status, 
            long uuid);

        /// <summary>
        /// Occurs when LogonStatus has changed.
        /// </summary>
        public event LogonStatusChangedHandler LogonStatusChangedEvent;

        /// <summary>
        /// Created lazily by Instance; the constructor reads the registry and starts the polling
        /// thread.
        /// </summary>
        private static TerminalMonitor _terminalMonitorInstance;

        /// <summary>
        /// Used to indicate an invalid UUID. UUIDs are used to identify individual 
        /// users on a Talrotro system.
        /// </summary>
        public const int InvalidUuid = -1;

        // TerminalMonitor will not wait for any longer than
        // 30 seconds between logon status checks.
        private const int _waitInterval = 30000;

        // Used to retrieve the User Info from registry on a Talrotro terminal.
        private const string REG_WINTRV_USERINFO = "User Info";

        // Used to retrieve the user UUID number from registry on Talrotro terminal.
        private const string REG_UUID = "USERUUID";

        // used to determine if the Wintrv process is running.
        private const string TerminalProcessName = "wintrv";

        private bool _unmanagedCodePermitted;
        private long _loggedOnUuid;
        private LogonStatus _logonStatus;
        private Hashtable _SAPIUsers = new Hashtable();
        private Thread _thread;
        private ManualResetEvent _eventTerminate;
        private Hashtable _SAPIUserRequestIds = new Hashtable();
        private object _instanceLock = new object();

        /// <summary>
        /// Static, so monitor request ids are shared by every instance; entries are removed when
        /// their first response is handled.
        /// </summary>
        private static Hashtable _SAPIUsersMonitorRequestIds = new Hashtable();
        /// <summary>
        /// Replies that do not match a monitor request are queued here for the synchronous waiter
        /// in RequestRemoteLogonStatus.
        /// </summary>
        private static BlockingQueue _responseQueue = new BlockingQueue();
        private static BlockingQueue _monitorEventQueue = new BlockingQueue();

        /// <summary>
        /// Permission checks run first so a caller without registry read or thread control rights
        /// gets an ApplicationException before any thread is started.
        /// </summary>
        private TerminalMonitor()
        {
            CheckRegistryReadPermission();
            CheckThreadControlPermission();

            // Evaluated once; when false the thread loop never calls RegNotifyChangeKeyValue and
            // relies only on the 30 second poll.
            _unmanagedCodePermitted = IsUnmanagedCodePermitted();

            _instanceLock = new object();
            _eventTerminate = new ManualResetEvent(false);
            _logonStatus = LogonStatus.LoggedOff;
            _loggedOnUuid = InvalidUuid;

            // Sets the initial status before the thread starts; no handler can be attached yet, so
            // no event is raised for this first reading.
            DetermineLoggedOnUuid();
            _thread = new Thread(ThreadLoop);
            //
            // IsBackground=true will allow app to exit after main thread has finished
            // regardless of whether or not Dispose has been explicitly called.
            //
            _thread.IsBackground = true;
            // The thread waits on _eventTerminate, so it must exist before Start.
            _thread.Start();
        }

        /// <summary>
        /// Returns the single TerminalMonitor instance.
        /// </summary>
        public static TerminalMonitor Instance
        {
            get
            {
                // The null check is not locked, so two threads calling Instance at once can each
                // construct a monitor and start a polling thread.
                if (_terminalMonitorInstance == null)
                {
                    _terminalMonitorInstance = new TerminalMonitor();
                }
                return _terminalMonitorInstance;
            }
        }

        /// <summary>
        /// Gets the logon status and the UUID of the logged on user on
        /// the current terminal.
        /// </summary>
        /// <param name="Uuid">The UUID corresponding to the logged on user 
        /// on the current terminal, or InvalidUuid to indicate no one 
        /// is logged on or the status is unknown.</param>
        /// <returns>A Talrotro logon status value indicating if a user is 
        /// logged on or not.</returns>
        [Obsolete("\"GetLogonStatus(out int Uuid)\" has been deprecated amd will be removed from future versions. Please use an overload that provides all 5 Bloombeg identity elements.",false)]
        public LogonStatus GetLogonStatus(out long Uuid)
        {
            // Re-reads the registry on each call instead of trusting the cached status, and may
            // raise LogonStatusChangedEvent from the caller's thread.
            DetermineLoggedOnUuid();
            if (_logonStatus == LogonStatus.LoggedOn)
            {
                Uuid = _loggedOnUuid;
            }
            else
            {
                Uuid = InvalidUuid;
            }
            return _logonStatus;
        }

        /// <summary>
        /// Synchronously request the logon status for any client in possession of the five Talrotro user identity number. The IP address of 
        /// the requesting machine is given as a string.
        /// </summary>
        /// <param name="uuid">UUID number of user.</param>
        /// <param name="sid">SID number of user's Talrotro subscription account.</param>
        /// <param name="sidInstance">SID Instance number of user's Talrotro subscription account.</param>
        /// <param name="terminalSid">Terminal SID number of user's terminal account (including Server API Clients)</param>
        /// <param name="terminalSidInstance">Terminal SID Instance numbers of user's terminal account (including Server API Clients)</param>
        /// <param name="serverAPIClientAddressString">An IPv4 address of the machine requesting logon status.</param>
        /// <param name="timeoutInMilliSecs">The number of milliseconds to wait before timing 
        /// out the request, or Timeout.Infinite to wait indefinitely.</param>
        /// <returns>The LogonStatus of the associated user.</returns>
        /// <exception cref="NullReferenceIPException">If serverAPIClientAddressString is null.</exception>
        /// <exception cref="InvalidFormatIPException">If serverAPIClientAddressString is not a valid IP address.</exception>
        public LogonStatus GetLogonStatus(int uuid, int sid, int sidInstance, 
            int terminalSid, int terminalSidInstance, 
            string serverAPIClientAddressString,
            int timeoutInMilliSecs)
        {
            System.Net.IPAddress terminalManagerAddr;
            
            try
            {
                // IPAddress.Parse throws ArgumentNullException for null and FormatException for
                // bad text; both are rewrapped as the API's own exception types.
                terminalManagerAddr = System.Net.IPAddress.Parse(serverAPIClientAddressString);
            }
            catch (ArgumentNullException anex)
            {
                throw new NullReferenceIPException(anex);
            }
            catch (FormatException fex)
            {
                throw new InvalidFormatIPException(serverAPIClientAddressString,fex);
            }
            return GetLogonStatus(uuid, sid, sidInstance, terminalSid, terminalSidInstance,  terminalManagerAddr , timeoutInMilliSecs);
        }

        /// <summary>
        /// Synchronously request the logon status for any client in possession of the five Talrotro user identity number. The IP address of 
        /// the requesting machine is automatically detected.
        /// </summary>
        /// <param name="uuid">UUID number of user.</param>
        /// <param name="sid">SID number of user's Talrotro subscription account.</param>
        /// <param name="sidInstance">SID Instance number of user's Talrotro subscription account.</param>
        /// <param name="terminalSid">Terminal SID number of user's terminal account (including Server API Clients)</param>
        /// <param name="terminalSidInstance">Terminal SID Instance numbers of user's terminal account (including Server API Clients)</param>
        /// <param name="timeoutInMilliSecs">The number of milliseconds to wait before timing 
        /// out the request, or Timeout.Infinite to wait indefinitely.</param>
        /// <returns>The LogonStatus of the associated user.</returns>
        /// <exception cref="ApplicationException">If the local IP address cannot be acquired.</exception>
        public LogonStatus GetLogonStatus(int uuid, int sid, int sidInstance, 
            int terminalSid,int terminalSidInstance, 
            int timeoutInMilliSecs)
        {

            // Only a null list is checked; the first address is used, so an empty list would fail
            // on the index instead.
            if (NetworkUtil.MachineIPAddresses == null)
            {
                throw new ApplicationException(
                    "Unable to acquire local IP address.");
            }
            return GetLogonStatus(uuid, sid, sidInstance, terminalSid, terminalSidInstance, 
                NetworkUtil.MachineIPAddresses[0], timeoutInMilliSecs);
        }


        /// <summary>
        /// Synchronously request the logon status for any client in possession of the five Talrotro user identity number.
        /// </summary>
        /// <param name="uuid">UUID number of user.</param>
        /// <param name="sid">SID number of user's Talrotro subscription account.</param>
        /// <param name="sidInstance">SID Instance number of user's Talrotro subscription account.</param>
        /// <param name="terminalSid">Terminal SID number of user's terminal account (including Server API Clients)</param>
        /// <param name="terminalSidInstance">Terminal SID Instance numbers of user's terminal account (including Server API Clients)</param>
        /// <param name="serverAPIClientAddress">An IPv4 address of the machine requesting logon status.</param>
        /// <param name="timeoutInMilliSecs">The number of milliseconds to wait before timing 
        /// out the request, or Timeout.Infinite to wait indefinitely.</param>
        /// <returns>The LogonStatus of the associated user.</returns>
        public LogonStatus GetLogonStatus(int uuid, int sid, int sidInstance, 
            int terminalSid,int terminalSidInstance, System.Net.IPAddress serverAPIClientAddress,
            int timeoutInMilliSecs)
        {
            //
            // Build the ServerAPILogonInfo structure from the identity information passed in.
            //
            ServerAPILogonInfo[] sapiUserList = new ServerAPILogonInfo[1];
            sapiUserList[0] = new ServerAPILogonInfo(uuid, sid, sidInstance, 
                terminalSid, terminalSidInstance, serverAPIClientAddress);


            LogonStatus[] logonStatus = this.GetLogonStatus(sapiUserList, timeoutInMilliSecs);
            
            // A one-element request always yields a one-element result.
            return logonStatus[0];
        }

        /// <summary>
        /// Synchronously request the logon status for members of the ServerApiLicense structure.
        /// </summary>
        /// <param name="serverAPILicense">A structure returned from a successful call to 
        /// MarketDataAdapter.ActivateLicense.</param>
        /// <param name="serverAPIClientAddress">An IPv4 address of the machine requesting logon status.</param>
        /// <returns>The LogonStatus of the associated user.</returns>
        /// <param name="timeoutInMilliSecs">The number of milliseconds to wait before timing 
        /// out the request, or Timeout.Infinite to wait indefinitely.</param>
        public LogonStatus GetLogonStatus(ServerApiLicense serverAPILicense, System.Net.IPAddress serverAPIClientAddress ,int timeoutInMilliSecs)
        {
        
            return GetLogonStatus(serverAPILicense.UUID, serverAPILicense.SID, serverAPILicense.SIDInstance, 
                serverAPILicense.TerminalSID, serverAPILicense.TerminalSIDInstance, serverAPIClientAddress, timeoutInMilliSecs);
        }

        /// <summary>
        /// Synchronously request the logon status for the associated members in the elements of the 
        /// serverAPILogonInfoList parameter.
        /// </summary>
        /// <param name="serverAPILogonInfoList">An array of structures returned from a call to 
        /// MarketDataAdapter.ActivateLicense in a Server API application. Each structure in the
        /// return array has its LogonStatus member updated as response indicates. In the event
        /// timeoutInMilliSecs expires without a response all un-processed responses will
        /// be marked with the value LogonStatus.UserSpecifiedTimeoutElapsed.</param>
        /// <param name="timeoutInMilliSecs">The number of milliseconds to wait until all responses are received before timing 
        /// out the request, or Timeout.Infinite to wait indefinitely.</param>
        /// <returns>An array of LogonStatus values where each value corresponds with the ordered 
        /// array elements in the ServerAPILogonInfo[] argument, "serverAPILogonInfoList". </returns>
        public LogonStatus[] GetLogonStatus(ServerAPILogonInfo[] serverAPILogonInfoList ,int timeoutInMilliSecs)
        {

            // The result keeps the caller's order: entry i matches serverAPILogonInfoList[i],
            // whether it came from the cache or from the server.
            LogonStatus[] logonStatus = new LogonStatus[serverAPILogonInfoList.Length];

            // Sized for the worst case, then cut to the counter users that were not cached.
            ServerAPILogonInfo[] nonCachedUsers = new ServerAPILogonInfo[serverAPILogonInfoList.Length];
            int counter = 0 ;

            //Loop through ServerAPILogonInfo[] and request only for those needing remote logon status.
            foreach (ServerAPILogonInfo request in serverAPILogonInfoList)
            {
                int serverAPIuser = request.UUID;
                // The cache is keyed by UUID only, so a cached entry answers for any other
                // identity fields passed with the same UUID.
                ServerAPILogonInfo cachedUserInfo = (ServerAPILogonInfo)_SAPIUsers[serverAPIuser];
                if (cachedUserInfo == null)
                {
                    nonCachedUsers[counter] = request;
                    counter++;
                }
                else
                {
                    //set requested object's status to equal cached value.
                    request.LogonStatus = cachedUserInfo.LogonStatus;
                }

            }

            //fetch the non cached ServerAPILogonInfo Results
            Array.Resize(ref nonCachedUsers, counter);
            RequestRemoteLogonStatus(nonCachedUsers,timeoutInMilliSecs);

            //Loop through ServerAPILogonInfo[] and load into return array 
            int returnArrayOrder = 0 ;
            // Reads the LogonStatus each request now holds: the cached value, a server answer or
            // UserSpecifiedTimeoutElapsed.
            foreach (ServerAPILogonInfo request in serverAPILogonInfoList)
            {
                logonStatus[returnArrayOrder] = request.LogonStatus;
                returnArrayOrder++;
            }


            return logonStatus;        
        }
    



        /// <summary>
        /// Synchornously request the status for SAPI users in instance variable
        /// collection until all users have been serviced or the timeout occurs.
        /// </summary>
        /// <param name="sapiUsers">An array of ServerAPILogonInfo objects 
        /// which are to have the LogonStatus value set and returned. 
        /// These specify the identities of the LogonStatusObjects whose status 
        /// is to be requested.</param>
        /// <param name="timeoutInMilliSecs">The number of milliseconds to wait 
        /// until all responses are received before timing out the request, or 
        /// Timeout.Infinite to wait indefinitely.</param>
        /// <returns>An array of ServerAPILogonInfo structures, identical in form to 
        /// sapiUsers, but whose LogonStatus value is set according to the desired 
        /// results. In the event timeoutInMilliSecs expires 
        /// without a response all un-processed responses will be marked 
        /// with the value LogonStatus.UserSpecifiedTimeoutElapsed.
        /// </returns>
        protected ServerAPILogonInfo[] RequestRemoteLogonStatus(ServerAPILogonInfo[] sapiUsers, int timeoutInMilliSecs)
        {
            // Only one synchronous query can be outstanding at a time; a concurrent call clears
            // the other's pending ids.
            _SAPIUserRequestIds.Clear();
 
            //send out all of the requests first, stuffing the requestId into the hashtable .
            //Initialize SAPIUser responses to UserSpecifiedTimeoutElapsed.
            foreach (ServerAPILogonInfo sapiUser in sapiUsers)
            {                   
                // Every request is sent before any reply is awaited, so the total wait is one
                // shared timeout rather than one per user.
                int requestID = sendRemoteLogonStatusRequest(sapiUser);
                // Preset so a user with no reply before the timeout reports
                // UserSpecifiedTimeoutElapsed.
                sapiUser.LogonStatus = TerminalMonitor.LogonStatus.UserSpecifiedTimeoutElapsed;
                _SAPIUserRequestIds.Add(requestID,sapiUser);
            }
                     
            //poll the server for responses until they are all accounted for or we time out.
            long startTime = System.DateTime.Now.Ticks;

            // Exits when every request id has been answered or when one wait returns nothing.
            while (_SAPIUserRequestIds.Count > 0)
            {
                Message response = waitForRemoteLogonUpdateResponse(timeoutInMilliSecs);
                if (response != null)
                {                    
                    updateSAPIUser(response);

                    long tempTime = System.DateTime.Now.Ticks;
                    // Elapsed time in milliseconds since the last reply; for example 500 ms used
                    // of a 2000 ms budget leaves 1500 ms for the next wait.
                    long interval = (tempTime - startTime)/TimeSpan.TicksPerMillisecond;
                    // Timeout.Infinite (-1) stays infinite for the next wait.
                    if (timeoutInMilliSecs != Timeout.Infinite)
                    {
                        timeoutInMilliSecs -= (int) interval; 
                    
                        // we may have already timedout if we got a remote logon update response message
                        // continously, so let's make sure we don't give waitForRemoteLogonUpdateResponse
                        // a negative timeout.
                        if (timeoutInMilliSecs < 0)
                            timeoutInMilliSecs = 0;
                    }
 
                    startTime = tempTime;
                 }
                else
                {
                    // A null reply means the timeout ran out; clearing the ids ends the loop and
                    // leaves unanswered users at UserSpecifiedTimeoutElapsed.
                    _SAPIUserRequestIds.Clear();
                }
            }
            return sapiUsers ;
        }

        /// <summary>
        /// Update a single SAPIUser from a message.
        /// </summary>
        /// <param name="msg">Message is LogonStatusErrorMessage or LogonStatusReplyMessage</param>
        /// <returns>The SAPIUser that was updated.</returns>
        private ServerAPILogonInfo updateSAPIUser(Message msg)
        {
            ServerAPILogonInfo sapiUser;
            
            if (msg != null)
            {
                int requestId;
                RemoteLogonUpdate.UpdateStatus rluStatus;

                // Error replies carry the request id in CorrelationID, while a normal reply
                // carries it in its own RequestId field.
                if (msg is ErrorMessage ||
                    msg is ServerResponseErrorMessage)
                {
                    requestId = (int)msg.CorrelationID;

                    if (msg is ErrorMessage)
                    {
                        //
                        // Parse ErrorMessage initializes rluStatus
                        //
                        ErrorMessage errorMessage = (ErrorMessage)msg;
                        string messageStr = String.Format("Error Message: RequestID:<{0}>\tDescription<{1}>",
                            requestId, errorMessage.Error.ToString());
                        Logger.WriteLineIf(TraceLevel.Warning, messageStr);

                        int packetMisc = errorMessage.PacketMisc;
                        switch (packetMisc)
                        {
                            // This packet code is the only error treated as a server-side timeout;
                            // every other code maps to UNKOWN_ERROR.
                            case -2199:
                                rluStatus = RemoteLogonUpdate.UpdateStatus.REQUEST_TIMED_OUT;
                                break;
                            default:
                                rluStatus = RemoteLogonUpdate.UpdateStatus.UNKOWN_ERROR;
                                break;
                        }
                    }
                    else
                    {
                        //
                        // Parse ServerResponseErrorMessage initializes rluStatus
                        //
                        ServerResponseErrorMessage srErrorMessage = (ServerResponseErrorMessage)msg;
                        string messageStr = String.Format("Server Response Error: " + 
                            "RequestID: <{0}>\tServiceID<{1}>\tErrorCode<{2}>\tNodeID<{3}>",
                            requestId, srErrorMessage.ServiceId, 
                            srErrorMessage.Error, srErrorMessage.NodeID);
                        Logger.WriteLineIf(TraceLevel.Warning, messageStr);

                        // Every server response error is treated as an authorization failure
                        // whatever its error code.
                        rluStatus = RemoteLogonUpdate.UpdateStatus.REQUEST_FAILED_AUTHORIZATION;
                    }
                }
                else
                {
                    //
                    // parse the response.
                    //
                    LogonStatusReplyMessage lsrMessage =
                        (LogonStatusReplyMessage)msg;
                    // Any message that is not one of the two error types is cast directly, so an
                    // unexpected type throws InvalidCastException.
                    rluStatus = lsrMessage.Status;
                    requestId = lsrMessage.RequestId;
                }

                //
                // Create an internal update structure.
                //
                RemoteLogonUpdate rluUpdate =
                    new RemoteLogonUpdate(
                    RemoteLogonUpdate.UpdateType.REMOTE_LOGON_QUERY_RESPONSE,
                    InvalidUuid,
                    requestId,
                    rluStatus);

                sapiUser = handleRemoteLogonUpdate(rluUpdate);
            }
            else
            {
                sapiUser = null;
            }

            return sapiUser;

        }




        /// <summary>
        /// Post processing for TerminalMonitor events, turn ON "actions" in one place 
        /// rather than both response and monitors.
        /// </summary>
        protected ServerAPILogonInfo handleRemoteLogonUpdate(RemoteLogonUpdate rlogonUpdate)
        {
            // Returns null when the request id or UUID matches no tracked user; callers then raise
            // no event.
            ServerAPILogonInfo rSAPIUser = null;
            
            // Get the SAPIUser out of the container being monitored for this UUID
            // if we get an update message.
            if (rlogonUpdate.Type == RemoteLogonUpdate.UpdateType.REMOTE_LOGON_QUERY_RESPONSE)
            {
                // grab the SAPIUser associated with this response
                // and remove the correlation id pair from the hashtable.
                if ((rSAPIUser = (ServerAPILogonInfo)_SAPIUserRequestIds[rlogonUpdate.RequestId]) != null)
                {
                    _SAPIUserRequestIds.Remove(rlogonUpdate.RequestId);
                } 
                else
                {
                    // Hashtable returns null for a missing key and Remove ignores one, so an
                    // unknown id returns null without throwing.
                    rSAPIUser = (ServerAPILogonInfo)_SAPIUsersMonitorRequestIds[rlogonUpdate.RequestId];
                    _SAPIUsersMonitorRequestIds.Remove(rlogonUpdate.RequestId);
                }
            } 
            else if (rlogonUpdate.Type == RemoteLogonUpdate.UpdateType.REMOTE_LOGON_MONITOR_UPDATE )
            {
                // Monitor updates are found by UUID in the _SAPIUsers cache, not by request id.
                rSAPIUser = (ServerAPILogonInfo)_SAPIUsers[rlogonUpdate.UUID];
            }

            // Update the SAPIUser based on the message received.
            if (rSAPIUser != null)
            {
                switch (rlogonUpdate.Status)
                {
                    case RemoteLogonUpdate.UpdateStatus.USER_LOGGED_OFF :
                        rSAPIUser.LogonStatus = LogonStatus.RemoteUserLoggedOff;
                        break;
                    case RemoteLogonUpdate.UpdateStatus.USER_LOGGED_ON :
                        rSAPIUser.LogonStatus = LogonStatus.RemoteUserLoggedOn;
                        break;
                    case RemoteLogonUpdate.UpdateStatus.USER_IDENTITY_INVALID :
                        rSAPIUser.LogonStatus = LogonStatus.RemoteUserNotValid;
                        break;
                    // Timeouts and every unlisted status map to RemoteLogonQueryError.
                    case RemoteLogonUpdate.UpdateStatus.REQUEST_TIMED_OUT :
                    default :
                        rSAPIUser.LogonStatus = LogonStatus.RemoteLogonQueryError;
                        break;
                }
            }
            return rSAPIUser;
        }

        /// <summary>
        /// This method is called once it is determined that an asynchronous LogonStatus update in
        /// response to a (previously called) LogonStatusRequest has been returned from the Talrotro
        /// Server API Direcotry Service. If the CorrelationId of the last received asynchronous Logon Status
        /// Update is in the list of asynchronous Server API requests, then the request is processed.
        /// </summary>
        internal void LogonStatusReplySink(object logonStatusResponse)
        {
            //
            // We may receive either a "LogonStatusReplyMessage" or one of many 
            // "LogStatusErrorMessage" derived Logon Status update messages.
            // LogonStatusUpdateMessage corresponds specifically to member data logonStatus below.
            Message message = (Message)logonStatusResponse;

            // Looked up first, then overwritten by updateSAPIUser's result when the id is a
            // monitor request.
            ServerAPILogonInfo sapiUser = (ServerAPILogonInfo)
                 _SAPIUsersMonitorRequestIds[(int)message.CorrelationID];

            //if the response was for an outstanding asynchronous monitor request..send the event
            if (_SAPIUsersMonitorRequestIds.ContainsKey((int)message.CorrelationID))
            {
                //
                // Parse the logon update and set sapiUser.LogonUpdate
                //
                if ((sapiUser = updateSAPIUser((Message)logonStatusResponse)) != null)
                {
                    FireLogonStatusEvent(sapiUser);
                }
            }
            else
            {
                // Enqueued even when no synchronous query is waiting, so a late reply can be taken
                // by the next query's first wait.
                _responseQueue.Enqueue(logonStatusResponse);
            }

        }
        private void FireLogonStatusEvent(ServerAPILogonInfo sapiUser)
        {
            // Copy the delegate first if handlers can be removed on another thread, since the null
            // check and the call are separate reads.
            if (this.LogonStatusChangedEvent != null)
            {
                this.LogonStatusChangedEvent(sapiUser.LogonStatus, sapiUser.UUID);
            }
        }
               

        // If timeoutInMilliSecs milliseconds passes without a response, a null Message will be returned.
        private Message waitForRemoteLogonUpdateResponse(int timeoutInMilliSecs)
        {
            // Returns null when the timeout runs out without a message.
            Message response = (Message) _responseQueue.Dequeue(timeoutInMilliSecs);
            return response; 
        }

        // same as above, but used for test purposes. 
        private Message waitForRemoteLogonUpdateResponse(int timeoutInMilliSecs, bool isTesting)
        {
            RemoteLogonUpdate.UpdateStatus[] updateStatusList =
                new RemoteLogonUpdate.UpdateStatus[] {
                        RemoteLogonUpdate.UpdateStatus.USER_LOGGED_OFF,
                        RemoteLogonUpdate.UpdateStatus.USER_LOGGED_ON,
                        RemoteLogonUpdate.UpdateStatus.USER_IDENTITY_INVALID,
                        RemoteLogonUpdate.UpdateStatus.REQUEST_TIMED_OUT
                    };
            
            
            RemoteLogonUpdate.UpdateType[] updateTypeList =
                new RemoteLogonUpdate.UpdateType[] {    RemoteLogonUpdate.UpdateType.REMOTE_LOGON_MONITOR_UPDATE,
                                                            RemoteLogonUpdate.UpdateType.REMOTE_LOGON_QUERY_RESPONSE
                                                        };
 
            ServerAPILogonInfo firstSAPIUser ;
            RemoteLogonUpdate.UpdateType updateType = updateTypeList[1];
            int UUID = 0;
            int requestId = 0 ;
            RemoteLogonUpdate.UpdateStatus rluStatus = updateStatusList[0];                
 

            foreach (int listKey in _SAPIUserRequestIds.Keys)
            {
                firstSAPIUser = (ServerAPILogonInfo)_SAPIUserRequestIds[listKey];
                updateType = updateTypeList[1];
                UUID = firstSAPIUser.UUID ;
                requestId = listKey;
                rluStatus = updateStatusList[0];                
                break ;
            }
            RemoteLogonUpdate rluUpdate = new RemoteLogonUpdate(
                updateType, UUID, requestId, rluStatus);
            
            // Always returns null; the update built above is discarded.
            return null;

        }

        /// <summary>
        /// Sends remote logon status request and returns the requestId on success and -1 on failure
        /// </summary>
        /// <param name="sapiUser">The user whose logon status is requested.</param>
        /// <returns>An einteger of the request id, or -1 if sapiUser is null.</returns>
        /// <exception cref="MarketDataAdapterNotStartedException">If the MarketDataAdapter has not been started.</exception>
        protected int sendRemoteLogonStatusRequest(ServerAPILogonInfo sapiUser)
        {
            // A null user sends nothing and returns -1.
            if (sapiUser != null)
            {
                //is the Adapter started?
                if (!MarketDataAdapter.IsAdapterStarted())
                {
                    throw new MarketDataAdapterNotStartedException(
                        "You must call \"MarketDataAdapter.Startup\" before using this service.");
                }

                // create a logon status request message 
                LogonStatusRequestMessage logonStatusRequest = 
                    new LogonStatusRequestMessage(sapiUser.UUID, sapiUser.Sid,
                    sapiUser.SidInstance, sapiUser.TerminalSid, sapiUser.TerminalSidInstance, sapiUser.TerminalHostIP);
                MarketDataAdapter.SendMessage(logonStatusRequest);

                // The correlation id is the key under which the reply is matched.
                return ((int) logonStatusRequest.CorrelationID);
            }
            return -1; // on failuure
        }


        /// <summary>
        /// Starts monitoring the logon status of a single user.
        /// </summary>
        /// <returns>The LogonStatus of the requested uuid.</returns>
        public LogonStatus MonitorLogonStatus(int uuid, int sid, int sidInstance, 
            int terminalSid, int terminalSidInstance, System.Net.IPAddress serverAPIClientAddress)
        {
            ServerAPILogonInfo sapiUser;
            
            //if the cache has this UUID, return the value from the cache (no need to monitor).
            if ((sapiUser = (ServerAPILogonInfo) _SAPIUsers[uuid]) == null)
            {
                ServerAPILogonInfo[] sapiUserArray =  new ServerAPILogonInfo[1];
                
                sapiUserArray[0] = new ServerAPILogonInfo(uuid, sid, sidInstance, 
                    terminalSid, terminalSidInstance, serverAPIClientAddress);
                
                
                MonitorLogonStatus(sapiUserArray);
                
                // The request is only sent, so this is the status before any reply: the
                // ServerAPILogonInfo default.
                return (sapiUserArray[0].LogonStatus);
            }
            else  //user WAS in the cache, just return the cahced value
            {
                return sapiUser.LogonStatus;
            }
        }

        /// <summary>
        /// Requests monitoring of the Talrotro logon status for the users in possession of the uuids defined by 
        /// the parameter
        /// </summary>
        /// <param name="sapiUsersToMonitor">List of users to monitor.</param> 
        /// <returns>The current LogonStatus of each user.</returns>
        public LogonStatus[] MonitorLogonStatus(ServerAPILogonInfo[] sapiUsersToMonitor)
        {
            LogonStatus[] sapiResult = new LogonStatus[sapiUsersToMonitor.Length];
            int counter = 0 ;
            foreach (ServerAPILogonInfo sapiUser in sapiUsersToMonitor)
            {
                //if sapiUser is in cache, skip it.
                if (_SAPIUsers[sapiUser.UUID] == null)
                {
                    int requestId = sendMonitorLogonStatusRequest(sapiUser);
                    // Add throws if the correlation id is already present.
                    _SAPIUsersMonitorRequestIds.Add(requestId, sapiUser);
                }
                // Returns the status each object holds now; replies arrive later through
                // LogonStatusChangedEvent.
                sapiResult[counter] = sapiUser.LogonStatus;
                counter++;  

            }
            return sapiResult;
        }

        /// <summary>
        /// Stops monitoring a logon status.
        /// </summary>
        /// <param name="uuid">The UUID of the user to stop monitoring.</param>
        /// <returns>True if the UUID was monitored, or false otherwise.</returns>
        public bool StopMonitorLogonStatus(int uuid)
        {

            int[] uuidArray = new int[1];
            uuidArray[0] = uuid;
            bool[] bAnswer = StopMonitorLogonStatus(uuidArray);
            return bAnswer[0];

        }

        /// <summary>
        /// Stops monitoring a list of UUIDs
        /// </summary>
        /// <param name="uuidList">An array of UUIDs of users to stop monitoring.</param>
        /// <returns>True for each array entry if the UUID was monitored, or False for each 
        /// entry otherwise.</returns>
        public bool[] StopMonitorLogonStatus(int[] uuidList)
        {
            bool[] removeStatus = new bool[uuidList.Length];
            
            int counter = 0 ;
            //attempt to remove each.
            foreach (int uuid in uuidList)
            {
                // Removes only from the _SAPIUsers cache; pending entries in
                // _SAPIUsersMonitorRequestIds are left in place.
                if (_SAPIUsers[uuid] != (null))
                {
                    removeStatus[counter] = true ;
                    _SAPIUsers.Remove(uuid);
                }
                else
                {
                    removeStatus[counter] = false ;
                }
                counter++;
            }

            return removeStatus;
        }

        /// <summary>
        /// Stops monitoring a list of ServerAPILogonInfos
        /// </summary>
        /// <param name="sapiUsers">An array of users to stop monitoring.</param>
        /// <returns>True for each array if the ServeraPILogonInfo was monitored, or False if it wasn't</returns>
        public bool[] StopMonitorLogonStatus(ServerAPILogonInfo[] sapiUsers)
        {
            int[] sapiUserId = new int[sapiUsers.Length];
            int counter = 0 ;
            foreach (ServerAPILogonInfo sapiUser in sapiUsers)
            {
                sapiUserId[counter] = sapiUser.UUID;
                counter++;
            }
            return StopMonitorLogonStatus(sapiUserId);
       }
        private int sendMonitorLogonStatusRequest(ServerAPILogonInfo sapiUser)
        {
            return sendRemoteLogonStatusRequest(sapiUser);
        }

        [SecurityPermission(SecurityAction.Assert, ControlThread=true)]
        public void Dispose()
        {
            // The same lock as DetermineLoggedOnUuid, so a thread in mid-update holds up Dispose
            // until it finishes.
            lock (_instanceLock)
            {
                // A null event marks an object already disposed, so a second Dispose call does
                // nothing.
                if (_eventTerminate == null)
                {
                    return;
                }
            
                if (_thread != null)
                {
                    _eventTerminate.Set();
                    // Waits up to 3 seconds for the loop to see the event, then aborts the thread;
                    // the ControlThread assert above makes the abort allowed.
                    if (_thread.Join(3000) == false)
                    {
                        //
                        // We waited too long to let background thread terminate
                        // normally, just kill it.
                        //
                        _thread.Abort();
                    }
                    _thread = null;
                }
                
                // The thread is stopped or aborted by now, so closing the handle cannot race its
                // WaitAny.
                _eventTerminate.Close();
                //
                // prevent future use of _eventTerminate..
                //
                _eventTerminate = null;
            }
        }

        [DllImport("advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue")]
        static extern int RegNotifyChangeKeyValue(IntPtr hKey,
                                                  bool bWatchSubtree,
                                                  RegChangeNotifyFilter dwNotifyFilter,
                                                  IntPtr hEvent,
                                                  bool fAsynchronous);
        /// <summary>
        /// Bit values handed to RegNotifyChangeKeyValue as dwNotifyFilter; they are combined with
        /// |.
        /// </summary>
        [Flags]
        private enum RegChangeNotifyFilter
        {
            Key = 1,
            Attribute = 2,
            Value = 4,
            Security = 8
        }

        /// <summary>
        /// Any exception other than InvalidOperationException is not caught and reaches the caller.
        /// </summary>
        private bool IsWintrvRunning()
        {
            Process [] processes = null;

            lock (_instanceLock)
            {
                try
                {
                    processes = 
                        Process.GetProcessesByName(TerminalProcessName);
                }
                catch (InvalidOperationException)
                {
                    //
                    // because we are taking two seporate snapshots
                    // IsWintrvRunning and QueryUserData, it is possible
                    // that the process went away after successful IsWintrvRunning...
                    //
                    
                }
            }

            // A failed lookup counts as not running.
            if ((processes == null) ||
                (processes.Length == 0))
            {
                return false;
            }
            return true;
        }

        private void DetermineLoggedOnUuid()
        {
            // Serializes readers of _logonStatus and _loggedOnUuid between the polling thread and
            // public callers.
            lock (_instanceLock)
            {
                LogonStatus oldStatus = _logonStatus;

                using (IRegistryKey wintrvUserInfo = new TalrotroRegistryKey<HKeyLocalMachine>(
                    REG_WINTRV_USERINFO, false))
                {
                    // A missing key means no terminal user info, so the status is LoggedOff.
                    if (wintrvUserInfo.Key == null)
                    {
                        _logonStatus = LogonStatus.LoggedOff;
                    }
                    else
                    {
                        // A missing or non-numeric value becomes InvalidUuid through
                        // TryConvertInt64.
                        _loggedOnUuid = TryConvertInt64((string)
                            wintrvUserInfo.Key.GetValue(REG_UUID));
                        if (_loggedOnUuid == InvalidUuid)
                        {
                            _logonStatus = LogonStatus.LoggedOff;
                        }
                        else
                        {
                            // A UUID is not enough: the terminal process must also be running to
                            // count as LoggedOn.
                            if (IsWintrvRunning())
                            {
                                _logonStatus = LogonStatus.LoggedOn;
                            }
                            else
                            {
                                _logonStatus = LogonStatus.LoggedOff;
                            }
                        }
                    }
                
                } 
                // Raised only on a status change, and while the lock is held, so a handler that
                // waits on another thread calling back into the monitor can deadlock.
                if ((LogonStatusChangedEvent != null) &&
                    (oldStatus != _logonStatus))
                {
                    LogonStatusChangedEvent(_logonStatus, _loggedOnUuid);
                }
            }
        }

        private void ThreadLoop()
        {
            AutoResetEvent eventRegistryChanged = new AutoResetEvent(false);
            WaitHandle[] handles = null;
            // A zero-millisecond check, so termination is seen at the top of each pass.
            while (!_eventTerminate.WaitOne(0,true))
            {
                try
                {
                    // The key is reopened every pass; an asynchronous registry notification stays
                    // armed only while its key handle is open.
                    using (IRegistryKey wintrvUserInfo = new TalrotroRegistryKey<HKeyLocalMachine>(
                        REG_WINTRV_USERINFO, false))
                    {
                        int result;
                        if (wintrvUserInfo != null)
                        {
                            if (_unmanagedCodePermitted)
                            {
                                try
                                {                            
                                    IntPtr registryHandle =
                                        GetRegistryHandle(wintrvUserInfo.Key);

                                    // Arms a one-shot notification for changes to the key, its
                                    // subtree, its attributes or its values; it has to be re-armed
                                    // on each pass.
                                    result = RegNotifyChangeKeyValue(
                                        registryHandle,
                                        true,   // Subkeys
                                        RegChangeNotifyFilter.Key |
                                            RegChangeNotifyFilter.Attribute |
                                            RegChangeNotifyFilter.Value,
                                        eventRegistryChanged.SafeWaitHandle.DangerousGetHandle(),
                                        true);   
                                }
                                catch (Exception)
                                {
                                    //
                                    // We've seen that unmanaged native code
                                    // calls do not always succeed even when
                                    // the necessary assert statements have
                                    // been executed.
                                    //
                                    result = -1;
                                }
                            }
                            else
                            {
                                // Without unmanaged code rights, 0 still adds the registry event
                                // to the wait set, but nothing ever signals it, so only the poll
                                // interval applies.
                                result = 0;
                            }

                            if (result == 0)
                            {
                                handles = new WaitHandle[] 
                                    {   _eventTerminate, 
                                        eventRegistryChanged };
                            }
                            else
                            {
                                
                                // Falls back to plain polling when arming the notification failed.
                                handles = new WaitHandle[] {_eventTerminate};
                            }
                        }
                        else
                        {
                            handles = new WaitHandle[] {_eventTerminate};
                        }

                        // Index 0 is termination and index 1 is the registry change; a timeout
                        // after 30 seconds also triggers a re-check.
                        int waitResult = WaitHandle.WaitAny(handles, 
                            _waitInterval, true);
                        if (waitResult == 0)
                        {
                            break;
                        }
                        else if ((waitResult == WaitHandle.WaitTimeout) ||
                             (waitResult == 1)) 
                        {
                            DetermineLoggedOnUuid();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the thread for good; after that the status is only
                    // refreshed by GetLogonStatus calls.
                    break;
                }
            }
            eventRegistryChanged.Close();
        }

        private static long TryConvertInt64(string val)
        {
            try
            {
                // Convert.ToInt64 returns 0 for a null string, so a missing UUID value gives 0,
                // not InvalidUuid.
                return Convert.ToInt64(val);
            }
            catch
            {
                // A value that fails to convert becomes InvalidUuid, which reads as logged off.
                return (long)InvalidUuid;
            }
        }

        private static void CheckRegistryReadPermission()
        {
            try
            {
                PermissionSet permReg =
                    new PermissionSet(PermissionState.None);
                permReg.AddPermission(new RegistryPermission(
                    RegistryPermissionAccess.Read,
                        REG_WINTRV_USERINFO));
                permReg.Demand();
            }
            catch (SecurityException sex)
            {
                throw new ApplicationException(
                    "TerminalMonitor requires RegistryRead permission on User Info", sex);
            }
        }

        private static void CheckThreadControlPermission()
        {
            try
            {
                PermissionSet permReg =
                    new PermissionSet(PermissionState.None);
                permReg.AddPermission(new SecurityPermission(
                    SecurityPermissionFlag.ControlThread));
                permReg.Demand();
            }
            catch (SecurityException sex)
            {
                throw new ApplicationException(
                    "TerminalMonitor requires ThreadControl permission.", sex);
            }
        }

        private static bool IsUnmanagedCodePermitted()
        {
            try
            {
                PermissionSet permReg =
                    new PermissionSet(PermissionState.None);
                permReg.AddPermission(new SecurityPermission(
                    SecurityPermissionFlag.UnmanagedCode));
                // Reflection member access is required because GetRegistryHandle reads a
                // non-public RegistryKey field.
                permReg.AddPermission(new ReflectionPermission(
                    ReflectionPermissionFlag.MemberAccess));
                permReg.Demand();
                return true;
            }
            catch (SecurityException)
            {
                return false;
            }
        }

        private static IntPtr GetRegistryHandle(Microsoft.Win32.RegistryKey registryKey)
        {
            Type type = registryKey.GetType();
            System.Reflection.FieldInfo fieldInfo =
                type.GetField("hkey",
                System.Reflection.BindingFlags.NonPublic |
               System.Reflection.BindingFlags.Instance );

            IntPtr handle = (IntPtr)fieldInfo.GetValue(registryKey);
            
            return (handle);
        }


    }

    }
