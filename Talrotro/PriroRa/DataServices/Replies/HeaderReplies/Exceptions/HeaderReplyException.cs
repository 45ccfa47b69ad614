/*
 * Exception for reply header errors, whose constructor sets Source to a fixed label.
 */
using System;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions
{
    class HeaderReplyException : Exception
    {
        public HeaderReplyException(String msg)
            : base(msg)
        {
            this.Source = "Reply Header exception";
        }
    }
}
