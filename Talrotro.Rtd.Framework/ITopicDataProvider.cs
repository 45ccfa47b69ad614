/*
 * Lifecycle contract for a topic source: start with an event sink, then subscribe, refresh,
 * disconnect and stop; EqsDataController implements it.
 */
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework
{
    public interface ITopicDataProvider
    {
        void StartProvider(ITopicAsyncEvent topicEvent);
        object Subscribe(int topicId, IStringList args, bool keepExistingValue);
        void Refresh(params int[] topicIdList);
        void Disconnect(int topicId);
        void StopProvider();
    }
}
