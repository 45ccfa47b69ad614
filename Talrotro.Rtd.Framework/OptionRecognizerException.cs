using System;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Define exception related to option recognition.
    /// </summary>
    public class OptionRecognizerException : Exception
    {
        /// <summary>
        /// Initializes an instance of the OptionRecognizerException class.
        /// </summary>
        /// <param name="message">message of the exception</param>
        /// <param name="innerException">inner exception of this exception</param>
        public OptionRecognizerException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
