using System.Diagnostics;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Diagnostics
{
	/// <summary>
	/// The adapter's statistics: the transport and connection manager counters of
	/// <see cref="GlobalPerfCounters"/> for the session, logged when the session ends.
	/// </summary>
	internal sealed class StatsHandler
	{
		public StatsHandler()
		{
			GlobalPerfCounters.ClearStats("ALL", null);
		}

		public void Exit()
		{
			string[] stats = GlobalPerfCounters.GetStats("ALL");
			for (int i = 0; i + 1 < stats.Length; i += 2)
			{
				Logger.WriteLineIf(TraceLevel.Info, "StatsHandler: {0} = {1}", stats[i], stats[i + 1]);
			}
		}
	}
}
