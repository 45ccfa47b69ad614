namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies
{
    using System;

    namespace Enums
    {
        /// <summary>
        /// Version numbers of the header reply format. There is no 11 to 13, and MAX aliases 14, so
        /// MAX is not one past the highest value and must move if a higher version is added.
        /// </summary>
        enum eREPLY_XHEADERX_VERSIONS
        {
            /// <summary>
            /// Zero is reserved as invalid and should never be treated as a real version from a
            /// reply.
            /// </summary>
            REPLY_XHEADERX_VERSION_UNKNOWN = 0,     /* Invalid value (only used by server) */

            /* Legacy 3.x versions */
            REPLY_XHEADERX_VERSION_OLD = 1,     /* Version only sent by D187 0.4.x */
            REPLY_XHEADERX_VERSION_2 = 2,     /* Header format following RFC 0.5.3+ */
            REPLY_XHEADERX_VERSION_3 = 3,     /* Header format 6/30/2007 */
            REPLY_XHEADERX_VERSION_4 = 4,     /* Header format 10/24/2007, 3.2.22 */
            REPLY_XHEADERX_VERSION_5 = 5,     /* Header format 1/3/2008, 3.2.26 */
            REPLY_XHEADERX_VERSION_6 = 6,     /* Header format 1/23/2008, 3.2.27.1, 3.2.28.1 - No changes since version 4, version bumped to force PortfolioService download */
            REPLY_XHEADERX_VERSION_7 = 7,     /* Header format 3/3/2008, 3.3.0, same as 6, but based on new layout constants. */
            REPLY_XHEADERX_VERSION_8 = 8,     /* Header format 9/26/2008, 3.3.2 */
            REPLY_XHEADERX_VERSION_9 = 9,     /* Header format 2/27/2009, 3.3.4 */
            REPLY_XHEADERX_VERSION_10 = 10,    /* Header format 7/8/2009, 3.3.6_p3, 3.3.7_p1, 3.3.7_p2, 3.3.7_p3 */
            REPLY_XHEADERX_VERSION_14 = 14,    /* Header format 6/12/2009, 3.2.20.WS */

            REPLY_XHEADERX_VERSION_MAX = REPLY_XHEADERX_VERSION_14,
        }

        /// <summary>
        /// Status of a header reply. OK is 0, errors are negative, and UNKNOWN is positive 1. A
        /// check for failure should test for != OK, not &lt; 0, or UNKNOWN will be missed.
        /// </summary>
        enum eREPLY_XHEADERX_STATUSES
        {
            REPLY_XHEADERX_STATUS_UNKNOWN = 1,
            REPLY_XHEADERX_STATUS_OK = 0,
            REPLY_XHEADERX_STATUS_CANNOTIDSEC = -1,
            REPLY_XHEADERX_STATUS_CANNOTGETHEADER = -2,
            REPLY_XHEADERX_STATUS_INVALIDSEC = -3,
            REPLY_XHEADERX_STATUS_SECNOTINTICKDB = -4,
            REPLY_XHEADERX_STATUS_NOTRADE30DAYS = -5, /*ERROR CODE added to bsiplib.def */
            REPLY_XHEADERX_STATUS_NOREALTIMEDATA = -6, /*ERROR CODE added to bsiplib.def */
        }

        /// <summary>
        /// Bit flags, though the enum has no Flags attribute. Test them with bitwise AND, since a
        /// header can be LSE and also carry a mid price, for example 0x01 | 0x02 = 0x03.
        /// </summary>
        enum eHEADER_LSE_FLAGS
        {
            HEADER_IS_LSE = 0x01,
            HEADER_HAS_MID = 0x02,
            HEADER_HAS_AT = 0x04,
        }
    }
}
