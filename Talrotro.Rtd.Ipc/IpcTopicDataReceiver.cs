using System;
using System.Collections.Generic;
using System.Threading;
using Talrotro.Rtd.Framework;
using NLog;

namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// This class wraps the access to the IPC shared buffer
    /// </summary>
    public class IpcTopicDataReceiver : ITopicDataReceiver, ITopicAsyncEvent
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private readonly EventWaitHandle needDataEvent;
        private readonly EventWaitHandle hasDataEvent;
        private readonly string sharedMemoryName;
        private readonly ITopicDataFlush[] cacheList;
        private readonly TimeSpan flushDelay;

        private readonly CloseIpcBufferDelegate CloseIpcBuffer;

        private Thread flushThread;
        private ITopicUpdateEvent updateEvent;

        private Dictionary<int, object> dataCache = new Dictionary<int, object>();
        private Dictionary<int, object> dataCacheInFlush = new Dictionary<int, object>();

        private readonly object lockCache = new object();
        private bool flushPending = false;
        private bool stopFlushThreadRequested = false;
        private bool closed = false;

        public delegate void CloseIpcBufferDelegate(string cookie);

        public IpcTopicDataReceiver(EventWaitHandle needDataEvent, 
            EventWaitHandle hasDataEvent, 
            TimeSpan flushDelay,
            string sharedMemoryName, 
            ITopicDataFlush[] dataTypesToCollect,
            CloseIpcBufferDelegate closeIpcBufferDelegate)
        {
            this.sharedMemoryName = sharedMemoryName;
            this.cacheList = dataTypesToCollect;

            this.CloseIpcBuffer = closeIpcBufferDelegate;

            this.needDataEvent = needDataEvent;
            this.hasDataEvent = hasDataEvent;
            this.flushDelay = flushDelay;
        }

        #region ITopicDataReceiver Members

        /// <summary>
        /// The thread starts before updateEvent is assigned, so a timeout in the meantime could
        /// find it null.
        /// </summary>
        public void StartReceiver(ITopicUpdateEvent updateEvent)
        {
            this.flushThread = new Thread(FlushThread);
            this.flushThread.Start();
            this.updateEvent = updateEvent;
        }

        public ITopicDataIterator PopPendingData()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// A later tick for the same topic overwrites the earlier one, so only the latest value per
        /// topic is sent.
        /// </summary>
        public void OnDataTick(int topicId, object data)
        {
            lock (lockCache)
            {
                dataCache[topicId] = data;
            }
            // Set outside the lock; the flush thread reads it without locking.
            this.flushPending = true;
        }

        public void StopReceiver()
        {
            Close();
        }

        /// <summary>
        /// Waits for the flush thread, which sees the stop request only after its current wait
        /// ends, up to flushDelay.
        /// </summary>
        public void Close()
        {
            if (!this.closed)
            {
                stopFlushThreadRequested = true;
                this.flushThread.Join();

                CloseIpcBuffer(this.sharedMemoryName);

                this.closed = true;
            }
        }

        #endregion

        private void FlushThread()
        {
            List<ITopicDataFlush> flushList = new List<ITopicDataFlush>(cacheList.Length);
            int[] countList = new int[cacheList.Length];

            while (true)
            {
                // Timeout means the consumer has not asked for data; an update notification is
                // sent then, at most once per tick burst.
                bool dataReady = this.needDataEvent.WaitOne(this.flushDelay, false);
                if (this.stopFlushThreadRequested)
                {
                    return;
                }

                try
                {
                    if (!dataReady)
                    {
                        if (flushPending)
                        {
                            this.updateEvent.UpdateNotify();
                            flushPending = false;
                        }
                        continue;
                    }

                    // Swapping under the lock lets ticks keep arriving into the empty dictionary
                    // while this batch is processed outside the lock.
                    lock (lockCache)
                    {
                        // swap the data cache
                        Dictionary<int, object> temp = dataCacheInFlush;
                        dataCacheInFlush = dataCache;
                        dataCache = temp;
                    }

                    // main data caches
                    foreach (KeyValuePair<int, object> pair in dataCacheInFlush)
                    {
                        int topicId = pair.Key;
                        object data = pair.Value;

                        // Cache order is the priority order: the first cache that accepts a value
                        // owns it.
                        for (int i = 0; i < cacheList.Length; i++)
                        {
                            if (cacheList[i].Update(topicId, data))
                            {
                                // data is the right type, no need to check any more
                                break;
                            }
                        }
                    }

                    // flush all cache data
                    for (int i = 0; i < cacheList.Length; i++)
                    {
                        // countList keeps one slot per cache, zeros included, so the header
                        // matches the full cache list even when some are empty.
                        countList[i] = cacheList[i].PrepareFlush();
                        if (countList[i] > 0)
                        {
                            flushList.Add(cacheList[i]);
                        }
                    }

                    for (int i = 0; i < flushList.Count; i++)
                    {
                        // Only the first flushed block carries the per-type count header; later
                        // blocks pass 0 and null. For 3 caches the header length is 3.
                        flushList[i].Flush(this.sharedMemoryName, i == 0 ? countList.Length : 0, i == 0 ? countList : null);
                    }
                    
                    // Signalled even when no cache had data, so the consumer's request always gets
                    // a reply.
                    hasDataEvent.Set();
                }
                catch (Exception e)
                {
                    LOGGER.ErrorException("unexpected exception", e);
                }
                finally
                {
                    // Runs on success, error and continue, so a failed batch is dropped rather
                    // than retried.
                    dataCacheInFlush.Clear();
                    flushList.Clear();
                }
            }
        }
    }

    /// <summary>
    /// This interface abstracts the multiple data cache in the IpcTopicDataReceiver
    /// </summary>
    public interface ITopicDataFlush
    {
        /// <summary>
        /// Cache all the data type, because there is not differnt in the code
        /// </summary>
        /// <returns>true if the data is of the right type, otherwise false</returns>
        bool Update(int topicId, object data);

        /// <summary>
        /// Flushing the data type as value array because the IPC buffer depends on it
        /// </summary>
        /// <returns>the number of the topic id</returns>
        int PrepareFlush();

        /// <summary>
        /// Flushing the data type as value array because the IPC buffer depends on it
        /// </summary>
        void Flush(string cookie, int lengthHeader, int[] typeCounts);

        /// <summary>
        /// Special format Ipc buffer data should write into IPC buffer as a whole
        /// </summary>
        bool Flush(string cookie, object data);
    }
}
