/*
 * Report provider that builds an EQS formula from the tracked report's topic id, screen name and
 * group. It then sends a separate metering request through MarketDataAdapter and returns that
 * request's Guid as the cookie. Replies arrive through the formula's OnRequestReady event and are
 * passed, under a lock, to the EqsDataController saved by the latest SendRequest. The receiver and
 * state must be an EqsDataController and an EqsReportTrackerBySize.ReportDataRequest, because both
 * are cast directly.
 */
using System;
using Talrotro.Api;
using EQSExcelFormula;
using NLog;
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework.MarketData
{
    public class ReportProviderEqs : IReportProvider
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds only the receiver from the most recent SendRequest, and every formula reply is
        /// delivered to that receiver.
        /// </summary>
        private EqsDataController _reciver;
        private readonly IDataRequestMetering _metering;
        private Object _locker = new Object();

        public ReportProviderEqs(IDataRequestMetering metering)
        {
            _metering = metering;
        }

        public object SendRequest(IStringList funcArgs, IReportReceiver receiver, object state)
        {
            _reciver = (EqsDataController)receiver;

            EqsReportTrackerBySize.ReportDataRequest dataState = (EqsReportTrackerBySize.ReportDataRequest)state;
            var formula = new ExcelFormulas();
            formula.OnRequestReady += formula_OnRequestReady;
            bool isScreenNameFormulaRebuild;
            // funcArgs[2] is the rebuild flag, and text that does not parse as a boolean gives
            // false: "TRUE" parses to true, while "yes" takes the else branch.
            if (bool.TryParse(funcArgs[2], out isScreenNameFormulaRebuild))
            {
                formula.EQS(
                    dataState.Report.TopicId,
                    dataState.Report.ScreenName,
                    dataState.Report.groupName,
                    Convert.ToBoolean(funcArgs[2]),
                    funcArgs[3],
                    funcArgs[4],
                    dataState);
            }
            else
            {
                formula.EQS(
                    dataState.Report.TopicId,
                    dataState.Report.ScreenName,
                    dataState.Report.groupName,
                    false,
                    funcArgs[3],
                    funcArgs[4],
                    dataState);
            }
            // The returned cookie is the metering request's Guid, not anything from the formula,
            // and CancelRequest ignores it.
            Guid requestId = MarketDataAdapter.SendRequest(CreateMeteringRequest());
            LOGGER.Trace("Sent EQS request for screen name {0} with cookie {1}", dataState.Report.ScreenName, requestId);
            return requestId;
        }

        public void CancelRequest(Object cookie)
        {
        }

        public void StartProvider()
        {
        }

        public void StopProvider()
        {
        }

        private Request CreateMeteringRequest()
        {
            Request meteringRequest = new Request();
            _metering.AddMeteringTail(meteringRequest.ToRequest());

            // IsReportingRequest is set through reflection on the non-public instance property; if
            // GetProperty finds no such property it returns null, and the next line then throws.
            var propertyInfo = meteringRequest.GetType().GetProperty("IsReportingRequest",
                                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            propertyInfo.SetValue(meteringRequest, true, null); //  custom defined setter property so that PSD does not receive an additional empty request.
            return meteringRequest;
        }

        private void formula_OnRequestReady(object sender, EventArgs e)
        {
            // The lock keeps ResponseHandler from being entered by two formula replies at once.
            lock (_locker)
            {
                var formula = ((ExcelFormulas)sender);
                LOGGER.Trace("Received EQS reply for formula {0} with topic id {1}", formula.Formula, formula.TopicId);
                _reciver.ResponseHandler(((ExcelFormulas)sender));
            }
        }
    }
}
