/*
 * A test topic-data source. StartProvider starts a 1 ms System.Timers timer. On each tick, the
 * time since the last tick becomes a whole number of updates, and each update goes to a topic
 * picked at random from the subscribed list through the ITopicAsyncEvent given at start.
 * Subscribe, Refresh, Disconnect, StopProvider and the tick handler all take the same lock, so a
 * tick never sees a half-changed topic list. StartProvider must run first, because ticks call
 * topicEvent.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Talrotro.Rtd.Framework;
using Talrotro.Util.Collections;
using Timer = System.Timers.Timer;

namespace Talrotro.Rtd.IpcServer
{
    /// <summary>
    /// Test source that sends random doubles at about updatesPerSecond in total, spread at random
    /// over the subscribed topics.
    /// </summary>
    public class TestDataProvider : ITopicDataProvider
    {
        private readonly object lockObject = new object();
        /// <summary>
        /// A list, not a set: a topic subscribed twice is held twice and picked twice as often, and
        /// each Disconnect removes one entry.
        /// </summary>
        private readonly List<int> topicIdSet = new List<int>();
        /// <summary>
        /// Holds only static topics; the value turns true once that topic has been sent its value.
        /// </summary>
        private readonly Dictionary<int, bool> staticReply = new Dictionary<int, bool>();
        private readonly Timer timer = new Timer();
        private readonly string staticFieldMnemonic;
        private readonly object requestIndicator;
        private ITopicAsyncEvent topicEvent;
        private int updatesPerSecond;
        private readonly Random random;
        /// <summary>
        /// Kept between ticks so each tick counts only the time since the previous one.
        /// </summary>
        private DateTime lastEventTime;
        private double leftOverUpdates;

        public TestDataProvider(string staticFieldMnemonic, int updatesPerSecond, object requestIndicator)
        {
            this.staticFieldMnemonic = staticFieldMnemonic;
            this.updatesPerSecond = updatesPerSecond;
            this.requestIndicator = requestIndicator;
            random = new Random();
            // Ticks come at the timer's real resolution, not every millisecond; the elapsed-time
            // math in timer_Elapsed keeps the total rate right whatever the spacing.
            timer.Interval = 1;
            timer.Elapsed += timer_Elapsed;
        }

        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
            this.topicEvent = topicEvent;
            lastEventTime = DateTime.Now;
            leftOverUpdates = 0;
            timer.Start();
        }

        public object Subscribe(int topicId, IStringList funcArgs, bool keepExistingValue)
        {
            string firstArg;
            lock (lockObject)
            {
                firstArg = funcArgs[0];
                // Control topic that changes the rate instead of subscribing; funcArgs[1] must
                // parse as an int.
                if (firstArg == "#set updates per second")
                {
                    updatesPerSecond = int.Parse(funcArgs[1]);
                    return "Done";
                }
                topicIdSet.Add(topicId);
                // Static topics get one value only, until a Refresh re-arms them. A duplicate
                // topicId here throws from Dictionary.Add.
                if (firstArg.StartsWith(staticFieldMnemonic))
                {
                    staticReply.Add(topicId, false);
                }
                // The caller gets requestIndicator as the first value; real values arrive later
                // through OnDataTick.
                return requestIndicator;
            }
        }

        public void Refresh(params int[] topicIdList)
        {
            lock (lockObject)
            {
                for (int i = 0; i < topicIdList.Length; i++)
                {
                    int topicId = topicIdList[i];
                    bool temp;
                    // Resetting the flag to false lets SendReply send a static topic one more value.
                    if (staticReply.TryGetValue(topicId, out temp))
                    {
                        staticReply[topicId] = false;
                    }
                }
            }
        }

        public void Disconnect(int topicId)
        {
            lock (lockObject)
            {
                topicIdSet.Remove(topicId);
                // Removing a key that isn't present does nothing, so this also suits non-static
                // topics.
                staticReply.Remove(topicId);
            }
        }

        public void StopProvider()
        {
            lock (lockObject)
            {
                topicIdSet.Clear();
                // A tick already waiting on the lock still runs afterwards, but it finds the list
                // empty and sends nothing.
                timer.Stop();
            }
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime nowTime = DateTime.Now;
            int topicIdSetCount;
            lock (lockObject)
            {
                // Read once under the lock, so every random index below stays in range.
                topicIdSetCount = topicIdSet.Count;
                if (topicIdSetCount > 0)
                {
                    TimeSpan elapsed = nowTime - lastEventTime;
                    // Elapsed seconds times rate, plus the carried fraction. For example 0.015 s
                    // at 100 per second plus 0.3 gives 1.8, so 1 update is sent and 0.8 carries
                    // over.
                    double updateCount = (elapsed.Ticks/10000000.0)*updatesPerSecond + leftOverUpdates;
                    int updateCountInteger = (int) updateCount;
                    leftOverUpdates = updateCount - updateCountInteger;
                    for (int i = 0; i < updateCountInteger; ++i)
                    {
                        // Random is not thread-safe, and it is only used inside this lock.
                        int index = random.Next(topicIdSetCount);
                        SendReply(index);
                    }
                }
            }
            // Moves forward even when no topics exist, so time with no subscribers does not pile
            // up into a burst once one subscribes.
            lastEventTime = nowTime;
        }

        private void SendReply(int index)
        {
            int topicId = topicIdSet[index];
            bool alreadySent;
            if (staticReply.TryGetValue(topicId, out alreadySent))
            {
                if (alreadySent)
                {
                    return;
                }
                // Marked before the send, so later picks of this topic are skipped until Refresh
                // resets the flag.
                staticReply[topicId] = true;
            }
            // Sends a value in the range [0, 1000).
            topicEvent.OnDataTick(topicId, (random.NextDouble()*1000));
        }
    }
}
