/*
 * Builds the decoded header reply object for a numeric version. The int is cast to the version
 * enum and matched case by case. The unknown member throws, each listed version returns its own
 * class, and any other value falls through to the default branch and gets the version 14 class.
 */
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Factory {
    internal sealed class XHeaderXReplyFactory {
        private XHeaderXReplyFactory() {
        }
        public static XHeaderXReplyBase GetXHeaderX(int version) {
            // Casting an int to an enum does not check the value, so a number that matches none of
            // the cases below reaches the default branch instead of failing here.
            switch ((eREPLY_XHEADERX_VERSIONS)version) {
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_UNKNOWN:
                    // This is the only case that throws, so callers must handle
                    // XHeaderXReplyFactoryException.
                    throw new XHeaderXReplyFactoryException("Unknown reply header version requested");
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_2:
                    return new XHeaderXReplyV2();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_3:
                    return new XHeaderXReplyV3();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_4:
                    return new XHeaderXReplyV4();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_5:
                    return new XHeaderXReplyV5();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_6:
                    return new XHeaderXReplyV6();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_7:
                    return new XHeaderXReplyV7();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_8:
                    return new XHeaderXReplyV8();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_9:
                    return new XHeaderXReplyV9();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_10:
                    return new XHeaderXReplyV10();
                case eREPLY_XHEADERX_VERSIONS.REPLY_XHEADERX_VERSION_14:
                    return new XHeaderXReplyV14();
                default:
                    // Falling back to the newest class means an unlisted version is decoded with
                    // the version 14 layout.
                    return new XHeaderXReplyV14();
            }
        }
        /// <summary>
        /// This returns the same value as HeaderReplyFactory.GetMaxSupportedVersion and matches the
        /// newest class that GetXHeaderX returns.
        /// </summary>
        public static int GetMaxSupportedVersion() {
            return 14;
        }
    }
}
