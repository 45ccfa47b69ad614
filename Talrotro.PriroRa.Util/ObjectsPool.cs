/*
 * Holds a queue of disposable objects that subclasses share under _objLock. The capacity is only
 * recorded here, and subclasses enforce it when adding.
 */
using System;
using System.Collections.Generic;


namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Summary description for class ObjectsPool.
	/// </summary> 
	public class ObjectsPool<T> : IDisposable where T:IDisposable
	{
		#region private data
		protected Queue<T> _objects;
		protected object _objLock = new Object();

		private int _poolCapacity;
		#endregion
		#region constructors
		protected ObjectsPool(int count)
		{
			_poolCapacity = count;
			// The count only presizes the queue, which can still grow past it.
			_objects = new Queue<T>(count);
		}
		#endregion
		#region properties
		public int Count
		{
			get
			{
				lock (_objLock)
				{
					return _objects.Count;
				}
			}
		}
		public int Capacity
		{
			get
			{
				return _poolCapacity;
			}
		}
		#endregion
		#region methods
		public virtual void Dispose()
		{
			if (_objects != null)
			{
				try
				{
					// If one Dispose throws, the remaining objects are skipped, but the finally
					// still empties the queue.
					foreach (T o in _objects)
					{
						IDisposable disposable = (IDisposable) o;
						disposable.Dispose();
					}
				}
				catch(Exception)
				{
					//ignore should be ok
				}
				finally
				{
					_objects.Clear();
				}
			}
		}
		#endregion
	}
}
