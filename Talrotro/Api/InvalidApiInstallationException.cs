namespace Talrotro.Api
{
    using System;

    /// <summary>
    /// Exception thrown when Api is improperly installed or a 
    /// problem is encountered with the Api configuration
    /// </summary>
    public class InvalidApiInstallationException : ApplicationException
    {
        /// <summary>
        /// <p>Constructs an InvalidApiInstallationException with no message</p>
        /// </summary>
        public InvalidApiInstallationException()
        {
        }

        /// <summary>
        /// <p>Constructs an InvalidApiInstallationException with the given
        /// message</p>
        /// </summary>
        /// <param name="msg">Detail message of exception.</param>
        public InvalidApiInstallationException(String msg) : base(msg)
        {
        }
    }
}
