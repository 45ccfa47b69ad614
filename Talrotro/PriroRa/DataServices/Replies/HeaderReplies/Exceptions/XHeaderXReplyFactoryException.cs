/*
 * Exception for reply header factory errors, whose constructor sets Source to a fixed label.
 */
using System;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Exceptions
{
    class XHeaderXReplyFactoryException : Exception
    {
        public XHeaderXReplyFactoryException(String msg)
            : base(msg)
        {
            this.Source = "Reply XHeaderX Factory exception";
        }
    }
}
