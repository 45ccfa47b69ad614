using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework.MarketData
{
    /// <summary>
    /// Serves a data point topic: arguments 0 the security, 1 the field, then "Field=Value"
    /// overrides. Each topic is a topic subscription of the market-data API whose state is the
    /// topic id; its first value and later ticks go to the topic event, a string cut to the
    /// longest length allowed, an error as the error text. New topics are sent in batches: when a
    /// batch holds the batch size, else at the batch interval.
    /// </summary>
    public class DataPointProvider : ITopicDataProvider
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private readonly int _batchInterval;
        private readonly int _batchSize;
        private readonly object _requestIndicator;
        private readonly IFormatProvider _formatProvider;
        private readonly IDataRequestService _requestService;
        private readonly IDataRequestMetering _metering;
        private readonly int? _maxStringLength;

        private readonly Dictionary<int, Request> _requestByTopic = new Dictionary<int, Request>();
        private readonly List<Request> _pending = new List<Request>();
        private readonly object _lock = new object();
        private ITopicAsyncEvent _topicEvent;
        private Timer _batchTimer;

        public DataPointProvider(int batchInterval, int batchSize, object requestIndicator, IFormatProvider formatProvider,
            IDataRequestService requestService, IDataRequestMetering metering, int? maxStringLength)
        {
            _batchInterval = batchInterval;
            _batchSize = batchSize;
            _requestIndicator = requestIndicator;
            _formatProvider = formatProvider;
            _requestService = requestService;
            _metering = metering;
            _maxStringLength = maxStringLength;
        }

        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
            lock (_lock)
            {
                _topicEvent = topicEvent;
                _batchTimer = new Timer(delegate { SendPending(); }, null, _batchInterval, _batchInterval);
            }
        }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            Request request = RequestParser.ParseDataRequest(args);
            request.SubscriptionMode = SubscriptionMode.ByField;
            request.State = topicId;
            _requestService.BindReplyHandler(request, OnDataPoint);
            _metering.AddMeteringTail(request);

            bool sendNow;
            lock (_lock)
            {
                Request old;
                if (_requestByTopic.TryGetValue(topicId, out old))
                    Cancel(old);
                _requestByTopic[topicId] = request;
                _pending.Add(request);
                sendNow = _pending.Count >= _batchSize;
            }
            if (sendNow)
                SendPending();
            return _requestIndicator;
        }

        public void Refresh(params int[] topicIdList)
        {
            lock (_lock)
            {
                foreach (int topicId in topicIdList)
                {
                    Request request;
                    if (_requestByTopic.TryGetValue(topicId, out request) && !_pending.Contains(request))
                    {
                        Cancel(request);
                        _pending.Add(request);
                    }
                }
            }
        }

        public void Disconnect(int topicId)
        {
            lock (_lock)
            {
                Request request;
                if (_requestByTopic.TryGetValue(topicId, out request))
                {
                    _requestByTopic.Remove(topicId);
                    if (!_pending.Remove(request))
                        Cancel(request);
                }
            }
        }

        public void StopProvider()
        {
            lock (_lock)
            {
                if (_batchTimer != null)
                    _batchTimer.Dispose();
                _batchTimer = null;
                _pending.Clear();
                foreach (Request request in _requestByTopic.Values)
                    Cancel(request);
                _requestByTopic.Clear();
                _topicEvent = null;
            }
        }

        private void Cancel(Request request)
        {
            try
            {
                _requestService.CancelRequest(request.InternalRequestId);
            }
            catch (Exception ex)
            {
                LOGGER.Warn("cancelling a data point request failed: {0}", ex.Message);
            }
        }

        private void SendPending()
        {
            Request[] batch;
            lock (_lock)
            {
                if (_pending.Count == 0 || _topicEvent == null)
                    return;
                batch = _pending.ToArray();
                _pending.Clear();
            }
            try
            {
                _requestService.SendRequest(batch);
            }
            catch (Exception ex)
            {
                LOGGER.ErrorException("sending data point requests failed", ex);
                foreach (Request request in batch)
                    OnDataTick((int)request.State, new RtdException.NaUnknown(ex));
            }
        }

        private void OnDataPoint(object state, IDataPoint dataPoint)
        {
            object value;
            if (dataPoint.IsError)
            {
                value = new RtdException(dataPoint.ReplyError.DisplayName, null);
            }
            else if (dataPoint.Value is string || dataPoint.Value is char)
            {
                string text = dataPoint.Value.ToString();
                value = _maxStringLength.HasValue && text.Length > _maxStringLength.Value ? text.Substring(0, _maxStringLength.Value) : text;
            }
            else if (dataPoint.Value is IConvertible)
            {
                value = dataPoint.Value;
            }
            else
            {
                value = Convert.ToString(dataPoint.Value, _formatProvider);
            }
            OnDataTick((int)state, value);
        }

        private void OnDataTick(int topicId, object value)
        {
            ITopicAsyncEvent topicEvent;
            lock (_lock)
            {
                topicEvent = _topicEvent;
            }
            if (topicEvent != null)
                topicEvent.OnDataTick(topicId, value);
        }
    }
}
