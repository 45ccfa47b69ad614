using System;

namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// Stores all data as string, which works for any data type, but the performance impact is notable.
    /// </summary>
    public class TopicCatchAllCache : TopicDataFlush<string>
    {
        public TopicCatchAllCache(FlushArrayFunction flushArrayCallback, FlushSingleValueFunction flushSingleValueCallback)
            : base(flushArrayCallback, flushSingleValueCallback)
        {
            
        }

        /// <summary>
        /// Always claims the value, so this cache stops the search and must be the last one in the
        /// list.
        /// </summary>
        public override bool Update(int topicId, object data)
        {
            string stringData = GetStringData(data);

            UpdateData(topicId, stringData);
            return true;
        }

        public override bool Flush(string cookie, object data)
        {
            string stringData = GetStringData(data);

            FlushData(cookie, stringData);
            return true;
        }

        /// <summary>
        /// Exceptions contribute only their Message; any other non-string value goes through
        /// ToString, and a null value stays null.
        /// </summary>
        private string GetStringData(object data)
        {
            string stringData = data as string;

            if (stringData == null)
            {
                Exception exceptionData = data as Exception;
                if (exceptionData != null)
                {

                    stringData = exceptionData.Message;
                }
                else
                {
                    stringData = data != null ? data.ToString() : null;
                }    
            }

            return stringData;
        }
    }
}
