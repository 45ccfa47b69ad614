/*
 * Pairs a Security with its field data. The three indexers look up a FieldDataItem in that
 * collection by field mnemonic, by position or by Field, and the subclasses only forward to the
 * public constructor.
 */
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	public class SecurityDataItem
	{
		private SecurityDataItem() {}

		public FieldDataItem this[string FieldMnemonic]
		{
			get {return _fieldsData[FieldMnemonic];}
		}

		public FieldDataItem this[int index]
		{
			get {return _fieldsData[index];}
		}

		public FieldDataItem this[Field field]
		{
			get {return _fieldsData[field];}
		}

		public SecurityDataItem(Security security, FieldsDataCollection fieldsData)
		{
			_security = security;
			_fieldsData = fieldsData;
		}

		public FieldsDataCollection FieldsData
		{
			get {return _fieldsData;}
		}

		public Security Security
		{
			get {return _security;}
		}

		readonly Security _security;
		readonly FieldsDataCollection _fieldsData;
	}
} // namespace Talrotro.Api
