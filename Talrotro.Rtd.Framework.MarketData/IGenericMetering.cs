using System.Collections.Generic;

namespace Talrotro.Rtd.Framework.MarketData
{
    /// <summary>
    /// Defines a generic loosely-typed mechanism for metering
    /// </summary>
    public interface IGenericMetering
    {
        /// <summary>
        /// Sends the meter tail.
        /// </summary>
        /// <param name="tailList">The tail list being a dictionary of key-value pairs to be sent as meter tail.</param>
        void SendMeteringTail(params KeyValuePair<string, string>[] tailList);
    }
}
