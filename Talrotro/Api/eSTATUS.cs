namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for eSTATUS.
	/// </summary>
	internal enum eSTATUS
	{
		/// <summary>
		/// Values are explicit and not contiguous, so they cannot be treated as a range.
		/// </summary>
		SecUNKNOWN						= 10,
        SecDATAINCOMPLETE               = 667,   //  data incomplete
        SecNOTPRICED                    = 777,   //  not priced yet
        SecPROHIBFIELD                  = 888,   //  prohibited field
        SecTYPENOTSUPPORTED             = 998,   //  security type not supported
        SecOTHERERROR                   = 999,   //  Other non-fatal error
		/// <summary>
		/// The only negative status, kept apart from the positive error codes.
		/// </summary>
		SecINVALIDDATE					= -8,	 //used to mimic V1
	}
}
