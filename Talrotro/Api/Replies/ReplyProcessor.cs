namespace Talrotro.Api.Replies
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Net;
    using System.Threading;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Specialized;
    using Talrotro.PriroRa.Util;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;
    using Talrotro.Api.DataTypes.MetaData;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.Replies.RulesEngine;
    using Talrotro.Api.Requests;
    using Talrotro.Api.Requests.Server;

    internal class ReplyProcessor
    {
        private bool TzaTimerStopped
        {
            get
            {
                lock (this._TzaTimerLock)
                {
                    return this._fTzaTimerStopped;
                }
            }

            set
            {
                lock (this._TzaTimerLock)
                {
                    this._fTzaTimerStopped = value;
                }
            }
        }

        public static int _InvalidTzaValue = -1;
        private int _tza = ReplyProcessor._InvalidTzaValue;
        private object _TzaTimerLock = new object();
        private bool _fTzaTimerStopped = true;

        private enum ReplyProcessorStateEnum
        {
            WaitingForTimezoneAdjustment = 0,
            ProcessingMessages = 1,
            Quit = 2
        };

        // delegate declaration
        internal delegate void ReplyProcessorStatusDelegate(int TimezoneArrived);
        internal delegate void VersionReceivedDelegate(bool bAppInfoRequired);
        internal delegate void ApplicationIdReceivedDelegate(ApplicationInfoReplyMessage appInfoReply);

        Hashtable _responseWaitMap = new Hashtable();

        private ReplyProcessor()
        {
        }

          private void TzaCacheDisposeItems(Message msg)
          {
              // release the message.
              ConnectionManager.ReleaseMessage(msg);
          }

        public ReplyProcessor(
                            IConnectionManager      connManager,
                            ReplyMapper             replyMapper,
                            Talrotro.Api.Requests.RequestMapper       requestMapper,
                            Talrotro.Api.DataTypes.MetaData.FieldTable fieldTable,
                            Talrotro.Api.Replies.RulesEngine.RTTransformer rtTransformer,
                            Talrotro.Api.Replies.RulesEngine.IntradayTransformer tseriesTransformer,
                            Talrotro.Api.Replies.RulesEngine.CCExtracter ccExtracter,
                            Talrotro.Api.Replies.RulesEngine.InterdayTransformer historyTransformer,
                            ReplyProcessorStatusDelegate    callback,
                            VersionReceivedDelegate         vrdCallback,
                            ApplicationIdReceivedDelegate   airdCallback,
                            MarketDataAdapter mda
                            )
        {
            this._ReplyProcessorState = ReplyProcessor.ReplyProcessorStateEnum.WaitingForTimezoneAdjustment;
            this._ReplyProcessorStateSynchObj = new Object();
            this._tza = _InvalidTzaValue;
            this._ReplyProcessorStatusDelegate = callback;
            this._VersionReceivedDelegate = vrdCallback;
            this._ApplicationIdReceivedDelegate = airdCallback;
            // Messages that arrive before the time-zone offset are held here, up to 16384 of them.
            // Items are released to the pool when they are disposed.
            this._TzaCache = new BlockingQueue<Message>(
                                REPLYPROCESSOR_MAXTZACACHECOUNT,
                                new BlockingQueue<Message>.DisposeItem(this.TzaCacheDisposeItems));
            this._fieldTable = fieldTable;
            this._replyMapper = replyMapper;
            this._requestMapper = requestMapper;
            this._connManager = connManager;
            this._rtTransformer = rtTransformer;
            this._tseriesTransformer = tseriesTransformer;
            this._ccExtracter = ccExtracter;
            this._historyTransformer = historyTransformer;
            this._thread = new Thread( new ThreadStart (this.Run));
            this._thread.IsBackground = true;
            // The timer is created disarmed. Run arms it only while the processor is waiting for
            // the time-zone offset.
            this._TzaTimer = new Timer(
                            new TimerCallback(this.TzaTimerCallback),
                            this,
                            -1,         // Initially in disabled state.
                            -1          // No Periodic signalling.
                            );
            this._hashLatestRTSecurities = new HybridDictionary ();
            this._deltaSyncSnapshotSecurities = new HybridDictionary ();
            this._usingTimerSync = false;
            this._tempTimerSync = false;
            this._deltaSyncSnapshotMode = false;
            this._marketDataAdapter = mda;
        }

        public ThreadPriority Priority
        {
            get
            {
                return this._thread.Priority;
            }
            set
            {
               this._thread.Priority =  value;
            }
        }

        public bool UsingTimerSync
        {
            get { return _usingTimerSync; }
            // Setting this also overwrites the saved setting and the transformer's delta caching,
            // so the three always agree after an explicit set.
            set { _rtTransformer.CacheDeltaUpdates = _tempTimerSync = _usingTimerSync = value; }
        }

        public bool DeltaSyncSnapshotMode
        {
            get { return _deltaSyncSnapshotMode; }
            set { _deltaSyncSnapshotMode = value; }
        }

        //
        // FireStatusEvent: To indicate to the application that Timezone Adjustment has arrived or
        //                  Timezone Adjustment is not arriving.
        //
        void FireStatusEvent(int TimezoneArrived)
        {
            try
            {
                // Exceptions from the status callback are swallowed so that a faulty handler
                // cannot stop message processing.
                _ReplyProcessorStatusDelegate(TimezoneArrived);
            }
            catch (Exception)
            {
            }
        }

        private void SerializeExceptionToXml(Exception e, XmlTextWriter writer)
        {
            try
            {
                writer.WriteStartElement("Exception");
                writer.WriteAttributeString("type", e.GetType().FullName);

                if (e.Message != null && e.Message.Length > 0)
                {
                    writer.WriteStartElement("Message");
                    writer.WriteCData(e.Message);
                    writer.WriteEndElement();
                }

                if (e.StackTrace != null && e.StackTrace.Length > 0)
                {
                    writer.WriteStartElement("StackTrace");
                    writer.WriteCData(e.StackTrace);
                    writer.WriteEndElement();
                }

                // Inner exceptions are written as nested Exception elements, so the whole chain
                // appears in the output.
                if (e.InnerException != null)
                {
                    this.SerializeExceptionToXml(e.InnerException, writer);
                }

                writer.WriteEndElement();
            }
            catch
            {
                // SerializeExceptionToXml failed.
            }
        }

        public void Start()
        {
            _thread.Start();
        }

        //
        //  Exit: To be called when we want to free ReplyProcessor during session termination.
        //
        public void Exit()
        {
             // Quit is set before the queues shut down, so the loop stops on its next state check.
             SetReplyProcessorState(ReplyProcessor.ReplyProcessorStateEnum.Quit,false);
             // Shutdown both transport's queue
             _connManager.ShutdownQueues();
            // Shutdown BlockingQueueu
            _TzaCache.Dispose();
        }

        public void Join(
            int timeout)
        {
            // If the thread does not end within the timeout, it is aborted. The abort reaches
            // Run's handlers, which log it and exit.
            if (!_thread.Join(timeout))
            {
                // The thread did not respond, abort the thread.
                //   If we cannot tell, be safe and abort the thread.
                _thread.Abort();
            }
        }

        public WaitHandle RegisterWaitForResponse(
          Message request)
        {
            object correlationID = request.CorrelationID;

            //
            // Locking is needed otherwise there is a race condition
            //  between ProcessReply and ReleaseMessage, where the response might
            //  get deleted before the application gets a chance to process
            //  response
            //
            lock (this._responseWaitMap)
            {
                // The map value is a two-slot array: the wait handle, then the response, which
                // stays null until SignalResponse fills it. Registering the same correlation id
                // twice returns the existing handle.
                object[] data = this._responseWaitMap[correlationID] as object[];

                if (data != null)
                {
                    // Return the handle for an already registered request
                    return (WaitHandle) data[0];
                }

                ManualResetEvent ev = new ManualResetEvent(false);

                this._responseWaitMap.Add(
                    correlationID,
                    new object[2] {ev, null});

                return ev;
            }
        }

        public void UnRegisterWaitForResponse(
            Message request)
        {
            object correlationID = request.CorrelationID;

            //
            // Locking May be needed otherwise there is a race condition
            // between ProcessReply and ReleaseMessage, where the response might
            // get deleted before the application gets a chance to process
            // response (?)
            //

            lock (this._responseWaitMap)
            {
                object[] data = this._responseWaitMap[correlationID] as object[];

                if (data == null)
                {
                    return;
                }

                ((ManualResetEvent) data[0]).Close();
                this._responseWaitMap.Remove (correlationID);
            }

        }

        public Message GetServerResponse(
            Message request)
        {
            object correlationID = request.CorrelationID;

            lock (this._responseWaitMap)
            {
                object[] data = this._responseWaitMap[correlationID] as object[];

                // This throws if the entry was never registered or the response has not arrived
                // yet. Callers should wait on the handle first.
                if (data == null || data[1] == null)
                {
                    throw new Exception("No entry or response for request");
                }

                return (Message) data[1];
            }
        }

        private void SignalResponse(
            Message response)
        {
            object correlationID = response.CorrelationID;
            try
            {
              lock (this._responseWaitMap)
              {
                    object[] data = this._responseWaitMap[correlationID]
                                    as object[];
                    // Only the first response for a correlation id is stored and signalled.
                    // Replies that nobody registered for are dropped.
                    if (data != null && data[1] == null)
                    {
                        data[1] = response;
                        ((ManualResetEvent) data[0]).Set();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineIf(
                    TraceLevel.Info,
                    string.Format("Exception caught in SignalResponse: {0}",
                                  ex.ToString()));
            }

            // otherwise, no one is listening for this thing
        }

        private Thread _thread;
        private ReplyMapper _replyMapper;
        private Talrotro.Api.Requests.RequestMapper _requestMapper;
        private IConnectionManager _connManager = null;
        private Talrotro.Api.DataTypes.MetaData.FieldTable _fieldTable = null;
        private Talrotro.Api.Replies.RulesEngine.RTTransformer _rtTransformer = null;
        private Talrotro.Api.Replies.RulesEngine.IntradayTransformer _tseriesTransformer = null;
        private Talrotro.Api.Replies.RulesEngine.CCExtracter _ccExtracter = null;
        private Talrotro.Api.Replies.RulesEngine.InterdayTransformer _historyTransformer = null;

        //Dictionary to cache MSG_CLIENTBOUND_TIMEZONERS comming before the TimeZone Adjustment
        private BlockingQueue<Message> _TzaCache = null;
        private Timer _TzaTimer;
        const int REPLYPROCESSOR_MAXTZACACHECOUNT = 16384;    // Maximum number of entries in the TzaCache
        const int REPLYPROCESSOR_MAXTZAWAITMSECS = 60000;   // Maximum number of msecs to wait for Timezone adjustment (1 Min)
        //Dictionary to cache latest real time securities and fields updates
        HybridDictionary _hashLatestRTSecurities = null;
        HybridDictionary _deltaSyncSnapshotSecurities = null;

        bool _usingTimerSync = false;
        bool _tempTimerSync = false;
        object _lockHashLatestRT = new Object();

        bool _deltaSyncSnapshotMode = false;

        // We will need this guy for pumping Fundamental Data messages
        MarketDataAdapter _marketDataAdapter = null;

        // Current State of the ReplyProcessor Object.
        volatile ReplyProcessorStateEnum _ReplyProcessorState;
        // Lock to protect state
        Object _ReplyProcessorStateSynchObj;

        public ReplyProcessorStatusDelegate _ReplyProcessorStatusDelegate;
        public VersionReceivedDelegate _VersionReceivedDelegate;
        public ApplicationIdReceivedDelegate _ApplicationIdReceivedDelegate;

        public void ConstructAndFireLastTick()
        {
            MarketReply lastTick = _rtTransformer.GetSecurityCache();
            // The whole batch is built and delivered under the cache lock, so
            // AddPairToHashLastestRTCache cannot add fields while they are being read and cleared.
            lock (this._lockHashLatestRT)
            {
                // First of all, go thru each of the securities in the hashtable.
                //    If this security has some subscribers, then we will fire the cached
                //    real time information event.
                //    Otherwise, we will get this cached data when someone subscribe
                //    to it again, in the PlugInCachedRT() method.

                foreach (DictionaryEntry de in _hashLatestRTSecurities)
                {
                    Talrotro.Api.Replies.Server.TickReply tr = new Talrotro.Api.Replies.Server.TickReply(0);

                    // First get the stock
                    Security sec = (Security) de.Key;

                    // Second get the fields in this stock.
                    HybridDictionary fields = (HybridDictionary) de.Value;
                    foreach (DictionaryEntry fe in fields)
                    {
                        // Third go thru each field and fill in the TickReply to send it back to the client.
                        Field fld = (Field) fe.Value;
                        // Values come from the transformer's security cache, which holds the
                        // latest values, not the intermediate updates. Each security becomes its
                        // own reply.
                        DataPointsCollection dpc = lastTick.GetValue (sec, fld);
                        tr.SetValue (
                            sec,
                            fld,
                            dpc);
                    }

                    // Fourth clear out the field.
                    fields.Clear ();
                    fields = null;

                    // Fifth, get the real time data subscribers from this security.
                    // Get the Monitor ID.

                    long monId = this._replyMapper.GetMonId(sec);
                    Hashtable subscribers = this._replyMapper.GetClientRequestSubscribers(monId);

                    // Sixth, if this security has some subscribers, fire the event with the TickReply.
                    if (subscribers != null)
                    {
                        foreach (DictionaryEntry subscriber in subscribers)
                        {
                            RequestContainer rContainer = (RequestContainer) subscriber.Value;
                            rContainer.ProcessReplyToClient( (MarketReply) tr );
                        }
                    }
                } // foreach (DictionaryEntry de in _hashLatestRTSecurities)

                // The cache is emptied whether or not anyone was subscribed, so updates for
                // securities with no subscribers are discarded.
                _hashLatestRTSecurities.Clear ();
            }
        }

        public void AddPairToHashLastestRTCache(HybridDictionary updatedSecuritiesAndFields)
        {
            // The same update can go into both caches. The snapshot cache is never cleared in this
            // class.
            if(_deltaSyncSnapshotMode)
            {
                AddPairToHashLastestRTCache(updatedSecuritiesAndFields, this._deltaSyncSnapshotSecurities);
            }
            if (_usingTimerSync)
            {
                AddPairToHashLastestRTCache(updatedSecuritiesAndFields, this._hashLatestRTSecurities);
            }
        }

        public void AddPairToHashLastestRTCache(HybridDictionary updatedSecuritiesAndFields, HybridDictionary cachedUpdatedSecuritiesAndFields)
        {
            lock (this._lockHashLatestRT)
            {

                foreach (DictionaryEntry de in updatedSecuritiesAndFields)
                {
                    HybridDictionary updatedFields = (HybridDictionary) de.Value;

                    Security sec = (Security) de.Key;

                    // Locate the field by the Security table already in the hash
                    HybridDictionary cachedUpdatedFields = (HybridDictionary) cachedUpdatedSecuritiesAndFields[sec];

                    if (cachedUpdatedFields == null)
                    {
                        // If there is no field being update to this security yet,
                        // Then update this hash pair.
                        cachedUpdatedFields = new HybridDictionary ();
                        cachedUpdatedSecuritiesAndFields[sec] = cachedUpdatedFields;
                    }

                    // Fields are keyed by themselves, so repeated updates to one field collapse
                    // into a single entry until the next flush.
                    foreach (DictionaryEntry fe in updatedFields)
                    {
                        Talrotro.Api.DataTypes.Field fld = (Talrotro.Api.DataTypes.Field) fe.Value;
                        cachedUpdatedFields[fld] = fld;
                    }
                } // foreach (DictionaryEntry de in updatedSecuritiesAndFields)
            }
        }

        public HybridDictionary DeltaSyncSnapshotSecurities
        {
            get { return _deltaSyncSnapshotSecurities; }
        }

        void Run()
        {
            bool fTimezoneRepliesStarted = false;
            try
            {
                // Start a timer for Timezone Adjustment.
                if (GetReplyProcessorState() == ReplyProcessor.ReplyProcessorStateEnum.WaitingForTimezoneAdjustment)
                {
                    // One-shot timer: if no time-zone reply arrives within 60000 ms, the callback
                    // reports status 1 and forces ProcessingMessages.
                    _TzaTimer.Change(REPLYPROCESSOR_MAXTZAWAITMSECS, 0);
                }

                // Timer has been started, hence not stopped.
                // There is a race condition that might prevent state update to WaitingForTimezoneAdjustment,
                //      which we do not care as far as readiness of state captured by this flag is concerned,
                //      since it is possible that timer callback was called but ReplyProcessor instance was not
                //      informed the state change atomically.
                TzaTimerStopped = false;

                while (GetReplyProcessorState() != ReplyProcessor.ReplyProcessorStateEnum.Quit)
                {
                    if (Logger.Level >= TraceLevel.Verbose)
                    {
                        Logger.WriteLine("ReplyProcessor waiting for clientbound message.");
                    }

                    Message                 msg;
                    msg = _connManager.Dequeue();

                    // KLUDGE - Changing thread priority dynamically isn't working in the CLR.
                    //    Therefore, we guestimate as threshold for dynamically boosting
                    //    priority.
                    if (_connManager.ClientBoundQueueCount >= 24 && !MarketDataAdapter.DisableTickOptimization && !_requestMapper.IsTickStreamMode)
                    {
                        // The flag guards only the one-time save of the caller's setting. It has
                        // nothing to do with time-zone replies, despite its name.
                        if (!fTimezoneRepliesStarted)
                        {
                            this._tempTimerSync = UsingTimerSync;
                            fTimezoneRepliesStarted = true;
                        }

                        this._rtTransformer.CacheDeltaUpdates = true;
                        this._usingTimerSync = true;

                        // Force the thread priority to be highest
                        if (this._thread.Priority != ThreadPriority.Highest)
                            this._thread.Priority = ThreadPriority.Highest;
                    }

                    // This message can be null if parser has read/assembled only partial message
                    if (null != msg)
                    {
                        // State is checked again after the dequeue, because Exit may have run
                        // while Dequeue was blocked. The message is released so it is not lost
                        // from the pool.
                        if (GetReplyProcessorState() == ReplyProcessor.ReplyProcessorStateEnum.Quit)
                        {
                            // Release the message
                            ConnectionManager.ReleaseMessage(msg);
                            break;
                        }

                         try
                         {
                            if (Logger.Level >= TraceLevel.Verbose)
                            {
                                /* For verbose mode, show message-id, msg-type also */
                                Logger.WriteLine("ReplyProcessor has dequeued clientbound message. Id: " +
                                    msg.CorrelationID + ", Type: " + msg.GetType ());
                            }

                             bool fReleaseMsgToPool = false;
                             ProcessMsg(msg, ref fReleaseMsgToPool);
                             if (fReleaseMsgToPool == true)
                             {
                                 // Release the message
                                 ConnectionManager.ReleaseMessage(msg);
                             }

                             // KLUDGE: If the queue ever gets to sufficiently small, reduce thread priority to normal
                             //  and construct the last tick.
                             if (_connManager.ClientBoundQueueCount <= 1 && _usingTimerSync
                                && !MarketDataAdapter.DisableTickOptimization && !_requestMapper.IsTickStreamMode)
                             {
                                 UsingTimerSync = _tempTimerSync;

                                 // Only fire the LastTick instead of any updates on the way in.
                                 // If we are still continuously receiving messages from the wire.
                                 if (!_tempTimerSync)
                                 {
                                     ConstructAndFireLastTick ();
                                 }

                                 this._thread.Priority = ThreadPriority.Normal;
                             }
                         }
                         catch(Exception ex)
                         {
                             Exception         pe = this.GenerateReplyProcessingException (msg, ex);
                             // we just ignore this exception and try next reply
                             // message
                             // ProcessReply sends response to the waiting
                             //  requester if it is a response

                             try
                             {
                                 Logger.WriteLineIf( TraceLevel.Error, pe.Message);
                             }
                             catch
                             {
                             }

                             // Ordinary processing failures are logged and the loop moves on to
                             // the next message. A thread abort is rethrown, wrapped, so it leaves
                             // the loop and is logged by the outer handler.
                             if (ex is ThreadAbortException)
                             {
                                 throw pe;
                             }
                         }
                    }
                }

                // Disarms the timer so the callback cannot fire after the loop has ended.
                _TzaTimer.Change(-1, -1);

                if (Logger.Level >= TraceLevel.Info)
                {
                    Logger.WriteLine("ReplyProcessor Exits.");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineIf(
                    TraceLevel.Info,
                    string.Format (
                        "Exception - ReplyProcessor exits: {0}",
                        ex.ToString ()));
            }
        }

        private Exception GenerateReplyProcessingException (
            Message    msg,
            Exception  e)
        {
            StringWriter    str = null;
            XmlTextWriter   writer = null;

            try
            {
                str = new StringWriter ();
                writer = new XmlTextWriter (str);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 3;
                writer.IndentChar = ' ';
                writer.WriteStartElement ("ProcessReplyError");

                this.SerializeExceptionToXml (e, writer);

                // The error report contains the exception, the raw reply and, when one is mapped,
                // the server request. If building it fails, only the exception text is kept.
                msg.SerializeToXml (writer, "ServerReply");
                Talrotro.Api.Requests.Server.ServerRequest     sRequest
                        = this._replyMapper.LookupServerRequest(
                            msg.CorrelationID);
                if (sRequest != null)
                {
                    sRequest.SerializeToXml (writer);
                }

                writer.WriteEndElement ();
                writer.Flush ();

                return new ProcessReplyException (str.ToString ());
            }
            catch
            {
                return new ProcessReplyException (e.ToString ());
            }
            finally
            {
                if (writer != null)
                    writer.Close ();
                if (str != null)
                    str.Close ();
            }
        }

        //
        // Talrotro.Api.Replies.ReplyProcessor.ProcessMsg private helper: To process server response.
        //
        // Note that responses that correspond to API messages with mon-ids will
        // be taken care of immediately.  Responses for other requests will be internalized and delivered to the
        // originators of those requests via the event mechanism.
        //
        private void ProcessMsg(Message msg, ref bool fReleaseMsgToPool)
        {
            // By default the message stays owned by whoever consumed it. Only the tick branches
            // set this flag, asking the caller to return the message to the pool.
            fReleaseMsgToPool = false;

            if (msg is VersionReplyMessage)
            {
                try
                {
                    this._VersionReceivedDelegate(((VersionReplyMessage) msg).IsApplicationInfoRequired);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineIf(
                        TraceLevel.Error,
                        "Unable to fire Version Received Delegate: {0}" + ex.ToString());
                }

                return;
            }
            else if (msg is ApplicationInfoReplyMessage)
            {
                try
                {
                    this._ApplicationIdReceivedDelegate((ApplicationInfoReplyMessage) msg);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineIf(
                        TraceLevel.Error,
                        "Unable to fire Version Received Delegate: {0}" + ex.ToString());
                }

                return;
            }
            else if (msg is LogonStatusReplyMessage)
            {
                TerminalMonitor tM = TerminalMonitor.Instance;
                tM.LogonStatusReplySink((LogonStatusReplyMessage)msg);
                return;
            }
            else if (msg is Talrotro.PriroRa.BBCommProtocol.ErrorMessage
                     || msg is Talrotro.PriroRa.BBCommProtocol.ServerResponseErrorMessage
                    )
            {
                // process all error and response messages.
                ProcessReply (msg, ref fReleaseMsgToPool);
                return;
            }
            else if (GetReplyProcessorState() == ReplyProcessor.ReplyProcessorStateEnum.ProcessingMessages)
            {
                // This is not an error message and client is already processing
                // message and did not try to flush Tza Cache and change it state.
                if (!(msg is TimezoneReplyMessage))
                {
                    // Message is not the Timezone Message
                    //   and client is already processing messages
                    //   So, just pass this message to the client

                    ProcessReply(msg, ref fReleaseMsgToPool);
                    return;
                }
                else
                {
                    // Message is the Timezone Message
                    //   and client is already processing messages

                    int newValue= ((TimezoneReplyMessage)msg).SecondsFromNYCMidnight;

                    if (newValue != int.MinValue)
                    {
                        this.SetTimezoneAdjustment(newValue);

                        if (!TzaTimerStopped)
                        {
                            //   we need to inform the client that we have received
                            //   timezone adjustment
                            //   However, if the timer has already fired,
                            //   then the application has canceled its operation
                            //   and has moved on.  We don't do that again.
                            FireStatusEvent(0);
                        }
                        else
                        {
                            FireStatusEvent(2);
                        }

                        return;
                    }

                    // this is an invalid message ( newly arrived timezone adjust
                    // arguments are out of range
                    // the timezone track would drop the timezone update.
                }
            }
            else if (msg is TimezoneReplyMessage)
            {
                // Need to fire the event for the messages that we received while
                // waiting for Timezone adjustment and then change the state and
                // then this message because it is the Timezone adjustment message.
                int newValue= ((TimezoneReplyMessage)msg).SecondsFromNYCMidnight;

                if (newValue != int.MinValue)
                {
                    this.SetTimezoneAdjustment(newValue);
                    // The offset is set before the state change, so cached messages replayed
                    // during the flush are transformed with the new offset.
                    this.SetReplyProcessorState(
                        ReplyProcessor.ReplyProcessorStateEnum.ProcessingMessages, false);

                    if (!TzaTimerStopped)
                    {
                        //   we need to inform the client that we have received
                        //   timezone adjustment
                        //   However, if the timer has already fired,
                        //   then the application has canceled its operation
                        //   and has moved on.  We don't do that again.
                        FireStatusEvent(0);
                    }
                    else
                    {
                        FireStatusEvent(2);
                    }

                    return;
                }

                // this is an invalid message ( newly arrived timezone adjust
                // arguments are out of range
                // the timezone track would drop the timezone update.
            }
            else
            {
                // Otherwise we still need to wait for Timezone Adjustment
                // to arrive, and we need to cache the message until then.
                if (UpdateTzaCache(msg) == false)
                {
                    // Here means the message cannot be added to the cache
                    //  since the cache has already been flushed.

                    // Change the state of the ReplyProcessor FSM.
                    SetReplyProcessorState(
                        ReplyProcessorStateEnum.ProcessingMessages,
                        true);

                    // Pass this message outside.
                    ProcessReply(msg, ref fReleaseMsgToPool);
                }
            }
        }

        private void ProcessReply(Message msg, ref bool fReleaseMsgToPool)
        {
            fReleaseMsgToPool = false;

            Talrotro.Api.Requests.Server.ServerRequest serverRequest = this._replyMapper.LookupServerRequest(
                msg.CorrelationID);

            // if the reply is for those types that does not contain a fake mon-id so that
            // it is impossible to locate server request.
            // we will let it through and try to locate a user request
            if (serverRequest == null && !(msg is SubscriptionTickDataReplyMessage)
                && !(msg is AtomicSubscriptionTickDataReplyMessage))
            {
                // locate the user reuqest
                // we need to signal the response back to the user
                this.SignalResponse(msg);

                return;
            }

            // Check if the messages are Error or ServerResponseError message.
            if (msg is Talrotro.PriroRa.BBCommProtocol.ErrorMessage
                || msg is Talrotro.PriroRa.BBCommProtocol.ServerResponseErrorMessage)
            {
                long                corrID = 0;
                corrID = msg.CorrelationID;
                string              errorName;
                ReplyError         re = null;
                Talrotro.PriroRa.BBCommProtocol.ErrorMessage                       em = null;
                Talrotro.PriroRa.BBCommProtocol.ServerResponseErrorMessage         serm = null;

                if (msg is Talrotro.PriroRa.BBCommProtocol.ErrorMessage)
                {
                    em = (Talrotro.PriroRa.BBCommProtocol.ErrorMessage) msg;
                    errorName = string.Format("Error Message: RequestID:<{0}>\tDescription<{1}>",
                                            corrID, em.Error.ToString ());
                    Logger.WriteLineIf(TraceLevel.Warning, errorName);
                    re = new ReplyError ((int) em.Error);
                }
                else
                {
                    serm = (Talrotro.PriroRa.BBCommProtocol.ServerResponseErrorMessage) msg;
                    errorName = string.Format(
                        "Server Response Error: RequestID:<{0}>\tPacketMisc:{1}\tServiceID<{2}>\tErrorCode<{3}>\tNodeID<{4}>",
                        corrID,
                        serm.PacketMisc,
                        serm.ServiceId,
                        serm.Error,
                        serm.NodeID);
                    Logger.WriteLineIf(TraceLevel.Warning, errorName);
                    re = new ReplyError ((int) serm.Error);
                }

                // When no server request is mapped, no reply is sent at all, but the request is
                // still unregistered at the end of the method.
                if (serverRequest != null)
                {
                    Reply                       mr = null;
                    RawDataReply                rdr = null;

                    if (serverRequest is Talrotro.Api.Requests.Server.HeaderRequest)
                    {
                        mr = new Talrotro.Api.Replies.Server.HeaderReply(corrID);
                    }
                    if (serverRequest is Talrotro.Api.Requests.Server.InterdayRequest)
                    {
                        mr = new Talrotro.Api.Replies.Server.InterdayReply(corrID);
                    }
                    if (serverRequest is Talrotro.Api.Requests.Server.IntradayRequest)
                    {
                        mr = new MarketReply(corrID);
                    }
                    if (serverRequest is Talrotro.Api.Requests.Server.StaticRequest)
                    {
                        mr = new Talrotro.Api.Replies.Server.StaticReply(corrID);
                    }
                    if (serverRequest is Talrotro.Api.Requests.Server.RawDataRequest)
                    {
                        rdr = new RawDataReply(corrID, (UserBlock) null);
                    }
                    // Real-time requests get one error reply for each security and then return.
                    // This skips the unregister calls at the end, so the request stays mapped.
                    if (serverRequest is Talrotro.Api.Requests.Server.RealTimeRequest)
                    {
                        // This is a real time request and we need to create a subscription failure
                        // message that the application recieves, but ONLY for the securities
                        // for which the footer flagged failure.

                        foreach(Security sec in serverRequest.Request.Securities)
                        {
                            //
                            // Since BBComm multiplexed available errors with subscription errors
                            //  we de-multiplex them.

                            int mapSubscriptionError = (serm != null)
                                ? Math.Abs((int) serm.Error) & (int)(SubscriptionManager.CategorySubscription.ErrorCode.Core | SubscriptionManager.CategorySubscription.ErrorCode.MarketDepth | SubscriptionManager.CategorySubscription.ErrorCode.Greeks)
                                : 0;
                            // Check the underlying server response reply to see if the securities subscription
                            // failed.
                            if (serm != null && (mapSubscriptionError & (int)SubscriptionManager.CategorySubscription.ErrorCode.Core) == (int)SubscriptionManager.CategorySubscription.ErrorCode.Core)
                            {
                                // This is an -3001 error.  So, unsubscribe to any market data for this security,
                                // transform the security data, and fire off the reply.

                                Logger.WriteLineIf(
                                    TraceLevel.Warning,
                                    "Subscription Error -3001 for: " + sec.FullName);

                                Talrotro.Api.Replies.Server.HeaderReply rr =
                                    this._rtTransformer.TransformData(corrID, (int) serm.Error, sec, serverRequest);

                                //
                                // Flatten out by removing the CategoryName.
                                //
                                this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                                    this._replyMapper.GetMonId(sec),
                                    SubscriptionManager.CategorySubscription.CategoryNames.Core,
                                    SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);
                                this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                                    this._replyMapper.GetMonId(sec),
                                    SubscriptionManager.CategorySubscription.CategoryNames.BidAskFiltered,
                                    SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);
                                this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                                    this._replyMapper.GetMonId(sec),
                                    SubscriptionManager.CategorySubscription.CategoryNames.BidAskOnly,
                                    SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                                rr._replyError = re;

                                serverRequest.ProcessReply(rr);
                            }
                            else if (serm != null && (mapSubscriptionError & (int)SubscriptionManager.CategorySubscription.ErrorCode.MarketDepth) == (int)SubscriptionManager.CategorySubscription.ErrorCode.MarketDepth)
                            {
                                // This is an -3002 error.  So, unsubscribe to any market data for this security,
                                // transform the security data, and fire off the reply.

                                Logger.WriteLineIf(
                                    TraceLevel.Warning,
                                    "Subscription Error -3002 for: " + sec.FullName);

                                Talrotro.Api.Replies.Server.HeaderReply rr =
                                    this._rtTransformer.TransformData(corrID, (int) serm.Error, sec, serverRequest);

                                this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                                    this._replyMapper.GetMonId(sec),
                                    SubscriptionManager.CategorySubscription.CategoryNames.MarketDepth,
                                    SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                                rr._replyError = re;

                                serverRequest.ProcessReply(rr);
                            }
                            else if (serm != null && (mapSubscriptionError & (int)SubscriptionManager.CategorySubscription.ErrorCode.Greeks) == (int)SubscriptionManager.CategorySubscription.ErrorCode.Greeks)
                            {
                                // This is an -3004 error.  So, unsubscribe to any market data for this security,
                                // transform the security data, and fire off the reply.

                                Logger.WriteLineIf(
                                    TraceLevel.Warning,
                                    "Subscription Error -3004 for: " + sec.FullName);

                                Talrotro.Api.Replies.Server.HeaderReply rr =
                                    this._rtTransformer.TransformData(corrID, (int) serm.Error, sec, serverRequest);

                                this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                                    this._replyMapper.GetMonId(sec),
                                    SubscriptionManager.CategorySubscription.CategoryNames.Greeks,
                                    SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                                rr._replyError = re;

                                serverRequest.ProcessReply(rr);
                            }
                            else
                            {
                                // As for anything else (not subscription errors), the SubscriptionManager is not
                                // updated, and the reply is simply transformed and fired for this security
                                // for any general error.
                                Logger.WriteLineIf(
                                    TraceLevel.Warning,
                                    "Subscription Error " + re.Description + " for: " + sec.FullName);

                                Talrotro.Api.Replies.Server.HeaderReply rr;

                                if (serm != null)
                                {
                                    rr = this._rtTransformer.TransformData(corrID, (int) serm.Error, sec, serverRequest);
                                }
                                else
                                {
                                    rr = this._rtTransformer.TransformData(corrID, (int) em.Error, sec, serverRequest);
                                }

                                rr._replyError = re;

                                serverRequest.ProcessReply(rr);
                            }
                        } // foreach (Security sec in serverRequest.Request.Securities)

                        return;
                    } // if (serverRequest is RealTimeRequest)

                    if (mr != null)
                    {
                        Talrotro.Api.Replies.Server.HeaderReply r;

                        // transform all the securities
                        foreach(Security sec in serverRequest.Request.Securities)
                        {
                            if (serm != null)
                            {
                                r = this._rtTransformer.TransformData(corrID, (int) serm.Error, sec, serverRequest);
                            }
                            else
                            {
                                r = this._rtTransformer.TransformData(corrID, (int) em.Error, sec, serverRequest);
                            }

                            serverRequest.ProcessReply(r);
                        }
                    }
                    else if (rdr != null)
                    {
                        rdr._replyError = re;
                        serverRequest.ProcessReply (rdr);
                    }
                }
            }
            else if (msg is EnableFeaturesReply)
            {
                EnableFeaturesReply
                        mdmsg = (EnableFeaturesReply) msg;

                if( Logger.Level >= TraceLevel.Info )
                {
                    Logger.WriteLine( "ReplyProcessor: EnableFeaturesReply ==> CorrID="
                            + mdmsg.CorrelationID );
                }

                EnableFeaturesReply.Metadata[] data;
                data = mdmsg.Data;
                for(int i = 0; i < data.Length; i++)
                {
                    if (data[i] is Talrotro.PriroRa.DataServices.EnableFeaturesReply.MetadataBlob)
                    {
                        if( Logger.Level >= TraceLevel.Verbose )
                        {
                            Logger.WriteLine( "Metadata Index: <" + i + ">" + "\tType: <Blob>");
                        }

                        this._ccExtracter.MetadataBlob
                            = ((EnableFeaturesReply.MetadataBlob) data[i]).Data;

                        // This is suppoed to be the time that ccExtracter is ready to be used.
                        // We will sent a signal to transformers to let them know that
                        // ccExtracter is setup.
                        this._tseriesTransformer.MetadataLoaded();
                        this._rtTransformer.MetadataLoaded();
                    }

                    if (data[i] is EnableFeaturesReply.Mappings)
                    {
                        this._rtTransformer.RelationshipMappings = (EnableFeaturesReply.Mappings) data[i];
                        EnableFeaturesReply.RelMapping[] rms = this._rtTransformer.RelationshipMappings.RelMappings;

                        if( Logger.Level >= TraceLevel.Verbose )
                        {
                            Logger.WriteLine("Metadata Index: <" + i + ">" + "\tType: <Relationship Mapping>");
                            for (int j = 0; j < rms.Length; j++)
                            {
                                Logger.WriteLine("RelationshipMapping Type <" +
                                    rms[j].RelationshipType + ">");

                                int[] tickTypes = rms[j].TickTypes;
                                int[] fieldIds = rms[j].FieldIds;
                                Logger.Write("TickTypes: ");
                                for (int k = 0; k < tickTypes.Length; k++)
                                {
                                   Logger.Write ("<" + tickTypes[k] + ">");
                                }

                                Logger.Write ("\nFieldIds: ");
                                for (int k = 0; k < fieldIds.Length; k++)
                                {
                                    Logger.Write ("<" + fieldIds[k] + ">");
                                }

                                Logger.Write ("\n*********\n\n");
                            }
                        }
                    }
                }
            }
            else if (msg is TimeseriesReplyMessage)
            {
                TimeseriesReplyMessage
                        tsmsg = (TimeseriesReplyMessage) msg;

                if( Logger.Level >= TraceLevel.Info )
                {
                    Logger.WriteLine("ReplyProcessor: TimeseriesReply ==> CorrID=" + tsmsg.CorrelationID );
                }

                // Transform the data

                this._tseriesTransformer.TransformData(tsmsg, serverRequest, ref fReleaseMsgToPool);
            }
            else if (msg is EnhancedTimeseriesReplyMessage)
            {
                EnhancedTimeseriesReplyMessage
                        tsmsg = (EnhancedTimeseriesReplyMessage) msg;

                if (Logger.Level >= TraceLevel.Info)
                {
                    Logger.WriteLine("Enhanced TimeseriesReply ==> CorrID=" + tsmsg.CorrelationID);
                }

                // Transform the data
                this._tseriesTransformer.TransformData(tsmsg, serverRequest, ref fReleaseMsgToPool);

            }
            else if (msg is SubscriptionStopReplyMessage
                || msg is EnhancedSubscriptionStopReplyMessage
                || msg is AtomicDesubscriptionReplyMessage)
            {
                if (Logger.Level >= TraceLevel.Info)
                {
                    Logger.WriteLine("ReplyProcessor: SubscriptionStopReply ==> CorrID=" + msg.CorrelationID);
                }

                // We can receive cancel subscription response with -302 for securities
                //  that are part of other df subscription requests.  So simply ignoring
                //  the particular security.  Logging it for diagnostic's purpose only.
                bool    fFlushRequests = false;
                // For atomic desubscription, category states are updated only once no subscription
                // handles remain for the first monitor id. Other stop replies always update them.
                if (!(msg is AtomicDesubscriptionReplyMessage)
                    || (msg is AtomicDesubscriptionReplyMessage
                        && this._replyMapper.AtomicSubscribers.IsSubscriptionHandlesEmpty(
                                ((Talrotro.Api.Requests.Server.StopMonitorRequest) serverRequest).MonIDs[0])))
                {
                    fFlushRequests = this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                        (Talrotro.Api.Requests.Server.StopMonitorRequest) serverRequest);
                }

                // Schedule unregistering for the expired data
                foreach (long monId in ((Talrotro.Api.Requests.Server.StopMonitorRequest) serverRequest).MonIDs)
                {
                    bool fAllUnsubscribed = true;
                    foreach (SubscriptionManager.CategorySubscription.SubscriptionState State in this._replyMapper.SubscriptionManager.GetSubscriptionStates(monId))
                    {
                        if (State != SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed)
                        {
                            fAllUnsubscribed = false;
                        }
                    }

                    // A monitor id is unregistered only when every category for it is
                    // unsubscribed. The inner loop repeats the same unregister call once for each
                    // security.
                    if (fAllUnsubscribed)
                    {
                        // Unregister from subscriptions map
                        foreach(Security sec in this._replyMapper.LookupSecurities(monId))
                        {
                            this._replyMapper.UnregisterSubscription(monId);
                        }
                    }
                }

                if (fFlushRequests)
                {
                    // Send all the requests in queue (NOTE: this is a wrong assumption. Application may keep sending
                    // more RT requests.) to the server since the corresponding subscription state is modified to
                    // Unsubscribed.  In case of deletion of the only subscriber of a category, if we don't send this
                    // request, the corresponding category might be resent in the next batch request and the request is mapped
                    // back to the previously deleted subscriber, by this subscriber is deleted already, so is its request,
                    // hence no reply (and no error message, in this case, reply stuck in there) will get back to the client.
                    this._requestMapper.FlushRequests(this._connManager.getAddressFrom(), false);
                }
            }
            // Check to see if this is a subscription reply
            else if (msg is SubscriptionReplyMessage)
            {
                SubscriptionReplyMessage smsg = (SubscriptionReplyMessage) msg;

                if( Logger.Level >= TraceLevel.Info )
                {
                    Logger.WriteLine ("ReplyProcessor: SubscriptionReply ==> CorrID="
                            + smsg.CorrelationID );
                }

                Talrotro.Api.Replies.Server.RealTimeReply sreply = new Talrotro.Api.Replies.Server.RealTimeReply (smsg.CorrelationID);

                // A count mismatch means monitor ids cannot be matched to securities by position.
                // The request is then left registered and no reply is sent.
                if (smsg.MonitorIDs.Length != serverRequest.Request.Securities.Count)
                {
                    Logger.WriteLineIf(
                        TraceLevel.Error,
                        "Number of monitor IDs != Number of Securities");
                    return;
                }

                for(int i = 0; i < smsg.MonitorIDs.Length; i++)
                {
                      Security                  sec = serverRequest.Request.Securities[i];

                    if (smsg.ErrorCodes[i] == -3001)
                    {
                        // This is a -3001 error.  So, unsubscribe to any market data for this security,
                        // transform the security data, and fire off the reply.

                        Logger.WriteLineIf(
                            TraceLevel.Warning,
                            "Subscription Error -3001 for: " + sec.FullName);

                        Talrotro.Api.Replies.Server.HeaderReply r =
                                this._rtTransformer.TransformData(smsg.CorrelationID, smsg.ErrorCodes[i],
                                                           sec, serverRequest);

                        //
                        // Flatten out by removing the CategoryName.
                        //
                        this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                            this._replyMapper.GetMonId(sec),
                            SubscriptionManager.CategorySubscription.CategoryNames.Core,
                            SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);
                        this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                            this._replyMapper.GetMonId(sec),
                            SubscriptionManager.CategorySubscription.CategoryNames.BidAskFiltered,
                            SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);
                        this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                            this._replyMapper.GetMonId(sec),
                            SubscriptionManager.CategorySubscription.CategoryNames.BidAskOnly,
                            SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                        serverRequest.ProcessReply (r);
                    }
                    else if (smsg.ErrorCodes[i] == -3002)
                    {
                        // This is a -3002 error.  So, unsubscribe to any market data for this security,
                        // transform the security data, and fire off the reply.

                        Logger.WriteLineIf(
                            TraceLevel.Warning,
                            "Subscription Error -3002 for: " + sec.FullName);

                        Talrotro.Api.Replies.Server.HeaderReply r =
                                this._rtTransformer.TransformData(smsg.CorrelationID, smsg.ErrorCodes[i],
                                                           sec, serverRequest);

                        this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                            this._replyMapper.GetMonId(sec),
                            SubscriptionManager.CategorySubscription.CategoryNames.MarketDepth,
                            SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                        serverRequest.ProcessReply (r);
                    }
                    else if (smsg.ErrorCodes[i] == -3004)
                    {
                        // This is a -3004 error.  So, unsubscribe to any market data for this security,
                        // transform the security data, and fire off the reply.

                        Logger.WriteLineIf(
                            TraceLevel.Warning,
                            "Subscription Error -3004 for: " + sec.FullName);

                        Talrotro.Api.Replies.Server.HeaderReply r =
                                this._rtTransformer.TransformData(smsg.CorrelationID, smsg.ErrorCodes[i],
                                                           sec, serverRequest);

                        this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                            this._replyMapper.GetMonId(sec),
                            SubscriptionManager.CategorySubscription.CategoryNames.Greeks,
                            SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                        serverRequest.ProcessReply (r);
                    }
                    else if (smsg.ErrorCodes[i] == -3008)
                    {
                        // This is a -3008 error.  So, unsubscribe to any market data for this security,
                        // transform the security data, and fire off the reply.

                        Logger.WriteLineIf(
                            TraceLevel.Warning,
                            "Subscription Error -3008 for: " + sec.FullName);

                        Talrotro.Api.Replies.Server.HeaderReply r =
                                this._rtTransformer.TransformData(smsg.CorrelationID, smsg.ErrorCodes[i],
                                                           sec, serverRequest);

                        this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                            this._replyMapper.GetMonId(sec),
                            SubscriptionManager.CategorySubscription.CategoryNames.ConditionCodes,
                            SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);

                        serverRequest.ProcessReply (r);
                    }
                    else if (smsg.MonitorIDs[i] == -1)
                    {
                        // As for anything else (not subscription errors), the SubscriptionManager is not
                        // updated, and the reply is simply transformed and fired for this security
                        // for any general error.
                        Logger.WriteLineIf(
                            TraceLevel.Warning,
                            "Subscription Error -1 for: " + sec.FullName);

                        Talrotro.Api.Replies.Server.HeaderReply r =
                                this._rtTransformer.TransformData(smsg.CorrelationID, smsg.MonitorIDs[i],
                                    sec, serverRequest);

                        serverRequest.ProcessReply (r);
                    }
                    else
                    {
                        // Registering Subscription
                        ArrayList                   subscriptionErrors = null;
                        if (msg is EnhancedSubscriptionReplyMessage)
                        {
                            if (Logger.Level >= TraceLevel.Verbose)
                            {
                                Logger.WriteLine("Registering enhanced subscription for monID: " + smsg.MonitorIDs[i]);
                            }

                            subscriptionErrors = this._replyMapper.RegisterSubscription (serverRequest, sec, smsg.MonitorIDs[i]);

                            if (((RealTimeRequest) serverRequest).RequiresConditionCodes
                                || ((RealTimeRequest) serverRequest).RequiresGreek
                                || ((RealTimeRequest) serverRequest).RequiresMarketDepth )
                            {
                                Talrotro.Api.Replies.Server.StaticReply categoryReplies = this._rtTransformer.TransformData(msg.CorrelationID, serverRequest);
                                serverRequest.ProcessReply(categoryReplies);
                            }
                        }
                        else
                        {
                            if (Logger.Level >= TraceLevel.Verbose)
                            {
                                Logger.WriteLine("Registering subscription for monID: " + smsg.MonitorIDs[i]);
                            }

                            subscriptionErrors = this._replyMapper.RegisterSubscription (serverRequest, sec, smsg.MonitorIDs[i]);
                        }

                        // Securities that could not be registered come back as stop requests. They
                        // are queued under the collection lock and flushed at once.
                        if (subscriptionErrors != null
                            && subscriptionErrors.Count > 0)
                        {
                            // Create Unsubscribe Requests in the queue
                            foreach (Talrotro.Api.Requests.Server.StopMonitorRequest   request in subscriptionErrors)
                            {
                                lock (this._requestMapper.ServerRequestCollection)
                                {
                                    this._requestMapper.ServerRequestCollection.Add (request);
                                }
                            }

                            // Flush Requests
                            // The address parameter is ignored in the lower layer.
                            this._requestMapper.FlushRequests(this._connManager.getAddressFrom(), false);
                        }
                    }
                }

                if( Logger.Level >= TraceLevel.Verbose )
                {
                    Logger.WriteLine ("");
                }

                // Once we get a subscription reply message, unregister the request
                //  in the map.
                _replyMapper.UnregisterRequest (msg.CorrelationID);

                this._requestMapper.UnregisterRequest (msg.CorrelationID);
                return;
            }
            else if (msg is AtomicSubscriptionReplyMessage)
            {
                AtomicSubscriptionReplyMessage      asrMsg
                        =   (AtomicSubscriptionReplyMessage) msg;

                SubscriptionResult[]                subscriptionResults
                        =   asrMsg.AtomicSubscriptionServiceSchema.SubscriptionResponse.subscriptionResult;

                if (Logger.Level >= TraceLevel.Info)
                {
                    Logger.WriteLine ("AtomicSubscriptionReply ==> Correlation ID: "
                            + asrMsg.CorrelationID);
                }

                Talrotro.Api.Replies.Server.RealTimeReply    reply
                        = new Talrotro.Api.Replies.Server.RealTimeReply (asrMsg.CorrelationID);

                for(int i = 0; i < subscriptionResults.Length; ++i)
                {
                    Talrotro.Api.Replies.Server.TickReply  tr;
                    Security                                    sec
                            =   serverRequest.Request.Securities[i];

                    if (subscriptionResults[i].resultCode.result != 0)
                    {
                        Logger.WriteLineIf(
                            TraceLevel.Error,
                            "Atomic Subscription Error <"
                                + subscriptionResults[i].resultCode.resultText + "> for: " +
                                sec.FullName);

                        // Transform Data and Format Reply to be displayed
                        tr = this._rtTransformer.TransformData(asrMsg.CorrelationID, serverRequest, sec,
                            ReplyError.MapAtomicSubscriptionError (subscriptionResults[i].resultCode.result));

                        // A stream id of -1 means no stream was created, so this category is
                        // marked unsubscribed. A failed result that still has a stream id is
                        // registered below.
                        if (subscriptionResults[i].subscriptionStreamId == -1)
                        {
                            this._replyMapper.SubscriptionManager.UpdateSubscriptionState(
                                this._replyMapper.GetMonId(sec),
                                ((Talrotro.Api.Requests.Server.RealTimeRequest) serverRequest).GetCategory (),
                                SubscriptionManager.CategorySubscription.SubscriptionState.Unsubscribed);
                        }
                    }
                    else
                    {
                        // Format Reply to be displayed
                        tr = this._rtTransformer.TransformData(asrMsg.CorrelationID, serverRequest, sec,
                            AvailableErrorCode.NAAvailable);
                    }

                    // Dispatch Reply to the Subscriber.
                    serverRequest.ProcessReply (
                        tr);

                    if (subscriptionResults[i].subscriptionStreamId != -1)
                    {
                        // Registering Subscription
                        if (Logger.Level >= TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Registering subscription for monID: "
                                + subscriptionResults[i].subscriptionStreamId);
                        }

                        this._replyMapper.AtomicSubscribers.AddSubscriber(
                            subscriptionResults[i].subscriptionStreamId,
                            subscriptionResults[i].subscriptionHandle);

                        this._replyMapper.RegisterResolvedSecurity(sec, serverRequest.Subscribers);

                        this._replyMapper.RegisterSubscription (
                            serverRequest,
                            sec,
                            subscriptionResults[i].subscriptionStreamId);
                    }
                }

                // Once we get a subscription reply message, unregister the request
                //  in the map.
                _replyMapper.UnregisterRequest (asrMsg.CorrelationID);
                this._requestMapper.UnregisterRequest (asrMsg.CorrelationID);
                return;
            }
            else if (msg is AtomicSubscriptionTickDataReplyMessage)
            {
                AtomicSubscriptionTickDataReplyMessage asrtdrMsg = (AtomicSubscriptionTickDataReplyMessage) msg;

                // The subscriptions lock is held while looking up securities and delivering each
                // tick, so subscription changes cannot interleave with delivery.
                for (int i = 0; i < asrtdrMsg.NumberOfTicks; ++i)
                {
                    lock (this._replyMapper.Subscriptions)
                    {
                        ArrayList   securities
                            = (ArrayList) this._replyMapper.LookupSecurities(
                                asrtdrMsg.Ticks[i].SubscriptionStreamIdentifier);
                        if (securities == null || securities.Count == 0)
                        {
                            Talrotro.PriroRa.Util.Logger.WriteLineIf(
                                TraceLevel.Verbose,
                                "Dropping un/desubscribed tick with SubscriptionStreamId: <" + asrtdrMsg.Ticks[i].SubscriptionStreamIdentifier + ">");
                            // reply to be discarded
                            continue;
                        }

                        foreach (Security security in securities)
                        {
                            Talrotro.Api.Replies.Server.TickReply   tr;

                            // Check if market data messages should be passed outside as an event.
                            if (this._requestMapper.IsTickStreamMode)
                            {
                                // In tick stream mode, one event covering every security in the
                                // list is raised once per tick.
                                SmartTickReply strr = this._rtTransformer.TransformAtomicDataForTickStream(
                                        (Security[]) securities.ToArray(typeof(Security)),
                                        (int) asrtdrMsg.SequenceNumber,
                                        (SelfDescriptionTick) asrtdrMsg.Ticks[i]);
                                this._marketDataAdapter.ProcessReplyEvent(strr);
                                break;
                            }
                            else
                            {
                                tr = (Talrotro.Api.Replies.Server.TickReply)
                                        this._rtTransformer.TransformData(
                                                security,
                                                (SelfDescriptionTick)asrtdrMsg.Ticks[i]);

                                if (this._deltaSyncSnapshotMode && tr != null)
                                {
                                    AddPairToHashLastestRTCache(tr.RecordedUpdatedSecuritiesAndFields);
                                }

                                // This follows the same timer sync rule as classic ticks: the
                                // changes are recorded and the reply is dropped, to be sent later
                                // by ConstructAndFireLastTick.
                                if (this._usingTimerSync && tr != null)
                                {
                                    // Traffic too heavy -- comply with client-side controlled data flow stream
                                    //      instead of Talrotro server speed on sending market data.
                                    if (!this._deltaSyncSnapshotMode)
                                    {
                                        AddPairToHashLastestRTCache(tr.RecordedUpdatedSecuritiesAndFields);
                                    }

                                    tr = null;
                                }
                                else  // Not using timer sync
                                {
                                    if (tr != null)
                                    {
                                        // Since the real time transformer outputs base tick and does not contain
                                        // monitor ids, we will need to look up the monitor id for this tick from the
                                        // reply mapping table and send the appropriate request to those subscribers,
                                        // marshall them into a appropriate MarketData replies, kind of like this:
                                        // For each subscriber, call Serverrequest.ProcessReply (pass in this object's transformer),
                                        // which will sentences to invoke ProcessReply on ServerRequest, which synchs
                                        // up with ClientRequest to do proper stuff.  Passing transformer is important since
                                        // we only know this security's sequence number within this class (not by serverRequest or ClientRequest).
                                        // It should be OK if we don't synch here, give that we use the map.
                                        Hashtable   subscribers
                                        = this._replyMapper.GetClientRequestSubscribers(
                                            asrtdrMsg.Ticks[i].SubscriptionStreamIdentifier);

                                        if (subscribers != null)
                                        {
                                            lock (subscribers)
                                            {
                                                foreach (DictionaryEntry subscriber in subscribers)
                                                {
                                                    RequestContainer    container
                                                            =   (RequestContainer) subscriber.Value;
                                                    container.ProcessReplyToClient ((MarketReply) tr);
                                                }
                                            }
                                        }
                                    }
                                    else if (Logger.Level >= TraceLevel.Info)
                                    {
                                        Logger.WriteLine(
                                            string.Format(
                                            "RTTransformer did not process tick for: <{0}>"
                                            + " SubscriptionStreamId: <{1}>",
                                            security,
                                            asrtdrMsg.Ticks[i].SubscriptionStreamIdentifier));

                                    }
                                } // Not using timer sync
                            }
                        } // foreach (Security security in securities)
                    } // lock (this._replyMapper.Subscriptions)

                } // for (int i = 0; i < asrtdrMsg.NumberOfTicks; ++i)

                fReleaseMsgToPool = true;
                return;
            }
            else if (msg is SubscriptionTickDataReplyMessage)
            {
                // Now reply to a subscription, so we need to send it back to the
                // client.
                SubscriptionTickDataReplyMessage
                        wrRMsg = (SubscriptionTickDataReplyMessage) msg;

                // A nonzero PacketMisc is treated as an error reply for the whole message. No
                // ticks are read, and the message is not marked for release.
                if(wrRMsg.PacketMisc != 0)
                {
                    // Irregular Tick.
                    MarketReply   mr
                            = new MarketReply (wrRMsg.CorrelationID);
                    mr._replyError = new ReplyError (wrRMsg.PacketMisc);

                    serverRequest.ProcessReply (mr);
                    return;
                }

                // The body is rewound so the leading size word is read from the start. The field
                // words of each tick then follow in the same order as the Ticks array.
                wrRMsg.MessageBody.Position = 0;
                BinaryReader   brdr
                        = new BinaryReader (wrRMsg.MessageBody);

                int     sizeofMessageBody
                        = IPAddress.NetworkToHostOrder (
                            brdr.ReadInt32 ());

                for(int i = 0; i < wrRMsg.Ticks.Length; ++i)
                {
                    BaseTick baseTick = wrRMsg.Ticks[i];

                    BaseTick bTick = null;
                    SmartTick stick = null;
                    if (baseTick is HybridTick)
                    {
                        bTick = ((HybridTick) baseTick).ClassicTickPortion;
                        stick = ((HybridTick) baseTick).SmartTickPortion;
                    }
                    else
                    {
                        bTick = wrRMsg.Ticks[i];
                    }

                    if (bTick == null)
                    {
                        if (Logger.Level >= TraceLevel.Verbose)
                        {
                            Logger.WriteLine(
                                "Dropped possibly corrupt tick. MonID unknown.");
                        }
                        // A tick with no classic portion ends processing of the whole message and
                        // returns, not just this tick. The message is then not marked for release,
                        // and the reply and request mappings are not unregistered.
                        return;
                    }

                    if (Logger.Level >= TraceLevel.Verbose)
                    {
                        Logger.WriteLine ("MonitorID: "
                                + wrRMsg.Ticks[i].MonitorID
                                + "\tTickType: "
                                + bTick.TickType);
                    }

                    //
                    // get the array list of Fields
                    //
                    ArrayList   fieldIds = new ArrayList ();

                    // The raw word is stored before it is converted, so the field list holds ints
                    // in network order and only the flag test uses host order. Each tick consumes
                    // its words from the shared body reader in sequence, so every tick must read
                    // exactly its own words or the next tick starts at the wrong offset.
                    int         firstInt = brdr.ReadInt32 ();
                    fieldIds.Add (firstInt);
                    int         hostFirstInt = IPAddress.NetworkToHostOrder (firstInt);
                    // 3 more ints to read
                    for(int j = 0; j < 3; ++j)
                    {
                        fieldIds.Add ( brdr.ReadInt32 () );
                    }

                    // Bit 0x08000000 of the first field word, read in host order, selects the long
                    // layout: one extra word, then a value-list word whose bits 16 to 23 give how
                    // many more words follow. For example, a host value of 0x00030000 means 3 more
                    // words. Without the flag, exactly one more word follows.
                    if ((hostFirstInt & 0x08000000) > 0)
                    {
                        // 3 more ints to read
                        fieldIds.Add (brdr.ReadInt32 ());
                        int     valueListitemCount = brdr.ReadInt32 ();
                        fieldIds.Add (valueListitemCount);

                        int     hostValueListItemCount
                                = IPAddress.NetworkToHostOrder (
                                    valueListitemCount);

                        long    itemCount
                                = ((hostValueListItemCount
                                    & (uint) 0x00FF0000) >> 16);

                        // read itemCount bytes of field Ids
                        for(int j = 0; j < itemCount; ++j)
                        {
                            fieldIds.Add ( brdr.ReadInt32 () );
                        }
                    }
                    else
                    {
                        // 1 more int to read
                        fieldIds.Add ( brdr.ReadInt32 () );
                    }

                    lock (this._replyMapper.Subscriptions)
                    {
                        ArrayList   securities
                            = (ArrayList) this._replyMapper.LookupSecurities(
                                baseTick.MonitorID);

                        // If the security is not found, then don't transform and
                        // send it out.  This may occur if we receive a tick (and we
                        // get lucky with the tick coming back) for an unsubscribed
                        // security, or it wasn't tombstoned so we just read it.
                        //
                        // Received OCE maximum to be 70.
                        // Request level 1 for 40 securities and kill halfway through.
                        // The stream of 40 requests will keep streaming data back.
                        // This is expected, since we want tick data to be available
                        // in the cache.  We filter it here to prevent updates
                        // from going out into clients (and possibly surpassing the
                        // OCE maximum).
                        if (securities == null || securities.Count == 0)
                        {
                            Talrotro.PriroRa.Util.Logger.WriteLineIf(
                                TraceLevel.Verbose,
                                "Dropping un/desubscribed tick with monid: <" + wrRMsg.Ticks[i].MonitorID + ">");
                            // This tick is dropped, but its field words have already been read, so
                            // the reader stays aligned for the next tick.
                            continue;
                        }

                        if (this._requestMapper.IsTickStreamMode)
                        {
                            // In tick stream mode, events are held back until the header for the
                            // first security is complete. A held-back tick can still reach the
                            // standard path below.
                            if (!this._rtTransformer.IsHeaderComplete((Security) securities[0]))
                            {
                                continue;
                            }

                            if (baseTick is ClassicTick)
                            {
                                ClassicTickReply ctr = new ClassicTickReply((Security[]) securities.ToArray(typeof(Security)), (ClassicTick) baseTick);
                                this._marketDataAdapter.ProcessReplyEvent(ctr);
                            }

                            if (baseTick is MarketDepthTick)
                            {
                                SmartTickReply strr = new SmartTickReply(
                                    (Security[]) securities.ToArray(typeof(Security)),
                                    (MarketDepthTick) baseTick);
                                this._marketDataAdapter.ProcessReplyEvent(strr);
                            }

                            if (baseTick is SmartTick)
                            {
                                SmartTickReply strr = new SmartTickReply(
                                    (Security[]) securities.ToArray(typeof(Security)),
                                    (SmartTick) baseTick);
                                this._marketDataAdapter.ProcessReplyEvent(strr);
                            }

                            if (baseTick is HybridTick)
                            {
                                ClassicTickReply ctr = new ClassicTickReply((Security[]) securities.ToArray(typeof(Security)), (ClassicTick) bTick);
                                SmartTickReply mstr = new SmartTickReply((Security[]) securities.ToArray(typeof(Security)), stick);
                                HybridTickReply htr = new HybridTickReply(ctr, mstr);
                                this._marketDataAdapter.ProcessReplyEvent(htr);
                            }
                        }

                        // Tick stream mode and standard tick mode are checked independently, so a
                        // tick can go out through both paths.
                        if (!this._requestMapper.IsStandardTickMode)
                        {
                            continue;
                        }

                        Talrotro.Api.Replies.Server.TickReply  tr = null;

                        foreach(Security security in securities)
                        {
                            //
                            // Transforms the data.  Just wait until
                            // this.UpdateRealtimeData is called before we
                            // make a copy of it.
                            //
                            tr = (Talrotro.Api.Replies.Server.TickReply) this._rtTransformer.TransformData(security, bTick, (int[])fieldIds.ToArray(typeof(int)), null);

                            // transform markdepth data
                            if (baseTick is HybridTick)
                            {
                                // The hybrid tick's market depth portion is merged into the reply
                                // built from the classic portion, so subscribers get one reply
                                // with both.
                                tr = (Talrotro.Api.Replies.Server.TickReply) this._rtTransformer.TransformData(security, (BaseTick) stick, (int[])fieldIds.ToArray(typeof(int)), tr);
                            }

                            if (tr != null && !tr.IsEmpty())
                            {
                                if (this._deltaSyncSnapshotMode)
                                {
                                    AddPairToHashLastestRTCache(tr.RecordedUpdatedSecuritiesAndFields);
                                }

                                // Under timer sync, the changed fields are only recorded and the
                                // reply is dropped. Subscribers get the merged values later from
                                // ConstructAndFireLastTick. In delta sync snapshot mode the pair
                                // was already added just above, which is why it is not added a
                                // second time.
                                if (this._usingTimerSync)
                                {
                                    if (!this._deltaSyncSnapshotMode)
                                    {
                                        AddPairToHashLastestRTCache(tr.RecordedUpdatedSecuritiesAndFields);
                                    }

                                    tr = null;
                                }
                                else  // Not using timer sync
                                {
                                    // Since the real time transformer outputs base tick and does not contain
                                    // monitor ids, we will need to look up the monitor id for this tick from the
                                    // reply mapping table and send the appropriate request to those subscribers,
                                    // marshall them into a appropriate MarketData replies, kind of like this:
                                    // For each subscriber, call Serverrequest.ProcessReply (pass in this object's transformer),
                                    // which will sentences to invoke ProcessReply on ServerRequest, which synchs
                                    // up with ClientRequest to do proper stuff.  Passing transformer is important since
                                    // we only know this security's sequence number within this class (not by serverRequest or ClientRequest).
                                    // It should be OK if we don't synch here, give that we use the map.
                                    Hashtable subscribers
                                    = this._replyMapper.GetClientRequestSubscribers(
                                        wrRMsg.Ticks[i].MonitorID);

                                    if (subscribers != null)
                                    {
                                        lock (subscribers)
                                        {
                                            foreach (DictionaryEntry subscriber in subscribers)
                                            {
                                                RequestContainer container
                                                        = (RequestContainer) subscriber.Value;
                                                container.ProcessReplyToClient ((MarketReply) tr);
                                            }
                                        }
                                    }
                                }
                            }
                        } // foreach(Security security in securities)
                    }
                } // for(int i = 0; i < wrRMsg.Ticks.Length; ++i)

                // Tick messages are fully consumed here, so the caller returns them to the pool.
                // The return also skips the unregister calls at the end, because a subscription
                // stays mapped across many ticks.
                fReleaseMsgToPool = true;
                return;
            }
              else if (msg is HeaderReplyMessage)
              {
                  HeaderReplyMessage
                          hrm
                      = (HeaderReplyMessage) msg;

                  if( Logger.Level >= TraceLevel.Info )
                  {
                      Logger.WriteLine("ReplyProcessor: HeaderReply ==> CorrID=" + hrm.CorrelationID);
                  }

                  Talrotro.Api.Replies.Server.HeaderReply      hr
                      = this._rtTransformer.TransformData(hrm, serverRequest, this._replyMapper);
                  // The header reply is delivered before any cache check. A null reply skips the
                  // cache multicast below.
                  serverRequest.ProcessReply (hr);

                  if (hr != null)
                  {
                      lock (this._requestMapper._collRequestsNeedCacheUpdate)
                      {
                          ArrayList                 _itemsArrayList = new ArrayList ();
                          IDictionaryEnumerator     _dictionaryEnumerator
                                  = this._requestMapper._collRequestsNeedCacheUpdate.GetEnumerator ();

                          while (_dictionaryEnumerator.MoveNext ())
                          {
                              ArrayList                 _rtSecurityArrayList = new ArrayList ();
                              ServerRequest             _sRequest
                                      = (ServerRequest) _dictionaryEnumerator.Key;
                              ArrayList                 _securityArrayList
                                      = (ArrayList) _dictionaryEnumerator.Value;
                              IDictionaryEnumerator     _headerIEnumerator
                                      = hr.SecuritiesFieldsMap.GetEnumerator ();

                              while (_headerIEnumerator.MoveNext ())
                              {
                                  Security      _security
                                          = (Security) _headerIEnumerator.Key;

                                  // Each security whose header arrived is removed from the pending
                                  // list of every request waiting on it. Requests whose list
                                  // becomes empty are collected and removed after enumeration
                                  // ends, because removing them during enumeration would break the
                                  // enumerator.
                                  if (_securityArrayList.Contains (_security))
                                  {
                                      _rtSecurityArrayList.Add (_security);
                                      _securityArrayList.Remove (_security);

                                      if (_securityArrayList.Count == 0)
                                      {
                                          _itemsArrayList.Add (_sRequest);
                                      }
                                  }
                              }

                              if (_rtSecurityArrayList.Count > 0)
                              {
                                  _sRequest.MulticastRTCacheToSubscribers (
                                          _rtSecurityArrayList,
                                          serverRequest.Subscribers);
                              }
                          }

                          foreach (ServerRequest _itemServerRequest in _itemsArrayList)
                          {
                              this._requestMapper._collRequestsNeedCacheUpdate.Remove (
                                      _itemServerRequest);
                          }
                      }
                  }
            }
            else if (msg is HistoryReplyMessage)
            {
                HistoryReplyMessage
                        hrm = (HistoryReplyMessage) msg;

                if( Logger.Level >= TraceLevel.Info )
                {
                    Logger.WriteLine("ReplyProcessor: HistoryReply ==> CorrID=" + hrm.CorrelationID);
                }

                Talrotro.Api.Replies.Server.InterdayReply  r = this._historyTransformer.TransformData(hrm, serverRequest);
                serverRequest.ProcessReply (r);
            }
            else if (msg is StaticReplyMessage)
            {
                StaticReplyMessage
                        hrm = (StaticReplyMessage) msg;

                if( Logger.Level >= TraceLevel.Info )
                {
                    Logger.WriteLine("ReplyProcessor: StaticReply ==> CorrID=" + hrm.CorrelationID);
                }

                Talrotro.Api.Replies.Server.StaticReply                      r = this._rtTransformer.TransformData(hrm, serverRequest);
                serverRequest.ProcessReply (r);
            }
            else if (msg is UserBlockServerResponse)
            {
                UserBlockServerResponse
                        userBlock = (UserBlockServerResponse) msg;

                if( Logger.Level >= TraceLevel.Info )
                {
                    Logger.WriteLine ("ReplyProcessor: UserBlockReply ==> CorrID="
                            + userBlock.CorrelationID);
                }

                RawDataReply    ubr = new RawDataReply (
                            userBlock.CorrelationID,
                            userBlock.UserBlocks);
                serverRequest.ProcessReply (ubr);
            }

                // Remove the mapping between request to reply
            this._replyMapper.UnregisterRequest (msg.CorrelationID);

            // Once we get a non-subscription reply message, unregister the request
            //  in the map.
            _requestMapper.UnregisterRequest (msg.CorrelationID);
        }

        //
        // Timer callback - Call the client call back method
        //  to fire the event that timezone adjustment has not arrived.
        //
        private void TzaTimerCallback(Object state)
        {
            // If TZA is really not there, we send the signal to the Client
            ReplyProcessor rp = (ReplyProcessor) state;
            // Status 1 is reported only while the processor is still waiting. The stopped flag
            // then makes a later time-zone reply report status 2 instead of 0.
            if (rp.GetReplyProcessorState() == ReplyProcessor.ReplyProcessorStateEnum.WaitingForTimezoneAdjustment)
            {
                FireStatusEvent (1);
                TzaTimerStopped = true;
            }

            // TzaTimer has fired. Don't allow to wait for TimezoneAdjust anymore.
            rp.SetReplyProcessorState(ReplyProcessorStateEnum.ProcessingMessages, true);
        }

        //
        // Try to add the message to TZA cache
        // If timezone adjustment has arrived
        // or state has changed to ProcessingMessages
        // then the function returns false
        //
        private bool UpdateTzaCache(Message msg)
        {
            bool fEnqueued = false;

            lock (this._ReplyProcessorStateSynchObj)
            {
                // Messages are cached only while the processor is waiting. A false result tells
                // ProcessMsg to switch state and deliver the message directly.
                if (this._ReplyProcessorState == ReplyProcessorStateEnum.WaitingForTimezoneAdjustment)
                {
                    fEnqueued = this._TzaCache.Enqueue(msg);
                }
            }

            return fEnqueued;
        }

        //
        // Update the TimezoneAdjustment
        //
        private void SetTimezoneAdjustment(int tza)
        {
            // The offset is written under the state lock. The transformers are updated outside the
            // lock, from this same field.
            lock (this._ReplyProcessorStateSynchObj)
            {
                this._tza = tza;
            }
            // Make sure the tranformers knows the new value.
            if (this._rtTransformer != null)
            {
                this._rtTransformer.TimezoneSecFromNY = this._tza;
            }

            if (this._historyTransformer != null)
            {
                this._historyTransformer.TimezoneSecFromNY = this._tza;
            }

            if (this._tseriesTransformer != null)
            {
                this._tseriesTransformer.TimezoneSecFromNY = this._tza;
            }
        }

        //
        // Retrieve ReplyProcessorState in a thread safe way
        //
        private ReplyProcessorStateEnum GetReplyProcessorState()
        {
            lock (this._ReplyProcessorStateSynchObj)
            {
                return this._ReplyProcessorState;
            }
        }

        //
        // Change Reply Processor State from and to a specific state.  Change state
        //  in a thread safe way.  If the new state is ProcessingMessages then the 
        //  caller can specify whether client should be notified about early or
        //  on-time receipt of timezone adjustment.  
        //
        private void SetReplyProcessorState(ReplyProcessorStateEnum newState, bool fEmitStatusWarning)
        {
            bool fSucceded = false;

            lock (this._ReplyProcessorStateSynchObj)
            {
                // if replyprocessor is quiting then don't allow other states to effect it.
                if (this._ReplyProcessorState == ReplyProcessorStateEnum.Quit)
                    return;

                // Sequence of states: WaitingForTimezoneAdjustment --> ProcessingMessages --> Quit
                // WaitingForTimezoneAdjust -> Quit
                //        |
                //        v
                // ProcessingMessages -----> Quit
                //
                // Here ProcessingMessages is the sentinel state -- once that state is achieved then
                // the Tzacache shutsdown.
                switch (newState)
                {
                    case ReplyProcessorStateEnum.WaitingForTimezoneAdjustment:
                    case ReplyProcessorStateEnum.Quit:
                        // No special processing required -- change state
                        this._ReplyProcessorState = newState;
                        break;

                    // Going to ProcessingMessages stops the timer and replays every cached message
                    // in arrival order, under the state lock. UpdateTzaCache takes the same lock,
                    // so no message can be added in the middle of the flush. Afterwards the cache
                    // is disposed, and Enqueue then fails, which is how later messages learn that
                    // the state changed.
                    case ReplyProcessorStateEnum.ProcessingMessages:
                        // Cancel Timer and Flush Tza Cache

                        this._ReplyProcessorState = newState;
                        this._TzaTimer.Change( -1, -1);

                        // Flush Tza Cache
                        while (this._TzaCache.Count > 0)
                        {
                            Message msg = this._TzaCache.Dequeue(0);

                            // A zero-wait dequeue can return null. The loop then checks Count
                            // again.
                            if (msg != null)
                            {
                                // Cached messages go straight to ProcessReply, not ProcessMsg,
                                // because they arrived before the state change and are not
                                // time-zone or control messages.
                                this.ProcessReply(msg, ref fSucceded);

                                if (fSucceded)
                                {
                                    // release the message.
                                    ConnectionManager.ReleaseMessage(msg);
                                }
                            }
                        }
                        // We have flushed all the messagws from the cache. Lets mark this as dispose.
                        this._TzaCache.Dispose();
                        break;
                }
            }
        } // UpdateReplyProcessorState
    }
}
