namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    using System;
    using global::System.Collections;
    using Internal;

    /// <summary>
    /// The abstract class for all value collections of QcAttribute.
    /// Represents a collection of values of Unified Connectivity attribute.
    /// </summary>
    /// <remarks>
    /// Thread Safety: This class is implemented to be threadsafe. Different threads can access an instance
    /// at the same time. The implementation ensures consistency of internal state data for instance methods
    /// that modify the data. However, it is the responsibility of the caller to ensure thread safe access to this
    /// instance to avoid race conditions caused by multiple threads calling it.
    /// </remarks>
    public class QcAttributeValuesCollection : ICollection
    {
        /// <summary>
        /// The internal constructor limits subclasses to this assembly. The base instance itself
        /// represents an empty collection.
        /// </summary>
        internal QcAttributeValuesCollection()
        {
        }

        internal virtual string GetStringValue()
        {
            // Overriden by QcStringAttributeValue and QcMVStringAttributeValues
            return null;
        }

        /// <summary>
        /// Defaults returned when a typed getter is called on a collection of another type. None of
        /// them throw.
        /// </summary>
        internal virtual bool GetBooleanValue()
        {
            return false;
        }

        internal virtual int GetIntegerValue()
        {
            // Overriden by QcIntegerAttributeValue and QcMVIntegerAttributeValues)
            return 0;
        }

        internal virtual long GetLargeIntegerValue()
        {
            // Overriden by QcLargeIntegerAttributeValue and QcMVLargeIntegerAttributeValues)
            return 0;
        }

        internal virtual DateTime GetDateTimeValue()
        {
            // Overriden by QcDateTimeAttributeValue and QcMVDateTimeAttributeValues)
            return DateTime.MinValue;
        }

        internal virtual byte[] GetBinaryValue()
        {
            // Overriden by QcBinaryAttributeValue and QcMVBinaryAttributeValues)
            return EmptyArray<byte>.Instance;
        }

        internal virtual byte[] GetEncryptedValue()
        {
            // Overriden by QcEncryptedStringAttributeValue and QcMVEncryptedStringAttributeValues)
            return null;
        }

        internal virtual byte[][] GetEncryptedValues()
        {
            // Overriden by QcMVEncryptedStringAttributeValues
            return null;
        }

        /// <summary>
        /// Returns Guid.Empty unless the binary value is exactly 16 bytes long. This includes the
        /// empty-array default.
        /// </summary>
        internal Guid GetGuidValue()
        {
            var bytes = GetBinaryValue();
            if (bytes.Length != 16)
            {
                return Guid.Empty;
            }

            return new Guid(bytes);
        }

        /// <summary>
        /// Determines whether the collection contains the specific value.
        /// </summary>
        /// <param name="value">The value to locate in the collection.</param>
        /// <returns>
        /// true if the value is found in the collection; otherwise, false.
        /// </returns>
        public bool Contains(object value)
        {
            return this.IndexOf(value) >= 0;
        }

        /// <summary>
        /// Determines the index of a specific value in the collection.
        /// </summary>
        /// <param name="value">The value to locate in the collection.</param>
        /// <returns>
        /// The index of value if found in the collection; otherwise, -1.
        /// </returns>
        public int IndexOf(object value)
        {
            var count = this.Count;
            for (var i = 0; i < count; i++)
            {
                // Calls Equals on the stored item, so a null item at an index before a match
                // throws NullReferenceException.
                if (this[i].Equals(value))
                {
                    return i;
                }
            }

            return -1;                
        }

        /// <summary>
        /// Gets the <see cref="System.Object"/> at the specified index.
        /// </summary>
        /// <value></value>
        public virtual object this[int index]
        {
            // Indexing an empty array, so any index throws IndexOutOfRangeException.
            get { return EmptyArray<object>.Instance[index]; }
        }

        /// <summary>
        /// Copies the items of the collection to the specified array starting at the specified array index.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="index">The zero-based index in the destination array at which to begin copying.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// 	<paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<paramref name="index"/> is less than 0.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// 	<paramref name="index"/> plus the number of items in this collection is larger than the size of the array.
        /// </exception>
        public void CopyTo(Array array, int index)
        {
            var count = this.Count;
            for (var i = 0; i < count; i++)
            {
                // Array.SetValue supplies the exceptions documented above for a null array or a
                // bad index.
                array.SetValue(this[i], index + i);
            }
        }

        /// <summary>
        /// Gets the number of single valued items that are contained in the collection.
        /// </summary>
        /// <value></value>
        public virtual int Count
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe).
        /// </summary>
        /// <value></value>
        /// <returns>true if access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe); otherwise, false.</returns>
        bool ICollection.IsSynchronized
        {
            // Reports true, but no locking is done here. SyncRoot is the instance itself.
            get { return true; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"/>.
        /// </summary>
        /// <value></value>
        /// <returns>An object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"/>.
        /// </returns>
        object ICollection.SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Returns an enumerator that iterates through all item values in the collection.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public virtual IEnumerator GetEnumerator()
        {
            // Length==0: Overriden by all inherited classes.
            return EmptyArray<object>.Instance.GetEnumerator();
        }
    }
}
