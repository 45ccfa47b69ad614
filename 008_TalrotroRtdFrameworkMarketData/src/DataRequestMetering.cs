using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Talrotro.Api;
using Talrotro.OfficeTools.BuildInfo;

namespace Talrotro.Rtd.Framework.MarketData
{
    /// <summary>
    /// The usage statistics of one spreadsheet function ("rtd", "bdp", "bds", "bdh", "beqs"; empty
    /// for the tracking function): its tail names the product, its version and the function, and
    /// goes out on each data request or as a reporting request of its own.
    /// </summary>
    public class DataRequestMetering : IDataRequestMetering, IGenericMetering
    {
        private const int APP_ID_MAGIC = 20061017;
        private const string API_STATS_GUID = "804B4E5E-DD23-412c-8DC6-3ED45E38981D";
        private const string FEATURE = "excel_data_api";
        private const string PRODUCT_KEY = "product";
        private const string PRODUCT_VALUE = "OfficeTools";
        private const string PRODUCT_VER_KEY = "product_ver";
        private const string FUNCTION_KEY = "function";

        private readonly string _function;

        public DataRequestMetering(string function)
        {
            _function = function;
        }

        public void AddMeteringTail(Request request)
        {
            request.StatisticalData = Tail();
        }

        public void SendMeteringTail(params KeyValuePair<string, string>[] tailList)
        {
            if (!MarketDataAdapter.IsAdapterStarted())
            {
                MarketDataAdapter.Startup();
            }
            Request request = new Request();
            request.StatisticalData = Tail(tailList);
            request.IsReportingRequest = true;
            MarketDataAdapter.SendRequest(request);
        }

        private string Tail(params KeyValuePair<string, string>[] tailList)
        {
            StringBuilder tail = new StringBuilder();
            tail.AppendFormat("{0}={1}:{2};{3}:{4};", FEATURE, PRODUCT_KEY, PRODUCT_VALUE, PRODUCT_VER_KEY, BuildInfoUtil.Version);
            if (!string.IsNullOrEmpty(_function))
            {
                tail.AppendFormat("{0}:{1};", FUNCTION_KEY, _function);
            }
            foreach (KeyValuePair<string, string> pair in tailList)
            {
                tail.AppendFormat("{0}:{1};", pair.Key, pair.Value);
            }
            return tail.ToString();
        }

        /// <summary>
        /// The market-data adapter finds this in the application domain and asks it for the
        /// application id.
        /// </summary>
        private class Registration
        {
            void QueryAppInfo(object caller)
            {
                MethodInfo setAppId = caller.GetType().GetMethod("SetAppId", BindingFlags.Instance | BindingFlags.NonPublic);
                setAppId.Invoke(caller, new object[] { BitConverter.GetBytes(APP_ID_MAGIC) });
            }
        }

        public static void Register()
        {
            AppDomain.CurrentDomain.SetData(API_STATS_GUID, new Registration());
        }
    }
}
