/*
 * Wraps a DateTime parsed from the exact invariant format "dd MMM yy HH:mm" and gives it value
 * equality.
 */
using System;
using System.Globalization;

namespace Talrotro.OfficeTools.VersionManager
{
	public class BrivelorVersionDate
	{
		private readonly DateTime versionInfo;

		public BrivelorVersionDate(DateTime versionInfo)
		{
			this.versionInfo = versionInfo;
		}

		/// <summary>
		/// Example: "05 Mar 09 14:30" parses to day 5, month 3, year 2009 at 14:30; any other
		/// layout throws FormatException.
		/// </summary>
		public BrivelorVersionDate(String versionInfo)
		{
			this.versionInfo = DateTime.ParseExact(versionInfo, "dd MMM yy HH:mm", DateTimeFormatInfo.InvariantInfo);
		}

		public int Month
		{
			get { return versionInfo.Month; }
		}

		public int Day
		{
			get { return versionInfo.Day; }
		}

		public int Year
		{
			get { return versionInfo.Year; }
		}

		/// <summary>
		/// Equal only for the same runtime type and the same DateTime, time of day included; the
		/// hash follows the DateTime, so the two agree.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (GetType() != obj.GetType())
			{
				return false;
			}

			BrivelorVersionDate other = (BrivelorVersionDate) obj;
			return versionInfo == other.versionInfo;
		}

		public override int GetHashCode()
		{
			return versionInfo.GetHashCode();
		}
	}
}
