/*
 * Declares the contract for fetching a fundamentals report for one security, using template,
 * periodicity, currency, filing status, calendar, consolidation and date range settings. It
 * returns a status code, plus the grid and the company name through out parameters. A second
 * interface declares an Execute that yields report data.
 */
using System;
using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.DataModel.ArdService3;
using Talrotro.Util.Report;

namespace Talrotro.OfficeTools.DataModel
{
    public interface IFundamentalRequest
    {
        Int32 Execute(Security security,
            TemplateLevelEnum templateLevel,
            Int32 templateId,
            DisplayOrderEnum displayOrder,
            PeriodicityEnum periodicity,
            String currency,
            FilingStatusEnum filingStatus,
            CalendarTypeEnum calendarType,
            ConsolidationLevelEnum? consolidationLevel,
            ExtendedDateRange dateRange,
            out IReportData reportData,
            out String companyName);
    }

    public interface IFundamentalTransparencyMarkerData
    {
        IReportData Execute();
    }
}
