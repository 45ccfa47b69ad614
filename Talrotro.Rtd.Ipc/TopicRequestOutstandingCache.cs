/*
 * Claims only the one marker object given at construction, which flags topics whose request is
 * still outstanding, and stores it unconverted so it is sent through its own flush callback.
 */
namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// This class provides special cache logic for request outstanding data
    /// </summary>
    public class TopicRequestOutstandingCache : TopicDataFlush<object>
    {
        private readonly object requestIndicator;

        public TopicRequestOutstandingCache(object requestIndicator, FlushArrayFunction flushArrayCallback, FlushSingleValueFunction flushSingleValueCallback)
            : base(flushArrayCallback, flushSingleValueCallback)
        {
            this.requestIndicator = requestIndicator;
        }

        public override bool Update(int topicId, object data)
        {
            if (IsRequestOutstanding(data))
            {
                UpdateData(topicId, data);
                return true;
            }
            
            return false;
        }

        public override bool Flush(string cookie, object data)
        {
            if (IsRequestOutstanding(data))
            {
                FlushData(cookie, data);
                return true;
            }

            return false;
        }

        private bool IsRequestOutstanding(object data)
        {
            // Reference identity, not Equals, so an equal-looking but different object is not
            // claimed.
            return ReferenceEquals(data, requestIndicator);
        }
    }
}
