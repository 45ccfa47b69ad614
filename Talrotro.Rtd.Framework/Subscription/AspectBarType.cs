/*
 * Choice of bar source: trade, ask or bid.
 */
namespace Talrotro.Rtd.Framework.Subscription
{
    public enum AspectBarType
    {
        Trade,
        Ask,
        Bid
    }
}
