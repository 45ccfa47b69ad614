using System;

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
	/// A currency, known by its ISO code.
	/// </summary>
	[Serializable]
	public sealed class Currency
	{
		private readonly string _code;

		public Currency(string code)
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
