/*
 * Exception with a fixed message that can wrap an inner exception as its cause.
 */
using System;

namespace Talrotro.Api
{
	public class NullReferenceIPException : ApplicationException
	{
		public NullReferenceIPException(): base("Null reference ip specified."){}

		public NullReferenceIPException(Exception innerException): 
			base("Null reference ip specified.", innerException){}
	}
}
