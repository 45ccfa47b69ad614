/*
 * Flattens subcategories into one list starting at None = 0. Arbitrage and Other appear once here,
 * though several of the service's per-category subtype enums contain them.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum SubCategory
    {
        None = 0,
        Fundamentals,
        PortfoliosFunds,
        IndividualCompanies,
        Recommendations,
        Govt,
        Corp,
        Mortgage,
        Financials,
        Energy,
        Metals,
        Agriculture,
        Options,
        Swaps,
        Arbitrage,
        Technicals,
        Execution,
        Other
    }
}
