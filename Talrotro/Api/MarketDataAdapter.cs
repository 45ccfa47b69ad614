/*
 * Runs one process-wide market data adapter. Static entry points start a single hidden instance,
 * take client requests, and deliver replies and connection status to subscribers. Startup builds
 * the instance, and its Initialize method reads configuration, sets up logging, loads field and
 * currency metadata, and wires the mappers, transformers and reply processor around a connection
 * manager before sending the opening timezone, version or application-id messages. Client calls
 * are checked under _adapterSingletonLock and queued as envelopes on a RequestProcessor worker,
 * which feeds RequestMapper and flushes to the connection. Replies return through
 * ProcessReplyEvent, which wakes synchronous waiters, hands the reply to an interceptor, or fires
 * ReplyEvent and per-request callbacks; status changes travel through a separate
 * StatusCallbackProcessor queue. Shutdown flips _isAdapterActive atomically, tears the instance
 * down through Destroy and releases blocked synchronous callers.
 */
namespace Talrotro.Api {
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Threading;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.ComponentModel;
    using System.Configuration;
    using System.Xml;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using ApiDataTypes = Talrotro.Api.DataTypes;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;
    using Talrotro.PriroRa.Util;
    using Talrotro.Api.DataTypes.MetaData;
    using Talrotro.Api.Requests;
    using Talrotro.Api.Replies;
    using Talrotro.Api.Replies.Server;
    using Talrotro.Api.Replies.RulesEngine;
    using Talrotro.Api.Diagnostics;
    using Talrotro.Api.DataTypes.Schema;

    /// <summary>
    /// Every public member is static and works on adapterSingleton. Because the constructor is
    /// private, the only instance is the one Startup creates. Most calls first check
    /// _isAdapterActive under _adapterSingletonLock and throw MarketDataAdapterNotStartedException
    /// when it is 0.
    /// </summary>
    public sealed class MarketDataAdapter {

        /// <summary>
        /// When set, _interceptor replaces the ReplyEvent and per-request path in ProcessReplyEvent
        /// and the StatusEvent path in ProcessStatusEvent. It is static and is not cleared by
        /// Shutdown, so it also applies to the next start.
        /// </summary>
        private static ResponseInterceptor _interceptor = null;
        /// <summary>
        /// This value is copied from a TimerSyncResponseInterceptor at startup, then pushed into
        /// replyProcessor_.UsingTimerSync during Initialize and by the UseLastTickOnly setter.
        /// </summary>
        private static bool _useLastTickOnly = false;
        // static lock object
        private static object _adapterSingletonLock = new Object();
        /// <summary>
        /// Only OnApplicationIdReceived and ServerApplicationIdTimerCallback take this lock, so
        /// their bodies, which both dispose _serverApplicationIdTimer and change the application-id
        /// state, never run at the same time.
        /// </summary>
        private static object _adapterServerApplicationIdTimerLock = new Object();

        /// <summary> Set by config
        /// </summary>
        private static bool _delayLoadFieldTable = false;

        /// <summary>
        /// static initializer to support singleton pattern
        /// </summary>
        public static bool IsAdapterStarted() {
            // The read happens under the same lock Startup holds while it constructs the instance,
            // so a caller never sees 1 before construction has finished.
            lock (_adapterSingletonLock) {
                return _isAdapterActive == 0 ? false : true;
            }
        }

