using System;
using System.IO;
using Talrotro.Api.Metadata;

namespace Talrotro.Api.DataTypes.MetaData
{
	/// <summary>
	/// The field table as the API hands it out: the legacy field table, looked up by mnemonic,
	/// reference id or field, answering with <see cref="Field"/>s.
	/// </summary>
	public class FieldTable
	{
		private readonly LegacyFieldTable _table;

		public FieldTable() : this(new LegacyFieldTable())
		{
		}

		private FieldTable(LegacyFieldTable table)
		{
			_table = table;
		}

		/// <summary>
		/// A read-only view of the table; loading through it is refused.
		/// </summary>
		public static FieldTable ReadOnly(FieldTable fieldTable)
		{
			if (fieldTable == null)
				throw new ArgumentNullException("fieldTable");
			return new FieldTable(LegacyFieldTable.ReadOnly(fieldTable._table));
		}

		/// <summary>The field with this mnemonic; ArgumentException when there is none.</summary>
		public Field this[string fieldIdentifier]
		{
			get { return new Field(_table[fieldIdentifier]); }
		}

		/// <summary>The field with this reference id; ArgumentException when there is none.</summary>
		public Field this[int fieldIdentifier]
		{
			get { return new Field(_table[fieldIdentifier]); }
		}

		/// <summary>A field itself, or the field a mnemonic or reference id names.</summary>
		public Field this[object field]
		{
			get { return field is Field ? (Field)field : new Field(_table[field]); }
		}

		/// <summary>The field with this mnemonic, or null.</summary>
		public Field GetField(string fieldIdentifier)
		{
			IField field = _table.GetField(fieldIdentifier);
			return field == null ? null : new Field(field);
		}

		public bool SupportBidAskFiltering
		{
			get { return _table.SupportBidAskFiltering; }
		}

		public string Version
		{
			get { return _table.Version; }
		}

		public int ActiveFieldCount
		{
			get { return _table.ActiveFieldCount; }
		}

		/// <summary>
		/// Loads the table from the field table files the registry names.
		/// </summary>
		public void PreloadFields(string[] fields)
		{
			_table.LoadAll();
		}

		/// <summary>
		/// Loads the table from the given field table file, with the overrides and extended
		/// descriptions files beside it when they are there.
		/// </summary>
		public void PreloadFields(string fieldsFileName, string[] fields)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(fieldsFileName));
			_table.LoadAll(fieldsFileName, Beside(folder, "bbfields.ovr"), Beside(folder, "bbfields.ext"));
		}

		public void EmptyTables()
		{
			_table.EmptyTables();
		}

		private static string Beside(string folder, string fileName)
		{
			string path = Path.Combine(folder, fileName);
			return File.Exists(path) ? path : String.Empty;
		}
	}
}
