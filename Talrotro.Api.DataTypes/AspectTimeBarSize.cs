namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Bar sizes of an intraday request, in minutes; Raw (0) asks for the ticks themselves.
	/// </summary>
	public enum AspectTimeBarSize
	{
		Raw = 0
	}
}
