/*
 * Runs one background thread that calls every subscribed Tick handler and then sleeps TickTime
 * milliseconds (45000 by default), without end. Each handler is stored as a weak reference to its
 * target plus its method, so subscribing does not keep an object alive, and handlers whose target
 * was collected are removed on the next pass. The single instance and its thread are created when
 * the class is first used.
 */
using System;
using System.Collections;
using System.Threading;
using System.Reflection;

namespace Talrotro.PriroRa.Transport
{
	public sealed class TickThread
	{
		public delegate void TickHandler();

		public event TickHandler Tick
		{
			add
			{
				lock(_eventsList.SyncRoot)
				{
					// Rejected because the weak reference needs an instance to point at.
					if (value.Target == null)
						throw new System.ArgumentException("static methods are not supported.");

					_eventsList.Add(new EventInfo(new WeakReference(value.Target), value.Method));
					value = null;
				}
			}
			remove
			{
				lock(_eventsList.SyncRoot)
				{
					object evt = null;
					foreach (EventInfo ei in _eventsList)
					{
						// Matches on target and method and removes only the first match, so a
						// handler added twice must be removed twice.
						if (ei.Target == value.Target && ei.Method == value.Method)
						{
							evt = ei;
							break;
						}
					}
					if (evt != null)
					_eventsList.Remove(evt);
				}
			}		
		}

		private ArrayList _eventsList;
		private static TickThread _this = new TickThread();

		public static TickThread Instance
		{
			get { return _this; } 
		}

		private class EventInfo
		{
			private WeakReference _wr;
			private MethodInfo _mi;

			internal EventInfo(WeakReference wr, MethodInfo mi)
			{
				_wr = wr;
				_mi = mi;
			}

			internal object Target
			{
				get { return _wr.Target; }
			}

			internal MethodInfo Method
			{
				get { return _mi; }
			}
		}

		private int _tickTime;

		public int TickTime
		{
			get { return _tickTime; }
			set { _tickTime = value; }
		}

		private Thread _thread;

		private TickThread()
		{
			_eventsList = new ArrayList();
			_tickTime = 45000; //45 seconds

			_thread = new Thread(new ThreadStart(RunTicks));
			_thread.IsBackground = true;
			_thread.Start();
		}

		private void RunTicks()
		{
			ArrayList expired = new ArrayList();
			ArrayList recent = new ArrayList();
			object[] parms = new object[0];

			while(true)
			{
				// Handlers run while this lock is held, so Add and Remove on other threads wait
				// for the pass to end; a handler may subscribe on its own thread because the loop
				// iterates the separate recent list.
				lock(_eventsList.SyncRoot)
				{
					//collect living objects
					foreach (EventInfo ei in _eventsList)
					{
						object o = ei.Target;

						if (o == null)
							expired.Add(ei);
						else
							recent.Add(ei);
					}

					//invoke
					foreach (EventInfo ei in recent)
					{
						// Exceptions from a handler, wrapped by Invoke, are discarded so that one
						// failure does not stop the other handlers or the thread.
						try
						{
							object o = ei.Target;
							if (o != null)
								ei.Method.Invoke(o, parms);
							else
								expired.Add(ei);
						}
						catch
						{
						}
					}
					//clean up
					foreach (EventInfo ei in expired)
					{
						_eventsList.Remove(ei);
					}
					recent.Clear();
					expired.Clear();
				}
				// Sleeps outside the lock; a changed TickTime takes effect after the current
				// sleep.
				Thread.Sleep(_tickTime);
			}
		}
	}
}