        /// <summary>
        /// Static initializer.
        /// Called prior to any request from an API client to start the MarketDataAdapter.  
        /// </summary>
        public static void Startup() {
            // Startup does nothing when _isAdapterActive is already 1, so a second call with
            // different settings does not rebuild the instance. Overloads that set _interceptor or
            // configNode_ before calling here still overwrite those statics.
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0) {
                    try {
                        currentAdapterStatus = StatusCode.Uninitialized;
                        // Constructing the instance runs Initialize synchronously, including the
                        // connection start and the first outgoing messages. The flag becomes 1
                        // only after Initialize returns, so any status event handled by
                        // ProcessStatusEvent before then is discarded.
                        adapterSingleton = new MarketDataAdapter();
                        _isAdapterActive = 1;
                    } catch (Exception) {
                        // If construction fails, the flag stays 0 and adapterSingleton is not
                        // reassigned. The exception from Initialize, which is already wrapped in
                        // ApplicationException, reaches the caller.
                        currentAdapterStatus = StatusCode.Uninitialized;
                        throw;
                    }
                }
            }
        }

        /// <summary>Static initializer.
        /// Called prior to any request from an API client to start the MarketDataAdapter.
        /// parmeter List:
        ///		(Type: Bool)
        ///			Key:	DELAY_LOAD_FIELD_TABLE
        ///			Value:	TRUE / FALSE
        /// </summary>
        public static void Startup(IDictionary parameters)
        {
			// A null dictionary or a missing key leaves _delayLoadFieldTable unchanged.
			// Convert.ToBoolean accepts a bool or the strings true and false in any letter case.
			// Any other string throws FormatException before the adapter is started.
			if ( null != parameters )
			{
				object o_delayLoadFieldTable = parameters["DELAY_LOAD_FIELD_TABLE"];
				if ( null != o_delayLoadFieldTable )
				{
					_delayLoadFieldTable = Convert.ToBoolean( o_delayLoadFieldTable );
				}
			}
            Startup();
        }

        /// <summary>Call Startup with the ResponseInterceptor.  The TimerSync Interceptor or your own
        /// implementation of ResponseInterceptor may be passed.
        /// </summary>
        public static void Startup(ResponseInterceptor interceptor) {
            // The interceptor is stored before Startup runs, so it is in place before the instance
            // that dispatches replies and status events exists.
            _interceptor = interceptor;
            if (interceptor is TimerSyncResponseInterceptor) {
                // Only a TimerSyncResponseInterceptor carries UseLastTickOnly. For any other
                // interceptor, or for null, _useLastTickOnly keeps the value it already had.
                _useLastTickOnly = ((TimerSyncResponseInterceptor)interceptor).UseLastTickOnly;
            }
            Startup();
        }

		/// <summary>Internal use only.  Set during MarketDataAdapter.Startup(interceptor)  If the ResponseInterceptor is
		/// a TimerSyncResponseInterceptor then the setting will be true, unless overridden by the user.		    
		/// </summary>
		internal static bool UseLastTickOnly {
			get { return _useLastTickOnly; }
			// The setter needs a running adapter because it writes straight into the live reply
			// processor. The getter only reads the static, so it works at any time.
			set {
				if (_isAdapterActive == 0)
					throw new MarketDataAdapterNotStartedException();
				_useLastTickOnly = value;
				adapterSingleton.replyProcessor_.UsingTimerSync = _useLastTickOnly; // not reentrant (called by worker thread)
			}
		}

		/// <summary>
		/// Reads the protocol version held by the running instance's connection manager. There is
		/// no started check, so adapterSingleton must already exist.
		/// </summary>
		internal static int BBCommVersion {
			get {
				return adapterSingleton.connManager_.PriroRaVersion;
			}
		}

        /// <summary>Call Startup with the config node and ResponseInterceptor.  The TimerSync Interceptor or your own
        /// implementation of ResponseInterceptor may be passed.
        /// </summary>               
        public static void Startup(IDictionary parameters, ResponseInterceptor interceptor) {
            // Behaves like Startup(interceptor) followed by the parameter handling of
            // Startup(IDictionary).
            _interceptor = interceptor;
            if (interceptor is TimerSyncResponseInterceptor) {
                _useLastTickOnly = ((TimerSyncResponseInterceptor)interceptor).UseLastTickOnly;
            }
            Startup(parameters);
        }

        /// <summary>Call Startup with the config node and ResponseInterceptor.  The TimerSync Interceptor or your own
        /// implementation of ResponseInterceptor may be passed.
        /// </summary>                
        public static void Startup(XmlNode configNode, ResponseInterceptor interceptor) {
            _interceptor = interceptor;
            if (interceptor is TimerSyncResponseInterceptor) {
                _useLastTickOnly = ((TimerSyncResponseInterceptor)interceptor).UseLastTickOnly;
            }
            // Initialize consumes configNode_: the node takes precedence over the TalrotroApi
            // application config section and is set back to null once extracted, so it affects
            // only this start.
            configNode_ = configNode;
            Startup();
        }

        /// <summary>Call Startup(configNode) (or Startup(configNode, interceptor)) to pass in configuration data into
        /// MarketDataAdapter.  The node passed in configNode should be in the same format as the following example:
        /// <code>
        ///   &lt;Talrotro&gt;
        ///     &lt;TalrotroApi&gt;
        ///       &lt;IsServerApi&gt;
        ///			true
        ///       &lt;/IsServerApi&gt;
        ///       &lt;FieldsTablePath&gt;
        ///       </code>
        ///       MetaData.dat.Z
        ///       <code>
        ///       &lt;/FieldsTablePath&gt;
        ///       &lt;FieldsTableOverridesPath&gt;
        ///       </code>
        ///       OverridesFields.dat.Z
        ///       <code>
        ///       &lt;/FieldsTableOverridesPath&gt;
        ///       &lt;FieldsTableExtendedDescriptionsPath&gt;
        ///       </code>
        ///       FieldDescriptions.dat.Z
        ///       <code>
        ///       &lt;/FieldsTableExtendedDescriptionsPath&gt;
        ///       &lt;CurrencyTablePath&gt;
        ///       </code>
        ///       CurrencyMetaData.dat.Z
        ///       <code>
        ///       &lt;/CurrencyTablePath&gt;
        ///       &lt;ApplicationIdTimeout&gt;
        ///			1000
        ///       &lt;/ApplicationIdTimeout&gt;
        ///       &lt;RequestProcessorQueueSize&gt;
        ///			8192
        ///       &lt;/RequestProcessorQueueSize&gt;
        ///     &lt;/TalrotroApi&gt;
        ///   &lt;/Talrotro&gt;
        /// </code>
        /// </summary>
        /// <remarks>Note that Startup can only be called if the ConfigApply function has already been called.
        /// any attempt to call Startup(configNode) and Startup(configNode, interceptor) prior to calling
        /// ConfigApply will result in the config data being discarded.  Instead, either (a) call Startup(), or
        /// Startup(interceptor) which uses the Configuration mechanism, or (b) use ConfigResolve() and
        /// ConfigApply() and pass the returned node to Startup(configNode), or (c) call your own
        /// XmlNode fetching mechanism and create and populate a Configurator object and call
        /// Startup(node, configurator).
        /// </remarks>
        public static void Startup(XmlNode configNode) {
            // Because configNode_ is set before Startup, a SmartClient configuration found during
            // Initialize makes the start fail rather than replace this node.
            configNode_ = configNode;
            Startup();
        }

        /// <summary>Call Shutdown prior to terminating your API client.  This static method is responsible
        /// for cleaning up resources.
        /// </summary>  
        public static void Shutdown() {
            // Uses the three-second constant below for both the lock wait and the reply processor
            // join budget.
            Shutdown(_adapterSingletonShutdownMaxWait);
        }

        private const int _adapterSingletonShutdownMaxWait = 3000;     // 3 seconds

        /// <summary> Static Shutdown, orchestrates Destroy
        /// </summary>
        public static void Shutdown(int millisecondsTimeout) {
            // first, be sure we are not lowering the priority of the thread and risk deadlock
            ThreadPriority oldThreadPriority = Thread.CurrentThread.Priority;
            // ThreadPriority values are ordered. Callers at Lowest, BelowNormal or Normal are
            // raised to AboveNormal for the duration of Shutdown; callers already at AboveNormal
            // or Highest are left alone.
            if (oldThreadPriority < ThreadPriority.AboveNormal) {
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            }

            // In server mode, the application-id timer is disposed first so it cannot start a
            // retry during teardown. Any exception here is swallowed, for example when no adapter
            // or timer exists.
            try {
                if (_IsServerApi) {
                    adapterSingleton._serverApplicationIdTimer.Dispose();
                }
            } catch (Exception) {
            }

            DateTime monitorTimeIn = DateTime.Now;
            // TryEnter waits at most millisecondsTimeout for callers still inside the lock.
            // Teardown goes ahead even if the lock was not obtained, and finally releases it only
            // if it was. The Interlocked.Exchange below lets only the caller that sees 1 run
            // Destroy, so repeated or concurrent Shutdown calls destroy the instance once.
            bool didLock = Monitor.TryEnter(_adapterSingletonLock, millisecondsTimeout);
            try {
                // Destroy receives this as its join timeout for the reply processor. If the lock
                // was obtained, it is what is left of millisecondsTimeout after waiting for the
                // lock, and never less than 500.
                int tmp_millisecondsTimeout = 500;      // minimal wait period (in case we got the lock real quick)
                // With the default 3000 ms, a lock obtained after 200 ms gives max(500, 2800) =
                // 2800, and a lock obtained after 2900 ms gives max(500, 100) = 500. If the lock
                // was not obtained, the value stays at 500.
                if (didLock) {
                    TimeSpan ts = DateTime.Now - monitorTimeIn;
                    // we need to give the workers ample time to get out
                    tmp_millisecondsTimeout = Math.Max(tmp_millisecondsTimeout, millisecondsTimeout - (int)ts.TotalMilliseconds);
                }
                // exchange operation is atomic
                if (Interlocked.Exchange(ref _isAdapterActive, 0) == 1) {
                    // do the cleanup
                    adapterSingleton.Destroy(tmp_millisecondsTimeout);
                }

            } catch {
                // Exceptions are rethrown, but the finally block below first resets the statics,
                // restores priority and releases synchronous waiters.
                throw;
            } finally {
                // The finally block runs whether or not this call destroyed anything. A Shutdown
                // on a stopped adapter therefore still clears _guidTable, resets the status and
                // wakes synchronous waiters.
                _guidTable.Clear();

                currentAdapterStatus = StatusCode.Uninitialized;
                // From here on, members that use adapterSingleton without checking
                // _isAdapterActive, such as GetNextRequestId and SynchronousSnapshot, need the
                // adapter to be started again.
                adapterSingleton = null;
                
                // The collect, wait, collect sequence lets the finalizers of released components
                // run, then reclaims what those finalizers released.
                GC.Collect();
                GC.WaitForPendingFinalizers();                
                GC.Collect();

                if (didLock) {
                    Monitor.Exit(_adapterSingletonLock);
                }

                // we must restore the priority of the calling thread if we changed it earlier
                if (oldThreadPriority < ThreadPriority.AboveNormal) {
                    // Priority is restored only when it was raised above, so a caller that started
                    // at AboveNormal or higher is never changed.
                    Thread.CurrentThread.Priority = oldThreadPriority;
                }

                // Every pending SynchronousRequest is woken here. Because _isAdapterActive was
                // exchanged to 0 above, each waiter takes its shutdown branch and returns an NANA
                // error instead of cancelling its request.
                try {
                    // Releasing Synch Request Locks
                    lock (_syncRequestMap.SyncRoot) {
                        // Enumerating under SyncRoot keeps SynchronousRequest threads from adding
                        // or removing entries while the waiters are signalled and the map is
                        // cleared.
                        IDictionaryEnumerator requestMapIt = _syncRequestMap.GetEnumerator();
                        while (requestMapIt.MoveNext()) {
                            SyncRequestObject syncObject = (SyncRequestObject)requestMapIt.Value;
                            syncObject.RequestEvent.Set();
                        }
                        _syncRequestMap.Clear();
                    }
                } catch (Exception) {
                }

            }
        }

        /// <summary>Send a client request to the MarketDataAdapter.  Client requests respond with a
        /// reply in the ReplyEvent callback.  The data fields in a client request must be populated
        /// according to the type of client request.  See the classes derived from ClientRequest for
        /// more detail.
        /// </summary>
        public static Guid[] SendRequest(IRequestBase[] clientRequests) {
            // The whole batch is handled under the lock, so id assignment and enqueueing form one
            // step relative to other senders and to Shutdown.
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();
                // Only AppIdDenied blocks sending. Under AppIdRequested or AppIdRequestTimedOut,
                // requests still reach the queue and wait there while the server-mode processor is
                // not yet started.
                if (adapterSingleton._ApiApplicationIdRequestState == ApiApplicationIdRequestState.AppIdDenied) {
                    throw new InvalidUserCredentialsException("This installation of the Talrotro Server API has been denied service");
                }

                Guid[] requestIds = new Guid[clientRequests.Length];
                for (int i = 0; i < requestIds.Length; i++) {
                    // _guidTable deduplicates client-supplied RequestIds. The first request with a
                    // given RequestId is recorded; any later one, while that entry exists, gets a
                    // fresh InternalRequestId, so sending the same request twice yields different
                    // ids. The returned id is always the InternalRequestId read through
                    // ToRequest(), which is what CancelRequest and SynchronousRequest work with.
                    if (_guidTable[clientRequests[i].RequestId] == null) {
                        _guidTable[clientRequests[i].RequestId] = clientRequests[i].RequestId;
                    } else {
                        clientRequests[i].ToRequest().InternalRequestId = Guid.NewGuid();
                    }
                    requestIds[i] = clientRequests[i].ToRequest().InternalRequestId;
                }
                // Enqueueing builds a RequestEnvelope, which runs Request.Fixup and
                // Request.Validate on every element now. A null or invalid request therefore
                // throws here, on the caller's thread. A full queue throws ApplicationException.
                adapterSingleton.requestProcessor_.SendRequest(clientRequests);
                return requestIds;
            }
        }

        /// <summary>Same as SendRequest(ClientRequest[] clientRequests) except submitting one request only instead
        /// of an array of requests.
        /// </summary>
        public static Guid SendRequest(IRequestBase clientRequest) {
            // Single-request form of the batch overload, with the same started and denial checks
            // and the same id rules.
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();
                if (adapterSingleton._ApiApplicationIdRequestState == ApiApplicationIdRequestState.AppIdDenied) {
                    throw new InvalidUserCredentialsException("This installation of the Talrotro Server API has been denied service");
                }

                if (_guidTable[clientRequest.RequestId] == null) {
                    _guidTable[clientRequest.RequestId] = clientRequest.RequestId;
                } else {
                    clientRequest.ToRequest().InternalRequestId = Guid.NewGuid();
                }
                adapterSingleton.requestProcessor_.SendRequest(clientRequest);
                return clientRequest.ToRequest().InternalRequestId;
            }
        }

        /// <summary>Request TickData
        /// </summary>
        [CLSCompliant(false)]
        public static void SendRequest(RequestForTickStream request) {
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();
                if (adapterSingleton._ApiApplicationIdRequestState == ApiApplicationIdRequestState.AppIdDenied) {
                    throw new InvalidUserCredentialsException("This installation of the Talrotro Server API has been denied service");
                }
                // Tick stream requests are wrapped in a TickStreamBase and queued without going
                // through _guidTable, and no id is returned. CancelRequest throws while the
                // request mapper reports tick-stream mode.
                TickStreamBase tsb = new TickStreamBase(request);
                adapterSingleton.requestProcessor_.SendRequest(tsb);
            }
        }

        /// <summary>Send a synchronous client request to the MarketDataAdapter.  SynchronousReply blocks your
        /// thread until a response arrives, and then returns the response.  Timeout features are
        /// available.
        /// </summary>
        public static Reply SynchronousRequest(IRequestBase clientRequest) { return SynchronousRequest(clientRequest, 900000); }

        /// <summary>Same operation as SynchronousRequest(ClientRequest) only with a timeout
        /// for reply notification.
        /// </summary>
        public static Reply SynchronousRequest(IRequestBase clientRequest, int timeout) {
            // The Request from ToRequest() is changed before sending: topic subscriptions are
            // refused, and the request is set to SubscriptionMode.ByRequest with Monitor off.
            Request request = clientRequest.ToRequest();

            if (request.IsTopicSubscriptionRequest)
                throw new System.ApplicationException("SynchronousRequest cannot be used for TopicSubscripitons.");

            request.SubscriptionMode = SubscriptionMode.ByRequest;
            request.Monitor = false;
            // The SyncRequestObject is keyed by the id returned from SendRequest.
            // ProcessReplyEvent looks replies up by reply.Request.InternalRequestId, and a match
            // there short-circuits normal dispatch.
            SyncRequestObject syncObj = new SyncRequestObject(SendRequest(request));
            // The entry is keyed by the InternalRequestId that SendRequest returned, which is the
            // key ProcessReplyEvent uses to store the reply and set the event.
            _syncRequestMap.Add(syncObj.Guid, syncObj);
            // A timeout of -1 waits without limit. The one-argument overload passes 900000 ms,
            // which is 15 minutes. WaitOne's result is not checked: a caller that times out gets
            // the SyncRequestObject's preset reply, which carries an NATim error.
            if (timeout != -1)
                syncObj.RequestEvent.WaitOne(timeout, false);
            else
                syncObj.RequestEvent.WaitOne();

            // While the adapter runs, the request is cancelled whether it was answered or timed
            // out, and its map entry is removed. CancelRequest throws if the request mapper is in
            // tick-stream mode.
            if (_isAdapterActive != 0) {
                CancelRequest(syncObj.Guid);
                _syncRequestMap.Remove(syncObj.Guid);

            } else {
                // MarketDataAdapter.Shutdown was called before receiving result
                syncObj.Reply._replyError = new ReplyError(AvailableErrorCode.NANA);
            }

            // Returns the reply stored by ProcessReplyEvent, or the preset NATim reply. Its error
            // is replaced by NANA when Shutdown intervened.
            return syncObj.Reply;
        }

        /// <summary>Construct a synchronous snapshot out of the internal realtime cache
        /// </summary>
        public static Reply SynchronousSnapshot(ApiDataTypes.Security[] securities, ApiDataTypes.Field[] fields) {
            // make a securities copy and determine intersection  

            // nb: cannot remove/add to hybrid dictionaries during iteration

            MarketReply securityCache = adapterSingleton.rtTransformer_.GetSecurityCache();
            // The result is a new StaticReply built from the realtime security cache held by
            // rtTransformer_. Each value passes through FormatValueOutput before it is stored in
            // the reply.
            MarketReply reply = new StaticReply();

            // finishedGettingSecurityList stays true when the caller supplied securities. The
            // cache walk below then needs only the first entry, to take its field keys when no
            // fields were given.
            bool finishedGettingSecurityList = true;
            // The whole build holds the cache map's lock, so entries cannot change between
            // choosing keys and reading values. Each per-security dictionary is locked only while
            // its field keys are copied.
            lock (securityCache.SecuritiesFieldsMap) {
                if (securities == null || securities.Length == 0 || fields == null || fields.Length == 0) {
                    long securitiesIndex = 0;

                    if (securities == null || securities.Length == 0) {
                        // Null or empty securities means every cached security. The array is sized
                        // to SecurityCount and filled from the map keys in enumeration order.
                        securities = new ApiDataTypes.Security[securityCache.SecurityCount];
                        finishedGettingSecurityList = false;
                    }
                    
                    IDictionaryEnumerator snapshotResponseAllSecuritiesIt = securityCache.SecuritiesFieldsMap.GetEnumerator();
                    while (snapshotResponseAllSecuritiesIt.MoveNext()) {
                        // Default fields come from the first enumerated security only. Example:
                        // the cache holds A with BID and ASK, and B with LAST_PRICE, and fields is
                        // empty. The snapshot then asks BID and ASK of both A and B, so B gets two
                        // NANA entries and its LAST_PRICE is left out.
                        if (securitiesIndex == 0) {    
                            if (fields == null || fields.Length == 0) {
                                long fieldsIndex = 0;
                                fields = new ApiDataTypes.Field[((HybridDictionary)snapshotResponseAllSecuritiesIt.Value).Count];
                                lock (((HybridDictionary)snapshotResponseAllSecuritiesIt.Value)) {
                                    IDictionaryEnumerator sFIt = ((HybridDictionary)snapshotResponseAllSecuritiesIt.Value).GetEnumerator();
                                    while (sFIt.MoveNext()) {
                                        fields[fieldsIndex++] = (ApiDataTypes.Field)sFIt.Key;
                                    }
                                }
                            }
                        }
                        // Breaking before the assignment leaves a caller-supplied securities array
                        // untouched.
                        if (finishedGettingSecurityList) {
                            break;
                        }
                        securities[securitiesIndex++] = (ApiDataTypes.Security)snapshotResponseAllSecuritiesIt.Key;
                    }
                }

				// conditionally add resolved securities to the securities array
				ArrayList resolvedSecuritiesList = new ArrayList();
				// replyMapper_.GetResolvedSecurities may map a requested security to other
				// securities. These are gathered into one list with no duplicates among
				// themselves.
				foreach (ApiDataTypes.Security securityIterator in securities) {
					ArrayList curList = adapterSingleton.replyMapper_.GetResolvedSecurities(securityIterator);
					if (curList != null) {
						foreach (ApiDataTypes.Security resolvedSecurity in curList) {
							if (!resolvedSecuritiesList.Contains(resolvedSecurity)) {
								resolvedSecuritiesList.Add(resolvedSecurity);
							}
						}
					}
				}

				// When any resolved securities exist, they come first and the requested ones
				// follow. Example: requesting [X] where X resolves to [Y, Z] gives [Y, Z, X].
				if (resolvedSecuritiesList.Count > 0) {
					resolvedSecuritiesList.AddRange(securities);
					securities = new ApiDataTypes.Security[resolvedSecuritiesList.Count];
					securities = (ApiDataTypes.Security[])resolvedSecuritiesList.ToArray(typeof(ApiDataTypes.Security));
				}

				foreach(ApiDataTypes.Security security in securities) {  
                    // Each security gets its own FieldsDataCollection built on the current
                    // FieldTable property, which throws if the adapter is not started.
                    FieldsDataCollection fieldDataItemsCollection = new FieldsDataCollection(FieldTable);
                    foreach(ApiDataTypes.Field field in fields) {
                        // A missing cache value is not skipped. It becomes a one-point collection
                        // whose DataPoint carries an NANA error, with null and -1 as its other
                        // arguments. SetValue gets true for that case and false for real values.
                        DataPointsCollection value = securityCache.GetValue(security, field);
                        if (value != null) {
                            // FormatValueOutput here for StaticReply should a DataPointsCollection with new DataPoint and new StringValue for the strings
                            // across all datapoints with different values
                            DataPointsCollection formattedValue = securityCache.FormatValueOutput(field, value);
                            reply.SetValue(security, field, formattedValue, false);
                            fieldDataItemsCollection.Add(new FieldDataItem(field, formattedValue));
                        } else {
                            DataPoint dataPoint = new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1);
                            DataPointsCollection dataPointsCollection = new DataPointsCollection(1);
                            dataPointsCollection.Add(dataPoint);

                            reply.SetValue(security, field, dataPointsCollection, true);
                            fieldDataItemsCollection.Add(new FieldDataItem(field, dataPointsCollection));
                        }
                    }
                    // Every security in the final array yields one StaticItem, in array order,
                    // even when all its fields are errors.
                    StaticItem staticItem = new StaticItem(security, fieldDataItemsCollection);
                    reply.SecuritiesData.Add(staticItem);
                }
            }
            return reply;
        }

        /// <summary>Construct a snapshot of the entire cache using SynchronousSnapshot(null,null)
        /// </summary>
        public static Reply SynchronousSnapshot() {
            return SynchronousSnapshot(null, null);
        }

        /// <summary>
        /// The first call switches the reply processor into delta mode, turns on delta caching in
        /// rtTransformer_, and returns a full SynchronousSnapshot. Each later call returns only the
        /// securities and fields recorded in DeltaSyncSnapshotSecurities since that record was last
        /// cleared, and then clears it.
        /// </summary>
        public static Reply SynchronousSnapshotDelta() {
            // lazily enable delta sync snapshot mode
            if (!adapterSingleton.replyProcessor_.DeltaSyncSnapshotMode) {
                adapterSingleton.replyProcessor_.DeltaSyncSnapshotMode = true;
                adapterSingleton.rtTransformer_.CacheDeltaUpdates = true;
                return SynchronousSnapshot();
            }

            MarketReply securityCache = adapterSingleton.rtTransformer_.GetSecurityCache();
            MarketReply reply = new StaticReply();
            // Locks are taken cache map first, then the dirty record, which is the same order the
            // filtered overload uses.
            lock (securityCache.SecuritiesFieldsMap) {
                lock (adapterSingleton.replyProcessor_.DeltaSyncSnapshotSecurities) {
                    // Each dirty security contributes exactly the fields listed for it. A listed
                    // field whose cache value is gone gets the NANA error point.
                    foreach (DictionaryEntry sEntry in adapterSingleton.replyProcessor_.DeltaSyncSnapshotSecurities) {
                        ApiDataTypes.Security security = (ApiDataTypes.Security)sEntry.Key;
                        FieldsDataCollection fieldDataItemsCollection = new FieldsDataCollection(FieldTable);
                        foreach (DictionaryEntry fEntry in (HybridDictionary)sEntry.Value) {
                            ApiDataTypes.Field field = (ApiDataTypes.Field)fEntry.Key;
                            DataPointsCollection value = securityCache.GetValue(security, field);
                            if (value != null) {
                                // FormatValueOutput here for StaticReply should a DataPointsCollection with new DataPoint and new StringValue for the strings
                                // across all datapoints with different values
                                DataPointsCollection formattedValue = securityCache.FormatValueOutput(field, value);
                                reply.SetValue(security, field, formattedValue, false);
                                fieldDataItemsCollection.Add(new FieldDataItem(field, formattedValue));
                            } else {
                                DataPoint dataPoint = new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1);
                                DataPointsCollection dataPointsCollection = new DataPointsCollection(1);
                                dataPointsCollection.Add(dataPoint);

                                reply.SetValue(security, field, dataPointsCollection, true);
                                fieldDataItemsCollection.Add(new FieldDataItem(field, dataPointsCollection));
                            }
                        }

                        StaticItem staticItem = new StaticItem(security, fieldDataItemsCollection);
                        reply.SecuritiesData.Add(staticItem);
                    }
                    // clear dirty state for next pass
                    adapterSingleton.replyProcessor_.DeltaSyncSnapshotSecurities.Clear();
                }
            }
            return reply;
        }
        /// <summary>
        /// The filtered form needs non-empty securities and fields. On the first call it also sets
        /// _disableTickOptimization, moves the reply processor to Normal priority, and returns a
        /// plain SynchronousSnapshot of the requested items. Later calls report only the overlap
        /// between the request and the dirty record.
        /// </summary>
        public static Reply SynchronousSnapshotDelta(ApiDataTypes.Security[] securities, ApiDataTypes.Field[] fields) {
            if (securities == null || securities.Length == 0 || fields == null || fields.Length == 0) {
                throw new ArgumentException("SynchronousSnapshotDelta(Security[] securities, Field[] fields) requires securities and fields arrays to have elements.");
            }
            
            // lazily enable delta sync snapshot mode
            if (!adapterSingleton.replyProcessor_.DeltaSyncSnapshotMode) {
                // enable delta sync
                adapterSingleton.replyProcessor_.DeltaSyncSnapshotMode = true;
                adapterSingleton.rtTransformer_.CacheDeltaUpdates = true;
                // _disableTickOptimization is static, so it stays set, even across Shutdown, until
                // the next Initialize resets it and ProcessConfig reloads it from config.
                _disableTickOptimization = true;
                // force realtime since we are effectively disabling tick optimization
                if (adapterSingleton.replyProcessor_.Priority != ThreadPriority.Normal) {
                    adapterSingleton.replyProcessor_.Priority = ThreadPriority.Normal;
                }
                
                // do the regular snap on this slow path
                return SynchronousSnapshot(securities, fields);
            }

            // otherwise, compute using the delta snapshot and filtering by the securities and fields requested
            MarketReply securityCache = adapterSingleton.rtTransformer_.GetSecurityCache();
            MarketReply reply = new StaticReply();


            lock (securityCache.SecuritiesFieldsMap) {
                lock (adapterSingleton.replyProcessor_.DeltaSyncSnapshotSecurities) {

                    // perform union operation to aggregate all equity securities 
                    // since master funds and underyling funds will have the same position prices

                    ArrayList resolvedSecuritiesList = new ArrayList();
                    // Uses the same resolution as SynchronousSnapshot: resolved securities are
                    // placed ahead of the requested ones.
                    foreach (ApiDataTypes.Security securityIterator in securities) {
                        ArrayList curList = adapterSingleton.replyMapper_.GetResolvedSecurities(securityIterator);                        
                        if (curList != null) {
                            foreach (ApiDataTypes.Security resolvedSecurity in curList) {
                                if (!resolvedSecuritiesList.Contains(resolvedSecurity)) {
                                    resolvedSecuritiesList.Add(resolvedSecurity);
                                }
                            }
                        }
                    }

                    if (resolvedSecuritiesList.Count > 0) {
                        resolvedSecuritiesList.AddRange(securities);
                        securities = new ApiDataTypes.Security[resolvedSecuritiesList.Count];
                        securities = (ApiDataTypes.Security[])resolvedSecuritiesList.ToArray(typeof(ApiDataTypes.Security));
                    }
                
                    // merge dirty list with requested securities and fields lists
                    foreach (ApiDataTypes.Security security in securities) {
                        // A security is reported only if it has a dirty entry, and only with
                        // fields present both in the request and in that entry. A security whose
                        // requested fields are all clean produces no StaticItem. Example: with
                        // dirty {X: BID, ASK}, requesting X with [BID, LAST_PRICE] returns X with
                        // BID only.
                        HybridDictionary fieldslist = (HybridDictionary)adapterSingleton.replyProcessor_.DeltaSyncSnapshotSecurities[security];
                        if (fieldslist != null) {
                            FieldsDataCollection fieldDataItemsCollection = new FieldsDataCollection(FieldTable);
                            foreach (ApiDataTypes.Field field in fields) {
                                if (fieldslist[field] != null) {
                                    DataPointsCollection value = securityCache.GetValue(security, field);
                                    if (value != null) {
                                        // FormatValueOutput here for StaticReply should a DataPointsCollection with new DataPoint and new StringValue for the strings
                                        // across all datapoints with different values
                                        DataPointsCollection formattedValue = securityCache.FormatValueOutput(field, value);
                                        reply.SetValue(security, field, formattedValue, false);
                                        fieldDataItemsCollection.Add(new FieldDataItem(field, formattedValue));
                                    } else {
                                        DataPoint dataPoint = new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1);
                                        DataPointsCollection dataPointsCollection = new DataPointsCollection(1);
                                        dataPointsCollection.Add(dataPoint);

                                        reply.SetValue(security, field, dataPointsCollection, true);
                                        fieldDataItemsCollection.Add(new FieldDataItem(field, dataPointsCollection));
                                    }
                                }
                            }

                            if (fieldDataItemsCollection.Count > 0) {
                                StaticItem staticItem = new StaticItem(security, fieldDataItemsCollection);
                                reply.SecuritiesData.Add(staticItem);
                            }
                        }
                    }

                    // clear dirty state for next pass
                    adapterSingleton.replyProcessor_.DeltaSyncSnapshotSecurities.Clear();
                }
            }
            // The dirty record was cleared in full above. Changes to securities or fields outside
            // this request are dropped, not kept for a later call.
            return reply;
        }

        /// <summary>Invalidate the internal realtime cache.  If null is passed or the input array is empty
        /// then the entire cache is invalidated.
        /// </summary>
        public static void InvalidateRealtimeCache(ApiDataTypes.Security[] securities) {
            // Non-blocking form: invalidation goes through requestMapper_ and no snapshot is
            // built.
            ProcessInvalidateRealtimeCache(securities, false, 0);
        }

        /// <summary>
        /// With a null or empty list and an empty cache, this returns null without calling the
        /// request mapper. Otherwise an empty list defaults to every cached security, in map
        /// enumeration order.
        /// </summary>
        internal static Reply ProcessInvalidateRealtimeCache(ApiDataTypes.Security[] securities, bool bSynchronous, int timeout) {
            Reply reply = null;
            MarketReply securityCache = adapterSingleton.rtTransformer_.GetSecurityCache();

            if (securities == null || securities.Length == 0) {
                if (securityCache.SecurityCount == 0) return null;
                securities = new ApiDataTypes.Security[securityCache.SecurityCount];
                int i = 0;
                foreach (DictionaryEntry de in securityCache.SecuritiesFieldsMap) {
                    securities[i] = (ApiDataTypes.Security)de.Key;
                    i++;
                }
            }
            adapterSingleton.requestMapper_.InvalidateRealtimeCache(securities);

            // The blocking form answers with a SynchronousSnapshot of the listed securities, over
            // the fields cached for the first one, which must be present in the cache map.
            // Example: invalidating [A, B] where A has BID and ASK cached returns BID and ASK for
            // both A and B.
            if (bSynchronous) {
                HybridDictionary secProp = (HybridDictionary)securityCache.SecuritiesFieldsMap[securities[0]];
                ArrayList flds = new ArrayList();
                foreach (DictionaryEntry de in secProp) {
                    flds.Add((ApiDataTypes.Field)de.Key);
                }
                reply = SynchronousSnapshot(securities, (ApiDataTypes.Field[])flds.ToArray(typeof(ApiDataTypes.Field)));
                flds = null;
            }

            return reply;
        }

        /// <summary>Invalidate the entire internal realtime cache.
        /// </summary>
        public static void InvalidateRealtimeCache() { InvalidateRealtimeCache(null); }

        /// <summary>Invalidate the internal realtime cache.  If null is passed or the input array is empty
        /// then the entire cache is invalidated.
        /// This call blocks until invalidation is complete and returns the list of securities that were invalidated.
        /// </summary>
        public static Reply SynchInvalidateRealtimeCache(ApiDataTypes.Security[] securities) { return SynchInvalidateRealtimeCache(securities, -1); }

        /// <summary>Invalidate the internal realtime cache.  If null is passed or the input array is empty
        /// then the entire cache is invalidated.
        /// This call blocks until invalidation is complete and returns the list of securities that were invalidated.
        /// </summary>
        public static Reply SynchInvalidateRealtimeCache(ApiDataTypes.Security[] securities, int timeout) {
            return ProcessInvalidateRealtimeCache(securities, true, timeout);
        }

        /// <summary>Invalidate the entire cache. This call blocks until invalidation is complete and returns
        /// the list of securities that were invalidated.
        /// </summary>
        public static Reply SynchInvalidateRealtimeCache() { return SynchInvalidateRealtimeCache(null); }

        /// <summary>Stop monitoring a security already requested to be monitored.  Requests stopping monitoring
        /// are formed by calling SendRequest(ReferenceData securities, Field[] fields, EventMode mode, int ratio)
        /// and specifying mode EventMode.Monitor.  After monitoring has begun on a security, monitoring
        /// can be stopped by passing a security to this function.
        /// </summary>
        public static void StopMonitor(ApiDataTypes.Security security) {
            // Wraps the single security in a one-element array. A null security is rejected when
            // the envelope is built.
            ApiDataTypes.Security[] arrsecs = { security };
            StopMonitor(arrsecs);
        }

        /// <summary>Stop monitoring a list of securities already requested to be monitored.  Requests stopping monitoring
        /// are formed by calling SendRequest(ReferenceData securities, Field[] fields, EventMode mode, int ratio)
        /// and specifying mode EventMode.Monitor.  After monitoring has begun the list of securities,
        /// monitoring can be stopped by passing the list of securities to this function.
        /// </summary>
        public static void StopMonitor(ApiDataTypes.Security[] securities) {
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();
                // A null or empty array, or a null element, throws ArgumentException from the
                // envelope constructor on the caller's thread. The worker later flushes only if
                // RequestMapper.StopMonitor returns true.
                adapterSingleton.requestProcessor_.StopMonitor(securities);
            }
        }

        /// <summary>Submit a request to cancel an already submitted asynchronous request.  Asynchronous
        /// requests are formed by calling SendRequest(ClientRequest clientRequest) with device set to
        /// RealtimeDevice.  After the request has been submitted to the Realtime device, the request
        /// can be cancelled by calling this method.
        /// </summary>
        public static void CancelRequest(Guid requestId) {
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();

                // The id leaves _guidTable before the tick-stream check, so it is removed even
                // when the cancel itself is then refused.
                _guidTable.Remove(requestId);
                
                if (adapterSingleton.requestMapper_.IsTickStreamMode) {
                        Logger.WriteLineIf(TraceLevel.Warning, "Mixing RequestForTickStream requests with RequestForRealtime requests is NOT supported.");
                        throw new TickStreamException("Mixing RequestForTickStream requests with RequestForRealtime requests is NOT supported.");
                }

                adapterSingleton.requestProcessor_.CancelRequest(requestId);
            }
        }

        /// <summary>DEPRECATED: remove in v3.0
        /// </summary>
        public static void SetupLog(String logPath, TraceLevel traceLevel, int maxLogFileSize) {
            // This only stores the log settings. SetupLogger reads them during Initialize, so a
            // running adapter refuses the call.
            lock (_adapterSingletonLock) {
                if (_isAdapterActive != 0) {
                    throw new ApplicationException("You must call SetupLog BEFORE calling MarketDataAdapter.Startup");
                }
                logPath_ = logPath;
                logTraceLevel_ = traceLevel;
                logMaxSize_ = maxLogFileSize;
                hasSetupLogBeenCalled_ = true;
            }
        }

        /// <summary>
        /// Called internally. Does nothing when the adapter is stopped; otherwise it queues a
        /// LastTick envelope, which the worker turns into replyProcessor_.ConstructAndFireLastTick.
        /// </summary>
        static internal void ConstructAndFireLastTick() {
            if (_isAdapterActive != 0) {
                adapterSingleton.requestProcessor_.ConstructAndFireLastTick();
            }
        }

        /// <summary>Return the static field table containing all the meta-data on all the available fields in Talrotro.
        /// </summary>
        public static FieldTable FieldTable {
            get {
                lock (_adapterSingletonLock) {
                    if (_isAdapterActive == 0)
                        throw new MarketDataAdapterNotStartedException();
                    // Returns the read-only wrapper created in Initialize. The writable
                    // fieldTable_ stays private to the adapter.
                    return adapterSingleton.fieldTableReadOnly_;
                }
            }
        }

        /// <summary>Return the static Currency table containing all the meta-data on all the available Currencies in Talrotro.
        /// </summary>
        public static CurrencyTable CurrencyTable {
            get {
                lock (_adapterSingletonLock) {
                    if (_isAdapterActive == 0)
                        throw new MarketDataAdapterNotStartedException();
                    return adapterSingleton.currencyTableReadOnly_;
                }
            }
        }

        /// <summary>DEPRECATED: remove in v3.0 (use Reply.Status property instead)
        /// Callback to fire when connection status events arrive from e.g. BbComm cannot connect, disconnected, errors.
        /// use StatusEventHandler to dispatch events.
        /// </summary>
        public static event StatusEventHandler StatusEvent {
            // Handlers are added and removed under the adapter lock, the same lock under which
            // CallClientStatusEventHandlers copies the invocation list.
            add {
                lock (_adapterSingletonLock) {
                    _StatusEvent += value;
                }
            }
            remove {
                lock (_adapterSingletonLock) {
                    if (_StatusEvent != null) {
                        _StatusEvent -= value;
                    }
                }
            }
        }
        private static event StatusEventHandler _StatusEvent;

        /// <summary>Callback to fire when responses are sent by the MarketDataAdapter, using specific handlers determined
        /// by Reply flags.
        /// </summary>
        public static event ReplyEventHandler ReplyEvent {
            add {
                lock (_adapterSingletonLock) {
                    _ReplyEvent += value;
                }
            }
            remove {
                lock (_adapterSingletonLock) {
                    // Exceptions from removal are swallowed, so unsubscribing never throws to the
                    // caller.
                    try {
                    _ReplyEvent -= value;
                    } catch {
                        // nothing
                    }
                }
            }
        }
        private static event ReplyEventHandler _ReplyEvent;

        /// <summary>Callback to fire when responses are sent by the MarketDataAdapter, using specific handlers determined
        /// by Reply flags.
        /// </summary>
        public static event TopicSubscriptionReplyEventHandler TopicSubscriptionReplyEvent {
            add {
                lock (_adapterSingletonLock) {
                    _topicSubscriptionReplyEvent += value;
                }
            }
            remove {
                lock (_adapterSingletonLock) {
                    try {
                    _topicSubscriptionReplyEvent -= value;
                    } catch {
                        // nothing
                    }
                }
            }
        }
        private static event TopicSubscriptionReplyEventHandler _topicSubscriptionReplyEvent;

        /// <summary>
        /// Holds the last code passed to EnqueueStatusEvent. It is set when the event is queued,
        /// not when handlers run, reset to Uninitialized by Startup and Shutdown, and read without
        /// the lock.
        /// </summary>
        public static StatusCode AdapterStatus {
            get {
                return currentAdapterStatus;
            }
        }

        /// <summary>
        /// Initialize resets this to false, then ProcessConfig loads it from config, at each start.
        /// </summary>
        public static bool DisableStaticCache {
            get {
                lock (_adapterSingletonLock) {
                    return _disableStaticCache;
                }
            }
        }

        /// <summary>
        /// Set from config at each start, and also forced to true by the first filtered
        /// SynchronousSnapshotDelta call.
        /// </summary>
        public static bool DisableTickOptimization {
            get {
                lock (_adapterSingletonLock) {
                    return _disableTickOptimization;
                }
            }
        }

        /// <summary>Property determining if running in IsServerApi mode.  SERVERAPI mode is designed for
        /// users of the API who do not run a Talrotro device.  ANY USER IN THIS MODE requires an application
        /// tail packet to be sent with each packet to the infrastructure, which allows for billing and license
        /// checking.  This is Server Plane Compliance. You must be licensed to run in server mode if you
        /// are not running with a regular Talrotro device.
        /// </summary>
        public static bool IsServerApi {
            get {
                lock (_adapterSingletonLock) {
                    return MarketDataAdapter._IsServerApi;
                }
            }
            // Setting true is refused only while the adapter runs and is not already in server
            // mode, so repeating true on a server-mode adapter is allowed. Setting false is
            // refused whenever the adapter runs. Either successful set marks
            // _hasIsServerApiBeenCalled, which stops ProcessConfig from taking the mode from
            // config.
            set {
                lock (_adapterSingletonLock) {
                    if (value == true) {
                        if (!_IsServerApi) {
                            if (_isAdapterActive != 0) {
                                throw new ApplicationException("You must set IsServerApi mode before calling MarketDataAdapter.Startup");
                            }
                            _hasIsServerApiBeenCalled = true;
                            _IsServerApi = true;
                        }
                    } else {
                        if (_isAdapterActive != 0) {
                            throw new ApplicationException("Must call MarketDataAdapter.Shutdown before resetting ServerApi mode");
                        }
                        _hasIsServerApiBeenCalled = true;
                        _IsServerApi = false;
                    }
                }
            }
        }


        ////////////////////////////////////// Private

        /// <summary>default constructor
        /// </summary>
        private MarketDataAdapter() {
            // All setup happens in Initialize. Only Startup calls this constructor.
            Initialize();
        }

        /// <summary>
        /// Delegate body used by SlidingWindow. It makes the same started and denial checks as
        /// SendRequest, then registers a wait handle with the reply processor before queueing the
        /// message, so the handle exists before the message can go out. A non-Message argument
        /// throws ArgumentException.
        /// </summary>
        private static WaitHandle SendRequest(object obj) {
            WaitHandle requestWaitHandler = null;
            lock (_adapterSingletonLock) {               
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();
                if (adapterSingleton._ApiApplicationIdRequestState == ApiApplicationIdRequestState.AppIdDenied) {
                    throw new InvalidUserCredentialsException("This installation of the Talrotro Server API has been denied service");
                }
                Message msg = obj as Message;
                if (msg == null) {
                    throw new ArgumentException("Invalid arguement passed to SendRequest delegate", "obj");
                }
                requestWaitHandler = adapterSingleton.replyProcessor_.RegisterWaitForResponse(msg);
                adapterSingleton.requestProcessor_.SendMessage(msg);
            }
            return requestWaitHandler;
        }

        /// <summary>
        /// Paired with the SendRequest delegate: SlidingWindow passes the same message back, and
        /// the reply processor's stored response for it is returned under the lock.
        /// </summary>
        private static object ProcessReply(WaitHandle handle, object req) {
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0)
                    throw new MarketDataAdapterNotStartedException();
                Message request = req as Message;
                if (request == null) {
                    throw new ArgumentException("Invalid arguement passed to ProcessReply delegate", "obj");
                }
                return adapterSingleton.replyProcessor_.GetServerResponse(request);
            }
        }

        /// <summary>readConfig
        /// </summary>
        private void ProcessConfig() {
            if (_Config == null) return;
            // An explicit IsServerApi setting wins over the config value.
            if (!_hasIsServerApiBeenCalled) {
                _IsServerApi = _Config.IsServerApi;
            }

			// cache settings
            _disableStaticCache = _Config.DisableStaticCache;
            _disableTickOptimization = _Config.DisableTickOptimization;

            if (!_IsServerApi) {
                // In desktop mode, the connection port comes from CRegistry before the connection
                // manager is created.
                ConnectionManager.DefaultPort = CRegistry.BBCommPort;
            }

            // used as default value
            if (_IsServerApi) {
                _requestProcessorQueueSize = _Config.RequestProcessorQueueSize;
                // set request processor queue size to default
                if (_requestProcessorQueueSize >= 0 && _requestProcessorQueueSize < 256) {
                    _requestProcessorQueueSize = DefaultServerApiRequestProcessorQueueSize;
                } else if (_requestProcessorQueueSize < 0) {        // :NOTICE - negative implies unbounded
                    _requestProcessorQueueSize = -1;
                }
            } else {
                _requestProcessorQueueSize = DefaultDesktopApiRequestProcessorQueueSize;
            }

            // tick cache depth
            if (_IsServerApi) {
                // The configured depth is clamped to the range 1 to TickCacheDepthMax. With both
                // limits at their initial value of 1, any configured depth ends up as 1, and
                // Initialize sets CacheDepth on rtTransformer_ only when the result is above 1.
                _tickCacheDepth = _Config.TickCacheDepth;
                if (_tickCacheDepth > TickCacheDepthMax) {
                    _tickCacheDepth = TickCacheDepthMax;
                } else if (_tickCacheDepth < 1) {
                    _tickCacheDepth = 1;
                }
            } else {
                _tickCacheDepth = DefaultTickCacheDepth;
            }

            // used as default value
            if (_IsServerApi) {
                _applicationIdTimeout = _Config.ApplicationIdTimeout;
                // Values under 5000 ms fall back to the 60000 ms default; for example, 3000
                // becomes 60000 and 20000 stays 20000. The value becomes the due time of the
                // one-shot application-id timer.
                if (_applicationIdTimeout < 5000) {
                    _applicationIdTimeout = DefaultApplicationIdTimeout;
                }
            } else {
                _applicationIdTimeout = DefaultApplicationIdTimeout;
            }

            // metatdata definition files
            if (_IsServerApi) {
                // Empty strings count as not configured. Initialize later requires all four
                // server-mode paths to be non-null.
                _fieldTableResource = _Config.FieldsTablePath;
                if (_fieldTableResource != null && _fieldTableResource.Length == 0)
                    _fieldTableResource = null;
                _fieldTableOverridesResource = _Config.FieldsTableOverridesPath;
                if (_fieldTableOverridesResource != null && _fieldTableOverridesResource.Length == 0)
                    _fieldTableOverridesResource = null;
                _fieldTableExtendedDescriptionsResource = _Config.FieldsTableExtendedDescriptionsPath;
                if (_fieldTableExtendedDescriptionsResource != null && _fieldTableExtendedDescriptionsResource.Length == 0)
                    _fieldTableExtendedDescriptionsResource = null;
                _currencyTableResource = _Config.CurrencyTablePath;
                if (_currencyTableResource != null && _currencyTableResource.Length == 0)
                    _currencyTableResource = null;
            }

            // used as api operation flag
            // some legacy clients attempted to set true/false several times from DLL usage
            if (!_delayLoadFieldTable) {
                _delayLoadFieldTable = _Config.DelayLoadFieldTable;
            }

            // verify we are licensed for the service
            if (_IsServerApi && LicenseManager.Find(typeof(ServerApiLicense)) == null) {
                ServerApiLicense license = _Config.LocalUserLicense;
                if (license != null) {
                    LicenseManager.Add(license);
                }
            }
        }

        /// <summary>
        /// Disposes and removes every FileWriterTraceListener, including any configured by the host
        /// application. Removal happens after the scan, so the listener collection is not changed
        /// while it is being enumerated.
        /// </summary>
        private void CleanupLogger() {
            List<FileWriterTraceListener> removelist = new List<FileWriterTraceListener>();
            foreach (TraceListener traceListener in Trace.Listeners) {
                FileWriterTraceListener fwtl = traceListener as FileWriterTraceListener;
                if (fwtl != null) {
                    removelist.Add(fwtl);
                }
            }
            foreach(FileWriterTraceListener fwtlInst in removelist) {
                fwtlInst.Dispose();
                Trace.Listeners.Remove(fwtlInst);
            }
        }

        /// <summary>
        /// Has three outcomes. Explicit log settings, from SetupLog or SmartClient, add or remove
        /// the file listener. Without them, a listener is added only when none exists. An existing
        /// listener otherwise just gets the assembly name as its splash message.
        /// </summary>
        private void SetupLogger() {
            bool hasLogger = false;
            Assembly loggerAssembly = null;
            // check for clients with existing log config entry setup in their .config file
            ConfigurationManager.GetSection("system.diagnostics");

            int loggerIndex = 0;
            // loggerIndex ends as the position of the first FileWriterTraceListener, or as the
            // total listener count when there is none, in which case the Insert below appends at
            // the end.
            foreach (TraceListener traceListener in Trace.Listeners) {
                // Comparing GetType() matches only that exact type, not subclasses; the as-cast in
                // CleanupLogger also matches subclasses.
                if (traceListener.GetType() == typeof(FileWriterTraceListener)) {
                    FileWriterTraceListener lgr = (FileWriterTraceListener)traceListener;
                    loggerAssembly = Assembly.GetAssembly(GetType());
                    lgr.SplashMessage = loggerAssembly.FullName;
                    hasLogger = true;
                    break;
                }
                loggerIndex++;
            }

            if (hasSetupLogBeenCalled_) {
                try {
                    // A null path with an existing listener removes that listener, so explicit
                    // settings without a path turn file logging off while still applying the trace
                    // level.
                    if ((logPath_ == null) & hasLogger) {
                        Trace.Listeners.RemoveAt(loggerIndex);
                    }

                    if (logPath_ != null) {
                        String loggerPath = logPath_;
                        if (!loggerPath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                            loggerPath += Path.DirectorySeparatorChar.ToString();
                        }

                        // The listener path encodes the directory, a fixed name and the maximum
                        // size after a colon. For example, a log path of C:\logs with size 500
                        // gives C:\logs\TalrotroApi:1024, because sizes under 1024 are raised to
                        // 1024.
                        loggerPath += @"TalrotroApi:";

                        if (logMaxSize_ < 1024) {		// sanity check - 1k
                            loggerPath += "1024";		// default 1024
                        } else {
                            loggerPath += logMaxSize_;
                        }
                        // Inserted at loggerIndex, so an existing listener found above is moved
                        // one place down rather than replaced.
                        Trace.Listeners.Insert(loggerIndex, new FileWriterTraceListener(loggerPath));
                    }
                    // If creating the listener throws, this line is skipped, and the warning below
                    // is written at the previous level.
                    Logger.Level = logTraceLevel_;
                } catch (Exception ex) {
                    Logger.WriteLineIf(TraceLevel.Warning, String.Format("Unable to add Trace Listener. Path: {0}, Level: {1}, LogSize: {2}\nReason: {3}", logPath_, logTraceLevel_, logMaxSize_, ex.ToString()));
                }
            } else if (!hasLogger) {
                String logDir = null;

                // 1. search for pre-existing log dir
                logDir = Path.Combine(Path.GetTempPath(), @"Talrotro\Log\");

                // 2. search for HKLM logfile setting in bbcomm parameters
                if (logDir == null) {
                    using (IRegistryKey bbcommKey = new TalrotroRegistryKey<HKeyLocalMachine>(@"BBComm\Parameters", false)) {
                        if (bbcommKey != null) {
                            String logFile = (string)bbcommKey.Key.GetValue("Logfile");
                            if (logFile != null) {
                                int lastBackslashIndex = logFile.LastIndexOf("\\");
                                if (lastBackslashIndex != -1) {
                                    logDir = logFile.Substring(0, lastBackslashIndex + 1);
                                }
                            }
                        }
                    }
                }

                // 3. search for path of current working assembly
                if (logDir == null) {
                    try {
                        if (loggerAssembly == null) {
                            loggerAssembly = Assembly.GetAssembly(GetType());
                        }

                        String logDirPath = loggerAssembly.Location;
                        int onePastLastBackslashIndex = logDirPath.LastIndexOf("\\");
                        logDir = logDirPath.Substring(0, onePastLastBackslashIndex + 1);
                    } catch (Exception) {
                        logDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);

                        // Use the users private application directory in the event all else fails.
                        if (logDir.CompareTo("") == 0) {
                            throw new Exception("ERROR: Cannot determine the log file location");
                        }
                        logDir = logDir + @"\";
                    }
                }
                
                // The default listener uses the same path:size form as above, with 10000000 as its
                // size.
                FileWriterTraceListener l = new FileWriterTraceListener(logDir + @"TalrotroApi:10000000");                    
                if (loggerAssembly == null) {
                    loggerAssembly = Assembly.GetAssembly(GetType());
                }
                l.SplashMessage = loggerAssembly.FullName;
                Trace.Listeners.Add(l);
            }
        }

        private void GetLogParmsFromSmartClient() {
            try {
                // Reads optional Log settings under TalrotroApi in the SmartClient node. Nothing
                // is stored unless LogPath exists, and any XML error is swallowed, leaving earlier
                // log settings in place.
                if (configNode_["TalrotroApi"] != null) {
                    XmlNode logNode = configNode_["TalrotroApi"]["Log"];
                    if (logNode != null) {
                        String logParam_LogPath = null;
                        if (logNode["LogPath"] != null) {
                            logParam_LogPath = logNode["LogPath"].InnerText;
                        }

                        if (logParam_LogPath != null) {
                            String logParam_TraceLevel = null;
                            if (logNode["TraceLevel"] != null) {
                                logParam_TraceLevel = logNode["TraceLevel"].InnerText;
                            }

                            String logParam_MaxLogFileSize = null;
                            if (logNode["MaxLogFileSize"] != null) {
                                logParam_MaxLogFileSize = logNode["MaxLogFileSize"].InnerText;
                            }

                            int logParam_TraceLevelInt = (int)TraceLevel.Warning;
                            int logParam_MaxLogFileSizeInt = 2097152;	// in bytes, default 2 MiB

                            // TraceLevel is given as an integer and cast to the enum; for example,
                            // 3 gives Info. Unparsable text falls back to Warning. The cast does
                            // no range check, so a number such as 9 is stored as it is.
                            if (logParam_TraceLevel != null) {
                                try {
                                    logParam_TraceLevelInt = Int32.Parse(logParam_TraceLevel);
                                } catch (Exception) {
                                    logParam_TraceLevelInt = (int)TraceLevel.Warning;
                                }
                            }

                            if (logParam_MaxLogFileSize != null) {
                                try {
                                    // Unparsable sizes fall back to 2097152 bytes. SetupLogger
                                    // later raises any size under 1024 to 1024.
                                    logParam_MaxLogFileSizeInt = Int32.Parse(logParam_MaxLogFileSize);
                                } catch (Exception) {
                                    logParam_MaxLogFileSizeInt = 2097152;
                                }
                            }

                            logPath_ = logParam_LogPath;
                            logTraceLevel_ = (TraceLevel)logParam_TraceLevelInt;
                            logMaxSize_ = logParam_MaxLogFileSizeInt;
                            hasSetupLogBeenCalled_ = true;
                        }
                    }
                }
            } catch (Exception) {
            }
        }

        /// <summary>called by constructor to build adapter at startup
        /// </summary>
        private void Initialize() {
            // These three field names are passed to PreloadFields in both desktop and server
            // modes.
            string[] preloadTimeZoneFields = new string[] { "BID", "ASK", "LAST_PRICE" };

            // Every instance field is reset here, along with statics such as _serverApplicationId
            // and the two cache flags, so a restart after Shutdown begins from known values.
            is_connected_ = false;
            fDisconnectSent = false;
            wasDisconnected = false;
            _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdRequested;
            currencyTable_ = null;
            fieldTable_ = null;
            MarketDataAdapter._serverApplicationId = null;
            _applicationIdTimeout = DefaultApplicationIdTimeout;
            _requestProcessorQueueSize = DefaultDesktopApiRequestProcessorQueueSize;
            _fieldTableResource = null;
            _fieldTableOverridesResource = null;
            _fieldTableExtendedDescriptionsResource = null;
            _currencyTableResource = null;
            replyProcessor_ = null;
            requestProcessor_ = null;
            connManager_ = null;
            _tickCacheDepth = 1;
            SmartClientAgent scAgent = new SmartClientAgent();
            GenericApplicationAgent gaAgent = new GenericApplicationAgent();
            String scAgentErrorMessage = null;
            _disableStaticCache = false;
            _disableTickOptimization = false;

            _statusCallbackProcessor = null;

            try {
                // look for SmartClient info situated properly
                if (scAgent.InvokeQueryConfig(out scAgentErrorMessage)) {
                    if (configNode_ == null) {
                        configNode_ = scAgent.ConfigNode;
                        GetLogParmsFromSmartClient();
                    } else {
                        String errMsg = "Unable to apply SmartClient config: a configuration node has already been assigned via MarketDataAdapter.Startup";
                        Logger.WriteLineIf(TraceLevel.Error, errMsg);
                        throw new ApplicationException("A configuration node has already been assigned via MarketDataAdapter.Startup");
                    }
                }

                // Logging is set up after the SmartClient parameters are read, because
                // GetLogParmsFromSmartClient may supply the path, level and size that SetupLogger
                // uses.
                SetupLogger();

                Logger.WriteLine("MarketDataAdapter initialization starts.");

                // The status queue is created before the connection starts, because OnStatusEvent
                // and the other callbacks go through EnqueueStatusEvent, which uses it.
                _statusCallbackProcessor = new StatusCallbackProcessor(this);

                if (scAgentErrorMessage != null) {
                    Logger.WriteLineIf(TraceLevel.Warning, scAgentErrorMessage);
                }

                _AppInfo = new ApplicationInfo();

                // node takes precedence
                XmlNode alreNiaNode = null;
                // A node from Startup or from SmartClient wins over the TalrotroApi application
                // config section. The node is cleared after extraction. A missing or unreadable
                // section gives a Configurator built from null.
                if (configNode_ != null) {
                    alreNiaNode = ApiConfigurationPersist.ExtractApiConfigurationNode(configNode_);
                    configNode_ = null;
                } else {
                    try {
                        alreNiaNode = ConfigurationManager.GetSection("TalrotroApi") as XmlNode;
                    } catch (Exception) {
                        // nothing
                    }
                }
                _Config = new Configurator(alreNiaNode);


                // ProcessConfig must run before the tables and processors are built, because it
                // sets the server mode, queue size, tick depth, timeout and resource paths that
                // the rest of Initialize reads.
                ProcessConfig();

                // construct and load field table from files /////////////

                fieldTable_ = new FieldTable();

                fieldTableReadOnly_ = FieldTable.ReadOnly(fieldTable_);
                currencyTable_ = CurrencyTable.Instance;
                currencyTableReadOnly_ = CurrencyTable.ReadOnly(currencyTable_);

                // Server mode loads metadata from the configured resources and fails unless all
                // four paths are set; only the field table and currency paths are passed on here.
                // Desktop mode uses the parameterless loaders.
                if (IsServerApi) {
                    if ((_fieldTableResource == null) | (_fieldTableOverridesResource == null) | (_fieldTableExtendedDescriptionsResource == null) | (_currencyTableResource == null)) {
                        throw new ApplicationException("You must provide Talrotro Metadata resource locations via config when using ServerAPI");
                    }

                    fieldTable_.PreloadFields(_fieldTableResource, preloadTimeZoneFields);

                    currencyTable_.LoadCurrency(_currencyTableResource);
                } else {
                    fieldTable_.PreloadFields(preloadTimeZoneFields);
                    currencyTable_.LoadCurrency();
                }

                // end field table loading /////////////////////////////

                statsHandler_ = new StatsHandler();

                // connManager_ was set to null above, so each start creates a new
                // ConnectionManager.
                if (connManager_ == null) {
                    connManager_ = new ConnectionManager();
                }

                ccExtracter_ = new CCExtracter();
                // The transformers share fieldTable_ and ccExtracter_. RequestMapper and
                // ReplyProcessor both receive rtTransformer_, and ReplyProcessor also gets the
                // timezone, version and application-id callbacks along with this instance.
                rtTransformer_ = new RTTransformer(fieldTable_, ccExtracter_);
                tseriesTransformer_ = new IntradayTransformer(fieldTable_, ccExtracter_);
                historyTransformer_ = new InterdayTransformer(fieldTable_);
                replyMapper_ = new ReplyMapper();
                // Ugly to have RequestMapper to know RealTimeTransformer, but hard to fix
                requestMapper_ = new RequestMapper(connManager_, replyMapper_, fieldTable_, currencyTable_, rtTransformer_);

                // initialize the rtTransformer's internal tick cache depth
                if(_tickCacheDepth > 1) {
                    rtTransformer_.CacheDepth = _tickCacheDepth;
                }

                // Creating command processor for handling responses derived from L2 requests
                replyProcessor_ = new ReplyProcessor(connManager_, replyMapper_, requestMapper_,
                    fieldTable_, rtTransformer_, tseriesTransformer_, ccExtracter_, historyTransformer_,
                    OnTimezoneAdjustment, OnVersionReceived, OnApplicationIdReceived, this);
                // Keeps the reply processor in step with the interceptor setting captured by
                // Startup.
                replyProcessor_.UsingTimerSync = _useLastTickOnly;

                // start the connection
                if (Logger.Level >= TraceLevel.Info) {
                    Logger.WriteLine("Starting connection manager...");
                }
                // The connection starts with OnStatusEvent as its status callback, so connection
                // events can arrive from here on, before requestProcessor_ exists.
                connManager_.Start(_Config, OnStatusEvent, _IsServerApi);
                if (Logger.Level >= TraceLevel.Info) {
                    Logger.WriteLine("Connection manager started.");
                }

                // The reply processor starts before any outgoing message is queued below.
                replyProcessor_.Start();

                bool bContinueToTimeZoneRequest = false;

                // server API doesnt use 3PASID
                if (!_IsServerApi) {
                        // Desktop mode queues its timezone request at once, with no ServerAPITail.
                        // Server mode waits until an application id is granted.
                        connManager_.Enqueue(CreateTimezoneAdjustmentRequest());

                    // perform 3PASIDLAZYLOAD by allowing the exception of failure to get 3pasid
                    String faultStr = null;
                    // A SmartClient application id, when available, is set on the connection
                    // directly, and the version request below is then skipped. A failed query only
                    // logs a warning.
                    if (scAgent.InvokeQueryAppInfo(out faultStr)) {
                        connManager_.SetApplicationId(scAgent.AppInfo);
                        bContinueToTimeZoneRequest = true;
                    } else if (faultStr != null) {
                        Logger.WriteLineIf(TraceLevel.Warning, faultStr);
                    }

                    // client authenticity: copy over app ide from GA
                    if (gaAgent.InvokeQueryAppInfo(out faultStr)) {
                        // The generic application agent's id, if any, goes to the request mapper,
                        // separately from the connection-level id.
                        _gaAppId = gaAgent.AppInfo;
                        requestMapper_.SetGeneralApplicationId(_gaAppId);
                    } else if (faultStr != null) {
                        Logger.WriteLineIf(TraceLevel.Warning, faultStr);
                    }
                }

                // check if need to do version request now that connection is established
                if (!bContinueToTimeZoneRequest) {
                    // This branch always runs in server mode, and in desktop mode only when
                    // SmartClient supplied no application id.
                    VersionRequestMessage versionRequestMessage;
                    if (_IsServerApi) {
                        Assembly myAssembly = Assembly.GetAssembly(GetType());
                        AssemblyName myAssemblyName = myAssembly.GetName();
                        int dotNetAPIVersion = myAssemblyName.Version.Major * 1000000 + myAssemblyName.Version.Minor * 10000 + 
                                                myAssemblyName.Version.Build * 100 + myAssemblyName.Version.Revision;

                        ArrayList productInfos = new ArrayList();
                        productInfos.Add(new ProductInfo(ProductInfo.AvailableTalrotroProductIds.BBCOMMPROTOCOL, 20041207, 1090103));
                        productInfos.Add(new ProductInfo(ProductInfo.AvailableTalrotroProductIds.L2BCOMMAPI, 1, dotNetAPIVersion));                        
                        productInfos.Add(new ProductInfo(ProductInfo.AvailableTalrotroProductIds.TAILPROTOCOL, 7, 0));

                        // this only works to get to the agent mux in standalone mode.
                        versionRequestMessage = new VersionRequestMessage((uint)replyMapper_.GetNextRequestId(), connManager_.getAddressFrom(), productInfos);
                    } else {
                        // this only works to get to the agent mux in standalone mode.
                        versionRequestMessage = new VersionRequestMessage((uint)replyMapper_.GetNextRequestId(), connManager_.getAddressFrom(), CRegistry.ProductVersions);
                    }

                    // Every version request carries a ServerAPITail built from a new four-byte
                    // array, in both modes.
                    versionRequestMessage.Tails.Add(new ServerAPITail(new byte[4]));
                    connManager_.Enqueue(versionRequestMessage);

                    // The one-shot timer fires after _applicationIdTimeout ms unless
                    // OnApplicationIdReceived disposes it first. Its callback retries through
                    // makeVersioningRequest.
                    if(_IsServerApi) {
                        // start server API timer
                        _serverApplicationIdTimer = new Timer(new TimerCallback(ServerApplicationIdTimerCallback), this, _applicationIdTimeout, 0);
                    }
                }

                // server API dont start request processor until we are ready
                // desktop api start immediately
                requestProcessor_ = new RequestProcessor(this, _requestProcessorQueueSize);
                // In server mode, the processor is created but left stopped, so requests queue
                // until OnApplicationIdReceived starts it, and ReturnUnsentRequests can report
                // them if the id is denied.
                if (!_IsServerApi) {
                    requestProcessor_.Start();
                }

            } catch (Exception e) {
                Logger.WriteLineIf(TraceLevel.Error, "Unable to instantiate MarketDataAdapter: " + e.ToString());

                // unwind destruction based on object construction sequence
                if (replyProcessor_ != null) {
                    try {
                        replyProcessor_.Exit();
                    } catch {
                    }
                }
                if (connManager_ != null) {
                    try {
                        connManager_.Stop();
                    } catch { }
                }

                if (fieldTable_ != null) {
                    try {
                        fieldTable_.EmptyTables();
                    } catch {
                    }
                }

                if (_statusCallbackProcessor != null) {
                    _statusCallbackProcessor.Dispose();
                }

                if (_AppInfo != null) {
                    _AppInfo = null;
                }                                

                // The original exception becomes the inner exception. Startup lets this propagate
                // and leaves _isAdapterActive at 0.
                throw new ApplicationException(String.Format("Unable to instantiate MarketDataAdapter: {0}", e.Message), e);
            }

            Logger.WriteLine("MarketDataAdapter initialization exits.");

        } // Initialize

        /// <summary>
        /// Repeats the version-request part of Initialize for the timer retry, including a new
        /// application-id timer in server mode. The timer callback has already disposed the
        /// previous timer.
        /// </summary>
        private void makeVersioningRequest() {
            VersionRequestMessage versionRequestMessage;
            if (_IsServerApi) {
                Assembly myAssembly = Assembly.GetAssembly(GetType());
                AssemblyName myAssemblyName = myAssembly.GetName();
                int dotNetAPIVersion = myAssemblyName.Version.Major * 1000000 + myAssemblyName.Version.Minor * 10000 +
                                        myAssemblyName.Version.Build * 100 + myAssemblyName.Version.Revision;

                ArrayList productInfos = new ArrayList();
                productInfos.Add(new ProductInfo(ProductInfo.AvailableTalrotroProductIds.BBCOMMPROTOCOL, 20041207, 1090103));
                productInfos.Add(new ProductInfo(ProductInfo.AvailableTalrotroProductIds.L2BCOMMAPI, 1, dotNetAPIVersion));
                productInfos.Add(new ProductInfo(ProductInfo.AvailableTalrotroProductIds.TAILPROTOCOL, 7, 0));

                // this only works to get to the agent mux in standalone mode.
                versionRequestMessage = new VersionRequestMessage((uint)replyMapper_.GetNextRequestId(), connManager_.getAddressFrom(), productInfos);
            } else {
                // this only works to get to the agent mux in standalone mode.
                versionRequestMessage = new VersionRequestMessage((uint)replyMapper_.GetNextRequestId(), connManager_.getAddressFrom(), CRegistry.ProductVersions);
            }

            versionRequestMessage.Tails.Add(new ServerAPITail(new byte[4]));
            connManager_.Enqueue(versionRequestMessage);

            if (_IsServerApi) {
                // start server API timer
                _serverApplicationIdTimer = new Timer(new TimerCallback(ServerApplicationIdTimerCallback), this, _applicationIdTimeout, 0);
            }
        }

        /// <summary>
        /// Asks ApplicationInfo to build the application description asynchronously;
        /// OnCreateDocTextComplete sends it when it is ready. An error while starting the build is
        /// only logged.
        /// </summary>
        private void make3PASIDRequest() {
            try {
                _AppInfo.BeginCreateDocText(OnCreateDocTextComplete);
            } catch (Exception exception) {
                Logger.WriteLineIf(TraceLevel.Error, "Failed to begin creating document text: {0}", exception.ToString());
            }
        }

        /// <summary>
        /// Shuts components down in dependency order. The request worker stops first so no new work
        /// reaches the mapper, then the stats handler, the reply processor's exit, the connection,
        /// and a bounded join of the reply processor; tables, mappers and transformers are released
        /// last. An exception anywhere skips the remaining steps and is logged, not rethrown.
        /// </summary>
        private void Destroy(int millisecondsTimeout) {
            Logger.WriteLine("MarketDataAdapter cleanup starts.");

            try {
                // make bbcomm shutdown itselfs and cancel all requests
                requestProcessor_.Stop();
                statsHandler_.Exit();
                
                // kill these injectors of asynchronous messages
                replyProcessor_.Exit();

                // request hard shutdown of bbcomm messaging engine
                connManager_.Stop();

                // wait for graceful exit from reply processor
                replyProcessor_.Join(millisecondsTimeout);

                replyProcessor_ = null;

                if (fieldTable_ != null) {
                    fieldTable_.EmptyTables();
                    fieldTable_ = null;
                }
                if (currencyTable_ != null) {
                    currencyTable_.Dispose();
                    currencyTable_ = null;
                }

                if (replyMapper_ != null) {
                    replyMapper_.Dispose();
                    replyMapper_ = null;
                }
                if (requestMapper_ != null) {
                    requestMapper_.Dispose();
                    requestMapper_ = null;
                }
                if (rtTransformer_ != null) {
                    rtTransformer_.Dispose();
                    rtTransformer_ = null;
                }
                if (tseriesTransformer_ != null) {
                    tseriesTransformer_.Dispose();
                    tseriesTransformer_ = null;
                }
                if (_statusCallbackProcessor != null) {
                    _statusCallbackProcessor.Dispose();
                }

                // The shared memory pool singleton is disposed as part of every adapter teardown.
                MemoryPoolMgr.Instance.Dispose();

                Logger.WriteLine("MarketDataAdapter cleanup exits.");

                // Logger cleanup comes last, so the exit message above still reaches the file
                // listener.
                CleanupLogger();

            } catch (Exception e) {
                Logger.WriteLineIf(TraceLevel.Warning, "Encountered exception while destroying Adapter: " + e.ToString());
            }
        }


        /// <summary>
        /// Timezone adjustment status callback
        /// </summary>
        private void OnTimezoneAdjustment(int TimezoneArrived) {
            // Codes from the reply processor: 0 means session established, 1 means timezone timed
            // out, 2 means timezone received. Other values are ignored, and queueing exceptions
            // are swallowed.
            try {
                switch (TimezoneArrived) {
                    case 1:
                        EnqueueStatusEvent(StatusCode.SessionTzTimedout, "Unable to adjust session timezone.");
                        break;
                    case 2:
                        EnqueueStatusEvent(StatusCode.SessionTzReceived, "Session timezone adjusted.");
                        break;
                    case 0:
                        EnqueueStatusEvent(StatusCode.SessionEstablished, "Session established.");
                        break;
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Runs on the request worker. It wraps the Request in a RequestContainer bound to this
        /// adapter and rtTransformer_, swaps in a Request built by the Request(Request, bool)
        /// constructor, and registers the container with the request mapper. Callers flush
        /// afterwards.
        /// </summary>
        private void AddRequest(Request adapterRequest) {
            // changed from no throw to throw so that we don't cancel the service
            if (adapterRequest == null) {
                // The worker catches this and reports an UnableToSendRequest status instead of
                // stopping.
                throw new Exception("null clientRequests in sendRequest().");
            }

            RequestContainer clientRequest = new RequestContainer(adapterRequest, this);
            clientRequest.RegisterRTTransformer(rtTransformer_);
            clientRequest.Request = new Request(clientRequest.Request, true);

            if (Logger.Level >= TraceLevel.Info) {
                Logger.WriteLine(String.Format("MarketDataAdapter: received client request {0} RequestID={1} ", adapterRequest.GetType(), adapterRequest.RequestId));
            }
            if (Logger.Level >= TraceLevel.Verbose) {
                Logger.WriteLine(adapterRequest.ToString());
            }

            requestMapper_.AddRequest(clientRequest);
        }

        /// <summary>
        /// The version reply says whether application information is needed, and the 3PASID
        /// exchange starts only when it is.
        /// </summary>
        private void OnVersionReceived(bool bAppInfoRequired) {
            if (bAppInfoRequired) {
                make3PASIDRequest();                
            } else if (Logger.Level >= TraceLevel.Info) {
                Logger.WriteLine("This application is not required to provide its 3Pass information");
            }
        }

        /// <summary>
        /// Null or empty text is logged and dropped. Otherwise the text is sent as an
        /// ApplicationInfoRequestMessage with a new request id and a ServerAPITail, and send errors
        /// are only logged.
        /// </summary>
        private void OnCreateDocTextComplete(string appInfoXml) {
            if (appInfoXml == null) {
                Logger.WriteLineIf(TraceLevel.Error, "Invalid application information string received from ApplicationInfo.");
                return;
            }
            if (appInfoXml.Length <= 0) {
                Logger.WriteLineIf(TraceLevel.Error, "Invalid application information string received from ApplicationInfo.");
                return;
            }

            try {
                ApplicationInfoRequestMessage applicationInfoRequestMesssage = new ApplicationInfoRequestMessage((uint)replyMapper_.GetNextRequestId(), appInfoXml);
                applicationInfoRequestMesssage.Tails.Add(new ServerAPITail(new byte[4]));
                connManager_.Enqueue(applicationInfoRequestMesssage);               
            } catch (Exception exception) {
                Logger.WriteLineIf(TraceLevel.Error, "Unable to send Application Information request: {0}", exception.ToString());
            }
        }

        /// <summary>
        /// A client id counts as valid when it is present, non-empty and contains at least one
        /// non-zero byte.
        /// </summary>
        private bool hasValidClientApplicationId(ApplicationInfoReplyMessage appInfoReply) {
            if (appInfoReply == null || appInfoReply.ApplicationId == null || appInfoReply.ApplicationId.Length == 0) {
                return false;
            }
            foreach (byte id in appInfoReply.ApplicationId) {
                if (id != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A server id counts as valid when it is present and non-empty and the reply's ErrorCode
        /// is 0; its byte contents are not examined.
        /// </summary>
        private bool hasValidServerApplicationId(ApplicationInfoReplyMessage appInfoReply) {
            if (appInfoReply == null || appInfoReply.ServerAPIApplicationId == null || appInfoReply.ServerAPIApplicationId.Length == 0 || appInfoReply.ErrorCode != 0) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// AppID stuff
        /// </summary>
        private void OnApplicationIdReceived(ApplicationInfoReplyMessage appInfoReply) {
            // Desktop mode: an invalid id is only logged and the state is left as it was. For a
            // valid id, the state is set to AppIdGranted before the connection call that may
            // throw, so a failure there still leaves the state granted.
            if (!_IsServerApi) { 
                if(!hasValidClientApplicationId(appInfoReply)) {
                    Logger.WriteLineIf(TraceLevel.Warning, "Invalid Application Id received from server");
                    return;
                }
                try {
                    _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdGranted;
                    connManager_.SetApplicationId(appInfoReply.ApplicationId);
                } catch (Exception exception) {
                    Logger.WriteLineIf(TraceLevel.Warning, "Unable to set Application Id: {0}", exception.ToString());
                }
            } else {
                // Server mode: the timer is disposed while holding the lock shared with
                // ServerApplicationIdTimerCallback, so the two bodies never run at the same time.
                lock (_adapterServerApplicationIdTimerLock) {
                    _serverApplicationIdTimer.Dispose();
                    if (!hasValidServerApplicationId(appInfoReply)) {
                        // After denial, every send method throws InvalidUserCredentialsException,
                        // and requests already queued on the stopped worker are reported back as
                        // UnableToSendRequest events.
                        _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdDenied;

                        Logger.WriteLineIf(TraceLevel.Warning, "ServerAPI not authorized for this installation");
                        EnqueueStatusEvent(StatusCode.UnauthorizedUser, "ServerAPI not authorized for this installation");
                        
                        requestProcessor_.ReturnUnsentRequests();
                    } else {
                        // The id is copied into a new static array, which
                        // CreateTimezoneAdjustmentRequest and the worker's ServerAPITail
                        // attachments read.
                        _serverApplicationId = new byte[appInfoReply.ServerAPIApplicationId.Length];
                        appInfoReply.ServerAPIApplicationId.CopyTo(_serverApplicationId, 0);
                        _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdGranted;

                        // The timezone request is built only after the id is stored, so its
                        // ServerAPITail carries the granted id. Failing to queue it, whether by a
                        // false return or by an exception, turns the grant into a denial.
                        TimezoneRequestMessage timezoneRequestMessage = CreateTimezoneAdjustmentRequest();
                        try {
                            if (!connManager_.Enqueue(timezoneRequestMessage)) {
                                Logger.WriteLineIf(TraceLevel.Error, "Unable to send timezone request after Receiving Application Id.");
                                EnqueueStatusEvent(StatusCode.UnauthorizedUser, "ServerAPI not authorized: error encountered");
                                _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdDenied;
                                requestProcessor_.ReturnUnsentRequests();
                                return;
                            }
                        } catch (Exception e) {
                            Logger.WriteLineIf(TraceLevel.Error, "Exception while enqueueing timezone request message: " + e.ToString());
                            _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdDenied;

                            EnqueueStatusEvent(StatusCode.UnauthorizedUser, "ServerAPI not authorized: error encountered");
                            requestProcessor_.ReturnUnsentRequests();
                            return;
                        }

                        // _IsServerApi is known to be true in this branch, so AuthorizedUser is
                        // queued on every successful grant.
                        if (_IsServerApi) {
                            EnqueueStatusEvent(StatusCode.AuthorizedUser, "This installation has been Authorized to use Server API");
                        }

                        // Starting the worker releases the requests that were queued while the id
                        // was pending.
                        requestProcessor_.Start();
                    }                    
                }
            }
        }
        
        /// <summary>
        /// Server mode attaches a ServerAPITail. When a ServerApiLicense is registered, the tail
        /// carries the license's UUID and SID fields; otherwise it carries the application id
        /// alone. Desktop requests get no tail.
        /// </summary>
        private TimezoneRequestMessage CreateTimezoneAdjustmentRequest() {
            TimezoneRequestMessage timezoneRequestMessage = new TimezoneRequestMessage((uint)replyMapper_.GetNextRequestId(), connManager_.getAddressFrom());

            ServerAPITail serverAPITail = null;
            if (IsServerApi) {
                ILicense license = LicenseManager.Find(typeof(ServerApiLicense));
                if (license != null) {
                    ServerApiLicense serverApiLicense = license as ServerApiLicense;
                    if (serverApiLicense != null) {
                        serverAPITail = new ServerAPITail(_serverApplicationId, serverApiLicense.UUID, serverApiLicense.SID, serverApiLicense.SIDInstance, serverApiLicense.TerminalSID, serverApiLicense.TerminalSIDInstance);
                    } else {
                        serverAPITail = new ServerAPITail(_serverApplicationId);
                    }
                } else {
                    serverAPITail = new ServerAPITail(_serverApplicationId);
                }
                timezoneRequestMessage.Tails.Add(serverAPITail);
            }
            return timezoneRequestMessage;
        }

        /// <summary>
        /// Runs on a timer thread when no application-id reply arrived in time. After Shutdown it
        /// only disposes the timer. Otherwise it sets AppIdRequestTimedOut, which still lets sends
        /// queue, resends the version request with a new timer, and reports UnauthorizedUser.
        /// </summary>
        private void ServerApplicationIdTimerCallback(object state) {
            MarketDataAdapter mda = (MarketDataAdapter) state;
            lock (_adapterServerApplicationIdTimerLock) {
                mda._serverApplicationIdTimer.Dispose();
                if (_isAdapterActive != 0) {   // forbid repeat to callback by Shutdown
                    // Example: the default 60000 ms timeout appears as 60 seconds in the message.
                    string errors = "Failed to acquire ServerAPI 3PASID due to timeout. Timed out after " + ((double)_applicationIdTimeout / 1000.0) + " seconds. Restarting 3PASID acquisition procedure.";

                    _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdRequestTimedOut;

                    makeVersioningRequest();
                    Logger.WriteLineIf(TraceLevel.Error, errors);
                    EnqueueStatusEvent(StatusCode.UnauthorizedUser, errors);
                } 
            }
        }

        #region ClientPortal Functionality
        /// <summary> APIImpl main interface for all tasks to send messages on behalf of clients. This is required for
        /// authenticating the API on certain platforms.
        /// </summary>
        internal static void SendMessage(Message msg) {
            // Internal sends pass the same started and denial checks as client requests and are
            // queued as SendMessage envelopes.
            lock (_adapterSingletonLock) {
                if (_isAdapterActive == 0) {
                    throw new MarketDataAdapterNotStartedException();
                }
                if (adapterSingleton._ApiApplicationIdRequestState == ApiApplicationIdRequestState.AppIdDenied) {
                    throw new InvalidUserCredentialsException("This installation of the Talrotro Server API has been denied service");
                }
                adapterSingleton.requestProcessor_.SendMessage(msg);
            }
        }

        /// <summary>
        /// Send a message and wait for corresponding reply
        /// </summary>
        internal static object SendMessageAndWaitForResponse(Message msg, TimeSpan timeout) {
            // Registration and queueing happen under the lock, but the wait does not, so other
            // callers can use the adapter while this one blocks.
            WaitHandle waitHandle = null;
            try {
                lock (_adapterSingletonLock) {
                    if (_isAdapterActive == 0) {
                        throw new MarketDataAdapterNotStartedException();
                    }
                    if (adapterSingleton._ApiApplicationIdRequestState == ApiApplicationIdRequestState.AppIdDenied) {
                        throw new InvalidUserCredentialsException("This installation of the Talrotro Server API has been denied service");
                    }
                    waitHandle = adapterSingleton.replyProcessor_.RegisterWaitForResponse(msg);
                    adapterSingleton.requestProcessor_.SendMessage(msg);
                }

                // A false result from WaitOne means the timeout elapsed. TimeoutException is
                // thrown, and the finally block still unregisters the wait.
                if (!waitHandle.WaitOne(timeout,false)) {
                    throw new TimeoutException(String.Format("Request timed out after waiting {0}", timeout.Milliseconds));
                }
                object response = null;
                lock (_adapterSingletonLock) {
                    response = adapterSingleton.replyProcessor_.GetServerResponse(msg);
                }
                return response;

            } finally {
                // This runs on success, timeout and failure alike, so the registration is removed
                // however the call ends.
                if (waitHandle != null) {
                    lock (_adapterSingletonLock) {
                        adapterSingleton.replyProcessor_.UnRegisterWaitForResponse(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Send an array of messages using SlidingWindow and wait for corresponding replies
        /// </summary>
        internal static object[] SendMessagesAndWaitForResponse(Message[] msgs, int windowSize, int timeout) {
            try {
                // SlidingWindow drives the batch with the private SendRequest and ProcessReply
                // delegates, windowSize and timeout. Any exception is logged at Warning and
                // rethrown unchanged.
                return SlidingWindow.ProcessSynchronousRequests(msgs, SendRequest, ProcessReply, windowSize, timeout);
            } catch (TimeoutException ex) {
                Logger.WriteLineIf(TraceLevel.Warning, String.Format("A Synchronous call (SendMessagesAndWaitForResponse) raised the following Exception: {0}", ex.ToString()));
                throw;
            } catch (Exception ex) {
                Logger.WriteLineIf(TraceLevel.Warning, String.Format("A Synchronous call (SendMessagesAndWaitForResponse) raised the following Exception: {0}", ex.ToString()));
                throw;
            }
        }
        
        /// <summary>
        /// Get an instance of this type, for use by tasks outside MDA
        /// </summary>
        internal static MarketDataAdapter GetInstance() {
            // Returns null before Startup and after Shutdown.
            return adapterSingleton;
        }
        
        /// <summary>
        /// Get next request id from ReplyMapper
        /// </summary>
        internal static long GetNextRequestId() {
            // Takes no lock and makes no started check, so adapterSingleton must exist.
            return adapterSingleton.replyMapper_.GetNextRequestId();
        }
        
        /// <summary>
        /// Get adress from ConnectionManager
        /// </summary>
        internal static int GetAddressFrom() {
            lock (_adapterSingletonLock) {
                return adapterSingleton.connManager_.getAddressFrom();
            }
        }
        
        /// <summary>
        /// Callback to handle status event for ConnectionManager.
        /// This is used as the OnStatusEvent callback in ConnectionManager
        /// </summary>
        internal void OnStatusEvent(PriroraSessionStatus tcs, Exception ex) {
            // Called by the connection manager. The exception is logged when present, then each
            // session state drives request regeneration, flushing and status events.
            if (ex != null) {
                Logger.WriteLineIf(TraceLevel.Error, "Exception thrown from Connection Manager: " + ex.Message);
            }

            switch (tcs) {
                // When the connection carrying subscriptions drops, realtime requests are
                // regenerated and flushed with true, then a disconnect is reported, followed at
                // once by a reconnect.
                case PriroraSessionStatus.AllPurposeConnectionWithSubscriptionsDisconnected:
                    requestMapper_.RegenerateRealtimeRequests();
                    requestMapper_.FlushRequests(connManager_.getAddressFrom(), true);

                    EnqueueStatusEvent(StatusCode.SessionDisconnected, "Disconnected from bbcomm agent.");
                    EnqueueStatusEvent(StatusCode.SessionConnected, "Connected to bbcomm agent.");
                    break;
                // Only flushes with true; there is no realtime regeneration and no status event.
                case PriroraSessionStatus.AllPurposeConnectionDisconnected:
                    // ditch all the requests
                    requestMapper_.FlushRequests(connManager_.getAddressFrom(), true);
                    break;
                // Regenerates and flushes with false, then reports a disconnect and a connect, as
                // in the subscription case.
                case PriroraSessionStatus.RealtimeConnectionDisconnected:
                    // resend only available realtime requests
                    requestMapper_.RegenerateRealtimeRequests();
                    requestMapper_.FlushRequests(connManager_.getAddressFrom(), false);
                    EnqueueStatusEvent(StatusCode.SessionDisconnected, "Disconnected from bbcomm agent.");
                    EnqueueStatusEvent(StatusCode.SessionConnected, "Connected to bbcomm agent.");
                    break;
                // fDisconnectSent is reset so the next disconnect is reported again. After a real
                // disconnect, the security cache and reply mapper are reset and realtime requests
                // are sent again. Exceptions from that step are logged, and SessionConnected is
                // still queued.
                case PriroraSessionStatus.Connected:
                    is_connected_ = true;
                    fDisconnectSent = false;
                    if (wasDisconnected) {
                        rtTransformer_.ClearSecurityCacheAndExtras();
                        replyMapper_.InitializeOnReconnect();
                        try {
                            requestMapper_.RegenerateRealtimeRequests();
                            requestMapper_.FlushRequests(connManager_.getAddressFrom(), true);
                        } catch (Exception e) {
                            Logger.WriteLineIf(TraceLevel.Warning, "The following (possibly benign) exception was thrown from RegnerateRealtimeRequests:\n" + e.ToString());
                        }
                        wasDisconnected = false;
                    }
                    EnqueueStatusEvent(StatusCode.SessionConnected, "Connected to bbcomm agent.");
                    break;
                // Only the first Disconnected after a connection shuts the queues and sets
                // wasDisconnected. Only one SessionDisconnected is queued until the next
                // Connected. Every Disconnected still sends an NACom error to all client requests.
                case PriroraSessionStatus.Disconnected:
                    if (is_connected_) {
                        connManager_.ShutdownQueues();
                        wasDisconnected = true;
                    }

                    is_connected_ = false;

                    if (fDisconnectSent == false) {
                        EnqueueStatusEvent(StatusCode.SessionDisconnected, "Disconnected from bbcomm agent.");
                        fDisconnectSent = true;
                    }
                    requestMapper_.MulticastErrorToAllClientRequests(new ReplyError(AvailableErrorCode.NACom));
                    break;
                // ex must be non-null here, because its message becomes the status description.
                case PriroraSessionStatus.UnableToConnectUpstream:
                    EnqueueStatusEvent(StatusCode.UnableToConnectUpstream, ex.Message);
                    break;
                case PriroraSessionStatus.RealtimeConnectionConnected:
                case PriroraSessionStatus.AllPurposeConnectionConnected:
                    // Do nothing
                    break;
            }
        }
        
        /// <summary>
        /// Call ProcessStatusEvent asynchronously
        /// </summary>
        internal bool EnqueueStatusEvent(StatusCode statusCode, string description) {
            // AdapterStatus changes at enqueue time, on the caller's thread, while the handlers
            // run later on the status processor. The result is the status queue's Enqueue result.
            currentAdapterStatus = statusCode;
            return _statusCallbackProcessor.Enqueue(statusCode, description);
        }

        /// <summary>
        /// Runs on the status processor. Events are dropped once the adapter is inactive, and an
        /// interceptor, when present, receives them instead of the StatusEvent handlers.
        /// </summary>
        internal void ProcessStatusEvent(StatusCode status, string description) {
            if (_isAdapterActive == 0) {
                return;
            }

            if (_interceptor != null) {
                _interceptor.ProcessStatus(status, description);
                return;
            }
            CallClientStatusEventHandlers(status, description);
        }
        /// Calls the event handlers for the client status events. Uses its own separate queue
        /// to process events in a background thread.
        /// <param name="statusCode"></param>
        /// <param name="description"></param>
        internal void CallClientStatusEventHandlers(StatusCode statusCode, string description) {
            // The invocation list is copied under the adapter lock and invoked outside it. Each
            // handler's exception is logged and the remaining handlers still run, and the loop
            // stops as soon as the adapter is deactivated.
            Delegate[] methods = null;
            lock (_adapterSingletonLock) {
                // changed to support notion of many request mappers (we can only reuse the status event)
                if (_isAdapterActive != 0 && _StatusEvent != null) {
                    methods = _StatusEvent.GetInvocationList();
                }
            }
            if (methods == null) {
                return;
            }

            try {
                StatusEventHandler statusEventHandler = null;
                foreach (Delegate method in methods) {
                    if (_isAdapterActive == 0) {
                        break;
                    }

                    try {
                        if (method != null) {
                            statusEventHandler = (StatusEventHandler)method;
                            statusEventHandler(statusCode, description);
                        }
                    } catch (Exception e) {
                        Logger.WriteLineIf(TraceLevel.Warning, e.ToString() + " exception while invoking StatusEvent for status: " + description);
                    }
                }
            } catch (Exception e) {
                Logger.WriteLineIf(TraceLevel.Warning, e.ToString() + " exception while traversing StatusEvent InvocationListfor status: " + description);
            }

        }
        /// Process reply event and dispatch to corresponding client request
        /// Also add to synchronous request map if necessary
        /// <param name="reply"></param>
        internal void ProcessReplyEvent(Reply reply) {
            if (Logger.Level >= TraceLevel.Info) {
                if (reply.Request != null) {
                    Logger.WriteLine(String.Format("MarketDataAdapter: reply received CorrID={0} RequestID={1}", reply.RequestID, reply.Request.RequestId));
                }
            }

			// leave if adapter torn down
            if (_isAdapterActive == 0) {
                return;
            }

            // leave if adapter torn down
            if (_isAdapterActive == 0) {
                return;
            }

            // A reply without a Request cannot match a synchronous caller and falls through to
            // normal dispatch.
            if (_syncRequestMap.Count > 0) {
                SyncRequestObject syncObject = reply.Request == null ? null : (SyncRequestObject)_syncRequestMap[reply.Request.InternalRequestId];
                if (syncObject != null) {
                    syncObject.Reply = reply;
                    syncObject.RequestEvent.Set();
                    return;
                }
            }

            // In tick-stream mode, tick replies bypass the interceptor and the
            // per-request callback and go only to ReplyEvent.
            if (reply is BaseTickReply &&
            (requestMapper_.IsTickStreamMode)) {
                CallClientReplyEventHandlers(reply);
            } else {
                // With an interceptor, only the interceptor receives non-tick-stream replies.
                // Without one, the global ReplyEvent handlers run first, then the request's own
                // callback.
                if (_interceptor != null) {
                    _interceptor.ProcessReply(reply);
                } else {
                    CallClientReplyEventHandlers(reply);
                    if (reply.Request != null) {
                        reply.Request.CallReplyEvent(reply);
                    }
                }
            }
        }

        /// Calls the reply event handlers for event replies. Uses its own separate queue
        /// to process events in a background thread.
        /// <param name="reply"></param>
        internal void CallClientReplyEventHandlers(Reply reply) {
            // Uses the same copy-then-invoke pattern as the status handlers. ThreadAbortException
            // is logged at Info; other exceptions are logged at Warning.
            Delegate[] methods = null;
            lock (_adapterSingletonLock) {
                if (_isAdapterActive != 0 && _ReplyEvent != null) {
                    methods = _ReplyEvent.GetInvocationList();
                }
            }
            if (methods == null) {
                return;
            }

            try {
                foreach (Delegate method in methods) {
                    if (_isAdapterActive == 0) {
                        break;
                    }

                    try {
                        if (method != null) {
                            ReplyEventHandler replyEventHandler = (ReplyEventHandler)method;
                            replyEventHandler(reply);
                        }
                    } catch (Exception e) {
                        Logger.WriteLineIf((e is ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning, e.ToString() + " exception while invoking ReplyEvent with reply: " + reply.ToString());
                    }
                }
            } catch (Exception e) {
                Logger.WriteLineIf((e is ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning, e.ToString() + " exception while iterating InvocationList on ReplyEvent with reply: " + reply.ToString());
            }
        }

        /// Process reply event and dispatch to corresponding client request
        /// Also add to synchronous request map if necessary
        /// <param name="reply"></param>
        internal void ProcessTopicSubscriptionReplyEvent(Request req, DataPoint dataPoint) {
            // The global TopicSubscriptionReplyEvent handlers run first with the request's State,
            // then the request's own callback. Activity is checked again between the two, so a
            // shutdown during the first step skips the second.
            if (_isAdapterActive == 0) {
                return;
            }

            CallTopicSubscriptionReplyEventHandlers(req.State, dataPoint);

            if (_isAdapterActive == 0) {
                return;
            }

            if (req != null) {
                req.CallTopicSubscriptionReplyEvent(req.State, dataPoint);
            }
        }

        /// Calls the reply event handlers for event replies. Uses its own separate queue
        /// to process events in a background thread.
        /// <param name="reply"></param>
        internal void CallTopicSubscriptionReplyEventHandlers(Object state, DataPoint dataPoint) {
            // Copies the invocation list under the lock and invokes it outside, with the same
            // per-handler logging as CallClientReplyEventHandlers.
            Delegate[] methods = null;
            lock (_adapterSingletonLock) {
                if (_isAdapterActive != 0 && _topicSubscriptionReplyEvent != null) {
                    methods = _topicSubscriptionReplyEvent.GetInvocationList();
                }
            }
            if (methods == null) {
                return;
            }

            try {
                foreach (Delegate method in methods) {
                    if (_isAdapterActive == 0) {
                        break;
                    }

                    try {
                        if (method != null) {
                            TopicSubscriptionReplyEventHandler replyEventHandler = (TopicSubscriptionReplyEventHandler)method;
                            replyEventHandler(state, dataPoint);
                        }
                    } catch (Exception e) {
                        Logger.WriteLineIf((e is ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning, e.ToString() + " exception while invoking TopicSubscriptionReplyEvent with reply: " + dataPoint.ToString());
                    }
                }
            } catch (Exception e) {
                Logger.WriteLineIf((e is ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning, e.ToString() + " exception while iterating InvocationList on TopicSubscriptionReplyEvent with reply: " + dataPoint.ToString());
            }
        }

        /// <summary>
        /// Counts ReplyEvent subscribers without taking the lock; returns 0 when there are none.
        /// </summary>
        internal static int InvocationListCount {
            get {
                if (_ReplyEvent == null) {
                    return 0;
                }
                return _ReplyEvent.GetInvocationList().Length;
            }
        }
        #endregion


        /// <summary>
        /// Queue-backed worker that moves client calls off the caller's thread. Its public methods
        /// wrap their arguments in a RequestEnvelope and enqueue it; OnNewRequest, running as the
        /// AsyncProcessor's item handler, turns each envelope into mapper or connection calls.
        /// </summary>
        private sealed class RequestProcessor : AsyncProcessor {
            private readonly MarketDataAdapter _outerAdapter;

            /// <summary>
            /// Uses the AsyncProcessor's default queue size; Initialize uses the bounded
            /// constructor below.
            /// </summary>
            public RequestProcessor(MarketDataAdapter outerAdapter) : base() {
                _outerAdapter = outerAdapter;
            }

            public RequestProcessor(MarketDataAdapter outerAdapter, int MaxQueueSize)
                : base(MaxQueueSize) {
                _outerAdapter = outerAdapter;
            }

            /// <summary>
            /// Acts only while the worker is stopped; once it has started, this returns at once.
            /// Each queued single or batch request yields an UnableToSendRequest status carrying
            /// the request's text. The scan ends at the first null item, the first non-envelope
            /// item, or the first exception.
            /// </summary>
            public void ReturnUnsentRequests() {
                if (IsStarted())
                    return;
                Object[] items = GetUnsentEnqueuedItems();
                if (items != null) {
                    foreach (Object item in items) {
                        if (item == null) {
                            break;
                        }

                        try {
                            RequestEnvelope requestEnvelope = item as RequestEnvelope;
                            if (requestEnvelope == null) {
                                break;
                            }
                            if (requestEnvelope._requestOpcode == RequestEnvelope.RequestOpcode.SendRequest || requestEnvelope._requestOpcode == RequestEnvelope.RequestOpcode.SendRequestArray) {
                                foreach (Request request in requestEnvelope._arrArgs) {
                                    _outerAdapter.EnqueueStatusEvent(StatusCode.UnableToSendRequest, request.ToString());
                                }
                            }
                        } catch (Exception) {
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Stopping disposes the underlying AsyncProcessor. OnNewRequest also checks _fStop, so
            /// items dispatched afterwards are ignored.
            /// </summary>
            public void Stop() {
                Dispose();
            }

            /// <summary>
            /// Pause and Resume act on the static _pauseSendEvent, which is shared by every adapter
            /// instance.
            /// </summary>
            public void Pause() {
                _pauseSendEvent.Reset();
            }

            public void Resume() {
                _pauseSendEvent.Set();
            }

            /// <summary>
            /// Starts consumption with OnNewRequest as the item handler.
            /// </summary>
            public void Start() {
                Start(OnNewRequest);
            }

            /// <summary> Send request by either cloning request into bbcomm request
            /// or by cloning the callback.
            /// <param name="req"></param>
            /// </summary>
            public void SendRequest(IRequestBase req) {
                // wrap a request into an envelope
                RequestEnvelope item = new RequestEnvelope(RequestEnvelope.RequestOpcode.SendRequest, req);
                Enqueue(item);
            }

            /// <summary> Send an array of requests by clone.
            /// <param name="req"></param>
            /// </summary>
            public void SendRequest(IRequestBase[] reqs) {
                // wrap array of requests into an envelope
                RequestEnvelope item = new RequestEnvelope(RequestEnvelope.RequestOpcode.SendRequestArray, reqs);
                Enqueue(item);
            }

            /// Send Talrotro.BBComm.BBCommProtocol.Message by sending copy of message through RequestMapper and AsyncProcessor
            /// <param name="msg"></param>
            public void SendMessage(Message msg) {
                // wrap msg into envelope
                RequestEnvelope item = new RequestEnvelope(RequestEnvelope.RequestOpcode.SendMessage, msg);
                Enqueue(item);
            }

            public void CancelRequest(Guid reqId) {
                RequestEnvelope item = new RequestEnvelope(RequestEnvelope.RequestOpcode.CancelRequest, reqId);
                Enqueue(item);
            }

            public void ConstructAndFireLastTick() {
                RequestEnvelope item = new RequestEnvelope(RequestEnvelope.RequestOpcode.LastTick);
                Enqueue(item);
            }

            public void StopMonitor(ApiDataTypes.Security[] securities) {
                RequestEnvelope item = new RequestEnvelope(RequestEnvelope.RequestOpcode.StopMonitor, securities);
                Enqueue(item);
            }

            /// <summary>
            /// A false result from the base Enqueue means the bounded queue is full. The message
            /// quotes the configured size, for example more than 8192 messages with the server-mode
            /// default.
            /// </summary>
            private void Enqueue(RequestEnvelope env) {
                if (!Enqueue((Object)env)) {
                    throw new ApplicationException("Unable to process request: more than " + _outerAdapter._requestProcessorQueueSize + " messages on the input queue.");
                }
            }

            /// <summary>
            /// Items are ignored after a stop. Every case is wrapped, so a failure becomes a status
            /// event instead of ending the worker.
            /// </summary>
            private void OnNewRequest(Object oRequest) {
                if (oRequest == null || _fStop != 0) {
                    return;
                }

                RequestEnvelope req = oRequest as RequestEnvelope;
                if (req == null) {
                    return;
                }

                try {
                    switch (req._requestOpcode) {
                        case RequestEnvelope.RequestOpcode.LastTick:
                            _outerAdapter.replyProcessor_.ConstructAndFireLastTick();
                            break;
                        case RequestEnvelope.RequestOpcode.SendRequest:
                            try {
                                // A single request is added and flushed at once. A failure is
                                // reported together with the request's text.
                                _outerAdapter.AddRequest((Request)req._arrArgs[0]);
                                _outerAdapter.requestMapper_.FlushRequests(_outerAdapter.connManager_.getAddressFrom(), false);
                            } catch (Exception exception) {
                                _outerAdapter.EnqueueStatusEvent(StatusCode.UnableToSendRequest, "Reason:\n\t" + exception.ToString() + "\nRequest:\n\t" + ((Request)req._arrArgs[0]).ToString());
                            }
                            break;
                        case RequestEnvelope.RequestOpcode.SendRequestArray:
                            int arrIndex = 0;
                            foreach (Request iterator in req._arrArgs) {
                                if (_fStop != 0) {
                                    break;
                                }
                                // As for a single request, a failure is reported as a status
                                // event, and the rest of the batch still goes out.
                                try {
                                    _outerAdapter.AddRequest(iterator);
                                } catch (Exception exception) {
                                    _outerAdapter.EnqueueStatusEvent(StatusCode.UnableToSendRequest, "Reason:\n\t" + exception.ToString() + "\nRequest:\n\t" + iterator.ToString());
                                }

                                ++arrIndex;
                                // A batch is flushed after every 5001 requests, and a final flush
                                // sends the remainder. Example: 12000 requests flush after the
                                // 5001st and the 10002nd, then once more for the last 1998.
                                if (arrIndex > 5000) {
                                    _outerAdapter.requestMapper_.FlushRequests(_outerAdapter.connManager_.getAddressFrom(), false);
                                    arrIndex = 0;
                                }
                            }
                            if (_fStop == 0 && arrIndex > 0) {
                                // this is to catch any remainders after coming at the end of the flush boundaries
                                _outerAdapter.requestMapper_.FlushRequests(_outerAdapter.connManager_.getAddressFrom(), false);
                            }
                            break;
                        case RequestEnvelope.RequestOpcode.SendMessage:
                            try {
                                // Six server-plane message types get a ServerAPITail with the
                                // current server application id before they go to the connection;
                                // other messages are queued unchanged. In desktop mode that id is
                                // null.
                                if ((Message)req._arrArgs[0] is RealtimePermissionRequestMessage) {
                                    ((Message)req._arrArgs[0]).Tails.Add(new ServerAPITail(MarketDataAdapter._serverApplicationId));
                                } else if ((Message)req._arrArgs[0] is ServerApiUserRestrictionsRequestMessage) {
                                    ((Message)req._arrArgs[0]).Tails.Add(new ServerAPITail(MarketDataAdapter._serverApplicationId));
                                } else if ((Message)req._arrArgs[0] is ServerApiSecurityEntitlementsRequestMessage) {
                                    ((Message)req._arrArgs[0]).Tails.Add(new ServerAPITail(MarketDataAdapter._serverApplicationId));
                                } else if ((Message)req._arrArgs[0] is ServerApiUserEntitlementsRequestMessage) {
                                    ((Message)req._arrArgs[0]).Tails.Add(new ServerAPITail(MarketDataAdapter._serverApplicationId));
                                } else if ((Message)req._arrArgs[0] is LogonStatusRequestMessage) {
                                    ((Message)req._arrArgs[0]).Tails.Add(new ServerAPITail(MarketDataAdapter._serverApplicationId));
                                } else if ((Message)req._arrArgs[0] is SAPIUserExchEntitlementsRequestMessage) {
                                    ((Message)req._arrArgs[0]).Tails.Add(new ServerAPITail(MarketDataAdapter._serverApplicationId));
                                }
                                _outerAdapter.connManager_.Enqueue((Message)req._arrArgs[0]);
                            } catch (Exception exception) {
                                _outerAdapter.EnqueueStatusEvent(StatusCode.UnableToSendMessage, "Reason:\n\t" + exception.ToString() + "\nMessage:\n\t" + req._arrArgs[0].GetType().FullName);
                            }
                            break;
                        case RequestEnvelope.RequestOpcode.StopMonitor:
                            // The securities are copied back into an array, and a flush follows
                            // only when RequestMapper.StopMonitor returns true.
                            if (_outerAdapter.requestMapper_.StopMonitor((ApiDataTypes.Security[])req._arrArgs.ToArray(typeof(ApiDataTypes.Security)))) {
                                _outerAdapter.requestMapper_.FlushRequests(_outerAdapter.connManager_.getAddressFrom(), false);
                            }
                            break;
                        case RequestEnvelope.RequestOpcode.CancelRequest:
                            // Cancels are handed to the mapper without a flush here.
                            _outerAdapter.requestMapper_.CancelRequest((Guid)req._arrArgs[0]);
                            break;
                    }
                } catch (Exception exception) {
                    _outerAdapter.EnqueueStatusEvent(StatusCode.UnableToSendRequest, "Reason:\n\t" + exception.ToString());
                }
            }

            /// <summary>
            /// Work item whose fields are readonly after construction. The opcode selects the
            /// action in OnNewRequest, and _arrArgs holds its arguments; _arrArgs is null for a
            /// LastTick envelope.
            /// </summary>
            private sealed class RequestEnvelope
            {
                private const string _errNullRequestArg = "Null \"Request\" object passed.";
                public readonly RequestOpcode _requestOpcode;
                public readonly ArrayList _arrArgs;

                public enum RequestOpcode {
                    SendRequest,
                    SendRequestArray,
                    StopMonitor,
                    CancelRequest,
                    SendMessage,
                    LastTick,
                    StopMonIds
                }

                public RequestEnvelope(RequestOpcode requestOpcode) {
                    _requestOpcode = requestOpcode;
                }

                public RequestEnvelope(RequestOpcode requestOpcode, Guid requestId) {
                    _requestOpcode = requestOpcode;
                    _arrArgs = new ArrayList();
                    _arrArgs.Add(requestId);
                }

                /// <summary>
                /// Fixup and Validate run here, on the calling thread, so an invalid request throws
                /// from SendRequest before anything is queued.
                /// </summary>
                public RequestEnvelope(RequestOpcode requestOpcode, IRequestBase clientRequest) {
                    if (clientRequest == null) {
                        throw new ArgumentException(_errNullRequestArg, "clientRequest");
                    }
                    Request tmpRequest = Request.Fixup(clientRequest);
                    Request.Validate(tmpRequest);
                    _requestOpcode = requestOpcode;
                    _arrArgs = new ArrayList();
                    _arrArgs.Add(tmpRequest);
                }

                /// <summary>
                /// A null or empty array, or any null element, throws. Elements are converted and
                /// validated one by one, so one bad element rejects the whole batch even after good
                /// ones.
                /// </summary>
                public RequestEnvelope(RequestOpcode requestOpcode, IRequestBase[] clientRequests) {
                    if (clientRequests == null || clientRequests.Length == 0) {
                        throw new ArgumentException(_errNullRequestArg, "clientRequests");
                    }
                    _requestOpcode = requestOpcode;
                    _arrArgs = new ArrayList();
                    foreach (IRequestBase clientRequest in clientRequests) {
                        if (clientRequest == null) {
                            throw new ArgumentException(_errNullRequestArg, "clientRequests");
                        }
                        Request tmpRequest = Request.Fixup(clientRequest);
                        Request.Validate(tmpRequest);
                        _arrArgs.Add(tmpRequest);
                    }
                }

                /// <summary>
                /// A null or empty list, or a null element, is rejected with the shared message
                /// text.
                /// </summary>
                public RequestEnvelope(RequestOpcode requestOpcode, ApiDataTypes.Security[] securities) {
                    if (securities == null || securities.Length == 0) {
                        throw new ArgumentException(_errNullRequestArg, "securities");
                    }

                    _requestOpcode = requestOpcode;

                    _arrArgs = new ArrayList();
                    foreach (ApiDataTypes.Security security in securities) {
                        if (security == null) {
                            throw new ArgumentException(_errNullRequestArg, "securities");
                        }
                        _arrArgs.Add(security);
                    }
                }

                /// <summary>
                /// Wraps a protocol message unchanged; ServerAPITail attachment happens later, in
                /// OnNewRequest.
                /// </summary>
                public RequestEnvelope(RequestOpcode requestOpcode, Message msg) {
                    if (msg == null) {
                        throw new ArgumentException(_errNullRequestArg, "msg");
                    }
                    _requestOpcode = requestOpcode;
                    _arrArgs = new ArrayList();
                    _arrArgs.Add(msg);
                }
            }
        }

        /// <summary>
        /// Second queue-backed worker, which delivers status events off the connection, reply and
        /// request threads. It starts consuming as soon as it is constructed and forwards each
        /// envelope to ProcessStatusEvent.
        /// </summary>
        private sealed class StatusCallbackProcessor : AsyncProcessor {
            private readonly MarketDataAdapter _outerAdapter;
            public StatusCallbackProcessor(MarketDataAdapter outerAdapter) : base() {
                _outerAdapter = outerAdapter;
                Start(EventItemAvailable);
            }

            /// <summary>
            /// Returns the base Enqueue result; EnqueueStatusEvent passes it back to its caller.
            /// </summary>
            public bool Enqueue(StatusCode statusCode, string description) {
                return Enqueue(new StatusEnvelope(statusCode, description));
            }

            /// <summary>
            /// Items that are not StatusEnvelope objects are ignored.
            /// </summary>
            private void EventItemAvailable(Object oitem) {
                StatusEnvelope item = oitem as StatusEnvelope;
                if (item != null) {
                    _outerAdapter.ProcessStatusEvent(item.StatusCode, item.Description);
                }
            }

            private class StatusEnvelope {
                public readonly StatusCode StatusCode;
                public readonly string Description;
                public StatusEnvelope(StatusCode statusCode, string description) {
                    StatusCode = statusCode;
                    Description = description;
                }
            }
        }

        /// <summary>
        /// One per SynchronousRequest. It holds the id it is keyed by, the reply slot that
        /// ProcessReplyEvent fills, and the manual-reset event the caller waits on.
        /// </summary>
        private class SyncRequestObject {
            private Reply _reply;
            private ManualResetEvent _requestEvent;
            private readonly Guid _guid = new Guid(0, 0, 0, 120, 120, 120, 120, 120, 120, 120, 120);

            private SyncRequestObject() {
            }

            public SyncRequestObject(Guid guid) {
                _guid = guid;
                // The reply starts as an empty Reply with an NATim error, which is what the caller
                // gets if the wait times out.
                _reply = new Reply();
                _reply._replyError = new ReplyError(AvailableErrorCode.NATim);
                _requestEvent = new ManualResetEvent(false);
            }

            public Guid Guid {
                get {
                    return _guid;
                }
            }

            public Reply Reply {
                get {
                    return _reply;
                }
                set {
                    _reply = value;
                }
            }

            /// <summary>
            /// ProcessReplyEvent and Shutdown both set this event, and SynchronousRequest waits on
            /// it.
            /// </summary>
            public ManualResetEvent RequestEvent {
                get {
                    return _requestEvent;
                }
            }
        }

        /// <summary>
        /// AppIdDenied is the only state that blocks sends. AppIdRequested is set by Initialize,
        /// and AppIdRequestTimedOut is set by the timer callback before a retry.
        /// </summary>
        internal enum ApiApplicationIdRequestState {
            AppIdRequested,
            AppIdGranted,
            AppIdDenied,
            AppIdRequestTimedOut
        }
        /// <summary>
        /// 0 when stopped, 1 when started. Startup sets it to 1 under the lock, Shutdown sets it
        /// back to 0 with Interlocked.Exchange, and reply and status threads read it without the
        /// lock.
        /// </summary>
        internal static int _isAdapterActive = 0; // using InterlockedExchange for atomic culling
        /// <summary>
        /// The single live instance; null before Startup and after Shutdown.
        /// </summary>
        private static MarketDataAdapter adapterSingleton = null;
        private static ManualResetEvent _pauseSendEvent = new ManualResetEvent(false);
        /// <summary>
        /// This is keyed by request id. Entries are added by SynchronousRequest and removed on
        /// completion or cleared by Shutdown. Callers on several threads add to it, so the table
        /// is synchronized.
        /// </summary>
        private static Hashtable _syncRequestMap = Hashtable.Synchronized(new Hashtable());
        private static TraceLevel logTraceLevel_ = TraceLevel.Warning;
        private static bool hasSetupLogBeenCalled_ = false;
        private static StatusCode currentAdapterStatus = StatusCode.Uninitialized;
        /// <summary>
        /// Maps client RequestIds already seen to themselves. It is written under
        /// _adapterSingletonLock in SendRequest and CancelRequest and cleared by Shutdown.
        /// </summary>
        private static Hashtable _guidTable = new Hashtable();

        /// <summary>
        /// Static server-mode flag, fixed by IsServerApi or by config at start. It decides the
        /// queue size, timeout, tick depth, metadata sources, and whether the request worker waits
        /// for an application id.
        /// </summary>
        internal static bool _IsServerApi = false;
        internal static int DefaultMaxLogSize = 2097152;
        internal static int DefaultServerApiRequestProcessorQueueSize = 8192;
        /// <summary>
        /// -1 is passed to RequestProcessor as an unbounded queue, matching the rule in
        /// ProcessConfig that a negative size means unbounded.
        /// </summary>
        internal static int DefaultDesktopApiRequestProcessorQueueSize = -1;        // default unlimited
        internal static int DefaultApplicationIdTimeout = 60000;    // 60 seconds
        internal static int DefaultTickCacheDepth = 1;              // default to 1
        internal static int TickCacheDepthMax = 1;                  // default max is 1

        // config
        private static XmlNode configNode_ = null;				// node passed from external source at startup() (smartclient or client driven) takes first presedence. configuration node is valid only at first init();
        private static String logPath_ = null;						// smartclient log location
        private static int logMaxSize_ = 0;							// max size of log file
        private static bool _hasIsServerApiBeenCalled = false;
        private static bool _disableStaticCache = false;
        private static bool _disableTickOptimization = false;
        /// <summary>
        /// The granted server application id, copied in OnApplicationIdReceived and attached
        /// through ServerAPITail objects; each Initialize resets it to null.
        /// </summary>
        internal static byte[] _serverApplicationId = null;

        // initialization
        internal ApiApplicationIdRequestState _ApiApplicationIdRequestState = ApiApplicationIdRequestState.AppIdRequested;
        private ReplyMapper replyMapper_ = null;
        private ReplyProcessor replyProcessor_ = null;
        private RequestMapper requestMapper_ = null;
        private IConnectionManager connManager_ = null;
        private FieldTable fieldTable_ = null;
        // protected by its own lock internally
        private FieldTable fieldTableReadOnly_ = null;
        private CurrencyTable currencyTable_ = null;
        // protected by its own lock internally
        private CurrencyTable currencyTableReadOnly_ = null;
        /// <summary>
        /// True between Connected and Disconnected. OnStatusEvent uses it with wasDisconnected so
        /// caches are reset only after a real disconnect.
        /// </summary>
        private bool is_connected_;
        private Configurator _Config = null;
        private RTTransformer rtTransformer_ = null;
        private IntradayTransformer tseriesTransformer_ = null;
        private InterdayTransformer historyTransformer_ = null;
        /// <summary>
        /// Keeps SessionDisconnected to one event per outage until the next Connected clears it.
        /// </summary>
        private bool fDisconnectSent = false;
        private CCExtracter ccExtracter_ = null;
        private bool wasDisconnected = false;
        private ApplicationInfo _AppInfo = null;
        private StatsHandler statsHandler_ = null;
        /// <summary>
        /// One-shot timer for the server-mode application-id wait. Each version request replaces
        /// it, and the reply, the timer callback or Shutdown disposes it.
        /// </summary>
        private Timer _serverApplicationIdTimer = null;
        /// <summary>
        /// Set by ProcessConfig and passed to the RequestProcessor constructor. It also appears in
        /// the queue-full error message.
        /// </summary>
        private int _requestProcessorQueueSize = DefaultDesktopApiRequestProcessorQueueSize;
        private int _applicationIdTimeout = DefaultApplicationIdTimeout;
        private string _fieldTableResource = null;
        private string _fieldTableOverridesResource = null;
        private string _fieldTableExtendedDescriptionsResource = null;
        private string _currencyTableResource = null;
        private RequestProcessor requestProcessor_ = null;
        private StatusCallbackProcessor _statusCallbackProcessor = null;
        private int _tickCacheDepth = 1;                          // default to 1

        /// <summary>
        /// Id from the generic application agent, passed to the request mapper during Initialize.
        /// </summary>
        private byte[] _gaAppId = null;                           //Generic Application ID

    }
}
