using System;
using System.Collections.Generic;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Keeps a repeated log item from flooding the log: an item is logged at most once per
	/// interval.
	/// </summary>
	public static class SpewFilter
	{
		private static readonly Dictionary<string, DateTime> _lastLogged = new Dictionary<string, DateTime>();

		/// <summary>
		/// True when the item with this key was not logged within the last
		/// <paramref name="intervalMs"/> milliseconds; the caller then logs it.
		/// </summary>
		public static bool MustLogItem(string key, int intervalMs)
		{
			DateTime now = DateTime.UtcNow;
			lock (_lastLogged)
			{
				DateTime last;
				if (_lastLogged.TryGetValue(key, out last) && (now - last).TotalMilliseconds < intervalMs)
				{
					return false;
				}
				_lastLogged[key] = now;
				return true;
			}
		}
	}
}
