/*
 * Refresh scopes, from the selected range up to all workbooks.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum RefreshSetting
    {
        SelectedRange = 0,
        EntireWorksheet,
        EntireWorkbook,
        AllWorkbooks
    }
}
