/*
 * Contract for the component that maps topics to report requests. Subscribe builds a request from
 * an address, formula and arguments, and OnReportData renders replies through the given renderer
 * and topic event. GetRequests returns the requests for a refresh, and Disconnect drops a topic.
 */
using Talrotro.Rtd.Framework.Subscription;
using Talrotro.Util;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;
using EQSExcelFormula;

namespace Talrotro.Rtd.Framework
{
    public interface IReportTracker
    {
        IStringList GetDataRequestArguments(IStringList requestArguments);
        object Subscribe(int topicId, string reportKey, ExcelAddress address, ExcelFormula formula, IStringList requestArgs,
            out IReportDataRequest dataRequest);
        void OnReportData(IReportData data, IReportDataRequest dataRequest, ITopicAsyncEvent topicEvent, IReportRenderer reportRenderer);
        void Disconnect(int topicId);
        IReportDataRequest[] GetRequests(int[] topicIdList);
    }
}
