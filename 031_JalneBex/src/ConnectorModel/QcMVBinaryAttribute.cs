/*
 * Wraps arrays of binary values or object-reference strings as multi-valued attributes. Scalar
 * accessors such as BinaryValue, StringValue and ObjectValue return the array's last element.
 * Count, the index operator and enumeration expose all the elements. SingleObjectEnumerator lets a
 * single value be enumerated as a one-element sequence.
 */
using System;
using System.Collections;

namespace JalneBex.ConnectorModel
{
    [Serializable]
    internal class QcMVBinaryAttribute : QcAttribute
    {
        /// <summary>
        /// This holds the caller's array reference, not a copy, so later changes to that array show
        /// through this attribute.
        /// </summary>
        private readonly byte[][] _values;

        public QcMVBinaryAttribute(string name, byte[][] values, QcAttributeOperation operation)
            : base(name, QcAttributeType.Binary, operation)
        {
            _values = values;
        }

        public override byte[] BinaryValue
        {
            // The last element is treated as the scalar value. An empty array makes this throw
            // IndexOutOfRangeException.
            get { return _values[_values.Length - 1]; }
        }

        public override int Count
        {
            get { return _values.Length; }
        }

        public override Object this[int index]
        {
            get { return _values[index]; }
        }

        public override IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public override Object ObjectValue
        {
            get { return BinaryValue; }
        }
    }


    [Serializable]
    internal class QcMVObjectReferenceAttribute : QcAttribute
    {
        private string[] _values;

        public QcMVObjectReferenceAttribute(string name, string[] values, QcAttributeOperation operation)
            : base(name, QcAttributeType.ObjectReference, operation)
        {
            _values = values;
        }

        public override string StringValue
        {
            // As with the binary attribute, the last reference is the scalar value, and an empty
            // array throws.
            get { return _values[_values.Length - 1]; }
        }

        public override int Count
        {
            get { return _values.Length; }
        }

        public override Object this[int index]
        {
            get { return _values[index]; }
        }

        public override IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public override Object ObjectValue
        {
            get { return _values[_values.Length - 1]; }
        }
    }


    [Serializable]
    internal class SingleObjectEnumerator : IEnumerator
    {
        /// <summary>
        /// This is null when the enumerator wraps a null value, and Current then yields null even
        /// on its single step.
        /// </summary>
        private Object _value;
        /// <summary>
        /// _position is 0 before the first MoveNext, 1 while positioned on the value, and 2 once
        /// past it.
        /// </summary>
        private int _position;

        public SingleObjectEnumerator(Object value)
        {
            _value = value;
        }

        #region IEnumerator Members

        public Object Current
        {
            // Current is null before the first MoveNext and after the end.
            get { return _position == 1 ? _value : null; }
        }

        public Boolean MoveNext()
        {
            // The first call moves 0 to 1 and returns true, and the second moves 1 to 2 and
            // returns false. Later calls return false without moving further.
            if (_position > 1) return false;
            _position++;
            return _position == 1;
        }

        public void Reset()
        {
            // Returning to 0 lets the single value be enumerated again.
            _position = 0;
        }

        #endregion
    }
}
