/*
 * Declares field-only structs for tick values. Most pair a double Price, or a Yield in the yield
 * pair, with an int Size. The market-maker pair add int MktMaker and Value fields, while the
 * weighted-average-spread pair and the BT_SEC pair hold only a Price. BarTick holds a tick type, a
 * time and a value.
 */
using System;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Summary description for Enums.
	/// </summary>
    internal struct BID
	{
        public double Price;
		public int Size;
	}

    internal struct ASK
	{
		public double Price;
		public int Size;
	}

	internal struct BID_YIELD
	{
		public double Yield;
		public int Size;
	}

	internal struct ASK_YIELD
	{
		public double Yield;
		public int Size;
	}

	internal struct ALL_PRICE
	{
		public double Price;
		public int Size;
	}

	internal struct AT_TRADE
	{
		public double Price;
		public int Size;
	}

	internal struct BID_BEST
	{
		public double Price;
		public int Size;
	}

	internal struct ASK_BEST
	{
		public double Price;
		public int Size;
	}

	internal struct BID_MKT_MAKER
	{
		public double Price;
		public int Size;
		public int MktMaker;
		public int Value;
	}

	internal struct ASK_MKT_MAKER
	{
		public double Price;
		public int Size;
		public int MktMaker;
		public int Value;
	}

	internal struct BID_WEIGHTED_AVG_SPREAD
	{
		public double Price;
	}

	internal struct ASK_WEIGHTED_AVG_SPREAD
	{
		public double Price;
	}

	internal struct BT_LSE_LAST
	{
		public double Price;
		public int Size;
	}

	internal struct BarTick
	{
		/// <summary>
		/// The type is written out in full with its namespace, since this file imports only System.
		/// </summary>
		public Talrotro.PriroRa.DataServices.MetaData.TickType Type;
		public DateTime Time;
		public double Value;
	}

	internal struct BT_MID_PRICE
	{
		public double Price;
		public int Size;
	}

	internal struct BT_SEC_BID
	{
		public double Price;
	}

	internal struct BT_SEC_ASK
	{
		public double Price;
	}
}
