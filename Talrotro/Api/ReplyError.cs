/*
 * Turns error signals from the back end into one value that holds an AvailableErrorCode, a short
 * display name and a longer description. Most constructors first work out a code from their input
 * (an enum value, a display-name string, a native integer, a text reply plus its field data type)
 * and then fill both texts from the two static switch tables GetDispName and GetErrDescription.
 * MapToCode runs GetDispName in reverse, and a static case-insensitive table turns known text
 * replies into codes. CheckAndDecodeRTError can overwrite an existing instance when a numeric
 * value equals the field sentinel. MapAtomicSubscriptionError is a separate static translation of
 * subscription result codes that returns only a code.
 */
using System;
using Talrotro.PriroRa.BBCommProtocol;
using System.Collections;

namespace Talrotro.Api
{
    /// <summary>
    /// Represents the reply error received from the back-end server. It
    /// reflects the exception returned from the back-end for the request made.  
    /// Clients should check the error received, retrieve the available error 
    /// information and determine subsequent action to take.
    /// </summary>
    public class ReplyError : ICloneable
    {
        /// <summary>
        /// Current error code; the parameterless constructor leaves it at NAUnknown, and every
        /// other path assigns it before the two text fields are derived from it.
        /// </summary>
        private AvailableErrorCode _tp = AvailableErrorCode.NAUnknown;
        /// <summary>
        /// Short text returned by DisplayName and ToString; the parameterless constructor leaves it
        /// null rather than filling it from GetDispName.
        /// </summary>
        private string _disp_name;
        /// <summary>
        /// Long text returned by Description; like the display name, it stays null after the
        /// parameterless constructor.
        /// </summary>
        private string _err_desc;
        /// <summary>
        /// Sentinel that CheckAndDecodeRTError compares against boxed doubles; it holds the same
        /// number as the long form below so that each boxed numeric type is compared in its own
        /// type.
        /// </summary>
        private const double dFieldNAVal = -1073741824;
        /// <summary>
        /// Long form of the sentinel, compared against boxed Int64 values and, through implicit
        /// widening, against boxed Int32 values; the number lies inside the int range, so an int
        /// can equal it.
        /// </summary>
        private const long lFieldNAVal = -1073741824;
        /// <summary>
        /// Field data type for which a "neg" text reply is treated as a negative-value error; used
        /// by both IsCalcrtError and the text-reply constructor.
        /// </summary>
        private const int DataTypeReal = 2;
        /// <summary>
        /// Second field data type for which "neg" is treated as an error, with the same handling as
        /// the type above.
        /// </summary>
        private const int DataTypePrice = 3;
        /// <summary>
        /// Text reply to code table shared by all instances, built once in the static constructor
        /// and only read afterwards; the synchronized wrapper lets several threads read it at once.
        /// </summary>
        private static readonly Hashtable _calcrtErrors;

        #region Constructors

        /// <summary>
        /// Constructs a default instance, the code and other members of this
        /// object are Initialized to 0 or zero length String.
        /// </summary>
        public ReplyError()
        {
        }

        /// <summary>
        /// Constructs an object with a particular system error code.
        /// </summary>
        /// <param name="NAcode">The error code. Values are:
        /// NAAuth - No authorization<br/>
        /// NASecurity - No security<br/>
        /// NAIntraday - No Intraday<br/>
        /// NAHistory - No history<br/>
        /// NANA - Data not available<br/>
        /// NAAp - Not applicable<br/>
        /// NANeg - Negative value<br/>
        /// NASec - Security unknown<br/>
        /// NATrd - Security not traded<br/>
        /// NARlTim - No realtime<br/>
        /// NARlPerm - No permissions<br/>
        /// NADberr - Database error<br/>
        /// NASecTp - Invalid security type<br/>
        /// NALimit - Exceeded limit<br/>
        /// NATrdFld - Invalid trade field<br/>
        /// NADbsize - Database size<br/>
        /// NAUnknown - Unknown problem<br/>
        /// NARTbl - Peer table<br/> 
        /// NARte - Monitor.rte<br/>
        /// NAPerm - No Permission<br/>
        /// NATrdFldTS - Invalid trade field<br/>
        /// NADifVWAP - Different VWAP<br/>
        /// NANoOvrdVWAP - No override VWAP<br/>
        /// NAInvalidReq - Invalid request<br/>
        /// NADBTimeOut - The back-end database timed out while processing
        /// the request<br/>
        /// NARestart - The back-end server was restarted due to the problems
        /// on the back-end while processing the request<br/>
        /// NAInvalidRepl - Invalid reply received<br/>    
        /// NALoggedOff - User is logged off<br/>            
        /// NAUnknownASID - Unknown ASID<br/>                
        /// NADefaultUUID - ASID has no default UUID<br/>    
        /// NAPrivilegeSID - Non privileged SID (e.g. SID might belong to a traveller)<br/> 
        /// NAInvalidUserUUID - Invalid UUID (user subscription)<br/>
        /// NAMismatchUUID - Mismatched UUID (user subscription)<br/>
        /// NAInvalidTermUUID - Invalid UUID (terminal subscription)<br/>
        /// NAInvalidUUID - Invalid UUID<br/>
        /// NAInvalidSesSID - Invalid session SID-instance<br/>
        /// NAMissingTermSID - Missing terminal SID-instance<br/>
        /// NAInvalidTermSIDT - Invalid terminal SID-instance (terminal subscription)<br/>
        /// NAInvalidTermSIDU - Invalid terminal SID-instance (user subscription)<br/>
        /// </param>
        public ReplyError(String NAcode)
        {
            // MapToCode compares the text case-insensitively with every display name, so "#n/a
            // sec" resolves to NASec, while the original spelling is kept as the display name
            // instead of the canonical "#N/A Sec".
            _tp = MapToCode(NAcode);
            _disp_name = NAcode;
            // The description comes from the resolved code, so an unrecognized string gets the
            // description of NAUnknown while the display name still shows the caller's text.
            _err_desc = GetErrDescription(_tp);
        }

        /// <summary>
        /// Constructs an object with a particular system error code.
        /// </summary>
        /// <param name="tp">The type of the error</param> 
        public ReplyError(AvailableErrorCode tp)
        {
            _tp = tp;
            // Both texts come from the lookup tables, so two instances built from the same code
            // always show the same name and description.
            _disp_name = GetDispName(_tp);
            _err_desc = GetErrDescription(_tp);
        }

        /// <summary>
        /// Constructs an object with a particular system error code.
        /// A mapping is attempted for the given error code using the API defined error codes.  
        /// A possible error is an API define code not being supported by the underlying 
        /// RV provider connection.
        /// In this case the error is reported as unknown.
        /// </summary>
        /// <param name="tp">The native error code as defined by the underlying token/index</param> 
        public ReplyError(int tp)
        {
            // MapBlpDataCtrlError returns NAUnknown both for zero and for any number it has no
            // case for, so this check separates a recognized native code from every other input.
            AvailableErrorCode code = MapBlpDataCtrlError(tp);
            if (code != AvailableErrorCode.NAUnknown)
                _tp = code;
            else
            {
                try
                {
                    _tp = code;
                }
                catch (Exception)
                {
                    _tp = AvailableErrorCode.NAUnknown;
                }
            }
            // GetDispName is given the mapped code and not the raw integer, so for example -1, -2,
            // -3, 10 and 11 all display as "#N/A Sec".
            _disp_name = GetDispName(_tp); //use the mapped error to match and derive display name
            _err_desc = GetErrDescription(_tp);
        }

