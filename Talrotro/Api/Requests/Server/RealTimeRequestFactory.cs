namespace Talrotro.Api.Requests.Server {
    using Talrotro.PriroRa.Util;
    using Talrotro.Api;
    using Talrotro.Api.Requests;
    using Talrotro.Api.Requests.Server;

    /// <summary>
    /// RealtimeRequestFactory
    /// </summary>
    sealed class RealTimeRequestFactory : ServerRequestFactory {
        /// <summary>
        /// Initializes a new instance of the RealtimeRequestFactory class.
        /// </summary>
        public RealTimeRequestFactory() {
            // The factory registers itself and loads the "Realtime" constraints when it is built.
            RegisterFactory(this);
            SetConstraints("Realtime");
        }

        /// <summary>
        /// Creates a ServerRequest based on the clientRequest
        /// passed in.
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <returns></returns>
        public override ServerRequest CreateServerRequest(RequestContainer clientRequest) {
            // The request takes whatever constraints the factory holds when it is created.
            return new RealTimeRequest(clientRequest,_requestConstraints);
        }

        /// <summary>
        /// NotifyConstraintUpdate
        /// </summary>
        public override void NotifyConstraintUpdate() { SetConstraints("Realtime"); }
    }
}
