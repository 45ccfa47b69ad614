namespace Talrotro.Api.Requests.Server {
    using System;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;

    /// <summary>
    /// MetadataRequest
    /// </summary>
    sealed class MetadataRequest : ServerRequest {

        /// <summary>
        /// Initializes a new instance of the MetadataRequest class.
        /// </summary>
        public MetadataRequest(){}

        /// <summary>
        /// Initializes a new instance of the MetadataRequest class.
        /// </summary>
        /// <param name="clientRequest"></param>
        public MetadataRequest(RequestContainer clientRequest) {
            // Only the license is copied, because the message needs nothing from the client
            // request beyond the request id.
            Request.License = clientRequest.Request.License;
        }

        /// <summary>
        /// Provides access to the BBComm DataServices Message.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            // This request does not fetch data; it enables the feature that gives condition codes
            // on all prices.
            Message retMsg =
                new EnableFeaturesRequest(
                      (UInt32)_requestID,
                      addressFrom,
                      EnableFeaturesRequest.FeaturesFlag.FeatureALL_PRICE_COND_CODE
                      );
            return retMsg;
        }
    }
}
