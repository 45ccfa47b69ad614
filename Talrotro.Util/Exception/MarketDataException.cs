using Talrotro.Api;
using Talrotro.Rtd.Framework;

namespace Talrotro.Util.Exception
{
    /// <summary>
    /// The error of a market-data reply as the error a cell shows.
    /// </summary>
    public static class MarketDataException
    {
        public static RtdException Create(ReplyError error)
        {
            return new RtdException(error.DisplayName, null);
        }
    }
}
