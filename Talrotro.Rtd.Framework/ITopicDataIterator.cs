/*
 * Contract for walking pending topic updates one at a time, with a length.
 */
namespace Talrotro.Rtd.Framework
{
    public interface ITopicDataIterator
    {
        int Length { get; }
        void MoveNext();
        int TopicId { get; }
        object Data { get; }
    }
}
