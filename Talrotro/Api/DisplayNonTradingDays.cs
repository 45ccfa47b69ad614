namespace Talrotro.Api
{
	/// <summary>
	/// Specifies which non-trading days are included in historical data.
	/// </summary>
	public enum DisplayNonTradingDays
	{
		/// <summary>Omit non-trading days</summary>
		Omit			= 0,

		/// <summary>Include weekdays</summary>
		Week			= 64,

		/// <summary>Include all calendar days</summary>
		AllCalendar		= 128,
	}
}
