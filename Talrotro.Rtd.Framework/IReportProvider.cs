/*
 * Contract for a report backend: start, stop, send a request with a receiver and state, and cancel
 * by cookie.
 */
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework
{
    public interface IReportProvider
    {
        void StartProvider();
        void StopProvider();

        object SendRequest(IStringList funcArgs, IReportReceiver receiver, object state);
        void CancelRequest(object cookie);
    }
}
