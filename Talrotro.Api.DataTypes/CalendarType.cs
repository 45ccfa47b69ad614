namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Calendar type
	/// </summary>
	public enum CalendarType : byte
	{
		/// <summary>
		/// Not specified
		/// </summary>
		None = 0x00,

		/// <summary>
		/// Real time information of current period
		/// </summary>
		Actual = 0x01,

		/// <summary>
		/// Calendar type
		/// </summary>
		Calendar = 0x02,

		/// <summary>
		/// Fiscal type
		/// </summary>
		Fiscal = 0x03
	}
}
