using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Public entry point for field metadata. Per GetFieldFactory's notes, a factory comes back
    /// only with Available status. Otherwise the result is null, and while Updating the wait may
    /// end in a timeout exception, so callers must handle both.
    /// </summary>
    public interface IMetadataService
    {
        /// <summary>
        /// Gets status of the metadata.
        /// </summary>
        MetadataStatus MetadataStatus { get; }

        /// <summary>
        /// Gets metadata service type.
        /// </summary>
        MetadataServiceType MetadataServiceType { get; }

        /// <summary>
        /// Returns IFieldFactory after polling for time specified by the timeout parameter.
        /// There are 3 possible outcomes:
        /// 1. IFieldFactory object and Available status
        /// 2. Null and Unavailable status
        /// 3. Null and Timeout exception(still updating)
        /// </summary>
        /// <param name="timeoutInMilliseconds">MilliSeconds to wait.</param>
        /// <returns>IFieldFactory instance.</returns>
        IFieldFactory GetFieldFactory(int timeoutInMilliseconds);

        /// <summary>
        /// In advanced scenarios one might elect to dispose the created Field Factory object
        /// in order to free memory. This class is lazy loaded thus dereferencing the object
        /// or disposing would result in a loss lf at most 500Kb of memory. Here just for
        /// completness and in case that a once off large memory allocation is required.
        /// </summary>
        void UnloadFieldFactory();
    }
}
