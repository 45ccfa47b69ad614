/*
 * Names three kinds of history: Revision, Discrete and relative.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum HistoryType
    {
        Revision,
        Discrete,
        relative
    }
}
