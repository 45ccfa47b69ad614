namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Period unit
	/// </summary>
	public enum PeriodUnit : byte
	{
		/// <summary>
		/// Not specified
		/// </summary>
		None = 0x00,

		/// <summary>
		/// Day
		/// </summary>
		Day = 0x01,

		/// <summary>
		/// Week
		/// </summary>
		Week = 0x02,

		/// <summary>
		/// Month
		/// </summary>
		Month = 0x03,

		/// <summary>
		/// Quarter
		/// </summary>
		Quarter = 0x04,

		/// <summary>
		/// Semi-annual
		/// </summary>
		SemiAnnual = 0x05,

		/// <summary>
		/// Year
		/// </summary>
		Year = 0x06
	}
}
