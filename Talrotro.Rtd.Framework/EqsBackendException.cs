/*
 * Exception for backend failures in the EQS framework, carrying the fixed "#N/A EQS backend error"
 * message and wrapping the underlying cause.
 */
using System;
using Talrotro.Util;

namespace Talrotro.Rtd.Framework
{
    /// <summary>
    /// Encapsulates exception from the BEQS framework.
    /// </summary>
    public class EqsBackendException : RtdException
    {
        public const string NaEqsBackendErrorMsg = "#N/A EQS backend error";

        public EqsBackendException(Exception innerException)
            : base(NaEqsBackendErrorMsg, innerException)
        {
        }
    }
}
