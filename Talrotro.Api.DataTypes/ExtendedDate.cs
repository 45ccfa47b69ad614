using System;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace Talrotro.Api.DataTypes
{
    /// <summary>
    /// Represents the Talrotro API implementation of a Date and time of different internal date and time representation.
    /// </summary>
    [TypeConverter( typeof( ExtendedDateTypeConverter ) )]
    public sealed class ExtendedDate : ICloneable
    {
        /// <summary>
        /// Enables parsing of dates with following patterns
        /// 1. Today
        /// 2. Absolute
        /// 3. Relative
        /// </summary>
        internal const string ValidationRegex = @"^(?<Anchor>(?<A1>\d{4}\d{2}\d{2})|(?<A2>\d{2}/\d{2}/\d{4})|(?<A3>SD|ED|LRP)|(?<A4>(?<AT>[CF])(?:(?<AU>Q)(?<AC>[1234])|(?<AU>S)(?<AC>[12])|(?:(?<AU>Y)(?<AC>1)|(?<AU>Y)))(?<AY>\d{4})))?(?<Offset>(?<OD>[+-])(?<OC>\d{0,5})(?:(?<OT>[AC])(?<OU>[DWMQSY])|(?<OT>F)(?<OU>[QSY])))?$";

        // A - <c>Actual</c>, C - <c>Calendar</c>, F - <c>Fiscal</c>	
        private static string[] TypeCodes = new string[]
        {
            "*", "A", "C", "F",
        };

        /// <summary>
        /// "D - <c>Days</c>, W - <c>Weeks</c>, M - <c>Months</c>, Q - <c>Quarters</c>, S - <c>SemiAnnual</c>, Y - <c>Years</c>",
        /// </summary>
        private static string[] UnitCodes = new string[]
         {
               "*", "D", "W", "M", "Q", "S", "Y"
         };

        /// <summary>
        /// Gets a Date representing the current day.
        /// </summary>
        /// <remarks>
        /// <seealso cref="IsToday"/>
        /// </remarks>
        public static readonly ExtendedDate Today = new ExtendedDate();

        private DateAnchor _anchor;
        private DateOffset _offset;

        /// <summary>
        /// Creates a Valid Date representing today<br/>
        /// The static field <see cref="ExtendedDate.Today"/> holds such an instance.
        /// </summary>
        public ExtendedDate() : this( (DateAnchor)null, (DateOffset)null ) { }

        /// <summary>
        /// Creates a date extended date from a standard DateTime (ignores time component)
        /// </summary>
        /// <param name="date">Standard DateTime</param>
        public ExtendedDate( DateTime date ) : this( new DateAnchor( date ), (DateOffset)null ) { }

        /// <summary>
        /// Creates a date extended date from a year, month and day.
        /// </summary>
        /// <param name="year">Year</param>
        /// <param name="month">Month</param>
        /// <param name="day">Day</param>
        public ExtendedDate( int year, int month, int day ) : this( new DateAnchor( year, month, day ), (DateOffset)null ) { }

        /// <summary>
        /// String-arg constructor
        /// </summary>
        /// <param name="date">A Valid Extended Date String. Values will be force upper-case to support the camel-style naming used by the BLP.</param>
        public ExtendedDate( string date ) : this( Parse( date ) ) { }

        /// <summary>
        /// C/C++-style copy constructor
        /// </summary>
        /// <param name="other">Object to Copy</param>
        public ExtendedDate( ExtendedDate other )
        {
            // The anchor and offset are copied by reference; DateOffset exposes no setters, so
            // sharing the offset does not let one copy change the other through this class.
            _anchor = other._anchor;
            _offset = other._offset;
        }

        /// <summary>
        /// Creates a Valid Date from a date anchor without offset.
        /// </summary>
        /// <param name="anchor">Absolute Date Anchor</param>
        public ExtendedDate( DateAnchor anchor ) : this( anchor, null ) { }

        /// <summary>
        /// Creates a Valid Date from an Offset
        /// </summary>
        /// <param name="offset">Offset - applied without a date anchor, i.e. relative to today</param>
        public ExtendedDate( DateOffset offset ) : this( null, offset ) { }

        /// <summary>
        /// Creates a Relative Date with a <see cref="DateAnchor.End"/>, <see cref="DateAnchor.Start"/>.
        /// <para/>
        /// Absolute date may be used as well; either part may be <c>null</c>.
        /// <para/>
        /// </summary>
        /// <param name="anchor">Date anchor</param>
        /// <param name="offset">Offset</param>
        public ExtendedDate( DateAnchor anchor, DateOffset offset )
        {
            _anchor = anchor;
            _offset = offset;
        }

        /// <summary>
        /// Gets the <see cref="DateAnchor"/> for this instance.  May be <c>null</c> only if today with or without optional offset is specified.
        /// </summary>
        public DateAnchor Anchor
        {
            get
            {
                return ( _anchor );
            }
        }

        /// <summary>
        /// Gets the <see cref="DateOffset"/> for this instance, or <c>null</c> if no offset is specified.
        /// </summary>
        public DateOffset Offset
        {
            get
            {
                return ( _offset );
            }
        }

        /// <summary>
        /// Returns <see langword="true"/> if an offset is specified.
        /// </summary>
        public bool IsRelative
        {
            get { return !IsFixed; }
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <see cref="ExtendedDate"/> instance is fixed (even if specified as today, in which case the current date is fixed).
        /// </summary>
        public bool IsFixed
        {
            get
            {
                // An anchor on its own, or no parts at all, counts as fixed; only an offset makes
                // a date relative.
                return ( Offset == null );
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is today.
        /// </summary>
        /// <value><c>true</c> if this instance is today; otherwise, <c>false</c>.</value>
        public bool IsToday
        {
            get
            {
                // Today is the form with neither part set; Parse returns it for null or empty
                // input.
                return ( Anchor == null && Offset == null );
            }
        }

        /// <summary>
        /// Returns true if the instance is considered extended.<br/>
        /// An <see cref="ExtendedDate"/> date value is extended if it contains an offset, an anchor with a specified <see cref="CalendarType"/>, or specified as a special date
        /// (<see cref="ExtendedDate.Today"/>, <see cref="DateAnchor.Start"/>, or <see cref="DateAnchor.End"/>).
        /// </summary>
        public bool IsExtended
        {
            get
            {
                bool extended = false;

                if( Offset != null )
                {
                    extended = true;
                }
                else if( Anchor != null && Anchor.CalendarType != default( CalendarType ) )
                {
                    extended = true;
                }
                else if( this == ExtendedDate.Today || object.ReferenceEquals( Anchor, DateAnchor.Start ) || object.ReferenceEquals( Anchor, DateAnchor.End ) )
                {
                    extended = true;
                }

                return extended;
            }
        }

        /// <summary>
        /// Value equality override
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>true if compatable and equal</returns>
        public override bool Equals( object obj )
        {
            if( null == obj ) return false;
            if( GetType() != obj.GetType() ) return false;

            ExtendedDate rhs = (ExtendedDate)obj;

            // Any two today instances are equal, including different objects made by the default
            // constructor.
            if( rhs.IsToday && this.IsToday ) return true;

            // xor-check for special cases
            if( rhs.IsToday != this.IsToday ) return false;
            if( rhs.IsFixed != this.IsFixed ) return false;
            if( rhs.IsExtended != this.IsExtended ) return false;
            // An anchor on one side only means the dates differ, even when the offsets match.
            if( ( null == Anchor ) != ( null == rhs.Anchor ) ) return false;

            // Fixed ED Eval
            if( ( null != Anchor ) && !Anchor.Equals( rhs.Anchor ) ) return false;

            // Extended ED Eval
            if( ( null != Offset ) && !Offset.Equals( rhs.Offset ) ) return false;

            return true;
        }

        /// <summary>
        /// debug aid
        /// </summary>
        /// <returns>XOR hash of Anchor and/or Offset</returns>
        public override int GetHashCode()
        {
            // Anchor and offset hashes are XOR-combined, and a missing part contributes zero, so
            // today hashes to 0.
            int result = 0;

            if( null != Anchor )
            {
                result = Anchor.GetHashCode();
            }

            if( null != Offset )
            {
                result ^= Offset.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Value equality override
        /// </summary>
        /// <param name="a1">First object to compare</param>
        /// <param name="a2">Second object to compare</param>
        /// <returns>true if compatable and equal</returns>
        public static bool operator ==( ExtendedDate a1, ExtendedDate a2 )
        {
            // object.Equals deals with null operands before it calls the Equals override, so
            // comparing with null never throws.
            return object.Equals( a1, a2 );
        }

        /// <summary>
        /// Value non-equality override
        /// </summary>
        /// <param name="a1">First object</param>
        /// <param name="a2">Second object</param>
        /// <returns>true if compatable and non-equal</returns>
        public static bool operator !=( ExtendedDate a1, ExtendedDate a2 )
        {
            return !( a1 == a2 );
        }

        /// <summary>
        /// Debug convenience - full ED expression
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            if( IsToday )
            {
                // Today formats as an empty string, and Parse turns empty input back into Today,
                // so the pair round-trips.
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            if( Anchor != null )
                sb.Append( Anchor.ToString( "yyyyMMdd" ) );

            if( Offset != null )
                sb.Append( Offset.ToString() );

            return sb.ToString();
        }

        /// <summary>
        /// Try/Earn parse
        /// </summary>
        /// <param name="val">extended date string</param>
        /// <param name="extendedDate">ExtendedDate instance</param>
        /// <returns>true if valid</returns>
        public static bool TryParse( string val, out ExtendedDate extendedDate )
        {
            extendedDate = null;
            try
            {
                extendedDate = Parse( val );
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets an instance of the <see cref="ExtendedDate"/> class from the supplied string.
        /// <para/>General Use
        /// <list type="table">
        /// <listheader>
        /// <term>Pattern</term><description>Description</description>
        /// </listheader>
        /// <item>
        /// <term>empty string<br/>val == null</term>
        /// <description>Returns representation of today's date.</description>
        /// </item>
        /// <item>
        /// <term>ccyymmdd[+|-]###[CA][DWMQS|Y]</term>
        /// <description>Returns valid <see cref="ExtendedDate"/> with date anchored at the specified date.</description>
        /// </item>
        /// <item>
        /// <term>[+|-]###[CA][DWMQS|Y]</term>
        /// <description>Returns valid <see cref="ExtendedDate"/> with today as date anchor.</description>
        /// </item>
        /// <item>
        /// <term>ccyymmdd</term>
        /// <description>Returns valid <see cref="ExtendedDate"/> with specified date as date anchor.</description>
        /// </item>
        /// <item>
        /// <term>ED|SD|LRP</term>
        /// <description>Returns valid <see cref="ExtendedDate"/> with initialized property for evaluation by the BLP as an ED.</description>
        /// </item>
        /// </list>
        /// Any other value is parsed as a standard date.
        /// </summary>
        /// <param name="val">String expression of an extended date.</param>
        /// <returns>An <see cref="ExtendedDate"/> instance</returns>
        /// <exception cref="FormatException">thrown when supplied value cannot be parsed as an ExtendedDate.</exception>
        public static ExtendedDate Parse( string val )
        {
            if( ( null == val ) || ( val.Length < 1 ) )
            {
                // Null or empty input returns the shared Today instance rather than a new object.
                return ExtendedDate.Today;
            }
            string trimmedInput = ExtendedDate.TrimAllWhiteSpace( val.ToUpper( CultureInfo.InvariantCulture ) );

            // be extra strict as the RegEx isn't really enough
            Match m = Regex.Match( trimmedInput, ValidationRegex );
            if( !m.Success )
            {
                try
                {
                    // Text that does not match the pattern gets one more try as an ordinary date,
                    // using the original untrimmed string and the current culture.
                    return new ExtendedDate( DateTime.Parse( val ) );
                }
                catch
                {
                    // Every failure of the fallback parse is reported as a FormatException, the
                    // only exception this method documents.
                    throw new FormatException( "Invalid Extended Date Format" );
                }
            }

            DateAnchor anchor = null;
            DateOffset offset = null;

            // Treat as Date
            if( m.Groups[ "Anchor" ].Value.Length > 0 )
                anchor = DateAnchor.ParseInternal( m );

            // Treat as Relative Date - offset
            if( m.Groups[ "Offset" ].Value.Length > 0 )
                offset = DateOffset.ParseInternal( m );

            return new ExtendedDate( anchor, offset );
        }

        /// <summary>
        /// Copy method strict copy
        /// </summary>
        /// <returns>ExtendedDate</returns>
        public object Clone()
        {
            return new ExtendedDate( this );
        }

        internal static CalendarType GetCalendarType( string s )
        {
            // The index into the code table is the enum value, and "*" holds slot 0, so "A" maps
            // to 1; this depends on the enum order matching the table order.
            return (CalendarType)Array.IndexOf<string>( TypeCodes, s );
        }

        internal static string GetCalendarType( CalendarType type )
        {
            // Indexing by the enum value throws IndexOutOfRangeException for values outside the
            // table.
            return TypeCodes[ (int)type ];
        }

        internal static PeriodUnit GetPeriodUnit( string s )
        {
            return (PeriodUnit)Array.IndexOf<string>( UnitCodes, s );
        }

        internal static string GetPeriodUnit( PeriodUnit unit )
        {
            return UnitCodes[ (int)unit ];
        }

        internal static string TrimAllWhiteSpace( string s )
        {
            if( ( null == s ) || ( s.Length < 1 ) ) return string.Empty;

            StringBuilder res = null;

            for( int i = 0 /* init */ ; i < s.Length /* test */ ; i++ /* incr */ )
            {
                // Every character at or below the space character counts as white space, which
                // covers tabs, newlines and other control characters.
                if( ' ' >= s[ i ] )
                {
                    if( null == res )
                    {
                        // The builder is created only at the first white space and is seeded with
                        // the characters before it; input with no white space comes back as the
                        // same string without copying.
                        res = new StringBuilder( s, 0, i, s.Length );
                    }
                    continue;
                }

                if( null != res ) res.Append( s[ i ] );
            }

            return ( null == res ) ? s : res.ToString();
        }
    }
}
