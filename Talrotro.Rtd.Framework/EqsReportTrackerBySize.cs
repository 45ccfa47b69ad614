/*
 * Tracks real-time spreadsheet subscriptions by topic id and lays out table-shaped results. The
 * size argument is matched by a regex built from the dimensions format string, removed from the
 * request arguments and kept as columns and rows. Subscribe stores one Report per topic.
 * OnReportData caches the incoming data under the report's RequestKey and ticks the first value to
 * the topic. Unless the subscription and the data are both 1x1, it also renders a table whose
 * first cell holds a formula rewritten to the new size. Disconnect drops the topic, and drops the
 * cached data only when no remaining topic has an equal RequestKey.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Talrotro.Util;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;

namespace Talrotro.Rtd.Framework
{
    public class EqsReportTrackerBySize : IReportTracker
    {
        public class Report
        {
            public readonly int TopicId;
            public readonly string ReportKey;
            public readonly ExcelAddress Address;
            public readonly ExcelFormula Formula;
            public IStringList DataRequestArgs;
            public int Columns;
            public int Rows;
            public readonly string RequestKey;
            public readonly string ScreenName;
            public readonly string groupName;

            public Report(int topicId, string screenName, string groupName, string reportKey, ExcelAddress address, ExcelFormula formula, IStringList requestArgs, int columns, int rows)
            {
                TopicId = topicId;
                ReportKey = reportKey;
                this.Address = address;
                this.Formula = formula;
                this.DataRequestArgs = requestArgs;
                this.Columns = columns;
                this.Rows = rows;
                this.ScreenName = screenName;
                this.groupName = groupName;
                // RequestKey joins the lower-cased screen name and third request argument, plus
                // the group name if it is not empty. Equals and GetHashCode use only this key, so
                // reports on different topics or cells with the same key compare equal.
                if(string.IsNullOrEmpty(groupName))
                    this.RequestKey = this.ScreenName.ToLower() +"|"+requestArgs[2].ToLower();
                else
                    this.RequestKey = this.ScreenName.ToLower() + "|" + requestArgs[2].ToLower() + "|" + groupName.ToLower();
            }

            public override bool Equals(object obj)
            {
                Report comparedItem = (Report)obj;
                return RequestKey.Equals(comparedItem.RequestKey);
            }

            public override int GetHashCode()
            {
                return RequestKey.GetHashCode();
            }
        }

        public class ReportDataRequest : IReportDataRequest
        {
            private readonly Report report;

            public ReportDataRequest(Report report)
            {
                this.report = report;
            }

            public Report Report
            {
                get { return report; }
            }

            public string ReportKey
            {
                get { return report.ReportKey; }
            }

            public int TopicId
            {
                get { return report.TopicId; }
            }

            public IStringList Args
            {
                get { return report.DataRequestArgs; }
            }
        }

        private readonly string _dimensionsFormatString;
        private readonly Regex _regexDimensions;

        private readonly Dictionary<int, Report> _reportByTopicId = new Dictionary<int, Report>();
        private readonly Dictionary<string, IReportData> _reportDataByRequestKey = new Dictionary<string, IReportData>();

        public EqsReportTrackerBySize(string dimensionsFormatString)
        {
            _dimensionsFormatString = dimensionsFormatString;
            // The format string serves as both a format and a regex pattern: placeholders {0} and
            // {1} become capture groups. For example, "{0}x{1}" becomes "(\d+)x(\d+)", with group
            // 1 read as columns and group 2 as rows. Any other text in it is read as regex syntax,
            // and matching ignores case.
            _regexDimensions = new Regex(string.Format(dimensionsFormatString, "(\\d+)", "(\\d+)"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        #region IReportTracker Members

        public IStringList GetDataRequestArguments(IStringList requestArguments)
        {
            // Without a size argument the request is treated as 1x1; only the arguments with the
            // size argument removed are returned.
            int columns = 1, rows = 1;
            CheckDimentions(ref requestArguments, ref columns, ref rows);
            return requestArguments;
        }

        public object Subscribe(int topicId, string reportKey, ExcelAddress address, ExcelFormula formula, IStringList requestArgs, out IReportDataRequest dataRequest)
        {
            int columns = 1, rows = 1;
            // Dimensions are stripped before the Report is built, so indexes 0, 1 and 2 below
            // refer to arguments after the size argument is removed.
            CheckDimentions(ref requestArgs, ref columns, ref rows);

            Report report = new Report(topicId, requestArgs[0], EqsDataController.GetGroupName(requestArgs[1]), reportKey, address, formula, requestArgs, columns, rows);

            _reportByTopicId[topicId] = report;

            dataRequest = new ReportDataRequest(report);
            // No initial value is returned; values arrive later through OnReportData.
            return null;
        }
        public void OnReportData(IReportData data, IReportDataRequest dataRequest, ITopicAsyncEvent topicEvent, IReportRenderer reportRenderer)
        {
            ReportDataRequest request = (ReportDataRequest) dataRequest;
            Report report = request.Report;
            // The data is cached before the topic check, so it is stored even when the topic is no
            // longer subscribed.
            _reportDataByRequestKey[report.RequestKey] = data;
            if (_reportByTopicId.ContainsKey(report.TopicId))
            {
                object firstValue = data[0, 0];
                const int layoutRow = 0, layoutColumn = 0;
                ExcelAddress origin = report.Address;
                topicEvent.OnDataTick(report.TopicId, firstValue);

                // When the subscribed size and the received data are both a single cell, the tick
                // alone updates the cell and no layout is sent.
                if (!SingleCellReportUpdate(report, data))
                {
                    // The formula placed in the first cell is rewritten to the received size, so a
                    // recalculation of that cell asks for the same shape.
                    ExcelFormula dataFormula = UpdatedFormula(report.ReportKey, report.Formula, data.Columns, data.Rows);
                    IReportData reportData = new ReportDataSubstitute(data, layoutColumn, layoutRow, dataFormula.ToString());
                    // Padding uses the size from the subscribed formula with empty strings as
                    // filler, so the layout spans the old footprint as well as the new data.
                    reportData = new ReportDataFillExtra(reportData, report.Columns, report.Rows, string.Empty);
                    // For data of 3 columns by 5 rows, the origin is expanded by 2 and 4, giving a
                    // 3x5 block for the table format.
                    ExcelAddress footPrint = report.Address.OffsetBy(layoutColumn, layoutRow)
                                                .ExpandBy(data.Columns - 1, data.Rows - 1);
                    reportRenderer.OnSuggestedFormat(footPrint, ReportDataFormat.Table);
                    reportRenderer.OnReportLayout(origin, new ReportLayoutAdaptor(reportData));
                }
            }
        }

        public IReportDataRequest[] GetRequests(params int[] topicIdList)
        {
            int numReports = topicIdList.Length;
            IReportDataRequest[] dataRequests = new IReportDataRequest[numReports];
            
            for (int index = 0; index < numReports; index++)
                dataRequests[index] = new ReportDataRequest(_reportByTopicId[topicIdList[index]]);
            return dataRequests;
        }

        public void Disconnect(int topicId)
        {
            if (_reportByTopicId.ContainsKey(topicId))
            {
                Report oldReport = _reportByTopicId[topicId];
                _reportByTopicId.Remove(topicId);
                // ContainsValue compares through Report.Equals, that is by RequestKey, so the
                // shared cached data survives while another topic uses the same key.
                if(!_reportByTopicId.ContainsValue(oldReport))
                    _reportDataByRequestKey.Remove(oldReport.RequestKey);
            }
        }

        private bool SingleCellReportUpdate(Report report, IReportData data)
        {
            return report.Columns == 1 && report.Rows == 1 && data.Columns == 1 && data.Rows == 1;
        }

        private ExcelFormula UpdatedFormula(string reportKey, ExcelFormula originalFormula, int columns, int rows)
        {
            // Only formulas whose name matches the report key, ignoring case, can be rewritten;
            // any other formula raises SyntaxNotSupported.
            if (string.Compare(reportKey, originalFormula.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
                throw new RtdException.SyntaxNotSupported();

            string dimensionsString = string.Format(_dimensionsFormatString, columns, rows);

            ExcelFormula result = originalFormula;
            bool dimensionsParamFound = false;
            for (int index = 0; index < result.Params.Length; index++)
            {
                Match match = _regexDimensions.Match(result.Params[index]);
                if (match.Success)
                {
                    // Only the first matching parameter is changed. With 1x1 it is removed; with
                    // 4x2, for example, it is replaced by the format string filled with 4 and 2.
                    if (columns == 1 && rows == 1)
                        result = result.RemoveParam(index);
                    else
                        result = result.ReplaceStringParam(index, dimensionsString);
                    
                    dimensionsParamFound = true;
                    break;
                }
            }


            // When the size is not 1x1 and no size parameter existed, one is appended at the end.
            if ((columns != 1 || rows != 1) && !dimensionsParamFound)
                result = result.AddStringParams(new[] { dimensionsString });

            // Starting after the first parameter, the first non-empty parameter that parses as a
            // boolean is replaced, and only that one. bool.TryParse ignores case, so "TRUE"
            // becomes "ScreenType=B" and "false" becomes "ScreenType=C".
            for (var index = 1; index < result.Params.Length; index++)
            {
                if (!string.IsNullOrEmpty(result.Params[index]))
                {
                    bool isFilter;
                    if (bool.TryParse(result.Params[index], out isFilter))
                    {
                        if (isFilter)
                            result = result.ReplaceStringParam(index, "ScreenType=B");
                        else
                            result = result.ReplaceStringParam(index, "ScreenType=C");
                        break;
                    }
                    
                }
            }

            return result;
        }

        #endregion

        private void CheckDimentions(ref IStringList requestArgs, ref int columns, ref int rows)
        {
            for (var index = 0; index < requestArgs.Count; index++)
            {
                Match match = _regexDimensions.Match(requestArgs[index]);
                if (match.Success)
                {
                    // The list is replaced by a view that leaves out the matched index. The new
                    // list reaches the caller through ref, and only the first match is used.
                    requestArgs = new StringListExclude(requestArgs, index);
                    // int.Parse throws OverflowException when a matched run of digits exceeds the
                    // range of int.
                    columns = int.Parse(match.Groups[1].Value);
                    rows = int.Parse(match.Groups[2].Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Renders the error data at the report's origin without a topic tick. The formula is reset
        /// to single-cell form, and the block is padded to the subscribed size.
        /// </summary>
        public void OnReportError(IReportRenderer reportRenderer, ReportDataRequest request, IReportData data)
        {
            var report = request.Report;
            ExcelAddress origin = report.Address;
            // Passing 1x1 clears any size argument and appends none, so the error formula returns
            // to the single-cell form.
            ExcelFormula dataFormula = UpdatedFormula(report.ReportKey, report.Formula, 1, 1);
            IReportData reportData = new ReportDataSubstitute(data, 0, 0, dataFormula.ToString());
            reportData = new ReportDataFillExtra(reportData, report.Columns, report.Rows,string.Empty);
            reportRenderer.OnReportLayout(origin, new ReportLayoutAdaptor(reportData));
        }

        /// <summary>
        /// Writes the caller's formula into the first cell and pads the data to cols by rows with
        /// empty strings. This lets a caller blank out an area of any size starting at
        /// firstCellAddress.
        /// </summary>
        public void ClearDirtyArea(IReportRenderer reportRenderer, IReportData data, int cols, int rows, string formula, ExcelAddress firstCellAddress)
        {
            IReportData reportData = new ReportDataSubstitute(data, 0, 0, formula);
            reportData = new ReportDataFillExtra(reportData, cols, rows, string.Empty);
            reportRenderer.OnReportLayout(firstCellAddress, new ReportLayoutAdaptor(reportData));
        }
    }
}
