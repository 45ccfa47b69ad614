/*
 * Topic event sink that is started with an update event, hands out its pending data and can be
 * stopped.
 */
namespace Talrotro.Rtd.Framework
{
    public interface ITopicDataReceiver : ITopicAsyncEvent
    {
        void StartReceiver(ITopicUpdateEvent updateEvent);
        ITopicDataIterator PopPendingData();
        void StopReceiver();
    }
}
