using System.Collections.Generic;
using System.Text;
using Talrotro.Api;
using Talrotro.OfficeTools.BuildInfo;
using Talrotro.OfficeTools.Tool;

namespace Talrotro.Rtd.Framework.MarketData
{
    /// <summary>
    /// The usage statistics of one spreadsheet function ("rtd", "bdp", "bds", "bdh", "beqs"; empty
    /// for the tracking function): its tail names the product, its version and the function, and
    /// goes out on each data request or, through the tools' metering, as a reporting request of
    /// its own.
    /// </summary>
    public class DataRequestMetering : IDataRequestMetering, IGenericMetering
    {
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

        /// <summary>Sent as the tools' usage, with this function's name first.</summary>
        public void SendMeteringTail(params KeyValuePair<string, string>[] tailList)
        {
            List<KeyValuePair<string, string>> tail = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrEmpty(_function))
            {
                tail.Add(new KeyValuePair<string, string>(FUNCTION_KEY, _function));
            }
            tail.AddRange(tailList);
            ToolMetering.SendMeteringTail(tail.ToArray());
        }

        /// <summary>The same tail as the tools' metering sends, with this function's name.</summary>
        private string Tail()
        {
            StringBuilder tail = new StringBuilder();
            tail.AppendFormat("{0}={1}:{2};{3}:{4};", FEATURE, PRODUCT_KEY, PRODUCT_VALUE, PRODUCT_VER_KEY, BuildInfoUtil.Version);
            if (!string.IsNullOrEmpty(_function))
            {
                tail.AppendFormat("{0}:{1};", FUNCTION_KEY, _function);
            }
            return tail.ToString();
        }

        /// <summary>
        /// Registers the office tools with the market-data adapter, which asks them for the
        /// application id.
        /// </summary>
        public static void Register()
        {
            ToolMetering.Register();
        }
    }
}