        /// <summary>
        /// This is the same as copy constructor
        /// </summary>
        /// <param name="obj">The ReplyError object from which constructed</param>
        public ReplyError(ReplyError obj)
        {
            // Copies all three fields directly with no lookups, so a copy of an instance built
            // from a custom display string keeps that string; sharing the string references is
            // enough because .NET strings are immutable.
            _tp = obj._tp;
            _disp_name = obj._disp_name;
            _err_desc = obj._err_desc;
        }

        /// <summary>
        /// Constructs an object with the specified error code and values.
        /// </summary>
        /// <param name="tp">The error code</param>
        /// <param name="disp_name">Short description</param>
        /// <param name="err_desc">Detailed description</param>
        internal ReplyError(
            AvailableErrorCode tp,
            String disp_name,
            String err_desc
            )
        {
            // Stores the three values exactly as given, without consulting GetDispName or
            // GetErrDescription, so the texts can differ from the tables for the same code.
            _tp = tp;
            _disp_name = disp_name;
            _err_desc = err_desc;
        }

        /// <summary>
        /// Runs once, before the first use of the type, so the table is complete before
        /// IsCalcrtError or the text-reply constructor reads it.
        /// </summary>
        static ReplyError()
        {
            // The comparer makes keys match regardless of case, so "N.A.", "n.a." and "N.a." all
            // find the first entry; Hashtable.Add throws on a duplicate key, and under this
            // comparer keys that differ only in case count as duplicates, so a new entry must
            // differ from every existing key ignoring case.
            _calcrtErrors = Hashtable.Synchronized(new Hashtable(StringComparer.InvariantCultureIgnoreCase));
            // Every text except "neg" maps to NANA, so replies such as "SECURITY UNKNOWN" or
            // "DENIED" become a generic not-available error rather than a more specific code.
            _calcrtErrors.Add(@"n.a.", AvailableErrorCode.NANA);
            // The only entry mapped to NANeg; its use depends on the field data type, both in
            // IsCalcrtError and in the text-reply constructor.
            _calcrtErrors.Add(@"neg", AvailableErrorCode.NANeg);
            _calcrtErrors.Add(@"DATA UNAVAILABLE", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"DENIED", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"SECURITY UNKNOWN", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"SECURITY ID ERR", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"UNSUPPORTED SEC TYPE", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"OVER LIMITS", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"TRADING_SYSTEM_FIELD", AvailableErrorCode.NANA);
            _calcrtErrors.Add(@"REQUEST SIZE FIELD", AvailableErrorCode.NANA);
        }

        /// <summary>
        /// Reports whether a text payload is one of the recognized error replies for a field of the
        /// given data type. Worked cases: ("NEG", 2) skips the early return because the type is the
        /// real type, and the case-insensitive lookup then finds "neg", so the result is true;
        /// ("neg", 5) returns false at once; ("DENIED", 5) skips the early return and is found in
        /// the table, so it is true.
        /// </summary>
        public static bool IsCalcrtError(string payload, int fieldType)
        {
            // "neg" is an error only for real and price fields; for any other type, the same text
            // is treated as an ordinary value.
            if ((fieldType != DataTypeReal) &&
                (fieldType != DataTypePrice) &&
                (String.Compare(payload, "neg", true) == 0))
            {
                // This early false stops the table lookup below, which would otherwise find "neg"
                // and report an error for every field type.
                return false;
            }
            // Any other payload counts as an error only if the table holds it, compared without
            // regard to case.
            return _calcrtErrors.Contains(payload);
        }

        /// <summary>
        /// Constructs an object from the useful calcrt reply.
        /// </summary>
        /// <param name="calcrtReply">Used to construct the object</param>
        /// <param name="fieldDataType">The data type of the field</param>
        public ReplyError(string calcrtReply, int fieldDataType)
        {
            // A null reply becomes NAUnknown straight away, which also keeps null out of the
            // Hashtable indexer, where a null key throws ArgumentNullException.
            if (calcrtReply == null) _tp = AvailableErrorCode.NAUnknown;
            else if (((fieldDataType == DataTypeReal) ||
                      (fieldDataType == DataTypePrice)) &&
                     (String.Compare(calcrtReply, "neg", true) == 0))
            {
                // For real and price fields, "neg" in any case becomes NANeg here; for other types
                // it reaches the table lookup below, which also maps "neg" to NANeg, so this
                // constructor gives NANeg for "neg" whatever the type, unlike IsCalcrtError.
                _tp = AvailableErrorCode.NANeg;
            }
            else
            {
                // Holds the boxed table value; the Hashtable indexer returns null for a missing
                // key, and that null is the signal for an unrecognized reply.
                object obj;
                if ((obj = _calcrtErrors[calcrtReply]) != null)
                {
                    // The stored values are boxed AvailableErrorCode members, so this unboxing
                    // cast matches the type that was added in the static constructor.
                    _tp = (AvailableErrorCode)obj;
                }
                else _tp = AvailableErrorCode.NAUnknown;
            }
            // Every branch above sets _tp, so both texts always come from the tables here; for
            // example "SECURITY UNKNOWN" gives NANA with display name "#N/A N.A.".
            _disp_name = GetDispName(_tp);
            _err_desc = GetErrDescription(_tp);
        }
        #endregion

        /// <summary>
        /// The display name of this instance.
        /// </summary>
        public String DisplayName { get { return _disp_name; } }

        /// <summary>
        /// The detailed description of this error.
        /// </summary>
        public String Description { get { return _err_desc; } }

