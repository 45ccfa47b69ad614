/*
 * Forwards key/value pairs taken from a subscription's arguments to an IGenericMetering instance;
 * the other topic-provider callbacks do nothing. Each Subscribe call with two or more arguments
 * rebuilds the shared pair list and sends it as an array, and every topic gets an empty string as
 * its value.
 */
using System.Collections.Generic;
using NLog;
using Talrotro.Util.Collections;
using Talrotro.Api;

namespace Talrotro.Rtd.Framework.MarketData
{
    public class GenericMeteringProvider : ITopicDataProvider
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private readonly IGenericMetering genericMetering;
        private readonly List<KeyValuePair<string, string>> meteringList;

        public GenericMeteringProvider(IGenericMetering genericMetering)
        {
            this.genericMetering = genericMetering;
            meteringList = new List<KeyValuePair<string, string>>();
        }
        
        public void StartProvider(ITopicAsyncEvent topicEvent)
        {           
        }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            if (args.Count > 1)
            {
                // The list is reused across calls, so it is cleared first; without this, pairs
                // from an earlier subscription would be sent again.
                this.meteringList.Clear();
                // Arguments are read as consecutive key/value pairs, and with an odd count the
                // last one is dropped: five arguments give the pairs (0,1) and (2,3).
                for (int i = 0; i < (args.Count / 2); i++)
                {
                    int j = i * 2;
                    this.meteringList.Add(new KeyValuePair<string, string>(args[j], args[j + 1]));
                }
                
                genericMetering.SendMeteringTail(this.meteringList.ToArray());
            }

            return string.Empty;
        }

        public void Refresh(params int[] topicIdList)
        {
        }

        public void Disconnect(int topicId)
        {
        }

        public void StopProvider()
        {
        }
    }
}
