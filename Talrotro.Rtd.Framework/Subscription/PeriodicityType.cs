/*
 * Periodicity choices: a default, then daily, weekly, monthly, quarterly, semiannual and annual
 * variants under legacy, actual and calendar, plus fiscal semiannual, quarterly and annual.
 */
namespace Talrotro.Rtd.Framework.Subscription
{
    public enum PeriodicityType
    {
        Default,
        LegacyDaily,
        LegacySemiAnnually,
        LegacyWeekly,
        LegacyMonthly,
        LegacyQuarterly,
        LegacyAnnually,
        ActualDaily,
        ActualSemiAnnually,
        ActualWeekly,
        ActualMonthly,
        ActualQuaterly,
        ActualAnnual,
        CalendarDaily,
        CalendarSemiAnnually,
        CalendarWeekly,
        CalendarMonthly,
        CalendarQuaterly,
        CalendarAnnual,
        FiscalSemiAnnually,
        FiscalQuaterly,
        FiscalAnnual,
    }
}