        /// <summary>
        /// The code of this error.
        /// One of the follwoing values:
        /// NAAuth - No authorization<br/>
        /// NASecurity - No security<br/>
        /// NAIntraday - No Intraday<br/>
        /// NAHistory - No history<br/>
        /// NANA - Data not available<br/>
        /// NAAp - Not applicable<br/>
        /// NANeg - Negative value<br/>
        /// NASec - Security unknown<br/>
        /// NATrd - Security not traded<br/>
        /// NARlTim - No realtime<br/>
        /// NARlPerm - No permissions<br/>
        /// NADberr - Database error<br/>
        /// NASecTp - Invalid security type<br/>
        /// NALimit - Exceeded limit<br/>
        /// NATrdFld - Invalid trade field<br/>
        /// NADbsize - Database size<br/>
        /// NAUnknown - Unknown problem<br/>
        /// NARTbl - Peer table<br/> 
        /// NARte - Monitor.rte<br/>
        /// NAPerm - No Permission<br/>
        /// NATrdFldTS - Invalid trade field<br/>
        /// NADifVWAP - Different VWAP<br/>
        /// NANoOvrdVWAP - No override VWAP<br/>
        /// NAInvalidReq - Invalid request<br/>
        /// NADBTimeOut - The back-end database timed out while processing 
        /// the request<br/>
        /// NARestart - The back-end server was restarted due to the problems
        /// on the back-end while processing the request<br/>
        /// NAInvalidRepl - Invalid reply received<br/>
        /// NALoggedOff - User is logged off<br/>            
        /// NAUnknownASID - Unknown ASID<br/>                
        /// NADefaultUUID - ASID has no default UUID<br/>    
        /// NAPrivilegeSID - Non privileged SID (e.g. SID might belong to a traveller)<br/>
        /// NAInvalidUserUUID - Invalid UUID (user subscription)<br/>
        /// NAMismatchUUID - Mismatched UUID (user subscription)<br/>
        /// NAInvalidTermUUID - Invalid UUID (terminal subscription)<br/>
        /// NAInvalidUUID - Invalid UUID<br/>
        /// NAInvalidSesSID - Invalid session SID-instance<br/>
        /// NAMissingTermSID - Missing terminal SID-instance<br/>
        /// NAInvalidTermSIDT - Invalid terminal SID-instance (terminal subscription)<br/>
        /// NAInvalidTermSIDU - Invalid terminal SID-instance (user subscription)<br/>
        /// </summary>
        public AvailableErrorCode Code { get { return _tp; } }

        /// <summary>
        /// Checks the incoming object to see if it is one of pre-defined 
        /// nonsensical error NA values and formats it accordingly.
        /// </summary>
        /// <param name="obj">The error format</param>
        /// <returns>True if the incoming object was in an error format, false otherwise</returns>
        internal bool CheckAndDecodeRTError(object obj)
        {
            // Overwrites this instance only when obj is a boxed Int64, Int32 or Double equal to
            // the field sentinel; otherwise it returns false and leaves all three fields as they
            // were. The type tests use exact boxed types, so a null, a boxed short, float or
            // decimal, or a string always yields false.
            if (obj is Int64)
            {
                Int64 tmp = (Int64)obj;
                if (tmp == lFieldNAVal)
                {
                    // A sentinel value becomes NAAvailable, whose display name "#N/A N/A" and
                    // description come from the tables just like in the code-based constructor.
                    _tp = AvailableErrorCode.NAAvailable;
                    _disp_name = ReplyError.GetDispName(_tp);
                    _err_desc = ReplyError.GetErrDescription(_tp);
                    return true;
                }
            }
            if (obj is Int32)
            {
                Int32 tmp = (Int32)obj;
                // The Int32 is widened to long for this comparison, so an int holding the sentinel
                // matches just like a long does.
                if (tmp == lFieldNAVal)
                {
                    _tp = AvailableErrorCode.NAAvailable;
                    _disp_name = ReplyError.GetDispName(_tp);
                    _err_desc = ReplyError.GetErrDescription(_tp);
                    return true;
                }
            }
            if (obj is Double)
            {
                Double tmp = (Double)obj;
                // Exact floating-point equality is used, so only a double holding precisely the
                // sentinel matches; a value off by any rounding error does not.
                if (tmp == dFieldNAVal)
                {
                    _tp = AvailableErrorCode.NAAvailable;
                    _disp_name = ReplyError.GetDispName(_tp);
                    _err_desc = ReplyError.GetErrDescription(_tp);
                    return true;
                }
            }
            // Reached for any other type or value; the fields stay untouched, so a caller can test
            // several objects against the same instance.
            return false;
        }

        /// <summary>
        /// Reverse lookup from a display name to a code, used by the string constructor. Null or
        /// empty input returns NAUnknown before the loop, and a string that matches no display name
        /// also returns NAUnknown.
        /// </summary>
        private static AvailableErrorCode MapToCode(String NAcode)
        {
            if (NAcode == null || NAcode.Length <= 0)
            {
                return AvailableErrorCode.NAUnknown;
            }
            AvailableErrorCode tmp = AvailableErrorCode.NAUnknown;
            // Enum.GetValues returns the members sorted by their underlying value, and the first
            // case-insensitive match is returned; where several codes share a display name
            // (NALimit and NACoreLimit share "#N/A Limit", NATim and ErrMSG_REQ_TIME_OUT share
            // "#N/A Tim"), the lower enum value wins.
            foreach (AvailableErrorCode code in Enum.GetValues(tmp.GetType()))
            {
                // GetDispName is called once per enum member on each lookup, so the cost grows
                // with the size of the enum; any member without its own case falls to the default
                // "#N/A Unknown", so that text resolves to the lowest-valued such member.
                if (String.Compare(GetDispName(code), NAcode, true) == 0)
                    return code;
            }
            return AvailableErrorCode.NAUnknown;
        }

