namespace Talrotro.Api
{
    using System;

    /// <summary>
    /// Exception thrown when an invalid IP address format is specified
    /// </summary>
    public class InvalidFormatIPException : ApplicationException
    {
        /// <summary>
        /// <p>Constructs an InvalidFormatIPException with the given
        /// message</p>
        /// </summary>
        /// <param name="badIp">Detail message of exception.</param>
        public InvalidFormatIPException(String badIp) :
            base("Invalid ip specified: " + badIp)
        {
        }

        /// <summary>
        /// <p>Constructs an InvalidFormatIPException with the given
        /// message</p>
        /// </summary>
        /// <param name="badIp">Detail message of exception.</param>
        /// <param name="innerException">Inner exception that caused 
        /// this exception.</param>
        public InvalidFormatIPException(string badIp, Exception innerException) :
        base("Invalid ip specified: " + badIp, innerException) {}
    }
}
