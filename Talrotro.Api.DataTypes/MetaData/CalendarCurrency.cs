using System;
using System.Xml;

namespace Talrotro.Api.DataTypes.MetaData
{
	/// <summary>
	/// A trading calendar, known by its code.
	/// </summary>
	[Serializable]
	public sealed class Calendar
	{
		private readonly string _code;

		public Calendar(string code)
		{
			if (code == null)
				throw new ArgumentNullException("code");
			_code = code;
		}

		public string Code
		{
			get { return _code; }
		}

		public override bool Equals(object obj)
		{
			Calendar rhs = obj as Calendar;
			return rhs != null && rhs._code == _code;
		}

		public override int GetHashCode()
		{
			return _code.GetHashCode();
		}

		public override string ToString()
		{
			return _code;
		}
	}

	/// <summary>
	/// A currency: its ISO code and the code the history service knows it by.
	/// </summary>
	[Serializable]
	public sealed class Currency
	{
		/// <summary>
		/// The currency a history request asks in when it names none (code 1, US dollars).
		/// </summary>
		public static readonly Currency Default = new Currency("USD", 1);

		private readonly string _code;
		private readonly int _blpCode;

		/// <summary>
		/// The currency with this ISO code, as the currency table knows it.
		/// </summary>
		/// <param name="validate">When true, a code the table doesn't know throws
		/// ArgumentException; otherwise it gets code 0.</param>
		public Currency(string code, bool validate)
		{
			if (code == null)
				throw new ArgumentNullException("code");
			_code = code.Trim().ToUpperInvariant();
			Currency known = CurrencyTable.Instance[_code];
			if (known == null && validate)
				throw new ArgumentException("Unknown currency " + code, "code");
			_blpCode = known == null ? 0 : known._blpCode;
		}

		internal Currency(string code, int blpCode)
		{
			_code = code;
			_blpCode = blpCode;
		}

		public string Code
		{
			get { return _code; }
		}

		public int BLPCode
		{
			get { return _blpCode; }
		}

		public void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("Currency");
			writer.WriteAttributeString("code", _code);
			writer.WriteAttributeString("id", _blpCode.ToString());
			writer.WriteEndElement();
		}

		public override bool Equals(object obj)
		{
			Currency rhs = obj as Currency;
			return rhs != null && rhs._code == _code;
		}

		public override int GetHashCode()
		{
			return _code.GetHashCode();
		}

		public override string ToString()
		{
			return _code;
		}
	}
}