        /// <summary>
        /// Maps a code to its short display text, mostly "#N/A" followed by an abbreviation.
        /// MapToCode reverses this table, so renaming an entry changes which strings the string
        /// constructor recognizes.
        /// </summary>
        internal static String GetDispName(AvailableErrorCode code)
        {
            switch (code)
            {
                // These error texts are checked before the older entries; the order of case labels
                // does not affect the result, because every label is a distinct constant.
                case AvailableErrorCode.NATimAdj: return @"#N/A Tim Adj";
                case AvailableErrorCode.NAInvDateTimeSupplAdj: return @"#N/A Date and Tim Suppl Adj";
                case AvailableErrorCode.NAFld: return @"#N/A Fld";
                case AvailableErrorCode.NATim: return @"#N/A Tim";
                case AvailableErrorCode.NACom: return @"#N/A Com";
                case AvailableErrorCode.NotSupported: return @"Not Supported";
                case AvailableErrorCode.NAAuth: return @"#N/A Auth";
                case AvailableErrorCode.NASecurity: return @"#N/A Security";
                case AvailableErrorCode.NAIntraday: return @"#N/A Intraday";
                case AvailableErrorCode.NAHistory: return @"#N/A History";
                case AvailableErrorCode.NANA: return @"#N/A N.A.";
                case AvailableErrorCode.NAAp: return @"#N/A N Ap";
                case AvailableErrorCode.NANeg: return @"#N/A Neg";
                case AvailableErrorCode.NASec: return @"#N/A Sec";
                case AvailableErrorCode.NATrd: return @"#N/A Trd";
                case AvailableErrorCode.NARlTim: return @"#N/A Rl Tim";
                case AvailableErrorCode.NARlPerm: return @"#N/A Rl Perm";
                case AvailableErrorCode.NADberr: return @"#N/A Dberr";
                case AvailableErrorCode.NASecTp: return @"#N/A Sec Tp";
                case AvailableErrorCode.NALimit: return @"#N/A Limit";
                case AvailableErrorCode.NATrdFld: return @"#N/A Trd Fld";
                case AvailableErrorCode.NADbsize: return @"#N/A Dbsize";
                case AvailableErrorCode.NAUnknown: return @"#N/A Unknown";
                case AvailableErrorCode.NAHistFld: return @"#N/A Hist Fld";
                case AvailableErrorCode.NARte: return @"#N/A Rte";
                case AvailableErrorCode.NARTbl: return @"#N/A RTbl";
                case AvailableErrorCode.NAPerm: return @"#N/A Perm";
                // NATrdFldTS uses the same text as NATrdFld, so MapToCode cannot tell them apart
                // and returns whichever has the lower enum value.
                case AvailableErrorCode.NATrdFldTS: return @"#N/A Trd Fld";
                case AvailableErrorCode.NADifVWAP: return @"#N/A Dif VWAP";
                case AvailableErrorCode.NANoOvrdVWAP: return @"#N/A No Ovrd VWAP";
                case AvailableErrorCode.NAInvalidReq: return @"#N/A InvalidReq";
                case AvailableErrorCode.NADBTimeOut: return @"#N/A DBTimeOut";
                case AvailableErrorCode.NARestart: return @"#N/A Restart";
                case AvailableErrorCode.NAInvalidRepl: return @"#N/A InvalidRepl";
                case AvailableErrorCode.NAMthLmt: return @"#N/A Mth Lmt";
                case AvailableErrorCode.NADlyLmt: return @"#N/A Dly Lmt";
                case AvailableErrorCode.NALoggedOff: return @"#N/A Logged Off";
                case AvailableErrorCode.NAUnknownASID: return @"#N/A Unknown ASID";
                case AvailableErrorCode.NADefaultUUID: return @"#N/A Default UUID";
                case AvailableErrorCode.NAPrivilegeSID: return @"#N/A Privilege SID";
                case AvailableErrorCode.NAInvalidUserUUID: return @"#N/A InvalidUser UUID";
                case AvailableErrorCode.NAMismatchUUID: return @"#N/A Mismatch UUID";
                case AvailableErrorCode.NAInvalidTermUUID: return @"#N/A InvalidTerm UUID";
                case AvailableErrorCode.NAInvalidUUID: return @"#N/A Invalid UUID";
                case AvailableErrorCode.NAInvalidSesSID: return @"#N/A InvalidSes SID";
                case AvailableErrorCode.NAMissingTermSID: return @"#N/A MissingTerm SID";
                case AvailableErrorCode.NAInvalidTermSIDT: return @"#N/A InvalidTerm SidT";
                case AvailableErrorCode.NAInvalidTermSIDU: return @"#N/A Invalid Term SidU";
                //BulkExtractor errors
                case AvailableErrorCode.INV_NMB_ELEMS_DIM: return @"Invalid number of elements in dimension.";
                // From here on, most conversion failures share the "#N/A Cast" prefix followed by
                // the source type name.
                case AvailableErrorCode.UNKNOWN_TYPE: return @"#N/A Unknown Type";
                case AvailableErrorCode.BLK_VAL_MISSING: return @"#N/A Val";
                case AvailableErrorCode.UNABLE_TO_EXTRACT_BLK_FMT: return @"#N/A Cast Blk Fmt";
                case AvailableErrorCode.BLK_UNABLE_CONV_CHAR: return @"#N/A Cast CHAR";
                case AvailableErrorCode.BLK_UNABLE_CONV_LONG_CHAR: return @"#N/A Cast LONG CHAR";
                case AvailableErrorCode.BLK_UNABLE_CONV_INT_OR_REAL: return @"#N/A Cast INT or REAL";
                case AvailableErrorCode.BLK_UNABLE_CONV_INT: return @"#N/A Cast INT";
                case AvailableErrorCode.BLK_UNABLE_CONV_REAL: return @"#N/A Cast REAL";
                case AvailableErrorCode.BLK_UNABLE_CONV_PRICE: return @"#N/A Cast PRICE";
                case AvailableErrorCode.BLK_UNABLE_CONV_SEC: return @"#N/A Cast SECURITY";
                case AvailableErrorCode.BLK_UNABLE_CONV_DATE: return @"#N/A Cast DATE";
                case AvailableErrorCode.BLK_UNABLE_CONV_TIME: return @"#N/A Cast TIME";
                case AvailableErrorCode.BLK_UNABLE_CONV_DATETIME: return @"#N/A Cast BlkDateOrTime";
                case AvailableErrorCode.BLK_UNABLE_CONV_MTHYEAR: return @"#N/A Cast MMYYYY";
                case AvailableErrorCode.BLK_UNABLE_CONV_BOOL: return @"#N/A Cast BOOL";
                case AvailableErrorCode.BLK_UNABLE_CONV_ISO: return @"#N/A Cast ISO";
                case AvailableErrorCode.INV_NMB_DIMS: return @"#N/A Num Dims";
                // INV_BUF_SUPPLIED and NAAvailable share "#N/A N/A", so a reverse lookup of that
                // text returns only one of them.
                case AvailableErrorCode.INV_BUF_SUPPLIED: return @"#N/A N/A";
                case AvailableErrorCode.BLK_UNABLE_TO_SPLIT: return @"#N/A Split";
                case AvailableErrorCode.DIMS_NO_UNABLE_CONV: return @"#N/A Cast Num Dims";
                case AvailableErrorCode.ELEMS_NO_UNABLE_CONV: return @"#N/A Cast Num Elem";
                // Same display text as NALimit; only the code tells these two errors apart.
                case AvailableErrorCode.NACoreLimit: return @"#N/A Limit";
                case AvailableErrorCode.NAMDLimit: return @"#N/A MD Limit";
                case AvailableErrorCode.NADerivedLimit: return @"#N/A Derived Limit";
                case AvailableErrorCode.NAConditionCodeLimit: return @"#N/A Condition Code Limit";
                // This is the display name given to sentinel values by CheckAndDecodeRTError and
                // to accepted subscriptions by MapAtomicSubscriptionError.
                case AvailableErrorCode.NAAvailable: return @"#N/A N/A";
                case AvailableErrorCode.NASecurityEntitlement: return @"#N/A Security Entitlement";
                case AvailableErrorCode.NAUserEntitlement: return @"#N/A User Entitlement";

				// Errors from BBDB
                case AvailableErrorCode.ErrMSG_FULL_REQ_TABLE: return @"ErrMSG_FULL_REQ_TABLE";
                // Unlike the entries around it, this code shows the same text as NATim rather than
                // its own name; ErrMSG_FULL_REQ_TABLE above also lacks the "#N/A " prefix the
                // others carry.
                case AvailableErrorCode.ErrMSG_REQ_TIME_OUT: return @"#N/A Tim";
                case AvailableErrorCode.ErrMSG_COMM_SERVER_DOWN: return @"#N/A ErrMSG_COMM_SERVER_DOWN";
                case AvailableErrorCode.ErrMSG_BBDB_SERVER_DOWN: return @"#N/A ErrMSG_BBDB_SERVER_DOWN";
                case AvailableErrorCode.ErrMSG_UNAUTHORIZED: return @"#N/A ErrMSG_UNAUTHORIZED";
                case AvailableErrorCode.ErrMSG_NO_ROUTE: return @"#N/A ErrMSG_NO_ROUTE"; 
                case AvailableErrorCode.ErrMSG_READ_TKRMON_PIPE: return @"#N/A ErrMSG_READ_TKRMON_PIPE";
                case AvailableErrorCode.ErrMSG_TKRMON_SEQUENCE: return @"#N/A ErrMSG_TKRMON_SEQUENCE";
                case AvailableErrorCode.ErrMSG_TKRMON_EXCEPT: return @"#N/A ErrMSG_TKRMON_EXCEPT";
                case AvailableErrorCode.ErrMSG_LISTEN_EXCEPT: return @"#N/A ErrMSG_LISTEN_EXCEPT";
                case AvailableErrorCode.ErrMSG_FULL_PEER_TBL: return @"#N/A ErrMSG_FULL_PEER_TBL";
                case AvailableErrorCode.ErrMSG_ROUTE_CHANGE: return @"#N/A ErrMSG_ROUTE_CHANGE";
                case AvailableErrorCode.ErrMSG_FULL_LOCK_TBL: return @"#N/A ErrMSG_FULL_LOCK_TBL";
                case AvailableErrorCode.ErrMSG_BAD_RCV_BUFF: return @"#N/A ErrMSG_BAD_RCV_BUFF";
                case AvailableErrorCode.ErrMSG_BAD_SND_BUFF: return @"#N/A ErrMSG_BAD_SND_BUFF";
                case AvailableErrorCode.ErrMSG_BAD_MSGQ_PKT_TYPE: return @"#N/A ErrMSG_BAD_MSGQ_PKT_TYPE";
                case AvailableErrorCode.ErrMSG_BAD_MSGQ_PKT_LEN: return @"#N/A ErrMSG_BAD_MSGQ_PKT_LEN";
                case AvailableErrorCode.ErrMSG_BAD_MSGQ_SEND: return @"#N/A ErrMSG_BAD_MSGQ_SEND";
                case AvailableErrorCode.ErrMSG_USER_ON_HOLD: return @"#N/A ErrMSG_USER_ON_HOLD";
                case AvailableErrorCode.ErrMSG_USER_OFF_HOLD: return @"#N/A ErrMSG_USER_OFF_HOLD";
                case AvailableErrorCode.ErrMSG_FULL_SERV_TBL: return @"#N/A ErrMSG_FULL_SERV_TBL";
                case AvailableErrorCode.ErrMSG_CANCEL_MONITOR: return @"#N/A ErrMSG_CANCEL_MONITOR";
                case AvailableErrorCode.ErrMSG_SND_BUFF_OVERFLW: return @"#N/A ErrMSG_SND_BUFF_OVERFLW";
                case AvailableErrorCode.ErrMSG_RCV_BUFF_OVERFLW: return @"#N/A ErrMSG_RCV_BUFF_OVERFLW";
                case AvailableErrorCode.ErrMSG_BAD_TAIL: return @"#N/A ErrMSG_BAD_TAIL";
                case AvailableErrorCode.ErrMSG_RCV_BUF_OVRFLW_W: return @"#N/A ErrMSG_RCV_BUF_OVRFLW_W";
                case AvailableErrorCode.ErrMSG_SND_BUF_OVRFLW_W: return @"#N/A ErrMSG_SND_BUF_OVRFLW_W";
                case AvailableErrorCode.ErrMSG_RCV_BUF_OVRFLW_N: return @"#N/A ErrMSG_RCV_BUF_OVRFLW_N";
                case AvailableErrorCode.ErrMSG_SND_BUF_OVRFLW_N: return @"#N/A ErrMSG_SND_BUF_OVRFLW_N";

                // The status codes get the same "#N/A" prefix as the error codes, so they look
                // like errors when displayed.
                case AvailableErrorCode.StatMSG_SECONDARY_SOURCE_ACK: return @"#N/A StatMSG_SECONDARY_SOURCE_ACK";
                case AvailableErrorCode.StatMSG_SECONDARY_SOURCE_DELETE: return @"#N/A StatMSG_SECONDARY_SOURCE_DELETE";

                case AvailableErrorCode.ErrMSG_NOTIFICATION: return @"#N/A ErrMSG_NOTIFICATION";
                case AvailableErrorCode.ErrMSG_RT_METER_CONTROL: return @"#N/A ErrMSG_RT_METER_CONTROL";

                case AvailableErrorCode.ErrMSG_CROSSFIRM_LOGIN_BLOCK: return @"#N/A ErrMSG_CROSSFIRM_LOGIN_BLOCK";

                // Any code without a case, including members such as ErrMSG_INVALID_START_DATE
                // that MapBlpDataCtrlError can return, displays the same as NAUnknown.
                default: return @"#N/A Unknown";
            }
        }

