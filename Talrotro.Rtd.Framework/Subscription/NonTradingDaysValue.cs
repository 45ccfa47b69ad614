/*
 * Choices for the value shown on non-trading days.
 */
namespace Talrotro.Rtd.Framework.Subscription
{
    public enum NonTradingDaysValue
    {
        TalrotroHandles,
        PreviousDay,
        ShowNoNumber
    }
}
