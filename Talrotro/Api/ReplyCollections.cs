using System;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Util.Collections;

namespace Talrotro.Api
{
	/// <summary>
	/// The values of one field of one security, in the order the reply gives them.
	/// </summary>
	[Serializable]
	public class DataPointsCollection : TypedList<DataPoint>, IDataPointList
	{
		public DataPointsCollection()
		{
		}

		public DataPointsCollection(int capacity) : base(capacity)
		{
		}

		public void AddRange(DataPointsCollection dataPoints)
		{
			AddRange(dataPoints.Items);
		}

		public IDataPointEnumerator GetEnumerator()
		{
			return new DataPointEnumerator(this);
		}

		private sealed class DataPointEnumerator : Enumerator, IDataPointEnumerator
		{
			public DataPointEnumerator(DataPointsCollection list) : base(list)
			{
			}
		}
	}

	/// <summary>
	/// The fields of one security in a reply; a field is found by position, by the field itself or
	/// by its mnemonic (through the field table).
	/// </summary>
	public class FieldsDataCollection : TypedList<FieldDataItem>, IFieldDataItemList
	{
		private readonly FieldTable _fieldTable;

		public FieldsDataCollection(FieldTable fieldTable)
		{
			_fieldTable = fieldTable;
		}

		/// <summary>The item of this field, or null.</summary>
		public FieldDataItem this[Field field]
		{
			get
			{
				foreach (FieldDataItem item in Items)
				{
					if (item.Field == field)
						return item;
				}
				return null;
			}
		}

		/// <summary>The item of the field with this mnemonic, or null.</summary>
		public FieldDataItem this[string FieldMnemonic]
		{
			get
			{
				Field field = _fieldTable == null ? null : _fieldTable.GetField(FieldMnemonic);
				if (field != null)
					return this[field];
				foreach (FieldDataItem item in Items)
				{
					if (item.Field != null && String.Equals(item.Field.Mnemonic, FieldMnemonic, StringComparison.OrdinalIgnoreCase))
						return item;
				}
				return null;
			}
		}

		public IFieldDataItemEnumerator GetEnumerator()
		{
			return new FieldDataItemEnumerator(this);
		}

		private sealed class FieldDataItemEnumerator : Enumerator, IFieldDataItemEnumerator
		{
			public FieldDataItemEnumerator(FieldsDataCollection list) : base(list)
			{
			}
		}
	}

	/// <summary>
	/// The securities of a reply; a security is found by position or by name.
	/// </summary>
	public class SecuritiesDataCollection : TypedList<SecurityDataItem>, ISecurityDataItemList
	{
		public SecurityDataItem this[string SecurityName]
		{
			get
			{
				int index = IndexOf(SecurityName);
				return index < 0 ? null : this[index];
			}
		}

		public bool Contains(string SecurityName)
		{
			return IndexOf(SecurityName) >= 0;
		}

		/// <summary>
		/// The position of the security with this name, compared as securities compare (ticker,
		/// sector and qualifier, case-insensitive), or -1.
		/// </summary>
		public int IndexOf(string SecurityName)
		{
			for (int i = 0; i < Count; i++)
			{
				Security security = this[i].Security;
				if (security != null && (String.Equals(security.FullName, SecurityName, StringComparison.OrdinalIgnoreCase)
				                         || String.Equals(security.Name, SecurityName, StringComparison.OrdinalIgnoreCase)))
					return i;
			}
			return -1;
		}

		public ISecurityDataItemEnumerator GetEnumerator()
		{
			return new SecurityDataItemEnumerator(this);
		}

		private sealed class SecurityDataItemEnumerator : Enumerator, ISecurityDataItemEnumerator
		{
			public SecurityDataItemEnumerator(SecuritiesDataCollection list) : base(list)
			{
			}
		}
	}

	/// <summary>
	/// The aspects (open, high, low, close...) of one field of an intraday bar reply.
	/// </summary>
	public class AspectFieldsDataCollection : TypedList<AspectFieldItem>, IAspectFieldItemList
	{
		public IAspectFieldItemEnumerator GetEnumerator()
		{
			return new AspectFieldItemEnumerator(this);
		}

		private sealed class AspectFieldItemEnumerator : Enumerator, IAspectFieldItemEnumerator
		{
			public AspectFieldItemEnumerator(AspectFieldsDataCollection list) : base(list)
			{
			}
		}
	}

	/// <summary>
	/// The aspects an intraday bar request asks for.
	/// </summary>
	[Serializable]
	public class AspectFieldCollection : TypedList<AspectField>, IAspectFieldList
	{
		public AspectFieldCollection()
		{
		}

		public AspectFieldCollection(AspectField[] aspectFields) : base(aspectFields)
		{
		}

		public AspectFieldCollection(AspectFieldCollection aspectFields) : base(aspectFields.Items)
		{
		}

		public void AddRange(AspectFieldCollection aspectFields)
		{
			AddRange(aspectFields.Items);
		}

		public IAspectFieldEnumerator GetEnumerator()
		{
			return new AspectFieldEnumerator(this);
		}

		private sealed class AspectFieldEnumerator : Enumerator, IAspectFieldEnumerator
		{
			public AspectFieldEnumerator(AspectFieldCollection list) : base(list)
			{
			}
		}
	}

	/// <summary>
	/// The override fields and values of a request.
	/// </summary>
	[Serializable]
	public class OverrideFieldValueCollection : TypedList<OverrideFieldValue>, IOverrideFieldValueList
	{
		public OverrideFieldValueCollection()
		{
		}

		public OverrideFieldValueCollection(OverrideFieldValue[] values) : base(values)
		{
		}

		private OverrideFieldValueCollection(OverrideFieldValueCollection values, bool readOnly) : base(values, readOnly)
		{
		}

		/// <summary>
		/// A read-only view of the collection; later changes to it show through the view.
		/// </summary>
		public static OverrideFieldValueCollection ReadOnly(OverrideFieldValueCollection values)
		{
			if (values == null)
				throw new ArgumentNullException("values");
			return new OverrideFieldValueCollection(values, true);
		}

		public void AddRange(OverrideFieldValueCollection values)
		{
			AddRange(values.Items);
		}

		public IOverrideFieldValueEnumerator GetEnumerator()
		{
			return new OverrideFieldValueEnumerator(this);
		}

		private sealed class OverrideFieldValueEnumerator : Enumerator, IOverrideFieldValueEnumerator
		{
			public OverrideFieldValueEnumerator(OverrideFieldValueCollection list) : base(list)
			{
			}
		}
	}
}
