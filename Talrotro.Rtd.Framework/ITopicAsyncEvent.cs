/*
 * Contract for pushing a value, or an exception as the value, to a topic id.
 */
namespace Talrotro.Rtd.Framework
{
    public interface ITopicAsyncEvent
    {
        void OnDataTick(int topicId, object data);
    }
}
