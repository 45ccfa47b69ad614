using System;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Every constructor runs the message through String.Format, so a literal brace in a message
    /// without args throws FormatException.
    /// </summary>
    [Serializable]
    public class MetadataException : Exception
    {
        /// <summary>Enumeration of exception categories.</summary>
        public enum MetadataExceptionCategory
        {
            /// <summary> Unspecified error.</summary>
            UnspecifiedError,
            /// <summary> System resource error.</summary>
            SystemResourceError,
            /// <summary> Metadata database error.</summary>
            MetadataDatabaseError,
            /// <summary> bbfields tables downloaded from server has a problem.</summary>
            BbfieldsTablesError
        }

        /// <summary>
        /// Defaults to UnspecifiedError unless a constructor takes a category.
        /// </summary>
        private readonly MetadataException.MetadataExceptionCategory _exceptionCategory;
        
        public MetadataException.MetadataExceptionCategory ExceptionCategory
        {
            get { return _exceptionCategory; }
        }

        /// <summary>
        /// Constructor with message.
        /// </summary>
        /// <param name="message">Message to attach as String.</param>
        public MetadataException(String message, params object[] args)
            : base(String.Format(message, args))
        {
            _exceptionCategory = MetadataExceptionCategory.UnspecifiedError;
        }

        /// <summary>
        /// Constructor with message and category.
        /// </summary>
        /// <param name="exceptionCategory">Exception category as MetadataExceptionCategory.</param>
        /// <param name="message">Message to attach as String.</param>
        public MetadataException(MetadataException.MetadataExceptionCategory exceptionCategory, String message, params object[] args)
            : base(String.Format(message, args))
        {
            _exceptionCategory = exceptionCategory;
        }

        /// <summary>
        /// Constructor with message and inner exception.
        /// </summary>
        /// <param name="innerException">Original exception as Exception.</param>
        /// <param name="message">Message to attach as String.</param>
        public MetadataException(Exception innerException, String message, params object[] args)
            : base(String.Format(message, args), innerException)
        {
            _exceptionCategory = MetadataExceptionCategory.UnspecifiedError;
        }

        /// <summary>
        /// Constructor with message, exception category and inner exception.
        /// </summary>
        /// <param name="exceptionCategory">Exception category as MetadataExceptionCategory.</param>
        /// <param name="innerException">Original exception as Exception.</param>
        /// <param name="message">Message to attach as String.</param>
        public MetadataException(MetadataException.MetadataExceptionCategory exceptionCategory, Exception innerException, String message, params object[] args)
            : base(String.Format(message, args), innerException)
        {
            _exceptionCategory = exceptionCategory;
        }
    }
}
