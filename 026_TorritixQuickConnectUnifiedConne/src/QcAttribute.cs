/*
 * Holds one named, typed attribute and turns the caller's raw values into a
 * QcAttributeValuesCollection, which every typed getter then reads from. Each public constructor
 * picks the QcAttributeType from its overload and funnels into the internal constructor.
 * Collection overloads go through a converter that returns an empty collection for zero items, a
 * single-value object for one item and a multi-value object for more. Guid values are stored under
 * the Binary type as the bytes from Guid.ToByteArray. When encrypted is set, the values are taken
 * as byte arrays and, once there is at least one item, only the String type is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    public class QcAttribute
    {
        private readonly string name;
        private readonly QcAttributeType type;
        /// <summary>
        /// The single store for the attribute's data; every typed getter and EncryptedValues
        /// delegate to it, so what they return for a type other than the stored one is decided by
        /// that object.
        /// </summary>
        private readonly QcAttributeValuesCollection values;
        /// <summary>
        /// The secure and encrypted fields are only recorded here and read back through Secure and
        /// Encrypted; nothing else in this class reads them.
        /// </summary>
        private readonly bool secure;
        private readonly bool encrypted;

        /// <summary>
        /// Every public constructor ends here; the arguments are stored as given with no null
        /// checks, and secure and encrypted stay false for each overload that does not pass them.
        /// </summary>
        internal QcAttribute(string name, QcAttributeType type, QcAttributeValuesCollection values, bool secure = false, bool encrypted = false)
        {
            this.name = name;
            this.type = type;
            this.values = values;
            this.secure = secure;
            this.encrypted = encrypted;
        }

        // STRING

        public QcAttribute(string name, string value)
            : this(name, QcAttributeType.String, new QcStringAttributeValue(value))
        {
        }

        /// <summary>
        /// Same as the plain string overload but records the secure flag; encrypted stays false.
        /// </summary>
        public QcAttribute(string name, string value, bool secure)
            : this(name, QcAttributeType.String, new QcStringAttributeValue(value), secure, false)
        {
        }

        /// <summary>
        /// Resolves to the matching typed converter below, e.g. a list of one string becomes a
        /// QcStringAttributeValue and a list of three becomes a QcMVStringAttributeValues.
        /// </summary>
        public QcAttribute(string name, ICollection<string> values)
            : this(name, QcAttributeType.String, ICollectionToAttributeValuesCollection(values))
        {
        }

        // BOOLEAN

        public QcAttribute(string name, bool value)
            : this(name, QcAttributeType.Boolean, new QcBooleanAttributeValue(value))
        {
        }

        public QcAttribute(string name, ICollection<bool> values)
            : this(name, QcAttributeType.Boolean, ICollectionToAttributeValuesCollection(values))
        {
        }

        // INTEGER

        public QcAttribute(string name, int value)
            : this(name, QcAttributeType.Integer, new QcIntegerAttributeValue(value))
        {
        }

        public QcAttribute(string name, ICollection<int> values)
            : this(name, QcAttributeType.Integer, ICollectionToAttributeValuesCollection(values))
        {
        }

        // LARGE INTEGER

        public QcAttribute(string name, long value)
            : this(name, QcAttributeType.LargeInteger, new QcLargeIntegerAttributeValue(value))
        {
        }

        public QcAttribute(string name, ICollection<long> values)
            : this(name, QcAttributeType.LargeInteger, ICollectionToAttributeValuesCollection(values))
        {
        }

        // DATE TIME

        public QcAttribute(string name, DateTime value)
            : this(name, QcAttributeType.DateTime, new QcDateTimeAttributeValue(value))
        {
        }

        public QcAttribute(string name, ICollection<DateTime> values)
            : this(name, QcAttributeType.DateTime, ICollectionToAttributeValuesCollection(values))
        {
        }

        // BINARY

        public QcAttribute(string name, byte[] value)
            : this(name, QcAttributeType.Binary, new QcBinaryAttributeValue(value))
        {
        }

        public QcAttribute(string name, ICollection<byte[]> values)
            : this(name, QcAttributeType.Binary, ICollectionToAttributeValuesCollection(values))
        {
        }

        /// <summary>
        /// Type reports Binary, not a separate Guid type, and the stored value is the 16-byte
        /// Guid.ToByteArray form.
        /// </summary>
        public QcAttribute(string name, Guid value)
            : this(name, QcAttributeType.Binary, new QcBinaryAttributeValue(value.ToByteArray()))
        {
        }

        /// <summary>
        /// Each Guid is turned into its own byte array by the Guid converter below, since the
        /// generic array copy cannot change element types.
        /// </summary>
        public QcAttribute(string name, ICollection<Guid> values)
            : this(name, QcAttributeType.Binary, ICollectionToAttributeValuesCollection(values))
        {
        }

        // OTHER

        public QcAttribute(string name, QcAttributeType type, ICollection values)
            : this(name, type, ICollectionToAttributeValuesCollection(type, values))
        {
        }

        /// <summary>
        /// With encrypted true, each element of values is cast to byte[] first, which throws
        /// InvalidCastException for other element types, and type must then be String when there is
        /// at least one item, else ArgumentOutOfRangeException. With encrypted false it behaves
        /// like the untyped overload above, only adding the two flags.
        /// </summary>
        public QcAttribute(string name, QcAttributeType type, ICollection values, bool secure, bool encrypted)
            : this(name, type,  encrypted 
                                ? ICollectionToEncryptedAttributeValuesCollection(type, ICollectionToArray<byte[]>(values)) 
                                : ICollectionToAttributeValuesCollection(type, values), 
                    secure, encrypted)
        {
        }

        public string Name
        {
            get { return name; }
        }

        public QcAttributeType Type
        {
            get { return type; }
        }

        public QcAttributeValuesCollection Values
        {
            get { return values; }
        }

        /// <summary>
        /// Delegates straight to the values object, which for an encrypted attribute is one of the
        /// encrypted string value types built below.
        /// </summary>
        public byte[][] EncryptedValues
        {
            get { return values.GetEncryptedValues(); }
        }

        public bool Secure
        {
            get { return secure; }
        }

        public bool Encrypted
        {
            get { return encrypted; }
        }

        /// <summary>
        /// Each typed getter forwards to the values object without checking Type, so the conversion
        /// or error for a mismatched or empty attribute comes from that object.
        /// </summary>
        public virtual string GetStringValue()
        {
            return values.GetStringValue();
        }

        public virtual bool GetBooleanValue()
        {
            return values.GetBooleanValue();
        }

        public virtual int GetIntegerValue()
        {
            return values.GetIntegerValue();
        }

        public virtual long GetLargeIntegerValue()
        {
            return values.GetLargeIntegerValue();
        }

        public virtual DateTime GetDateTimeValue()
        {
            return values.GetDateTimeValue();
        }

        public virtual byte[] GetBinaryValue()
        {
            return values.GetBinaryValue();
        }

        /// <summary>
        /// Unlike the other getters this one is not virtual, so subclasses cannot override it.
        /// </summary>
        public Guid GetGuidValue()
        {
            return values.GetGuidValue();
        }

        public virtual byte[] GetEncryptedValue()
        {
            return values.GetEncryptedValue();
        }

        /// <summary>
        /// All typed converters share one pattern: the choice depends only on Count. Zero items
        /// give a plain empty QcAttributeValuesCollection, one item gives the single-value type,
        /// and two or more give the multi-value type over a copied array. A null collection throws
        /// NullReferenceException on the Count read.
        /// </summary>
        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<string> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcStringAttributeValue(collection.First());
                default:
                    return new QcMVStringAttributeValues(ICollectionToArray(collection));
            }
        }

        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<bool> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcBooleanAttributeValue(collection.First());
                default:
                    return new QcMVBooleanAttributeValues(ICollectionToArray(collection));
            }
        }

        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<int> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcIntegerAttributeValue(collection.First());
                default:
                    return new QcMVIntegerAttributeValues(ICollectionToArray(collection));
            }
        }

        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<long> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcLargeIntegerAttributeValue(collection.First());
                default:
                    return new QcMVLargeIntegerAttributeValues(ICollectionToArray(collection));
            }
        }

        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<DateTime> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcDateTimeAttributeValue(collection.First());
                default:
                    return new QcMVDateTimeAttributeValues(ICollectionToArray(collection));
            }
        }

        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<byte[]> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcBinaryAttributeValue(collection.First());
                default:
                    return new QcMVBinaryAttributeValues(ICollectionToArray(collection));
            }
        }

        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(ICollection<Guid> collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return new QcBinaryAttributeValue(collection.First().ToByteArray());
                default:
                {
                    // Each Guid goes through ToByteArray in enumeration order, e.g. two Guids give
                    // a two-element jagged array of 16 bytes each.
                    var count = collection.Count;
                    var array = new byte[count][];
                    var pos = 0;
                    foreach (var value in collection)
                    {
                        array[pos++] = value.ToByteArray();
                    }
                    return new QcMVBinaryAttributeValues(array);
                }
            }
        }

        /// <summary>
        /// The untyped path treats one item and several items differently. A single item goes
        /// through CreateValuesCollection, which uses Convert, so the string "42" is accepted for
        /// Integer. With several items, each element is cast with (T), so elements must already be
        /// the exact type (a boxed int for Integer, not a long or a string) or InvalidCastException
        /// is thrown. Guid elements for Binary are accepted only in the single-item case.
        /// </summary>
        private static QcAttributeValuesCollection ICollectionToAttributeValuesCollection(QcAttributeType type, ICollection collection)
        {
            switch (collection.Count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return CreateValuesCollection(type, First(collection));
                default:
                    switch (type)
                    {
                        case QcAttributeType.String:
                            return new QcMVStringAttributeValues(ICollectionToArray<string>(collection));
                        case QcAttributeType.Boolean:
                            return new QcMVBooleanAttributeValues(ICollectionToArray<bool>(collection));
                        case QcAttributeType.Integer:
                            return new QcMVIntegerAttributeValues(ICollectionToArray<int>(collection));
                        case QcAttributeType.LargeInteger:
                            return new QcMVLargeIntegerAttributeValues(ICollectionToArray<long>(collection));
                        case QcAttributeType.DateTime:
                            return new QcMVDateTimeAttributeValues(ICollectionToArray<DateTime>(collection));
                        case QcAttributeType.Binary:
                            return new QcMVBinaryAttributeValues(ICollectionToArray<byte[]>(collection));
                        default:
                            // Reached for any type value outside the six handled above, but only
                            // when there are two or more items.
                            throw new ArgumentOutOfRangeException("type");
                    }
            }
        }

        /// <summary>
        /// Converts one loose value to the single-value object for the declared type; Convert
        /// throws FormatException or InvalidCastException when the value cannot become that type.
        /// </summary>
        private static QcAttributeValuesCollection CreateValuesCollection(QcAttributeType type, Object value)
        {
            switch (type)
            {
                case QcAttributeType.String:
                    return new QcStringAttributeValue(Convert.ToString(value));
                case QcAttributeType.Boolean:
                    return new QcBooleanAttributeValue(Convert.ToBoolean(value));
                case QcAttributeType.Integer:
                    return new QcIntegerAttributeValue(Convert.ToInt32(value));
                case QcAttributeType.LargeInteger:
                    return new QcLargeIntegerAttributeValue(Convert.ToInt64(value));
                case QcAttributeType.DateTime:
                    return new QcDateTimeAttributeValue(Convert.ToDateTime(value));
                case QcAttributeType.Binary:
                    // Binary is the only case without Convert: a Guid is turned into its bytes,
                    // and anything else is cast to byte[], which throws InvalidCastException for
                    // other types.
                    return value is Guid ? new QcBinaryAttributeValue(((Guid)value).ToByteArray()) : new QcBinaryAttributeValue((byte[])value);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Encrypted values arrive as raw byte arrays whatever the declared type. String is the
        /// only type with encrypted value classes here, so any other type with one or more items
        /// throws ArgumentOutOfRangeException, while zero items return an empty collection for any
        /// type.
        /// </summary>
        private static QcAttributeValuesCollection ICollectionToEncryptedAttributeValuesCollection(QcAttributeType type, ICollection<byte[]> collection)
        {
            var count = collection.Count;
            switch (count)
            {
                case 0:
                    return new QcAttributeValuesCollection();
                case 1:
                    return CreateEncryptedValuesCollection(type, collection.First());
                default:
                    switch (type)
                    {
                        case QcAttributeType.String:
                            return new QcMVEncryptedStringAttributeValues(ICollectionToArray(collection));
                        default:
                            throw new ArgumentOutOfRangeException("type");
                    }
            }
        }

        private static QcAttributeValuesCollection CreateEncryptedValuesCollection(QcAttributeType type, byte[] value)
        {
            switch (type)
            {
                case QcAttributeType.String:
                    return new QcEncryptedStringAttributeValue(value);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Copies into a new array of exactly Count length, so the stored array is independent of
        /// later changes to the caller's collection; reference elements such as byte arrays are
        /// shared, not duplicated.
        /// </summary>
        private static T[] ICollectionToArray<T>(ICollection<T> source)
        {
            var array = new T[source.Count];
            source.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Takes the generic path when the non-generic collection also implements
        /// ICollection&lt;T&gt; (e.g. a List&lt;int&gt; passed as ICollection). Otherwise it sizes
        /// the array from Count and enumerates, casting each element.
        /// </summary>
        private static T[] ICollectionToArray<T>(ICollection source)
        {
            var typedSource = source as ICollection<T>;
            if (typedSource != null)
            {
                return ICollectionToArray(typedSource);
            }

            var result = new T[source.Count];
            var index = 0;
            foreach (var value in source)
            {
                result[index++] = (T)value;
            }
            return result;
        }

        /// <summary>
        /// Reads by index for IList and by enumeration otherwise. Its only caller reaches it with
        /// Count 1, so the InvalidOperationException at the end fires only if the collection turns
        /// out empty when read.
        /// </summary>
        private static Object First(ICollection collection)
        {
            var list = collection as IList;
            if (list != null)
            {
                if (list.Count > 0)
                {
                    return list[0];
                }
            }
            else
            {
                var enumerator = collection.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    return enumerator.Current;
                }
            }

            throw new InvalidOperationException();
        }
    }
}
