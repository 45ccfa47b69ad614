/*
 * Lets a caller attach a metering tail to an outgoing request.
 */
using Talrotro.Api;

namespace Talrotro.Rtd.Framework.MarketData
{
    public interface IDataRequestMetering
    {
        void AddMeteringTail(Request request);
    }
}
