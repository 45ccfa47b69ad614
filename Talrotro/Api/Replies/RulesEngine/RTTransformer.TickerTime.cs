using System;

using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Api.Diagnostics;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Replies.RulesEngine
{
	/// <summary>
	/// Summary description for RTTransformer.
	/// </summary>
	internal partial class RTTransformer : IDisposable
	{
		/// <summary>
		/// Operation codes are fixed numbers, so keep each value as it is when adding or reordering
		/// members.
		/// </summary>
		private enum TransformOperation
		{
			Replace = 0,
			Add = 1,
			Subtract = 2,
			Multiply = 3,
			Divide = 4,
			OriginalPaint = 5,
			YesNo = 6,
			Collection = 7,
		}

		/// <summary>
		/// Values continue straight after the weather range below; a new energy flag must not reuse
		/// 97 to 105.
		/// </summary>
		private enum eENERGY_RELATED_FLAGS
		{
			bTickFIXING_RATE_REALTIME	= 96,
		}

		/// <summary>
		/// Consecutive values 97 to 105. Adding a flag here should take 106 or higher so it does
		/// not collide with the energy flag at 96.
		/// </summary>
		private enum eWEATHER_RELATED_FLAGS
		{
			bTickHIGH_TEMP_REALTIME		= 97,
			bTickLOW_TEMP_REALTIME		= 98,
			bTickMEAN_TEMP_REALTIME		= 99,
			bTickHEATING_DAYS_REALTIME	= 100,
			bTickCOOLING_DAYS_REALTIME	= 101,
			bTickREL_HUMIDITY_REALTIME	= 102,
			bTickWIND_SPEED_REALTIME	= 103,
			bTickWEATHER_CODE_REALTIME	= 104,
			bTickPRECIPITATION_REALTIME	= 105,
		}

		/// <summary>
		/// Offset in seconds added to tick times. Reads and writes go through _TzaLock so a reader
		/// never sees a half-applied update.
		/// </summary>
		public int TimezoneSecFromNY
		{
			// The AddToTickerTime overloads read _tza directly without this lock, so each overload
			// may see a different value if it changes mid-call.
			get { lock (_TzaLock) return _tza; }
			set { lock (_TzaLock) _tza = value; }
		}

		// ------------------------------------------------------
		public object AddToTickerTime (int date, int time)
		{
       		// DateTime.MinValue stands for "no exchange date", so the shifted value keeps its own
       		// date.
       		return AddToTickerTime (date, time, DateTime.MinValue);
		}

		/// <summary>
		/// Returns either a DateTime or a ReplyError, so callers must check the type before
		/// casting.
		/// </summary>
		public object AddToTickerTime (int date, int time, DateTime exchangeDate)
		{
			// The invalid marker means no timezone data has arrived yet; report that rather than
			// return an unshifted time.
			if (_tza == ReplyProcessor._InvalidTzaValue)
				return new ReplyError(AvailableErrorCode.NATimAdj);

			// A missing date becomes 0 and a missing time becomes -1, so a single check below can
			// detect when both are absent.
			int d = (date == FloatConv.BBValMissing) ? 0 : date;
			int t = (time == FloatConv.BBValMissing) ? -1 : time;

			// A tick with neither date nor time cannot be placed, so it is reported as having no
			// trade.
			if (d == 0 && t == -1)
				return new ReplyError(AvailableErrorCode.NATrd);

			DateTime dt = TalrotroDateTime.BlpToCalendar (d, t);

			// With a zero offset there is nothing to add. An unparsable value (MinValue) is
			// returned as it is and not shifted.
			if (_tza == 0 || dt == DateTime.MinValue)
				return dt;

			// Example: _tza = -18000 gives a shift of minus 5 hours.
			TimeSpan ts = new TimeSpan (0, 0, _tza);

			try
			{
				bool timeValueEncountered = false;
				// Date 1/1/1 marks a time-only value; remember that now because the shift below
				// can move the day.
				if ((dt.Year == 1) && (dt.Month == 1) && (dt.Day == 1))
				{
					timeValueEncountered = true;
					dt = new DateTime(2, 2, 2, dt.Hour, dt.Minute, dt.Second);
				}
				// Time-only values were moved to 2/2/2 above, so a negative offset on an early
				// time stays above DateTime.MinValue.
				dt += ts;
				// When an exchange date is supplied, only the shifted clock time is kept and the
				// date is taken from the exchange.
				if (exchangeDate != DateTime.MinValue)
					dt = new DateTime (exchangeDate.Year, exchangeDate.Month, exchangeDate.Day, dt.Hour, dt.Minute, dt.Second);
				else  if (timeValueEncountered)
					dt = new DateTime(1, 1, 1, dt.Hour, dt.Minute, dt.Second);
			}
			catch(ArgumentOutOfRangeException)
			{
				// Any out-of-range result collapses to MinValue, not to an error object.
				dt = DateTime.MinValue;
			}

			return dt;
		}

		public object AddToTickerTime (DateTime dtValue)
		{
			return AddToTickerTime (dtValue, DateTime.MinValue);
		}

		/// <summary>
		/// Unlike the int overload, a zero offset here is reported as an error rather than returned
		/// unchanged.
		/// </summary>
		public object AddToTickerTime(DateTime dtValue, DateTime exchangeDate)
		{
			if (_tza == 0 || _tza == ReplyProcessor._InvalidTzaValue)
				return new ReplyError(AvailableErrorCode.NATimAdj);

			// MinValue means no value, so there is nothing to shift.
			if (dtValue == DateTime.MinValue)
				return new ReplyError(AvailableErrorCode.NAAvailable);

			TimeSpan ts = new TimeSpan(0, 0, _tza);

			bool timeValueEncountered = false;

			// Time-only values arrive dated 1/1/1. Moving them to 2/2/2 keeps a negative shift
			// from going below DateTime.MinValue. Example: 00:30 with -3600 becomes 2/1/2 23:30,
			// not an exception.
			if (dtValue.Day == 1 && dtValue.Month == 1 && dtValue.Year == 1)
			{
				timeValueEncountered = true;
				// Bring dateValue into a range so that it doesn't change next time when adding timezone offset.
				// Adding this value to 1/1/1 will get either 23:xx or 00:xx for a TZ offset, so I picked a value
				// in the middle.  Might be a simpler way to do this...
				dtValue = new DateTime(2,2,2, dtValue.Hour, dtValue.Minute, dtValue.Second);	
			}

			// The shift may cross midnight; the branches below restore the intended date.
			dtValue += ts;

			if (exchangeDate != DateTime.MinValue)
				dtValue = new DateTime (exchangeDate.Year, exchangeDate.Month, exchangeDate.Day, dtValue.Hour, dtValue.Minute, dtValue.Second);
			else if (timeValueEncountered)
			{
				// After the move to 2/2/2 the date almost always differs from 1/1/1, so in
				// practice this puts the time back on 1/1/1 and keeps only the clock part.
				if (dtValue.Day != 1 || dtValue.Month != 1)
					dtValue = new DateTime(1, 1, 1, dtValue.Hour, dtValue.Minute, dtValue.Second);
			}

			return dtValue;
		}

		/// <summary>
		/// Releases references and clears the maps. Any later call that uses _mapFields or
		/// _mapSecurityExtras will hit null.
		/// </summary>
		public void Dispose()
		{
			_fieldTable	 = null;
			_securityCache = null;

			// Clear runs before the reference is dropped, so other holders of the same map also
			// see it empty.
			_mapFields.Clear ();
			_mapFields = null;

			_mapSecurityExtras.Clear();
			_mapSecurityExtras = null;
		}
		// ------------------------------------------------------


		public class SecurityExtras
		{
			/// <summary>
			/// Per-security state kept between real-time updates.
			/// </summary>
			public bool			_yestDiffLast		= false;

			public bool			_isLondonSecurity	= false;	// Is Stock security Traded in London - special case
			public bool			_isNewDayPending	= false;
			public TimeSpan		_lastTrnarndTime;

			public bool			_headerComplete		= false;	// Indicates whether header update Is Complete
			public bool			_headerWaiting		= false;	// Used in case of simulated ticks
			public bool			_isWeatherAlias		= false;
			public bool			_isEnergy			= false;

			public byte[]		_objectID			= null;
			public long			_rtID				= 0;
			public bool			_headerError		= false;
			public bool			_useAdjustedPrice	= false;	// use price that was calculated by the adjustment factor
			public double		_pdfePrice;
			public double		_pdfeAdjustedPrice;
			public bool			_isYieldQuotedSecurity;

			public DateTime		_marketDayDate		= DateTime.MinValue;
			public DateTime		_lastTradeDate		= DateTime.MinValue;

			public bool			_subscriptionError	= false;
		}
	}
}
