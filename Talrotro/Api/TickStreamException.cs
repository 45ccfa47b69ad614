/*
 * An ApplicationException subclass for tick-stream errors, with constructors taking either a
 * message alone or a message plus an inner exception.
 */
using System;

namespace Talrotro.Api
{
    /// <summary>
    /// Exception class for TickStream.
    /// </summary>
    public class TickStreamException : ApplicationException
    {

        public TickStreamException(string message)
            : base(message)
        {

        }

        public TickStreamException(string message, Exception inner)
            : base(message, inner)
        {

        }

    }
}
