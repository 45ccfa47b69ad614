/*
 * Bar field names: high, low, volume, tick count, last price and open.
 */
namespace Talrotro.Rtd.Framework.Subscription
{
    public enum AspectFieldName
    {
        High,
        Low,
        Volume,
        NumberOfTicks,
        LastPrice,
        Open
    }
}
