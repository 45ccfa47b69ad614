/*
 * Lists five main categories, with names kept using underscores as written.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum MainCategory
    {
        Currency,
        Derivatives,
        Equity,
        Fixed_Income,
        Futures_Commodity
    }
}
