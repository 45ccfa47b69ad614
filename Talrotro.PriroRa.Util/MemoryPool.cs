/*
 * Keeps a bounded stock of reusable MemoryStreams of one capacity. Reading Memory dequeues a
 * stream, or makes a new one when none is queued. Assigning a stream to Memory resets it and
 * queues it, or disposes it once the queue already holds Capacity streams.
 */
using System;
using System.IO;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Summary description for class MemoryPool.
	/// </summary> 
	public sealed class MemoryPool : ObjectsPool<MemoryStream>, IDisposable
	{
		#region private data
		private int _streamCapacity;
		#endregion
		#region constructors

		public MemoryPool(int streamCapacity):this(streamCapacity, 10)
		{
		}
		public MemoryPool(int streamCapacity, int count) : base(count)
		{
			_streamCapacity = streamCapacity;
		}
		#endregion
		#region properties
		public MemoryStream Memory
		{
			get
			{
				lock (_objLock)
				{
				    if(this.Count == 0)
				    {
				        return new MemoryStream(_streamCapacity);
				    }
				    else
				    {
				        return _objects.Dequeue();
				    }
				}
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentException("Null memory specified", "value");
				}

				MemoryStream ms = value;
				// Clearing the length first lets Capacity shrink without throwing, so a stream
				// grown to 3000 bytes in a 512 pool goes back to 512.
				ms.SetLength(0);
				ms.Capacity = _streamCapacity;
				ms.Position = 0;

				lock (_objLock)
				{
					if (_objects.Count < Capacity)
					{
						_objects.Enqueue((MemoryStream)value);
					}
					else
					{
						value.Dispose();
						value = null;
					}					
				}
			}
		}
		public int StreamCapacity
		{
			get
			{
				return _streamCapacity;
			}
		}
		#endregion
		#region methods
		public override void Dispose()
		{
			base.Dispose();
		}
		#endregion
	}
}
