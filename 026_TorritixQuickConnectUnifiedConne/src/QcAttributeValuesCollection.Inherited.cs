/*
 * Holds the concrete value collections behind QcAttributeValuesCollection, one class for each
 * value type, in single-valued and multi-valued forms. The single-valued base reports a Count of 1
 * and yields its one value through a small custom enumerator. The multi-valued base exposes a
 * stored array. Each subclass overrides only the typed getter for its own type, and the
 * multi-valued getters return the last element. The encrypted-string classes show "*****" as their
 * visible values and keep the encrypted bytes apart, returning them only through GetEncryptedValue
 * and GetEncryptedValues.
 */
namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    using System;
    using System.Linq;
    using global::System.Collections;
    using Internal;

    /// <summary>
    /// Wraps one value of type T as a collection with exactly one item.
    /// </summary>
    internal abstract class QcSingleValuedAttributeValuesCollectionBase<T> : QcAttributeValuesCollection
    {
        readonly T value;

        public QcSingleValuedAttributeValuesCollectionBase(T value)
        {
            this.value = value;
        }
        
        protected T InnerValue
        {
            get { return value; }
        }

        public override int Count
        {
            get { return 1; }
        }

        public override object this[int index]
        {
            get
            {
                if (index == 0)
                    return value;
                
                // Any index other than 0 falls through to the base indexer, which indexes an empty
                // array and so throws IndexOutOfRangeException.
                return base[index];
            }
        }

        public override IEnumerator GetEnumerator()
        {
            return new SingleObjectEnumerator(value);
        }

        /// <summary>
        /// Position 0 is before the value, 1 is on it, and 2 is past it; Current returns the value
        /// only at 1 and null otherwise.
        /// </summary>
        class SingleObjectEnumerator : IEnumerator
        {
            readonly object value;
            int position;

            public SingleObjectEnumerator(object value)
            {
                this.value = value;
            }

            public object Current
            {
                get
                {
                    if (position != 1)
                    {
                        return null;
                    }

                    return value;
                }
            }

            /// <summary>
            /// From 0, the first call moves to 1 and returns true. The second moves to 2 and
            /// returns false. Later calls return false and leave the position at 2 until Reset sets
            /// it back to 0.
            /// </summary>
            public bool MoveNext()
            {
                if (position > 1)
                {
                    return false;
                }

                ++position;

                return position == 1;
            }

            public void Reset()
            {
                position = 0;
            }
        }
    }

    /// <summary>
    /// Wraps an array of values. The caller's array is stored as given, not copied, so later
    /// changes to it show through this collection.
    /// </summary>
    internal abstract class QcMultiValuedAttributeValuesCollectionBase<T> : QcAttributeValuesCollection
    {
        readonly T[] values;

        public QcMultiValuedAttributeValuesCollectionBase(T[] values)
        {
            this.values = values;
        }

        protected T[] InnerValues
        {
            get { return values; }
        }

        public override int Count
        {
            get { return values.Length; }
        }

        public override object this[int index]
        {
            // Out-of-range indexes throw from the array access itself.
            get { return values[index]; }
        }

        public override IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }

    internal class QcStringAttributeValue : QcSingleValuedAttributeValuesCollectionBase<string>
    {
        public QcStringAttributeValue(string value) : base(value)
        {
            // The value is checked only after the base constructor has stored it, so a null value
            // still ends in ArgumentNullException and no instance.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
        }

        internal override string GetStringValue()
        {
            return InnerValue;
        }
    }

    internal class QcBooleanAttributeValue : QcSingleValuedAttributeValuesCollectionBase<bool>
    {
        public QcBooleanAttributeValue(bool value) : base(value)
        {
        }

        internal override bool GetBooleanValue()
        {
            return InnerValue;
        }
    }

    internal class QcIntegerAttributeValue : QcSingleValuedAttributeValuesCollectionBase<int>
    {
        public QcIntegerAttributeValue(int value) : base(value)
        {
        }

        internal override int GetIntegerValue()
        {
            return InnerValue;
        }
    }

    internal class QcLargeIntegerAttributeValue : QcSingleValuedAttributeValuesCollectionBase<long>
    {
        public QcLargeIntegerAttributeValue(long value) : base(value)
        {
        }

        internal override long GetLargeIntegerValue()
        {
            return InnerValue;
        }
    }

    internal class QcDateTimeAttributeValue : QcSingleValuedAttributeValuesCollectionBase<DateTime>
    {
        public QcDateTimeAttributeValue(DateTime value) : base(value)
        {
        }

        internal override DateTime GetDateTimeValue()
        {
            return InnerValue;
        }
    }

    internal class QcBinaryAttributeValue : QcSingleValuedAttributeValuesCollectionBase<byte[]>
    {
        public QcBinaryAttributeValue(byte[] value) : base(value)
        {
        }

        internal override byte[] GetBinaryValue()
        {
            return InnerValue;
        }
    }

    internal class QcEncryptedStringAttributeValue : QcSingleValuedAttributeValuesCollectionBase<string>
    {
        private const string placeholderValue = "*****";
        private byte[] encryptedValue;

        /// <summary>
        /// The base collection holds only the placeholder, so Count, the indexer and enumeration
        /// show "*****", while the encrypted bytes are kept in encryptedValue.
        /// </summary>
        public QcEncryptedStringAttributeValue(byte[] value) : base(placeholderValue)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            encryptedValue = value;
        }

        internal override string GetStringValue()
        {
            return placeholderValue;
        }

        internal override byte[] GetEncryptedValue()
        {
            return encryptedValue;
        }

        internal override byte[][] GetEncryptedValues()
        {
            // Builds a new one-element array on each call, so the result matches the multi-valued
            // form.
            return new byte[][] { encryptedValue };
        }
    }

    internal class QcMVStringAttributeValues : QcMultiValuedAttributeValuesCollectionBase<string>
    {
        public QcMVStringAttributeValues(string[] values) : base(values)
        {
        }

        internal override string GetStringValue()
        {
            // Returns the last value. An empty array makes this throw IndexOutOfRangeException,
            // and the same holds for the other multi-valued getters.
            return InnerValues[InnerValues.Length - 1];
        }
    }

    internal class QcMVBooleanAttributeValues : QcMultiValuedAttributeValuesCollectionBase<bool>
    {
        public QcMVBooleanAttributeValues(bool[] values) : base(values)
        {
        }

        internal override bool GetBooleanValue()
        {
            return InnerValues[InnerValues.Length - 1];
        }
    }

    internal class QcMVIntegerAttributeValues : QcMultiValuedAttributeValuesCollectionBase<int>
    {
        public QcMVIntegerAttributeValues(int[] values) : base(values)
        {
        }

        internal override int GetIntegerValue()
        {
            return InnerValues[InnerValues.Length - 1];
        }
    }

    internal class QcMVLargeIntegerAttributeValues : QcMultiValuedAttributeValuesCollectionBase<long>
    {
        public QcMVLargeIntegerAttributeValues(long[] values) : base(values)
        {
        }

        internal override long GetLargeIntegerValue()
        {
            return InnerValues[InnerValues.Length - 1];
        }
    }

    internal class QcMVDateTimeAttributeValues : QcMultiValuedAttributeValuesCollectionBase<DateTime>
    {
        public QcMVDateTimeAttributeValues(DateTime[] values) : base(values)
        {
        }

        internal override DateTime GetDateTimeValue()
        {
            return InnerValues[InnerValues.Length - 1];
        }
    }

    internal class QcMVBinaryAttributeValues : QcMultiValuedAttributeValuesCollectionBase<byte[]>
    {
        public QcMVBinaryAttributeValues(byte[][] values) : base(values)
        {
        }

        internal override byte[] GetBinaryValue()
        {
            return InnerValues[InnerValues.Length - 1];
        }
    }

    internal class QcMVEncryptedStringAttributeValues : QcMultiValuedAttributeValuesCollectionBase<string>
    {
        private const string placeholderValue = "*****";
        private byte[][] encryptedValues;

        /// <summary>
        /// GetPlaceholderValues runs before the base constructor, so the null check happens there,
        /// before anything is stored.
        /// </summary>
        public QcMVEncryptedStringAttributeValues(byte[][] values) : base(GetPlaceholderValues(values))
        {
            encryptedValues = values;
        }

        internal override string GetStringValue()
        {
            return placeholderValue;
        }

        internal override byte[] GetEncryptedValue()
        {
            return encryptedValues[encryptedValues.Length - 1];
        }

        internal override byte[][] GetEncryptedValues()
        {
            return encryptedValues;
        }

        private static string[] GetPlaceholderValues(byte[][] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("value");
            }

            // One placeholder per encrypted value keeps Count equal to the number of encrypted
            // values; for example, three byte arrays give three "*****" items.
            return Enumerable.Repeat(placeholderValue, values.Length).ToArray();
        }
    }
}
