using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Talrotro.Api.DataTypes
{
    /// <summary>
    /// Represents a date/time offset of a given unit type.
    /// </summary>
    public sealed class DateOffset : ICloneable
    {
        // ^(?<OD>[+-])(?<OC>\d{0,5})(?:(?<OT>[AC])(?<OU>[DWMQSY])|(?<OT>F)(?<OU>[QSY]))$
        internal const string ValidationRegex = @"^(?<OD>[+-])(?<OC>\d{0,5})(?:(?<OT>[AC])(?<OU>[DWMQSY])|(?<OT>F)(?<OU>[QSY]))$";

        private short _count;
        private OffsetDirection _direction;
        private CalendarType _type;
        private PeriodUnit _unit;

        /// <summary>
        /// Creates an offset of <paramref name="count"/> <see cref="PeriodUnit">Periods</see> in the given direction.
        /// </summary>
        /// <param name="direction">Direction of Offset</param>
        /// <param name="count">Number of <see cref="PeriodUnit"/> periods</param>
        /// <param name="type">Offset CalendarType</param>
        /// <param name="unit">Period</param>
        public DateOffset(OffsetDirection direction, short count, CalendarType type, PeriodUnit unit)
        {
            // Validate runs before any field is assigned, so a rejected combination throws and
            // never leaves a half-built instance.
            Validate(direction, count, type, unit);

            _direction = direction;
            _count = count;
            _type = type;
            _unit = unit;
        }

        /// <summary>
        /// Copy Constructor - strict copy
        /// </summary>
        /// <param name="other">Object to Copy</param>
        public DateOffset(DateOffset other)
        {
            _direction = other._direction;
            _count = other._count;
            _type = other._type;
            _unit = other._unit;
        }

        /// <summary>
        /// String-arg constructor
        /// </summary>
        /// <param name="val">A valid Offset String</param>
        public DateOffset(string val)
            : this(Parse(val))
        {
        }

        /// <summary>
        /// Gets the offset direction.
        /// </summary>
        /// <value>The direction.</value>
        public OffsetDirection Direction
        {
            get { return _direction; }
        }
        /// <summary>
        /// Gets the offset count.
        /// </summary>
        /// <value>The count.</value>
        public short Count
        {
            get { return _count; }
        }
        /// <summary>
        /// Gets the offset calendar type.
        /// </summary>
        /// <value>The type of the calendar.</value>
        public CalendarType CalendarType
        {
            get { return _type; }
        }
        /// <summary>
        /// Gets the offset period unit.
        /// </summary>
        /// <value>The offset period unit.</value>
        public PeriodUnit PeriodUnit
        {
            get { return _unit; }
        }

        /// <summary>
        /// Value equality override
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>true if compatable and equal</returns>
        public override bool Equals(object obj)
        {
            if (null == obj) return false;
            if (GetType() != obj.GetType()) return false;

            // Equality compares the formatted text, so two offsets are equal exactly when ToString
            // yields the same string, e.g. "+0AD" and "+AD" both print as "+0AD".
            string lhs = this.ToString();
            string rhs = ((DateOffset)obj).ToString();

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// debug aid
        /// </summary>
        /// <returns>Hash code of the offset string</returns>
        public override int GetHashCode()
        {
            // The hash uses the same string as Equals, which keeps equal offsets in the same hash
            // bucket.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Full string representation of Offset
        /// </summary>
        /// <returns>Offset string</returns>
        public override string ToString()
        {
            StringBuilder val = new StringBuilder(8);
            // The sign is always written, even for a zero count, so the output still matches
            // ValidationRegex, which requires a leading sign.
            val.Append((_direction == OffsetDirection.Negative) ? '-' : '+');
            val.Append(_count);
            // The letter for the type and unit comes from the shared code tables, so the text
            // parses back to the same values, e.g. Negative, 3, Calendar, Month gives "-3CM".
            val.Append(ExtendedDate.GetCalendarType(_type));
            val.Append(ExtendedDate.GetPeriodUnit(_unit));

            return val.ToString();
        }

        /// <summary>
        /// Try/Earn parse
        /// </summary>
        /// <param name="val">date offset string</param>
        /// <param name="dateOffset">Dat instance</param>
        /// <returns>true if valid</returns>
        public static bool TryParse(string val, out DateOffset dateOffset)
        {
            dateOffset = null;
            try
            {
                dateOffset = Parse(val);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parse date offset expression
        /// </summary>
        /// <param name="val">Date offset expression</param>
        /// <returns>DateOffset instance</returns>
        /// <exception cref="FormatException">Invalid Offset Format</exception>
        public static DateOffset Parse(string val)
        {
            // Any accepted offset needs a sign, a type and a unit, so input shorter than three
            // characters cannot match and is rejected early.
            if( ( null == val ) || ( val.Length < 3 ) )
                throw new FormatException( "Invalid Offset Format" );

            // Input is upper-cased in the invariant culture and stripped of spaces and control
            // characters before matching, so "+ 2cd" parses like "+2CD".
            string trimmedOffset = ExtendedDate.TrimAllWhiteSpace( val.ToUpper( CultureInfo.InvariantCulture ) );

            // be extra strict as the regex isn't really enough
            Match m = Regex.Match( trimmedOffset, ValidationRegex );
            if( !m.Success )
                throw new FormatException( "Invalid Offset Format" );

            return ParseInternal( m );
        }

        /// <summary>
        /// Copy method strict copy
        /// </summary>
        /// <returns>DateOffset</returns>
        public object Clone()
        {
            // Every field is a value type, so the copy shares no state with the original.
            return new DateOffset( this );
        }

        internal static DateOffset ParseInternal( Match match )
        {
            OffsetDirection dir = ( "-" == match.Groups[ "OD" ].Value ) ? OffsetDirection.Negative : OffsetDirection.Positive;
            // An empty count group, as in "+CD", leaves the count at zero.
            short count = 0;

            string s = match.Groups[ "OC" ].Value;
            if( ( null != s ) && ( s.Length > 0 ) )
            {
                try
                {
                    // The regex allows up to five digits, so values 32768 to 99999 get this far;
                    // short.Parse overflows on them and the message reports the allowed range.
                    count = short.Parse( s );
                }
                catch
                {
                    throw new FormatException( "Count must be between 0 and 32767" );
                }
            }

            // The regex only lets A, C or F and the listed unit letters through, so these lookups
            // never return the -1 that Array.IndexOf gives for a missing code.
            CalendarType type = ExtendedDate.GetCalendarType( match.Groups[ "OT" ].Value );
            PeriodUnit unit = ExtendedDate.GetPeriodUnit( match.Groups[ "OU" ].Value );

            return new DateOffset( dir, count, type, unit );
        }

        private void Validate( OffsetDirection direction, short count, CalendarType type, PeriodUnit unit )
        {
            // Enum range checks catch values cast from integers that lie outside the declared
            // members.
            if( ( direction < OffsetDirection.Negative ) || ( direction > OffsetDirection.Positive ) )
                throw new ArgumentException( "Direction must be {Negative|Positive}", "direction" );

            // A short can never exceed 32767, so in practice only the negative bound can reject a
            // value.
            if( ( count < 0 ) || ( count > 32767 ) )
                throw new ArgumentException( "Count must be between 0 and 32767", "count" );

            if( ( type < CalendarType.Actual ) || ( type > CalendarType.Fiscal ) )
                throw new ArgumentException( "Type must be {Actual|Calendar|Fiscal}", "type" );

            if( ( unit < PeriodUnit.Day ) || ( unit > PeriodUnit.Year ) )
                throw new ArgumentException( "Unit must be {Day|Week|Month|Quarter|SemiAnnual|Year}", "unit" );

            // ED cannot consume offset periods finer than quarter if using Fiscal break points
            if( ( type == CalendarType.Fiscal ) && ( unit < PeriodUnit.Quarter ) )
                throw new ArgumentException( "Offset with fiscal type must have a unit value of {Quarter|SemiAnnual|Annual}", "unit" );
        }
    }
}
