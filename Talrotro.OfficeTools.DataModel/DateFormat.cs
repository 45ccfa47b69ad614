namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Both is 3, the two flags combined. The history report's layouts are flags too:
    /// NoDateNoHeading puts the period before the fields, IsInternal keeps the date column.
    /// </summary>
    [System.Flags]
    public enum DateFormat
    {
        Date = 1,
        Periodic = 2,
        Both = Date | Periodic,
        DateInRow = 4,
        NoDateNoHeading = 8,
        IsInternal = 16
    }
}
