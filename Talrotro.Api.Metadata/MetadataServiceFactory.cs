using System;
using System.Collections.Specialized;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// A static factory for constructing IMetadataService instances.
    /// </summary>
    public static class MetadataServiceFactory
    {
        /// <summary>Gets a IMetadataService instance in the requested service type.
        /// The config collection provides install/platform specific info to
        /// initialize the instance.</summary>
        /// <param name="serviceType">Service type as MetadataServiceType.</param> 
        /// <param name="config">Name-value pairs as NameValueCollection.</param> 
        public static IMetadataService GetService(MetadataServiceType serviceType, NameValueCollection config)
        {
            // Double-checked lazy singleton. The type is checked only on the first call: once an
            // instance exists, any serviceType and config are ignored and the same instance is
            // returned.
            if (null == _serviceInstance)
            {
                if (MetadataServiceType.LocalApiDatabase != serviceType)
                {
                    throw new MetadataException("Unsupported MetadataServiceType requested {0}. Only {1} is supported.", serviceType, MetadataServiceType.LocalApiDatabase);
                }

                lock (_instLock)
                {
                    if (null == _serviceInstance)
                    {
                        _serviceInstance = new ApiFieldMetadataService(config["RootMetadataFolder"], MetadataUtils.CurrentThreadEncoding);
                    }
                }
            }

            return _serviceInstance;
        }


        /// <summary>
        /// Builds the config from the folder registered for the desktop API on every call. After
        /// the first call the config no longer affects the result.
        /// </summary>
        public static IMetadataService Service
        {
            get
            {
                NameValueCollection config = new NameValueCollection();
                config.Add("RootMetadataFolder", MetadataUtils.DesktopApiRootMetadataFolder);
                return GetService(MetadataServiceType.LocalApiDatabase, config);
            }
        }

        private static IMetadataService _serviceInstance;
        /// <summary>Locking object used to lock against singleton</summary>
        private static readonly Object _instLock = new Object();
    }
}
