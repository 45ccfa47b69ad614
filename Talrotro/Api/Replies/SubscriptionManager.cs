/*
 * Tracks, for each monitored item id (monId), the state of every data category and the client
 * requests holding it, so callers know when a stop-monitor request must be sent or held back.
 * SubscriptionManager maps each monId to a CategorySubscription, creating one on first lookup or
 * state update. CategorySubscription keeps a set of request ids per category and moves that
 * category's state as requests are added and removed, returning a StopMonitorRequest when one
 * should go out. After such a request is sent, UpdateSubscriptionState resets its categories to
 * Unsubscribed unless new interest marked them for subscription meanwhile. AtomicSubscriptions
 * separately keeps FIFO queues of subscription handles per monId, parking them when a subscription
 * stops and reviving them on resubscribe or id swap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;

using Talrotro.Api.Requests.Server;

using Talrotro.PriroRa.DataServices;

namespace Talrotro.Api.Replies
{
    class SubscriptionManager
    {
        /// <summary>
        /// One record per monId: a state array and a request id set per category, both indexed by
        /// the CategoryNames value. Methods that need both take the id-set array lock before the
        /// state array lock.
        /// </summary>
        public class CategorySubscription : IDisposable
        {
            /// <summary>
            /// States for one category. Adding a request sets Subscribed, and losing the last
            /// request sets StopMonitorReplyWaiting. If the last request leaves while a monitor
            /// reply is pending, the state goes from MonitorReplyWaiting to MarkedForStopMonitor.
            /// MonitorReplyWaiting and MarkedForSubscription are never assigned by methods of this
            /// class; callers set them through SubscriptionManager.UpdateSubscriptionState.
            /// </summary>
            public enum SubscriptionState : int
            {
                Unsubscribed = 0,
                MonitorReplyWaiting = 1,
                Subscribed = 2,
                MarkedForStopMonitor = 3,
                StopMonitorReplyWaiting = 4,
                MarkedForSubscription = 5
            }

			/// <summary>
			/// Values double as array indexes. NumberOfCategories is the array length, not a real
			/// category, so loops over the enum must skip it or index 8 would fall outside the
			/// arrays.
			/// </summary>
			public enum CategoryNames : int
			{
				Core = 0,
				MarketDepth = 1,
                Greeks = 2,
                ConditionCodes = 3,
                TalrotroVWAP = 4,
                MarketDefinedVWAP = 5,
                BidAskFiltered = 6,
                BidAskOnly = 7,
				NumberOfCategories = 8
			}

			/// <summary>
			/// The categories a subscription error code names, as bits of its absolute value: -3001
			/// is the core category, -3002 market depth, -3004 the greeks.
			/// </summary>
			[Flags]
			public enum ErrorCode : int
			{
				Core = 1,
				MarketDepth = 2,
				Greeks = 4
			}

            long _monId;
            /// <summary>
            /// One state per category. The array is also the lock object for state reads and
            /// writes, including those made by SubscriptionManager through SubscriptionStates.
            /// </summary>
            SubscriptionState[] _subscriptionStates = new SubscriptionState[(int)CategoryNames.NumberOfCategories];
            /// <summary>
            /// Per-category set of subscriber request ids, with each Guid stored as both key and
            /// value. An entry is created on the first AddClientRequest for that category; null
            /// means no request was ever added there.
            /// </summary>
            Hashtable[] _subscriptionSubscriberIds = new Hashtable[(int)CategoryNames.NumberOfCategories];

            private CategorySubscription()
            {
            }

            /// <summary>
            /// Every category starts Unsubscribed. That value is also the enum default of 0, so a
            /// fresh array already reads the same.
            /// </summary>
            public CategorySubscription(long monId)
            {
                lock (_subscriptionStates)
                {
                    _monId = monId;

					for (int i = 0; i < (int)CategoryNames.NumberOfCategories; i++)
					{
						_subscriptionStates[i] = SubscriptionState.Unsubscribed;
					}
                }
            }

            public long MonId
            {
                get { return _monId; }
            }

            /// <summary>
            /// Returns the live array, not a copy, so callers that write into it change this
            /// subscription's state directly; SubscriptionManager locks the array before writing.
            /// </summary>
            public SubscriptionState[] SubscriptionStates
            {
                get { return _subscriptionStates; }
            }

            /// <summary>
            /// Adds requestId to the category's set and normally marks the category Subscribed,
            /// returning null. If the category was MarkedForStopMonitor, it moves to
            /// StopMonitorReplyWaiting instead and a StopMonitorRequest for that category is
            /// returned for the caller to send. For example, Greeks in MarkedForStopMonitor plus a
            /// new request gives StopMonitorReplyWaiting and a request naming Greeks.
            /// </summary>
            public StopMonitorRequest AddClientRequest(CategoryNames category, Guid requestId)
            {
                StopMonitorRequest stopMonitorRequest = null;

                lock (_subscriptionSubscriberIds)
                lock (_subscriptionStates)
                {
                    Hashtable subscriberIds = _subscriptionSubscriberIds[(int)category];
                    if (subscriberIds == null)
                    {
                        subscriberIds = new Hashtable();
                        _subscriptionSubscriberIds[(int)category] = subscriberIds;
                    }
                    // Assigning through the indexer means a repeated requestId overwrites its
                    // entry and is counted once, where Hashtable.Add would throw.
                    subscriberIds[requestId] = requestId;

                    SubscriptionState state = _subscriptionStates[(int)category];
                    if (state == SubscriptionState.MarkedForStopMonitor)
                    {
                        _subscriptionStates[(int)category] = SubscriptionState.StopMonitorReplyWaiting;
                        stopMonitorRequest = new StopMonitorRequest(category);
                    }
                    else
                    {
                        _subscriptionStates[(int)category] = SubscriptionState.Subscribed;
                    }
                }
                return stopMonitorRequest;
            }

            /// <summary>
            /// Removes requestId from every real category and gathers each category whose removal
            /// calls for a stop into one StopMonitorRequest; returns null when none does.
            /// Enum.GetValues yields values in ascending order. If the request was the only
            /// subscriber of Subscribed categories Core and Greeks, the request is created for Core
            /// and Greeks is then added to it.
            /// </summary>
            public StopMonitorRequest RemoveClientRequest(Guid requestId)
            {
                StopMonitorRequest stopMonitorRequest = null;

				foreach (CategoryNames category in Enum.GetValues(typeof(CategoryNames)))
				{
					if (category == CategoryNames.NumberOfCategories)
						continue;

					if (RemoveClientRequest(category, requestId))
					{
						if (stopMonitorRequest == null)
							stopMonitorRequest = new StopMonitorRequest(category);
						else
							stopMonitorRequest.AddCategory(category);
					}
				}
				return stopMonitorRequest;
            }

            /// <summary>
            /// Returns true when the category must go into a stop request. When the set becomes
            /// empty: MonitorReplyWaiting becomes MarkedForStopMonitor (false),
            /// StopMonitorReplyWaiting and Unsubscribed stay as they are (false), and any other
            /// state becomes StopMonitorReplyWaiting (true). Removing an id that is not in the set
            /// leaves Count unchanged, so an already empty set still goes through this check. A
            /// category whose set was never created returns false.
            /// </summary>
            bool RemoveClientRequest(CategoryNames category, Guid requestId)
            {
                bool shouldSend = false;
                lock (_subscriptionSubscriberIds)
                lock (_subscriptionStates)
                {
                    Hashtable subscriberIds = _subscriptionSubscriberIds[(int)category];
                    if (subscriberIds != null)
                    {
                        subscriberIds.Remove(requestId);
                        if (subscriberIds.Count == 0)
                        {
                            if (_subscriptionStates[(int)category] == SubscriptionState.MonitorReplyWaiting)
                            {
                                // Subscription is still waiting for Monitor reply from the server. Mark it for 
                                // stop monitoring when it comes back.
                                _subscriptionStates[(int)category] = SubscriptionState.MarkedForStopMonitor;
                            }
                            else if (_subscriptionStates[(int)category] == SubscriptionState.StopMonitorReplyWaiting ||
                                _subscriptionStates[(int)category] == SubscriptionState.Unsubscribed)
                            {
                                // No need to do anything here.
                            }
                            else
                            {
                                // There are no more subscribers left so stop the monitoring on this subscription.
                                shouldSend = true;
                                _subscriptionStates[(int)category] = SubscriptionState.StopMonitorReplyWaiting;
                            }
                        } 
						else if (category == CategoryNames.MarketDefinedVWAP || category == CategoryNames.TalrotroVWAP)
						{
							// When the subscriberIds.Count isn't 0 after the call, mark the subscription to be stopped afterwards, while keep replying.
							//  By this, checking the status while the number of subscriberIds isn't 0, and do not allow any frurther subscription.
							if (_subscriptionStates[(int)category] == SubscriptionState.Subscribed)
							{
								shouldSend = true; // just a flag to refer for upcoming logic of replying StopMondonitor, and never send monitor
								_subscriptionStates[(int)category] = SubscriptionState.StopMonitorReplyWaiting;
							}

						}
                    }
                }
                return shouldSend;
            }

            /// <summary>
            /// Returns 0 when the category's set was never created.
            /// </summary>
            public long SubscriberCount(CategoryNames category)
            {
                lock (_subscriptionSubscriberIds)
                {
                    Hashtable subscriberIds = _subscriptionSubscriberIds[(int)category];
                    if (subscriberIds != null)
                    {
                        return subscriberIds.Count;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Get the number of subscribers to this subscription.
            /// </summary>
            public long SubscriberCount()
            {
                // Sums the set sizes across categories, so one request id held in Core and Greeks
                // counts as 2.
                long count = 0;

                lock (_subscriptionSubscriberIds)
                {
                    for (int i = 0; i < (int)CategoryNames.NumberOfCategories; ++i)
                    {
                        Hashtable subscriberIds = _subscriptionSubscriberIds[i];
                        if (subscriberIds != null)
                        {
                            count += subscriberIds.Count;
                        }
                    }
                }

                return count;
            }

            /// <summary>
            /// Drops both arrays. Afterwards every method here that locks or indexes them throws,
            /// so call it only once no caller uses the record.
            /// </summary>
            public void Dispose()
            {
                _subscriptionStates = null;
                _subscriptionSubscriberIds = null;
            }
        }

        /// <summary>
        /// monId to CategorySubscription. Every lookup, insert and removal locks this table, and a
        /// state write also locks the record's state array while holding the table lock.
        /// </summary>
        Hashtable _mapMonIdToCategorySubscription = new Hashtable();

        public SubscriptionManager()
        {
        }

        /// <summary>
        /// Based on the results of UpdateSubscriptionStates, determine if there are still
        /// subscribers for any of the categories within the specified StopMonitorRequest.
        /// </summary>
        /// <param name="stopMonitorRequest">the StopMonitorRequest which was just sent to the server</param>
        /// <returns>true if there are still subscribers for any of the categories</returns>
        public bool UpdateSubscriptionState(StopMonitorRequest stopMonitorRequest)
        {
            // For each monId in the sent request and each category bit in its SubscriptionType, a
            // category now MarkedForSubscription is left alone and makes the result true; any
            // other state is reset to Unsubscribed. For example, with MarketDepth|Greeks where
            // Greeks is MarkedForSubscription, MarketDepth becomes Unsubscribed, Greeks is kept
            // and true is returned. Each check and write takes the locks separately.
            bool subscribersExistForCategories = false;

            foreach (long monId in stopMonitorRequest.MonIDs)
            {
                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.MarketDepth) != 0)
                {
                    if (CategorySubscription.SubscriptionState.MarkedForSubscription ==
                        GetSubscriptionState(monId, CategorySubscription.CategoryNames.MarketDepth))
                    {
                        subscribersExistForCategories = true;
                    }
                    else
                    {
                        UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.MarketDepth,
                            CategorySubscription.SubscriptionState.Unsubscribed);
                    }
                }

                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.Greeks) != 0)
                {
                    if (CategorySubscription.SubscriptionState.MarkedForSubscription ==
                        GetSubscriptionState(monId, CategorySubscription.CategoryNames.Greeks))
                    {
                        subscribersExistForCategories = true;
                    }
                    else
                    {
                        UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.Greeks,
                            CategorySubscription.SubscriptionState.Unsubscribed);
                    }
                }

                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.ConditionCodes) != 0)
                {
                    if (CategorySubscription.SubscriptionState.MarkedForSubscription ==
                        GetSubscriptionState(monId, CategorySubscription.CategoryNames.ConditionCodes))
                    {
                        subscribersExistForCategories = true;
                    }
                    else
                    {
                        UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.ConditionCodes,
                            CategorySubscription.SubscriptionState.Unsubscribed);
                    }
                }

                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.BidAskFiltered) != 0)
                {
                    if (CategorySubscription.SubscriptionState.MarkedForSubscription ==
                        GetSubscriptionState(monId, CategorySubscription.CategoryNames.BidAskFiltered))
                    {
                        subscribersExistForCategories = true;
                    }
                    else
                    {
                        UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.BidAskFiltered,
                            CategorySubscription.SubscriptionState.Unsubscribed);
                    }
                }
                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.BidAskOnly) != 0)
                {
                    if (CategorySubscription.SubscriptionState.MarkedForSubscription ==
                        GetSubscriptionState(monId, CategorySubscription.CategoryNames.BidAskOnly))
                    {
                        subscribersExistForCategories = true;
                    }
                    else
                    {
                        UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.BidAskOnly,
                            CategorySubscription.SubscriptionState.Unsubscribed);
                    }
                }
                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.Core) != 0)
                {
                    if (CategorySubscription.SubscriptionState.MarkedForSubscription ==
                        GetSubscriptionState(monId, CategorySubscription.CategoryNames.Core))
                    {
                        subscribersExistForCategories = true;
                    }
                    else
                    {
                        UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.Core,
                            CategorySubscription.SubscriptionState.Unsubscribed);
                    }
                }
                // The AtomicSubscription bit resets both VWAP categories with no
                // MarkedForSubscription check, so they never make the result true.
                if ((stopMonitorRequest.SubscriptionType & EnhancedSubscriptionType.AtomicSubscription) != 0)
                {
                    UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.TalrotroVWAP,
                        CategorySubscription.SubscriptionState.Unsubscribed);
                    UpdateSubscriptionState(monId, CategorySubscription.CategoryNames.MarketDefinedVWAP,
                        CategorySubscription.SubscriptionState.Unsubscribed);
                }
            }
            return subscribersExistForCategories;
        }

        /// <summary>
        /// A monId of -1 is ignored; -1 is also the value GetMonIdFromHandle returns for an unknown
        /// handle. An unknown monId gets a new record with every other category Unsubscribed before
        /// the state is written.
        /// </summary>
        public void UpdateSubscriptionState(long monId, CategorySubscription.CategoryNames categoryName,
            CategorySubscription.SubscriptionState subscriptionState)
        {
            if (monId == -1)
                return;

            lock (_mapMonIdToCategorySubscription)
            {
                CategorySubscription subscription =
                    (CategorySubscription)_mapMonIdToCategorySubscription[monId];

                if (subscription == null)
                {
                    subscription = new CategorySubscription(monId);
                    _mapMonIdToCategorySubscription[monId] = subscription;
                }
                lock (subscription.SubscriptionStates)
                {
                    subscription.SubscriptionStates[(int)categoryName] = subscriptionState;
                }
            }
        }

        /// <summary>
        /// An unknown monId reads as Unsubscribed without creating a record, unlike
        /// UpdateSubscriptionState and GetCategorySubscription.
        /// </summary>
        public CategorySubscription.SubscriptionState GetSubscriptionState(long monId,
            CategorySubscription.CategoryNames categoryName)
        {
            lock (_mapMonIdToCategorySubscription)
            {
                CategorySubscription subscription = (CategorySubscription)_mapMonIdToCategorySubscription[monId];
                if (subscription == null)
                {
                    return CategorySubscription.SubscriptionState.Unsubscribed;
                }
                return subscription.SubscriptionStates[(int)categoryName];
            }
        }

        /// <summary>
        /// Returns null for an unknown monId. Otherwise it returns the live array, and the caller
        /// reads it after the table lock is released.
        /// </summary>
        public CategorySubscription.SubscriptionState[] GetSubscriptionStates(long monId)
        {
            lock (_mapMonIdToCategorySubscription)
            {
                CategorySubscription subscription = (CategorySubscription)_mapMonIdToCategorySubscription[monId];
                if (subscription != null)
                {
                    return subscription.SubscriptionStates;
                }
            }
            return null;
        }

        /// <summary>
        /// Only drops the table entry; the record is not disposed, so a caller still holding it
        /// keeps usable arrays.
        /// </summary>
        public void RemoveSubscription(long monId)
        {
            lock (_mapMonIdToCategorySubscription)
            {
                CategorySubscription subscription = (CategorySubscription)_mapMonIdToCategorySubscription[monId];
                if (subscription != null)
                {
                    _mapMonIdToCategorySubscription.Remove(monId);
                    subscription = null;
                }
            }
        }

        /// <summary>
        /// Get-or-create: the record is never null, and an unknown monId is registered with every
        /// category Unsubscribed.
        /// </summary>
        public CategorySubscription GetCategorySubscription(long monId)
        {
            lock (_mapMonIdToCategorySubscription)
            {
                CategorySubscription subscription = (CategorySubscription)_mapMonIdToCategorySubscription[monId];
                if (subscription == null)
                {
                    subscription = new CategorySubscription(monId);
                    _mapMonIdToCategorySubscription[monId] = subscription;
                }
                return subscription;
            }
        }

        /// <summary>
        /// Subscription handles per monId, kept as FIFO queues. _mapSubscriptions holds active
        /// queues, and _mapStoppedMonIds holds queues of stopped monIds so they can be revived.
        /// _mapSubscriptionHandleToMonId maps each active handle back to its monId; handles of a
        /// parked queue are absent from it until the queue is revived.
        /// </summary>
        public class AtomicSubscriptions : IDisposable
        {
            Hashtable _mapSubscriptions = new Hashtable();
            Hashtable _mapSubscriptionHandleToMonId = new Hashtable();
            Hashtable _mapStoppedMonIds = new Hashtable();

            /// <summary>
            /// Moves whatever queue oldMonId has, stopped or active, to newMonId, overwriting any
            /// queue newMonId already had in that table. For an active queue, every handle is
            /// repointed to newMonId. Handles of a stopped queue are not mapped, so nothing is
            /// repointed for them.
            /// </summary>
            public void SwapMonIds(long newMonId, long oldMonId)
            {
                Queue subscriberIds = null;

                lock (_mapStoppedMonIds)
                {
                    subscriberIds = (Queue)_mapStoppedMonIds[oldMonId];
                    if (subscriberIds != null)
                    {
                        // Found a stopped subscription. Move data to the new monId
                        _mapStoppedMonIds[newMonId] = subscriberIds;
                        _mapStoppedMonIds.Remove(oldMonId);
                    }
                }

                lock (_mapSubscriptions)
                lock (_mapSubscriptionHandleToMonId)
                {
                    subscriberIds = (Queue)_mapSubscriptions[oldMonId];
                    if (subscriberIds != null)
                    {
                        // Found a subscription. Move data to the new monId
                        _mapSubscriptions[newMonId] = subscriberIds;
                        _mapSubscriptions.Remove(oldMonId);
                        foreach (long handle in subscriberIds)
                        {
                            _mapSubscriptionHandleToMonId[handle] = newMonId;
                        }
                    }
                }
            }

            /// <summary>
            /// Maps the handle to monId, then appends it to monId's queue. A parked queue for monId
            /// is first made active again and all its handles re-mapped, so the new handle joins
            /// the earlier ones. With monId 7 stopped holding [1, 2], AddSubscriber(7, 3) leaves
            /// active queue [1, 2, 3], all mapped to 7.
            /// </summary>
            public void AddSubscriber(long monId, long subscriptionHandle)
            {
                Queue subscriptionHandles = null;

                // The subscriptions lock is taken first, then the handle map lock, then the
                // stopped map lock.
                lock (_mapSubscriptions)
                lock (_mapSubscriptionHandleToMonId)
                {
                    _mapSubscriptionHandleToMonId[subscriptionHandle] = monId;

                    lock (_mapStoppedMonIds)
                    {
                        subscriptionHandles = (Queue)_mapStoppedMonIds[monId];
                        // The thread already holds this lock from the outer statement; Monitor
                        // locks are reentrant, so this does not block.
                        lock (_mapSubscriptions)
                        {
                            if (subscriptionHandles != null)
                            {
                                // Found a stopped subscription. Move data to active subscription.
                                _mapSubscriptions[monId] = subscriptionHandles;
                                // Update the mappings with the new handles
                                foreach (long handle in subscriptionHandles)
                                {
                                    _mapSubscriptionHandleToMonId[handle] = monId;
                                }
                                _mapStoppedMonIds.Remove(monId);
                            }
                            else
                            {
                                // Check for a matching monId
                                subscriptionHandles = (Queue)_mapSubscriptions[monId];
                            }
                            if (subscriptionHandles == null)
                            {
                                subscriptionHandles = new Queue();
                                _mapSubscriptions[monId] = subscriptionHandles;
                            }
                            subscriptionHandles.Enqueue(subscriptionHandle);
                        }
                    }
                }
            }

            /// <summary>
            /// Dequeues the oldest handle for monId, trying the active queue first and then the
            /// stopped one. It removes that handle's mapping and drops the queue once it is empty.
            /// Returns -1 when monId has neither queue. For an active queue [1, 2, 3], it returns 1
            /// and leaves [2, 3].
            /// </summary>
            public Int64 RemoveSubscriber(Int64 monId)
            {
                Int64 subscriptionHandle = -1;

                lock (_mapSubscriptions)
                {
                    Queue subscriptionHandles = (Queue)_mapSubscriptions[monId];

                    lock (_mapSubscriptionHandleToMonId)
                    {
                        if (subscriptionHandles != null)
                        {
                            subscriptionHandle = (Int64)subscriptionHandles.Dequeue();
                            _mapSubscriptionHandleToMonId.Remove(subscriptionHandle);
                            if (subscriptionHandles.Count == 0)
                            {
                                _mapSubscriptions.Remove(monId);
                            }
                        }
                        else
                        {
                            // Check stopped monIds
                            subscriptionHandles = (Queue)_mapStoppedMonIds[monId];
                            if (subscriptionHandles != null)
                            {
                                subscriptionHandle = (Int64)subscriptionHandles.Dequeue();
                                _mapSubscriptionHandleToMonId.Remove(subscriptionHandle);
                                if (subscriptionHandles.Count == 0)
                                {
                                    _mapStoppedMonIds.Remove(monId);
                                }
                            }
                        }
                    }
                }
                return subscriptionHandle;
            }

            /// <summary>
            /// Parks monId's active queue in the stopped table and unmaps its handles, so
            /// GetMonIdFromHandle returns -1 for them. It returns that same queue object, which
            /// stays stored as the stopped queue, or null when monId had no active queue. A later
            /// AddSubscriber on the same monId revives it.
            /// </summary>
            public Queue StoppedSubscription(long monId)
            {
                Queue subscriptionHandles = null;
                lock (_mapSubscriptions)
                {
                    subscriptionHandles = (Queue)_mapSubscriptions[monId];
                    if (subscriptionHandles != null)
                    {
                        // Keep track of the stopped monIds. So we can recover them if they 
                        // resubscribe with the same monId.
                        lock (_mapStoppedMonIds)
                        {
                            _mapStoppedMonIds[monId] = subscriptionHandles;
                            _mapSubscriptions.Remove(monId);
                        }
                        // Remove the mappings to subscription handles
                        lock (_mapSubscriptionHandleToMonId)
                        {
                            foreach (long handle in subscriptionHandles)
                            {
                                _mapSubscriptionHandleToMonId.Remove(handle);
                            }
                        }
                    }
                }
                return subscriptionHandles;
            }

            /// <summary>
            /// Returns -1 for a handle that is not mapped, including every handle of a stopped
            /// monId.
            /// </summary>
            public long GetMonIdFromHandle(long subscriptionHandle)
            {
                object monId = null;

                lock (_mapSubscriptionHandleToMonId)
                {
                    monId = _mapSubscriptionHandleToMonId[subscriptionHandle];
                }
                if (monId != null)
                {
                    return (Int64)monId;
                }
                return -1;
            }

            /// <summary>
            /// Only active queues count. A monId whose handles are parked as stopped reads as
            /// empty.
            /// </summary>
            public bool IsSubscriptionHandlesEmpty(long monId)
            {
                Queue subscriptionHandles = (Queue)_mapSubscriptions[monId];
                if (subscriptionHandles != null && subscriptionHandles.Count > 0)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Clears and then drops the three tables; any later call on this instance throws.
            /// </summary>
            public void Dispose()
            {
                _mapSubscriptions.Clear();
                _mapSubscriptionHandleToMonId.Clear();
                _mapStoppedMonIds.Clear();
                _mapSubscriptions = null;
                _mapSubscriptionHandleToMonId = null;
                _mapStoppedMonIds = null;
            }
        }
    }
}
