namespace JalneBex.Common.QcAttributeConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using JalneBex.ConnectorModel;

    /// <summary>
    /// Converts generic QcAttribute to string and vice-versa
    /// </summary>
    public class QcAttributeConverter
    {
        /// <summary>
        /// Converts a single string value to a qc attribute
        /// </summary>
        /// <param name="name">name of the attribute</param>
        /// <param name="value">string value</param>
        /// <param name="attributeType">attribute type</param>
        /// <param name="operation">operation type</param>
        /// <returns>QcAttribute</returns>
        public static QcAttribute CreateAttributeFromSingleString(
            string name,
            string value,
            QcAttributeType attributeType,
            QcAttributeOperation operation)
        {
            // The attribute type picks the converter. Any type not listed falls back to the string
            // converter, so the value is stored as text without parsing.
            switch (attributeType)
            {
                case QcAttributeType.Binary:
                    return QcBinaryAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                case QcAttributeType.Boolean:
                    return QcBooleanAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                case QcAttributeType.DateTime:
                    return QcDataTimeAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                case QcAttributeType.Integer:
                    return QcIntegerAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                case QcAttributeType.LargeInteger:
                    return QcLargeIntegerAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                case QcAttributeType.String:
                    return QcStringAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                // ObjectReference has its own converter rather than the text fallback.
                case QcAttributeType.ObjectReference:
                    return QcObjectReferenceAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
                default:
                    return QcStringAttributeConverter.CreateAttributeFromSingleString(name, value, operation);
            }
        }

        /// <summary>
        /// Converts string array to a qc attribute
        /// </summary>
        /// <param name="name">name of the attribute to create</param>
        /// <param name="values">Array of string values</param>
        /// <param name="attributeType">attribute type</param>
        /// <param name="operation">operation type</param>
        /// <returns>QcAttribute</returns>
        public static QcAttribute CreateAttributeFromString(
            string name,
            IList<string> values,
            QcAttributeType attributeType,
            QcAttributeOperation operation)
        {
            // The multi-value path dispatches the same way as CreateAttributeFromSingleString and
            // uses the same fallback to text for unknown types.
            switch (attributeType)
            {
                case QcAttributeType.Binary:
                    return QcBinaryAttributeConverter.CreateAttributeFromString(name, values, operation);
                case QcAttributeType.Boolean:
                    return QcBooleanAttributeConverter.CreateAttributeFromString(name, values, operation);
                case QcAttributeType.DateTime:
                    return QcDataTimeAttributeConverter.CreateAttributeFromString(name, values, operation);
                case QcAttributeType.Integer:
                    return QcIntegerAttributeConverter.CreateAttributeFromString(name, values, operation);
                case QcAttributeType.LargeInteger:
                    return QcLargeIntegerAttributeConverter.CreateAttributeFromString(name, values, operation);
                case QcAttributeType.String:
                    return QcStringAttributeConverter.CreateAttributeFromString(name, values, operation);
                case QcAttributeType.ObjectReference:
                    return QcObjectReferenceAttributeConverter.CreateAttributeFromString(name, values, operation);
                default:
                    return QcStringAttributeConverter.CreateAttributeFromString(name, values, operation);
            }
        }

        /// <summary>
        /// Converts Qc Attribute values to string collection
        /// </summary>
        /// <param name="attr">QcAttribute</param>
        /// <returns>Collection of string values</returns>
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            // Here an unknown type yields an empty collection rather than text, so an attribute of
            // an unlisted type shows no values.
            switch (attr.Type)
            {
                case QcAttributeType.Binary:
                    return QcBinaryAttributeConverter.ConvertToString(attr);
                case QcAttributeType.Boolean:
                    return QcBooleanAttributeConverter.ConvertToString(attr);
                case QcAttributeType.DateTime:
                    return QcDataTimeAttributeConverter.ConvertToString(attr);
                case QcAttributeType.Integer:
                    return QcIntegerAttributeConverter.ConvertToString(attr);
                case QcAttributeType.LargeInteger:
                    return QcLargeIntegerAttributeConverter.ConvertToString(attr);
                case QcAttributeType.String:
                    return QcStringAttributeConverter.ConvertToString(attr);
                case QcAttributeType.ObjectReference:
                    return QcObjectReferenceAttributeConverter.ConvertToString(attr);
                default:
                    // This returns a fresh empty array, never null, so callers can iterate it
                    // without a null check.
                    return new string[] { };
            }
        }

        /// <summary>
        /// Converts Qc Attribute Values to a single string
        /// </summary>
        /// <param name="attr">QC attribute</param>
        /// <returns>single string of qc attribute</returns>
        public static string ConvertToSingleString(QcAttribute attr)
        {
            // An unknown type gives string.Empty, which matches the empty collection that
            // ConvertToString returns for it.
            switch (attr.Type)
            {
                case QcAttributeType.Binary:
                    return QcBinaryAttributeConverter.ConvertToSingleString(attr);
                case QcAttributeType.Boolean:
                    return QcBooleanAttributeConverter.ConvertToSingleString(attr);
                case QcAttributeType.DateTime:
                    return QcDataTimeAttributeConverter.ConvertToSingleString(attr);
                case QcAttributeType.Integer:
                    return QcIntegerAttributeConverter.ConvertToSingleString(attr);
                case QcAttributeType.LargeInteger:
                    return QcLargeIntegerAttributeConverter.ConvertToSingleString(attr);
                case QcAttributeType.String:
                    return QcStringAttributeConverter.ConvertToSingleString(attr);
                case QcAttributeType.ObjectReference:
                    return QcObjectReferenceAttributeConverter.ConvertToSingleString(attr);
                default:
                    return string.Empty;
            }
        }
    }

    #region Individual Converter Classes

    /// <summary>
    /// Converter for Binary Attribute Types
    /// </summary>
    internal class QcBinaryAttributeConverter
    {
        /// <summary>
        /// Creates a binary attribute from a single string value
        /// Binary Values are expected in hexadecimal
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">hexadecimal string value</param>
        /// <param name="operation">operation type</param>
        /// <returns>QcAttribute with Binary Values</returns>
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            // The whole string becomes one byte array, and a single malformed hex pair throws
            // before any attribute is created.
            byte[] v = GetBytes(value);
            return QcAttribute.Create(name, v, operation);
        }

        /// <summary>
        /// Creates a binary Attribute from the array of hexadecimal string values
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="values">array of values in hexadecimal</param>
        /// <param name="operation">operation type</param>
        /// <returns>QCAttribute with binary values</returns>
        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            // The result array is sized from values.Count, so an empty list yields an attribute
            // with no values. The first entry that fails to parse throws, and the whole conversion
            // is abandoned.
            byte[][] v = new byte[values.Count][];
            for (int i = 0; i < values.Count; i++)
            {
                v[i] = GetBytes(values[i]);
            }
            return QcAttribute.Create(name, v, operation);
        }

        // converts binary attribute to string collection
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            // This check keeps the casts below valid, so an attribute of another type is rejected
            // up front rather than failing part-way through the loop.
            if (attr.Type != QcAttributeType.Binary)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            for (int i = 0; i < attr.Count; i++)
            {
                // The type check above guarantees each value is stored as a byte array, so this
                // cast is expected to succeed.
                retVal[i] = BitConverter.ToString((byte[])attr[i]);
            }
            return retVal;
        }

        // converts binary attribute to a single string
        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.Binary)
                throw new ArgumentException("incorrect attribute type", "attr");

            // The Count guard makes an attribute with no values return an empty string rather than
            // read BinaryValue. That empty string cannot be parsed back by GetBytes, which throws
            // on an empty piece.
            return attr.Count > 0 ? BitConverter.ToString(attr.BinaryValue) : string.Empty;
        }

        // converts a '-' separated hexadecimal string to a byte array
        private static byte[] GetBytes(string stringValue)
        {
            // BitConverter.ToString writes bytes as uppercase hex pairs joined by '-', so
            // splitting on '-' here reverses ConvertToString. For example, "0A-FF-10" gives {
            // 0x0A, 0xFF, 0x10 }. Each piece must parse as one byte: an empty string or a stray
            // '-' leaves an empty piece, and byte.Parse throws FormatException for it. A piece
            // above FF, such as "100", throws OverflowException.
            string[] hexStrings = stringValue.Split('-');
            byte[] bytes = new byte[hexStrings.Length];
            for (int i = 0; i < hexStrings.Length; i++)
            {
                // AllowHexSpecifier accepts only hex digits, in either case, with no "0x" prefix
                // and no surrounding whitespace.
                bytes[i] = byte.Parse(hexStrings[i], NumberStyles.AllowHexSpecifier);
            }

            return bytes;
        }
    }

    /// <summary>
    /// Converter for Boolean attribute Types
    /// </summary>
    internal class QcBooleanAttributeConverter
    {
        /// <summary>
        /// Creates boolean Qc Attribute from single string with the name and operation
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">single string representing boolean value</param>
        /// <param name="operation">attribute operation</param>
        /// <returns>QCAttribute with boolean value</returns>
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            // bool.Parse accepts "True" or "False" in any letter case, with surrounding
            // whitespace. Any other text, such as "1" or "yes", throws FormatException, and null
            // throws ArgumentNullException.
            bool v = bool.Parse(value);
            return QcAttribute.Create(name, v, operation);
        }

        /// <summary>
        /// create boolean attribute with array of string
        /// </summary>
        /// <param name="name">name of the attributr</param>
        /// <param name="values">a collection of string value (should be true or false)</param>
        /// <param name="operation">attribute operation type such as replace, add, delete</param>
        /// <returns>QCAttribute with boolean value </returns>
        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            bool[] v = new bool[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // The same rules apply to each entry, and the first entry that is not true or
                // false aborts the conversion.
                v[i] = bool.Parse(values[i]);
            }
            return QcAttribute.Create(name, v, operation);
        }

        // converts boolean attribute to string collection
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.Boolean)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            for (int i = 0; i < attr.Count; i++)
            {
                // bool.ToString yields "True" or "False", which bool.Parse accepts, so the output
                // can be written back unchanged.
                retVal[i] = ((bool)attr[i]).ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Converts boolean attribute to string representation
        /// </summary>
        /// <param name="attr">attribute to convert</param>
        /// <returns>string value of the attribute</returns>
        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.Boolean)
                throw new ArgumentException("incorrect attribute type", "attr");

            // An attribute with no values gives an empty string, and that empty string would not
            // parse back as a boolean.
            return attr.Count > 0 ? attr.BooleanValue.ToString() : string.Empty;
        }
    }

    /// <summary>
    /// Converter for DateTime attribute Types
    /// </summary>
    internal class QcDataTimeAttributeConverter
    {
        /// <summary>
        /// Creates Datetime Qc Attribute from single string with the name and operation
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">single string representing DateTime value</param>
        /// <param name="operation">attribute operation</param>
        /// <returns>QCAttribute with DateTime value</returns>
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            // Parsing and formatting both use the invariant culture, so the text round-trips
            // whatever culture the user interface runs under. Formatting with the invariant
            // culture uses the general pattern with whole seconds, so fractional seconds do not
            // survive a round trip.
            DateTime v = DateTime.Parse(value, DateTimeFormatInfo.InvariantInfo);
            return QcAttribute.Create(name, v, operation);
        }

        /// <summary>
        /// create DateTime attribute with array of string
        /// </summary>
        /// <param name="name">name of the attributr</param>
        /// <param name="values">a collection of string value representing DateTime values</param>
        /// <param name="operation">attribute operation type such as replace, add, delete</param>
        /// <returns>QCAttribute with datetime value </returns>
        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            DateTime[] v = new DateTime[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // Every entry must parse as a date and time, and one bad entry throws and discards
                // the whole list.
                v[i] = DateTime.Parse(values[i], DateTimeFormatInfo.InvariantInfo);
            }
            return QcAttribute.Create(name, v, operation);
        }

        // converts datetime attribute to string collection
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.DateTime)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            for (int i = 0; i < attr.Count; i++)
            {
                // This uses the same invariant format as ConvertToSingleString, so the
                // single-value and multi-value forms of a value read the same.
                retVal[i] = ((DateTime)attr[i]).ToString(DateTimeFormatInfo.InvariantInfo);
            }
            return retVal;
        }

        /// <summary>
        /// Converts DateTime attribute to string representation
        /// </summary>
        /// <param name="attr">attribute to convert</param>
        /// <returns>string value of the attribute</returns>
        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.DateTime)
                throw new ArgumentException("incorrect attribute type", "attr");

            return attr.Count > 0 ? attr.DateTimeValue.ToString(DateTimeFormatInfo.InvariantInfo): string.Empty;
        }
    }

    /// <summary>
    /// Converter for Integer attribute Types
    /// </summary>
    internal class QcIntegerAttributeConverter
    {
        /// <summary>
        /// Creates integer Qc Attribute from single string with the name and operation
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">single string representing int value</param>
        /// <param name="operation">attribute operation</param>
        /// <returns>QCAttribute with integer value</returns>
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            // The default integer style allows a leading sign and surrounding whitespace, but no
            // thousands separators or decimals. A value outside the int range, such as
            // "2147483648", throws OverflowException.
            int v = int.Parse(value, NumberFormatInfo.InvariantInfo);
            return QcAttribute.Create(name, v, operation);
        }

        /// <summary>
        /// create integer attribute with array of string
        /// </summary>
        /// <param name="name">name of the attributr</param>
        /// <param name="values">a collection of string value representing int values</param>
        /// <param name="operation">attribute operation type such as replace, add, delete</param>
        /// <returns>QCAttribute with integer value </returns>
        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            int[] v = new int[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // Each entry is parsed with the invariant culture so that the minus sign does not
                // depend on the current culture.
                v[i] = int.Parse(values[i], NumberFormatInfo.InvariantInfo);
            }
            return QcAttribute.Create(name, v, operation);
        }

        // converts integer attribute to string collection
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.Integer)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            for (int i = 0; i < attr.Count; i++)
            {
                // Formatting uses the invariant culture to match the parse above, so "-5" comes
                // back as "-5".
                retVal[i] = ((int)attr[i]).ToString(NumberFormatInfo.InvariantInfo);
            }
            return retVal;
        }

        /// <summary>
        /// Converts Integer attribute to string representation
        /// </summary>
        /// <param name="attr">attribute to convert</param>
        /// <returns>string value of the attribute</returns>
        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.Integer)
                throw new ArgumentException("incorrect attribute type", "attr");

            // An attribute with no values yields an empty string, which int.Parse would reject.
            return attr.Count > 0 ? attr.IntegerValue.ToString(NumberFormatInfo.InvariantInfo): string.Empty;
        }
    }

    /// <summary>
    /// Converter for Large Integer attribute Types
    /// </summary>
    internal class QcLargeIntegerAttributeConverter
    {
        /// <summary>
        /// Creates large integer Qc Attribute from single string with the name and operation
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">single string representing long value</param>
        /// <param name="operation">attribute operation</param>
        /// <returns>QCAttribute with large integer value</returns>
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            // This accepts the full 64-bit range. For example, "9223372036854775807" parses, and
            // one more than that throws OverflowException.
            long v = long.Parse(value, NumberFormatInfo.InvariantInfo);
            return QcAttribute.Create(name, v, operation);
        }

        /// <summary>
        /// create large integer attribute with array of string
        /// </summary>
        /// <param name="name">name of the attributr</param>
        /// <param name="values">a collection of string value representing long values</param>
        /// <param name="operation">attribute operation type such as replace, add, delete</param>
        /// <returns>QCAttribute with large integer value </returns>
        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            long[] v = new long[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // The first entry that fails to parse throws, so no partial attribute is ever
                // returned.
                v[i] = long.Parse(values[i], NumberFormatInfo.InvariantInfo);
            }
            return QcAttribute.Create(name, v, operation);
        }

        // converts LargeInteger attribute to string collection
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.LargeInteger)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            for (int i = 0; i < attr.Count; i++)
            {
                // The invariant format here mirrors the parse in CreateAttributeFromString.
                retVal[i] = ((long)attr[i]).ToString(NumberFormatInfo.InvariantInfo);
            }
            return retVal;
        }

        /// <summary>
        /// Converts LargeInteger attribute to string representation
        /// </summary>
        /// <param name="attr">attribute to convert</param>
        /// <returns>string value of the attribute</returns>
        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.LargeInteger)
                throw new ArgumentException("incorrect attribute type", "attr");

            // An attribute with no values gives an empty string instead of reading
            // LargeIntegerValue.
            return attr.Count > 0 ? attr.LargeIntegerValue.ToString(NumberFormatInfo.InvariantInfo): string.Empty;
        }
    }

    /// <summary>
    /// Converter for String attribute Types
    /// </summary>
    internal class QcStringAttributeConverter
    {
        /// <summary>
        /// Creates string Qc Attribute from single string with the name and operation
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">single string representing string value</param>
        /// <param name="operation">attribute operation</param>
        /// <returns>QCAttribute with string value</returns>
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            // Text needs no conversion, so the value is handed straight to QcAttribute.Create.
            return QcAttribute.Create(name, value, operation);
        }

        /// <summary>
        /// create string attribute with array of string
        /// </summary>
        /// <param name="name">name of the attributr</param>
        /// <param name="values">a collection of string values</param>
        /// <param name="operation">attribute operation type such as replace, add, delete</param>
        /// <returns>QCAttribute with string value </returns>
        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            // The list is handed on as it is, and no entry is checked or parsed.
            return QcAttribute.Create(name, values, operation);
        }

        // converts string attribute to string collection
        public static IList<string> ConvertToString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.String)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            // The array is sized to attr.Count before CopyTo, so it holds exactly the stored
            // values.
            attr.CopyTo(retVal, 0);
            return retVal;
        }

        /// <summary>
        /// Converts String attribute to string representation
        /// </summary>
        /// <param name="attr">attribute to convert</param>
        /// <returns>string value of the attribute</returns>
        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.String)
                throw new ArgumentException("incorrect attribute type", "attr");

            return attr.StringValue;
        }
    }

    /// <summary>
    /// Converter for ObjectReference attribute types: the reference is kept as its text, like a
    /// string, but the attribute is built as a reference.
    /// </summary>
    internal class QcObjectReferenceAttributeConverter
    {
        public static QcAttribute CreateAttributeFromSingleString(string name, string value, QcAttributeOperation operation)
        {
            return QcAttribute.CreateReference(name, value, operation);
        }

        public static QcAttribute CreateAttributeFromString(string name, IList<string> values, QcAttributeOperation operation)
        {
            return QcAttribute.CreateReference(name, values, operation);
        }

        public static IList<string> ConvertToString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.ObjectReference)
                throw new ArgumentException("incorrect attribute type", "attr");

            string[] retVal = new string[attr.Count];
            attr.CopyTo(retVal, 0);
            return retVal;
        }

        public static string ConvertToSingleString(QcAttribute attr)
        {
            if (attr.Type != QcAttributeType.ObjectReference)
                throw new ArgumentException("incorrect attribute type", "attr");

            return attr.Count > 0 ? attr.StringValue : string.Empty;
        }
    }

    #endregion
}
