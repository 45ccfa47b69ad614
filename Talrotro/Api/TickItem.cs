/*
 * Passes a security and its field data unchanged to SecurityDataItem and adds no members.
 */
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	internal sealed class TickItem : SecurityDataItem
	{
		internal TickItem(Security security, FieldsDataCollection fieldsData) : 
			base(security, fieldsData)
		{
		}
	}
} // namespace Talrotro.Api
