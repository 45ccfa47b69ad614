using System;
using System.Collections.Generic;
using NLog;
using Talrotro.Util;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;
using Talrotro.Util.Threading;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Serves report topics through the report providers installed under their keys. A topic's
    /// arguments are: 0 the report key (such as "bds"), 1 the address of the formula's cell, or
    /// the validate-only flag, 2 the formula, then the report function's own arguments. Replies
    /// are laid out by the tracker on the reply queue's thread. A workbook that opens with its
    /// values kept, where the report's update-on-open setting is off, asks again without writing
    /// the table.
    /// </summary>
    public class ReportDataController : ITopicDataProvider, IReportReceiver
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private readonly string _validateOnlyFlag;
        private readonly object _requestIndicator;
        private readonly IReportTracker _reportTracker;
        private readonly IReportRenderer _reportRenderer;
        private readonly ICommandQueue _replyQueue;
        private readonly Dictionary<string, KeyValuePair<IReportProvider, ISetting<bool>>> _providers = new Dictionary<string, KeyValuePair<IReportProvider, ISetting<bool>>>();
        private readonly Dictionary<int, object> _cookieByTopic = new Dictionary<int, object>();
        private readonly object _lock = new object();
        private ITopicAsyncEvent _topicEvent;

        public ReportDataController(string validateOnlyFlag, object requestIndicator, IReportTracker reportTracker, IReportRenderer reportRenderer, ICommandQueue replyQueue)
        {
            _validateOnlyFlag = validateOnlyFlag;
            _requestIndicator = requestIndicator;
            _reportTracker = reportTracker;
            _reportRenderer = reportRenderer;
            _replyQueue = replyQueue;
        }

        public void InstallReportProvider(string report, IReportProvider provider, ISetting<bool> updateOnOpen)
        {
            _providers.Add(report, new KeyValuePair<IReportProvider, ISetting<bool>>(provider, updateOnOpen));
        }

        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<IReportProvider, ISetting<bool>> provider in _providers.Values)
                    provider.Key.StartProvider();
                _topicEvent = topicEvent;
                _replyQueue.Start();
            }
        }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            if (args.Count < 3)
                throw new RtdException.SyntaxNotSupported();
            KeyValuePair<IReportProvider, ISetting<bool>> provider;
            if (!_providers.TryGetValue(args[0], out provider))
                throw new RtdException.SyntaxNotSupported();
            if (args[1] == _validateOnlyFlag)
                return _requestIndicator;

            ExcelAddress address;
            ExcelFormula formula;
            try
            {
                address = new ExcelAddress(args[1]);
                formula = new ExcelFormula(args[2]);
            }
            catch (FormatException ex)
            {
                throw new RtdException.InvalidParameter(ex);
            }

            IReportDataRequest dataRequest;
            object result = _reportTracker.Subscribe(topicId, args[0], address, formula, new StringListSubset(args, 3), out dataRequest);
            if (dataRequest != null)
                SendRequest(dataRequest, keepExistingValue && !provider.Value.Value);
            return result ?? _requestIndicator;
        }

        public void Refresh(params int[] topicIdList)
        {
            foreach (IReportDataRequest dataRequest in _reportTracker.GetRequests(topicIdList))
            {
                try
                {
                    SendRequest(dataRequest, false);
                }
                catch (RtdException ex)
                {
                    OnReportError(ex, new RequestState(dataRequest, false));
                }
            }
        }

        public void Disconnect(int topicId)
        {
            object cookie;
            IReportProvider provider = null;
            lock (_lock)
            {
                if (_cookieByTopic.TryGetValue(topicId, out cookie))
                {
                    _cookieByTopic.Remove(topicId);
                    foreach (IReportDataRequest request in _reportTracker.GetRequests(new[] { topicId }))
                        provider = _providers[request.ReportKey].Key;
                }
            }
            _reportTracker.Disconnect(topicId);
            if (provider != null)
                provider.CancelRequest(cookie);
        }

        public void StopProvider()
        {
            lock (_lock)
            {
                _replyQueue.Stop();
                _topicEvent = null;
                foreach (KeyValuePair<IReportProvider, ISetting<bool>> provider in _providers.Values)
                    provider.Key.StopProvider();
            }
        }

        public void OnReportData(IReportData data, object state)
        {
            ITopicAsyncEvent topicEvent;
            lock (_lock)
            {
                if (_topicEvent == null)
                    return;
                topicEvent = _topicEvent;
            }
            RequestState requestState = (RequestState)state;
            _replyQueue.Enqueue(new CommandAdapter(delegate
            {
                try
                {
                    _reportTracker.OnReportData(data, requestState.DataRequest,
                        requestState.SuppressRendering ? new TopicAsyncEventNull() : topicEvent,
                        requestState.SuppressRendering ? new ReportRendererNull() : _reportRenderer);
                }
                catch (RtdException ex)
                {
                    topicEvent.OnDataTick(requestState.DataRequest.TopicId, ex);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorException("unexpected exception in reply thread", ex);
                    topicEvent.OnDataTick(requestState.DataRequest.TopicId, new RtdException.NaUnknown(ex));
                }
            }));
        }

        /// <summary>
        /// An error shows in the formula's cell only.
        /// </summary>
        public void OnReportError(RtdException error, object state)
        {
            ITopicAsyncEvent topicEvent;
            lock (_lock)
            {
                topicEvent = _topicEvent;
            }
            if (topicEvent != null)
                topicEvent.OnDataTick(((RequestState)state).DataRequest.TopicId, error);
        }

        private void SendRequest(IReportDataRequest dataRequest, bool suppressRendering)
        {
            IReportProvider provider = _providers[dataRequest.ReportKey].Key;
            object cookie = provider.SendRequest(dataRequest.Args, this, new RequestState(dataRequest, suppressRendering));
            lock (_lock)
            {
                _cookieByTopic[dataRequest.TopicId] = cookie;
            }
        }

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
    }
}
