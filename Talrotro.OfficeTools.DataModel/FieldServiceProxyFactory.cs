/*
 * Builds a fields-service proxy from configuration. One of two configuration sources is chosen,
 * then service name, version, router type and request timeout are read over built-in defaults. The
 * results are wrapped in a `ServiceInformation` for `FieldsServiceProxyBasv`.
 */
using System.Collections.Specialized;

using Talrotro.OfficeTools.DataModel.Basv;
using Talrotro.Util;

namespace Talrotro.OfficeTools.DataModel
{
    public static class FieldServiceProxyFactory
    {
        public static IFieldsServiceProxy GetFieldsServiceProxy()
        {
            return GetFieldsServiceProxy(false);
        }

        /// <summary>
        /// When `isTsapiWizard` is true the TS configuration is read; otherwise the standard one is
        /// used.
        /// </summary>
        public static IFieldsServiceProxy GetFieldsServiceProxy(bool isTsapiWizard)
        {
            // The configuration is read and the proxy built inside the scope returned by
            // `AppSettingsWrapper.Set(null)`, which is disposed before the method returns.
            using (AppSettingsWrapper.Set(null))
            {
                NameValueCollection config = null;

                if (isTsapiWizard)
                {
                    config = FieldServiceConfig.GetTsFieldsServiceProxyConfiguration();
                }
                else
                {
                    config = FieldServiceConfig.GetFieldsServiceProxyConfiguration();
                }

                int requestTimeout;
                IServiceInformation serviceInfo = GetServiceInformation(config, out requestTimeout);

                return new FieldsServiceProxyBasv(serviceInfo, requestTimeout);
            }
        }

        private static IServiceInformation GetServiceInformation(NameValueCollection config, out int requestTimeout)
        {
            // These defaults apply when a key is absent or when reading stops on an exception, for
            // example a null `config`.
            requestTimeout = 15000;

            string serviceName = "xlfpsvc";
            byte serviceMajor = 1;
            byte serviceMinor = 3;
            BASRouterType basRouterType = BASRouterType.Node;

            try
            {
                string val = string.Empty;

                val = config.Get("FieldsServiceProxyBASServiceName");
                if (val != null)
                {
                    serviceName = val;
                }
                val = config.Get("FieldsServiceProxyRequestTimeout");
                if (val != null)
                {
                    // On a parse failure `TryParse` sets the result to 0 rather than keeping the
                    // default, so "abc" gives a timeout of 0.
                    int.TryParse(val, out requestTimeout);
                }
                val = config.Get("FieldsServiceProxyBASServiceVersionMajor");
                if (val != null)
                {
                    // Values outside 0–255 or non-numeric text likewise set the version part to 0.
                    byte.TryParse(val, out serviceMajor);
                }
                val = config.Get("FieldsServiceProxyBASServiceVersionMinor");
                if (val != null)
                {
                    byte.TryParse(val, out serviceMinor);
                }
                val = config.Get("FieldsServiceProxyBASRouter");
                if (val != null)
                {
                    // Matching ignores case; an unknown name throws, which is logged, and the
                    // router stays Node. Values read earlier are kept.
                    basRouterType = (BASRouterType)(System.Enum.Parse(typeof(BASRouterType), val, true));
                }
            }
            catch (System.Exception ex)
            {
                LoggerFacade.SafeWrite(System.Diagnostics.TraceLevel.Error, "Failed to read data from the configuration file", ex);
            }

            return new ServiceInformation(basRouterType, serviceName, serviceMajor, serviceMinor);
        }
    }
}
