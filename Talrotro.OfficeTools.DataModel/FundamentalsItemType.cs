/*
 * Plain values 0 to 3, not flags: Both is 1, not FundamentalsTemplate | Field.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum FundamentalsItemType
    {
        NotSet = 0x0,
        Both = 0x1,
        FundamentalsTemplate = 0x2,
        Field = 0x3
    }
}