        /// <summary>
        /// Maps a code to its long description for the Description property. Several entries reuse
        /// the short display text, and the entries that name messages return their bare names, so
        /// changing a description here does not affect MapToCode.
        /// </summary>
        internal static String GetErrDescription(AvailableErrorCode code)
        {
            switch (code)
            {
                //Errors from BDS
                case AvailableErrorCode.NATimAdj:
                    // Descriptions for the two date checks that MapBlpDataCtrlError reports for
                    // its own negative codes.
                    return @"Unable to adjust session timezone";
                case AvailableErrorCode.NAInvDateTimeSupplAdj:
                    return @"Invalid date and time components supplied for time adjustment";
                case AvailableErrorCode.NAFld:
                    return @"Invalid field mnemonic is specified";
                case AvailableErrorCode.NATim:
                    return @"The request for this field has timed out";
                case AvailableErrorCode.NACom:
                    return @"The connection to the bbcomm agent is lost/unavailable";
                case AvailableErrorCode.NotSupported:
                    return @"Not Supported";
                case AvailableErrorCode.NAAuth:
                    return @"Not authorized for Talrotro data";
                case AvailableErrorCode.NASecurity:
                    return @"Invalid security";
                case AvailableErrorCode.NAIntraday:
                    return @"No intraday is available";
                case AvailableErrorCode.NAHistory:
                    return @"No history is available";
                case AvailableErrorCode.NANA:
                    return @"The data for the specified field is not available";
                case AvailableErrorCode.NAAp:
                    return @"The field is not applicable for the security";
                case AvailableErrorCode.NANeg:
                    return @"The field is a numeric field that cannot be negative but the calculated values is negative";
                case AvailableErrorCode.NASec:
                    return @"Security unknown/not recognized";
                case AvailableErrorCode.NATrd:
                    return @"The security for which realtime data was requested has not traded for more than 30 days";
                case AvailableErrorCode.NARlTim:
                    return @"Realtime not available for the given field/security";
                case AvailableErrorCode.NARlPerm:
                    return @"The user does not have the permission to access the specified field";
                case AvailableErrorCode.NADberr:
                    return @"Talrotro database error";
                case AvailableErrorCode.NASecTp:
                    return @"The specified security type is not among the valid types";
                case AvailableErrorCode.NALimit:
                    // Here and in several cases below the description equals the display name, so
                    // Description adds no detail for these codes.
                    return @"#N/A Limit";
                case AvailableErrorCode.NATrdFld:
                    return @"#N/A Trd Fld";
                case AvailableErrorCode.NADbsize:
                    return @"#N/A Dbsize";
                case AvailableErrorCode.NAUnknown:
                    // This text describes NAUnknown; the default case at the end gives a different
                    // text, so an unlisted code and NAUnknown share a display name but not a
                    // description.
                    return @"Unknown problem with the requests for the realtime fields.";
                case AvailableErrorCode.NAHistFld:
                    return @"Not an applicable history field";
                case AvailableErrorCode.NARte:
                    return @"API monitor.rte file not configured correctly, contact Talrotro Technical Support";
                case AvailableErrorCode.NARTbl:
                    return @"API monitor.rte file not configured correctly, contact Talrotro Technical Support";
                case AvailableErrorCode.NAPerm:
                    return @"#N/A Perm";
                case AvailableErrorCode.NATrdFldTS:
                    return @"#N/A Trd Fld";
                case AvailableErrorCode.NADifVWAP:
                    return @"#N/A Dif VWAP";
                case AvailableErrorCode.NANoOvrdVWAP:
                    return @"#N/A No Ovrd VWAP";
                case AvailableErrorCode.NAInvalidReq:
                    // This literal is not verbatim, so "\0" is an escape and the returned
                    // description contains an actual NUL character between the quotes.
                    return "One or more of the parameters in the request are wrong. For example, a string is not '\0' delimited";
                case AvailableErrorCode.NADBTimeOut:
                    return @"#N/A DBTimeOut";
                case AvailableErrorCode.NARestart:
                    // Includes advice to resubmit the request; MapBlpDataCtrlError yields this
                    // code for -32.
                    return @"The back-end server was restarted due to the problems on the back-end while processing the request. When getting such a message, the program should resubmit the request. This feature was implemented so the response to the request would come back quicker instead of merely timing out bbcomm";
                case AvailableErrorCode.NAInvalidRepl:
                    return @"#N/A InvalidRepl";
                case AvailableErrorCode.NAMthLmt:
                    return @"#N/A Exceeded Monthly Limit";
                case AvailableErrorCode.NADlyLmt:
                    return @"#N/A Exceeded Daily Limit";
                case AvailableErrorCode.NALoggedOff:
                    return @"#N/A User Logged Off";
                case AvailableErrorCode.NAUnknownASID:
                    return @"Unknown ASID";
                case AvailableErrorCode.NADefaultUUID:
                    return @"ASID has no default UUID";
                case AvailableErrorCode.NAPrivilegeSID:
                    return @"Non privileged SID (Eg: SID might belong to a traveller)";
                case AvailableErrorCode.NAInvalidUserUUID:
                    return @"Invalid UUID (user subscription)";
                case AvailableErrorCode.NAMismatchUUID:
                    return @"Mismatched UUID (user subscription)";
                case AvailableErrorCode.NAInvalidTermUUID:
                    return @"Invalid UUID (terminal subscription)";
                case AvailableErrorCode.NAInvalidUUID:
                    return @"Invalid UUID";
                case AvailableErrorCode.NAInvalidSesSID:
                    return @"Invalid session SID-instance";
                case AvailableErrorCode.NAMissingTermSID:
                    return @"Missing terminal SID-instance";
                case AvailableErrorCode.NAInvalidTermSIDT:
                    return @"Invalid terminal SID-instance (terminal subscription)";
                case AvailableErrorCode.NAInvalidTermSIDU:
                    return @"Invalid terminal SID-instance (user subscription)";

                //BulkExtractor errors
                case AvailableErrorCode.INV_NMB_ELEMS_DIM:
                    // Each of the descriptions below names a source type and, for most
                    // conversions, the target type of the failed conversion.
                    return @"Invalid number of elements in dimention";
                case AvailableErrorCode.UNKNOWN_TYPE:
                    return @"Unknown bulk type";
                case AvailableErrorCode.BLK_VAL_MISSING:
                    return @"Missing value";
                case AvailableErrorCode.UNABLE_TO_EXTRACT_BLK_FMT:
                    return @"Unable to parse bulk format element";
                case AvailableErrorCode.BLK_UNABLE_CONV_CHAR:
                    return @"Unable to convert CHAR to char";
                case AvailableErrorCode.BLK_UNABLE_CONV_LONG_CHAR:
                    return @"Unable to convert LONG CHAR to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_INT_OR_REAL:
                    return @"Unable to convert INT or REAL to double";
                case AvailableErrorCode.BLK_UNABLE_CONV_INT:
                    return @"Unable to convert INT to int";
                case AvailableErrorCode.BLK_UNABLE_CONV_REAL:
                    return @"Unable to convert REAL to double";
                case AvailableErrorCode.BLK_UNABLE_CONV_PRICE:
                    return @"Unable to convert PRICE to double";
                case AvailableErrorCode.BLK_UNABLE_CONV_SEC:
                    return @"Unable to convert SECURITY DESC to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_DATE:
                    return @"Unable to convert DATE to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_TIME:
                    return @"Unable to convert TIME to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_DATETIME:
                    return @"Unable to convert DATE TIME to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_MTHYEAR:
                    return @"Unable to convert MMYYYY to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_BOOL:
                    return @"Unable to convert BOOL to string";
                case AvailableErrorCode.BLK_UNABLE_CONV_ISO:
                    return @"Unable to convert ISO CURRENCY CODE to string";
                case AvailableErrorCode.INV_NMB_DIMS:
                    return @"Invalid number of dimentions";
                case AvailableErrorCode.INV_BUF_SUPPLIED:
                    return @"Invalid bulk buffer supplied";
                case AvailableErrorCode.BLK_UNABLE_TO_SPLIT:
                    return @"Unable to split wire buffer based on current delimiter";
                case AvailableErrorCode.DIMS_NO_UNABLE_CONV:
                    return @"Unable to convert wire buffer to number of dimentions";
                case AvailableErrorCode.ELEMS_NO_UNABLE_CONV:
                    return @"Unable to convert wire buffer to number of elements";
                case AvailableErrorCode.NACoreLimit:
                    return @"#N/A Limit";
                case AvailableErrorCode.NAMDLimit:
                    return @"#N/A MD Limit";
                case AvailableErrorCode.NADerivedLimit:
                    return @"#N/A Derived Limit";
                case AvailableErrorCode.NAConditionCodeLimit:
                    return @"#N/A Condition Code Limit.";
                case AvailableErrorCode.NAAvailable:
                    // Same description as NANA, so callers reading only Description cannot tell a
                    // sentinel value from a not-available reply.
                    return @"The data for the specified field is not available";
                case AvailableErrorCode.NASecurityEntitlement:
                    return @"No entitlements available for this security";
                case AvailableErrorCode.NAUserEntitlement:
                    return @"No entitlements available for this user";

				// Errors from BBDB
                case AvailableErrorCode.ErrMSG_FULL_REQ_TABLE: return @"ErrMSG_FULL_REQ_TABLE";
                case AvailableErrorCode.ErrMSG_REQ_TIME_OUT: return @"ErrMSG_REQ_TIME_OUT";
                case AvailableErrorCode.ErrMSG_COMM_SERVER_DOWN: return @"ErrMSG_COMM_SERVER_DOWN";
                case AvailableErrorCode.ErrMSG_BBDB_SERVER_DOWN: return @"ErrMSG_BBDB_SERVER_DOWN";
                case AvailableErrorCode.ErrMSG_UNAUTHORIZED: return @"ErrMSG_UNAUTHORIZED";
                case AvailableErrorCode.ErrMSG_NO_ROUTE: return @"ErrMSG_NO_ROUTE"; 
                case AvailableErrorCode.ErrMSG_READ_TKRMON_PIPE: return @"ErrMSG_READ_TKRMON_PIPE";
                case AvailableErrorCode.ErrMSG_TKRMON_SEQUENCE: return @"ErrMSG_TKRMON_SEQUENCE";
                case AvailableErrorCode.ErrMSG_TKRMON_EXCEPT: return @"ErrMSG_TKRMON_EXCEPT";
                case AvailableErrorCode.ErrMSG_LISTEN_EXCEPT: return @"ErrMSG_LISTEN_EXCEPT";
                case AvailableErrorCode.ErrMSG_FULL_PEER_TBL: return @"ErrMSG_FULL_PEER_TBL";
                case AvailableErrorCode.ErrMSG_ROUTE_CHANGE: return @"ErrMSG_ROUTE_CHANGE";
                case AvailableErrorCode.ErrMSG_FULL_LOCK_TBL: return @"ErrMSG_FULL_LOCK_TBL";
                case AvailableErrorCode.ErrMSG_BAD_RCV_BUFF: return @"ErrMSG_BAD_RCV_BUFF";
                case AvailableErrorCode.ErrMSG_BAD_SND_BUFF: return @"ErrMSG_BAD_SND_BUFF";
                case AvailableErrorCode.ErrMSG_BAD_MSGQ_PKT_TYPE: return @"ErrMSG_BAD_MSGQ_PKT_TYPE";
                case AvailableErrorCode.ErrMSG_BAD_MSGQ_PKT_LEN: return @"ErrMSG_BAD_MSGQ_PKT_LEN";
                case AvailableErrorCode.ErrMSG_BAD_MSGQ_SEND: return @"ErrMSG_BAD_MSGQ_SEND";
                case AvailableErrorCode.ErrMSG_USER_ON_HOLD: return @"ErrMSG_USER_ON_HOLD";
                case AvailableErrorCode.ErrMSG_USER_OFF_HOLD: return @"ErrMSG_USER_OFF_HOLD";
                case AvailableErrorCode.ErrMSG_FULL_SERV_TBL: return @"ErrMSG_FULL_SERV_TBL";
                case AvailableErrorCode.ErrMSG_CANCEL_MONITOR: return @"ErrMSG_CANCEL_MONITOR";
                case AvailableErrorCode.ErrMSG_SND_BUFF_OVERFLW: return @"ErrMSG_SND_BUFF_OVERFLW";
                case AvailableErrorCode.ErrMSG_RCV_BUFF_OVERFLW: return @"ErrMSG_RCV_BUFF_OVERFLW";
                case AvailableErrorCode.ErrMSG_BAD_TAIL: return @"ErrMSG_BAD_TAIL";
                case AvailableErrorCode.ErrMSG_RCV_BUF_OVRFLW_W: return @"ErrMSG_RCV_BUF_OVRFLW_W";
                case AvailableErrorCode.ErrMSG_SND_BUF_OVRFLW_W: return @"ErrMSG_SND_BUF_OVRFLW_W";
                case AvailableErrorCode.ErrMSG_RCV_BUF_OVRFLW_N: return @"ErrMSG_RCV_BUF_OVRFLW_N";
                case AvailableErrorCode.ErrMSG_SND_BUF_OVRFLW_N: return @"ErrMSG_SND_BUF_OVRFLW_N";

                case AvailableErrorCode.StatMSG_SECONDARY_SOURCE_ACK: return @"StatMSG_SECONDARY_SOURCE_ACK";
                case AvailableErrorCode.StatMSG_SECONDARY_SOURCE_DELETE: return @"StatMSG_SECONDARY_SOURCE_DELETE";

                case AvailableErrorCode.ErrMSG_NOTIFICATION: return @"ErrMSG_NOTIFICATION";
                case AvailableErrorCode.ErrMSG_RT_METER_CONTROL: return @"ErrMSG_RT_METER_CONTROL";

                case AvailableErrorCode.ErrMSG_CROSSFIRM_LOGIN_BLOCK: return @"ErrMSG_CROSSFIRM_LOGIN_BLOCK";

                default:
                    // Returned for any code without its own case, including
                    // ErrMSG_INVALID_START_DATE and ErrMSG_INVALID_END_DATE.
                    return @"Unknown error";
            }
        }

