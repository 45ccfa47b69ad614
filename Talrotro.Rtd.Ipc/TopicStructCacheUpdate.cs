namespace Talrotro.Rtd.Ipc
{
    /// <summary>
    /// The struct cache takes the values that already are of its type.
    /// </summary>
    public partial class TopicStructCache<T>
    {
        public override bool Update(int topicId, object data)
        {
            if (data is T)
            {
                UpdateData(topicId, (T)data);
                return true;
            }

            return false;
        }

        public override bool Flush(string cookie, object data)
        {
            if (data is T)
            {
                FlushData(cookie, (T)data);
                return true;
            }

            return false;
        }
    }
}
