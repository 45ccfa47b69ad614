/*
 * Generic cache restricted to value types; this part only passes both flush callbacks to the base.
 */
namespace Talrotro.Rtd.Ipc
{
    public partial class TopicStructCache<T> : TopicDataFlush<T> where T : struct
    {
        public TopicStructCache(FlushArrayFunction flushArrayCallback, FlushSingleValueFunction flushSingleValueCallback)
            : base(flushArrayCallback, flushSingleValueCallback)
        {

        }        
    }
}
