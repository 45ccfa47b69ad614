namespace Talrotro.Api
{
    using System;

    /// <summary>
    /// Exception thrown when user credentials is not properly
    /// provided by the user.
    /// </summary>
    public class InvalidUserCredentialsException : ApplicationException
    {
		/// <summary>
		/// Null unless the two-argument constructor was used.
		/// </summary>
		private ServerApiLicense _serverApiLicense;

        /// <summary>
        /// <p>Constructs an InvalidUserCredentialsException with no message</p>
        /// </summary>
        public InvalidUserCredentialsException()
        {
        }

        /// <summary>
        /// <p>Constructs an InvalidUserCredentialsException with the given message.</p>
        /// </summary>
        /// <param name="msg">Detail message of exception.</param>
        public InvalidUserCredentialsException(String msg) : base(msg)
        {
        }

		/// <summary>
		/// <p>Constructs an InvalidUserCredentialsException with the given message
		/// and containing the server API license which may be verified to determine
		/// that it is still valid (not expired such that renewal is necessary)</p>
		/// </summary>
		/// <param name="msg">Detail message of exception.</param>
		/// <param name="serverApiLicense">Server API license.</param>
        public InvalidUserCredentialsException(String msg, ServerApiLicense serverApiLicense) : 
																	base(msg)
        {
			// Stored as given; a null license is accepted.
			this._serverApiLicense = serverApiLicense;
        }

		/// <summary>
		/// <p>User credentials which may be checked for hiding-line status (still valid
		/// but needing license to be renewed soon) or completely invalid (library must
		/// be shut down)</p>
		/// </summary>
		/// <returns>User credentails associated with this exception</returns>
		public ServerApiLicense UserCredentials
		{
			// Returns the license passed to the constructor, which is null for the first two
			// constructors. Callers must check for null before deciding between renewal and
			// shutdown.
			get
			{
				return this._serverApiLicense;
			}
		}
    }
}
