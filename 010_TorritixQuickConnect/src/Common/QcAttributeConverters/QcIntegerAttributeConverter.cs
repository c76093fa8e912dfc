/*
 * Converts attribute values between text and 32-bit integer form, in both directions. Parsing and
 * formatting both use the invariant number format, so digits and signs do not depend on machine
 * culture. The create methods turn a list of strings into an int array tagged
 * QcAttributeType.Integer, with the given operation. The merge overload also records the source
 * attribute name. The convert methods verify the attribute type, then format each value back to
 * text.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Globalization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

#endregion

namespace Torritix.QuickConnect.Common.QcAttributeConverters
{
	#region Namespace

	#endregion

	#region Class QcIntegerAttributeConverter

	internal class QcIntegerAttributeConverter
	{
		#region Conversion

		public static QcAttributeModification CreateAttributeFromSingleString(string name, string value,
		                                                                      QcAttributeOperation operation)
		{
			// int.Parse with a provider uses NumberStyles.Integer, which allows surrounding
			// whitespace and a leading sign. For example, " -42 " gives -42, "2147483648" throws
			// OverflowException, and "1,000" throws FormatException.
			var integer = int.Parse(value, NumberFormatInfo.InvariantInfo);
			return new QcAttributeModification(name, QcAttributeType.Integer, new[] {integer}, operation);
		}

		public static QcAttributeModification CreateAttributeFromString(string name, IList<string> values,
		                                                                 QcAttributeOperation operation)
		{
			var ivalues = new int[values.Count];
			// An empty list yields an empty array. One bad entry aborts the whole conversion.
			for (int i = 0; i < values.Count; i++)
			{
				ivalues[i] = int.Parse(values[i], NumberFormatInfo.InvariantInfo);
			}
			return new QcAttributeModification(name, QcAttributeType.Integer, ivalues, operation);
		}

		public static QcMergeAttributeModification CreateAttributeFromString(string name, string sourceAttributeName,
		                                                                     IList<string> values,
		                                                                     QcAttributeOperation operation)
		{
			var ivalues = new int[values.Count];
			for (int i = 0; i < values.Count; i++)
			{
				ivalues[i] = int.Parse(values[i], NumberFormatInfo.InvariantInfo);
			}
			return new QcMergeAttributeModification(name, QcAttributeType.Integer, ivalues, operation,
			                                        sourceAttributeName);
		}

		public static IList<string> ConvertToString(QcAttribute attr)
		{
			// This check must come first, because the (int) cast in the loop would throw
			// InvalidCastException on values of another type.
			if (attr.Type != QcAttributeType.Integer)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			var result = new string[attr.Values.Count];
			for (int i = 0; i < attr.Values.Count; i++)
			{
				result[i] = ((int) attr.Values[i]).ToString(NumberFormatInfo.InvariantInfo);
			}
			return result;
		}

		public static string ConvertToSingleString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.Integer)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			// With no values, an empty string is returned and GetIntegerValue is not called.
			if (attr.Values.Count <= 0)
			{
				return String.Empty;
			}
			return attr.GetIntegerValue().ToString(NumberFormatInfo.InvariantInfo);
		}

		#endregion
	}

	#endregion
}
