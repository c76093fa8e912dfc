using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JalneBex.ConnectorModel
{
    /// <summary>
    /// Represents a connector namespace attribute.
    /// </summary>
    [Serializable]
    public class QcAttribute : IList
    {
        /// <summary>
        /// Creates a new attribute for <see cref="String"/> value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with String value.</returns>
        public static QcAttribute Create(string name, string value)
        {
            return new QcStringAttribute(name, value, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="String"/> value with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with String value.</returns>
        public static QcAttribute Create(string name, string value, QcAttributeOperation operation)
        {
            return new QcStringAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="String"/> values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued String value.</returns>
        public static QcAttribute Create(string name, IList<string> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="String"/> values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued String value.</returns>
        public static QcAttribute Create(string name, IList<string> values, QcAttributeOperation operation)
        {
            // Zero values yield a bare base attribute that keeps the requested type but has a
            // Count of 0, so it still writes out with its type and an empty values element.
            switch (values.Count)
            {
                // The empty case is checked first because values[0] below would throw on an empty
                // list.
                case 0:
                    return new QcAttribute(name, QcAttributeType.String, operation);
                // A single value becomes the single-valued subclass rather than a one-element
                // multi-valued one, so a value read back from XML takes the same shape as one
                // created directly.
                case 1:
                    return new QcStringAttribute(name, values[0], operation);
                default:
                    // The values are copied into a new array, so later changes to the caller's
                    // list do not reach the attribute.
                    return new QcMVStringAttribute(name, IListToArray<string>(values), operation);
            }
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Boolean"/> value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with Boolean value.</returns>
        public static QcAttribute Create(string name, bool value)
        {
            return new QcBooleanAttribute(name, value, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Boolean"/> value with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with Boolean value.</returns>
        public static QcAttribute Create(string name, bool value, QcAttributeOperation operation)
        {
            return new QcBooleanAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Boolean"/> values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued Boolean value.</returns>
        public static QcAttribute Create(string name, IList<bool> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Boolean"/> values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued Boolean value.</returns>
        public static QcAttribute Create(string name, IList<bool> values, QcAttributeOperation operation)
        {
            // Follows the same 0 / 1 / many rule as the string overload.
            switch (values.Count)
            {
                case 0:
                    return new QcAttribute(name, QcAttributeType.Boolean, operation);
                case 1:
                    return new QcBooleanAttribute(name, values[0], operation);
                default:
                    return new QcMVBooleanAttribute(name, IListToArray<bool>(values), operation);
            }
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int32"/> value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with Int32 value.</returns>
        public static QcAttribute Create(string name, int value)
        {
            return new QcIntegerAttribute(name, value, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int32"/> value with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with Int32 value.</returns>
        public static QcAttribute Create(string name, int value, QcAttributeOperation operation)
        {
            return new QcIntegerAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int32"/> values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued Int32 value.</returns>
        public static QcAttribute Create(string name, IList<int> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int32"/> values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued Int32 value.</returns>
        public static QcAttribute Create(string name, IList<int> values, QcAttributeOperation operation)
        {
            // Follows the same 0 / 1 / many rule as the string overload.
            switch (values.Count)
            {
                case 0:
                    return new QcAttribute(name, QcAttributeType.Integer, operation);
                case 1:
                    return new QcIntegerAttribute(name, values[0], operation);
                default:
                    return new QcMVIntegerAttribute(name, IListToArray<int>(values), operation);
            }
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int64"/> value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with Int64 value.</returns>
        public static QcAttribute Create(string name, long value)
        {
            return new QcLargeIntegerAttribute(name, value, QcAttributeOperation.Replace);
        }
        
        /// <summary>
        /// Creates a new attribute for <see cref="Int64"/> value with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with Int64 value.</returns>
        public static QcAttribute Create(string name, long value, QcAttributeOperation operation)
        {
            return new QcLargeIntegerAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int64"/> values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued Int64 value.</returns>
        public static QcAttribute Create(string name, IList<long> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Int64"/> values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued Int64 value.</returns>
        public static QcAttribute Create(string name, IList<long> values, QcAttributeOperation operation)
        {
            // Follows the same 0 / 1 / many rule as the string overload.
            switch (values.Count)
            {
                case 0:
                    return new QcAttribute(name, QcAttributeType.LargeInteger, operation);
                case 1:
                    return new QcLargeIntegerAttribute(name, values[0], operation);
                default:
                    return new QcMVLargeIntegerAttribute(name, IListToArray<long>(values), operation);
            }
        }

        /// <summary>
        /// Creates a new attribute for <see cref="DateTime"/> value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with DateTime value.</returns>
        public static QcAttribute Create(string name, DateTime value)
        {
            return new QcDateTimeAttribute(name, value, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="DateTime"/> value with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with DateTime value.</returns>
        public static QcAttribute Create(string name, DateTime value, QcAttributeOperation operation)
        {
            return new QcDateTimeAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="DateTime"/> values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued DateTime value.</returns>
        public static QcAttribute Create(string name, IList<DateTime> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="DateTime"/> values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued DateTime value.</returns>
        public static QcAttribute Create(string name, IList<DateTime> values, QcAttributeOperation operation)
        {
            // Follows the same 0 / 1 / many rule as the string overload.
            switch (values.Count)
            {
                case 0:
                    return new QcAttribute(name, QcAttributeType.DateTime, operation);
                case 1:
                    return new QcDateTimeAttribute(name, values[0], operation);
                default:
                    return new QcMVDateTimeAttribute(name, IListToArray<DateTime>(values), operation);
            }
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Byte"/>[] value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with Byte[] value.</returns>
        public static QcAttribute Create(string name, byte[] value)
        {
            return new QcBinaryAttribute(name, value, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Byte"/>[] value with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with Byte[] value.</returns>
        public static QcAttribute Create(string name, byte[] value, QcAttributeOperation operation)
        {
            return new QcBinaryAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Guid"/> value with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with Byte[] value.</returns>
        public static QcAttribute Create(string name, Guid value)
        {
            // A Guid is stored as a 16-byte Binary attribute, not as a type of its own; GuidValue
            // turns it back into a Guid only when the length is exactly 16.
            return new QcBinaryAttribute(name, value.ToByteArray(), QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for binary values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued binary value.</returns>
        public static QcAttribute Create(string name, IList<byte[]> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for binary values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued binary value.</returns>
        public static QcAttribute Create(string name, IList<byte[]> values, QcAttributeOperation operation)
        {
            // Follows the same 0 / 1 / many rule; each byte array is kept by reference, not
            // copied.
            switch (values.Count)
            {
                case 0:
                    return new QcAttribute(name, QcAttributeType.Binary, operation);
                case 1:
                    return new QcBinaryAttribute(name, values[0], operation);
                default:
                    return new QcMVBinaryAttribute(name, IListToArray<byte[]>(values), operation);
            }
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Guid"/> values with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued binary value.</returns>
        public static QcAttribute Create(string name, IList<Guid> values)
        {
            return Create(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for <see cref="Guid"/> values with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued binary value.</returns>
        public static QcAttribute Create(string name, IList<Guid> values, QcAttributeOperation operation)
        {
            // Each Guid is turned into its 16 bytes and the work is handed to the binary overload,
            // so 0, 1 or many Guids give an empty, single or multi-valued Binary attribute.
            var bytes = new byte[values.Count][];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = values[i].ToByteArray();
            return Create(name, bytes, operation);
        }


        /// <summary>
        /// Creates a new attribute for object reference with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <returns>An initialized attribute with String value.</returns>
        public static QcAttribute CreateReference(string name, string value)
        {
            return new QcObjectReferenceAttribute(name, value, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute for object reference with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="value">Attribute Value</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with String value.</returns>
        public static QcAttribute CreateReference(string name, string value, QcAttributeOperation operation)
        {
            return new QcObjectReferenceAttribute(name, value, operation);
        }

        /// <summary>
        /// Creates a new multi-value object reference attribute with provided name.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <returns>An initialized attribute with multi-valued String value.</returns>
        public static QcAttribute CreateReference(string name, IList<string> values)
        {
            return CreateReference(name, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new multi-value object reference attribute with provided name and operation.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="values">Attribute Values</param>
        /// <param name="operation">Attribute Operation</param>
        /// <returns>An initialized attribute with multi-valued String value.</returns>
        public static QcAttribute CreateReference(string name, IList<string> values, QcAttributeOperation operation)
        {
            // Object references follow the same 0 / 1 / many rule but use the reference
            // subclasses, so their Type is ObjectReference rather than String.
            switch (values.Count)
            {
                case 0:
                    return new QcAttribute(name, QcAttributeType.ObjectReference, operation);
                case 1:
                    return new QcObjectReferenceAttribute(name, values[0], operation);
                default:
                    return new QcMVObjectReferenceAttribute(name, IListToArray<string>(values), operation);
            }
        }


        /// <summary>
        /// Creates a new attribute without values with provided name.
        /// The attribute type will be inferred from actual values.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <returns>A new attribute with requested type and operation.</returns>
        public static QcAttribute Create(string name)
        {
            // Type Unspecified with Replace; the attribute holds no values, so Count is 0.
            return new QcAttribute(name, QcAttributeType.Unspecified, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute of specified type with provided name and the list of values.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="type">Attribute Type</param>
        /// <param name="values">Atribute Values</param>
        /// <returns>A new attribute with same type and operation as the source attribute.</returns>
        public static QcAttribute Create(string name, QcAttributeType type, IList values)
        {
            return Create(name, type, values, QcAttributeOperation.Replace);
        }

        /// <summary>
        /// Creates a new attribute of specified type with provided name and the list of values.
        /// </summary>
        /// <param name="name">Attribute Name</param>
        /// <param name="type">Attribute Type</param>
        /// <param name="values">Atribute Values</param>
	    /// <param name="operation">Attribute Operation</param>
        /// <returns>A new attribute with same type and operation as the source attribute.</returns>
        public static QcAttribute Create(string name, QcAttributeType type, IList values, QcAttributeOperation operation)
        {
            // Each type first turns the untyped list into a typed array, then reuses the typed
            // overload, so the 0 / 1 / many rule applies here as well.
            switch (type)
            {
                case QcAttributeType.String:
                    return Create(name, ObjListToArray<string>(values), operation);
                case QcAttributeType.Boolean:
                    return Create(name, ObjListToArray<bool>(values), operation);
                case QcAttributeType.Integer:
                    return Create(name, ObjListToArray<int>(values), operation);
                case QcAttributeType.LargeInteger:
                    return Create(name, ObjListToArray<long>(values), operation);
                case QcAttributeType.DateTime:
                    return Create(name, ObjListToArray<DateTime>(values), operation);
                case QcAttributeType.Binary:
                    return Create(name, ObjListToArray<byte[]>(values), operation);
                case QcAttributeType.ObjectReference:
                    // ObjectReference must go through CreateReference; the string overload of
                    // Create would give it type String.
                    return CreateReference(name, ObjListToArray<string>(values), operation);
                default:
                    // Any other type value, Unspecified included, drops the values and returns an
                    // empty Unspecified attribute.
                    return new QcAttribute(name, QcAttributeType.Unspecified, operation);
            }
        }

        /// <summary>
        /// Copies into an array of exactly list.Count elements; for an empty list the array is
        /// empty.
        /// </summary>
        static T[] IListToArray<T>(IList<T> list)
        {
            var array = new T[list.Count];
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Elements that are not of type T (nulls included) are skipped, not cast, so the result
        /// can be shorter than the input. Example: [1, "x", 2] read as int gives [1, 2].
        /// </summary>
        static T[] ObjListToArray<T>(IList list)
        {
            // A list that is already typed is copied whole, with no per-element check.
            if (list is IList<T>) return IListToArray((IList<T>)list);

            var array = new T[list.Count];
            // i counts the elements kept; j walks the source list. Only i decides the final
            // length.
            int i = 0;
            for (int j = 0; j < array.Length; j++) {
                object v = list[j];
                if (v is T) array[i++] = (T) v;
            }
            // Trims the unused tail left by skipped elements. If nothing matched, this gives an
            // empty array, and the typed Create then makes an empty attribute.
            Array.Resize(ref array, i);
            return array;
        }


        readonly string _name;
        readonly QcAttributeType _type;
        readonly QcAttributeOperation _operation;

        /// <summary>
        /// Not set anywhere in this class; subclasses assign it.
        /// </summary>
        protected bool IsMultiValued;

        /// <remarks>
        /// Protected so that other assemblies may be extend from
        /// the class without being sealed by having any public
        /// constructors.
        /// </remarks>

        protected internal QcAttribute(string name, 
            QcAttributeType type, QcAttributeOperation operation)
        {
            // Name, type and operation are fixed at construction, so changing any of them means
            // building a new attribute.
            _name = name;
            _type = type;
            _operation = operation;
        }

        /// <summary>
        /// Gets the name of this attribute.
        /// </summary>
        
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the type of this attribute.
        /// </summary>
        
        public QcAttributeType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets the operation upon this attribute.
        /// </summary>

        public QcAttributeOperation Operation
        {
            get { return _operation; }
        }

        /// <summary>
        /// Gets the value of the attribute as a text string.
        /// </summary>                      

        public virtual string StringValue
        {
            // Base attributes hold no value, so every typed getter returns the default of its
            // type; subclasses override the one that matches their value.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the value of the attribute as a Boolean,
        /// </summary>

        public virtual bool BooleanValue
        {
            get { return default(bool); }
        }

        /// <summary>
        /// Gets the value of the attribute as a integer.
        /// </summary>

        public virtual int IntegerValue
        {
            get { return default(int); }   
        }

        /// <summary>
        /// Gets the value of the attribute as an 8-byte integer.
        /// </summary>

        public virtual long LargeIntegerValue
        {
            get { return default(long); }                
        }

        /// <summary>
        /// Gets the value of the attribute as an date/time
        /// <see cref="DateTime"/> value.
        /// </summary>

        public virtual DateTime DateTimeValue
        {
            // The empty default is DateTime.MinValue.
            get { return DateTime.MinValue; }      
        }

        /// <summary>
        /// Gets the value of the attribute as an array of binary bytes.
        /// </summary>

        public virtual byte[] BinaryValue
        {
            // Returns a shared empty array rather than null, so callers such as GuidValue can read
            // Length without a null check.
            get { return EmptyArray<byte>.Instance; }
        }
        
        /// <summary>
        /// Gets the value of the attribute as an instance of <see cref="Guid"/>.
        /// </summary>

        public Guid GuidValue
        {
            get
            {
                byte[] bytes = BinaryValue;
                // Any length other than 16 gives Guid.Empty instead of an exception from the Guid
                // constructor.
                return bytes.Length == 16 ? new Guid(bytes) : Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the value of the attribute as a generic object.
        /// </summary>
        /// <remarks>
        /// <see cref="ObjectValue"/> always returns null in this class.
        /// </remarks>
        
        public virtual object ObjectValue
        {
            get { return null; }
        }

        #region IList (of System.Object)

        /// <summary>
        /// The IList view is read-only: every mutating member throws NotSupportedException, and
        /// IsFixedSize and IsReadOnly both report true.
        /// </summary>
        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        /// <summary>
        /// Compares with this[i].Equals(value), so an element that is null throws here instead of
        /// being skipped.
        /// </summary>
        public int IndexOf(object value)
        {
            int count = Count;

            for (int i = 0; i < count; i++)
                if (this[i].Equals(value))
                    return i;

            return -1;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public virtual object this[int index]
        {
            // Indexing the shared empty array makes any index throw IndexOutOfRangeException,
            // which matches Count being 0.
            get { return EmptyArray<object>.Instance[index]; }
            set { throw new NotSupportedException(); }
        }
        
        #endregion

        #region ICollection
        
        public void CopyTo(Array array, int index)
        {
            int count = Count;

            // The target must have room for Count elements from index onward; SetValue throws
            // otherwise.
            for (int i = 0; i < count; i++)
                array.SetValue(this[i], index + i);
        }

        public virtual int Count
        {
            get { return default(int); }
            // Only subclasses may set Count; the base class keeps 0.
            protected set { /* nothing to set in base implementation */ }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="ICollection"/> 
        /// is synchronized (thread-safe).
        /// </summary>
        /// <returns>true if access to the <see cref="ICollection"/> is synchronized 
        /// (thread-safe); otherwise, false.</returns>
        
        bool ICollection.IsSynchronized
        {
            // Reports itself as synchronized, and SyncRoot is the attribute itself.
            get { return true; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="ICollection"/>.
        /// </summary>
        /// <returns>An object that can be used to synchronize
        /// access to the <see cref="ICollection"/>.</returns>

        object ICollection.SyncRoot
        {
            get { return this; }
        }
        
        #endregion

        #region IEnumerable

        public virtual IEnumerator GetEnumerator()
        {
            return EmptyArray<object>.Instance.GetEnumerator();            
        }

        #endregion

        #region Empty Array Instance Holder

        static class EmptyArray<T>
        {
            /// <summary>
            /// One shared empty array per element type, so the empty defaults cost no allocation.
            /// </summary>
            public static readonly T[] Instance = new T[0];
        }
        
        #endregion
    }
}
