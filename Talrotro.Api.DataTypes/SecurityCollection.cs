using System;
using System.Collections.Generic;
using Talrotro.Util.Collections;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// An ordered list of <see cref="Security"/>s.
	/// </summary>
	[Serializable]
	public class SecurityCollection : TypedList<Security>, ISecurityList
	{
		public SecurityCollection()
		{
		}

		public SecurityCollection(Security[] securities) : base(securities)
		{
		}

		private SecurityCollection(SecurityCollection securities, bool readOnly) : base(securities, readOnly)
		{
		}

		/// <summary>
		/// A read-only view of the collection; later changes to it show through the view.
		/// </summary>
		public static SecurityCollection ReadOnly(SecurityCollection securities)
		{
			if (securities == null)
				throw new ArgumentNullException("securities");
			return new SecurityCollection(securities, true);
		}

		/// <summary>Adds the security with this name.</summary>
		public int Add(string securityName)
		{
			return Add(new Security(securityName));
		}

		public void AddRange(SecurityCollection securities)
		{
			AddRange(securities.Items);
		}

		public SecurityCollection GetRange(int arrayIndex, int arrayCount)
		{
			return new SecurityCollection(Items.GetRange(arrayIndex, arrayCount).ToArray());
		}

		public ISecurityEnumerator GetEnumerator()
		{
			return new SecurityEnumerator(this);
		}

		private sealed class SecurityEnumerator : Enumerator, ISecurityEnumerator
		{
			public SecurityEnumerator(SecurityCollection securities) : base(securities)
			{
			}
		}
	}

	/// <summary>
	/// An ordered list of currencies, one a security of a history request.
	/// </summary>
	[Serializable]
	public class CurrencyCollection : TypedList<MetaData.Currency>, ICurrencyList
	{
		public CurrencyCollection()
		{
		}

		public CurrencyCollection(MetaData.Currency[] currencies) : base(currencies)
		{
		}

		private CurrencyCollection(CurrencyCollection currencies, bool readOnly) : base(currencies, readOnly)
		{
		}

		/// <summary>
		/// A read-only view of the collection; later changes to it show through the view.
		/// </summary>
		public static CurrencyCollection ReadOnly(CurrencyCollection currencies)
		{
			if (currencies == null)
				throw new ArgumentNullException("currencies");
			return new CurrencyCollection(currencies, true);
		}

		/// <summary>Adds the currency with this ISO code, which the currency table must know.</summary>
		public int Add(string currencyCode)
		{
			return Add(new MetaData.Currency(currencyCode, true));
		}

		public void AddRange(CurrencyCollection currencies)
		{
			AddRange(currencies.Items);
		}

		public CurrencyCollection GetRange(int arrayIndex, int arrayCount)
		{
			return new CurrencyCollection(Items.GetRange(arrayIndex, arrayCount).ToArray());
		}

		public ICurrencyEnumerator GetEnumerator()
		{
			return new CurrencyEnumerator(this);
		}

		private sealed class CurrencyEnumerator : Enumerator, ICurrencyEnumerator
		{
			public CurrencyEnumerator(CurrencyCollection currencies) : base(currencies)
			{
			}
		}
	}
}
