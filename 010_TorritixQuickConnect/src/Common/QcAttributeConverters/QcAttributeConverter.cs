/*
 * Sends conversions between strings and typed attributes to one converter per QcAttributeType. The
 * Create methods turn one string or a list of strings into a QcAttributeModification, or, with a
 * source attribute name, into a QcMergeAttributeModification. The ConvertTo methods render a
 * QcAttribute's values back to strings. The secure and encrypted flags reach only the string
 * converter and the other types ignore them. Creation falls back to the string converter for any
 * type without its own case, while rendering returns an empty result for such types.
 */
namespace Torritix.QuickConnect.Common.QcAttributeConverters {
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// Defines common methods and parameters for converting string values to QcAttributeModification and QcAttribute and vise versa
    /// </summary>
    public class QcAttributeConverter {

        /// <summary>
        /// Builds a modification holding one value parsed from value according to attributeType.
        /// Parsing and its failures are those of the chosen converter; binary, for example, expects
        /// hyphen-separated hex pairs such as 0A-FF.
        /// </summary>
        public static QcAttributeModification CreateAttributeFromSingleString(
            string name,
            string value,
            QcAttributeType attributeType,
            QcAttributeOperation operation,
            bool secure = false,
            bool encrypted = false) {

            switch (attributeType) {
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
                    return QcStringAttributeConverter.CreateAttributeFromSingleString(name, value, operation, secure, encrypted);
                // Types without their own case are treated as strings and keep the secure and
                // encrypted flags.
                default:
                    return QcStringAttributeConverter.CreateAttributeFromSingleString(name, value, operation, secure, encrypted);
            }
        }


        /// <summary>
        /// List form of the single-value method: each string in values becomes one attribute value
        /// of the chosen type, with the same type dispatch and string fallback.
        /// </summary>
        public static QcAttributeModification CreateAttributeFromString(
            string name,
            IList<string> values,
            QcAttributeType attributeType,
            QcAttributeOperation operation,
            bool secure = false,
            bool encrypted = false) {

            switch (attributeType) {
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
                    return QcStringAttributeConverter.CreateAttributeFromString(name, values, operation, secure, encrypted);
                default:
                    return QcStringAttributeConverter.CreateAttributeFromString(name, values, operation, secure, encrypted);

            }
        }



        /// <summary>
        /// Merge variant with the same dispatch and fallback; the result is a
        /// QcMergeAttributeModification that also records sourceAttributeName.
        /// </summary>
        public static QcMergeAttributeModification CreateAttributeFromString(
            string name,
            string sourceAttributeName,
            IList<string> values,
            QcAttributeType attributeType,
            QcAttributeOperation operation,
            bool secure = false,
            bool encrypted = false) {

            switch (attributeType) {
                case QcAttributeType.Binary:
                    return QcBinaryAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation);
                case QcAttributeType.Boolean:
                    return QcBooleanAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation);
                case QcAttributeType.DateTime:
                    return QcDataTimeAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation);
                case QcAttributeType.Integer:
                    return QcIntegerAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation);
                case QcAttributeType.LargeInteger:
                    return QcLargeIntegerAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation);
                case QcAttributeType.String:
                    return QcStringAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation, secure, encrypted);
                default:
                    return QcStringAttributeConverter.CreateAttributeFromString(name, sourceAttributeName, values, operation, secure, encrypted);

            }
        }


        /// <summary>
        /// Renders every value of attr as a string through the converter for attr.Type; the binary
        /// converter, for example, turns the bytes 0x0A and 0xFF into 0A-FF.
        /// </summary>
        public static IList<string> ConvertToString(QcAttribute attr) {
            switch (attr.Type) {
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
                // A type with no converter yields an empty list rather than an exception.
                default:
                    return new string[] { };
            }
        }


        /// <summary>
        /// Renders attr as one string through the converter for its type; binary formats the value
        /// from GetBinaryValue, or returns an empty string when attr has no values.
        /// </summary>
        public static string ConvertToSingleString(QcAttribute attr) {
            switch (attr.Type) {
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
                // A type with no converter yields an empty string.
                default:
                    return string.Empty;
            }
        }

    }
}
