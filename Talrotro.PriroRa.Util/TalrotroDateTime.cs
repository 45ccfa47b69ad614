using System;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Conversions between DateTime and the protocol's time values: a time is the number of
	/// seconds since 1970-01-01 UTC, a date is yyyymmdd as an int, and a time of day is the number
	/// of seconds since midnight.
	/// </summary>
	public static class TalrotroDateTime
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// The protocol time of a moment; a local time is converted to UTC first, any other is
		/// taken as UTC.
		/// </summary>
		public static int ToTalrotroTime(DateTime time)
		{
			DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
			return (int)(utc - Epoch).TotalSeconds;
		}

		/// <summary>
		/// The local time of a protocol time.
		/// </summary>
		public static DateTime ToLocalDateTime(int talrotroTime)
		{
			return Epoch.AddSeconds(talrotroTime).ToLocalTime();
		}

		/// <summary>
		/// The date of a yyyymmdd value; throws ArgumentOutOfRangeException when it names no date.
		/// </summary>
		public static DateTime BlpToCalendar(int date)
		{
			return new DateTime(date / 10000, date / 100 % 100, date % 100);
		}

		/// <summary>
		/// A date (yyyymmdd, or 0 for none) with a time of day (seconds since midnight, or a
		/// negative value for none). Values that name no date give DateTime.MinValue.
		/// </summary>
		public static DateTime BlpToCalendar(int date, int time)
		{
			try
			{
				DateTime day = date == 0 ? DateTime.MinValue : BlpToCalendar(date);
				return time < 0 ? day : day.AddSeconds(time);
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
		}
	}
}
