/*
 * Holds a fundamentals template and a field together in one value.
 */
using Talrotro.Api.DataTypes;

namespace Talrotro.OfficeTools.DataModel
{
    public struct FundamentalsItem
    {
        public FundamentalsTemplate Template;
        public Field Fld;
    }
}
