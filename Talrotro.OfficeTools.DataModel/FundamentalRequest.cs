/*
 * Requests a fundamentals report for one security from the report web service and turns the reply
 * into grids that the caller reads cell by cell. Execute builds a ReportRequestV2 from its
 * arguments and sends it. When the reply carries a report, it picks ReportData. When it does not,
 * it picks ErrorData and makes a separate short-name lookup. In both cases it also builds a
 * TransparencyMarkerData over the same reply and keeps it in a field, so TransparencyMarker can
 * hand it out until the next Execute. The two report grids share one layout: two header rows, then
 * one or two label columns, then one data column per column heading.
 */
using System;
using Talrotro.OfficeTools.DataModel.ArdService3;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Util.Report;
using Periodicity = Talrotro.OfficeTools.DataModel.ArdService3.Periodicity;
using NLog;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Each Execute overwrites ard and transparencyMarkerData, so concurrent Execute calls on one
    /// instance share and overwrite this state.
    /// </summary>
    public class FundamentalRequest : IFundamentalRequest
    {
        /// <summary>
        /// Rows 0 and 1 of each report grid are headings. The indexers map grid row r to layout row
        /// r - 2 using a literal 2, so that offset and this constant must change together.
        /// </summary>
        private const int HEADER_ROWS = 2;
        /// <summary>
        /// Placeholder that the transparency marker grid returns for the header cells of its
        /// mnemonic column.
        /// </summary>
        private const String EMPTY = "EMPTY";
        ArdServiceV3SoapInterface ard;

        /// <summary>
        /// Holds the marker grid built by the latest Execute, for TransparencyMarker to return.
        /// </summary>
        IFundamentalTransparencyMarkerData transparencyMarkerData;

        /// <summary>
        /// Returns the reply header's error code, or 0 when none is specified. reportData and
        /// companyName are assigned in both branches, whether or not the reply holds a report.
        /// security and dateRange are dereferenced without null checks.
        /// </summary>
        public Int32 Execute(Security security,
                             TemplateLevelEnum templateLevel,
                             Int32 templateId,
                             DisplayOrderEnum displayOrder,
                             PeriodicityEnum periodicity,
                             String currency,
                             FilingStatusEnum filingStatus,
                             CalendarTypeEnum calendarType,
                             ConsolidationLevelEnum? consolidationLevel,
                             ExtendedDateRange dateRange,
                             out IReportData reportData,
                             out String companyName)
        {
            //Generate a unqiue correlation id.
            Guid rptUuid = Guid.NewGuid();
            String corrId = rptUuid.ToString();
            // Removing the dashes leaves the GUID as 32 hex digits, which become the request's
            // correlation id.
            corrId = corrId.Replace("-", "");

            // A new service proxy is taken from the factory on every call and kept in the ard
            // field.
            ard = ArdServiceFactory.Factory3();

            // Cleared before the request so that, if the service call below throws,
            // TransparencyMarker returns null rather than the previous report's marker.
            transparencyMarkerData = null;

            //Build request
            ClientReportRequestV2 clientReportRequest = new ClientReportRequestV2();

            ReportRequestV2 rptRequest = new ReportRequestV2();
            clientReportRequest.ReportRequestV2 = rptRequest;

            //set the correlationId
            rptRequest.CorrelationId = corrId;

            //set the security
            rptRequest.Security = security.DisplayName;

            //set the templateName
            rptRequest.TemplateName = "";     // Leave this out so Webservice uses template id

            //set the templateLevel
            rptRequest.TemplateLevel = templateLevel;

            //set the templateId
            rptRequest.TemplateId = templateId;

            //set the displayOrder
            rptRequest.DisplayOrder = displayOrder;

            //set the periodicity
            rptRequest.Periodicity = new Periodicity();
            // The periodicity value is wrapped in a Periodicity element rather than set directly.
            rptRequest.Periodicity.Value = periodicity;

            //set the currency
            if (currency != null)
            {
                rptRequest.Currency = currency;
            }
            else
            {
                rptRequest.Currency = "   ";    // Leave this out so Webservice uses default for Company
            }

            //set the FilingStatusMode
            rptRequest.FilingStatusMode = new FilingStatusMode();
            // Filing status mode is fixed to SingleColumn, so callers cannot ask for comparative
            // columns through this method.
            rptRequest.FilingStatusMode.Value = FilingStatusModeEnum.SingleColumn;

            //set the filingStatus
			rptRequest.FilingStatus = new FilingStatus();
            rptRequest.FilingStatus.Value = filingStatus;

            //set the calendarType
            rptRequest.CalendarTypeSpecified = true;
            // The Specified flag must be true, or XmlSerializer omits CalendarType from the
            // request.
            rptRequest.CalendarType = calendarType;

            //set the beginDate and endDate
            ExtendedDate begDate = dateRange.StartDate;
            ExtendedDate endDate = dateRange.EndDate;

            // Dates go to the service as the strings that ExtendedDate.ToString produces.
            rptRequest.BeginDate = begDate.ToString();
            rptRequest.EndDate = endDate.ToString();

            // With no consolidation level, the Specified flag stays false and XmlSerializer leaves
            // the element out of the request.
            rptRequest.ConsolidationLevelSpecified = consolidationLevel.HasValue;
            if (consolidationLevel.HasValue)
                rptRequest.ConsolidationLevel = consolidationLevel.Value;

            //make the request
            ClientReportReplyV2 clientReportReply = ard.GetReportDataV2(clientReportRequest);

            int colOffset;
            if (clientReportReply.Report != null)
            {
                // AsReportedData grids get one label column. Every other template level gets two,
                // a label and a mnemonic, so data starts at column 2.
                colOffset = (templateLevel == TemplateLevelEnum.AsReportedData ? 1 : 2);
                reportData = new ReportData(clientReportReply, colOffset);
                companyName = clientReportReply.Report.ReportLayout.CompanyName;

                // The marker grid is built in both branches. Without a report, it falls back to
                // placeholder cells.
                transparencyMarkerData =
                    new TransparencyMarkerData(clientReportReply, colOffset, templateId, filingStatus);
            }
            else
            {
                colOffset = (templateLevel == TemplateLevelEnum.AsReportedData ? 1 : 2);
                // Without a report, the caller gets a fixed 2 by 4 error grid stamped with the
                // local time, and the company name comes from a separate market data request.
                reportData = new ErrorData(clientReportReply, DateTime.Now);
                companyName = CompanyNameRequest(security);

                transparencyMarkerData =
                    new TransparencyMarkerData(clientReportReply, colOffset, templateId, filingStatus);
            }

            int retval = 0;
            // The error code is read whether or not a report came back, so a reply with data can
            // still return nonzero.
            if (clientReportReply.Header.ErrorCodeSpecified) retval = clientReportReply.Header.ErrorCode;
            return retval;
        }


        // Returns a dummy instance based on result of previous call to Execute.  No webservice call is made.
        public IFundamentalTransparencyMarkerData TransparencyMarker()
        {
            // Null before the first Execute, or when the last Execute threw before the reply
            // arrived.
            return transparencyMarkerData;
        }

        /// <summary>
        /// Asks for the SHORT_NAME field of the security in one synchronous request. Returns #N/A
        /// when the reply has an error; otherwise returns the first data point of the first field
        /// data item as text.
        /// </summary>
        private static String CompanyNameRequest(Security sec)
        {
            MarketDataAdapter.Startup();
            FieldTable fieldTable = MarketDataAdapter.FieldTable;

            //request the short name of the security
            Request request = new Request();
            request.Securities.Add(sec);
            Field shortNameField = fieldTable["SHORT_NAME"];
            request.Fields.Add(shortNameField);

            Reply reply = MarketDataAdapter.SynchronousRequest(request);
            if (reply.ReplyError != null)
            {
                return "#N/A";
            }
            else
            {
                SecurityDataItem securityDataItem = reply.GetSecurityDataItem(sec, shortNameField);
                // Only one field was requested, so index 0 is the SHORT_NAME data.
                FieldDataItem fieldDataItem = securityDataItem.FieldsData[0];
                DataPoint dataPoint = fieldDataItem.DataPoints[0];
                return dataPoint.ToString();
            }
        }

        /// <summary>
        /// Mirrors the report grid's shape but gives identifiers instead of values. The label
        /// column shows FieldId, the header rows show fiscal year and period, and data cells show
        /// templateId|column|row strings.
        /// </summary>
        class TransparencyMarkerData : IReportData,
            IFundamentalTransparencyMarkerData
        {
            private readonly ClientReportReplyV2 reportFromWebSvc;
            private readonly int colOffset;
            private readonly int templateId;
            private readonly FilingStatusEnum filingStatus;

            public TransparencyMarkerData(ClientReportReplyV2 reportReply, int colOffset, int templateId,
                FilingStatusEnum filingStatus)
            {
                reportFromWebSvc = reportReply;
                this.colOffset = colOffset;
                this.templateId = templateId;
                this.filingStatus = filingStatus;
            }

            /*
             * IAdapter interface for the Transparency Marker.
             */
            public IReportData Execute() { return this; }

            /*
             * IReportData interface for the Transparency Marker.
             */
            public int Columns
            {
                get
                {
                    if (reportFromWebSvc.Report != null)
                    {
                        return colOffset + reportFromWebSvc.Report.ReportLayout.ColumnHeadings.Length;
                    }
                    else
                    {
                        // Without a report, only the label columns are counted.
                        return colOffset;
                    }
                }
            }


            public int Rows
            {
                get
                {
                    if (reportFromWebSvc.Report != null)
                    {
                        return HEADER_ROWS + reportFromWebSvc.Report.ReportLayout.Rows.Length;
                    }
                    else
                    {
                        // With no report, the grid reports six rows, and every cell then reads as
                        // a placeholder string.
                        return 6;
                    }
                }
            }

            public object this[int column, int row]
            {
                get {
                    ReportLayout rptLayout = null;
                    if (reportFromWebSvc.Report != null)
                    {
                        rptLayout = reportFromWebSvc.Report.ReportLayout;
                    }
                    else
                    {
                        // For example, templateId 42, column 3 and row 5 give "42|3|5". With no
                        // report, every cell, labels included, takes this form.
                        return templateId + "|" + column + "|" + row;
                    }

                    //1st column contains row labels
                    if (column == 0)
                    {
                        switch (row)
                        {
                            case 0: return "Fiscal Year:";
                            case 1: return "Fiscal Period:";
                            default:
                                // From row 2 on, each row takes the field id of layout row row -
                                // 2, so grid row 2 shows the first field.
                                return rptLayout.Rows[row - 2].FieldId;
                        }
                    }

                    //if colOffset > 1, then 2nd column contains row labels, otherwise, this is data column below
                    if ((column == 1) && (colOffset > 1))
                    {
                        if (row < HEADER_ROWS)
                        {
                            // Header cells of the mnemonic column hold the EMPTY marker rather
                            // than a blank.
                            return EMPTY;
                        }
                        else
                        {
                            return rptLayout.Rows[row - 2].FieldMnemonic;
                        }
                    }

                    //data columns
                    //0 based column index for data columns
                    Int32 idx = column - colOffset;

                    //column headings are the first 2 rows
                    switch (row)
                    {
                        // With colOffset 2, column 2 maps to heading 0, so data columns follow the
                        // headings in order.
                        case 0: return rptLayout.ColumnHeadings[idx].FiscalYear;   //row 0 is fiscal year
                        case 1: return rptLayout.ColumnHeadings[idx].FiscalPeriod; //row 1 is fiscal period
                    }

                    //data rows
                    return templateId + "|" + column + "|" + row;
                }
            }
        }

        /// <summary>
        /// Reads cells from the reply's report layout. It is built only when Report is non-null,
        /// since Columns, Rows and the indexer dereference it without checking.
        /// </summary>
        class ReportData : IReportData
        {
            private readonly ClientReportReplyV2 reportFromWebSvc;
            private readonly Int32 colOffset;

            public ReportData(ClientReportReplyV2 reportReply, Int32 colOffset)
            {
                reportFromWebSvc = reportReply;
                this.colOffset = colOffset;
            }

            public Int32 Columns
            {
                get
                {
                    return colOffset + reportFromWebSvc.Report.ReportLayout.ColumnHeadings.Length;
                }
            }

            public Int32 Rows
            {
                get
                {
                    return HEADER_ROWS + reportFromWebSvc.Report.ReportLayout.Rows.Length;
                }
            }

            public Object this[Int32 column, Int32 row]
            {
                get
                {
                    ReportLayout rptLayout = reportFromWebSvc.Report.ReportLayout;

                    //1st column contains row labels
                    if (column == 0)
                    {
                        switch (row)
                        {
                            case 0: return "Date:";
                            case 1: return "Status:";
                            default:
                                // From row 2 on, each row is labelled with FieldLabel, where the
                                // marker grid uses FieldId.
                                return rptLayout.Rows[row - 2].FieldLabel;
                        }
                    }

                    //if colOffset > 1, then 2nd column contains row labels, otherwise, this is data column below
                    if ((column == 1) && (colOffset > 1))
                    {
                        if (row < HEADER_ROWS)
                        {
                            return "";
                        }
                        else
                        {
                            return rptLayout.Rows[row - 2].FieldMnemonic;
                        }
                    }

                    //data columns
                    //0 based column index for data columns
                    Int32 idx = column - colOffset;

                    //column headings are the first 2 rows
                    switch (row)
                    {
                        case 0: return rptLayout.ColumnHeadings[idx].Text; //row 0 is the date
                        case 1: //row 1 is the status
                            // The status row stays blank for headings without a filing status.
                            if (rptLayout.ColumnHeadings[idx].FilingStatusSpecified)
                                return rptLayout.ColumnHeadings[idx].FilingStatus.ToString();
                            else
                                return "";
                    }

                    //data rows
                    Int32 rowIdx = row - 2;
                    // For example, colOffset 1, column 3 and row 4 give idx 2 and rowIdx 2, the
                    // third cell of the third layout row. A layout row with no Cell array yields
                    // null in every data column.
                    return (rptLayout.Rows[rowIdx].Cell != null ? rptLayout.Rows[rowIdx].Cell[idx].Value : null);
                }
            }
        }

        /// <summary>
        /// A fixed grid of two columns and four rows, labels beside values, describing a reply
        /// without a report. Any cell outside that range reads as an empty string.
        /// </summary>
        class ErrorData : IReportData
        {
            private const Int32 NUM_COLUMNS = 2;
            private const Int32 NUM_ROWS = 4;

            private readonly ClientReportReplyV2 reportFromWebSvc;
            private readonly DateTime dateTime;

            public ErrorData(ClientReportReplyV2 reportReply, DateTime dateTime)
            {
                reportFromWebSvc = reportReply;
                this.dateTime = dateTime;
            }

            public Int32 Columns
            {
                get { return NUM_COLUMNS; }
            }

            public Int32 Rows
            {
                get { return NUM_ROWS; }
            }

            public Object this[Int32 column, Int32 row]
            {
                get
                {
                    switch (column)
                    {
                        case 0: //Labels
                            switch (row)
                            {
                                case 0: return "Error Information:";
                                case 1: return "Date and Time:";
                                case 2: return "Id:";
                                case 3: return "Message:";
                                default: return "";
                            }

                        case 1: //Values
                            switch (row)
                            {
                                case 0: return "";
                                case 1: return dateTime;
                                // Gives the header's error code, or 0 when the header specifies
                                // none.
                                case 2: return (reportFromWebSvc.Header.ErrorCodeSpecified ? reportFromWebSvc.Header.ErrorCode : 0);
                                case 3: return reportFromWebSvc.Header.Message;
                                default: return "";
                            }
                    }

                    return "";
                }
            }
        }
    }
}
