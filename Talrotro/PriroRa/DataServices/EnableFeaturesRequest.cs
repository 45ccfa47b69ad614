using System;
using System.Collections;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa;

namespace Talrotro.PriroRa.DataServices
{
    // The EnableFeaturesRequest is used to enable features that the server supports.
    // The client must expect a EnableFeaturesReply from the server.
    // Note that the IP address specified cannot be subsequently changed.
    internal sealed class EnableFeaturesRequest : ClientRequest
    {
        [Flags]
        public enum FeaturesFlag
        {
            FeatureCC = 1,
            FeatureALL_PRICE_ETC = 2,
            FeatureALL_PRICE_COND_CODE = 3
        }

        #region Fields
        Int32 _IPv4Address;
        int[] _features;

        #endregion

        #region Constructor
        // Constructor for the Sender
        // Requires the IP address passed in host-normal order.
        //LiveCC feature is enabled before every market data request, else no LiveCondition Code are returned
        public EnableFeaturesRequest(UInt32 correlationID, Int32 addressFrom, FeaturesFlag feature)
            : base(correlationID, (byte)ServiceID.LocalFeatureServiceID)
        {
            _IPv4Address = addressFrom;

            ArrayList features = new ArrayList(2);
            // Only the FeatureCC and FeatureALL_PRICE_ETC bits are tested;
            // FeatureALL_PRICE_COND_CODE (3) is both bits together and so adds both features, e.g.
            // 3 gives [1, 2].
            if ((feature & FeaturesFlag.FeatureCC) == FeaturesFlag.FeatureCC)
            {
                features.Add(FeaturesFlag.FeatureCC);
            }

            if ((feature & FeaturesFlag.FeatureALL_PRICE_ETC) == FeaturesFlag.FeatureALL_PRICE_ETC)
            {
                features.Add(FeaturesFlag.FeatureALL_PRICE_ETC);
            }

            // A flag value with neither bit set yields an empty list, so the body then carries a
            // feature count of 0.
            _features = (int[])features.ToArray(typeof(FeaturesFlag));
        }
        #endregion

        #region ClientRequest Implementation 

        public override void SerializeMessageBody()
        {
            NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

            // Write network normal IP address
            writer.Write(_IPv4Address);

            // No. of features
            writer.Write(_features.Length);

            // features must be != 0
            for (int i = 0; i < _features.Length; i++)
            {
                writer.Write(_features[i]);
                // Each feature is written as a pair of 32-bit words, its code followed by a zero
                // flags word.
                writer.Write((Int32)0); // Required flags must be set to 0
            }
            writer.Flush();
        }
        #endregion
    }
}
