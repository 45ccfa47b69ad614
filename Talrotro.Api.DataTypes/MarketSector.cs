using System;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// MARKETSECTOR
	/// </summary>
	public enum MARKETSECTOR
	{
		/// <summary>Govt</summary>
		Govt = 7,
        /// <summary>Corporate</summary>
		Corp = 8,
		/// <summary>Mortgage</summary>
		Mtge = 11,
		/// <summary>Money market</summary>
		M_Mkt = 6,
		/// <summary>Municipals</summary>
		Muni = 3,
		/// <summary>Preferred stocks</summary>
		Pfd = 4,
		/// <summary>Equity</summary>
		Equity = 2,
		/// <summary>Commodities</summary>
		Comdty = 1,
		/// <summary>Indices</summary>
		Index = 9,
		/// <summary>Currencies</summary>
		Curncy = 10,
		/// <summary>Client</summary>
		Client = 5,
		/// <summary>Corporate Actions</summary>
		Action = 12
	}
}
