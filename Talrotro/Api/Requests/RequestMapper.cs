/*
 * Turns client requests into server requests, merges them into a shared queue, and sends the
 * queued ones to the connection manager as protocol messages. AddRequest sorts each client request
 * by type into static, realtime, header, metadata, intraday or history server requests.
 * PackageRequest then attaches each one to a compatible queued request or splits it into new
 * requests sized by the request constraints. FlushRequests registers every unsent entry with the
 * ReplyMapper, adds server-API and statistics tails, and enqueues the message. Cancelling and
 * stopping remove subscribers and queue StopMonitorRequests, which are flushed the same way. The
 * queue is locked on itself throughout, and ReplyMapper and RTTransformer hold the per-security
 * subscription and header state that these paths read and update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Api.Replies;
using Talrotro.Api.Replies.RulesEngine;
using Talrotro.Api.Requests.Server;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices;
using BBCommProtocol = Talrotro.PriroRa.BBCommProtocol;
using CategorySubscription = Talrotro.Api.Replies.SubscriptionManager.CategorySubscription;

namespace Talrotro.Api.Requests
{
    /// <summary>
    /// After Dispose the queue and cache-update table are null, so any later call that locks or
    /// enumerates them throws.
    /// </summary>
    internal class RequestMapper : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Each public constructor builds this from the field table and calls Initialize before
        /// anything else is set up; the private constructor builds it without a table and leaves
        /// every other factory null.
        /// </summary>
        public ServerRequestFactory _requestFactory;
        private IntradayRequestFactory _intradayRequestFactory;
        /// <summary>
        /// Built with the flag set to true and used only for intraday raw requests. Field
        /// validation for raw requests still reads the constraints of the non-raw factory above.
        /// </summary>
        private IntradayRequestFactory _intradayRawRequestFactory;
        private InterdayRequestFactory _interdayRequestFactory;
        private StaticRequestFactory _staticRequestFactory;
        private RealTimeRequestFactory _realtimeRequestFactory;
        private HeaderRequestFactory _headerRequestFactory;
        /// <summary>
        /// Its requests are queued directly rather than through PackageRequest, and at most once
        /// per mapper, as guarded by _hasMetadataBeenRequested.
        /// </summary>
        private MetadataRequestFactory _metadataRequestFactory;

        /// <summary>
        /// Registers outgoing requests to get their correlation IDs, maps securities to monitor IDs
        /// (-1 when there is none), exposes the SubscriptionManager category states and keeps the
        /// client subscribers that are attached straight to monitor IDs.
        /// </summary>
        private ReplyMapper _replyMapper;
        private FieldTable _fieldTable;
        private CurrencyTable _currencyTable;

        /// <summary>
        /// Supplies the sender address for flushing, takes each enqueued message and receives the
        /// numeric IDs of requests to cancel.
        /// </summary>
        private IConnectionManager _connManager;

        /// <summary>
        /// Per-security header state (waiting, complete, error) and cached values. The realtime
        /// paths check this state to decide whether a header request is needed and whether cached
        /// values can be replayed to a new subscriber.
        /// </summary>
        private RTTransformer _rtTransformer;

        /// <summary>
        /// The request queue. Entries with RequestID 0 have not been sent yet. Besides
        /// ServerRequests it can hold HeaderRequestSlug placeholders and StopMonitorRequests. Every
        /// method here locks on this list itself before changing or walking it, and
        /// ServerRequestCollection hands out the same object.
        /// </summary>
        private ArrayList _collServerRequest = new ArrayList();
        /// <summary>
        /// Maps a queued ServerRequest to an ArrayList of its securities whose header was not
        /// complete when a subscriber joined, so their cached values could not be replayed yet.
        /// Written by SendRTCacheToNewSubscriber under a lock on the table.
        /// </summary>
        public Hashtable _collRequestsNeedCacheUpdate = new Hashtable();

        /// <summary>
        /// Only the first public constructor sets the two version strings. With the other
        /// constructor both stay null, and C# string concatenation turns each null into an empty
        /// string in the statistics text.
        /// </summary>
        private string _apiVersion;
        private string _clrVersion;
        /// <summary>
        /// The two mode flags are mutually exclusive. PackageRequest throws when a tick stream
        /// request arrives after a standard realtime request has set _isStandardTickMode. A
        /// standard request arriving after a tick stream only sets its own flag.
        /// </summary>
        private bool _isTickStreamMode;
        private bool _isStandardTickMode;

        /// <summary>
        /// Set from outside through SetGeneralApplicationId. FlushRequests reads its first four
        /// bytes as an Int32, so an array shorter than four bytes makes BitConverter throw there.
        /// </summary>
        private byte[] _gaAppId;
        static object lockOb = new object();

        /// <summary>
        /// Becomes true the first time a metadata request is queued from either AddRequest branch
        /// and is never reset here, so later clients needing metadata add no further metadata
        /// request.
        /// </summary>
        private bool _hasMetadataBeenRequested;

        #endregion

        #region Constructors

        /// <summary>
        /// Used by no public path. It leaves the reply mapper, connection manager, tables and all
        /// the type-specific factories null.
        /// </summary>
        private RequestMapper()
        {
            _requestFactory = new ServerRequestFactory();
            _isTickStreamMode = false;
            _isStandardTickMode = false;
        }

        /// <summary>
        /// Wires the collaborators and builds one factory per request family. It is the only
        /// constructor that also computes the version strings used in statistics tails.
        /// </summary>
        public RequestMapper(IConnectionManager connManager, ReplyMapper replyMapper, FieldTable fieldTable, CurrencyTable currencyTable, RTTransformer rtTransformer)
        {
            _replyMapper = replyMapper;
            _fieldTable = fieldTable;
            _currencyTable = currencyTable;
            _rtTransformer = rtTransformer;

            _requestFactory = new ServerRequestFactory(_fieldTable);
            _requestFactory.Initialize();

            _intradayRequestFactory = new IntradayRequestFactory();
            _intradayRawRequestFactory = new IntradayRequestFactory(true);
            _interdayRequestFactory = new InterdayRequestFactory();
            _staticRequestFactory = new StaticRequestFactory();
            _realtimeRequestFactory = new RealTimeRequestFactory();
            _headerRequestFactory = new HeaderRequestFactory();
            _metadataRequestFactory = new MetadataRequestFactory();

            _connManager = connManager;

            // Versions come from the assembly that defines the runtime type of this instance and
            // from the running CLR.
            Assembly assembly = Assembly.GetAssembly(this.GetType());
            // Results have the form "api_ver:" plus a four-part version plus ";", and "clr_ver:"
            // plus the runtime version with no trailing semicolon, so appending the second to the
            // first reads "api_ver:…;clr_ver:…".
            _apiVersion = "api_ver:" + assembly.GetName().Version.ToString() + ";";
            _clrVersion = "clr_ver:" + Environment.Version.ToString();

            _isTickStreamMode = false;
            _isStandardTickMode = false;
        }

        /// <summary>
        /// Same wiring as the other public constructor, but it takes the concrete
        /// ConnectionManager, does not store slidingWindowThreshold and leaves _apiVersion and
        /// _clrVersion null.
        /// </summary>
        public RequestMapper(ConnectionManager connManager,
            ReplyMapper replyMapper,
            FieldTable fieldTable,
            CurrencyTable currencyTable,
            RTTransformer rtTransformer,
            int slidingWindowThreshold)
        {
            _replyMapper = replyMapper;
            _fieldTable = fieldTable;
            _currencyTable = currencyTable;
            _rtTransformer = rtTransformer;

            _requestFactory = new ServerRequestFactory(_fieldTable);
            _requestFactory.Initialize();

            _intradayRequestFactory = new IntradayRequestFactory();
            _intradayRawRequestFactory = new IntradayRequestFactory(true);
            _interdayRequestFactory = new InterdayRequestFactory();
            _staticRequestFactory = new StaticRequestFactory();
            _realtimeRequestFactory = new RealTimeRequestFactory();
            _headerRequestFactory = new HeaderRequestFactory();
            _metadataRequestFactory = new MetadataRequestFactory();

            _connManager = connManager;

            _isTickStreamMode = false;
            _isStandardTickMode = false;
        }

        #endregion

        #region Public Methods

        // Stop monitoring all but the VWAP categories on the explicitly stated
        // securities sent with this request.

        public void StopMonitoringSecurities(int addressFrom, Security[] securities)
        {
            // One StopMonitorRequest covers every category except the two VWAP ones and the
            // NumberOfCategories sentinel. All selected monitor IDs share this single category
            // list.
            StopMonitorRequest sreq = new StopMonitorRequest();

            foreach (CategorySubscription.CategoryNames cat in Enum.GetValues(typeof(CategorySubscription.CategoryNames)))
            {
                if (cat != CategorySubscription.CategoryNames.TalrotroVWAP &&
                    cat != CategorySubscription.CategoryNames.MarketDefinedVWAP &&
                    cat != CategorySubscription.CategoryNames.NumberOfCategories)
                {
                    sreq.AddCategory(cat);
                }
            }

            ArrayList monIds = new ArrayList();
            foreach (Security security in securities)
            {
                // A security without a monitor ID (-1) is skipped completely: it is not added to
                // the request, its category states are untouched and its cached values are not
                // reset.
                long monId = _replyMapper.GetMonId(security);

                if (monId != -1)
                {
                    monIds.Add(monId);
                    foreach (CategorySubscription.CategoryNames cat in Enum.GetValues(typeof(CategorySubscription.CategoryNames)))
                    {
                        if (cat != CategorySubscription.CategoryNames.TalrotroVWAP &&
                            cat != CategorySubscription.CategoryNames.MarketDefinedVWAP &&
                            cat != CategorySubscription.CategoryNames.NumberOfCategories)
                        {
                            // Each non-VWAP category moves to StopMonitorReplyWaiting.
                            // InvalidateRealtimeCache and PackageRequest then no longer treat it
                            // as an active subscription.
                            _replyMapper.SubscriptionManager.UpdateSubscriptionState(monId, cat, CategorySubscription.SubscriptionState.StopMonitorReplyWaiting);
                        }
                    }
                    // Resets the transformer's stored values for this security; the second
                    // argument is true on both stop paths, unlike the packaging paths, which use
                    // the one-argument form.
                    _rtTransformer.InitializeAllValues(security, true);
                }
            }

            // When none of the securities had a monitor ID, nothing is queued or flushed.
            if (monIds.Count > 0)
            {
                // monIds holds boxed longs, so ToArray(typeof(long)) can produce the long[] the
                // request expects.
                sreq.MonIDs = (long[])monIds.ToArray(typeof(long));
                lock (_collServerRequest)
                {
                    _collServerRequest.Add(sreq);
                }
                // Flushes with the connection manager's own address; the addressFrom parameter is
                // not used.
                FlushRequests(_connManager.getAddressFrom(), false);
            }
            monIds = null;
        }

        // Stop VWAP subscriptions.  
        public void StopMonitoringVWAPSecurities(int addressFrom, Security[] securities)
        {
            // Only logs. Any VWAP stop request passed here is dropped, and no state or
            // subscription changes.
            Logger.WriteLineIf(TraceLevel.Info, "Stop monitor is not supported for VWAP or Atomic Subscriptions");
        }

        // Regenerate all RealTime type requests.
        public void RegenerateRealtimeRequests()
        {
            // Gathers clones of every realtime client request so they can all be sent again after
            // the subscription state is cleared.
            ArrayList ctIds = new ArrayList();
            ArrayList toSend = new ArrayList();

            lock (_collServerRequest)
            {
                foreach (ServerRequest sreq in _collServerRequest)
                {

                    // Locks each request's subscriber list while reading it, nested inside the
                    // queue lock; MulticastErrorToAllClientRequests takes the same two locks in
                    // the same order.
                    lock (sreq.Subscribers)
                    {
                        //
                        // First determine the request needs to be added to
                        // the queue again.
                        //
                        if (sreq is RealTimeRequest)
                        {
                            // A client subscribed to several queued RealTimeRequests is cloned
                            // once for each request it appears in.
                            foreach (RequestContainer client in sreq.Subscribers)
                            {
                                //
                                // We don't cancel tick stream requests.  Simply add
                                // them back into the request queue.
                                //
                                if (!client.Request.IsTickStream)
                                {
                                    // Non-tick-stream requests are cancelled at the adapter before
                                    // being resent. Tick stream requests are not cancelled and are
                                    // only added to the resend list.
                                    MarketDataAdapter.CancelRequest(client.Request.InternalRequestId);
                                }

                                // The clone is what gets sent; the cancel above applies to the
                                // internal ID of the original.
                                toSend.Add(client.Request.Clone());
                            }
                        }
                        continue;
                    }
                }
            }

            // Second check to see if any clients not in server request collection
            Hashtable hshClientRequests = _replyMapper.GetAllClientRequestSubscribers();
            // Second pass: clients that PackageRequest attached directly to an existing monitor
            // ID, and that may therefore sit in no queued request, are cancelled and cloned the
            // same way.
            foreach (DictionaryEntry de in hshClientRequests)
            {
                RequestContainer clientR = (RequestContainer)de.Value;

                if (!clientR.Request.IsTickStream)
                {
                    MarketDataAdapter.CancelRequest(clientR.Request.InternalRequestId);
                }

                toSend.Add(clientR.Request.Clone());

                clientR = null;
            }

            hshClientRequests.Clear();
            hshClientRequests = null;

            // Subscription state is cleared only after both passes have collected their clones and
            // before anything is sent.
            _replyMapper.ClearAllRTSubscriptions();

            if (toSend.Count > 0)
            {
                // ToArray(typeof(Request)) requires every clone to be a Request. The returned IDs
                // are not kept.
                Guid[] nativeGuids = MarketDataAdapter.SendRequest((IRequestBase[])toSend.ToArray(typeof(Request)));
            }
        }

        // Deletes the cache for the specified security so that on next server request
        // data for this security is not sent from the cache but is requested
        // to the server.
        public void InvalidateRealtimeCache(Security[] securities)
        {
            // Holds the IDs of the temporary requests sent below so they can all be cancelled
            // after the pause.
            ArrayList toBeResent = new ArrayList();
            foreach (Security security in securities)
            {
                ArrayList resolvedSecurities = null;
                RequestForRealtime realRequestForActual = null;

                // A security without overrides gets a fresh request rebuilt from its active
                // categories. A security with overrides is treated as its own single resolved
                // security and gets no such rebuild.
                if (!security.HasOverrides)
                {
                    long monId = _replyMapper.GetMonId(security);

                    if (monId != -1)
                    {
                        //get the currently subscribed fields for the underlying
                        realRequestForActual = new RequestForRealtime();
                        realRequestForActual.Securities.Add(security);

                        // The state array is indexed by the integer value of each CategoryNames
                        // entry.
                        CategorySubscription.SubscriptionState[] states = _replyMapper.SubscriptionManager.GetSubscriptionStates(monId);

                        // A category counts as active unless it is Unsubscribed,
                        // StopMonitorReplyWaiting or MarkedForStopMonitor, so both
                        // MarkedForSubscription and Subscribed count. Each active category adds
                        // one field that stands for it.
                        if (states[(int)CategorySubscription.CategoryNames.BidAskFiltered] != CategorySubscription.SubscriptionState.Unsubscribed &&
                            states[(int)CategorySubscription.CategoryNames.BidAskFiltered] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                            states[(int)CategorySubscription.CategoryNames.BidAskFiltered] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                        {
                            // The bid/ask-filtered category is requested through LAST_PRICE with
                            // the bid/ask-filtered flag set on the request.
                            realRequestForActual.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                            ((Request)realRequestForActual).IsBidAskFilteredRequest = true;
                        }
                        if (states[(int)CategorySubscription.CategoryNames.BidAskOnly] != CategorySubscription.SubscriptionState.Unsubscribed &&
                            states[(int)CategorySubscription.CategoryNames.BidAskOnly] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                            states[(int)CategorySubscription.CategoryNames.BidAskOnly] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                        {
                            // The bid/ask-only category uses BID, and it also sets the
                            // bid/ask-filtered flag.
                            realRequestForActual.Fields.Add(MarketDataAdapter.FieldTable["BID"]);
                            ((Request)realRequestForActual).IsBidAskFilteredRequest = true;
                        }
                        if (states[(int)CategorySubscription.CategoryNames.ConditionCodes] != CategorySubscription.SubscriptionState.Unsubscribed &&
                            states[(int)CategorySubscription.CategoryNames.ConditionCodes] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                            states[(int)CategorySubscription.CategoryNames.ConditionCodes] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                        {
                            // Condition codes, Greeks and market depth are each represented by one
                            // field from their family.
                            realRequestForActual.Fields.Add(MarketDataAdapter.FieldTable["ALL_PRICE_COND_CODE"]);
                        }
                        if (states[(int)CategorySubscription.CategoryNames.Greeks] != CategorySubscription.SubscriptionState.Unsubscribed &&
                            states[(int)CategorySubscription.CategoryNames.Greeks] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                            states[(int)CategorySubscription.CategoryNames.Greeks] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                        {
                            realRequestForActual.Fields.Add(MarketDataAdapter.FieldTable["OPT_DELTA_BID_RT"]);
                        }
                        if (states[(int)CategorySubscription.CategoryNames.MarketDepth] != CategorySubscription.SubscriptionState.Unsubscribed &&
                            states[(int)CategorySubscription.CategoryNames.MarketDepth] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                            states[(int)CategorySubscription.CategoryNames.MarketDepth] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                        {
                            realRequestForActual.Fields.Add(MarketDataAdapter.FieldTable["BEST_BID1"]);
                        }
                        if (states[(int)CategorySubscription.CategoryNames.Core] != CategorySubscription.SubscriptionState.Unsubscribed &&
                            states[(int)CategorySubscription.CategoryNames.Core] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                            states[(int)CategorySubscription.CategoryNames.Core] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                        {
                            // The core category is also covered by LAST_PRICE, so the field can
                            // appear twice when it and the bid/ask filtered category are active.
                            realRequestForActual.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                        }
                    }

                    // May return null, in which case the VWAP check below is skipped for this
                    // security.
                    resolvedSecurities = _replyMapper.GetResolvedSecurities(security);
                }
                else
                {
                    resolvedSecurities = new ArrayList();
                    resolvedSecurities.Add(security);
                }

                ArrayList realRequestUnderlyingList = new ArrayList();

                if (resolvedSecurities != null)
                {
                    foreach (Security curResolvedSecurity in resolvedSecurities)
                    {
                        // Only resolved securities that already have a monitor ID are examined for
                        // VWAP subscriptions.
                        long monId = _replyMapper.GetMonId(curResolvedSecurity);

                        if (monId != -1)
                        {
                            //get the currently subscribed enhanced fields;
                            RequestForRealtime realReqForUnderlying = new RequestForRealtime();
                            // Built on the outer security, not the resolved one. This request is
                            // only collected, and the list's size decides whether the security is
                            // stop-monitored; it is never sent.
                            realReqForUnderlying.Securities.Add(security);

                            CategorySubscription.SubscriptionState[] states = _replyMapper.SubscriptionManager.GetSubscriptionStates(monId);
                            if (states[(int)CategorySubscription.CategoryNames.TalrotroVWAP] != CategorySubscription.SubscriptionState.Unsubscribed &&
                                states[(int)CategorySubscription.CategoryNames.TalrotroVWAP] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                                states[(int)CategorySubscription.CategoryNames.TalrotroVWAP] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                            {
                                realReqForUnderlying.Fields.Add(MarketDataAdapter.FieldTable["VWAP"]);
                            }
                            if (states[(int)CategorySubscription.CategoryNames.MarketDefinedVWAP] != CategorySubscription.SubscriptionState.Unsubscribed &&
                                states[(int)CategorySubscription.CategoryNames.MarketDefinedVWAP] != CategorySubscription.SubscriptionState.StopMonitorReplyWaiting &&
                                states[(int)CategorySubscription.CategoryNames.MarketDefinedVWAP] != CategorySubscription.SubscriptionState.MarkedForStopMonitor)
                            {
                                realReqForUnderlying.Fields.Add(MarketDataAdapter.FieldTable["MARKET_DEFINED_VWAP_REALTIME"]);
                            }

                            // A resolved security with neither VWAP category active adds nothing
                            // to the list.
                            if (realReqForUnderlying.Fields.Count == 0)
                            {
                                realReqForUnderlying = null;
                            }
                            else
                            {
                                // Splits the resolved full name on both angle brackets. Tokens are
                                // read at odd positions in steps of four, with the value two
                                // places after the mnemonic; the token at position 1 holds the
                                // VWAP type and is skipped.
                                String[] overrides = security.ResolvedSecurityFullName.Split('<', '>');
                                for (int i = 1; i < overrides.Length; i = i + 4)
                                {
                                    if (i != 1) //Ignore the first override which is the vwap type
                                    {
                                        realReqForUnderlying.OverrideFieldValues.Add(new OverrideFieldValue(MarketDataAdapter.FieldTable[overrides[i]], overrides[i + 2]));
                                    }
                                }

                                realRequestUnderlyingList.Add(realReqForUnderlying);
                            }
                        }
                    }
                }

                // The security is stop-monitored at the adapter when either its own categories or
                // any of its resolved VWAP securities have an active subscription.
                if ((realRequestUnderlyingList.Count > 0) || (realRequestForActual != null && realRequestForActual.Fields.Count > 0))
                {
                    MarketDataAdapter.StopMonitor(security);
                }

                // Only the rebuilt non-VWAP request is sent. Its ID is kept so it can be cancelled
                // once the source has had time to refresh the cache.
                if (realRequestForActual != null && realRequestForActual.Fields.Count > 0)
                {
                    toBeResent.Add(MarketDataAdapter.SendRequest(realRequestForActual));
                }

            }

            // Give the source some time to process the requests before cancelling them.
            System.Threading.Thread.Sleep(1000);

            // Runs after the single one-second sleep for the whole batch, which blocks the calling
            // thread. Every temporary request is then cancelled.
            foreach (Guid id in toBeResent)
            {
                MarketDataAdapter.CancelRequest(id);
            }

            toBeResent.Clear();
            toBeResent = null;
        }

        /// <summary>
        /// Sends every queued request that has not been sent yet, and every non-realtime one when
        /// forceResend is true. Each is registered with the ReplyMapper for a correlation ID,
        /// turned into a protocol message with the needed tails and enqueued. Header slugs and sent
        /// Excel reporting requests are then dropped from the queue.
        /// </summary>
        public void FlushRequests(int addressFrom, bool forceResend)
        {
            // Removals are collected and applied after the loop, because changing an ArrayList
            // while its enumerator is in use makes MoveNext throw InvalidOperationException.
            ArrayList headersToRemove = null;
            ArrayList excelReportingRequestsToRemove = null;
            // The whole flush holds the queue lock. Monitor locks are re-entrant, so a caller that
            // already holds it can still flush.
            lock (_collServerRequest)
            {
                ServerRequest sreq = null;

                // First going over the  _collServerRequest and checking for any unsent
                // (RequestID == 0) requests.

                IEnumerator enumerator = _collServerRequest.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    sreq = (ServerRequest)enumerator.Current;

                    // Slugs are placeholders that PackageRequest may replace with a real header
                    // request. Any slug still in place at flush time is removed and never sent.
                    if (sreq is HeaderRequestSlug)
                    {
                        if (headersToRemove == null)
                        {
                            headersToRemove = new ArrayList();
                        }

                        headersToRemove.Add(sreq);
                        continue;
                    }

                    // && binds tighter than ||, so the test reads RequestID == 0 || (forceResend
                    // && not realtime). With forceResend true, a static request with ID 7 is
                    // registered again and gets a new ID, while a realtime request with ID 7 is
                    // skipped.
                    if (sreq.RequestID == 0 || forceResend && !(sreq is RealTimeRequest))
                    {
                        // The new ID marks the entry as sent, so later flushes skip it.
                        // PackageRequest sets it back to 0 when it needs an existing request sent
                        // again.
                        sreq.RequestID = _replyMapper.RegisterServerRequest(sreq);
                        if ((int)Logger.Level >= 3)
                        {
                            Logger.WriteLine(string.Format("RequestMapper: enqueued request {0} CorrID={1}", sreq.GetType(), sreq.RequestID));
                        }

                        if ((int)Logger.Level >= 4)
                        {
                            // log a basic string about the request
                            Logger.WriteLine(sreq.ToString());
                        }

                        // convert the DataTypes.Request object into a BBComm message object
                        // This returns a new message each time.
                        Talrotro.PriroRa.PriroRaProtocol.Message msg = sreq.GetDataServicesMessage(addressFrom);
                        sreq.RawMessage = msg; // save so we can delete it on the rudely disconnect

                        // In server-API mode every message gets a tail naming the server
                        // application. The license comes from the request, or else from
                        // LicenseManager. A license that is not a ServerApiLicense, or no license
                        // at all, gives a tail carrying only the application ID.
                        if (MarketDataAdapter.IsServerApi)
                        {
                            BBCommProtocol.ServerAPITail serverApiTail;
                            ServerApiLicense serverLicense = null;

                            if (sreq.Request.License != null)
                            {
                                if ((serverLicense = sreq.Request.License as ServerApiLicense) != null)
                                {
                                    serverApiTail = new BBCommProtocol.ServerAPITail(MarketDataAdapter._serverApplicationId, serverLicense.UUID, serverLicense.SID,
                                         serverLicense.SIDInstance, serverLicense.TerminalSID, serverLicense.TerminalSIDInstance);
                                }
                                else
                                {
                                    serverApiTail = new BBCommProtocol.ServerAPITail(MarketDataAdapter._serverApplicationId);
                                }

                                // With a license on the request, only atomic subscription messages
                                // get major version 1. The branch without a request license also
                                // bumps atomic desubscription messages.
                                if (msg is AtomicSubscriptionRequestMessage)
                                {
                                    serverApiTail.MajorVersion = 1;
                                }
                            }
                            else
                            {

                                ILicense license = LicenseManager.Find(typeof(ServerApiLicense));

                                if (license != null)
                                {
                                    if ((serverLicense = license as ServerApiLicense) != null)
                                    {
                                        serverApiTail = new BBCommProtocol.ServerAPITail(MarketDataAdapter._serverApplicationId, serverLicense.UUID, serverLicense.SID,
                                             serverLicense.SIDInstance, serverLicense.TerminalSID, serverLicense.TerminalSIDInstance);
                                    }
                                    else
                                    {
                                        serverApiTail = new BBCommProtocol.ServerAPITail(MarketDataAdapter._serverApplicationId);
                                    }
                                }
                                else
                                {
                                    serverApiTail = new BBCommProtocol.ServerAPITail(MarketDataAdapter._serverApplicationId);
                                }

                                if (msg is AtomicSubscriptionRequestMessage ||
                                    msg is AtomicDesubscriptionRequestMessage)
                                {
                                    serverApiTail.MajorVersion = 1;
                                }
                            }

                            msg.Tails.Add(serverApiTail);

                        }

                        // create the StatisticsTail and copy it into the message object
                        if (_gaAppId != null && BitConverter.ToInt32(_gaAppId, 0) == 20061017 &&
                          sreq.Request.StatisticalData != null)
                        {
                            // The statistics tail is added only when _gaAppId is set, its first
                            // four bytes read as an Int32 equal the fixed value in the condition,
                            // and the request carries statistical data.
                            string statData = sreq.Request.StatisticalData;

                            // Makes sure a semicolon separates the client's data from the version
                            // text. An empty string makes the index -1, which throws.
                            if (statData[statData.Length - 1] != ';')
                            {
                                statData += ";";
                            }

                            // For client data "a=b" the result is "a=b;" followed by the api_ver
                            // and clr_ver text.
                            statData += _apiVersion + _clrVersion;

                            int msgLen = statData.Length;
                            byte[] gsdMessage = new byte[msgLen];
                            // The tail payload is the UTF-8 encoding of the text, so non-ASCII
                            // characters take more than one byte each.
                            gsdMessage = System.Text.Encoding.UTF8.GetBytes(statData);

                            // The statistics tail version is 1 only for atomic subscription
                            // messages and 0 otherwise.
                            byte gsdMajVer = 0;
                            if (msg is AtomicSubscriptionRequestMessage)
                            {
                                gsdMajVer = 1;
                            }

                            BBCommProtocol.StatisticsTail gsdTail = new BBCommProtocol.StatisticsTail(gsdMessage, gsdMajVer);
                            msg.Tails.Add(gsdTail);
                        }

                        // Header requests mark their incomplete securities as waiting before
                        // sending. PackageRequest and SendRTCacheToNewSubscriber use that flag to
                        // decide whether a header request is needed and whether cached values can
                        // be replayed.
                        if (sreq is HeaderRequest)
                        {
                            foreach (Security security in sreq.Request.Securities)
                            {
                                if (!_rtTransformer.IsHeaderComplete(security))
                                {
                                    _rtTransformer.SetWaitingForHeaderFlag(security);
                                }
                            }
                        }

                        // enqueue the request for transmission
                        _connManager.Enqueue(msg);

                        // Excel reporting requests are sent once and then removed. Other sent
                        // requests stay queued with their ID so later client requests can join
                        // them and cancels can find them.
                        if (sreq is ExcelReportingRequest)
                        {
                            if (excelReportingRequestsToRemove == null)
                            {
                                excelReportingRequestsToRemove = new ArrayList();
                            }

                            excelReportingRequestsToRemove.Add(sreq);
                        }
                    }
                }


                if (headersToRemove != null)
                {
                    foreach (ServerRequest header in headersToRemove)
                    {
                        _collServerRequest.Remove(header);
                    }
                }

                // (Excel) remove any excel reporting requests
                if (excelReportingRequestsToRemove != null)
                {
                    // Removed after enumeration ends, for the same reason as the header slugs.
                    foreach (ServerRequest eReq in excelReportingRequestsToRemove)
                    {
                        _collServerRequest.Remove(eReq);
                    }
                }
            }
        }

        // Removes an entry corresponding to the request for the ReplyMapper's
        // requestId -> server-sevice request Dictionary.
        // This methods locks the collRequests ArrayList and mutates it.
        public bool UnregisterRequest(long requestID)
        {
            // Removes only the first queued entry with a matching ID and returns false when none
            // matches. An ID of 0 matches the first unsent entry. The ReplyMapper's registration
            // is left unchanged.
            ServerRequest req = null;
            lock (_collServerRequest)
            {
                for (int i = 0; i < _collServerRequest.Count; i++)
                {
                    req = (ServerRequest)_collServerRequest[i];

                    if (req.RequestID == requestID)
                    {
                        _collServerRequest.RemoveAt(i);
                        req = null;
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Orders SecurityCurrencyPair objects by ticker, ignoring case through
        /// CaseInsensitiveComparer, which uses the current culture. Any other object type makes the
        /// cast throw.
        /// </summary>
        public class SecurityComparer : IComparer
        {
            CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();

            int IComparer.Compare(Object x, Object y)
            {
                Security sec1 = ((SecurityCurrencyPair)x)._security;
                Security sec2 = ((SecurityCurrencyPair)y)._security;

                return comparer.Compare(sec1.Ticker, sec2.Ticker);
            }
        }

        /// <summary>
        /// Orders Field objects by mnemonic, ignoring case. Non-Field arguments make the cast
        /// throw.
        /// </summary>
        public class FieldComparer : IComparer
        {
            CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();

            int IComparer.Compare(Object x, Object y)
            {
                Field field1 = (Field)x;
                Field field2 = (Field)y;

                return comparer.Compare(field1.Mnemonic, field2.Mnemonic);
            }
        }
        /// <summary>
        /// Keeps a security with the currency at the same index so both survive deduplication
        /// together.
        /// </summary>
        private class SecurityCurrencyPair
        {
            public Security _security;
            public Currency _currency;
        }

        /// <summary>
        /// Removes repeated securities and fields from the request in place and returns the same
        /// instance. Repeats are judged by the Security's and Field's own equality, since both are
        /// Hashtable keys, and the resulting order is Hashtable enumeration order, not input order.
        /// </summary>
        private ServerRequest NormalizeServerRequest(ServerRequest serverRequest)
        {
            Hashtable secCollection = new Hashtable();
            Hashtable fieldCollection = new Hashtable();

            for (int i = 0; i < serverRequest.Request.Securities.Count; i++)
            {
                SecurityCurrencyPair pair = new SecurityCurrencyPair();
                // Currencies are paired only when the list exists and matches the securities one
                // to one. Otherwise every pair gets null and all currencies are dropped when the
                // list is rebuilt.
                if (serverRequest.Request.Currencies != null &&
                    serverRequest.Request.Currencies.Count == serverRequest.Request.Securities.Count)
                {
                    pair._currency = serverRequest.Request.Currencies[i];
                }
                else
                {
                    pair._currency = null;
                }
                pair._security = serverRequest.Request.Securities[i];
                // A repeated security overwrites its earlier pair. Securities [A, B, A] with
                // currencies [c1, c2, c3] leave A with c3 and B with c2.
                secCollection[pair._security] = pair;
            }

            foreach (Field field in serverRequest.Request.Fields)
            {
                fieldCollection[field] = field;
            }

            serverRequest.Request.Securities.Clear();
            serverRequest.Request.Currencies.Clear();

            IDictionaryEnumerator enumerator = secCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SecurityCurrencyPair spair = (SecurityCurrencyPair)enumerator.Value;
                serverRequest.Request.Securities.Add(spair._security);

                if (spair._currency != null)
                {
                    serverRequest.Request.Currencies.Add(spair._currency);
                }
            }

            serverRequest.Request.Fields.Clear();

            IDictionaryEnumerator fieldEnumerator = fieldCollection.GetEnumerator();
            while (fieldEnumerator.MoveNext())
            {
                serverRequest.Request.Fields.Add((Field)fieldEnumerator.Value);
            }

            return serverRequest;
        }

        /// <summary>
        /// True for a fixed set of five field references. AddRequest uses it to decide whether the
        /// one metadata request must be queued.
        /// </summary>
        private bool RequiresMetadata(Field field)
        {
            if (field.FieldReference == 930 ||
                field.FieldReference == 952 ||
                field.FieldReference == 953 ||
                field.FieldReference == 954 ||
                field.FieldReference == 929)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws away the client's fields and currencies and puts in one field for each
        /// subscription switch that is set. The VWAP switch adds both the Talrotro and the
        /// market-defined VWAP field.
        /// </summary>
        public void ConstructTickStreamRequest(ServerRequest serverRequest)
        {
            serverRequest.Request.Fields.Clear();
            serverRequest.Request.Currencies.Clear();

            if (serverRequest.Request.IsCoreSubscription)
            {
                serverRequest.Request.Fields.Add(MarketDataAdapter.FieldTable["last_price"]);
            }
            if (serverRequest.Request.IsCCSubscription)
            {
                serverRequest.Request.Fields.Add(MarketDataAdapter.FieldTable["all_price_cond_code"]);
            }
            if (serverRequest.Request.IsMarketDepthSubscription)
            {
                serverRequest.Request.Fields.Add(MarketDataAdapter.FieldTable["best_bid1"]);
            }
            if (serverRequest.Request.IsGreekSubscription)
            {
                serverRequest.Request.Fields.Add(MarketDataAdapter.FieldTable["opt_delta_bid_rt"]);
            }
            if (serverRequest.Request.IsVWAPSubscription)
            {
                serverRequest.Request.Fields.Add(MarketDataAdapter.FieldTable["VWAP"]);
                serverRequest.Request.Fields.Add(MarketDataAdapter.FieldTable["MARKET_DEFINED_VWAP_REALTIME"]);
            }
        }


        // This is similar to the PackageRequest, but has a few differences:
        //   - Want to take the core switches into account and stick core switches in main request
        //   - Want to always use CCID zero
        //   - Lumps EVERYTHING into CCID zero
        public void PackageTickStream(ServerRequest serverRequest, RequestContainer clientRequest)
        {
            // Works on a clone emptied of securities, fields and currencies, which serves as the
            // template for each chunk. fieldsMaximum of 1 is used only to split custom VWAP
            // buckets into one field per request.
            bool packageIntoEnhancedStream = false;
            ServerRequest sreq = (ServerRequest)serverRequest.Clone();
            int securitiesMax = (int)serverRequest.GetConstraints().SecuritiesMaximum;
            int fieldsMaximum = 1;
            sreq.Request.Securities.Clear();
            sreq.Request.Fields.Clear();
            sreq.Request.Currencies.Clear();


            // put the core and enhanced switches into the first RealTimeRequest
            if (sreq.Request.IsCoreSubscription)
            {
                // Only the core switch keeps everything in one request. Any enhanced switch sends
                // the chunk through SeparateEnhancedAndCore.
                sreq.Request.Fields.Add(MarketDataAdapter.FieldTable["last_price"]);
            }
            if (sreq.Request.IsCCSubscription)
            {
                packageIntoEnhancedStream = true;
                sreq.Request.Fields.Add(MarketDataAdapter.FieldTable["all_price_cond_code"]);
            }
            if (sreq.Request.IsMarketDepthSubscription)
            {
                packageIntoEnhancedStream = true;
                sreq.Request.Fields.Add(MarketDataAdapter.FieldTable["best_bid1"]);
            }
            if (sreq.Request.IsGreekSubscription)
            {
                packageIntoEnhancedStream = true;
                sreq.Request.Fields.Add(MarketDataAdapter.FieldTable["opt_delta_bid_rt"]);
            }
            if (sreq.Request.IsVWAPSubscription)
            {
                packageIntoEnhancedStream = true;
                sreq.Request.Fields.Add(MarketDataAdapter.FieldTable["VWAP"]);
                sreq.Request.Fields.Add(MarketDataAdapter.FieldTable["MARKET_DEFINED_VWAP_REALTIME"]);
                // VWAP securities carry their overrides in the security name, so each request
                // holds only one security.
                securitiesMax = 1;
            }

            while (serverRequest.Request.Securities.Count > 0)
            {
                // Takes up to securitiesMax securities from the front each round. With 5
                // securities and a maximum of 2, the rounds take 2, 2 and 1.
                sreq.Request.Securities.AddRange(serverRequest.Request.Securities.GetRange(0, Math.Min(securitiesMax, serverRequest.Request.Securities.Count)));
                sreq.AddSubscriber(clientRequest);

                ServerRequest nSReq = NormalizeServerRequest(sreq);

                if (packageIntoEnhancedStream)
                {
                    // Splits into the seven category buckets. Custom VWAP buckets are split
                    // further into one field per request, and other non-empty buckets are queued
                    // as they are.
                    RealTimeRequest[] reqs = SeparateEnhancedAndCore((RealTimeRequest)nSReq);
                    for (int i = 0; i < reqs.Length; i++)
                    {
                        // For a CustomVWAP securities, we need to limit to the number
                        // of securities to 1 because of the override
                        if (reqs[i].RequiresCustomVWAP)
                        {
                            ServerRequest childsreq = (ServerRequest)reqs[i].Clone();
                            childsreq.Request.Fields.Clear();

                            while (reqs[i].Request.Fields.Count > 0)
                            {
                                // Moves up to fieldsMaximum fields into the child, queues it, and
                                // continues with a cleared clone, so a bucket with n VWAP fields
                                // becomes n requests.
                                childsreq.Request.Fields.AddRange(reqs[i].Request.Fields.GetRange(0, Math.Min(fieldsMaximum, reqs[i].Request.Fields.Count)));
                                reqs[i].Request.Fields.RemoveRange(0, Math.Min(fieldsMaximum, reqs[i].Request.Fields.Count));

                                _collServerRequest.Add(childsreq);
                                childsreq = (ServerRequest)childsreq.Clone();
                                childsreq.Request.Fields.Clear();
                            }
                        }
                        else if (reqs[i].Request.Fields.Count != 0)
                        {
                            // Buckets with no fields are skipped.
                            _collServerRequest.Add(reqs[i]);
                        }
                    }
                }
                else
                {
                    _collServerRequest.Add(sreq);
                }

                // Dealing with headers
                if (sreq.Request.IsCoreSubscription)
                {
                    // Core tick streams also queue a header request over the same chunk of
                    // securities.
                    ServerRequest headersreq = _headerRequestFactory.CreateServerRequest(clientRequest);

                    headersreq.AddSubscriber(clientRequest);
                    headersreq.Request.Securities.AddRange(nSReq.Request.Securities.ToArray());
                    _collServerRequest.Add(headersreq);
                }
                foreach (Security sec in nSReq.Request.Securities)
                {
                    // Resets the stored values of each security in the chunk before any reply
                    // arrives.
                    _rtTransformer.InitializeAllValues(sec);
                }
                // Removes the chunk from the caller's request; the loop ends when none are left.
                serverRequest.Request.Securities.RemoveRange(0, Math.Min(securitiesMax, serverRequest.Request.Securities.Count));
                // The next chunk starts from a clone, so the object just queued is not changed
                // afterwards.
                sreq = (ServerRequest)sreq.Clone();
                sreq.Request.Securities.Clear();
            }
        }


        // This method is used to take in an overridden IServerRequest
        // and break up the subvector object vector into appropriate
        // size chunks so that a separate ServerRequest request object
        // can be made for each chunk and stuffed into the collection
        // of requests for the RequestMap in report to be send to
        // BBComm for transmission to the server.
        public void PackageRequest(ServerRequest serverRequestRaw, RequestContainer clientRequest)
        {
            // Attaches a client's server request to queued requests where possible and queues new
            // requests, split by the constraints, for whatever is left. Flags are reset at the top
            // of each loop pass; requestIsNew ends up true whenever something still has to be
            // queued.
            bool metadataFound = false;
            bool rtFound = false;
            bool requestIsNew = true;
            bool sendHeaderRequest = false;
            int headerRequestCollectionIndex = 0;
            bool remainingHeadersFoundFromAlreadyCompletedRequest = false;
            Currency underlyingServerRequestCurrency = null;

            // Deduplication comes first so the matching below sees each security and field only
            // once.
            ServerRequest serverRequest = NormalizeServerRequest(serverRequestRaw);

            serverRequestRaw = null;

            // Enforces the tick stream and standard realtime mode gate before anything is queued.
            if (serverRequest is RealTimeRequest)
            {
                if (((RealTimeRequest)serverRequest).IsTickStream)
                {
                    if (_isStandardTickMode)
                    {
                        string err = "Mixing RequestForTickStream requests with RequestForRealtime requests is NOT supported.";
                        Logger.WriteLineIf(TraceLevel.Warning, err);
                        throw new TickStreamException(err);
                    }
                    _isTickStreamMode = true;
                }
                else
                {
                    _isStandardTickMode = true;
                }
            }
            // Both tables build up across every queued request tried, not only the current one.
            Hashtable irrelevantFields = new Hashtable();
            Hashtable foundFields = new Hashtable();
            bool hasCompletedSubscription = false;
            lock (_collServerRequest)
            {
                // Going over the array list to match and add securites to currents requests or create
                // a new request if the existing ones can not satisfy the new request
                IEnumerator colEnum = _collServerRequest.GetEnumerator();
                // Goes through the queued requests in order and stops at the first one that takes
                // the whole request.
                while (colEnum.MoveNext())
                {
                    metadataFound = false;
                    rtFound = false;
                    sendHeaderRequest = false;
                    bool foundInThisRequest = false;
                    ServerRequest r = (ServerRequest)colEnum.Current;
                    string rTypeName = r.GetType().Name;

                    // Reads as (not header, not realtime and not static) or (has overrides and not
                    // realtime). Any other type, and any non-realtime request with overrides,
                    // never joins an existing request and goes straight to creating new ones. An
                    // empty queue skips the loop with requestIsNew still true.
                    if (!(serverRequest is HeaderRequest) &&
                        !(serverRequest is RealTimeRequest) &&
                        !(serverRequest is StaticRequest) ||
                        // if override exists in request AND
                        // the request isn't a RealTimeRequest
                        // then skip trying to append to existing requests
                        // since we know we cannot
                        (serverRequest.Request.ContainsOverrides() &&
                        !(serverRequest is RealTimeRequest)))
                    {
                        requestIsNew = true;
                        break;
                    }

                    // prevents requests with overrides
                    // from being cached improperly
                    if (r.Request.ContainsOverrides())
                    {
                        // A queued request with overrides never takes on another client's
                        // securities, since their answers depend on those overrides.
                        requestIsNew = true;
                        continue;
                    }

                    else if (!rTypeName.Equals(serverRequest.GetType().Name) ||
                        (r.RequestID != 0 && !(r is RealTimeRequest)))
                    {
                        // A queued request of a different type, or a non-realtime one that was
                        // already sent, cannot take more. A realtime request that was already sent
                        // can still gain subscribers.
                        requestIsNew = true;
                    }
                    else if ((serverRequest is RealTimeRequest) &&
                        ((RealTimeRequest)serverRequest).GetCategory() !=
                        ((RealTimeRequest)r).GetCategory())
                    {
                        // Realtime requests are shared only within the same category.
                        requestIsNew = true;
                    }
                    else
                    {

                        // Assumes the queued request can take everything; any field or security
                        // that does not fit sets requestIsNew back to true.
                        requestIsNew = false;
                        //
                        // Check if the request holding container
                        // can hold another security without full
                        // allocation.
                        //
                        ArrayList securitiesToBeRemoved = new ArrayList();
                        for (int i = 0; i < serverRequest.Request.Securities.Count; ++i)
                        {
                            Security sec = serverRequest.Request.Securities[i];
                            if (serverRequest is InterdayRequest)
                                underlyingServerRequestCurrency = serverRequest.Request.Currencies[i];

                            // A security already in the queued request can join it even when there
                            // is no free security slot.
                            bool sameSecAlreadyFound = r.Request.Securities.Contains(sec);
                            if (sameSecAlreadyFound)
                            {
                                foundInThisRequest = true;
                            }
                            bool addtoThisRequest = true;
                            if (serverRequest is RealTimeRequest)
                            {
                                // A header must be sent again when the ReplyMapper marks the
                                // security for resubscription and its header is not waiting,
                                // complete or in error.
                                if (_replyMapper.IsResubscriptionCandidate(sec, serverRequest) &&
                                    !_rtTransformer.IsWaitingForHeader(sec) &&
                                    !_rtTransformer.IsHeaderComplete(sec)
                                    && !_rtTransformer.IsHeaderError(sec))
                                {
                                    sendHeaderRequest = true;
                                }
                                // A custom VWAP request accepts only securities it already holds,
                                // since each one's overrides live in its name.
                                if (((RealTimeRequest)r).RequiresCustomVWAP && !sameSecAlreadyFound)
                                {
                                    addtoThisRequest = false;
                                }
                            }
                            if ((sameSecAlreadyFound || r.HasSecurityVacancy()) && addtoThisRequest)
                            {
                                if (r is HeaderRequest && !_rtTransformer.IsHeaderComplete(sec))
                                {
                                    _rtTransformer.SetWaitingForHeaderFlag(sec);
                                }

                                // For each field: if the queued request already has it, the
                                // security is attached once; if it has room, the field is added
                                // and the security attached; otherwise the field is set aside as
                                // irrelevant. For example, queued {F1} with room and new {F1, F2}:
                                // F1 is found, and F2 is added, or set aside when full.
                                foreach (Field field in serverRequest.Request.Fields)
                                {
                                    if (r.Request.Fields.Contains(field))
                                    {
                                        metadataFound = true;
                                        rtFound = true;
                                        if (!sameSecAlreadyFound)
                                        {
                                            r.Request.Securities.Add(sec);
                                            if (serverRequest is InterdayRequest)
                                                r.Request.Currencies.Add(underlyingServerRequestCurrency);
                                            sameSecAlreadyFound = true;
                                        }
                                        foundFields[field] = field;
                                        continue;
                                    }
                                    else if (r.HasFieldVacancy())
                                    {
                                        metadataFound = true;
                                        rtFound = true;
                                        r.Request.Fields.Add(field);
                                        if (!sameSecAlreadyFound)
                                        {
                                            r.Request.Securities.Add(sec);
                                            if (serverRequest is InterdayRequest)
                                                r.Request.Currencies.Add(underlyingServerRequestCurrency);
                                            sameSecAlreadyFound = true;
                                        }
                                        foundFields[field] = field;
                                        continue;
                                    }
                                    else
                                    {
                                        if (!requestIsNew)
                                        {
                                            requestIsNew = true;
                                        }
                                        irrelevantFields[field] = field;
                                    }
                                }
                                // When every field was placed, the security leaves the incoming
                                // request. Custom VWAP keeps it, because the code below reads
                                // Securities[0].
                                if (!requestIsNew)
                                {
                                    bool removeSecurity = true;
                                    if (serverRequest is RealTimeRequest)
                                    {
                                        if (((RealTimeRequest)serverRequest).RequiresCustomVWAP)
                                        {
                                            removeSecurity = false;
                                        }
                                    }

                                    if (removeSecurity)
                                    {
                                        securitiesToBeRemoved.Add(sec);
                                    }
                                }
                                if (sameSecAlreadyFound)
                                {
                                    // A realtime request that has just become full sets the flag
                                    // that triggers a flush once the matching pass is done.
                                    if (!r.HasSecurityVacancy() &&
                                        r is RealTimeRequest)
                                        hasCompletedSubscription = true;
                                }
                            }
                            else
                            {
                                // Without room for the security, none of the fields can be placed
                                // here.
                                if (!requestIsNew) // only set it to false if we need to make a new one
                                {
                                    requestIsNew = true;
                                }
                                foreach (Field field in serverRequest.Request.Fields)
                                {
                                    irrelevantFields[field] = field;
                                }
                            }
                        }

                        // Removal runs after the index loop so the loop bounds do not shift while
                        // it runs.
                        foreach (Security security in securitiesToBeRemoved)
                        {
                            serverRequest.Request.Securities.Remove(security);
                        }

                        // Both flags are set together and mean that at least one field was placed
                        // in this queued request during this pass.
                        if (metadataFound && rtFound)
                        {
                            if (foundInThisRequest)
                            {
                                // dealing with existing requests
                                if (sendHeaderRequest)
                                {
                                    // Resetting the ID makes FlushRequests send this request
                                    // again, so the header goes out.
                                    r.RequestID = 0;
                                    // Only a core-only realtime request, with no Greek, condition
                                    // code, custom VWAP or market depth need, also queues a header
                                    // slug after the loop.
                                    if (!((RealTimeRequest)serverRequest).RequiresGreek &&
                                        !((RealTimeRequest)serverRequest).RequiresConditionCodes &&
                                        !((RealTimeRequest)serverRequest).RequiresCustomVWAP &&
                                        !((RealTimeRequest)serverRequest).RequiresMarketDepth)
                                    {
                                        remainingHeadersFoundFromAlreadyCompletedRequest = true;
                                    }
                                }
                                if (serverRequest is RealTimeRequest)
                                {
                                    if (((RealTimeRequest)serverRequest).RequiresCustomVWAP)
                                    {
                                        string fieldKey = GetVWAPFieldKey((RealTimeRequest)serverRequest);
                                        if (fieldKey != null)
                                        {
                                            // Records the resolved VWAP security under its name
                                            // followed by the VWAP type key.
                                            clientRequest.VWAPResolvedSecurites[serverRequest.Request.Securities[0].Name + fieldKey] = serverRequest.Request.Securities[0];
                                        }
                                    }
                                }

                                // The client joins the queued request. For realtime, cached values
                                // are replayed for securities whose header is complete and queued
                                // for later otherwise.
                                r.AddSubscriber(clientRequest);

                                if (serverRequest is RealTimeRequest)
                                {
                                    SendRTCacheToNewSubscriber(r, clientRequest);
                                }
                            }
                            else
                            {
                                // dealing with existing requests

                                r.AddSubscriber(clientRequest);
                                if (serverRequest is RealTimeRequest)
                                {
                                    SendRTCacheToNewSubscriber(r, clientRequest);
                                }
                            }
                        }

                        // For non-realtime requests, fields placed anywhere are removed from what
                        // is left and every set-aside field is added back. Because both tables
                        // build up across passes, a field placed in one queued request but set
                        // aside in another returns, and the later normalization removes any
                        // repeats.
                        if (!(serverRequest is RealTimeRequest))
                        {
                            // remove the fields which are found in existing requests                            
                            IDictionaryEnumerator foundFieldsEnum = foundFields.GetEnumerator();
                            while (foundFieldsEnum.MoveNext())
                            {
                                Object objField = foundFieldsEnum.Key;
                                serverRequest.Request.Fields.Remove((Field)objField);
                            }

                            IDictionaryEnumerator irrelevantFieldsEnum = irrelevantFields.GetEnumerator();
                            // put back the irreleveant fields
                            while (irrelevantFieldsEnum.MoveNext())
                            {
                                serverRequest.Request.Fields.Add((Field)irrelevantFieldsEnum.Value);
                            }
                        }
                        // Stops at the first queued request that took everything.
                        if (!requestIsNew)
                        {
                            break;
                        }
                    }
                }
            }

            //
            // Make sure all the outstanding header request
            // are resent.  This will update screen after rt
            // suspension period.
            if (remainingHeadersFoundFromAlreadyCompletedRequest)
            {
                // The slug takes the incoming request's ID and waits in the queue. A later
                // monitored header request replaces it, and FlushRequests drops it otherwise.
                lock (_collServerRequest)
                {
                    _collServerRequest.Add(new HeaderRequestSlug(serverRequest.RequestID));
                }
            }

            // Flushes now so the completed request goes out before new requests are built.
            if (hasCompletedSubscription)
            {
                FlushRequests(_connManager.getAddressFrom(), false);
                hasCompletedSubscription = false;
            }
            // Check to see whether the loop above was able to satisfy the client request
            // or whether we still have some left-over securities that are to be put
            // into separate requests
            if (!requestIsNew)
            {
                // Nothing is left over, so nothing new is queued.
                return;
            }

            //Need to resolve sec here, as countnumber is dependent upon updated securities
            serverRequest = NormalizeServerRequest(serverRequest);

            //
            // Here we remove all the resolved securities out of the
            // request if possible.
            if ((serverRequest is RealTimeRequest) && !((RealTimeRequest)serverRequest).RequiresCustomVWAP)
            {
                // Securities whose category is already Subscribed are served from that
                // subscription. The client is attached to the monitor ID and to the category, gets
                // the cache, and the security is dropped from the new request.
                // MarkedForSubscription does not count here.
                ArrayList securitiesToBeRemoved = new ArrayList();
                foreach (Security sec in serverRequest.Request.Securities)
                {
                    long monId = _replyMapper.GetMonId(sec);

                    if (monId != -1)
                    {
                        CategorySubscription.SubscriptionState state = _replyMapper.SubscriptionManager.GetSubscriptionState(monId, ((RealTimeRequest)serverRequest).GetCategory());
                        if (state == CategorySubscription.SubscriptionState.Subscribed)
                        {
                            securitiesToBeRemoved.Add(sec);
                            _replyMapper.AddClientRequestSubscriber(clientRequest, monId);

                            CategorySubscription subscription = _replyMapper.SubscriptionManager.GetCategorySubscription(monId);
                            subscription.AddClientRequest(((RealTimeRequest)serverRequest).GetCategory(), clientRequest.Request.InternalRequestId);
                        }
                    }
                }

                if (securitiesToBeRemoved.Count > 0)
                {
                    SendRTCacheToNewSubscriber(serverRequest, clientRequest, securitiesToBeRemoved);
                }

                foreach (Security sec in securitiesToBeRemoved)
                {
                    serverRequest.Request.Securities.Remove(sec);
                }
            }

            // Decided before chunking, from whether the leftover realtime request has any free
            // security slot.
            if ((serverRequest is RealTimeRequest) && !serverRequest.HasSecurityVacancy())
            {
                hasCompletedSubscription = true;
            }

            // The clone, with its lists emptied below, is the template for every chunk.
            ServerRequest request = (ServerRequest)serverRequest.Clone();

            int securitiesMaximum = (int)serverRequest.GetConstraints().SecuritiesMaximum;
            int fieldsMaximum = (int)serverRequest.GetConstraints().FieldsMaximum;

            if ((serverRequest is RealTimeRequest) && ((RealTimeRequest)serverRequest).RequiresCustomVWAP)
            {
                // Custom VWAP requests hold one security each, since the overrides are carried in
                // the security name.
                securitiesMaximum = 1;
            }

            request.Request.Securities.Clear();
            request.Request.Fields.Clear();
            request.Request.Currencies.Clear();

            // Security chunks times field chunks give the request count. With 5 securities and a
            // maximum of 2, and 3 fields with a maximum of 2, the 3 security chunks each make 2
            // field chunks, so 6 requests are queued.
            while (serverRequest.Request.Securities.Count > 0)
            {
                // Here we pick up the maximum allowed securities possible in our clone
                request.Request.Securities.AddRange(serverRequest.Request.Securities.GetRange(0, Math.Min(securitiesMaximum, serverRequest.Request.Securities.Count)));
                // Currencies are taken with the same bound as the securities. With no currencies
                // the ranges are simply empty.
                request.Request.Currencies.AddRange(serverRequest.Request.Currencies.GetRange(0, Math.Min(securitiesMaximum, serverRequest.Request.Currencies.Count)));
                serverRequest.Request.Securities.RemoveRange(0, Math.Min(securitiesMaximum, serverRequest.Request.Securities.Count));
                serverRequest.Request.Currencies.RemoveRange(0, Math.Min(securitiesMaximum, serverRequest.Request.Currencies.Count));

                if ((serverRequest is RealTimeRequest) && ((RealTimeRequest)serverRequest).RequiresCustomVWAP)
                {
                    string fieldKey = GetVWAPFieldKey((RealTimeRequest)serverRequest);
                    if (fieldKey != null)
                    {
                        // The key is the string form of a Security rebuilt from the chunk's first
                        // name, followed by the VWAP type.
                        clientRequest.VWAPResolvedSecurites[new Security(request.Request.Securities[0].Name) + fieldKey] = request.Request.Securities[0];
                    }
                }

                // converting the FieldCollection to FieldVector to account for broken loop.
                FieldCollection fieldsColl = new FieldCollection();
                bool bulkDataHeaderFlag = false;
                foreach (Field field in serverRequest.Request.Fields)
                {
                    // The flag is set only by a field that is a header, a Talrotro VWAP and a
                    // market-defined VWAP all at once.
                    if (field.IsHeader && field.IsTalrotroVWAP && field.IsMarketDefinedVWAP)
                    {
                        bulkDataHeaderFlag = true;
                    }
                    fieldsColl.Add(field);
                }

                // Each field chunk of the current security chunk becomes its own queued request.
                while (fieldsColl.Count > 0)
                {
                    request.Request.Fields.AddRange(fieldsColl.GetRange(0, Math.Min(fieldsMaximum, fieldsColl.Count)));
                    fieldsColl.RemoveRange(0, Math.Min(fieldsMaximum, fieldsColl.Count));

                    if (request.Request.Fields.Count > 0)
                    {
                        // Now add this request to the RequestMap
                        request.AddSubscriber(clientRequest);

                        if (serverRequest is RealTimeRequest)
                        {
                            SendRTCacheToNewSubscriber(request, clientRequest);
                        }

                        // Monitored header requests fill the first slug found at or after
                        // headerRequestCollectionIndex, so successive header chunks fill
                        // successive slugs. When no slug is left they are appended.
                        if (request is HeaderRequest)
                        {
                            if (request.Request.Monitor)
                            {
                                foreach (Security sec in request.Request.Securities)
                                {
                                    if (!_rtTransformer.IsHeaderComplete(sec))
                                    {
                                        _rtTransformer.SetWaitingForHeaderFlag(sec);
                                    }
                                }

                                lock (_collServerRequest)
                                {
                                    bool headerSlugFound = false;
                                    for (int i = headerRequestCollectionIndex; i < _collServerRequest.Count; i++)
                                    {
                                        if (_collServerRequest[i] is HeaderRequestSlug)
                                        {
                                            // The filled slot is no longer a slug, so the next
                                            // search moves past it.
                                            headerRequestCollectionIndex = i;
                                            _collServerRequest[i] = NormalizeServerRequest(request);
                                            headerSlugFound = true;
                                            break;
                                        }
                                    }
                                    if (!headerSlugFound)
                                    {
                                        _collServerRequest.Add(NormalizeServerRequest(request));
                                    }

                                }
                            }
                            else
                            {
                                lock (_collServerRequest)
                                {
                                    _collServerRequest.Add(NormalizeServerRequest(request));
                                }
                            }
                        }
                        else
                        {
                            lock (_collServerRequest)
                            {
                                _collServerRequest.Add(NormalizeServerRequest(request));

                                // Queues a slug right after a monitored realtime request whose
                                // fields include one flagged as header, Talrotro VWAP and
                                // market-defined VWAP all at once.
                                if (request is RealTimeRequest && bulkDataHeaderFlag && request.Request.Monitor)
                                {
                                    _collServerRequest.Add(new HeaderRequestSlug(request.RequestID));
                                }
                            }
                        }
                        // NormalizeServerRequest returns the same instance, so the queued entry is
                        // this object. Going on with a clone keeps the queued entry from being
                        // changed.
                        request = (ServerRequest)request.Clone();
                        request.Request.Fields.Clear();
                    }
                }
                // Clears the template's securities and currencies before the next security chunk.
                request.Request.Securities.Clear();
                request.Request.Currencies.Clear();
            }

            // Flushes when the leftover realtime request was full.
            if (hasCompletedSubscription)
            {
                FlushRequests(_connManager.getAddressFrom(), false);
                hasCompletedSubscription = false;
            }

            // delete the old hash tables
            irrelevantFields.Clear();
            foundFields.Clear();
            irrelevantFields = null;
            foundFields = null;
        }

        private String GetVWAPFieldKey(RealTimeRequest serverRequest)
        {
            // Talrotro VWAP wins when both are required. It returns null when neither is, and
            // callers then record nothing.
            String resultKey = null;
            if (serverRequest.RequiresTalrotroVWAP)
            {
                resultKey = "TalrotroVWAP";
            }
            else if (serverRequest.RequiresMarketDefinedVWAP)
            {
                resultKey = "MarketDefinedVWAP";
            }
            return resultKey;
        }

        private void SendRTCacheToNewSubscriber(ServerRequest colledRequest, RequestContainer clientRequest)
        {
            // Splits the request's securities: those with a complete header get their cached
            // values replayed to the new client now, and every other security is recorded against
            // this queued request for a later cache update.
            ArrayList readySecuritiesList = new ArrayList();

            // An existing list is reused, so repeated joins add to it, and the Contains check
            // keeps each security in it only once.
            ArrayList need = (ArrayList)_collRequestsNeedCacheUpdate[colledRequest];

            if (need == null)
            {
                need = new ArrayList();
            }

            foreach (Security security in colledRequest.Request.Securities)
            {
                if (_rtTransformer.IsHeaderComplete(security))
                {
                    readySecuritiesList.Add(security);
                }
                else if (!_rtTransformer.IsHeaderComplete(security) || _rtTransformer.IsWaitingForHeader(security))
                {
                    if (!need.Contains(security))
                    {
                        need.Add(security);
                    }
                }
            }

            // The table is written only when something is pending, under a lock on the table.
            if (need.Count > 0)
            {
                lock (_collRequestsNeedCacheUpdate)
                {
                    _collRequestsNeedCacheUpdate[colledRequest] = need;
                }
            }

            if (readySecuritiesList.Count > 0)
            {
                clientRequest.MulticastRTCache(readySecuritiesList);
            }
        }

        /// <summary>
        /// Same logic, but limited to the given securities. PackageRequest uses it for securities
        /// served from an existing subscription, recording them against the request they were
        /// removed from.
        /// </summary>
        private void SendRTCacheToNewSubscriber(ServerRequest colledRequest, RequestContainer clientRequest, ArrayList securities)
        {
            ArrayList readySecuritiesList = new ArrayList();

            ArrayList need = (ArrayList)_collRequestsNeedCacheUpdate[colledRequest];

            if (need == null)
            {
                need = new ArrayList();
            }

            foreach (Security security in securities)
            {
                if (_rtTransformer.IsHeaderComplete(security))
                {
                    readySecuritiesList.Add(security);
                }
                else if (!_rtTransformer.IsHeaderComplete(security) || _rtTransformer.IsWaitingForHeader(security))
                {
                    if (!need.Contains(security))
                    {
                        need.Add(security);
                    }
                }
            }

            if (need.Count > 0)
            {
                lock (_collRequestsNeedCacheUpdate)
                {
                    _collRequestsNeedCacheUpdate[colledRequest] = need;
                }
            }

            if (readySecuritiesList.Count > 0)
            {
                clientRequest.MulticastRTCache(readySecuritiesList);
            }
        }


        public void MulticastErrorToAllClientRequests(ReplyError replyError)
        {
            // Sends the error to every subscriber of every queued request and then to every client
            // the ReplyMapper holds. A client present in several of these receives it more than
            // once.
            lock (_collServerRequest)
            {
                foreach (ServerRequest serverRequest in _collServerRequest)
                {
                    lock (serverRequest.Subscribers)
                    {
                        foreach (RequestContainer reqContainer in serverRequest.Subscribers)
                        {
                            reqContainer.MulticastError(replyError);
                        }
                        continue;
                    }
                }

                Hashtable hshClientReqSubscribers = _replyMapper.GetAllClientRequestSubscribers();

                // The ReplyMapper's table is locked while it is walked, inside the queue lock.
                lock (hshClientReqSubscribers)
                {
                    foreach (DictionaryEntry de in hshClientReqSubscribers)
                    {
                        RequestContainer client = (RequestContainer)de.Value;
                        client.MulticastError(replyError);
                        client = null;
                    }
                }

                hshClientReqSubscribers.Clear();
                hshClientReqSubscribers = null;
            }
        }


        private RealTimeRequest[] SeparateEnhancedAndCore(RealTimeRequest origReq)
        {
            // SeparateEnhancedAndCore always returns seven requests, one per bucket: 0 core, 1
            // market depth, 2 Greeks, 3 condition codes, 4 Talrotro VWAP, 5 market-defined VWAP, 6
            // bid/ask-filtered. Buckets that get no fields stay empty, so callers must skip
            // requests whose field count is zero.
            const int SIZEOF_REQUEST_ARRAY = 7;
            // The first pass only sets these flags, and its loop ends early once all eight are
            // set.
            bool coreFieldFound = false;
            bool greekFieldFound = false;
            bool marketDepthFound = false;
            bool conditionCodeFound = false;
            bool usingBidAskConditionCodes = false;
            bool usingConditionCodesOnly = false;
            bool usingTalrotroVWAPFields = false;
            bool usingMarketDefinedVWAPFields = false;

            origReq.Request.NormalizeFields();

            foreach (Field field in origReq.Request.Fields)
            {
                if (field.IsConditionCode)
                {
                    conditionCodeFound = true;
                    if (field.IsBidAskOnlyFiltered && origReq.Request.IsBidAskFilteredRequest)
                    {
                        usingBidAskConditionCodes = true;
                    }
                    else if (!field.IsBidAskOnlyFiltered && origReq.Request.IsBidAskFilteredRequest)
                    {
                        usingConditionCodesOnly = true;
                    }
                    else
                    {
                        coreFieldFound = true;
                    }
                }
                else if (field.IsMarketDepth)
                {
                    marketDepthFound = true;
                }
                else if (field.IsGreek)
                {
                    greekFieldFound = true;
                }
                else if (field.IsTalrotroVWAP)
                {
                    usingTalrotroVWAPFields = true;
                }
                else if (field.IsMarketDefinedVWAP)
                {
                    usingMarketDefinedVWAPFields = true;
                }
                else if (field.IsBidAskOnlyFiltered && origReq.Request.IsBidAskFilteredRequest)
                {
                    usingBidAskConditionCodes = true;
                }
                else if (!field.IsBidAskOnlyFiltered && origReq.Request.IsBidAskFilteredRequest)
                {
                    usingConditionCodesOnly = true;
                }
                else
                {
                    coreFieldFound = true;
                }

                if (marketDepthFound && coreFieldFound && greekFieldFound && conditionCodeFound && usingConditionCodesOnly && usingBidAskConditionCodes && usingTalrotroVWAPFields && usingMarketDefinedVWAPFields)
                {
                    break;
                }
            }

            RealTimeRequest[] reqs = new RealTimeRequest[SIZEOF_REQUEST_ARRAY];
            for (int i = 0; i < SIZEOF_REQUEST_ARRAY; i++)
            {
                // Each bucket starts as a copy of the original, with its securities and overrides,
                // and has its fields cleared below.
                reqs[i] = new RealTimeRequest(origReq);
            }
            // clear the fields
            for (int i = 0; i < reqs.Length; i++)
            {
                reqs[i].Request.Fields.Clear();
            }

            int reqIndex = 0;
            foreach (Field field in origReq.Request.Fields)
            {
                // A condition code goes to bucket 3 with a companion field: BID in bucket 6 when
                // it is bid/ask-only filtered on a filtered request, LAST_PRICE in bucket 0
                // otherwise. For example, an unfiltered condition-code field gives bucket 3 {that
                // field} and bucket 0 {LAST_PRICE}.
                if (field.IsConditionCode)
                {
                    reqs[3].Request.Fields.Add(field);
                    if (field.IsBidAskOnlyFiltered && origReq.Request.IsBidAskFilteredRequest)
                    {
                        reqs[6].Request.Fields.Add(MarketDataAdapter.FieldTable["BID"]);
                    }
                    else
                    {
                        reqs[0].Request.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                    }
                }
                else
                {
                    // Other fields are placed by the first matching flag, in this order: market
                    // depth, Greek, Talrotro VWAP, market-defined VWAP, bid/ask-only filtered;
                    // anything left goes to core.
                    if (field.IsMarketDepth)
                    {
                        reqIndex = 1;
                    }
                    else if (field.IsGreek)
                    {
                        reqIndex = 2;
                    }
                    else if (field.IsTalrotroVWAP)
                    {
                        reqIndex = 4;
                    }
                    else if (field.IsMarketDefinedVWAP)
                    {
                        reqIndex = 5;
                    }
                    else if (field.IsBidAskOnlyFiltered && origReq.Request.IsBidAskFilteredRequest)
                    {
                        reqIndex = 6;
                    }
                    else
                    {
                        reqIndex = 0;
                    }
                    reqs[reqIndex].Request.Fields.Add(field);
                    // A VWAP bucket is replaced by a copy whose security names carry the VWAP type
                    // and the overrides. Example: "X?<TalrotroVWAP><M><V>". The rebuild runs after
                    // every VWAP field added to that bucket.
                    if (reqIndex == 4 || reqIndex == 5)
                    {
                        reqs[reqIndex] = VWAPRequestResolveSecurity(reqs[reqIndex]);
                    }
                }
            }

            // Every bucket was built above, so this test always passes; the core request never
            // carries overrides.
            if (reqs[0] != null)
            {
                reqs[0].Request.OverrideFieldValues.Clear();
            }

            return reqs;
        }

        private RealTimeRequest VWAPRequestResolveSecurity(RealTimeRequest origRequest)
        {
            // The VWAP type is read from the first field of the bucket, which always has one at
            // this point. Each override adds its mnemonic and value in angle brackets, and the
            // result is appended to the security name after "?".
            RealTimeRequest resolvedRequest = new RealTimeRequest(origRequest);
            for (int i = 0; i < origRequest.Request.Securities.Count; i++)
            {
                string override_string = "";
                if (origRequest.Request.Fields[0].IsTalrotroVWAP)
                {
                    override_string += "<TalrotroVWAP>";
                }
                else
                {
                    override_string += "<MarketDefinedVWAP>";
                }

                foreach (OverrideFieldValue ovrd in origRequest.Request.OverrideFieldValues)
                {
                    override_string += "<" + ovrd.Field.Mnemonic + ">";
                    override_string += "<" + ovrd.Value + ">";
                }
                Security resolvedSec = new Security(origRequest.Request.Securities[i].Name + "?" + override_string);
                resolvedRequest.Request.Securities[i] = resolvedSec;
            }
            return resolvedRequest;
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Returns the live list, not a copy; the code here synchronizes on this same object.
        /// </summary>
        public ArrayList ServerRequestCollection
        {
            get { return _collServerRequest; }
        }

        #endregion

        #region Internal Methods

        // Wrapper to StopMonitoringSecurity to deal with VWAP securities underlying
        // securities as well.

        public bool StopMonitor(Security[] securities)
        {
            // Securities with resolved VWAP securities go to StopMonitoringVWAPSecurities, which
            // only logs. All given securities are then stopped for the non-VWAP categories. It
            // always returns true.
            bool result = false;

            foreach (Security security in securities)
            {
                ArrayList resolvedSec = _replyMapper.GetResolvedSecurities(security);
                if (resolvedSec != null)
                {
                    StopMonitoringVWAPSecurities(_connManager.getAddressFrom(), (Security[])resolvedSec.ToArray(typeof(Security)));
                }
            }

            StopMonitoringSecurities(_connManager.getAddressFrom(), securities);

            result = true;

            return result;
        }

        // Removes the client request from the queued server requests, cancels
        // the server requests left without subscribers and sends the needed
        // unsubscriptions to the server.

        public void CancelRequest(Guid requestId)
        {
            // The first pass holds the queue lock. It removes the client from every non-header
            // request, and requests left with no subscribers are collected and their IDs cancelled
            // on the connection. Header requests keep the subscriber.
            ArrayList requestsToRemove = new ArrayList();
            List<uint> requestsCancel = new List<uint>(); // Requests in queue to cancel.
            ServerRequest req = null;
            lock (_collServerRequest)
            {
                IEnumerator colEnum = _collServerRequest.GetEnumerator();
                while (colEnum.MoveNext())
                {
                    req = (ServerRequest)colEnum.Current;
                    // Unsynchronized is only used internally.  Safe because we are holding lock.
                    if (!(req is HeaderRequest) && req.RemoveSubscriberUnSynchronized(requestId) &&
                        req.Subscribers.Count == 0)
                    {
                        requestsToRemove.Add(req);
                        // The long correlation ID is narrowed to uint for the connection manager.
                        requestsCancel.Add((uint)req.RequestID);
                    }
                }

                // Called even when the array is empty.
                _connManager.CancelRequest(requestsCancel.ToArray());
            }

            try
            {
                // Must break out so that Enqueue can lock
                // Unregisters the pending requests
                foreach (ServerRequest sreq in requestsToRemove)
                {
                    lock (_collServerRequest)
                    {
                        _collServerRequest.Remove(sreq);

                        // Each emptied request also leaves the ReplyMapper's registry.
                        _replyMapper.UnregisterRequest(sreq.RequestID);
                    }
                }

                // Need to send unsubscription of the request to the server.

                ArrayList unsubscriptionRequests = _replyMapper.RemoveClientRequestSubscriber(requestId);

                // The ReplyMapper returns the StopMonitorRequests needed for monitor IDs this
                // client no longer shares; they are queued and flushed here.
                if (unsubscriptionRequests != null && unsubscriptionRequests.Count > 0)
                {
                    lock (_collServerRequest)
                    {
                        foreach (StopMonitorRequest reqStpMon in unsubscriptionRequests)
                        {
                            if (reqStpMon.MonIDs != null)
                            {
                                foreach (long monID in reqStpMon.MonIDs)
                                {
                                    ArrayList securities = _replyMapper.LookupSecurities(monID);
                                    if (securities != null)
                                    {
                                        foreach (Security security in securities)
                                        {
                                            // Stored values are reset only when no category of the
                                            // monitor ID is still MarkedForSubscription or
                                            // Subscribed.
                                            bool hasOtherSubscriptions = false;
                                            foreach (CategorySubscription.CategoryNames cat in Enum.GetValues(typeof(CategorySubscription.CategoryNames)))
                                            {
                                                if (cat != CategorySubscription.CategoryNames.NumberOfCategories)
                                                {
                                                    if (_replyMapper.SubscriptionManager.GetSubscriptionState(monID, cat) == CategorySubscription.SubscriptionState.MarkedForSubscription
                                                        || _replyMapper.SubscriptionManager.GetSubscriptionState(monID, cat) == CategorySubscription.SubscriptionState.Subscribed)
                                                    {
                                                        hasOtherSubscriptions = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!hasOtherSubscriptions)
                                            {
                                                _rtTransformer.InitializeAllValues(security, true);
                                            }
                                        }
                                    }
                                }
                                // Only requests with monitor IDs are queued.
                                _collServerRequest.Add(reqStpMon);
                            }
                        }
                    }
                    FlushRequests(_connManager.getAddressFrom(), false);
                }
            }
            catch (Exception ex)
            {
                // Failures after the first pass are logged and swallowed, so the caller sees no
                // exception from that part.
                Logger.WriteLineIf(TraceLevel.Error, "Exception in Cancelling Requests: " + ex.Message);
            }
        }

        //
        // Set for GeneratalApplicationId
        // Used by background thread to set the value.
        //
        internal void SetGeneralApplicationId(byte[] gaAppId)
        {
            // The reference is stored without locking; FlushRequests reads it on each send.
            _gaAppId = gaAppId;
        }

        /// <summary>
        /// Setting both mode flags to false lets PackageRequest accept either kind of realtime
        /// request again.
        /// </summary>
        public bool IsTickStreamMode
        {
            get { return _isTickStreamMode; }
            set { _isTickStreamMode = value; }
        }

        public bool IsStandardTickMode
        {
            get { return _isStandardTickMode; }
            set { _isStandardTickMode = value; }
        }

        /// <summary>
        /// Routes a client request by type. Excel reporting is queued as is, raw data is queued
        /// with the client subscribed, static overrides, intraday and history each get one server
        /// request, and everything else is split into static, realtime, header and metadata
        /// requests and packaged in that order. Nothing here flushes except the full-subscription
        /// paths inside PackageRequest.
        /// </summary>
        public void AddRequest(RequestContainer clientRequest)
        {
            ServerRequest sreq = null;

            //
            // Check for request for excel.
            RequestType reqType = clientRequest.Request.GetRequestType();
            if (reqType == RequestType.RequestForExcelReporting)
            {
                lock (_collServerRequest)
                {
                    // Queued without a subscriber or packaging; FlushRequests sends it once and
                    // removes it.
                    _collServerRequest.Add(new ExcelReportingRequest(clientRequest));
                }
                return;
            }
            else if (reqType == RequestType.RequestForRawData)
            {
                ServerRequest rawDataRequest = new RawDataRequest(clientRequest);
                rawDataRequest.AddSubscriber(clientRequest);
                lock (_collServerRequest)
                {
                    // There is no return here, so a raw-data request also continues into the
                    // general static, realtime and header branch below.
                    _collServerRequest.Add(rawDataRequest);
                }
            }

            if (reqType == RequestType.RequestForStaticOverride)
            {
                // Fields, securities and overrides are copied straight from the client. With
                // overrides present, PackageRequest never merges it and builds new requests.
                sreq = _staticRequestFactory.CreateServerRequest(clientRequest);
                // only set the fields and securities from the clientRequest
                // so that the overrides get sent out to the server
                sreq.Request.Fields.Clear();
                sreq.Request.Fields.AddRange(clientRequest.Request.Fields);
                sreq.Request.Securities.Clear();
                sreq.Request.Securities.AddRange(clientRequest.Request.Securities);
                sreq.Request.OverrideFieldValues.Clear();
                sreq.Request.OverrideFieldValues.AddRange(clientRequest.Request.OverrideFieldValues);
                PackageRequest(sreq, clientRequest);
            }
            else
            {
                if (reqType == RequestType.RequestForIntradayRaw
                    || reqType == RequestType.RequestForIntradayBars
                    || reqType == RequestType.RequestForHistory)
                {
                    if (reqType == RequestType.RequestForIntradayRaw)
                    {
                        sreq = _intradayRawRequestFactory.CreateServerRequest(clientRequest);
                        sreq.Request.Currencies.Clear();
                        sreq.Request.Fields.Clear();
                        sreq.Request.Securities.Clear();
                        sreq.Request.Securities.AddRange(clientRequest.Request.Securities);

                        bool metadataFieldFound = false;
                        foreach (Field field in clientRequest.Request.Fields)
                        {
                            // Three of the five metadata field references checked by
                            // RequiresMetadata trigger the one metadata request for raw intraday
                            // requests.
                            if (field.FieldReference == 952 ||
                                field.FieldReference == 953 ||
                                field.FieldReference == 954)
                            {
                                metadataFieldFound = true;
                                break;
                            }
                        }

                        if (metadataFieldFound && !_hasMetadataBeenRequested)
                        {
                            _hasMetadataBeenRequested = true;
                            ServerRequest metadataRequest = _metadataRequestFactory.CreateServerRequest(clientRequest);

                            lock (_collServerRequest)
                            {
                                _collServerRequest.Add(metadataRequest);
                            }
                        }
                        // All client fields are kept in the request, and the ones that fail
                        // validation below are only also recorded in InvalidFields and logged.
                        sreq.Request.Fields.AddRange(clientRequest.Request.Fields);

                        bool invalidFieldsFound = false;

                        foreach (Field field in clientRequest.Request.Fields)
                        {
                            // Checked against the raw-field table of the non-raw intraday
                            // factory's constraints.
                            if (_intradayRequestFactory._requestConstraints.RawFieldsAllowed[field.FieldReference] == null)
                            {
                                sreq.InvalidFields.Add(field.FieldReference, field);
                                Logger.WriteLineIf(TraceLevel.Warning, "Inappropriate field <" + field.Mnemonic + "> used in Timeseries RAW Request.");
                                invalidFieldsFound = true;
                            }
                        }

                        // The list of allowed fields is written only at log level 3 or higher.
                        if (invalidFieldsFound && (int)Logger.Level >= 3)
                        {
                            Logger.WriteLine("Valid fields for Timeseries RAW request are:");
                            Field field;
                            IDictionaryEnumerator iterator = _intradayRequestFactory._requestConstraints.RawFieldsAllowed.GetEnumerator();
                            while (iterator.MoveNext())
                            {
                                field = (Field)iterator.Value;
                                Logger.WriteLine("<" + field.Mnemonic + ">");
                            }
                            Logger.WriteLine("**********************\n");
                        }

                        PackageRequest(sreq, clientRequest);
                    }
                    if (reqType == RequestType.RequestForIntradayBars)
                    {
                        sreq = (_intradayRequestFactory.CreateServerRequest(clientRequest));
                        sreq.Request.Currencies.Clear();
                        sreq.Request.Fields.Clear();
                        sreq.Request.Securities.Clear();
                        sreq.Request.Securities.AddRange(clientRequest.Request.Securities);


                        bool invalidFieldsFound = false;

                        foreach (Field field in clientRequest.Request.Fields)
                        {
                            // Bar requests are checked the same way, against the allowed aspect
                            // fields.
                            if (_intradayRequestFactory._requestConstraints.AspectFieldsAllowed[field.FieldReference] == null)
                            {
                                sreq.InvalidFields.Add(field.FieldReference, field);
                                Logger.WriteLineIf(TraceLevel.Warning, "Inappropriate field <" + field.Mnemonic + "> used in Timeseries Bars Request.");
                                invalidFieldsFound = true;
                            }
                        }

                        if (invalidFieldsFound && (int)Logger.Level >= 3)
                        {
                            Logger.WriteLine("Valid fields for Timeseries Bar request are:");
                            Field field;
                            IDictionaryEnumerator iterator = _intradayRequestFactory._requestConstraints.AspectFieldsAllowed.GetEnumerator();
                            while (iterator.MoveNext())
                            {
                                field = (Field)iterator.Value;
                                Logger.WriteLine("<" + field.Mnemonic + ">");
                            }
                            Logger.WriteLine("**********************\n");
                        }

                        sreq.Request.Fields.Clear();
                        sreq.Request.Fields.AddRange(clientRequest.Request.Fields);
                        PackageRequest(sreq, clientRequest);
                    }

                    if (reqType == RequestType.RequestForHistory)
                    {
                        sreq = _interdayRequestFactory.CreateServerRequest(clientRequest);
                        sreq.Request.Fields.Clear();
                        sreq.Request.Fields.AddRange(clientRequest.Request.Fields);
                        sreq.Request.Securities.Clear();
                        sreq.Request.Securities.AddRange(clientRequest.Request.Securities);

                        sreq.Request.Currencies.Clear();
                        sreq.Request.Currencies.AddRange(clientRequest.Request.Currencies);

                        sreq.Request.OverrideFieldValues.Clear();
                        sreq.Request.OverrideFieldValues.AddRange(clientRequest.Request.OverrideFieldValues);

                        // Currencies are padded with Currency.Default or cut down to match the
                        // securities one to one, since NormalizeServerRequest drops currencies
                        // when the counts differ. With 3 securities and 1 currency, two defaults
                        // are added; with 2 securities and 4 currencies, the last two are removed.
                        if (sreq.Request.Currencies.Count == 0)
                        {
                            for (int i = 0; i < sreq.Request.Securities.Count; ++i)
                            {
                                sreq.Request.Currencies.Add(Currency.Default);
                            }
                        }
                        else if (sreq.Request.Currencies.Count < sreq.Request.Securities.Count)
                        {
                            int numToAdd = sreq.Request.Securities.Count - sreq.Request.Currencies.Count;

                            for (int i = 0; i < numToAdd; ++i)
                            {
                                sreq.Request.Currencies.Add(Currency.Default);
                            }
                        }
                        else if (sreq.Request.Currencies.Count > sreq.Request.Securities.Count)
                        {
                            int numToRemove = sreq.Request.Currencies.Count - sreq.Request.Securities.Count;

                            sreq.Request.Currencies.RemoveRange(sreq.Request.Securities.Count, numToRemove);
                        }
                        PackageRequest(sreq, clientRequest);
                    }
                }
                else
                {
                    Field currentField;
                    FieldCollection clientFields = clientRequest.Request.Fields;
                    SecurityCollection clientSecurities = clientRequest.Request.Securities;

                    bool anyStatic = false;
                    bool anyRealtime = false;
                    bool anyHeader = false;
                    bool anyMetadata = false;

                    // One candidate request per family. Each is packaged only if its flag is set
                    // below; the metadata one is queued directly.
                    ServerRequest ssreq = _staticRequestFactory.CreateServerRequest(clientRequest);
                    ServerRequest csreq = _realtimeRequestFactory.CreateServerRequest(clientRequest);
                    ServerRequest hsreq = _headerRequestFactory.CreateServerRequest(clientRequest);
                    ServerRequest mdreq = _metadataRequestFactory.CreateServerRequest(clientRequest);

                    ssreq.Request.Securities.Clear();
                    ssreq.Request.Securities.AddRange(clientRequest.Request.Securities);


                    if (reqType == RequestType.RequestForTickStream)
                    {
                        csreq.Request.Securities.Clear();
                        csreq.Request.Fields.Clear();
                        csreq.Request.Securities.AddRange(clientRequest.Request.Securities);
                        csreq.Request.OverrideFieldValues.AddRange(clientRequest.Request.OverrideFieldValues);
                        // Tick streams take their realtime fields from the subscription switches
                        // instead of the client's field list.
                        ConstructTickStreamRequest(csreq);
                    }
                    else
                    {
                        csreq.Request.Securities.Clear();
                        csreq.Request.Securities.AddRange(clientRequest.Request.Securities);
                        csreq.Request.OverrideFieldValues.AddRange(clientRequest.Request.OverrideFieldValues);

                    }

                    // The field pass runs once per security, so with n securities each qualifying
                    // field is appended n times. PackageRequest's normalization removes the
                    // repeats.
                    for (int i = 0; i < clientSecurities.Count; ++i)
                    {

                        // Take out securities from header request if header is already complete
                        if (!(clientRequest.IsHeaderComplete(clientSecurities[i]) && clientRequest.Request.Monitor))
                        {
                            hsreq.Request.Securities.Add(clientSecurities[i]);
                        }

                        // Don't want to iterate through fields if this is a tick stream request.
                        if (reqType != RequestType.RequestForTickStream)
                        {
                            for (int j = 0; j < clientFields.Count; ++j)
                            {
                                currentField = clientFields[j];

                                // Do not allow releasing numerical sequence if Bulk Data fields are sent.
                                if (currentField.IsBulkData)
                                {
                                    // A bulk-data field switches monitoring off for the whole
                                    // client request. Realtime and header fields met after it,
                                    // including on later securities, are no longer added to the
                                    // realtime request.
                                    clientRequest.Request.Monitor = false;
                                }

                                if (currentField.IsStatic)
                                {
                                    anyStatic = true;

                                    ssreq.Request.Fields.Add(currentField);
                                }

                                // Force realtime to be included because we need to put the header out
                                if (currentField.IsRealTime && hsreq.Request.Securities.Count > 0)
                                {
                                    // A realtime field brings in a LAST_PRICE header. A field that
                                    // is both static and realtime does so only when monitoring.
                                    if (!currentField.IsStatic || clientRequest.Request.Monitor)
                                    {
                                        anyHeader = true;

                                        hsreq.Request.Fields.Add(MarketDataAdapter.FieldTable["last_price"]);
                                    }
                                }

                                // A header field is added only when no header field was added yet,
                                // so a LAST_PRICE added earlier keeps it out.
                                if (currentField.IsHeader && !anyHeader)
                                {
                                    anyHeader = true;
                                    hsreq.Request.Fields.Add(currentField);
                                }

                                if (currentField.IsHeader || currentField.IsRealTime)
                                {
                                    // Header and realtime fields are subscribed only when
                                    // monitoring, and some of them also require the one metadata
                                    // request.
                                    if (clientRequest.Request.Monitor)
                                    {
                                        anyRealtime = true;
                                        csreq.Request.Fields.Add(currentField);
                                        if (RequiresMetadata(currentField))
                                        {
                                            anyMetadata = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Tick streams always get a LAST_PRICE header and a realtime request
                            // for each security.
                            anyHeader = true;
                            hsreq.Request.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                            anyRealtime = true;
                        }
                    }

                    if (anyMetadata && !_hasMetadataBeenRequested)
                    {
                        lock (_collServerRequest)
                        {
                            _collServerRequest.Add(mdreq);
                        }
                        _hasMetadataBeenRequested = true;
                    }

                    // Static fields are packaged first, and never for tick streams.
                    if (anyStatic && (reqType != RequestType.RequestForTickStream))
                    {
                        PackageRequest(ssreq, clientRequest);
                    }

                    if (anyRealtime)
                    {
                        // Each category bucket with fields is packaged separately, so each lands
                        // in queued requests of its own category.
                        ServerRequest[] allReal = SeparateEnhancedAndCore((RealTimeRequest)csreq);
                        foreach (ServerRequest request in allReal)
                        {
                            if (request.Request.Fields.Count != 0)
                            {
                                PackageRequest(request, clientRequest);
                            }
                        }
                    }
                    if (anyHeader)
                    {
                        // Stored values of the header securities are reset before their header
                        // request is packaged.
                        foreach (Security security in hsreq.Request.Securities)
                        {
                            _rtTransformer.InitializeAllValues(security);
                        }
                        PackageRequest(hsreq, clientRequest);
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members



        public void Dispose()
        {
            // Clears and drops the queue, the cache-update table and the collaborator references;
            // later calls that lock the queue throw ArgumentNullException.
            _collServerRequest.Clear();
            _collServerRequest = null;
            _collRequestsNeedCacheUpdate.Clear();
            _collRequestsNeedCacheUpdate = null;
            _requestFactory = null;
            _intradayRequestFactory = null;
            _interdayRequestFactory = null;
            _staticRequestFactory = null;
            _realtimeRequestFactory = null;
            _headerRequestFactory = null;
            _replyMapper = null;
            _fieldTable = null;
            _currencyTable = null;
            _connManager = null;
            _rtTransformer = null;
        }

        #endregion
    }
}
