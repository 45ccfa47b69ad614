namespace Talrotro.Api
{
	/// <summary>
	/// Specifies the periodicity of historical data.
	/// </summary>
	public enum Periodicity
	{
		/// <summary>Actual daily</summary>
		ActualDaily				= 0x50000001,

		/// <summary>Actual weekly</summary>
		ActualWeekly			= 0x50000006,

		/// <summary>Actual monthly</summary>
		ActualMonthly			= 0x50000007,

		/// <summary>Actual quarterly</summary>
		ActualQuaterly			= 0x50000008,

		/// <summary>Actual semi-annually</summary>
		ActualSemiAnnually		= 0x50000005,

		/// <summary>Actual annual</summary>
		ActualAnnual			= 0x50000009,

		/// <summary>Calendar daily</summary>
		CalendarDaily			= 0x60000001,

		/// <summary>Calendar weekly</summary>
		CalendarWeekly			= 0x60000006,

		/// <summary>Calendar monthly</summary>
		CalendarMonthly			= 0x60000007,

		/// <summary>Calendar quarterly</summary>
		CalendarQuaterly		= 0x60000008,

		/// <summary>Calendar semi-annually</summary>
		CalendarSemiAnnually	= 0x60000005,

		/// <summary>Calendar annual</summary>
		CalendarAnnual			= 0x60000009,

		/// <summary>Fiscal quarterly</summary>
		FiscalQuaterly			= 0x70000008,

		/// <summary>Fiscal semi-annually</summary>
		FiscalSemiAnnually		= 0x70000005,

		/// <summary>Fiscal annual</summary>
		FiscalAnnual			= 0x70000009,

		/// <summary>Legacy daily</summary>
		LegacyDaily				= 1,

		/// <summary>Legacy weekly</summary>
		LegacyWeekly			= 6,

		/// <summary>Legacy monthly</summary>
		LegacyMonthly			= 7,

		/// <summary>Legacy quarterly</summary>
		LegacyQuarterly			= 8,

		/// <summary>Legacy semi-annually</summary>
		LegacySemiAnnually		= 5,

		/// <summary>Legacy annually</summary>
		LegacyAnnually			= 9,

		/// <summary>Default periodicity</summary>
		Default					= 0,
	}
}
