using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Talrotro.Util;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Tracks each report topic with the size its formula gives in a size argument (for example
    /// "cols=3;rows=10"). On data the formula's cell gets the top left value, and the table is laid
    /// out from that cell with the formula rewritten to the new size, cells that the last size
    /// covered and the new one doesn't being blanked.
    /// </summary>
    public class ReportTrackerBySize : IReportTracker
    {
        public class Report
        {
            public readonly int TopicId;
            public readonly string ReportKey;
            public readonly ExcelAddress Address;
            public readonly ExcelFormula Formula;
            public readonly IStringList DataRequestArgs;
            public readonly int Columns;
            public readonly int Rows;

            public Report(int topicId, string reportKey, ExcelAddress address, ExcelFormula formula, IStringList requestArgs, int columns, int rows)
            {
                TopicId = topicId;
                ReportKey = reportKey;
                Address = address;
                Formula = formula;
                DataRequestArgs = requestArgs;
                Columns = columns;
                Rows = rows;
            }
        }

        public class ReportDataRequest : IReportDataRequest
        {
            public readonly Report Report;

            public ReportDataRequest(Report report)
            {
                Report = report;
            }

            public string ReportKey
            {
                get { return Report.ReportKey; }
            }

            public int TopicId
            {
                get { return Report.TopicId; }
            }

            public IStringList Args
            {
                get { return Report.DataRequestArgs; }
            }
        }

        private readonly string _dimensionsFormatString;
        private readonly Regex _regexDimensions;
        private readonly Dictionary<int, Report> _reportByTopicId = new Dictionary<int, Report>();

        public ReportTrackerBySize(string dimensionsFormatString)
        {
            _dimensionsFormatString = dimensionsFormatString;
            _regexDimensions = new Regex(string.Format(dimensionsFormatString, "(\\d+)", "(\\d+)"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public IStringList GetDataRequestArguments(IStringList requestArguments)
        {
            int columns, rows;
            return WithoutDimensions(requestArguments, out columns, out rows);
        }

        public object Subscribe(int topicId, string reportKey, ExcelAddress address, ExcelFormula formula, IStringList requestArgs, out IReportDataRequest dataRequest)
        {
            int columns, rows;
            IStringList args = WithoutDimensions(requestArgs, out columns, out rows);
            Report report = new Report(topicId, reportKey, address, formula, args, columns, rows);
            lock (_reportByTopicId)
            {
                _reportByTopicId[topicId] = report;
            }
            dataRequest = new ReportDataRequest(report);
            return null;
        }

        public void OnReportData(IReportData data, IReportDataRequest dataRequest, ITopicAsyncEvent topicEvent, IReportRenderer reportRenderer)
        {
            Report report = ((ReportDataRequest)dataRequest).Report;
            lock (_reportByTopicId)
            {
                Report current;
                if (!_reportByTopicId.TryGetValue(report.TopicId, out current) || current != report)
                    return;
            }
            topicEvent.OnDataTick(report.TopicId, data[0, 0]);
            if (report.Columns == 1 && report.Rows == 1 && data.Columns == 1 && data.Rows == 1)
                return;

            ExcelFormula dataFormula = UpdatedFormula(report, data.Columns, data.Rows);
            IReportData reportData = new ReportDataSubstitute(data, 0, 0, dataFormula.ToString());
            reportData = new ReportDataFillExtra(reportData, report.Columns, report.Rows, string.Empty);
            reportRenderer.OnSuggestedFormat(report.Address.ExpandBy(data.Columns - 1, data.Rows - 1), ReportDataFormat.Table);
            reportRenderer.OnReportLayout(report.Address, new ReportLayoutAdaptor(reportData));
            lock (_reportByTopicId)
            {
                if (_reportByTopicId.ContainsKey(report.TopicId))
                    _reportByTopicId[report.TopicId] = new Report(report.TopicId, report.ReportKey, report.Address, dataFormula, report.DataRequestArgs, data.Columns, data.Rows);
            }
        }

        public void Disconnect(int topicId)
        {
            lock (_reportByTopicId)
            {
                _reportByTopicId.Remove(topicId);
            }
        }

        public IReportDataRequest[] GetRequests(int[] topicIdList)
        {
            List<IReportDataRequest> requests = new List<IReportDataRequest>();
            lock (_reportByTopicId)
            {
                foreach (int topicId in topicIdList)
                {
                    Report report;
                    if (_reportByTopicId.TryGetValue(topicId, out report))
                        requests.Add(new ReportDataRequest(report));
                }
            }
            return requests.ToArray();
        }

        /// <summary>
        /// The formula with the size argument set to the new size, removed for one cell, or added
        /// when it had none. Only a formula named as its report can be rewritten.
        /// </summary>
        private ExcelFormula UpdatedFormula(Report report, int columns, int rows)
        {
            if (string.Compare(report.ReportKey, report.Formula.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
                throw new RtdException.SyntaxNotSupported();

            string dimensions = string.Format(_dimensionsFormatString, columns, rows);
            string[] parameters = report.Formula.Params;
            for (int index = 0; index < parameters.Length; index++)
            {
                if (_regexDimensions.IsMatch(parameters[index]))
                {
                    return columns == 1 && rows == 1
                        ? report.Formula.RemoveParam(index)
                        : report.Formula.ReplaceStringParam(index, dimensions);
                }
            }
            return columns == 1 && rows == 1 ? report.Formula : report.Formula.AddStringParams(new[] { dimensions });
        }

        private IStringList WithoutDimensions(IStringList args, out int columns, out int rows)
        {
            columns = rows = 1;
            for (int index = 0; index < args.Count; index++)
            {
                Match match = args[index] == null ? Match.Empty : _regexDimensions.Match(args[index]);
                if (match.Success)
                {
                    columns = int.Parse(match.Groups[1].Value);
                    rows = int.Parse(match.Groups[2].Value);
                    return new StringListExclude(args, index);
                }
            }
            return args;
        }
    }
}
