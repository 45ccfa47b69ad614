/*
 * Caches numeric topic values as doubles. It first lets its struct-cache base claim the value,
 * then converts most other value types to double, so integers, decimals and enums are flushed
 * through the double array.
 */
using System;

namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// This class optimizes the cache of numeric data, to be more CPU friendly.
    /// </summary>
    public class TopicNumericCache : TopicStructCache<double>
    {
        public TopicNumericCache(FlushArrayFunction flushArrayCallback, FlushSingleValueFunction flushSingleValueCallback)
            : base(flushArrayCallback, flushSingleValueCallback)
        {
        }

        public override bool Update(int topicId, object data)
        {
            if (base.Update(topicId, data))
            {
                return true;
            }

            double? doubleData = GetDoubleData(data);
            if (doubleData != null)
            {
                UpdateData(topicId, doubleData.Value);
                return true;
            }

            return false;
        }

        public override bool Flush(string cookie, object data)
        {
            if (base.Flush(cookie, data))
            {
                return true;
            }

            double? doubleData = GetDoubleData(data);
            if (doubleData != null)
            {
                FlushData(cookie, doubleData.Value);
                return true;
            }

            return false;
        }

        private static double? GetDoubleData(object data)
        {
            double? doubleData = null;

            // DateTime, char and bool are excluded, and reference types and null give null, so
            // Update returns false and the receiver offers the value to the next cache; for
            // example int 5 becomes 5.0 while the string "5" is rejected.
            if (!(data is DateTime || data is char || data is bool) && data is ValueType)
            {
                doubleData = Convert.ToDouble(data);
            }

            return doubleData;
        }
    }
}
