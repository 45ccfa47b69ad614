/*
 * The parameterless constructor carries a fixed message telling the caller to run
 * MarketDataAdapter.Startup(); the other constructor takes any message text.
 */
using System;

namespace Talrotro.Api
{
	public class MarketDataAdapterNotStartedException : ApplicationException
	{
		const string _adapterNotStartedErrMsg = "The Talrotro MarketDataAdapter has not been started. You must call " +
			"\"MarketDataAdapter.Startup()\".";

		public MarketDataAdapterNotStartedException() : base(_adapterNotStartedErrMsg)
		{
		}
		
		public MarketDataAdapterNotStartedException(string msg) : base(msg)
		{
		}
	}
} // namespace Talrotro.Api
