using System;
using System.Data;
using System.Globalization;
using NLog;
using Talrotro.Api;
using Talrotro.Util.Collections;
using Talrotro.Util.Exception;
using Talrotro.Util.Report;

namespace Talrotro.Rtd.Framework.MarketData
{
    /// <summary>
    /// The bulk data report: arguments 0 the security, 1 the bulk field, then "Field=Value"
    /// overrides. The reply's table of the field, without its security column, is the report;
    /// values are written with the provider's culture.
    /// </summary>
    public class ReportProviderDataset : IReportProvider
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private readonly CultureInfo _culture;
        private readonly IDataRequestMetering _metering;

        public ReportProviderDataset(CultureInfo culture, IDataRequestMetering metering)
        {
            _culture = culture;
            _metering = metering;
        }

        public object SendRequest(IStringList funcArgs, IReportReceiver receiver, object state)
        {
            Request request = RequestParser.ParseDataRequest(funcArgs);
            request.SubscriptionMode = SubscriptionMode.ByRequest;
            request.State = new object[] { receiver, state };
            request.ReplyEvent += OnReply;
            _metering.AddMeteringTail(request);
            return MarketDataAdapter.SendRequest(request);
        }

        public void CancelRequest(object cookie)
        {
            MarketDataAdapter.CancelRequest((Guid)cookie);
        }

        public void StartProvider()
        {
        }

        public void StopProvider()
        {
        }

        private void OnReply(Reply reply)
        {
            object[] context = (object[])reply.Request.State;
            IReportReceiver receiver = (IReportReceiver)context[0];
            try
            {
                if (reply.ReplyError != null)
                {
                    receiver.OnReportError(MarketDataException.Create(reply.ReplyError), context[1]);
                    return;
                }
                DataSet dataSet = reply.ToDataSet();
                if (dataSet.Tables.Count < 2)
                {
                    receiver.OnReportError(new RtdException.NotAvailable("#N/A N/A"), context[1]);
                    return;
                }
                IReportData data = new ReportDataColumnSubset(new ReportDataTable(dataSet.Tables[1]), 1);
                object[,] values = new object[data.Rows, data.Columns];
                for (int row = 0; row < data.Rows; row++)
                    for (int column = 0; column < data.Columns; column++)
                        values[row, column] = data[column, row] is IFormattable && !(data[column, row] is double)
                            ? ((IFormattable)data[column, row]).ToString(null, _culture)
                            : data[column, row];
                receiver.OnReportData(new ReportDataAdaptor(values), context[1]);
            }
            catch (Exception ex)
            {
                LOGGER.ErrorException("bulk data reply failed", ex);
                receiver.OnReportError(new RtdException.NaUnknown(ex), context[1]);
            }
        }
    }
}
