using System;
using System.Threading;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Produces the field factory behind a metadata service. GetFieldFactory waits up to the given
    /// milliseconds. LastError and the cache exception list report failures, and disposing ends the
    /// builder's use.
    /// </summary>
    internal interface IFieldFactoryBuilder : IDisposable
    {
        /// <summary>
        /// Gets MetadataStatus.
        /// </summary>
        MetadataStatus MetadataStatus { get; }

        /// <summary>
        /// Returns IFieldFactory after polling for time specified by the timeout parameter.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds.</param>
        /// <returns>IFieldFactory instance.</returns>
        IFieldFactory GetFieldFactory(Int32 timeout);

        /// <summary>
        /// Gets LastError.
        /// </summary>
        MetadataException LastError { get; }

        /// <summary>
        /// Gets cache exception list.
        /// </summary>
        /// <returns>FieldExceptionItem Array.</returns>
        FieldExceptionItem[] GetCacheExceptionList();
    }
}
