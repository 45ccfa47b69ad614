/*
 * Exception with the fixed "#N/A Invalid screen name" message, sent by EqsDataController when a
 * reply has neither usable data nor a flagged error.
 */
using System;
using Talrotro.Util;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Encapsulates invalid screen argument exception.
    /// </summary>
    public class EqsInvalidScreenNameException : RtdException
    {
        public const string NaInvalidScreenNameMsg = "#N/A Invalid screen name";

        public EqsInvalidScreenNameException(Exception innerException)
            : base(NaInvalidScreenNameMsg, innerException)
        {
        }
    }
}
