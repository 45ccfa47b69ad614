namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Both is 3, the two flags combined.
    /// </summary>
    public enum DateFormat
    {
        Date = 1,
        Periodic = 2,
        Both = Date | Periodic
    }
}