        /// <summary>
        /// Get the contents of this object in human readable format.
        /// </summary>
        /// <returns>The contents of this object in human readable format</returns>
        public override String ToString()
        {
            // Returns only the display name, so a default-constructed instance gives null here and
            // the code and description are never shown.
            return this._disp_name;
        }

        /// <summary>
        /// Map an individual AtomicSubscriptionResultCode as returned by the
        /// colony to the correct ReplyError to be reported to the client.
        /// </summary>
        /// <param name="code">The AtomicSubscriptionResultCode to be mapped</param>
        /// <returns>The ReplyError representing code.</returns>
        public static AvailableErrorCode MapAtomicSubscriptionError(int code)
        {
            // Casting an int to an enum never throws, so values that name no member reach the
            // default case and become NAUnknown. The method returns a code, not an instance; a
            // caller can pass it to the AvailableErrorCode constructor.
            AtomicSubscriptionResultCode sc = (AtomicSubscriptionResultCode)code; 
            switch (sc)
            {
                case AtomicSubscriptionResultCode.ASRC_INVALIDFIELDID:
                    return AvailableErrorCode.NAFld;
                case AtomicSubscriptionResultCode.ASRC_INVALIDOVERRIDE:
                    return AvailableErrorCode.NAInvalidReq;
                case AtomicSubscriptionResultCode.ASRC_INVALIDREQUEST:
                    return AvailableErrorCode.NAInvalidReq;
                case AtomicSubscriptionResultCode.ASRC_NOVALIDVWAP:
                    return AvailableErrorCode.NANoOvrdVWAP;
                case AtomicSubscriptionResultCode.ASRC_NOVALIDQUOTENORANGE:
                    return AvailableErrorCode.NATrd;
                case AtomicSubscriptionResultCode.ASRC_NOPERMISSION:
                    return AvailableErrorCode.NAAuth;
                case AtomicSubscriptionResultCode.ASRC_OVERLIMIT:
                    return AvailableErrorCode.NALimit;
                case AtomicSubscriptionResultCode.ASRC_REQUESTACCEPTED:
                    // An accepted request maps to NAAvailable, the same code CheckAndDecodeRTError
                    // gives to sentinel values.
                    return AvailableErrorCode.NAAvailable;
                case AtomicSubscriptionResultCode.ASRC_INVALIDSECURITY:
                // The two invalid-security results fall through to one return, so both become
                // NASec.
                case AtomicSubscriptionResultCode.ASRC_INVALIDSECURITYFIELD:
                    return AvailableErrorCode.NASec;
                case AtomicSubscriptionResultCode.ASRC_TIMEOUT:
                    return AvailableErrorCode.NATim;
                case AtomicSubscriptionResultCode.ASRC_UNAUTHORIZEDSOURCE:
                    // Both an unauthorized source and a missing permission become NAAuth, so the
                    // resulting instance cannot tell them apart.
                    return AvailableErrorCode.NAAuth;
                case AtomicSubscriptionResultCode.ASRC_UNSUPPORTEDSECTYPE:
                    return AvailableErrorCode.NAInvalidReq;
                default:
                    return AvailableErrorCode.NAUnknown;
            }
        }

