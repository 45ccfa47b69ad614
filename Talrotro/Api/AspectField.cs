namespace Talrotro.Api
{
	/// <summary>
	/// Specifies the different aspects of bar data that can be included in an IntradayBarRequest.
	/// </summary>
	public enum AspectField 
	{
		/// <summary>Time</summary>
		AspectTime					= 0,

		/// <summary>Open price</summary>
		AspectOpen					= 1,

		/// <summary>High price during the bar period</summary>
		AspectHigh					= 2,

		/// <summary>Low price during the bar period</summary>
		AspectLow					= 3,
 
		/// <summary>Close price</summary>
		AspectClose					= 4,

		/// <summary>Volume</summary>
		AspectVolume				= 5,
 
		/// <summary>Value</summary>
		AspectValue					= 6,

		/// <summary>Count</summary>
		AspectCount					= 7
	};
}
