/*
 * Passes a security and its field data unchanged to SecurityDataItem and adds no members.
 */
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	internal sealed class IntradayRawItem : SecurityDataItem
	{
		internal IntradayRawItem(Security security, FieldsDataCollection fieldsData) : 
			base(security, fieldsData)
		{
		}
	}
} // namespace Talrotro.Api
