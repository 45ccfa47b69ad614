/*
 * A server request that carries only a request ID, set into the inherited _requestID field; the
 * parameterless constructor is private.
 */
using Talrotro.Api.Requests.Server;

using Talrotro.Api.DataTypes;

using Talrotro.PriroRa;
using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.DataServices;

namespace Talrotro.Api.Requests
{
    internal class HeaderRequestSlug : ServerRequest
    {
        private HeaderRequestSlug() {}
        public HeaderRequestSlug(long requestID)
        {
            _requestID = requestID;
        }
    }
}
