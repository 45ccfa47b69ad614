/*
 * Holds the bit-flag constants for header replies and turns a reply status into a readable
 * message. Each int flag is a separate single bit, so flags can be combined with OR and tested
 * with AND; for example, 0x01 | 0x04 gives 0x05, which carries both the today price and today ask
 * flags.
 */
using System;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums {
    internal class HeaderEnum {
        public const int TODAY_PRICE_FAMILY_PRESENT = 0x01;
        public const int TODAY_BID_FAMILY_PRESENT = 0x02;
        public const int TODAY_ASK_FAMILY_PRESENT = 0x04;
        public const int INDICATIVE_BID_ASK_PRESENT = 0x08;
        public const int YIELD_VALUES_PRESENT = 0x10;
        public const int LSE_MID_PRESENT = 0x20;
        public const int LSE_AT_PRESENT = 0x40;
        public const int USE_PREV_CLOSE_PRIOR_TO_OPEN = 0x80;
        public const int CASH_DIV_ADJUSTMENT_INTRADAY = 0x100;

        /// <summary>
        /// Declared as UInt32 because 0x80000000, the top bit, is larger than int.MaxValue and
        /// would not fit an int constant.
        /// </summary>
        public const UInt32 USE_SMALL_HEADER_FLAG = 0x80000000;   
        /// <summary>
        /// The private constructor means this class cannot be created from outside; it is used only
        /// through its constants and its static method.
        /// </summary>
        private HeaderEnum() {
        }
        /// <summary>
        /// Formatting the enum with {0} puts its member name in the text, or its number when the
        /// value is not a declared member. The default branch gives such values the same
        /// unknown-status message.
        /// </summary>
        public static string GetXHeaderXStatusDescription(eREPLY_XHEADERX_STATUSES status) {
            switch (status) {
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_UNKNOWN:
                    return String.Format("Status {0}: Unknown status.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_OK:
                    return String.Format("Status {0}: OK.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_CANNOTIDSEC:
                    return String.Format("Status {0}: Cannot identify security.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_CANNOTGETHEADER:
                    return String.Format("Status {0}: Cannot get header.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_INVALIDSEC:
                    return String.Format("Status {0}: Invalid security.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_SECNOTINTICKDB:
                    return String.Format("Status {0}: Security is not in tickdb.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_NOTRADE30DAYS:
                    return String.Format("Status {0}: Security exists, has not traded in 30 days.", status);
                case eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_NOREALTIMEDATA:
                    return String.Format("Status {0}: No realtime data available for the security.", status);
                default:
                    return String.Format("Status {0}: Unknown status.", status);
            }
        }
    }
}
