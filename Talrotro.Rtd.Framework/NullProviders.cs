using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// A provider that serves nothing: each topic shows an empty text.
    /// </summary>
    public class TopicDataProviderNull : ITopicDataProvider
    {
        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
        }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            return string.Empty;
        }

        public void Refresh(params int[] topicIdList)
        {
        }

        public void Disconnect(int topicId)
        {
        }

        public void StopProvider()
        {
        }
    }

    /// <summary>
    /// A topic event that drops every tick.
    /// </summary>
    public class TopicAsyncEventNull : ITopicAsyncEvent
    {
        public void OnDataTick(int topicId, object data)
        {
        }
    }
}
