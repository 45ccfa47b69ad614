/*
 * Contract with a single notification method, passed to ITopicDataReceiver.StartReceiver.
 */
namespace Talrotro.Rtd.Framework
{
    public interface ITopicUpdateEvent
    {
        void UpdateNotify();
    }
}
