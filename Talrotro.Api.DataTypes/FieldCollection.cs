using System;
using Talrotro.Util.Collections;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// An ordered list of <see cref="Field"/>s, as requests take them and replies hand them back.
	/// A collection made for one kind of request takes only the fields that kind serves.
	/// </summary>
	[Serializable]
	public class FieldCollection : TypedList<Field>, IFieldList
	{
		/// <summary>
		/// The kinds of request a field collection is made for.
		/// </summary>
		public enum FieldTypeMaskValue
		{
			/// <summary>Any field.</summary>
			PureSecurityOrUnclassifiedField,
			MaskHistory,
			MaskIntraday,
			/// <summary>Realtime, header and static fields: a realtime request mixes them.</summary>
			MaskRealtime,
			MaskStaticOverride
		}

		private readonly FieldTypeMaskValue _fieldTypeFilter;

		public FieldCollection()
		{
		}

		public FieldCollection(FieldTypeMaskValue fieldTypeFilter)
		{
			_fieldTypeFilter = fieldTypeFilter;
		}

		public FieldCollection(Field[] fields) : base(fields)
		{
		}

		private FieldCollection(FieldCollection fields, bool readOnly) : base(fields, readOnly)
		{
			_fieldTypeFilter = fields._fieldTypeFilter;
		}

		/// <summary>
		/// A read-only view of the collection; later changes to it show through the view.
		/// </summary>
		public static FieldCollection ReadOnly(FieldCollection fields)
		{
			if (fields == null)
				throw new ArgumentNullException("fields");
			return new FieldCollection(fields, true);
		}

		/// <summary>
		/// Throws ArgumentException when a field of the collection doesn't serve the given kind
		/// of request.
		/// </summary>
		public static void ValidateFieldTypes(FieldCollection fields, FieldTypeMaskValue fieldTypeFilter)
		{
			if (fields == null)
				return;
			foreach (Field field in fields)
			{
				CheckField(field, fieldTypeFilter);
			}
		}

		public void AddRange(FieldCollection fields)
		{
			AddRange(fields.Items);
		}

		public FieldCollection GetRange(int arrayIndex, int arrayCount)
		{
			return new FieldCollection(Items.GetRange(arrayIndex, arrayCount).ToArray());
		}

		public IFieldEnumerator GetEnumerator()
		{
			return new FieldEnumerator(this);
		}

		protected override void CheckItem(Field value)
		{
			CheckField(value, _fieldTypeFilter);
		}

		private static void CheckField(Field field, FieldTypeMaskValue fieldTypeFilter)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			bool serves;
			switch (fieldTypeFilter)
			{
				case FieldTypeMaskValue.MaskHistory:
					serves = field.IsHistorical;
					break;
				case FieldTypeMaskValue.MaskIntraday:
					serves = field.IsIntraday;
					break;
				case FieldTypeMaskValue.MaskRealtime:
					serves = field.IsRealTime || field.IsHeader || field.IsStatic;
					break;
				case FieldTypeMaskValue.MaskStaticOverride:
					serves = field.IsStatic;
					break;
				default:
					serves = true;
					break;
			}
			if (!serves)
				throw new ArgumentException(String.Format("Field {0} is not valid for this request type ({1})", field.Mnemonic, fieldTypeFilter), "field");
		}

		private sealed class FieldEnumerator : Enumerator, IFieldEnumerator
		{
			public FieldEnumerator(FieldCollection fields) : base(fields)
			{
			}
		}
	}
}
