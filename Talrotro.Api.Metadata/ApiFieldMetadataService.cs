/*
 * Serves field factories from a local metadata database through one
 * ApiFieldFactoryDatabaseBuilder, which is created on the first GetFieldFactory call and discarded
 * by UnloadFieldFactory. Both methods take the same lock, so creating, using and disposing the
 * builder do not overlap, and a GetFieldFactory call after an unload builds a fresh builder.
 * Failures are logged and surfaced as MetadataException. MetadataStatus reports Unknown whenever
 * no builder exists.
 */
using System;
using System.Diagnostics;
using System.Text;
using Talrotro.Api.Metadata;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Metadata service that abstracts bbfields file downloads and updates away from the API.
    /// </summary>
    internal class ApiFieldMetadataService : IMetadataService
    {
        /// <summary>Constructor.</summary>
        public ApiFieldMetadataService(String rootBbfieldsFolder, Encoding textEncoding)
        {
            _rootBbfieldsFolder = rootBbfieldsFolder;
            _textEncoding = textEncoding;
        }

        #region IMetadataService Members

        public MetadataStatus MetadataStatus
        {
            get
            {
                // Read without the lock, so it reflects whichever builder reference was set at the
                // moment of the read.
                if (null == _fieldFactoryBuilder)
                {
                    return MetadataStatus.Unknown;
                }

                return _fieldFactoryBuilder.MetadataStatus;
            }
        }

        public MetadataServiceType MetadataServiceType
        {
            get { return MetadataServiceType.LocalApiDatabase; }
        }

        /// <summary>
        /// Returns null without creating a builder when the registry setting turns the legacy
        /// factory off.
        /// </summary>
        public IFieldFactory GetFieldFactory(int timeoutInMilliseconds)
        {
            // APIv3.7 - Legacy field factory should not be initialized if the registry setting prevents it.
            if (!Talrotro.Util.ApiRegistrySettings.LoadLegacyMetaDataFieldFactory.Value)
                return null;

            // The lock also covers the builder's GetFieldFactory call, so concurrent callers queue
            // behind one another's timeouts.
            lock (_syncObj)
            {
                if (null == _fieldFactoryBuilder)
                {
                    // If the constructor throws, the field stays null and the next call tries
                    // again. A MetadataException is rethrown as is, keeping its category; other
                    // errors are wrapped as UnspecifiedError.
                    try
                    {
                        _fieldFactoryBuilder = new ApiFieldFactoryDatabaseBuilder(_rootBbfieldsFolder, _textEncoding);
                        MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Info, "Created metadata service field factory builder.");
                    }
                    catch (Exception ex)
                    {
                        string message = String.Format("Unable to create the metadata service field factory builder. Reason: {0}", ex.Message);
                        MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Error, ex, message);

                        if (ex is MetadataException)
                        {
                            throw;
                        }

                        throw new MetadataException(MetadataException.MetadataExceptionCategory.UnspecifiedError, ex, message);
                    }
                }

                // Errors from the builder follow the same pattern, except that errors other than
                // MetadataException are wrapped as BbfieldsTablesError.
                try
                {
                    return _fieldFactoryBuilder.GetFieldFactory(timeoutInMilliseconds);
                }
                catch (Exception ex)
                {
                    string message = String.Format("Unable to get the field factory. Reason: {0}", ex.Message);
                    MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Error, ex, message);

                    if (ex is MetadataException)
                    {
                        throw;
                    }

                    throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ex, message);
                }
            }
        }

        public void UnloadFieldFactory()
        {
            lock (_syncObj)
            {
                if (null != _fieldFactoryBuilder)
                {
                    // A failing Dispose is only logged. The builder is dropped either way, so this
                    // method does not rethrow it and the next GetFieldFactory starts over.
                    try
                    {
                        _fieldFactoryBuilder.Dispose();
                        MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Info, "Unloaded the metadata service field factory builder.");
                    }
                    catch (Exception ex)
                    {
                        MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Warning, ex, "Error encountered while unloading the metadata service field factory builder:{0}", ex.Message);
                    }

                    _fieldFactoryBuilder = null;
                }
            }
        }

        #endregion

        #region Member declarations

        /// <summary>
        /// Null until the first successful builder creation and again after an unload; both methods
        /// change it only under _syncObj.
        /// </summary>
        private IFieldFactoryBuilder _fieldFactoryBuilder;
        private readonly String _rootBbfieldsFolder;
        private readonly Encoding _textEncoding;
        private readonly object _syncObj = new object();

        #endregion
    }
}
