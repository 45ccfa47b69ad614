/*
 * Bridges spreadsheet topic subscriptions to EQS screen queries and routes the replies back into
 * cells. Subscribe reads the screen name, group, source flag, formula, result range and address
 * from the topic arguments and registers the topic with the report tracker. Unless it can return a
 * cached result of matching size, it clears the old result area and sends the request through the
 * provider installed for "beqs". Replies come in through ResponseHandler, which turns failure
 * flags into error ticks, or caches the data and hands it to OnReportData, whose rendering runs on
 * the reply queue. These paths share the outstanding request table, the per-key result cache and
 * the accepted topic list, and OnReportData drops data until StartProvider has set the topic
 * event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Talrotro.Util;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;
using Talrotro.Util.Threading;
using NLog;
using System.Text.RegularExpressions;
using EQSExcelFormula;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// This class provides basic method of subscription management.
    /// It actually receives data request command from controller, and passes
    /// the result data and exception back.
    /// The only real service it provides is to manage topics
    /// (func arguments) subscriptions.
    /// 
    /// If you need to add additional service, such as security subscription, you
    /// need to either implement a new/different TopicDataProvider, or inherit the
    /// framework of <see cref="EqsDataController"/>.
    /// </summary>
    public class EqsDataController : ITopicDataProvider, IReportReceiver
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();
        #region RTD Framework operations

        /// <summary>
        /// Cached result for one screen key: the raw cell block plus its column and row counts. An
        /// entry built with null data and zero counts marks a key that has been requested but holds
        /// no usable result.
        /// </summary>
        private class EQSResultsData
        {
            private object[,] _rawData;
            private int _numberOfColumns;
            private int _numberOfRows;

            public EQSResultsData(object[,] rawData, int cols, int rows)            
            {
                _rawData = rawData;
                _numberOfColumns = cols;
                _numberOfRows = rows;
            }

            public object[,] RawData
            {
                get { return _rawData; }
            }

            public int NumberOfColumns
            {
                get { return _numberOfColumns; }
            }

            public int NumberOfRows
            {
                get { return _numberOfRows; }
            }
        }

        /// <summary>
        /// Start the data provider. The implementation must start
        /// to be ready to sending data to the provided topic event.
        /// </summary>
        /// <param name="topicEvent"></param>
        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
            // Providers start first, and the topic event and reply queue are set last, all under
            // the lock; only providers installed before this call are started.
            lock (_dataReceiverLock)
            {
                foreach (var report in _reportTypeRegistry.Values)
                {
                    report.Provider.StartProvider();
                }
                _topicEvent = topicEvent;
                _replyQueue.Start();
            }
        }

        /// <summary>
        /// Subscribe to a new topic. A topic is a object definition.
        /// It is up to the implementation how to turn a topic into
        /// a proper object.
        /// The newly subscribed topic must return its current available
        /// data.
        /// </summary>
        /// <param name="topicId"></param>
        /// <param name="args"></param>
        /// <param name="keepExistingValue">true if the controller metering is on
        /// and value caching is used</param>
        /// <returns></returns>
        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            // Every subscription goes through the "beqs" report, so a provider must be installed
            // under that key, or the dictionary lookups in UpdateOnOpen and Provider throw.
            string report = "beqs";

            // Argument positions: 0 is the screen name, 1 the group option, 2 the source flag
            // (later parsed with Convert.ToBoolean), 3 the formula, 4 the result range and 5 the
            // cell address.
            string screenName = args[0];
            string groupName = GetGroupName(args[1]);
            string isTalrotro = args[2];
            string formulaString = args[3];
            string addressString = args[5];
            string resultRange = args[4];

            // Keys are lower-cased so that lookups ignore case; for example, screen "Growth",
            // source "True" and argument "group=Tech" give the key "growth|true|tech".
            string key;
            if (string.IsNullOrEmpty(groupName)) //Without a group, the key is made of the screen name and the source only
            {
                key = screenName.ToLower() + "|" + isTalrotro.ToLower();
            }
            else
            {
                key = screenName.ToLower() + "|" + isTalrotro.ToLower() + "|" + groupName.ToLower();
            }

            IStringList customArgs = new StringListSubset(args, 0); //prepare the beqs parameters

            //on save&open
            bool isValidateMode = (addressString == _validateOnlyFlag);

            // When the address argument equals the validate-only flag, the topic is only tracked
            // and the pending indicator is returned; nothing is sent to the backend.
            if (isValidateMode)
            {
                _internalTopicList.Add(topicId);
                return _requestIndicator;
            }

            if (keepExistingValue) //auto calculate field off and not on open so dont refresh
            {
                // With keepExistingValue set and the report's update-on-open setting off, no
                // request is sent; LoadSavedFormula only rebuilds the bookkeeping for the saved
                // result.
                if(!UpdateOnOpen(report))
                {
                    return LoadSavedFormula(topicId, screenName, isTalrotro, addressString, formulaString, resultRange, customArgs);
                }
            }

            ExcelAddress address = new ExcelAddress(addressString);
            ExcelFormula formula = new ExcelFormula(formulaString);

            IReportDataRequest dataRequest;
            // If the tracker yields no dataRequest, nothing is sent below; a null result means no
            // value is ready yet, so the pending indicator is returned instead.
            object subscriptionResult = _reportTracker.Subscribe(topicId, report, address, formula, customArgs, out dataRequest);
            _internalTopicList.Add(topicId);

            if (subscriptionResult == null)
            {
                subscriptionResult = _requestIndicator;
            }

            if (dataRequest != null)
            {
                // The cast requires the tracker to produce
                // EqsReportTrackerBySize.ReportDataRequest objects; any other type throws
                // InvalidCastException.
                var eqsDataRequest = (EqsReportTrackerBySize.ReportDataRequest)dataRequest;
                // A known key means this screen was requested before, so a cached result may be
                // reused instead of querying again.
                if (_keyAddressMapper.ContainsKey(key))
                {
                    //If refresh is called after you paste the formula and refresh is disable you dont want to refresh with the functionArgs the results
                    if (resultRange.ToLower().StartsWith(COLS_REGION))
                    {
                        // A zero-column range resends only while the key still maps to an entry; a
                        // null entry yields the invalid screen name text.
                        if (resultRange.ToLower().StartsWith(ZERO_COLS_REGION))
                        {
                            if (!(_keyAddressMapper[key] == null))
                            {
                                SendRequest(eqsDataRequest, Convert.ToBoolean(isTalrotro));
                            }
                            else return INVALID_SCREEN_NAME;
                        }
                        else
                        {
                            // A cache hit needs matching columns and one row fewer than the range,
                            // because the stored block holds one row less than the range's row
                            // count. For "cols=3;rows=11", a cached entry of 3 columns and 10 rows
                            // is reused: its top-left cell is returned, or "Ticker" if that cell
                            // or the block is empty.
                            ScreenDimension dimensions = GetScreenDimension(resultRange);
                            if ((_keyAddressMapper[key].NumberOfColumns == dimensions.Columns) && (_keyAddressMapper[key].NumberOfRows == dimensions.Rows - 1))
                            {
                                if (_keyAddressMapper[key].RawData != null)
                                {
                                    if (_keyAddressMapper[key].RawData[0, 0] != null)
                                    {
                                        return _keyAddressMapper[key].RawData[0, 0];                                        
                                    }
                                    else
                                    {
                                        return TICKER;
                                    }
                                }
                                else
                                {
                                    return TICKER;
                                }
                            }
                            // The size has changed, so the previously rendered area is cleared
                            // with a one-cell placeholder before the new request is sent.
                            var tracker = (EqsReportTrackerBySize)_reportTracker;
                            var rawData = new object[1, 1];
                            tracker.ClearDirtyArea(_reportRenderer, new ReportDataAdaptor(rawData),
                                                   dimensions.Columns, dimensions.Rows,
                                                   eqsDataRequest.Report.Formula.ToString(), eqsDataRequest.Report.Address);
                            SendRequest(eqsDataRequest, Convert.ToBoolean(isTalrotro));
                        }
                    }
                    else
                    {
                        SendRequest(eqsDataRequest, Convert.ToBoolean(isTalrotro));
                    }
                }
                else
                {
                    // First request for this key: the dirty area is cleared only when the
                    // formula's last parameter carries a cols= range.
                    if (HasResultRange(eqsDataRequest.Report.Formula))
                    {
                        ScreenDimension dimensions = GetScreenDimension(resultRange);
                        var tracker = (EqsReportTrackerBySize)_reportTracker;
                        var rawData = new object[1, 1];
                        tracker.ClearDirtyArea(_reportRenderer, new ReportDataAdaptor(rawData),
                                               dimensions.Columns, dimensions.Rows,
                                               eqsDataRequest.Report.Formula.ToString(), eqsDataRequest.Report.Address);
                    }
                    // The request is sent whether or not the area was cleared.
                    SendRequest(eqsDataRequest, Convert.ToBoolean(isTalrotro));
                }
            }
            // Returns the tracker's value, or the pending indicator if it had none; cache hits and
            // error texts have returned earlier.
            return subscriptionResult;
        }

       

        /// <summary>
        /// Bookkeeping for one sent or restored request, keyed by the lower-cased screen name and
        /// source flag; the group is not part of this key. Equals and GetHashCode compare only that
        /// key, so Dictionary.ContainsValue treats two requests for the same screen and source as
        /// equal whatever their topic ids.
        /// </summary>
        public class RTDRequestData
        {
            private int _topicId = -1;
            private string _screenName = string.Empty;
            private bool _isTalrotro = false;
            private string _formula = string.Empty;
            private string _excelAddress = string.Empty;
            private object[,] _rawData = null;
            private int _cols = 0;
            private int _rows = 0;
            private string _key = string.Empty;

            public RTDRequestData(int topicId, string screenName, bool isTalrotro, string formula, string excelAdress)
            {
                _topicId = topicId;
                _screenName = screenName;
                _isTalrotro = isTalrotro;
                _formula = formula;
                _excelAddress = excelAdress;
                // For example, screen "Growth" with source true gives "growth|true".
                _key = _screenName.ToLower() + "|" + _isTalrotro.ToString().ToLower();
            }
            public int TopicId
            {
                get { return _topicId; }
                set { _topicId = value; }
            }

            public int Cols
            {
                get { return _cols; }
                set { _cols = value; }
            }
            public int Rows
            {
                get { return _rows; }
                set { _rows = value; }
            }
            public string ScreenName
            {
                get { return _screenName; }
                set { _screenName = value; }
            }
            public bool IsTalrotro
            {
                get { return _isTalrotro; }
                set { _isTalrotro = value; }
            }
            public string Formula
            {
                get { return _formula; }
                set { _formula = value; }
            }
            public string ExcelAddress
            {
                get { return _excelAddress; }
                set { _excelAddress = value; }
            }
            public string Key
            {
                get { return _key; }
                set { _key = value; }
            }

            public object[,] RawData
            {
                get { return _rawData; }
                // Setting a non-null block also updates Cols and Rows from its lengths, with
                // dimension 0 being rows; setting null keeps the previous counts.
                set 
                { 
                    _rawData = value;
                    if (_rawData != null)
                    {
                        _cols = _rawData.GetLength(1);
                        _rows = _rawData.GetLength(0);
                    }
                }
            }

            public override bool Equals(object obj)
            {
                RTDRequestData p = (RTDRequestData)obj;
                return _key.Equals(p.Key);
            }

            public override int GetHashCode()
            {
                return _key.GetHashCode();
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so callers see and can change the controller's own
        /// table without taking its lock.
        /// </summary>
        public Dictionary<int, RTDRequestData> OutstandingRequests
        {
            get {return _outstandingRequests;}
        }

        /// <summary>
        /// Counts parsed from a "cols=N;rows=M" result range; both are zero when the text does not
        /// match.
        /// </summary>
        private struct ScreenDimension
        {
            public int Columns;
            public int Rows;
        }
        
        /// <summary>
        /// Marks one column of the result block as string formatted. dateColumn is an offset from
        /// the block's first column, so 0 formats the first column and 2 the third, over the
        /// block's rows Row through Row2.
        /// </summary>
        private void FormatDateColumns(ExcelAddress formatingAddress, int dateColumn)
        {
            ExcelAddress dateStringAddress = new ExcelAddress(formatingAddress.Book, formatingAddress.Sheet, ExcelAddress.ColNumToDisplay(formatingAddress.ColumnNum + dateColumn), formatingAddress.Row, ExcelAddress.ColNumToDisplay(formatingAddress.ColumnNum + dateColumn), formatingAddress.Row2);
            _reportRenderer.OnSuggestedFormat(dateStringAddress, ReportDataFormat.StringFormat);
        }

        /// <summary>
        /// Drops the topic from both the outstanding table and the accepted topic list, but only if
        /// an outstanding request exists for it.
        /// </summary>
        private void CancelRequest(int topicId)
        {
            RTDRequestData outstandingRequest;
            if (_outstandingRequests.TryGetValue(topicId, out outstandingRequest))
            {
                _outstandingRequests.Remove(topicId);
                _internalTopicList.Remove(topicId);
            }
        }
        /// <summary>
        /// Restores bookkeeping for a saved formula without querying the backend: it registers the
        /// topic with the tracker, records the request and seeds the cache so that a later
        /// Subscribe of the same size can hit it. It returns the invalid screen name text for a
        /// zero-column range, null for any other cols= range, and an empty string when the range
        /// has no cols= prefix; in that last case nothing is recorded beyond the tracker
        /// subscription.
        /// </summary>
        private string LoadSavedFormula(int topicId, string screenName,  string isTalrotro, string addressString, string formulaString, string resultRange, IStringList requestArgs)
        {
            string key = screenName.ToLower() + "|" + isTalrotro.ToLower();
            var dimensions = GetScreenDimension(resultRange);
            RTDRequestData requestData = new RTDRequestData(topicId, screenName, Convert.ToBoolean(isTalrotro), formulaString, addressString);
            requestData.Cols = dimensions.Columns;
            requestData.Rows = dimensions.Rows;

            IReportDataRequest dataRequest;
            // The tracker's result and dataRequest are not used here; the call only registers the
            // topic.
            object subscriptionResult = _reportTracker.Subscribe(topicId, "beqs", new ExcelAddress(addressString), new ExcelFormula(formulaString), requestArgs , out dataRequest);
            if (resultRange.ToLower().StartsWith(COLS_REGION))
            {
                if (resultRange.ToLower().StartsWith(ZERO_COLS_REGION))
                {
                    // ContainsValue compares by screen key, so a second topic for the same screen
                    // and source is not recorded.
                    if (!_outstandingRequests.ContainsValue(requestData))
                    {
                        _outstandingRequests.Add(topicId, requestData);
                    }
                    if (!_keyAddressMapper.ContainsKey(requestData.Key))
                    {
                        EQSResultsData resultsData = new EQSResultsData(null, 0, 0);
                        _keyAddressMapper.Add(requestData.Key, resultsData);
                    }
                    _internalTopicList.Add(topicId);

                    return INVALID_SCREEN_NAME;
                }
                else
                {
                    if (!_outstandingRequests.ContainsValue(requestData))
                    {
                        _outstandingRequests.Add(topicId, requestData);
                    }
                    if (!_keyAddressMapper.ContainsKey(requestData.Key))
                    {
                        // Seeds an empty block of Rows - 1 by Columns; for "cols=3;rows=11" that
                        // is 10 by 3, the size Subscribe later checks for a cache hit. Rows must
                        // be at least 1 here, because a negative length makes the allocation
                        // throw.
                        object[,] rawData = new object[dimensions.Rows - 1, dimensions.Columns];
                        EQSResultsData resultsData = new EQSResultsData(rawData, dimensions.Columns, dimensions.Rows - 1);
                        _keyAddressMapper.Add(requestData.Key, resultsData);
                    }
                    _internalTopicList.Add(topicId);
                    return null;
                }
            }
            else return string.Empty;
        }

        /// <summary>
        /// Linear scan for an outstanding request whose address, normalized through ExcelAddress
        /// and lower-cased, equals the given one; it returns the first match's topic id, or -1
        /// together with false.
        /// </summary>
        private bool IsOverlapedAddress(ExcelAddress address, out int topicId)
        {
            foreach (RTDRequestData pendingRequest in _outstandingRequests.Values)
            {
                string strAux = new ExcelAddress(pendingRequest.ExcelAddress).ToString().ToLower();
                if (address.ToString().ToLower() == strAux)
                {
                    topicId = pendingRequest.TopicId;
                    return true;
                }
            }
            topicId = -1;
            return false;
        }

        /// <summary>
        /// Refresh one or all topics. If topicId is &lt; 0, the
        /// refresh is to every topic subscribed.
        /// </summary>
        /// <param name="topicIdList"></param>
        public void Refresh(params int[] topicIdList)
        {
            // Each request is resent with the source flag false. An RtdException from one request
            // is swallowed so that the rest still go out; SendRequest has already queued that
            // error back to its topic.
            lock (_dataReceiverLock)
            {
                IReportDataRequest[] requests = _reportTracker.GetRequests(topicIdList);
                var tracker = (EqsReportTrackerBySize)_reportTracker;
                foreach (IReportDataRequest dataRequest in requests)
                {
                    try
                    {
                        var eqsDataRequest = (EqsReportTrackerBySize.ReportDataRequest)dataRequest;

                        SendRequest(dataRequest, false);
                    }
                    catch (RtdException)
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// Disconnect an existing topic
        /// </summary>
        /// <param name="topicId"></param>
        public void Disconnect(int topicId)
        {
            // Removing the topic from the accepted list makes ResponseHandler ignore any reply
            // still in flight for it.
            _internalTopicList.Remove(topicId);
            _reportTracker.Disconnect(topicId);
        }

        /// <summary>
        /// Stop the data provider
        /// </summary>
        public void StopProvider()
        {
            // The reply queue stops and the topic event is cleared before the providers stop, so
            // OnReportData drops anything they deliver while shutting down.
            lock (_dataReceiverLock)
            {
                _replyQueue.Stop();
                _topicEvent = null;

                foreach (var report in _reportTypeRegistry.Values)
                {
                    report.Provider.StopProvider();
                }
            }
        }
        
        #endregion

        #region IReportReceiver Members

        /// <summary>
        /// Dispatch the data reply to the reply thread.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="state"></param>
        public void OnReportData(IReportData data, object state)
        {
            ITopicAsyncEvent controllerTopicEvent;
            // The topic event is read under the lock and captured, so work already queued keeps
            // its sink even if StopProvider later clears the field.
            lock (_dataReceiverLock)
            {
                // Data arriving before StartProvider or after StopProvider is dropped.
                if (!IsStarted(_topicEvent)) return;
                controllerTopicEvent = _topicEvent;
            }
            
            var requestState = (RequestState)state;
            var executeDelegate = new CommandAdapter.ExecuteDelegate(
                delegate
                {
                    try
                    {
                        bool suppressRendering = requestState.SuppressRendering;
                        // With SuppressRendering set, output goes to a null renderer and a null
                        // topic event, so the tracker processes the data without touching cells.
                        IReportRenderer reportRenderer = suppressRendering ? (IReportRenderer)new ReportRendererNull() : _reportRenderer;
                        ITopicAsyncEvent topicEvent = suppressRendering ? (ITopicAsyncEvent)new TopicAsyncEventNull() : controllerTopicEvent;

                        _reportTracker.OnReportData(data, requestState.DataRequest, topicEvent, reportRenderer);
                    }
                    catch (RtdException ex)
                    {
                        // Tracker failures become the topic's value; anything else is logged and
                        // wrapped as NaUnknown so that the cell still receives an error.
                        controllerTopicEvent.OnDataTick(requestState.DataRequest.TopicId, ex);
                    }
                    catch (Exception ex) //In case there is some not foreseen exception, throw na unknown
                    {
                        LOGGER.ErrorException("unexpected exception in reply thread", ex);
                        controllerTopicEvent.OnDataTick(requestState.DataRequest.TopicId, new RtdException.NaUnknown(ex));
                    }
                });
            // The work runs later on the reply queue, not on the caller's thread.
            _replyQueue.Enqueue(new CommandAdapter(executeDelegate));
        }
        /// <summary>
        /// Dispatch the exception reply to the reply thread.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="state"></param>
        public void OnReportError(RtdException error, object state)
        {
            // The error is wrapped as a one-cell block and goes through the normal data path, so
            // it reaches the tracker as ordinary data.
            var dataArray = new object[1, 1];
            dataArray[0, 0] = error;
            OnReportData(new ReportDataAdaptor(dataArray), state);
        }

        #endregion

        /// <summary>
        /// State attached to a request and read back by OnReportData; every construction in this
        /// controller passes false for SuppressRendering.
        /// </summary>
        public class RequestState
        {
            public readonly IReportDataRequest DataRequest;
            public readonly bool SuppressRendering;

            public RequestState(IReportDataRequest dataRequest, bool suppressRendering)
            {
                DataRequest = dataRequest;
                SuppressRendering = suppressRendering;
            }
        }

        /// <summary>
        /// Extracts everything after the first "group=", ignoring case; "Group=Tech" gives "Tech".
        /// No match gives an empty string, which Subscribe treats as no group.
        /// </summary>
        public static string GetGroupName(string groupString)
        {
            Match groupNameMatch = Regex.Match(groupString, String.Format("group={0}", "(.+)"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (groupNameMatch.Success)
                return groupNameMatch.Groups[1].Value;
            else
                return string.Empty;
        }
        /// <summary>
        /// Address value that marks a subscription as validate-only.
        /// </summary>
        private readonly string _validateOnlyFlag;
        /// <summary>
        /// Value returned to the cell while data is pending.
        /// </summary>
        private readonly object _requestIndicator;
        
        private readonly IReportRenderer _reportRenderer;

        /// <summary>
        /// Maps a report key to its provider and update-on-open setting; filled by
        /// InstallReportProvider.
        /// </summary>
        private readonly Dictionary<string, ReportType> _reportTypeRegistry = new Dictionary<string, ReportType>();
        private readonly ICommandQueue _replyQueue;
        private readonly IReportTracker _reportTracker;
        /// <summary>
        /// Maps a topic id to its request data; SendRequest first removes any entry at the same
        /// cell address.
        /// </summary>
        private readonly Dictionary<int, RTDRequestData> _outstandingRequests = new Dictionary<int, RTDRequestData>();
        /// <summary>
        /// Cached results per screen key; Subscribe reads them to skip repeat queries, and
        /// ResponseHandler overwrites them on each reply.
        /// </summary>
        private readonly Dictionary<string, EQSResultsData> _keyAddressMapper = new Dictionary<string, EQSResultsData>();
        /// <summary>
        /// Topics whose replies ResponseHandler accepts.
        /// </summary>
        private readonly List<int> _internalTopicList = new List<int>();
        private ITopicAsyncEvent _topicEvent;

        /// <summary>
        /// Guards the topic event and serializes start, stop, refresh and reply handling.
        /// </summary>
        private readonly object _dataReceiverLock = new object();
        private readonly Regex _regexDimensions = null;
        private const string COLS_REGION = "cols=";
        private const string ZERO_COLS_REGION = "cols=0";
        /// <summary>
        /// Same text as the EqsInvalidScreenNameException message.
        /// </summary>
        private const string INVALID_SCREEN_NAME = "#N/A Invalid screen name";
        /// <summary>
        /// Returned when a cached block of the right size has no top-left value.
        /// </summary>
        private const string TICKER = "Ticker";        

        public EqsDataController(
            string validateOnlyFlag,
            object requestIndicator,
            IReportTracker reportTracker,
            IReportRenderer reportRenderer,
            ICommandQueue replyQueue)
        {
            this._validateOnlyFlag = validateOnlyFlag;
            this._requestIndicator = requestIndicator;
            this._reportTracker = reportTracker;
            this._reportRenderer = reportRenderer;
            this._replyQueue = replyQueue;
            // Matches "cols=N;rows=M" with digits only, ignoring case; the semicolon and this
            // order are required.
            this._regexDimensions = new Regex(string.Format("cols={0};rows={1}", "(\\d+)", "(\\d+)"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        private ScreenDimension GetScreenDimension(string resultRange)
        {
            Match dimensionsMatch = _regexDimensions.Match(resultRange);
            ScreenDimension dimensions;
            if (dimensionsMatch.Success)
            {
                // Base-10 parse; digits too large for an int make Convert.ToInt32 throw
                // OverflowException.
                dimensions.Columns = Convert.ToInt32(dimensionsMatch.Groups[1].Value, 10);
                dimensions.Rows = Convert.ToInt32(dimensionsMatch.Groups[2].Value, 10);
            }
            else
            {
                dimensions.Columns = 0;
                dimensions.Rows = 0;
            }
            return dimensions;
        }
        private bool HasResultRange(ExcelFormula formula)
        {
            // True when the formula's last parameter contains cols=, ignoring case; the formula
            // must have at least one parameter.
            return formula.Params[formula.Params.Length - 1].ToLower().Contains(COLS_REGION);
        }

        /// <summary>
        /// Records the request, seeds the cache entry, then sends through the provider registered
        /// for the request's report key, with this controller as receiver. The source flag is
        /// stored only in the recorded request data.
        /// </summary>
        private void SendRequest(IReportDataRequest dataRequest, bool IsTalrotro)
        {
            var eqsDataRequest = (EqsReportTrackerBySize.ReportDataRequest)dataRequest;
            var requestState = new RequestState(eqsDataRequest, false);

            try
            {
                int overlapId;
                // A request already outstanding at the same address is dropped, so the newer topic
                // takes over that cell range.
                if (IsOverlapedAddress(eqsDataRequest.Report.Address, out overlapId))
                    _outstandingRequests.Remove(overlapId);

                _outstandingRequests.Add(eqsDataRequest.Report.TopicId, new RTDRequestData(eqsDataRequest.Report.TopicId,
                                                                                           eqsDataRequest.Report.ScreenName,
                                                                                           IsTalrotro,
                                                                                           eqsDataRequest.Report.Formula.ToString(),
                                                                                           eqsDataRequest.Report.Address.ToString()));
                // A key seen for the first time gets an empty placeholder until a reply fills it.
                if (!_keyAddressMapper.ContainsKey(eqsDataRequest.Report.RequestKey))
                {
                    EQSResultsData resultsData = new EQSResultsData(null, 0, 0);
                    _keyAddressMapper.Add(eqsDataRequest.Report.RequestKey, resultsData);
                }

                // The request object itself travels to the provider as its state.
                var provider = Provider(dataRequest.ReportKey);
                provider.SendRequest(dataRequest.Args, this, dataRequest);
            }
            catch (RtdException ex)
            {
                // Relaying error message
                WaitCallback x = delegate{ OnReportError(ex, requestState); };
                // The error is delivered to the topic on a thread-pool thread and then rethrown,
                // so callers such as Refresh decide whether to continue.
                ThreadPool.QueueUserWorkItem(x);
                throw;
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the same report key is installed twice; install before
        /// StartProvider so that the provider gets started.
        /// </summary>
        public void InstallReportProvider(string report, IReportProvider provider, ISetting<Boolean> updateOnOpen)
        {
            _reportTypeRegistry.Add(report, new ReportType(provider, updateOnOpen));
        }

        /// <summary>
        /// Handles one EQS reply under the lock, dropping replies for topics no longer accepted.
        /// Flags are checked in a fixed order and the first that holds decides the tick: timeout,
        /// error, empty, metering error, limit, then not authorized. A reply that both timed out
        /// and has an error therefore shows the timeout.
        /// </summary>
        public void ResponseHandler(ExcelFormulas formulaResults)
        {
            lock (_dataReceiverLock)
            {
                LOGGER.Trace("Received EQS reply for {0}", formulaResults.Request.ReportKey);
                if (!_internalTopicList.Contains(formulaResults.TopicId)) return;
                
                if (formulaResults.IsTimeOut)
                {
                    //must set data tick
                    _topicEvent.OnDataTick(formulaResults.TopicId, new RtdException.Timeout());
                }
                else if (formulaResults.HasError)
                {
                    // Error, empty and metering-error replies all show the same generic #N/A N/A
                    // text.
                    _topicEvent.OnDataTick(formulaResults.TopicId, new RtdException(@"#N/A N/A", null));
                }
                else if (formulaResults.IsEmpty)
                {
                    _topicEvent.OnDataTick(formulaResults.TopicId, new RtdException(@"#N/A N/A", null));
                }
                else if (formulaResults.HasMeteringError)
                {
                    _topicEvent.OnDataTick(formulaResults.TopicId, new RtdException(@"#N/A N/A", null));
                }
                else if (formulaResults.HasLimit)
                {
                    _topicEvent.OnDataTick(formulaResults.TopicId, new RtdException(@"#N/A Limit", null));
                }
                else if (formulaResults.NotAuthorized)
                {
                    _topicEvent.OnDataTick(formulaResults.TopicId, new RtdException(@"#N/A Authorization", null));
                }
                else if (formulaResults.ExecutionResult != null && formulaResults.IsDataReady)
                {
                    // Storing the block in the outstanding request also updates its Cols and Rows.
                    RTDRequestData outstandingRequest;
                    if (_outstandingRequests.TryGetValue(formulaResults.TopicId, out outstandingRequest))
                    {
                        outstandingRequest.RawData = formulaResults.RawData;
                    }

                    var requestState = new RequestState((EqsReportTrackerBySize.ReportDataRequest)formulaResults.Request, false);

                    // The cache takes the reply's own Columns and Rows, which Subscribe compares
                    // against the next result range.
                    _keyAddressMapper[((EqsReportTrackerBySize.ReportDataRequest)formulaResults.Request).Report.RequestKey] = new EQSResultsData((object[,])formulaResults.RawData, formulaResults.Columns, formulaResults.Rows);
                    var reportData = new ReportDataAdaptor((object[,])formulaResults.RawData);

                    //OnReportData acts as the callback that renders the results
                    OnReportData(reportData, requestState);

                    // OnReportData only queues the rendering, so the string formatting below can
                    // run before the values reach the cells.
                    if (formulaResults.DateColumns.Count > 0)
                    {
                        RequestState r = requestState;
                        EqsReportTrackerBySize.ReportDataRequest dataRequest = (EqsReportTrackerBySize.ReportDataRequest)r.DataRequest;

                        EqsReportTrackerBySize.Report report = dataRequest.Report;
                        // Starts at the report's anchor and is widened by one less than the
                        // reply's column and row counts, so that it covers the whole result block.
                        ExcelAddress address = report.Address.OffsetBy(0, 0).ExpandBy(reportData.Columns - 1, reportData.Rows - 1);
                        for (int i = 0; i < formulaResults.DateColumns.Count; i++)
                        {
                            FormatDateColumns(address, formulaResults.DateColumns[i]);
                        }
                    }

                }
                else
                {
                    // No usable data: the cache entry is reset to empty, the report area is
                    // cleared through the tracker with a one-cell block, and the topic receives
                    // the invalid screen name error.
                    _keyAddressMapper[((EqsReportTrackerBySize.ReportDataRequest)formulaResults.Request).Report.RequestKey] = new EQSResultsData(null, 0, 0);
                    var tracker = (EqsReportTrackerBySize)_reportTracker;
                    var rawData = new object[1, 1];
                    tracker.OnReportError(_reportRenderer, (EqsReportTrackerBySize.ReportDataRequest)formulaResults.Request ,new ReportDataAdaptor(rawData));
                    _topicEvent.OnDataTick(formulaResults.TopicId, new EqsInvalidScreenNameException(null));
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no provider is installed for the key.
        /// </summary>
        private IReportProvider Provider(string report)
        {
            return _reportTypeRegistry[report].Provider;
        }

        /// <summary>
        /// Reads the setting's current value on each call, so a change applies to the next
        /// subscription.
        /// </summary>
        private bool UpdateOnOpen(string report)
        {
            return _reportTypeRegistry[report].UpdateOnOpen.Value;
        }

        private static bool IsStarted(ITopicAsyncEvent topicEvent)
        {
            return topicEvent != null;
        }
        

        /// <summary>
        /// Pairs an installed provider with its update-on-open setting.
        /// </summary>
        private struct ReportType
        {
            public readonly IReportProvider Provider;
            public readonly ISetting<bool> UpdateOnOpen;

            public ReportType(IReportProvider provider, ISetting<bool> updateOnOpen)
            {
                Provider = provider;
                UpdateOnOpen = updateOnOpen;
            }
        }
    }
}