        /// <summary>
        /// Map a BLP.ERR.* error to its corresponding NA
        /// </summary>
        /// <param name="code">The native error code</param>
        /// <returns>The mapped error code</returns>
        private AvailableErrorCode MapBlpDataCtrlError(int code)
        {
            // Zero returns NAUnknown before the switch; the default case gives the same result, so
            // zero and any unlisted number are handled alike.
            if (code == 0) return AvailableErrorCode.NAUnknown;

            // Maps a native integer to a code, using both negative and positive ranges. Many
            // numbers converge on one code, for example -1, -2, -3, 10 and 11 all give NASec, and
            // 102, 888, 9000 and -2196 all give NAAuth. It reads no instance state even though it
            // is an instance method.
            switch (code)
            {
                // date checks
                case -10001:
                    return AvailableErrorCode.NAInvDateTimeSupplAdj;
                case -10000:
                    return AvailableErrorCode.NATimAdj;

                // Three consecutive negative codes share one result through fall-through.
                case -1:
                case -2:
                case -3:
                    return AvailableErrorCode.NASec;
                // Both -4 and -6 give NARlTim.
                case -4:
                    return AvailableErrorCode.NARlTim;
                case -5:
                    return AvailableErrorCode.NATrd;
                case -6:
                    return AvailableErrorCode.NARlTim;
                case -7:
                    return AvailableErrorCode.NALimit;
                case -30:
                    return AvailableErrorCode.NAInvalidReq;
                case -31:
                    return AvailableErrorCode.NADBTimeOut;
                case -32:
                    return AvailableErrorCode.NARestart;
                case -45:
                    // These two codes have no case in GetDispName or GetErrDescription, so an
                    // instance built from -45 or -46 displays "#N/A Unknown" with the description
                    // "Unknown error".
                    return AvailableErrorCode.ErrMSG_INVALID_START_DATE;
                case -46:
                    return AvailableErrorCode.ErrMSG_INVALID_END_DATE;
                case -3000:
                    return AvailableErrorCode.NAInvalidRepl;
                case -3001:
                    // The limit codes -3001, -3002 and -3004 each map to a separate limit code;
                    // -3003 has no case and gives NAUnknown.
                    return AvailableErrorCode.NACoreLimit;
                case -3002:
                    return AvailableErrorCode.NAMDLimit;
                case -3004:
                    return AvailableErrorCode.NADerivedLimit;
                case -4001:
                    return AvailableErrorCode.NADlyLmt;
                case -4002:
                    return AvailableErrorCode.NAMthLmt;
                case -4003:
                    // -4003, -7 and 17 all give NALimit.
                    return AvailableErrorCode.NALimit;
                case -4010:
                    return AvailableErrorCode.ErrMSG_CROSSFIRM_LOGIN_BLOCK;
                case -5002:
                    return AvailableErrorCode.NALoggedOff;

                // -2200 to -2195 form a consecutive block, each mapped to its own code.
                case -2200:
                    return AvailableErrorCode.NARTbl;
                case -2199:
                    return AvailableErrorCode.NATim;
                case -2198:
                    return AvailableErrorCode.NACom;
                case -2197:
                    return AvailableErrorCode.NADberr;
                case -2196:
                    return AvailableErrorCode.NAAuth;
                case -2195:
                    return AvailableErrorCode.NARte;

                // 5 and 264 both give NAInvalidUUID.
                case 5:
                    return AvailableErrorCode.NAInvalidUUID;
                case 8:
                    return AvailableErrorCode.NANA;
                case 10:
                case 11:
                    return AvailableErrorCode.NASec;
                case 15:
                    return AvailableErrorCode.NADberr;
                case 16:
                    return AvailableErrorCode.NASecTp;
                case 17:
                    return AvailableErrorCode.NALimit;
                case 19:
                    return AvailableErrorCode.NADbsize;
                // Listed explicitly but gives the same result as the default case.
                case 20:
                    return AvailableErrorCode.NAUnknown;
                case 24:
                    return AvailableErrorCode.NAPerm;
                case 25:
                    return AvailableErrorCode.NATrdFld;
                case 26:
                    return AvailableErrorCode.NADifVWAP;
                case 27:
                    return AvailableErrorCode.NANoOvrdVWAP;
                case 60:
                    return AvailableErrorCode.NAInvalidSesSID;
                // 99 gives the same NANeg code that a "neg" text reply produces.
                case 99:
                    return AvailableErrorCode.NANeg;
                case 100:
                    return AvailableErrorCode.NAInvalidRepl;
                case 101:
                    return AvailableErrorCode.NAHistFld;
                case 102:
                    return AvailableErrorCode.NAAuth;
                case 103:
                    return AvailableErrorCode.NATim;
                case 104:
                    return AvailableErrorCode.NANA;

                // The numbers from 248 to 264 cover the session and subscription identity errors;
                // 249, 251, 256, 257 and 261 to 263 have no case and give NAUnknown.
                case 248:
                    return AvailableErrorCode.NAUnknownASID;
                case 250:
                    return AvailableErrorCode.NADefaultUUID;
                case 252:
                    return AvailableErrorCode.NAPrivilegeSID;
                case 253:
                    return AvailableErrorCode.NAInvalidUserUUID;
                case 254:
                    return AvailableErrorCode.NAMismatchUUID;
                case 255:
                    return AvailableErrorCode.NAInvalidTermUUID;
                case 258:
                    return AvailableErrorCode.NAMissingTermSID;
                case 259:
                    return AvailableErrorCode.NAInvalidTermSIDT;
                case 260:
                    return AvailableErrorCode.NAInvalidTermSIDU;
                case 264:
                    return AvailableErrorCode.NAInvalidUUID;

                // 777 and 101 both give NAHistFld.
                case 777:
                    return AvailableErrorCode.NAHistFld;
                case 888:
                    return AvailableErrorCode.NAAuth;
                case 998:
                    return AvailableErrorCode.NASecTp;
                case 999:
                    return AvailableErrorCode.NADberr;
                case 9000:
                    return AvailableErrorCode.NAAuth;

                // Any number not listed, positive or negative, gives NAUnknown, which the int
                // constructor then turns into the "#N/A Unknown" display name.
                default:
                    return AvailableErrorCode.NAUnknown;
            }
        }

        /// <summary>
        /// Create a clone of this object.
        /// </summary>
        /// <returns>The clone of this</returns>
        public object Clone()
        {
            // Goes through the copy constructor, so the clone has the same code, display name and
            // description even when those texts did not come from the lookup tables.
            return new ReplyError(this);
        }
    }
}
