using System;
using System.Diagnostics;

namespace Talrotro.Util
{
	/// <summary>
	/// Writes to the program's trace log (Talrotro.PriroRa.Util.Logger) from code that must go on
	/// whatever the log does.
	/// </summary>
	public static class LoggerFacade
	{
		public static void SafeWrite(TraceLevel level, string message, System.Exception exception)
		{
			try
			{
				Talrotro.PriroRa.Util.Logger.WriteLineIf(level, "{0}: {1}", message, exception);
			}
			catch
			{
			}
		}
	}
}
