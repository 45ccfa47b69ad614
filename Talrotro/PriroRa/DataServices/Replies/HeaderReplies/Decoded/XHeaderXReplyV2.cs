/*
 * Adds no fields, so size and bytes match the base exactly.
 */
namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
	internal class XHeaderXReplyV2 : XHeaderXReplyBase
	{
		public XHeaderXReplyV2()
		{
		}
	}
}
