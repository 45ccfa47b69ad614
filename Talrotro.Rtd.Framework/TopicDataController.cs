using System.Collections.Generic;
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Routes each topic to a provider by its first argument: a topic whose first argument is a
    /// key installed with <see cref="InstallDataProvider"/> goes to that key's provider without
    /// the key, every other topic goes whole to the default provider. The controller remembers
    /// the provider of each topic for Refresh and Disconnect, and starts and stops them all.
    /// </summary>
    public class TopicDataController : ITopicDataProvider
    {
        private readonly ITopicDataProvider _defaultProvider;
        private readonly object _requestIndicator;
        private readonly Dictionary<string, ITopicDataProvider> _providers = new Dictionary<string, ITopicDataProvider>();
        private readonly Dictionary<int, ITopicDataProvider> _providerByTopic = new Dictionary<int, ITopicDataProvider>();
        private readonly object _lock = new object();

        public TopicDataController(ITopicDataProvider defaultProvider, object requestIndicator)
        {
            _defaultProvider = defaultProvider;
            _requestIndicator = requestIndicator;
        }

        public void InstallDataProvider(string key, ITopicDataProvider provider)
        {
            lock (_lock)
            {
                _providers[key] = provider;
            }
        }

        private IEnumerable<ITopicDataProvider> AllProviders()
        {
            List<ITopicDataProvider> providers = new List<ITopicDataProvider>(_providers.Values);
            providers.Insert(0, _defaultProvider);
            return providers;
        }

        public void StartProvider(ITopicAsyncEvent topicEvent)
        {
            lock (_lock)
            {
                foreach (ITopicDataProvider provider in AllProviders())
                    provider.StartProvider(topicEvent);
            }
        }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            ITopicDataProvider provider;
            lock (_lock)
            {
                if (args.Count > 0 && args[0] != null && _providers.TryGetValue(args[0], out provider))
                {
                    args = new StringListSubset(args, 1);
                }
                else
                {
                    provider = _defaultProvider;
                }
                _providerByTopic[topicId] = provider;
            }
            object result = provider.Subscribe(topicId, args, keepExistingValue);
            return result ?? _requestIndicator;
        }

        public void Refresh(params int[] topicIdList)
        {
            Dictionary<ITopicDataProvider, List<int>> topicsByProvider = new Dictionary<ITopicDataProvider, List<int>>();
            lock (_lock)
            {
                foreach (int topicId in topicIdList)
                {
                    ITopicDataProvider provider;
                    if (!_providerByTopic.TryGetValue(topicId, out provider))
                        continue;
                    List<int> topics;
                    if (!topicsByProvider.TryGetValue(provider, out topics))
                        topicsByProvider[provider] = topics = new List<int>();
                    topics.Add(topicId);
                }
            }
            foreach (KeyValuePair<ITopicDataProvider, List<int>> providerTopics in topicsByProvider)
                providerTopics.Key.Refresh(providerTopics.Value.ToArray());
        }

        public void Disconnect(int topicId)
        {
            ITopicDataProvider provider;
            lock (_lock)
            {
                if (!_providerByTopic.TryGetValue(topicId, out provider))
                    return;
                _providerByTopic.Remove(topicId);
            }
            provider.Disconnect(topicId);
        }

        public void StopProvider()
        {
            lock (_lock)
            {
                foreach (ITopicDataProvider provider in AllProviders())
                    provider.StopProvider();
                _providerByTopic.Clear();
            }
        }
    }
}
