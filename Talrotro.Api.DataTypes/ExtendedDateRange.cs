using System;

namespace Talrotro.Api.DataTypes
{
    /// <summary>
    /// Represents a range or relative ranges of time. Relative ranges, if not <see langword="null"/>, contain an anchor of either <see cref="DateAnchor.Start"/> or <see cref="DateAnchor.End"/>.
    /// </summary>
    public sealed class ExtendedDateRange
    {
        private ExtendedDate _startDate;
        private ExtendedDate _endDate;

        /// <summary>
        /// Creates an instance of the <see cref="ExtendedDateRange"/> class.
        /// <para/>
        /// Valid <see cref="ExtendedDateRange"/> Patterns
        /// <list type="table">
        /// <listheader>
        /// <term>Pattern</term>
        /// <description>Description</description>
        /// </listheader>
        /// <item>
        /// <term>D1 : D1</term>
        /// <description>Fixed &lt;<see cref="ExtendedDate.Anchor"/>:&gt;<see cref="ExtendedDate"/> range</description>
        /// </item>
        /// <item>
        /// <term>D1 : [DAnchor][+/-][#][C/A][d/w/M/Q/S/Y]</term>
        /// <description>Fixed &lt;<see cref="ExtendedDate.Anchor"/>:&gt;Relative <see cref="ExtendedDate"/> range</description>
        /// </item>
        /// <item>
        /// <term>D1 : PA(+/-)#[FQ/FS/FY]</term>
        /// <description>Fixed &lt;<see cref="ExtendedDate.Anchor"/>:&gt;Fiscal-aware Relative <see cref="ExtendedDate"/> range</description>
        /// </item>
        /// <item>
        /// <term>D1 : PA(+/-)#[C/A][d/w/M/Q/S/Y]</term>
        /// <description>Fixed &lt;<see cref="ExtendedDate.Anchor"/>:&gt;Relative <see cref="ExtendedDate"/> range</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="startDate">Starting Date</param>
        /// <param name="endDate">Ending Date</param>
        public ExtendedDateRange( ExtendedDate startDate, ExtendedDate endDate )
        {
            // Validation runs before assignment, so an invalid pair throws and no range object is
            // built.
            Validate( startDate, endDate );

            _startDate = startDate;
            _endDate = endDate;
        }

        /// <summary>
        /// Gets the Start Date for the range
        /// </summary>
        public ExtendedDate StartDate
        {
            get
            {
                return ( _startDate );
            }
        }

        /// <summary>
        /// Gets the End Date for the range
        /// </summary>
        public ExtendedDate EndDate
        {
            get
            {
                return ( _endDate );
            }
        }

        /// <summary>
        /// Check if supplied anchor dates are both rational and use isolated date anchors for evaluation
        /// </summary>
        /// <param name="startDate">Anchor Start Date</param>
        /// <param name="endDate">Anchor End Date</param>
        /// <exception cref="ArgumentNullException">thrown if start date or end date is null</exception>
        /// <exception cref="ArgumentException">thrown if the range is invalid</exception>
        public static void Validate( ExtendedDate startDate, ExtendedDate endDate )
        {
            if( null == startDate )
                throw new ArgumentNullException( "startDate" );
            if( null == endDate )
                throw new ArgumentNullException( "endDate" );

            // A range cannot begin at the Start anchor or end at the End anchor.
            if( object.ReferenceEquals( startDate.Anchor, DateAnchor.Start ) )
                throw new ArgumentException( "Invalid Date Range" );
            if( object.ReferenceEquals( endDate.Anchor, DateAnchor.End ) )
                throw new ArgumentException( "Invalid Date Range" );

            // Once the start sits at End, the end may not be either special anchor.
            if( object.ReferenceEquals( startDate.Anchor, DateAnchor.End )
              &&
              ( object.ReferenceEquals( endDate.Anchor, DateAnchor.Start ) || object.ReferenceEquals( endDate.Anchor, DateAnchor.End ) )
            )
            {
                throw new ArgumentException( "Invalid Date Range" );
            }

            // When the end sits at Start, the start may not be either special anchor.
            if( object.ReferenceEquals( endDate.Anchor, DateAnchor.Start )
              &&
              ( object.ReferenceEquals( startDate.Anchor, DateAnchor.Start ) || object.ReferenceEquals( startDate.Anchor, DateAnchor.End ) )
            )
            {
                throw new ArgumentException( "Invalid Date Range" );
            }

            // Order is checked only when both dates are fixed and anchored; relative dates and
            // today are not compared.
            if( startDate.IsFixed && endDate.IsFixed )
            {
                if( ( null != startDate.Anchor ) && ( null != endDate.Anchor ) )
                {
                    // Equal dates are allowed, so a one-day range with start equal to end passes.
                    if( startDate.Anchor.Date > endDate.Anchor.Date )
                        throw new ArgumentException( "Invalid Date Range" );
                }
            }
        }
    }
}
