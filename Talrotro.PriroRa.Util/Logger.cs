using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Provides tracing for the talrotro api.
	/// </summary>
	public sealed class Logger
	{
		#region private data
		private static TraceSwitch _traceSwitch;

		private static string _file;
		#endregion

		#region properties

		/// <summary>
		/// Gets the log file name.
		/// </summary>
		/// <value>The log file.</value>
		public static string LogFile
		{
			get { return _file; }
			set { _file = value; }
		}

		/// <summary>
		/// Gets or sets the trace level.
		/// </summary>
		/// <value>The level.</value>
		public static TraceLevel Level
		{
			// Reading Level ends any temporary level at once: the timer is cancelled and the
			// production level restored.
			get
			{
				lock (_timerLock)
				{
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
						_level = _productionLevel;
					}
				}

				return _level;
			}
			set
			{
				// Setting Level changes both the current and the production level and drops any
				// pending revert.
				lock (_timerLock)
				{
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
					}

					_level = value;
					_productionLevel = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the level temp.
		/// </summary>
		/// <value>The level temp.</value>
		public static TraceLevel levelTemp
		{
			get
			{
				lock (_timerLock)
				{
					return _level;
				}
			}
			// Raises or lowers the level only temporarily. After TimerRevertInterval seconds
			// (default 600) the callback restores the production level; another change in the
			// meantime restarts the countdown.
			set
			{
				lock (_timerLock)
				{
					if (_level != value)
					{
						if (_timer == null)
						{
							_timer = new Timer(new TimerCallback(LoggerTimerCallback), _level, _timerRevertInterval * 1000, 0);
						}
						else
						{
							_timer.Change(_timerRevertInterval * 1000, 0);
						}

						_level = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the interval, in seconds, after which a temporary level reverts.
		/// </summary>
		/// <value>The revert interval.</value>
		public static long TimerRevertInterval
		{
			get { return _timerRevertInterval; }
			set { _timerRevertInterval = value; }
		}
		#endregion

		#region methods
		private static void LoggerTimerCallback(object state)
		{
			// The timer state is the level from before the change, but the revert uses
			// _productionLevel instead.
			TraceLevel origLevel = (TraceLevel)state;

			lock (_timerLock)
			{
				if (_timer == null)
					return;

				_level = _productionLevel;
				_timer.Dispose();
				_timer = null;
			}
		}

		/// <summary>
		/// These initializers run before the static constructor body, so the trace switch can
		/// override the production level.
		/// </summary>
		private static object _timerLock = new object();
		private static long _timerRevertInterval = 600;
		private static Timer _timer = null;
		private static TraceLevel _productionLevel = TraceLevel.Warning;
		private static TraceLevel _level = _productionLevel;

		#endregion

		#region constructors

		static Logger()
		{
			_traceSwitch = new TraceSwitch("TalrotroApiTraceSwitch", "TalrotroApiTraceSwitch");
			// A switch configured as Off leaves the Warning default in place, so config alone
			// cannot silence logging here.
			if (_traceSwitch.Level != TraceLevel.Off)
			{
				_productionLevel = _traceSwitch.Level;
				_level = _traceSwitch.Level;
			}
		}

		#endregion

		#region static methods

		/// <summary>
		/// Writes to log if specified level is greater than log level.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="msg">The MSG.</param>
		public static void WriteIf(TraceLevel level, string msg)
		{
			try
			{
				// WriteIf skips the level check that WriteLineIf does first, so the message is
				// built even when filtered.
				Trace.WriteIf(level <= _level, msg);	 
			}
			catch (Exception)
			{
				//ignore exception
			}
		 
		}

		/// <summary>
		/// Writes the specified MSG.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		public static void Write(string msg)
		{
			try
			{
				Trace.Write(msg);
			}
			catch (Exception)
			{
				//ignore
			}
		}

		/// <summary>
		/// Writes the line if.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="msg">The MSG.</param>
		public static void WriteLineIf(TraceLevel level, string msg)
		{
			try
			{
				// Check the level first since WriteIf may have a performance penalty.
				if ( level <= _level )
				    Trace.WriteLineIf(true, Logger.CurrentTimestamp + Logger.ProcessId + Logger.AppDomainId + Logger.ThreadId + msg, level.ToString());
			}
			catch (Exception)
			{
				//ignore
			}
		}
		/// <summary>
		/// Writes the line if.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="msg">The format.</param>
		/// <param name="args">The args.</param>
		public static void WriteLineIf(TraceLevel level, string msg, params object[] args)
		{
			try
			{
				// Check the level first since WriteIf may have a performance penalty.
				if ( level <= _level )
				    Trace.WriteLineIf(true, String.Format(Logger.CurrentTimestamp + Logger.ProcessId + Logger.AppDomainId + Logger.ThreadId + msg, args), level.ToString());
			}
			catch (Exception)
			{
				//ignore
			}
		}

		/// <summary>
		/// Writes the line.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="msg">The MSG.</param>
		/// <param name="bin">The bin.</param>
		/// <param name="ct">The ct.</param>
		public static void WriteLineIf(TraceLevel level, string msg, byte[] bin, int ct)
		{
			if (level <= _level)
			{
				WriteLine(msg, bin, ct);
			}
		}

		/// <summary>
		/// Writes the line.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="bin">The bin.</param>
		/// <param name="ct">The ct.</param>
		public static void WriteLine(string msg, byte[] bin, int ct)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(Logger.CurrentTimestamp + Logger.ProcessId + Logger.AppDomainId + Logger.ThreadId);
				sb.Append(msg);
				sb.Append("\r\n");

				HexDump hd = new HexDump(bin, ct);
				sb.Append(hd.ToString());

				Trace.WriteLine(sb.ToString());
			}
			catch (Exception)
			{
				//ignore
			}
		}

		/// <summary>
		/// Writes the line.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		public static void WriteLine(string msg)
		{
			try
			{
				Trace.WriteLine(CurrentTimestamp + msg);
			}
			catch (Exception)
			{
				//ignore
			}
		}

		private static string CurrentTimestamp
		{
			get
			{
				DateTime dt = DateTime.Now;
				StringBuilder sb = new StringBuilder();

				sb.Append(String.Format(@"<{0,2:00}/{1,2:00}-{2,2:00}:{3,2:00}:{4,2:00}.{5,3:000}> ", dt.Month,
					dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond));

				return sb.ToString();
			}
		}

		private static string ProcessId
		{
			get
			{
				return (@"Process<" + Process.GetCurrentProcess().Id.ToString() + "> ");
			}
		}

		private static string AppDomainId
		{
			get
			{
				// Hash codes identify the domain and thread only loosely, not as stable ids.
				return (@"AppDomain<" + AppDomain.CurrentDomain.GetHashCode().ToString() + "> ");
			}
		}

		private static string ThreadId
		{
			get
			{
				return (@"Thread<" + Thread.CurrentThread.GetHashCode().ToString() + "> ");
			}
		}
		#endregion
	}
}
