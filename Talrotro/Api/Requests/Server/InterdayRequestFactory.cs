namespace Talrotro.Api.Requests.Server {
    using Talrotro.PriroRa.Util;
    using Talrotro.Api;
    using Talrotro.Api.Requests;
    using Talrotro.Api.Requests.Server;

    /// <summary>
    /// InterdayRequestFactory
    /// </summary>
    sealed class InterdayRequestFactory : ServerRequestFactory {
        /// <summary>
        /// The factory registers itself and loads the "Interday" constraints when it is built.
        /// </summary>
        public InterdayRequestFactory() {
            RegisterFactory(this);
            SetConstraints("Interday");
        }

        /// <summary>
        /// Creates a ServerRequest based on the given
        /// RequestContainer.
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <returns></returns>
        public override ServerRequest CreateServerRequest(RequestContainer clientRequest) {
            // The new request takes the constraints the factory holds at this moment.
            return new InterdayRequest(clientRequest,_requestConstraints);
        }

        /// <summary>
        /// NotifyConstraintUpdate
        /// </summary>
        public override void NotifyConstraintUpdate() { SetConstraints("Interday"); }
    }
}
