namespace Talrotro.Api
{
	/// <summary>
	/// Indicates the type of request the has been received in the ReplyProcessor and run thru the Rules Engine
	/// </summary>
	internal enum RequestType
	{
		/// <summary>
		/// Starts at 0 and is numbered implicitly, so reordering changes the stored values.
		/// </summary>
		RequestForHistory = 0,
		RequestForIntradayBars,
		RequestForIntradayRaw,
		RequestForRawData,
		RequestForRealtime,
		RequestForStatic,
		RequestForStaticOverride,
		RequestForTickStream,
		RequestForHeader,
		RequestForExcelReporting,
		/// <summary>
		/// Last member; a new request type added after it leaves all existing values unchanged.
		/// </summary>
		AmbiguousRequest,
	};
}
