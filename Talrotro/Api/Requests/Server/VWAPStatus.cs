namespace Talrotro.Api.Requests.Server
{
	/// <summary>
	/// Summary description for VWAPStatus.
	/// </summary>
	internal enum VWAPStatus
	{
		/// <summary>
		/// Default value 0 means no VWAP is applied.
		/// </summary>
		NoVWAP,
		VanillaVWAP,
		TimeSlicedVWAP,
	}
}
