/*
 * Contract for a data request: its report key, owning topic id and arguments.
 */
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework
{
    public interface IReportDataRequest
    {
        string ReportKey { get; }
        int TopicId { get; }
        IStringList Args { get; }
   }
}
