/*
 * Holds limits for a request: a maximum count of securities and of fields, plus two tables of
 * allowed fields keyed by each Field's FieldReference. Only the four-argument constructor builds
 * the tables. The other two constructors leave both tables null, and the parameterless one also
 * sets both limits to zero. There are no setters, so the limits and the table references are fixed
 * once constructed.
 */
using System.Collections;

using Talrotro.Api.DataTypes;

namespace Talrotro.Api.Requests
{
    internal class RequestConstraints
    {
        public RequestConstraints()
        {
            _securitiesMaximum = 0;
            _fieldsMaximum = 0;
            _rawFieldsAllowed = null;
            _aspectFieldsAllowed = null;
        }
        public RequestConstraints(long securitiesMaximum, long fieldsMaximum)
        {
            _securitiesMaximum = securitiesMaximum;
            _fieldsMaximum = fieldsMaximum;
            _aspectFieldsAllowed = null;
            _rawFieldsAllowed = null;
        }
        /// <summary>
        /// Hashtable.Add throws ArgumentException if two fields in one array share a
        /// FieldReference. A null array makes its foreach throw.
        /// </summary>
        public RequestConstraints(long securitiesMaximum, long fieldsMaximum, Field[] barFields, Field[] rawFields)
        {
            _securitiesMaximum = securitiesMaximum;
            _fieldsMaximum = fieldsMaximum;
            _aspectFieldsAllowed = new Hashtable();
            _rawFieldsAllowed = new Hashtable();
            foreach (Field f in barFields)
            {
                _aspectFieldsAllowed.Add(f.FieldReference, f);
            }
            foreach (Field f in rawFields)
            {
                _rawFieldsAllowed.Add(f.FieldReference, f);
            }

        }

        public long SecuritiesMaximum { get { return _securitiesMaximum; } }
        public long FieldsMaximum { get { return _fieldsMaximum; } }
        public Hashtable AspectFieldsAllowed { get { return _aspectFieldsAllowed; } }
        public Hashtable RawFieldsAllowed { get { return _rawFieldsAllowed; } }

        private long _securitiesMaximum;
        private long _fieldsMaximum;
        private Hashtable _aspectFieldsAllowed;
        private Hashtable _rawFieldsAllowed;
    }
}
