/*
 * Chooses which raw reply header type to build for a protocol version and reports the highest
 * version it supports.
 */
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Factory {
	internal sealed class HeaderReplyFactory	{
		private HeaderReplyFactory() {
		}
		public static ReplyHeaderBase GetHeader(int version, eREPLY_XHEADERX_STATUSES status) {
            // Versions below 2, including negative ones, get the old header, versions 2 to 13 get
            // V5, and 14 or higher get V6; for example, version 10 gives ReplyHeaderRawV5.
            if (version < 2)
                return new ReplyHeaderRawOld(status, version);
            else if (version < 14)
                return new ReplyHeaderRawV5(status, version);
            else
                return new ReplyHeaderRawV6(status, version);
        }
        public static int GetMaxSupportedVersion() {
            return 14;
        }
	}
}
