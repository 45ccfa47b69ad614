/*
 * Creates SOAP client proxies for version 2 and version 3 of the Ard service, each with its
 * default Url rewritten from a port setting. The parameterless overloads get that setting from
 * SCPortFactory.Factory() and pass it to the overload that takes an ISetting<Int32>. That overload
 * builds the proxy and edits its Url.
 */
using System;
using Talrotro.Api.Metadata;
using Talrotro.Util;
using Talrotro.SCIF;

namespace Talrotro.OfficeTools.DataModel
{
    public class ArdServiceFactory
    {
        public static ArdService.ArdServiceV2SoapInterface Factory2()
        {
            return Factory2(SCPortFactory.Factory());
        }

        public static ArdService3.ArdServiceV3SoapInterface Factory3()
        {
            return Factory3(SCPortFactory.Factory());
        }

        public static ArdService.ArdServiceV2SoapInterface Factory2(ISetting<Int32> portSetting)
        {
            ArdService.ArdServiceV2SoapInterface ard = new ArdService.ArdServiceV2SoapInterface();

            string temp = ard.Url;
            // Every occurrence of the literal text "8290" in the proxy's default Url is replaced
            // by the setting's value. A Url without that text is left as it is.
            ard.Url = temp.Replace("8290", portSetting.Value.ToString());

            return ard;
        }

        public static ArdService3.ArdServiceV3SoapInterface Factory3(ISetting<Int32> portSetting)
        {
            ArdService3.ArdServiceV3SoapInterface ard = new ArdService3.ArdServiceV3SoapInterface();

            string temp = ard.Url;
            ard.Url = temp.Replace("8290", portSetting.Value.ToString());

            return ard;
        }
    }
}
