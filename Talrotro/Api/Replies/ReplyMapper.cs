using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.Util;
using Talrotro.Api.Requests.Server;

namespace Talrotro.Api.Replies
{

    // Structures to associate client requests with
    // their individual outcomes received from the SAPI Server

    internal class ReplyMapper : IDisposable
    {
        /// <summary>
        /// Styles of comparison can be defined
        /// </summary>
        public class ServerRequestComparer : IComparer 
        {
            /// <summary>
            /// Orders server requests by RequestID only. Both arguments must be ServerRequest, or
            /// the cast throws.
            /// </summary>
            int IComparer.Compare( Object x, Object y ) 
            {
                long c1 = ((ServerRequest)x).RequestID;
                long c2 = ((ServerRequest)y).RequestID;
                return c1.CompareTo( c2 );
            }
        }

        /// <summary>
        /// Object private to ReplyMapper to interface with SAPI concerning
        /// subscriptions identified by MonID's in SAPI.
        /// </summary>
        private SubscriptionManager _subscriptionManager = new SubscriptionManager();

        private SubscriptionManager.AtomicSubscriptions _atomicSubscriptions = new SubscriptionManager.AtomicSubscriptions();

        /// <summary>
        /// Initial capacity 253 with load factor 1.0, so the table is allowed to fill completely
        /// before it grows.
        /// </summary>
        private Hashtable _collServerRequest = new Hashtable( 253, 1f );
        private Hashtable _collSubscriptions = new Hashtable( 253, 1f );

        private Hashtable _collResolvedSecuritiesForSecurity = new Hashtable();
        private Hashtable _collResolvedSecuritiesForRequest = new Hashtable();

        /// <summary>
        /// Identifies all client requests that match the MonId that
        /// has as a base security a security in the ArrayList
        /// </summary>
        private Hashtable _mapMonIdToClientRequests = new Hashtable();
        /// <summary>
        /// Gives the MonId for a given security
        /// </summary>
        private Hashtable _mapSecurityToMonId = new Hashtable();
        private Hashtable _mapGuidToClientRequest = new Hashtable();

        public ReplyMapper()
        {
            
        }
        public SubscriptionManager            
            SubscriptionManager
        {
            get{return _subscriptionManager;}
        }
        
        /// <summary>
        /// Empties both monId maps. Request-by-Guid, resolved securities and category states are
        /// kept.
        /// </summary>
        public void ClearAllRTSubscriptions()
        {
            lock(_mapSecurityToMonId)
            {
                lock(_mapMonIdToClientRequests)
                {
                    _mapMonIdToClientRequests.Clear();
                    _mapSecurityToMonId.Clear();
                }
            }

        }

