/*
 * Routes MemoryStream requests by size to one process-wide pair of pools: a 512-byte pool of up to
 * 22 streams and a 4096-byte pool of up to 12. The indexer's getter borrows a stream and its
 * setter returns one, and both pick the pool by the same capacity rule. Callers should therefore
 * return a stream with the capacity they asked for.
 */
using System;
using System.Threading;
using System.IO;
namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Summary description for class MemoryPoolMgr.
	/// </summary>
	public sealed class MemoryPoolMgr : IDisposable
	{
		#region private data

		private MemoryPool _smallPool;
		private MemoryPool _largePool;

		private static MemoryPoolMgr _instance = null;
		#endregion
		#region constructors
		private MemoryPoolMgr()
		{
			_smallPool = new MemoryPool(512 , 22);
			_largePool = new MemoryPool(4096, 12);
		}
		#endregion
		#region properties
		public static MemoryPoolMgr Instance
		{
			get
			{
				if (_instance == null)
				{
					MemoryPoolMgr mpm = new MemoryPoolMgr();

					// If another thread stored an instance first, that one is kept and the spare's
					// pools are disposed.
					if (Interlocked.CompareExchange(ref _instance, mpm, null) != null)
					{
						mpm.Dispose();
					}
				}
				return _instance;
			}
		}
		
		public MemoryStream this[int capacity]
		{
			get
			{
				// Reading Logger.Level also ends any temporary trace level and restores the
				// production level.
				if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
				{
					Logger.WriteLine("MemoryPool: small pool count " + this._smallPool.Count +
						". Large pool count " + this._largePool.Count + ".");
				}

				if (_smallPool.StreamCapacity >= capacity)
				{
					return _smallPool.Memory;
				}
				else if (_largePool.StreamCapacity >= capacity)
				{
					return _largePool.Memory;
				}

				// Requests above 4096, such as 10000, get an unpooled stream, and the setter drops
				// such streams without queuing or disposing them.
				return new MemoryStream(capacity);
			}
			set
			{
				if (_smallPool.StreamCapacity >= capacity)
				{
					_smallPool.Memory = value;
				}
				else if (_largePool.StreamCapacity >= capacity)
				{
					_largePool.Memory = value;
				}
			}
		}
		#endregion
		#region methods
		public void Dispose()
		{
			try
			{
				if (_smallPool != null)
				{
					_smallPool.Dispose();
				}
			}
			catch(Exception)
			{
				//ignore should be ok
			}
			try
			{
				if (_largePool != null)
				{
					_largePool.Dispose();
				}
			}
			catch(Exception)
			{
				//ignore should be ok
			}
		}
		#endregion
	}
}
