using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talrotro.Api.DataTypes
{
    /// <summary>
    /// The anchor of an <see cref="ExtendedDate"/>: an absolute date, a calendar or fiscal period
    /// (for example CQ22020, the second calendar quarter of 2020, anchored at its last day), or one
    /// of the special anchors <see cref="Start"/> (SD), <see cref="End"/> (ED) and the last
    /// reporting period (LRP), which the server resolves. The special anchors are singletons and
    /// are compared by reference.
    /// </summary>
    public sealed class DateAnchor
    {
        /// <summary>The start of the data (SD).</summary>
        public static readonly DateAnchor Start = new DateAnchor( "SD", DateTime.MinValue, CalendarType.None );

        /// <summary>The end of the data (ED).</summary>
        public static readonly DateAnchor End = new DateAnchor( "ED", DateTime.MaxValue.Date, CalendarType.None );

        /// <summary>The last reporting period (LRP).</summary>
        internal static readonly DateAnchor LastReportingPeriod = new DateAnchor( "LRP", DateTime.MaxValue.Date, CalendarType.None );

        private readonly DateTime _date;
        private readonly CalendarType _calendarType;
        // The anchor's text for special and period anchors; null for a plain date.
        private readonly string _code;

        public DateAnchor( DateTime date ) : this( null, date.Date, CalendarType.None ) { }

        public DateAnchor( int year, int month, int day ) : this( new DateTime( year, month, day ) ) { }

        private DateAnchor( string code, DateTime date, CalendarType calendarType )
        {
            _code = code;
            _date = date;
            _calendarType = calendarType;
        }

        /// <summary>
        /// The anchor's date: the date itself, the last day of a period, or the earliest (SD) or
        /// latest (ED, LRP) date for the special anchors.
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
        }

        /// <summary>
        /// Calendar or Fiscal for a period anchor, otherwise None.
        /// </summary>
        public CalendarType CalendarType
        {
            get { return _calendarType; }
        }

        /// <summary>
        /// The date in the given format; special and period anchors give their own text, so that
        /// the text parses back to the same anchor.
        /// </summary>
        public string ToString( string format )
        {
            return _code ?? _date.ToString( format, CultureInfo.InvariantCulture );
        }

        public override string ToString()
        {
            return ToString( "yyyyMMdd" );
        }

        public override bool Equals( object obj )
        {
            DateAnchor rhs = obj as DateAnchor;
            return rhs != null && rhs._date == _date && rhs._calendarType == _calendarType && rhs._code == _code;
        }

        public override int GetHashCode()
        {
            return _date.GetHashCode() ^ (int)_calendarType ^ ( _code == null ? 0 : _code.GetHashCode() );
        }

        /// <summary>
        /// Builds the anchor from the Anchor groups of <see cref="ExtendedDate.ValidationRegex"/>.
        /// </summary>
        internal static DateAnchor ParseInternal( Match match )
        {
            if( match.Groups[ "A1" ].Success )
            {
                return new DateAnchor( ParseDate( match.Groups[ "A1" ].Value, "yyyyMMdd" ) );
            }
            if( match.Groups[ "A2" ].Success )
            {
                return new DateAnchor( ParseDate( match.Groups[ "A2" ].Value, "MM/dd/yyyy" ) );
            }
            if( match.Groups[ "A3" ].Success )
            {
                switch( match.Groups[ "A3" ].Value )
                {
                    case "SD": return Start;
                    case "ED": return End;
                    default: return LastReportingPeriod;
                }
            }

            // A period: type (C or F), unit (Q, S or Y), number (none for a year) and year.
            CalendarType type = ExtendedDate.GetCalendarType( match.Groups[ "AT" ].Value );
            string unit = match.Groups[ "AU" ].Value;
            int number = match.Groups[ "AC" ].Success ? int.Parse( match.Groups[ "AC" ].Value, CultureInfo.InvariantCulture ) : 1;
            int year = int.Parse( match.Groups[ "AY" ].Value, CultureInfo.InvariantCulture );
            int lastMonth = unit == "Q" ? number * 3 : unit == "S" ? number * 6 : 12;
            DateTime periodEnd = new DateTime( year, lastMonth, DateTime.DaysInMonth( year, lastMonth ) );
            return new DateAnchor( match.Groups[ "A4" ].Value, periodEnd, type );
        }

        private static DateTime ParseDate( string text, string format )
        {
            DateTime date;
            if( !DateTime.TryParseExact( text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date ) )
            {
                throw new FormatException( "Invalid Extended Date Format" );
            }
            return date;
        }
    }
}
