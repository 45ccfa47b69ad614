namespace Talrotro.Api.Requests.Server {
    using Talrotro.PriroRa.Util;
    using Talrotro.Api;
    using Talrotro.Api.Requests;
    using Talrotro.Api.Requests.Server;

    /// <summary>
    /// HeaderRequestFactory
    /// </summary>
    sealed class HeaderRequestFactory : ServerRequestFactory {
        /// <summary>
        /// Creates a new HeaderRequestFactory.
        /// </summary>
        public HeaderRequestFactory() {
            // The constructor registers the factory, so each new instance is also registered.
            RegisterFactory(this);
            // Constraints are looked up under the key "Header"; NotifyConstraintUpdate must use
            // the same key.
            SetConstraints("Header");
        }

        /// <summary>
        /// Creates a new HeaderRequest to based on the
        /// information in the RequestContainer.
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <returns></returns>
        public override ServerRequest CreateServerRequest(RequestContainer clientRequest) {
            // Every request created shares the factory's current constraints object.
            return new HeaderRequest(clientRequest,_requestConstraints);
        }

        /// <summary>
        /// NotifyConstraintUpdate
        /// </summary>
        public override void NotifyConstraintUpdate() {SetConstraints("Header"); }
    }
}
