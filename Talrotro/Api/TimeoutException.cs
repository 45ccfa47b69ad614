using System;

namespace Talrotro.Api
{
    /// <summary>
    /// Shares its name with System.TimeoutException; inside Talrotro.Api this type is chosen unless
    /// the name is qualified.
    /// </summary>
    public class TimeoutException : ApplicationException
    {
        public TimeoutException() : base(){}
        public TimeoutException(string msg) : base(msg){}
    }
}
