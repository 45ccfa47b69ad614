namespace Talrotro.Api
{
	/// <summary>
	/// Specifies the value reported for non-trading days in historical data.
	/// </summary>
	public enum NonTradingDayValue
	{
		/// <summary>Value is determined by the data server</summary>
		TalrotroHandles	= 0,

		/// <summary>Value of the previous day</summary>
		PreviousDay			= 256,

		/// <summary>No value is shown</summary>
		ShowNoNumber		= 512,
	}
}
