/*
 * Fetches one field value for one security synchronously through the market-data adapter and
 * returns the first data point as a string. It starts the adapter itself before looking the field
 * up, returns null when the request rejects the field, and reads only the first item of each
 * nested result.
 */
using System;

using Talrotro.Api;
using Talrotro.Api.DataTypes;

namespace Talrotro.Rtd.Framework.MarketData
{
    public class StaticFieldRequest
    {
        public static object GetResponse(string security, string field)
        {
            MarketDataAdapter.Startup();
            Field f = MarketDataAdapter.FieldTable[field];
            RequestForStaticOverride requestForStaticOverride = new RequestForStaticOverride();
            requestForStaticOverride.Securities.Add(security);
            try
            {
                requestForStaticOverride.Fields.Add(f);
            }
            catch (ArgumentException)
            {
                return null;
            }
            Reply reply = MarketDataAdapter.SynchronousRequest(requestForStaticOverride);
            SecurityDataItem securityDataItem = reply.GetSecurityDataItem(new Security(security), f);
            FieldDataItem fieldDataItem = securityDataItem.FieldsData[0];
            DataPoint dataPoint = fieldDataItem.DataPoints[0];
            return dataPoint.ToString();
        }
    }
}
