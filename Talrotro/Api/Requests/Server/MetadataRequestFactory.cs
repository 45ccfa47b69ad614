namespace Talrotro.Api.Requests.Server {
    using Talrotro.PriroRa.Util;
    using Talrotro.Api;
    using Talrotro.Api.Requests;
    using Talrotro.Api.Requests.Server;

    /// <summary>
    /// MetadataRequestFactory
    /// </summary>
    sealed class MetadataRequestFactory {
        /// <summary>
        /// Initializes a new instance of the MetadataRequestFactory class.
        /// </summary>
        public MetadataRequestFactory() {}

        /// <summary>
        /// Generates a ServerRequest to match the
        /// replies.ClientRequest that has been passed in.
        /// </summary>
        /// <param name="requestContainer"></param>
        /// <returns></returns>
        public ServerRequest CreateServerRequest(RequestContainer requestContainer) {
            // This factory does not register itself or load constraints, unlike the other
            // factories here.
            return new MetadataRequest(requestContainer);
        }
    }
}
