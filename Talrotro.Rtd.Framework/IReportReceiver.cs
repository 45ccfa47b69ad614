/*
 * Callback contract through which a report provider returns data, or an RtdException, along with
 * the state it was given.
 */
using Talrotro.Util;
using Talrotro.Util.Report;

namespace Talrotro.Rtd.Framework
{
    public interface IReportReceiver
    {
        void OnReportData(IReportData data, object state);
        void OnReportError(RtdException error, object state);
    }
}
