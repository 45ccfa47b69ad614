/*
 * Builds the version 14 header reply, which is the version 10 layout plus one trailing double, so
 * GetSize and Serialize both extend what the base returns.
 */
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;


namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded {
    internal class XHeaderXReplyV14: XHeaderXReplyV10 {     
        private double equity_turnover; 
        public XHeaderXReplyV14() {
        }
		public override int GetSize() {
            // The added 8 bytes are the double that Serialize writes after the base fields, so the
            // size and the written bytes stay in step.
            int size = base.GetSize() + 8;
            return size;
        }
		public override void Serialize(NetworkOrderWriter writer) {
            base.Serialize(writer);
            writer.Write(equity_turnover);
        }
        public double Equity_Turnover {
            get { return equity_turnover; }
            set { equity_turnover = value; }
        }
	}
}
