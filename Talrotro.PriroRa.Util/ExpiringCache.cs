using System;
using System.Collections.Generic;
using System.Threading;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Holds items for a given time; an item not removed by then is handed to its expiry callback.
	/// </summary>
	public class ExpiringCache : IDisposable
	{
		private readonly Dictionary<Guid, Timer> _timers = new Dictionary<Guid, Timer>();

		public void AddItem(Guid key, object item, int milliseconds, WaitCallback onExpire)
		{
			Timer timer = new Timer(state => Expire(key, item, onExpire), null, Timeout.Infinite, Timeout.Infinite);
			lock (_timers)
			{
				Timer old;
				if (_timers.TryGetValue(key, out old))
					old.Dispose();
				_timers[key] = timer;
			}
			timer.Change(milliseconds, Timeout.Infinite);
		}

		/// <summary>
		/// Removes an item before it expires; false when it had gone already.
		/// </summary>
		public bool RemoveItem(Guid key)
		{
			Timer timer;
			lock (_timers)
			{
				if (!_timers.TryGetValue(key, out timer))
					return false;
				_timers.Remove(key);
			}
			timer.Dispose();
			return true;
		}

		public void Dispose()
		{
			lock (_timers)
			{
				foreach (Timer timer in _timers.Values)
					timer.Dispose();
				_timers.Clear();
			}
		}

		private void Expire(Guid key, object item, WaitCallback onExpire)
		{
			if (RemoveItem(key) && onExpire != null)
				onExpire(item);
		}
	}
}
