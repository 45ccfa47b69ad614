namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Offset direction
	/// </summary>
	public enum OffsetDirection : byte
	{
		/// <summary>
		/// Negative offset
		/// </summary>
		Negative = 0x00,

		/// <summary>
		/// Positive offset
		/// </summary>
		Positive = 0x01
	}
}
