/*
 * Choices for showing non-trading days: omit them, week, or all calendar days.
 */
namespace Talrotro.Rtd.Framework.Subscription
{
    public enum NonTradingDaysDisplay
    {
        Omit,
        Week,
        AllCalendar
    }
}