        /// <summary>
        /// Moves everything keyed by the old monId onto newMonId for this security. A security with
        /// no monId yet (-1) is left unmapped, and an unchanged monId needs no work.
        /// </summary>
        public void SwapMonIds(Security security, long newMonId)
        {
            long currMonId = this.GetMonId( security );

            if( currMonId == newMonId )
                return;

            if( currMonId != -1 )
            {
                // Locks _mapSecurityToMonId first and then _mapMonIdToClientRequests, so the
                // security's monId and its subscriber table change together.
                lock( _mapSecurityToMonId )
                {
                    lock( _mapMonIdToClientRequests )
                    {
                        _mapSecurityToMonId[ security ] = newMonId;

                        Hashtable original = 
                            (Hashtable)_mapMonIdToClientRequests[currMonId];

                        // The subscriber table is moved only when it holds at least one request.
                        // Otherwise the security is remapped but nothing is filed under newMonId.
                        if( (null != original) && (0 < original.Count) ) 
                        {
                            _mapMonIdToClientRequests[newMonId] = original;
                            _mapMonIdToClientRequests.Remove( currMonId );

                            //update the atomic request subscriptions
                            _atomicSubscriptions.SwapMonIds( newMonId, currMonId );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live table held in the map, not a copy, so callers see later additions and
        /// removals. Returns null when no request is filed under monId.
        /// </summary>
        public Hashtable GetClientRequestSubscribers(long monId)
        {
            lock(_mapMonIdToClientRequests)
            {
                return (Hashtable)_mapMonIdToClientRequests[monId];
            }

        }

        /// <summary>
        /// Builds a new table keyed by InternalRequestId. A request subscribed under several monIds
        /// therefore appears only once.
        /// </summary>
        public Hashtable GetAllClientRequestSubscribers()
        {
            Hashtable allClientRequests = new Hashtable();
            lock (_mapMonIdToClientRequests)
            {
                foreach (DictionaryEntry monEntry in _mapMonIdToClientRequests)
                {
                    Hashtable clientRequestHashTable = (Hashtable)monEntry.Value;
                    foreach (DictionaryEntry clientRequestEntry in clientRequestHashTable)
                    {
                        allClientRequests[((RequestContainer)clientRequestEntry.Value).Request.InternalRequestId] = clientRequestEntry.Value;
                    }
                }
            }
            return allClientRequests;
        }

        /// <summary>
        /// -1 is the "no monId" value that callers test for throughout this class.
        /// </summary>
        public long GetMonId(Security security)
        {
            lock( _mapSecurityToMonId )
            {
                Object o = _mapSecurityToMonId[security];
                if( null == o )
                {
                    return -1;
                }
                else
                {
                    return (long)o;
                }
            }
        }

        /// <summary>
        /// Filing is keyed by InternalRequestId, so adding the same request twice under one monId
        /// overwrites the entry instead of duplicating it. The request is also recorded by Guid so
        /// RemoveClientRequestSubscriber(Guid) can find it later.
        /// </summary>
        public void AddClientRequestSubscriber(RequestContainer request, long monId)
        {
            lock(_mapGuidToClientRequest)
            {
                _mapGuidToClientRequest[request.Request.InternalRequestId] = request;
            }
            lock( _mapMonIdToClientRequests )
            {
                Hashtable clientRequests = GetClientRequestSubscribers(monId);
                if( null == clientRequests )
                {
                    clientRequests = new Hashtable();
                    _mapMonIdToClientRequests[monId] = clientRequests;
                }
                clientRequests[request.Request.InternalRequestId] = request;
            }            
        }

        /// <summary>
        /// An unknown requestId yields an empty list, never null, so callers can iterate the result
        /// without checking.
        /// </summary>
        public ArrayList RemoveClientRequestSubscriber(Guid requestId)
        {
            ArrayList stopRequests = new ArrayList();

            lock(_mapGuidToClientRequest)
            {
                RequestContainer requestContainer = (RequestContainer)_mapGuidToClientRequest[requestId];
                if (requestContainer != null)
                {
                    stopRequests = RemoveClientRequestSubscriber(requestContainer);
                    _mapGuidToClientRequest.Remove(requestId);
                }
            }
            return stopRequests;
        }
             /// <summary>
        /// Removes the client request from the mapMonIdToClientRequest hashtable
        /// for each of the MonId's in our list acquired from mapSecurityToMonId
        /// 
        /// We also add the MonId's (long's) from the iteration over the hash table
        /// to an ArrayList for returning.
        /// </summary>
        /// <param name="ClientRequest">The RequestContainer for which we are removing from our management</param>
        /// <returns>A list of stop monitor requests for the subscriptions no longer used by any client request</returns>
        public ArrayList RemoveClientRequestSubscriber(RequestContainer request)
        {
            // monIds may contain the same monId more than once, when a resolved security and a
            // requested security map to the same monId. Each occurrence is processed in the loop
            // below.
            ArrayList monIds = new ArrayList();
            ArrayList stopRequests = new ArrayList();
            
            lock(_mapSecurityToMonId)
            {
                // Resolved securities are gathered before the request's own securities, and the
                // request's resolved list is dropped here so it is not visited again.
                ArrayList resolvedSecurities = GetResolvedSecurities(request.Request.InternalRequestId);
                if (resolvedSecurities != null)
                {
                    foreach (Security resolvedSecurity in resolvedSecurities)
                    {
                        Object o = _mapSecurityToMonId[resolvedSecurity];
                        if (o != null)
                        {
                            monIds.Add((long)o);
                        }
                    }
                    RemoveResolvedSecurity(request.Request.InternalRequestId);
                }

                foreach( Security security in request.Request.Securities )
                {
                    Object o = _mapSecurityToMonId[security];
                    if( null != o )
                    {
                        monIds.Add( (long)o);
                    }
                }
            }

            lock( _mapMonIdToClientRequests )
            {
                foreach( long monId in monIds )
                {
                    Hashtable clientRequests = 
                        (Hashtable)_mapMonIdToClientRequests[monId];

                    if( null != clientRequests )
                    {
                        lock( clientRequests )
                        {
                            clientRequests.Remove(request.Request.InternalRequestId);
                        }
                    }
                    
                    // now notify our subscription manager
                    SubscriptionManager.CategorySubscription category =
                        this.SubscriptionManager.GetCategorySubscription(monId);

                    // The category returns a StopMonitorRequest only when no other client request
                    // is left on it. A null result means the monId stays in use.
                    StopMonitorRequest stopMon = 
                        category.RemoveClientRequest(request.Request.InternalRequestId);

                    //remove the request from atomic request subscribers (if any) and get the subscription handle
                    long subscriptionHandle = AtomicSubscribers.RemoveSubscriber(monId);
                    

                    if( null != stopMon )
                    {
                        if (-1 != subscriptionHandle)
                        {
                            long[] temp = { subscriptionHandle };
                            stopMon.SubscriptionHandles = temp;
                        }

                        // Each stop request names exactly one monId.
                        long[] tempMon = { monId };
                        stopMon.MonIDs = tempMon;
                        stopRequests.Add( stopMon );
                    }
                    //else the category still had other requests subscribed to it
                }
            }
            return stopRequests;
        }
                    
        /// <summary>
        /// We update the SubscriptionManager with the subscription and the monId associated with it.
        /// When we see that a subsription has been bound to a monId, we do a lookup in our _collSubscriptions
        /// hashtable to find the list of securities associated with this new subscription.  Each of the 
        /// RequestContainers in the ServerRequest's subscribers list is then matched with a security in the
        /// subscription list.
        /// We then notify our SubscriptionManager that our category has been associated with this request ID
        /// 
        /// If the StopMon message is for a Category that was the same as another category, then we should get
        /// a copy of it from the CategorySubscription.
        /// </summary>
        /// <param name="objServerRequest"></param>
        /// <param name="security"></param>
        /// <param name="monID"></param>
        /// <returns></returns>
        public ArrayList RegisterSubscription(ServerRequest objServerRequest, Security security, long monID)
        {
            // Collects the StopMonitorRequests that the categories return while requests are added
            // to them, so the caller can send them.
            ArrayList unusedStopMons = new ArrayList();
            lock(_collSubscriptions)
            {
                try
                {
                    ArrayList subscriptions = (ArrayList)_collSubscriptions[monID];
                    if( null == subscriptions )
                    {
                        subscriptions = new ArrayList();
                        // Add is used rather than the indexer. This is only reached when the key
                        // is absent, so it cannot throw for a duplicate key.
                        _collSubscriptions.Add( monID, subscriptions );
                    }

                    // Keeps each security at most once per monId.
                    if( !subscriptions.Contains( security ) )
                        subscriptions.Add( security );

                    lock( objServerRequest.Subscribers )
                    {
                        // This section handles the case where 
                        // if VWAP, we add subscription to map and send StopMonitor information
                        // else
                        // for each security, we add subscription to map and send StopMonitor information 
                        foreach (RequestContainer rc in objServerRequest.Subscribers)
                        {
                            // The two VWAP categories bind every subscriber of the server request
                            // to this monId and map the given security, whatever securities the
                            // client asked for.
                            if (((RealTimeRequest)objServerRequest).GetCategory() == SubscriptionManager.CategorySubscription.CategoryNames.TalrotroVWAP ||
                                ((RealTimeRequest)objServerRequest).GetCategory() == SubscriptionManager.CategorySubscription.CategoryNames.MarketDefinedVWAP)
                            {
                                AddClientRequestSubscriber(rc, monID);

                                // we map this monId back to our security, so don't be caught off guard in the next ReceiveRealTimeFragment
                                lock(_mapSecurityToMonId)
                                {
                                    _mapSecurityToMonId[security] = monID;
                                }

                                //and add subscriptions per category to the category list
                                SubscriptionManager.CategorySubscription category = 
                                    this.SubscriptionManager.GetCategorySubscription(monID);

                                StopMonitorRequest stopMon = 
                                    category.AddClientRequest(((RealTimeRequest)objServerRequest).GetCategory(), rc.Request.InternalRequestId);

                                if (stopMon != null)
                                {
                                    unusedStopMons.Add(stopMon);
                                }
                            }
                            else
                            {
                                // in this case, we have non-multi-category subscription, so process securities one at a time
                                foreach (Security s in rc.Request.Securities)
                                {
                                    // Other categories bind a client request only when one of its
                                    // own securities is in this monId's list.
                                    if (subscriptions.Contains(s))
                                    {
                                        AddClientRequestSubscriber(rc, monID);

                                        // we map this monId back to our security, so don't be caught off guard in the next ReceiveRealTimeFragment
                                        lock(_mapSecurityToMonId)
                                        {
                                            _mapSecurityToMonId[s] = monID;
                                        }

                                        //and add subscriptions per category to the category list
                                        SubscriptionManager.CategorySubscription category = 
                                            this.SubscriptionManager.GetCategorySubscription(monID);

                                        StopMonitorRequest stopMon = 
                                            category.AddClientRequest(((RealTimeRequest)objServerRequest).GetCategory(), rc.Request.InternalRequestId);

                                        if (stopMon == null)
                                        {
                                            // Both branches stop after the first matching
                                            // security, so each client request maps at most one
                                            // security to this monId.
                                            break;
                                        }
                                        else
                                        {
                                            unusedStopMons.Add(stopMon);
                                        }

                                        // for now, only map the one security with this monId
                                        break;
                                    }
                                }
                            }
                        }// foreach (RequestContainer rc in objServerRequest.Subscribers)
                    }// lock( objServerRequest.Subscribers )
                }
                catch(Exception e)
                {
                    // An exception is logged and not rethrown. Stop requests gathered before the
                    // failure are still returned.
                    Logger.WriteLineIf( TraceLevel.Warning, "Possible problem with registering subscription: " + e.ToString() );
                }
            }
            return unusedStopMons;
        }


        /// <summary>
        /// True unless the category for this security's monId is in MarkedForSubscription or
        /// MonitorReplyWaiting. A security with no monId is looked up with -1.
        /// </summary>
        public bool IsResubscriptionCandidate(Security security, ServerRequest serverRequest)
        {
            bool isResubscriptionCandidate = false;

            long monId = GetMonId(security);
            
            SubscriptionManager.CategorySubscription.CategoryNames category =
                ((RealTimeRequest)serverRequest).GetCategory();

            SubscriptionManager.CategorySubscription.SubscriptionState subscriptionState =
                this.SubscriptionManager.GetSubscriptionState(monId, category);

            // if the subscription state is MarkedForSubscription, then we want to issue
            // a subscribe request because the subscribe reply has already consolidated the second monitor reply
            if (subscriptionState != SubscriptionManager.CategorySubscription.SubscriptionState.MarkedForSubscription &&
            subscriptionState != SubscriptionManager.CategorySubscription.SubscriptionState.MonitorReplyWaiting)
            {
                isResubscriptionCandidate = true;
            }
            return isResubscriptionCandidate;
        }



        /// <summary>
        /// Returns the monId, or -1 if the security has none. Every category still waiting for a
        /// monitor reply is switched to MarkedForStopMonitor, but the monId is returned anyway.
        /// </summary>
        public long UnregisterSubscription(Security security)
        {
            long retMonId = -1;
            try
            {
                retMonId = GetMonId(security);
                if(-1 == retMonId)
                {
                    return -1;
                }

                // Get the SubscriptionState.
                foreach (SubscriptionManager.CategorySubscription.CategoryNames category in Enum.GetValues(typeof(SubscriptionManager.CategorySubscription.CategoryNames)))
                {
                    // NumberOfCategories is a count value in the enum, not a real category.
                    if (category == SubscriptionManager.CategorySubscription.CategoryNames.NumberOfCategories)
                    {
                        continue;
                    }

                    SubscriptionManager.CategorySubscription.SubscriptionState subscriptionState =
                        this.SubscriptionManager.GetSubscriptionState(retMonId, category);


                    if (subscriptionState == SubscriptionManager.CategorySubscription.SubscriptionState.MonitorReplyWaiting)
                    {
                        this.SubscriptionManager.UpdateSubscriptionState(retMonId,
                            category, SubscriptionManager.CategorySubscription.SubscriptionState.MarkedForStopMonitor);
                    }
                }
            }
            catch(Exception e)
            {
                // After a failure the monId already read, possibly -1, is still returned.
                Logger.WriteLineIf( TraceLevel.Warning, "Unable to unregister subscription for security <" + security.FullName +">. " + e.ToString() );
            }

            return retMonId;
        }
        /// <summary>
        /// This function is slightly different from the UnregisterSubscription(Security)
        /// above in that we are only checking the SubscriptionState of the given category.
        /// If it is MonitorReplyWaiting, the subscription is marked for stop monitor
        /// and -1 is returned.
        /// </summary>
        /// <param name="security"></param>
        /// <returns></returns>
        public long UnregisterSubscription(Security security, SubscriptionManager.CategorySubscription.CategoryNames category)
        {
            long retMonId = -1;
            try
            {
                retMonId = GetMonId(security);
                if(-1 == retMonId)
                {
                    return -1;
                }

                SubscriptionManager.CategorySubscription.SubscriptionState subscriptionState = 
                    this.SubscriptionManager.GetSubscriptionState(retMonId, category);
                if (subscriptionState == SubscriptionManager.CategorySubscription.SubscriptionState.MonitorReplyWaiting)
                {
                    this.SubscriptionManager.UpdateSubscriptionState(retMonId,
                        category, SubscriptionManager.CategorySubscription.SubscriptionState.MarkedForStopMonitor);
                    return -1;
                }
            }
            catch(Exception e)
            {
                Logger.WriteLineIf( TraceLevel.Warning, "Unable to unregister subscription for security <" + security.FullName +">. " + e.ToString() );
            }

            return retMonId;
        }

        /// <summary>
        /// The SubscriptionHandle containing subscriptions as submitted by applications to
        /// SubscriptionSession.SubscribeEx.  Keyed by monid.
        /// </summary>
        public SubscriptionManager.AtomicSubscriptions
                AtomicSubscribers
        {
            get{return _atomicSubscriptions;}
        }

        /// <summary>
        /// Returns the number of categories that SAPI supports in its current release
        /// </summary>
        public static int 
                NumberOfCategories
        {
            // A fixed value of 8 that is not computed from the CategoryNames enum.
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Can be used to iterate through the list of current active security subscriptions
        /// </summary>
        public Hashtable 
                Subscriptions
        {
            get{return _collSubscriptions;}
        }
        private Hashtable ResolvedSecuritiesForSecurity
        {
            get{return _collResolvedSecuritiesForSecurity;}
        }
        private Hashtable ResolvedSecuritiesForRequest
        {
            get{return _collResolvedSecuritiesForRequest;}
        }

        /// <summary>
        /// _requestId is a static member variable
        /// </summary>
        private static long _requestId=1;
        /// <summary>
        /// Identify all ServerRequest ID's with this instance of SAPI.
        /// This method is used by a given SESSION, it is not a static method.
        /// </summary>
        /// <returns></returns>
        public long GetNextRequestId()
        {
           return Interlocked.Increment(ref _requestId);
        }

        /// <summary>
        /// Registers the server request under a new request ID.
        /// </summary>
        /// <param name="objServerRequest"></param>
        /// <returns></returns>
        public long RegisterServerRequest(ServerRequest objServerRequest)
        {
            IComparer objComparerServerRequest = new ServerRequestComparer();
            lock(_collServerRequest)
            {
                // The ID is taken inside the lock, so it is added to the table while the lock is
                // held. Add would throw on a duplicate key, but IDs never repeat within a process.
                long lRequestID = GetNextRequestId();
                _collServerRequest.Add( lRequestID, objServerRequest );                    
                return lRequestID;
            }
        }
        public void RegisterResolvedSecurity(Security security, ArrayList requests)
        {
            // Both maps are keyed by a Security built from the name alone. Lookups therefore match
            // by name, while the list keeps the full resolved security.
            Security temp = new Security(security.Name);
            ArrayList resolvedSecuritiesForSecurity = (ArrayList)ResolvedSecuritiesForSecurity[temp];
            if (resolvedSecuritiesForSecurity == null)
            {
                resolvedSecuritiesForSecurity = new ArrayList();
                ResolvedSecuritiesForSecurity[temp] = resolvedSecuritiesForSecurity;
            }
            // The same resolved security can be added more than once; the list does not check for
            // it.
            resolvedSecuritiesForSecurity.Add(security);

            // The caller's requests list is locked while it is read. The resolved-security tables
            // themselves are not locked here.
            lock (requests)
            {
                foreach (RequestContainer requestContainer in requests)
                {
                    ArrayList resolvedSecuritiesForRequest = (ArrayList)ResolvedSecuritiesForRequest[requestContainer.Request.InternalRequestId];
                    if (resolvedSecuritiesForRequest == null)
                    {
                        resolvedSecuritiesForRequest = new ArrayList();
                        ResolvedSecuritiesForRequest[requestContainer.Request.InternalRequestId] = resolvedSecuritiesForRequest;
                    }
                    resolvedSecuritiesForRequest.Add(security);
                }
            }
        }

        public void RemoveResolvedSecurity(Security security)
        {
            Security temp = new Security(security.Name);

            ArrayList resolvedSecuritiesForSecurity = (ArrayList)ResolvedSecuritiesForSecurity[temp];
            if (resolvedSecuritiesForSecurity != null)
            {
                resolvedSecuritiesForSecurity.Remove(security);
            }

            // Removes the security from every request's resolved list, not only from lists of the
            // requests that registered it.
            IDictionaryEnumerator e = ResolvedSecuritiesForRequest.GetEnumerator();            
            while (e.MoveNext())
            {
                ArrayList resolvedSecurities = (ArrayList)e.Value;
                resolvedSecurities.Remove(security);
            }
        }

        public void RemoveResolvedSecurity(Guid RequestId)
        {
            // Forgets all resolved securities for one request. An unknown Guid does nothing.
            ResolvedSecuritiesForRequest.Remove(RequestId);
        }

        /// <summary>
        /// The key must be a Security that compares equal to one built from the name only, as
        /// RegisterResolvedSecurity stores it.
        /// </summary>
        public ArrayList GetResolvedSecurities(Security origSecurity)
        {
            return (ArrayList)ResolvedSecuritiesForSecurity[origSecurity];
        }

        public ArrayList GetResolvedSecurities(Guid requestId)
        {
            return (ArrayList)ResolvedSecuritiesForRequest[requestId];
        }

        /// <summary>
        /// LookupSecurities queries our map of MonId's versus security names
        /// 
        /// </summary>
        /// <param name="monID"></param>
        /// <returns></returns>
        public ArrayList LookupSecurities(long monID)
        {
            lock(_collSubscriptions)
            {
                // Returns the live list for monID, or null if there is none.
                return (ArrayList)_collSubscriptions[monID];
            }
        }

        public ServerRequest LookupServerRequest(long id)
        {
            lock(_collServerRequest)
            {
                return (ServerRequest)_collServerRequest[id];
            }
        }
        public void UnregisterRequest(long id) 
        {
            lock(_collServerRequest)
            {
                ServerRequest objServerRequest = (ServerRequest)_collServerRequest[id];
                //Need to clean reference to server request upon request unregister because user may have left
                //reference to securitiesassoicated with rt monitor lingering from the request 
                _collServerRequest.Remove(id);
                // Removing the entry from the table drops this class's reference to the server
                // request.
                objServerRequest = null;                  
            }
        }
        public bool UnregisterSubscription(long monID)
        {
            lock(_collSubscriptions)
            {
                try
                {
                    // Hashtable.Remove of a missing key does nothing, so this returns true whether
                    // or not monID was registered.
                    _collSubscriptions.Remove(monID);
                    
                    return true;
                }
                catch(Exception e)
                {
                    Logger.WriteLineIf( TraceLevel.Warning, "Unable to unregister subscription for monID <" + monID + ">. " + e.Message );
                    return false;
                }
            }            
        }

        /// <summary>
        /// Lookup a MonId corresponding to the security
        /// </summary>
        /// <params name="security">Security for which we want to corresponding MonId</params>
        public long LookupMonId(Security security)
        {
            // Scans the subscription lists in hashtable order and returns the first monId whose
            // list contains the security, or -1.
            lock(_collSubscriptions)
            {
                IDictionaryEnumerator objSubscriptionList = _collSubscriptions.GetEnumerator();
                while(objSubscriptionList.MoveNext())
                {
                    ArrayList securities = (ArrayList)objSubscriptionList.Value;
                    // IndexOf scans the whole list, so the security is found in any order.
                    int index = securities.IndexOf(security);
                    if (index >= 0)
                    {
                        return (long)objSubscriptionList.Key;
                    }
                }

            }

            return -1;
        }

        /// <summary>
        /// Moves every non-VWAP category of the security's monId to StopMonitorReplyWaiting. The
        /// VWAP categories and the count value are skipped.
        /// </summary>
        public void SetStopMonitorState(Security security)
        {
            long monId = GetMonId(security);

            //set state to second stop monitor reply waiting
            foreach (SubscriptionManager.CategorySubscription.CategoryNames category in Enum.GetValues(typeof(SubscriptionManager.CategorySubscription.CategoryNames)))
            {
                if (category == SubscriptionManager.CategorySubscription.CategoryNames.NumberOfCategories
                    || category == SubscriptionManager.CategorySubscription.CategoryNames.TalrotroVWAP
                    || category == SubscriptionManager.CategorySubscription.CategoryNames.MarketDefinedVWAP)
                {
                    continue;
                }

                this.SubscriptionManager.UpdateSubscriptionState(monId,
                    category, SubscriptionManager.CategorySubscription.SubscriptionState.StopMonitorReplyWaiting);
            }
        }


        /// <summary>
        /// The security's monId is used as-is, so a security with no mapping passes -1 to the
        /// SubscriptionManager.
        /// </summary>
        public void SetCategoryStopMonitorState(Security security, SubscriptionManager.CategorySubscription.CategoryNames category)
        {
            long monId = GetMonId(security);

            //set state to second stop monitor reply waiting
            this.SubscriptionManager.UpdateSubscriptionState(monId,
                category, SubscriptionManager.CategorySubscription.SubscriptionState.StopMonitorReplyWaiting);
        }

        /// <summary>
        /// Clears only server requests and monId subscription lists. The security-to-monId and
        /// subscriber maps are cleared by ClearAllRTSubscriptions.
        /// </summary>
        public void InitializeOnReconnect()
        {
            _collServerRequest.Clear();
            _collSubscriptions.Clear();
        }

        #region IDisposable Members

        /// <summary>
        /// Every collection is set to null, so any later call on this instance throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _collServerRequest.Clear();
            _collServerRequest = null;
            _collSubscriptions.Clear();
            _collSubscriptions = null;
            _collResolvedSecuritiesForSecurity.Clear();
            _collResolvedSecuritiesForSecurity = null;
            _collResolvedSecuritiesForRequest.Clear();
            _collResolvedSecuritiesForRequest = null;
            _mapMonIdToClientRequests.Clear();
            _mapMonIdToClientRequests = null;
            _mapSecurityToMonId.Clear();
            _mapSecurityToMonId = null;
            _mapGuidToClientRequest.Clear();
            _mapGuidToClientRequest = null;
            _subscriptionManager = null;
            _atomicSubscriptions = null;
        }

        #endregion
    };

}; // end namespace Talrotro.Api.Replies
