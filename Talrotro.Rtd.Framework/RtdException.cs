using System;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// An error that a topic shows: its message is the text of the cell.
    /// </summary>
    public class RtdException : Exception
    {
        public RtdException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>The report doesn't fit on the sheet.</summary>
        public class Full : RtdException
        {
            public Full(Exception innerException) : base("#N/A Full", innerException) { }
        }

        /// <summary>An error that no other kind describes.</summary>
        public class NaUnknown : RtdException
        {
            public NaUnknown(Exception innerException) : base("#N/A N/A", innerException) { }
        }

        public class Timeout : RtdException
        {
            public Timeout() : base("#N/A Tim", null) { }
        }

        public class SyntaxNotSupported : RtdException
        {
            public SyntaxNotSupported() : base("#N/A Syntax", null) { }
        }

        public class InvalidField : RtdException
        {
            public InvalidField(Exception innerException) : base("#N/A Fld", innerException) { }
        }

        public class InvalidSecurity : RtdException
        {
            public InvalidSecurity(Exception innerException) : base("#N/A Sec", innerException) { }
        }

        public class InvalidParameter : RtdException
        {
            public InvalidParameter(Exception innerException) : base("#N/A Invalid Parameter", innerException) { }
        }

        public class StartDate : RtdException
        {
            public StartDate(Exception innerException) : base("#N/A Invalid Start Date", innerException) { }
        }

        public class EndDate : RtdException
        {
            public EndDate(Exception innerException) : base("#N/A Invalid End Date", innerException) { }
        }

        /// <summary>No data: the cell shows the text given.</summary>
        public class NotAvailable : RtdException
        {
            public NotAvailable(string message) : base(message, null) { }
        }
    }
}
