using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Text;
using Talrotro.Api;
using Talrotro.OfficeTools.BuildInfo;
using Talrotro.Util;
using NLog;
using Microsoft.Win32;
using System.Security.Principal;

namespace Talrotro.OfficeTools.Tool
{
    /// <summary>
    /// This class adds Usage Stats Metering to the Tool infrastructure
    /// </summary>
    public class ToolMetering
    {
        #region Constants

        //
        // These should not change for this component
        //
        private const int    APP_ID_MAGIC     = 20061017;
        private const string API_STATS_GUID   = "804B4E5E-DD23-412c-8DC6-3ED45E38981D";
        private const string FEATURE          = "excel_data_api";

        //
        // Defined by the API statistics Standard, values vary per tool
        //
        private const string PRODUCT_KEY      = "product";
        private const string PRODUCT_VALUE    = "OfficeTools";
        private const string   PRODUCT_VER_KEY  = "product_ver";

        #endregion

        public static void SendMeteringTail(params KeyValuePair<string,string>[] tailList)
        {
            EnsureStartup();

            // Send the request
            Request request = new Request();

            PropertyInfo pi = request.GetType().GetProperty("StatisticalData", 
                BindingFlags.Instance | BindingFlags.NonPublic);

            string tail = String.Format("{0}={1}:{2};{3}:{4};",
                FEATURE,
                PRODUCT_KEY,   PRODUCT_VALUE,
                PRODUCT_VER_KEY,   BuildInfo.BuildInfoUtil.Version.ToString());
            
            for (int i = 0; i < tailList.Length; ++i)
            {
                KeyValuePair<string,string> kvp = tailList[i];
                tail += String.Format("{0}:{1};", kvp.Key, kvp.Value);
            }

            pi.SetValue(request, tail, null);

            // Flag this as a reporting request - must call internal property
            PropertyInfo wsPI = request.GetType().GetProperty(
                "IsReportingRequest", BindingFlags.Instance | BindingFlags.NonPublic);
            wsPI.SetValue(request, true, null);

            MarketDataAdapter.SendRequest(request);
        }

        #region Reflection-based access to changes

        //
        // The regflect stuff makes us call the right functions in MarketDataAdapter
        //
        private class Registration
        {
            // Hand the app id to the caller
            void QueryAppInfo(object caller)
            {
                MethodInfo miSetAppId = caller.GetType().GetMethod(
                    "SetAppId", BindingFlags.Instance | BindingFlags.NonPublic);
                byte[] appIdData = BitConverter.GetBytes(APP_ID_MAGIC);
                miSetAppId.Invoke(caller, new object[]{ appIdData });        
            }
        }

        public static void Register()
        {
            AppDomain.CurrentDomain.SetData(API_STATS_GUID, new Registration());
        }
        #endregion

        /// <summary>
        /// Starts the market data adapter if it is not running yet
        /// </summary>
        private static void EnsureStartup()
        {
            if (!MarketDataAdapter.IsAdapterStarted())
            {
                MarketDataAdapter.Startup();
            }
        }
    }
}
