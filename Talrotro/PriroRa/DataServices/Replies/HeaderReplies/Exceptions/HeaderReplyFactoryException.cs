/*
 * An exception carrying only a message, with Source set to a fixed reply-header-factory label.
 */
using System;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions
{
    class HeaderReplyFactoryException : Exception
    {
        public HeaderReplyFactoryException(string msg)
            : base(msg)
        {
            this.Source = "Reply Header Factory exception";
        }
    }
}
