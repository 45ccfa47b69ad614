using System.Collections.Generic;
using Talrotro.Api.Metadata;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The fields chosen so far, in order.
    /// </summary>
    public class FieldList
    {
        private readonly List<IField> _fields;

        public FieldList(params IField[] fields)
        {
            _fields = new List<IField>(fields);
        }

        /// <summary>A copy: changing it leaves the list as it is.</summary>
        public IField[] Fields
        {
            get { return _fields.ToArray(); }
        }

        public bool Empty()
        {
            return _fields.Count == 0;
        }

        public void Remove(params IField[] fields)
        {
            foreach (IField field in fields)
                _fields.Remove(field);
        }
    }

    /// <summary>
    /// A list whose items can be moved.
    /// </summary>
    public interface IReorder
    {
        void Reorder(int sourceIndex, int targetIndex);
    }
}
