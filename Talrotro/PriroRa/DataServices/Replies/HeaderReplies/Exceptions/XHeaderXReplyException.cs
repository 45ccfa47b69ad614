/*
 * Exception whose constructor sets Source to the same label that HeaderReplyException uses.
 */
using System;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions
{
    class XHeaderXReplyException : Exception
    {
        public XHeaderXReplyException(String msg)
            : base(msg)
        {
            this.Source = "Reply Header exception";
        }
    }
}
