/*
 * Builds intraday server requests from client requests, passing each the constraint set chosen by
 * the raw flag, and reloads that set when notified of a constraint update.
 */
namespace Talrotro.Api.Requests.Server
{
    sealed internal class IntradayRequestFactory : ServerRequestFactory
    {
        private readonly bool _isRaw;

        /// <summary>
        /// Leaves _isRaw false, so later updates reload the "Intraday" set.
        /// </summary>
        public IntradayRequestFactory()
        {
            RegisterFactory(this);
            SetConstraints("Intraday");
        }

        public IntradayRequestFactory(bool isRaw)
        {
            _isRaw = isRaw;
            RegisterFactory(this);
            if(isRaw)
            {
                SetConstraints("IntradayRaw");
            }
            else
            {
                SetConstraints("Intraday");
            }
        }

        public override ServerRequest CreateServerRequest(RequestContainer clientRequest)
        {
            return new IntradayRequest(clientRequest, this._requestConstraints);
        }

        public override void NotifyConstraintUpdate()
        {
            // Uses the same flag-to-name mapping as the constructor, so an update keeps the set
            // chosen at construction.
            this.SetConstraints(_isRaw ? "IntradayRaw" : "Intraday");
        }
    }
}
