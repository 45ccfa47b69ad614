/*
 * Buffers topic updates of one value type as index-aligned topic-id and value lists, then hands
 * them to a caller-supplied array callback in two steps: PrepareFlush snapshots and empties the
 * lists, and Flush passes that snapshot on. Single values skip the buffer and go straight to the
 * second callback through FlushData.
 */
using System.Collections.Generic;
using NLog;

namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// This class provides data caching logic,
    /// </summary>
    public abstract class TopicDataFlush<T> : ITopicDataFlush
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept aligned with dataList, so a topic updated twice before PrepareFlush appears twice.
        /// </summary>
        private readonly List<int> topicList = new List<int>();
        private readonly List<T> dataList = new List<T>();

        private readonly FlushArrayFunction flushArrayCallback;
        private readonly FlushSingleValueFunction flushSingleValueCallback;

        /// <summary>
        /// Snapshot set by PrepareFlush; it stays null until the first non-empty PrepareFlush and
        /// is replaced only by a later non-empty one.
        /// </summary>
        private int[] flushTopicList;
        private T[] flushDataList;

        public delegate void FlushArrayFunction(string cookie, int length, int[] topicId, T[] data, int lengthHeader, int[] typeCounts);

        public delegate void FlushSingleValueFunction(string cookie, T value);

        protected TopicDataFlush(FlushArrayFunction flushArrayCallback, FlushSingleValueFunction flushSingleValueCallback)
        {
            this.flushArrayCallback = flushArrayCallback;
            this.flushSingleValueCallback = flushSingleValueCallback;
        }

        protected void UpdateData(int topicId, T data)
        {
            topicList.Add(topicId);
            dataList.Add(data);
        }

        protected void FlushData(string cookie, T value)
        {
            flushSingleValueCallback(cookie, value);
        }

        public abstract bool Update(int topicId, object data);

        public abstract bool Flush(string cookie, object data);

        public int PrepareFlush()
        {
            // With zero entries the previous snapshot is kept, so Flush should follow only a
            // PrepareFlush that returned more than zero, as the receiver's count check ensures.
            int count = topicList.Count;
            if (count > 0)
            {
                flushTopicList = topicList.ToArray();
                flushDataList = dataList.ToArray();

                topicList.Clear();
                dataList.Clear();
            }

            return count;
        }

        public void Flush(string cookie, int lengthHeader, int[] typeCounts)
        {
            int count = flushTopicList.Length;
            flushArrayCallback(cookie, count, flushTopicList, flushDataList, lengthHeader, typeCounts);
            LOGGER.Trace("\tF:\t{0}\t{1}\t", count, typeof(T));
        }
    }
}
