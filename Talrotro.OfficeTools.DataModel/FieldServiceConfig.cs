using System.Collections.Specialized;
using System.Configuration;
using Talrotro.Util;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Where the fields-service proxy settings (FieldsServiceProxyBASServiceName, ...RequestTimeout,
    /// ...BASServiceVersionMajor, ...Minor, ...BASRouter) are read: the application settings, and for
    /// the tsapi wizard its own configuration section "TsFieldsServiceProxy" when there is one.
    /// </summary>
    public static class FieldServiceConfig
    {
        public static NameValueCollection GetFieldsServiceProxyConfiguration()
        {
            return AppSettingsWrapper.AppSettings;
        }

        public static NameValueCollection GetTsFieldsServiceProxyConfiguration()
        {
            return ConfigurationManager.GetSection("TsFieldsServiceProxy") as NameValueCollection ?? AppSettingsWrapper.AppSettings;
        }
    }
}
