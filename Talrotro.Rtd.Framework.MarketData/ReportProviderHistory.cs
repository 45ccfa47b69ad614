/*
 * Serves historical report requests. SendRequest normalises the function arguments, lets
 * HistoryDataProvider.ParseRequest choose an interday or an intraday-bar provider, and sends that
 * provider's request through MarketDataAdapter with metering attached. The receiver, the caller's
 * state and the provider travel with the request as its State array. ProcessReplyCallback recovers
 * them on the reply thread, checks the reply for errors and hands the receiver either an error or
 * report data built by the provider. The nested providers share option parsing, error mapping and
 * the chain of report-data wrappers, while each subclass supplies its own request, data-point
 * lookup, override handling and column selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.DataModel;
using Talrotro.OfficeTools.Function.Metadata;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;
using NLog;
using Talrotro.Util.Exception;
using System.Data;

namespace Talrotro.Rtd.Framework.MarketData
{
    public class ReportProviderHistory : IReportProvider
    {
        #region Constants

        /// <summary>
        /// Passed to StringListPacketAssembler, and also the bar size used when no
        /// AspectTimeBarSize option is given.
        /// </summary>
        private const int DEFAULT_BAR_SIZE = 1;
        /// <summary>
        /// Matches a header such as "{#3}" and captures its digits; used when re-assembling split
        /// arguments.
        /// </summary>
        private const string PACKET_HEADER = @"{#(\d+)}";
        /// <summary>
        /// Positional arguments that come before the named options: security at index 0, fields at
        /// 1, start date at 2 and end date at 3.
        /// </summary>
        private const int FIXED_ARGS_COUNT = 4;

        /// <summary>
        /// Inserted as the first request field when a date format with the NoDateNoHeading bit is
        /// chosen.
        /// </summary>
        private static readonly Field FIELD_PERIOD;
        /// <summary>
        /// Maps the mnemonics of the six supported bar fields to their aspects; an intraday request
        /// accepts only these fields.
        /// </summary>
        private static readonly Dictionary<string, AspectField> ASPECT_BY_MNEMONIC;

        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();
        private static readonly Regex PacketHeaderRegex = new Regex(PACKET_HEADER, RegexOptions.Compiled);

        private readonly IDataRequestMetering metering;

        #endregion

        /// <summary>
        /// Keys are taken from RequestParser.ParseField, so they match the mnemonics the parser
        /// gives user fields in DeriveAspectFields.
        /// </summary>
        static ReportProviderHistory()
        {
            FIELD_PERIOD = RequestParser.ParseField("CF_YEAR_PERIOD");
            ASPECT_BY_MNEMONIC = new Dictionary<string, AspectField>();
            ASPECT_BY_MNEMONIC.Add(RequestParser.ParseField("HIGH").Mnemonic, AspectField.AspectHigh);
            ASPECT_BY_MNEMONIC.Add(RequestParser.ParseField("LOW").Mnemonic, AspectField.AspectLow);
            ASPECT_BY_MNEMONIC.Add(RequestParser.ParseField("VOLUME").Mnemonic, AspectField.AspectVolume);
            ASPECT_BY_MNEMONIC.Add(RequestParser.ParseField("NUMBER_TICKS").Mnemonic, AspectField.AspectCount);
            ASPECT_BY_MNEMONIC.Add(RequestParser.ParseField("LAST_PRICE").Mnemonic, AspectField.AspectClose);
            ASPECT_BY_MNEMONIC.Add(RequestParser.ParseField("OPEN").Mnemonic, AspectField.AspectOpen);
        }

        public ReportProviderHistory(IDataRequestMetering metering)
        {
            this.metering = metering;
        }

        public Object SendRequest(IStringList funcArgs, IReportReceiver receiver, Object state)
        {
            // expect at least 4 parts
            funcArgs = new StringListSafe(funcArgs, FIXED_ARGS_COUNT);
            // re-assemble the parts into complete strings
            funcArgs = new StringListPacketAssembler(funcArgs, DEFAULT_BAR_SIZE, PacketHeaderRegex);

            // Bad dates, fields or parameters throw RtdException subclasses here, before anything
            // is sent.
            IHistoryDataProvider dataProvider = HistoryDataProvider.ParseRequest(funcArgs);

            // ProcessReplyCallback depends on this order: receiver at index 0, state at 1 and
            // provider at 2.
            Object[] stateCtx = new Object[] { receiver, state, dataProvider };
            IRequestBase req = dataProvider.GetRequest();

            // cast back to request object for auxilary data retrieval
            Request meterRequest = req.ToRequest();
            // metering
            meterRequest.SubscriptionMode = SubscriptionMode.ByRequest;
            // State and the reply handler are set before SendRequest, so a reply cannot arrive
            // before they are in place.
            req.State = stateCtx;
            req.ReplyEvent += new ReplyEventHandler(ProcessReplyCallback);

            metering.AddMeteringTail(req.ToRequest());
            Guid guid = MarketDataAdapter.SendRequest(req);
            LOGGER.Trace("Sent history request {0} for {1}", guid, meterRequest.Securities[0]);
            return guid;
        }

        public void CancelRequest(Object cookie)
        {
            // The cookie must be the Guid returned by SendRequest; a value of any other type fails
            // the cast.
            MarketDataAdapter.CancelRequest((Guid)cookie);
            LOGGER.Trace("Sent history request cancelation for {0}", cookie);
        }

        public void StartProvider()
        {
        }

        public void StopProvider()
        {
        }

        /// <summary>
        /// Runs on the reply thread; exceptions are logged, and on failure the receiver is sent an
        /// error.
        /// </summary>
        private void ProcessReplyCallback(Reply reply)
        {
            // Declared outside the try so the catch can still report to the receiver; if unpacking
            // fails before the receiver is read, it stays null and the error is only logged.
            IReportReceiver receiver = null;
            object state = null;
            try
            {
                LOGGER.Trace("Received history reply for {0}/{1}", reply.Request.RequestId, reply.Request.Securities[0]);
                object[] stateCtx = (object[])reply.Request.State;
                receiver = (IReportReceiver)stateCtx[0];
                state = stateCtx[1];
                IHistoryDataProvider dataProvider = (IHistoryDataProvider)stateCtx[2];

                RtdException error = CheckFieldErrors(reply, dataProvider);
                if (error != null)
                {
                    receiver.OnReportError(error, state);
                }
                else
                {
                    // The report is built from the table at index 1 of the reply's DataSet, and
                    // each provider then selects columns from it.
                    DataTable dataTable = reply.ToDataSet().Tables[1];
                    IReportData reportData = dataProvider.CreateReportData(dataTable);
                    receiver.OnReportData(reportData, state);
                }

            }
            catch (Exception ex)
            {
                LOGGER.ErrorException("unexpected exception in reply thread", ex);
                if (receiver != null)
                    receiver.OnReportError(new RtdException.NaUnknown(ex), state);
            }
        }

        /// <summary>
        /// Returns an error only when every field of the first security has an error other than
        /// NAHistory on its first data point and all those errors have the same message. Any field
        /// with data or NO_DATA, or errors that differ between fields, gives null so the data path
        /// runs. For example, fields A and B that both fail with the same message return that
        /// error, but a failing A with a good B returns null. A reply with no fields also returns
        /// null.
        /// </summary>
        private static RtdException CheckFieldErrors(Reply reply, IHistoryDataProvider dataProvider)
        {
            ReplyError replyError = reply.ReplyError;
            if (replyError != null)
            {
                return dataProvider.CreateReportError(replyError);
            }
            else
            {
                RtdException exception = null;

                // check errors in data returned
                SecurityDataItem securityData = reply.GetSecurityDataItems()[0];
                FieldsDataCollection fieldCollection = securityData.FieldsData;
                int fieldsCount = fieldCollection.Count;
                for (int i = 0; i < fieldsCount && replyError == null; ++i)
                {
                    DataPointsCollection[] dataPoints = dataProvider.GetDataPoints(fieldCollection[i]);

                    // 'NO_DATA' is not an error for this provider (caller' will handle it)
                    DataPoint dataPoint = dataPoints[0][0];
                    // Only the first point of the first collection is inspected for each field.
                    if (dataPoint.IsError && dataPoint.ReplyError.Code != AvailableErrorCode.NAHistory)
                    {
                        RtdException toThrow = dataProvider.CreateReportError(dataPoint.ReplyError);

                        if (exception == null)
                        {
                            exception = toThrow;
                        }
                        else
                        {
                            if (exception.Message != toThrow.Message)
                            {
                                return null;
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                return exception;
            }
        }

        #region helpers

        /// <summary>
        /// Intraday mode is chosen when BarType or AspectTimeBarSize is present, and their option
        /// indexes are returned so ParseOptions skips them. The defaults are Trade bars of size 1.
        /// Any of the five adjustment keys throws InvalidParameter whatever the other options are,
        /// because this check runs before the mode is known.
        /// </summary>
        private static bool DetectIntraday(
            KeyValue[] options,
            out BarType barType,
            out int aspectTimeBarSize,
            out List<int> barOptions
        )
        {
            bool intraday = false;

            barType = BarType.Trade;
            aspectTimeBarSize = DEFAULT_BAR_SIZE;

            barOptions = new List<int>();

            for (int i = 0; i < options.Length; ++i)
            {
                string key = options[i].Key;

                if (key == "BarType")
                {
                    intraday = true;
                    // Enum.Parse here is case-sensitive, so "Bid" parses while "bid" throws
                    // ArgumentException to the caller.
                    barType = (BarType)Enum.Parse(typeof(BarType), options[i].Value);
                    barOptions.Add(i);
                }
                else if (key == "AspectTimeBarSize")
                {
                    intraday = true;
                    // Non-numeric text throws FormatException; zero or a negative size is rejected
                    // later by IntradayBarProvider.
                    aspectTimeBarSize = Int32.Parse(options[i].Value);
                    barOptions.Add(i);
                }
                else if (key == "CapChg" || key == "CshAdjAbnormal" || key == "CshAdjNormal"
                          || key == "UseDPDF" || key == "CalendarCodes")
                {
                    // when adjusting intraday the Open reservoir is not created, which causes an 
                    // exception in HAPI.  We want to avoid the exception so we will disable these parameters
                    throw new RtdException.InvalidParameter(null);
                }
            }

            return intraday;
        }

        /// <summary>
        /// Returns one aspect per requested field in the same order, plus AspectTime last. For
        /// example, [OPEN, LAST_PRICE] gives [AspectOpen, AspectClose, AspectTime]. Any field
        /// outside the six mapped mnemonics throws InvalidField.
        /// </summary>
        private static AspectField[] DeriveAspectFields(Field[] fields)
        {
            AspectField[] aspectFields = new AspectField[fields.Length + 1];

            int fieldsCount = fields.Length;
            for (int i = 0; i < fieldsCount; ++i)
            {
                if (!ASPECT_BY_MNEMONIC.TryGetValue(fields[i].Mnemonic, out aspectFields[i]))
                {
                    throw new RtdException.InvalidField(null);
                }
            }

            aspectFields[fieldsCount] = AspectField.AspectTime;

            return aspectFields;
        }

        /// <summary>
        /// The bar type picks the single price field the bars are built from, and the aspect fields
        /// then choose which bar values are returned.
        /// </summary>
        private static Field MapBarTypeToField(BarType barType)
        {
            switch (barType)
            {
                case BarType.Trade:
                    return RequestParser.ParseField("LAST_PRICE");
                case BarType.Bid:
                    return RequestParser.ParseField("BEST_BID");
                case BarType.Ask:
                    return RequestParser.ParseField("BEST_ASK");
                default:
                    throw new ArgumentOutOfRangeException("barType");
            }
        }

        /// <summary>
        /// Turns parse failures into a StartDate error that names the bad argument; other exception
        /// types pass through unchanged.
        /// </summary>
        private static ExtendedDate ParseStartDate(string date)
        {
            try
            {
                ExtendedDate xdate = ExtendedDate.Parse(date);

                return xdate;
            }
            catch (System.FormatException e)
            {
                throw new RtdException.StartDate(e);
            }
            catch (ArgumentException e)
            {
                throw new RtdException.StartDate(e);
            }
        }

        /// <summary>
        /// Same as ParseStartDate, but failures are reported as an EndDate error.
        /// </summary>
        private static ExtendedDate ParseEndDate(string date)
        {
            try
            {
                return ExtendedDate.Parse(date);
            }
            catch (System.FormatException e)
            {
                throw new RtdException.EndDate(e);
            }
            catch (ArgumentException e)
            {
                throw new RtdException.EndDate(e);
            }
        }

        /// <summary>
        /// A range whose start and end both fall on today is reported as a bad start date; only the
        /// interday provider calls this.
        /// </summary>
        private static void CheckDates(ExtendedDate start, ExtendedDate end)
        {
            if (start.IsToday && end.IsToday)
            {
                throw new RtdException.StartDate(null);
            }
        }

        /// <summary>
        /// DateTime.Parse follows the current culture, so the same text can give different dates on
        /// machines with different settings.
        /// </summary>
        private static DateTime ParseStartDateTime(string s)
        {
            try
            {
                return DateTime.Parse(s);
            }
            catch (System.FormatException e)
            {
                throw new RtdException.StartDate(e);
            }
            catch (ArgumentException e)
            {
                throw new RtdException.StartDate(e);
            }
        }

        /// <summary>
        /// A blank or whitespace end means the request runs up to now; ParseRequest turns a null
        /// end into an empty string, so Trim always has a value.
        /// </summary>
        private static DateTime ParseEndDateTime(string s)
        {
            try
            {
                if (s.Trim() == string.Empty)
                {
                    return DateTime.Now;
                }
                return DateTime.Parse(s);
            }
            catch (FormatException e)
            {
                throw new RtdException.EndDate(e);
            }
            catch (ArgumentException e)
            {
                throw new RtdException.EndDate(e);
            }
        }

        /// <summary>
        /// Any failure while creating the currency, whatever its exception type, becomes
        /// InvalidParameter.
        /// </summary>
        private static Talrotro.Api.DataTypes.MetaData.Currency ParseCurrency(string value)
        {
            try
            {
                return new Talrotro.Api.DataTypes.MetaData.Currency(value, true);
            }
            catch (Exception e)
            {
                throw new RtdException.InvalidParameter(e);
            }
        }

        #endregion

        private enum BarType
        {
            Trade,
            Bid,
            Ask
        }

        /// <summary>
        /// Contract between the outer provider and one history mode: SendRequest uses GetRequest,
        /// CheckFieldErrors uses GetDataPoints and CreateReportError, and ProcessReplyCallback uses
        /// CreateReportData.
        /// </summary>
        interface IHistoryDataProvider
        {
            IRequestBase GetRequest();
            IReportData CreateReportData(DataTable dataTable);
            DataPointsCollection[] GetDataPoints(FieldDataItem fieldData);
            RtdException CreateReportError(ReplyError error);
        }

        // ********************************* HistoryDataProvider **********************************
        private abstract class HistoryDataProvider : IHistoryDataProvider
        {
            /// <summary>
            /// HandleDateColumns compares cell values with this display text to find missing
            /// periods.
            /// </summary>
            private static readonly string NOT_AVAILABLE_STRING = new ReplyError(AvailableErrorCode.NAHistory).DisplayName;

            // defaults
            private object nullValue = "#N/A N/A";

            // defaults
            private DateFormat dateFormat = DateFormat.DateInRow;
            /// <summary>
            /// Set by the InvertedLayout option; when true, CreateReportData wraps the report as
            /// its last step.
            /// </summary>
            private bool invertedLayout = false;

            /// <summary>
            /// Null means the ShowDates option was not given, and HandleDateColumns then decides
            /// from IsSingleDateRequest.
            /// </summary>
            private bool? showDates = null;

            /// <summary>
            /// The steps run in a fixed order: parse securities, fields and options, detect the
            /// mode, build the provider (which parses the dates), then apply the remaining options
            /// and the overrides. ParseOptions must come after construction because it writes into
            /// the request the provider created.
            /// </summary>
            public static IHistoryDataProvider ParseRequest(IStringList funcArgs)
            {
                // Named options start right after the four positional arguments.
                IStringList optionsList = new StringListSubset(funcArgs, FIXED_ARGS_COUNT);
                RequestParser parser = new RequestParser(false /* allowUnlimitedSecurities */, true /*allowUnlimitedFields*/);

                IKeyValueReader namedParamsReader = new KeyValueReaderTrim(new NamedParamsReader(optionsList));
                IOptionRecognizer optionRecognizer = new OptionRecognizerMetadata(new FunctionMetadataHistory());

                // Parse Request
                parser.Parse(funcArgs[0], funcArgs[1], namedParamsReader, optionRecognizer);
                Security security = parser.Securities[0];
                Field[] fields = parser.Fields;

                // Parse Options
                string startDate = CheckMissingArg(funcArgs[2], new RtdException.StartDate(null));
                // A missing end date becomes empty: the interday provider passes it to
                // ExtendedDate.Parse, and the intraday provider treats it as now.
                string endDate = funcArgs[3] ?? string.Empty;
                KeyValue[] options = parser.Options;

                BarType barType;
                int aspectTimeBarSize;
                List<int> barOptions;

                bool intraday = DetectIntraday(options, out barType, out aspectTimeBarSize, out barOptions);

                // Create Data Provider
                HistoryDataProvider dataProvider;

                if (intraday)
                {
                    dataProvider = new IntradayBarProvider(
                        parser, startDate, endDate, barType, aspectTimeBarSize);
                }
                else
                {
                    dataProvider = new InterdayProvider(parser, startDate, endDate);
                }

                dataProvider.ParseOptions(options, barOptions);

                dataProvider.ApplyOverrides(parser.Overrides);

                return dataProvider;
            }

            /// <summary>
            /// Throws the prepared exception only for null; an empty string goes on to date
            /// parsing.
            /// </summary>
            private static string CheckMissingArg(string arg, RtdException exception)
            {
                if (arg == null)
                {
                    throw exception;
                }
                return arg;
            }

            /// <summary>
            /// Wraps the table in a fixed order: column selection, date-column handling, null-value
            /// substitution, then optional inversion, which comes last so it sees the final
            /// columns.
            /// </summary>
            public IReportData CreateReportData(DataTable dataTable)
            {
                IReportData reportData = new ReportDataTable(dataTable);

                int[] selectedColumns = GetDataColumns(dataTable);
                reportData = new ReportDataSelectedColumns(reportData, selectedColumns);

                HandleDateColumns(ref reportData);

                reportData = new ReportDataNullValue(reportData, GetNullValue());

                // layout
                if (IsLayoutInverted())
                {
                    reportData = new ReportDataInverted(reportData);
                }
                return reportData;
            }

            /// <summary>
            /// NANA becomes NotAvailable carrying the configured null text, by default "#N/A N/A"
            /// or the text set by NonTradingDayValue; other codes are mapped by
            /// MarketDataException.Create.
            /// </summary>
            public RtdException CreateReportError(ReplyError error)
            {
                if (error.Code == AvailableErrorCode.NANA)
                {
                    return new RtdException.NotAvailable(GetNullValue().ToString());
                }

                return MarketDataException.Create(error);
            }

            /// <summary>
            /// Applies each option except the indexes DetectIntraday already used. Four values are
            /// kept as nullables so defaults can be filled in after the loop, and each is written
            /// to the request only if it ends up set. Bad boolean, enum or number text propagates
            /// as a parse exception.
            /// </summary>
            private void ParseOptions(KeyValue[] options, List<int> optionsToIgnore)
            {
                IRequestBase reqBase = GetRequest();

                Request request = reqBase.ToRequest();

                // metering
                request.SubscriptionMode = SubscriptionMode.ByRequest;

                Periodicity? periodicity = null;
                DisplayNonTradingDays? displayNonTradingDays = null;
                NonTradingDayValue? nonTradingDayValue = null;
                Boolean? displayAsYield = null;

                for (int i = 0, length = options.Length; i < length; ++i)
                {
                    // The skipped indexes are the BarType and AspectTimeBarSize entries already
                    // used to build an intraday provider.
                    if (optionsToIgnore.Contains((Int32)i)) continue;
                    string key = options[i].Key;
                    string value = options[i].Value;

                    switch (key)
                    {
                        case "ReverseChronological":
                            request.ReverseChronological = Boolean.Parse(value);
                            break;
                        case "Periodicity":
                            periodicity = (Periodicity)Enum.Parse(typeof(Periodicity), value);
                            break;
                        case "DisplayNonTradingDays":
                            displayNonTradingDays = (DisplayNonTradingDays)Enum.Parse(typeof(DisplayNonTradingDays), value);
                            break;
                        case "NonTradingDayValue":
                            // Text that is not a NonTradingDayValue name becomes the text shown
                            // for empty cells, together with ShowNoNumber: "-" shows a dash, and
                            // "{blank}" shows an empty string.
                            if (Enum.IsDefined(typeof(NonTradingDayValue), value))
                            {
                                nonTradingDayValue = (NonTradingDayValue)Enum.Parse(typeof(NonTradingDayValue), value);
                            }
                            else
                            {
                                nonTradingDayValue = NonTradingDayValue.ShowNoNumber;
                                nullValue = value == "{blank}" ? string.Empty : value;
                            }
                            break;
                        case "Currencies":
                            // Currencies accumulate, so repeating the option adds another
                            // currency.
                            request.Currencies.Add(ParseCurrency(value));
                            break;
                        case "QuoteGPA":
                            request.QuoteGPA = Boolean.Parse(value);
                            break;
                        case "MaxPoints":
                            // 0 == Unlimited rows
                            Int32 maxPoints = Int32.Parse(value);
                            // 0 leaves MaxPoints at the request's default.
                            if (maxPoints != 0)
                            {
                                request.MaxPoints = maxPoints;
                            }
                            break;
                        case "DisplayAsYield":
                            displayAsYield = Boolean.Parse(value);
                            break;

                        case "ShowDates":
                            showDates = Boolean.Parse(value);
                            break;

                        case "DateFormat":
                            ParseDateFormat(request, value);
                            break;

                        case "InvertedLayout":
                            invertedLayout = Boolean.Parse(value);
                            break;

                        default:
                            // Debug.Fail only runs in debug builds; in a release build an
                            // unrecognised key is ignored.
                            Debug.Fail("Missed Option: " + key);
                            break;
                    }
                }

                // Defaults run after the loop so they only fill values the user did not give; as a
                // result, displayAsYield is always set and always written to the request.
                SetDefaultQuoteType(ref displayAsYield);
                SetPeriodicityBasedDefaults(periodicity, ref displayNonTradingDays, ref nonTradingDayValue);

                if (displayAsYield != null)
                {
                    request.DisplayAsYield = displayAsYield.Value;
                }

                if (periodicity != null)
                {
                    request.Periodicity = periodicity.Value;
                }

                if (displayNonTradingDays != null)
                {
                    request.DisplayNonTradingDays = displayNonTradingDays.Value;
                }

                if (nonTradingDayValue != null)
                {
                    request.NonTradingDayValue = nonTradingDayValue.Value;
                }
            }

            /// <summary>
            /// For weekly, monthly and quarterly periodicities with no DisplayNonTradingDays given,
            /// sets Week and, if that is also unset, ShowNoNumber. For example,
            /// Periodicity=CalendarMonthly alone gives Week with ShowNoNumber. An explicit
            /// DisplayNonTradingDays leaves both values as they are, and other periodicities get no
            /// defaults.
            /// </summary>
            private void SetPeriodicityBasedDefaults(
                Periodicity? periodicity,
                ref DisplayNonTradingDays? displayNonTradingDays,
                ref NonTradingDayValue? nonTradingDayValue)
            {
                Periodicity[] periodicitiesFiltered = { Periodicity.ActualMonthly, Periodicity.ActualWeekly,
                                                        Periodicity.ActualQuaterly, Periodicity.CalendarMonthly, 
                                                        Periodicity.CalendarWeekly, Periodicity.CalendarQuaterly };

                if (periodicity != null && Array.Exists(periodicitiesFiltered, delegate(Periodicity other)
                    {
                        return periodicity.Value == other;
                    }))
                {
                    if (displayNonTradingDays == null)
                    {
                        displayNonTradingDays = DisplayNonTradingDays.Week;
                        if (nonTradingDayValue == null)
                        {
                            nonTradingDayValue = NonTradingDayValue.ShowNoNumber;
                        }
                    }
                }
            }

            private static void SetDefaultQuoteType(ref Boolean? displayAsYield)
            {
                // Set displayAsYield to true by default
                if (displayAsYield == null)
                {
                    displayAsYield = true;
                }
            }

            /// <summary>
            /// Inserts the period field only when the previous format lacked the NoDateNoHeading
            /// bit and the new one has it, so repeating such a format adds the field once.
            /// </summary>
            private void ParseDateFormat(Request requestOptions, string value)
            {
                DateFormat dateFormat = (DateFormat)Enum.Parse(typeof(DateFormat), value);

                if ((this.dateFormat & DateFormat.NoDateNoHeading) == 0 &&
                    (dateFormat & DateFormat.NoDateNoHeading) != 0)
                {
                    requestOptions.Fields.Insert(0, FIELD_PERIOD);
                }

                this.dateFormat = dateFormat;
            }

            #region hooks

            // overridable
            private object GetNullValue()
            {
                return nullValue;
            }

            // overridable
            private void HandleDateColumns(ref IReportData report)
            {
                // Uses exact equality with NoDateNoHeading, unlike the bit tests below; the
                // fallback is keyed on cells equal to the NAHistory text, with column arguments 1
                // and 0.
                if (dateFormat == DateFormat.NoDateNoHeading)
                {
                    report = new ReportDataColumnFallback(
                        report, data => NOT_AVAILABLE_STRING == (string)data, 1, 0);
                }

                // Unless ShowDates is given, dates are shown for every request except a
                // single-date one.
                bool showDates = this.showDates == null ? !IsSingleDateRequest() : (bool)this.showDates;

                int reportColumnSubsetStart;
                // Hidden dates drop the first column, or the first two when the format has the
                // NoDateNoHeading bit (the inserted period field). Shown dates keep column 0 only
                // for IsInternal formats and otherwise drop the first column. For example,
                // ShowDates=false with a NoDateNoHeading format starts the report at column 2.
                if (showDates == false)
                {
                    reportColumnSubsetStart = ((this.dateFormat & DateFormat.NoDateNoHeading) == 0) ? 1 : 2;
                }
                else
                {
                    reportColumnSubsetStart = ((this.dateFormat & DateFormat.IsInternal) != 0) ? 0 : 1;
                }

                if (reportColumnSubsetStart > 0)
                {
                    report = new ReportDataColumnSubset(report, reportColumnSubsetStart);
                }
            }

            private bool IsLayoutInverted()
            {
                return invertedLayout;
            }

            public abstract IRequestBase GetRequest();
            public abstract DataPointsCollection[] GetDataPoints(FieldDataItem fieldData);

            protected abstract void ApplyOverrides(OverrideFieldValue[] overrides);
            /// <summary>
            /// Decides the default for ShowDates.
            /// </summary>
            protected abstract bool IsSingleDateRequest();

            /// <summary>
            /// Returns the indexes of the table columns kept for the report, in display order.
            /// </summary>
            protected abstract int[] GetDataColumns(DataTable dataTable);
            #endregion
        }

        // ******************************** InterdayProvider **********************************

        private class InterdayProvider : HistoryDataProvider
        {
            private readonly RequestForHistory request = new RequestForHistory();

            /// <summary>
            /// Copies securities and fields from the parser, parses the dates as ExtendedDate and
            /// rejects a today-to-today range, so any failure throws before the request is sent.
            /// </summary>
            public InterdayProvider(RequestParser parser, string startDate, string endDate)
            {
                request.Securities.AddRange(parser.Securities);
                parser.AddFields(request.Fields);
                request.StartDate = ParseStartDate(startDate);
                request.EndDate = ParseEndDate(endDate);
                CheckDates(request.StartDate, request.EndDate);
            }

            public override IRequestBase GetRequest()
            {
                return request;
            }

            public override DataPointsCollection[] GetDataPoints(FieldDataItem fieldData)
            {
                // Interday replies have one data-point collection per field.
                return new DataPointsCollection[] { fieldData.DataPoints };
            }

            protected override void ApplyOverrides(OverrideFieldValue[] overrides)
            {
                if (overrides.Length > 0)
                {
                    request.OverrideFieldValues.AddRange(overrides);
                }
            }

            protected override bool IsSingleDateRequest()
            {
                return request.StartDate.Equals(request.EndDate);
            }

            /// <summary>
            /// Keeps every column except the first: a table with 4 columns gives [1, 2, 3].
            /// </summary>
            protected override int[] GetDataColumns(DataTable dataTable)
            {
                int sizeOfReport = dataTable.Columns.Count;
                int[] selectedColumns = new int[sizeOfReport - 1];

                for (int i = 0; i < selectedColumns.Length; ++i)
                {
                    selectedColumns[i] = i + 1;
                }
                return selectedColumns;
            }
        }

        // ******************************** IntradayBarProvider **********************************

        private class IntradayBarProvider : HistoryDataProvider
        {
            private RequestForIntradayBars request = new RequestForIntradayBars();

            /// <summary>
            /// The bar size must be positive. The request carries one price field chosen by the bar
            /// type, and the user's fields are sent only as aspects derived from them.
            /// </summary>
            public IntradayBarProvider(
                RequestParser parser,
                string startDate,
                string endDate,
                BarType barType,
                int aspectTimeBarSize)
            {
                if (aspectTimeBarSize <= 0)
                {
                    throw new RtdException.InvalidParameter(null);
                }

                request.Securities.AddRange(parser.Securities);
                request.Fields.Add(MapBarTypeToField(barType));
                request.AspectFields.AddRange(DeriveAspectFields(parser.Fields));

                request.StartDateTime = ParseStartDateTime(startDate);
                request.EndDateTime = ParseEndDateTime(endDate);
                request.AspectTimeBarSize = aspectTimeBarSize;
            }

            public override IRequestBase GetRequest()
            {
                return request;
            }

            /// <summary>
            /// Returns one collection per aspect, in reply order; the cast needs each reply item to
            /// be an AspectFieldDataItem.
            /// </summary>
            public override DataPointsCollection[] GetDataPoints(FieldDataItem fieldData)
            {
                AspectFieldDataItem aspectField = (AspectFieldDataItem)fieldData;
                AspectFieldsDataCollection fieldCollection = aspectField.AspectFieldItems;
                int fieldsCount = fieldCollection.Count;

                DataPointsCollection[] dataPoints = new DataPointsCollection[fieldsCount];
                for (int i = 0; i < fieldsCount; ++i)
                {
                    dataPoints[i] = fieldCollection[i].DataPoints;
                }

                return dataPoints;
            }

            /**
             * Not valid for intraday data, would cause an exception.
             * */
            protected override void ApplyOverrides(OverrideFieldValue[] overrides)
            {
                // Any override makes an intraday request throw InvalidParameter, even though
                // overrides are optional.
                if (overrides.Length > 0)
                {
                    throw new RtdException.InvalidParameter(null);
                }
            }

            protected override bool IsSingleDateRequest()
            {
                return request.StartDateTime == request.EndDateTime;
            }

            protected override int[] GetDataColumns(DataTable dataTable)
            {
                // return date/time columns in addition to selected data columns
                int columns = dataTable.Columns.Count;
                // Drops columns 0 and 1 and moves the last column to the front: a table with 6
                // columns gives [5, 2, 3, 4].
                int[] selectedColumns = new int[columns - 2];

                selectedColumns[0] = columns - 1;
                for (int i = 0; i < selectedColumns.Length - 1; ++i)
                {
                    selectedColumns[i + 1] = i + 2;
                }

                return selectedColumns;
            }
        }
    }
}
