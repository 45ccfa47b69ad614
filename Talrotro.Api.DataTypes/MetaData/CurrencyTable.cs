using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Talrotro.Api.DataTypes.MetaData
{
	/// <summary>
	/// The currencies the history service converts to, by ISO code. Each line of a currency table
	/// file reads "ISO code|service code|description". The table shipped with the assembly is
	/// loaded until another is.
	/// </summary>
	public class CurrencyTable : IDisposable
	{
		private const string EmbeddedTable = "Talrotro.Api.DataTypes.MetaData.CurrencyTable.txt";

		private static readonly CurrencyTable _instance = new CurrencyTable(false);

		private readonly Dictionary<string, Currency> _currencies;
		private readonly bool _readOnly;

		private CurrencyTable(bool readOnly)
		{
			_currencies = new Dictionary<string, Currency>(StringComparer.OrdinalIgnoreCase);
			_readOnly = readOnly;
			if (!readOnly)
				LoadCurrency();
		}

		private CurrencyTable(CurrencyTable table)
		{
			_currencies = table._currencies;
			_readOnly = true;
		}

		public static CurrencyTable Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// A read-only view of the table; loading through it is refused.
		/// </summary>
		public static CurrencyTable ReadOnly(CurrencyTable table)
		{
			if (table == null)
				throw new ArgumentNullException("table");
			return new CurrencyTable(table);
		}

		/// <summary>The currency with this ISO code, or null.</summary>
		public Currency this[string code]
		{
			get
			{
				Currency currency;
				lock (_currencies)
				{
					return _currencies.TryGetValue(code, out currency) ? currency : null;
				}
			}
		}

		public int Count
		{
			get { lock (_currencies) { return _currencies.Count; } }
		}

		/// <summary>Loads the table shipped with the assembly.</summary>
		public void LoadCurrency()
		{
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedTable))
			{
				Load(new StreamReader(stream));
			}
		}

		/// <summary>Loads a currency table file.</summary>
		public void LoadCurrency(string path)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				Load(reader);
			}
		}

		public void Dispose()
		{
			if (!_readOnly)
				lock (_currencies) { _currencies.Clear(); }
		}

		private void Load(TextReader reader)
		{
			if (_readOnly)
				throw new NotSupportedException("Read-only CurrencyTable cannot be modified.");
			Dictionary<string, Currency> loaded = new Dictionary<string, Currency>(StringComparer.OrdinalIgnoreCase);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] parts = line.Split('|');
				int blpCode;
				if (parts.Length >= 2 && parts[0].Trim().Length > 0 && int.TryParse(parts[1], out blpCode))
				{
					string code = parts[0].Trim().ToUpperInvariant();
					loaded[code] = new Currency(code, blpCode);
				}
			}
			lock (_currencies)
			{
				_currencies.Clear();
				foreach (KeyValuePair<string, Currency> entry in loaded)
					_currencies.Add(entry.Key, entry.Value);
			}
		}
	}
}
