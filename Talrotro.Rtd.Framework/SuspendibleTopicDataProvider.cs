using System.Collections.Generic;
using Talrotro.Util;
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Holds back the ticks of another provider while real-time updates are suspended: the last
    /// value of each topic is kept and sent when updates resume. The setting is read for each tick
    /// and its changes are followed, so a spreadsheet's toolbar can switch it. On Refresh the
    /// topics are subscribed again when the refresh setting is on, else refreshed by the provider.
    /// </summary>
    public class SuspendibleTopicDataProvider : ITopicDataProvider, ITopicAsyncEvent
    {
        private readonly ITopicDataProvider _provider;
        private readonly string _groupCookie;
        private readonly ISetting<bool> _realtimeSuspended;
        private readonly ISettingReader<bool> _refreshResubscribe;
        private readonly Dictionary<int, object> _heldTicks = new Dictionary<int, object>();
        private readonly Dictionary<int, KeyValuePair<IStringList, bool>> _subscriptions = new Dictionary<int, KeyValuePair<IStringList, bool>>();
        private readonly object _lock = new object();
        private ITopicAsyncEvent _topicEvent;

        public SuspendibleTopicDataProvider(ITopicDataProvider provider, string groupCookie, ISetting<bool> realtimeSuspended, ISettingReader<bool> refreshResubscribe)
        {
            _provider = provider;
            _groupCookie = groupCookie;
            _realtimeSuspended = realtimeSuspended;
            _refreshResubscribe = refreshResubscribe;
        }

        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
            lock (_lock)
            {
                _topicEvent = topicEvent;
            }
            _realtimeSuspended.Updated += OnSuspendedChanged;
            _provider.StartProvider(this);
        }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            lock (_lock)
            {
                _subscriptions[topicId] = new KeyValuePair<IStringList, bool>(args, keepExistingValue);
            }
            return _provider.Subscribe(topicId, args, keepExistingValue);
        }

        public void Refresh(params int[] topicIdList)
        {
            if (!_refreshResubscribe.Value)
            {
                _provider.Refresh(topicIdList);
                return;
            }
            foreach (int topicId in topicIdList)
            {
                KeyValuePair<IStringList, bool> subscription;
                lock (_lock)
                {
                    if (!_subscriptions.TryGetValue(topicId, out subscription))
                        continue;
                }
                _provider.Disconnect(topicId);
                object result;
                try
                {
                    result = _provider.Subscribe(topicId, subscription.Key, false);
                }
                catch (RtdException ex)
                {
                    result = ex;
                }
                if (result != null)
                    OnDataTick(topicId, result);
            }
        }

        public void Disconnect(int topicId)
        {
            lock (_lock)
            {
                _subscriptions.Remove(topicId);
                _heldTicks.Remove(topicId);
            }
            _provider.Disconnect(topicId);
        }

        public void StopProvider()
        {
            _realtimeSuspended.Updated -= OnSuspendedChanged;
            _provider.StopProvider();
            lock (_lock)
            {
                _topicEvent = null;
                _heldTicks.Clear();
                _subscriptions.Clear();
            }
        }

        public void OnDataTick(int topicId, object data)
        {
            ITopicAsyncEvent topicEvent;
            lock (_lock)
            {
                if (_topicEvent == null)
                    return;
                if (_realtimeSuspended.Value)
                {
                    _heldTicks[topicId] = data;
                    return;
                }
                topicEvent = _topicEvent;
            }
            topicEvent.OnDataTick(topicId, data);
        }

        private void OnSuspendedChanged(bool suspended)
        {
            if (suspended)
                return;
            KeyValuePair<int, object>[] held;
            ITopicAsyncEvent topicEvent;
            lock (_lock)
            {
                held = new List<KeyValuePair<int, object>>(_heldTicks).ToArray();
                _heldTicks.Clear();
                topicEvent = _topicEvent;
            }
            if (topicEvent == null)
                return;
            foreach (KeyValuePair<int, object> tick in held)
                topicEvent.OnDataTick(tick.Key, tick.Value);
        }
    }
}
