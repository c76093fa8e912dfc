/*
 * Converts binary attribute values to and from the text form produced by BitConverter.ToString,
 * which is upper-case hex byte pairs joined by hyphens. Single values, value lists and merge
 * modifications are all parsed through GetBytes. Rendering first checks that the attribute is
 * binary and then formats each byte array.
 */
namespace Torritix.QuickConnect.Common.QcAttributeConverters {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
    using System.Globalization;
    using System.Collections;

    /// <summary>
    /// Defines set of methods for converting binary QcAttribute to/from string 
    /// </summary>
    internal class QcBinaryAttributeConverter {

        public static QcAttributeModification CreateAttributeFromSingleString(
            string name,
            string value,
            QcAttributeOperation operation) {

            // A single string becomes a modification with exactly one byte-array value.
            byte[] byteValue = GetBytes(value);
            QcAttributeModification attr = new Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeModification(
                name,
                QcAttributeType.Binary,
                new byte[][] { byteValue },
                operation);
            return attr;
        }

        public static QcAttributeModification CreateAttributeFromString(
                                    string name,
                                    IList<string> values,
                                    QcAttributeOperation operation) {


            // One byte array is made per input string, in the same order; an empty list gives an
            // attribute with no values.
            byte[][] byteValues = new byte[values.Count][];
            for (int i = 0; i < values.Count; i++) {
                byteValues[i] = GetBytes(values[i]);
            }

            QcAttributeModification attr = new Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeModification(
                name,
                QcAttributeType.Binary,
                byteValues,
                operation);
            return attr;
        }

        public static QcMergeAttributeModification CreateAttributeFromString(
            string name,
            string sourceAttributeName,
            IList<string> values,
            QcAttributeOperation operation) {
            byte[][] byteValues = new byte[values.Count][];
            for (int i = 0; i < values.Count; i++) {
                byteValues[i] = GetBytes(values[i]);
            }

            // Same parsing as the list form; sourceAttributeName is only passed on to the merge
            // modification.
            QcMergeAttributeModification attr = new QcMergeAttributeModification(
                name,
                QcAttributeType.Binary,
                byteValues,
                operation,
                sourceAttributeName);
            return attr;
        }

        public static IList<string> ConvertToString(QcAttribute attr) {
            // Rejecting non-binary attributes keeps the byte[] cast below from failing on other
            // value types.
            if (attr.Type != QcAttributeType.Binary) {
                throw new ArgumentException("incorrect attribute type", "attr");
            }

            string[] ret = new string[attr.Values.Count];
            for (int i = 0; i < attr.Values.Count; i++) {
                // For the bytes 0x0A and 0xFF this produces 0A-FF.
                ret[i] = BitConverter.ToString((byte[])attr.Values[i]);
            }
            return ret;
        }

        public static string ConvertToSingleString(QcAttribute attr) {
            if (attr.Type != QcAttributeType.Binary) {
                throw new ArgumentException("incorrect attribute type", "attr");
            }

            // With no values the result is an empty string, which GetBytes cannot parse back.
            if (attr.Values.Count > 0) {
                return BitConverter.ToString(attr.GetBinaryValue());
            }
            else {
                return string.Empty;
            }
        }

        private static byte[] GetBytes(string stringValue) {
            // 0A-FF splits into 0A and FF, which parse as hex to 10 and 255; lower-case hex also
            // parses.
            string[] vals = stringValue.Split('-');

            byte[] bytes = new byte[vals.Length];

            for (int i = 0; i < vals.Length; i++) {
                // An empty string, a part above FF or a non-hex part makes byte.Parse throw, so
                // the whole conversion fails.
                bytes[i] = byte.Parse(vals[i], NumberStyles.AllowHexSpecifier);
            }
            return bytes;
        }
    }
}
