using System.Threading;
using Talrotro.Rtd.Framework;

namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// Provide a wrapper around an EventWaitHandle, calling UpdateNotify will set the wrapped event.
    /// </summary>
    public class IpcEventRtdUpdateEvent : ITopicUpdateEvent
    {
        /// <summary>
        /// The event is shared with the consumer process; this class never closes it.
        /// </summary>
        private readonly EventWaitHandle updateEvent;

        public IpcEventRtdUpdateEvent(EventWaitHandle updateEvent)
        {
            this.updateEvent = updateEvent;
        }

        #region ITopicUpdateEvent Members

        /// <summary>
        /// Setting an already set event has no further effect, so repeated notifications collapse
        /// into one.
        /// </summary>
        public void UpdateNotify()
        {
            updateEvent.Set();
        }

        #endregion
    }
}
