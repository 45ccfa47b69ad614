namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// QUALIFIER
	/// </summary>
	public enum QUALIFIER
	{
		/// <summary>No qualifier</summary>
		QUALIFIER_NONE = 0,
		/// <summary>AIBD</summary>
		AIBD = 728,
		/// <summary>AUSTRIA</summary>
		AUSTRIA = 719,
		/// <summary>BELG</summary>
		BELG = 717,
		/// <summary>CEDEL</summary>
		CEDEL = 707,
		/// <summary>CINS</summary>
		CINS = 729,
		/// <summary>COMMON</summary>
		COMMON = 714,
		/// <summary>CUSIP</summary>
		CUSIP = 702,
		/// <summary>CUSIP8</summary>
		CUSIP8 = 715,
		/// <summary>CUSIPX</summary>
		CUSIPX = 731,
		/// <summary>DENMRK</summary>
		DENMRK = 718,
		/// <summary>DUTCH</summary>
		DUTCH = 711,
		/// <summary>EUROCLR</summary>
		EUROCLR = 703,
		/// <summary>FIRMID</summary>
		FIRMID = 726,
		/// <summary>FRENCH</summary>
		FRENCH = 713,
		/// <summary>IRISH</summary>
		IRISH = 738,
		/// <summary>ISIN</summary>
		ISIN = 710,
		/// <summary>ISMA</summary>
		ISMA = 704,
		/// <summary>ITALY</summary>
		ITALY = 723,
		/// <summary>JAPAN</summary>
		JAPAN = 716,
		/// <summary>JNCOMNUM</summary>
		JNCOMNUM = 724,
		/// <summary>LUXEMBRG</summary>
		LUXEMBRG = 720,
		/// <summary>MALAYSIA</summary>
		MALAYSIA = 739,
		/// <summary>MISC</summary>
		MISC = 727,
		/// <summary>NORWAY</summary>
		NORWAY = 722,
		/// <summary>RGA</summary>
		RGA = 709,
		/// <summary>SCM</summary>
		SCM = 732,
		/// <summary>STCM</summary>
		STCM = 734,
		/// <summary>SEDOL1</summary>
		SEDOL1 = 705,
		/// <summary>SEDOL2</summary>
		SEDOL2 = 706,
		/// <summary>SICOVAM</summary>
		SICOVAM = 713,
		/// <summary>SPAIN</summary>
		SPAIN = 725,
		/// <summary>SWEDEN</summary>
		SWEDEN = 721,
		/// <summary>TCA</summary>
		TCA = 737,
		/// <summary>TCM</summary>
		TCM = 701,
		/// <summary>TICKERDIV</summary>
		TICKERDIV = 735,
		/// <summary>TICKERX</summary>
		TICKERX = 730,
		/// <summary>TICKER</summary>
		TICKER = 733,
		/// <summary>VALOREN</summary>
		VALOREN = 712,
		/// <summary>WERTP</summary>
		WERTP = 708,
		/// <summary>BBGID</summary>
		BBGID = 760,
		/// <summary>BUID</summary>
		BUID = 761
	}
}
