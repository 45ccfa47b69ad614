using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Lists the type of Reply Objects available to the application
	/// </summary>
	/// 
	[CLSCompliant(false)]
	public enum ReplyType
	{
		/// <summary>Header Reply Containing the Column and Row Headings</summary>
		HeaderReply	= 0,

		/// <summary>Portfolio Reply Containing the Portfolio Data</summary>
		InterdayReply,

		/// <summary>Intraday Bars Reply Containing the Intraday Bar Data</summary>
		IntradayBarsReply,

		/// <summary>Intraday Raw Reply Containing the Intraday Raw Data</summary>
		IntradayRawReply,
    
		/// <summary>Intraday Tick Reply Containing as many ticks as possible</summary>
		RawDataReply,

		/// <summary>Static Data Reply Containg the Static Data Elements</summary>
		StaticReply,

		/// <summary>Real Time Ticks in smart Format</summary>	
		TickReply,

		/// <summary>Real Time Ticks in Classic Format</summary>	
		ClassicTickReply,

		/// <summary>Real Time Ticks in Smat Format</summary>	
		SmartTickReply,

		/// <summary>Real Time Ticks in Hybrid Format</summary>	
		HybridTickReply
	};
}
