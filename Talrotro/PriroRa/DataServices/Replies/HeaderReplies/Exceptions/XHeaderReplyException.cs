/*
 * Exception for reply header errors, whose constructor sets Source to its own label.
 */
using System;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions
{
    class XHeaderReplyException : Exception
    {
        public XHeaderReplyException(String msg)
            : base(msg)
        {
            this.Source = "Reply HeaderX exception";
        }
    }
}
