/*
 * Converts attribute values between text and 64-bit integer form, in both directions, using the
 * invariant number format throughout. The create methods parse each string into a long array
 * tagged QcAttributeType.LargeInteger and wrap it with the caller's operation. The merge overload
 * adds the source attribute name. The convert methods check that the attribute really holds large
 * integers, then format each value with the same invariant format, so output can be parsed back
 * unchanged.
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

	#region Class QcLargeIntegerAttributeConverter

	internal class QcLargeIntegerAttributeConverter
	{
		#region Conversion

		public static QcAttributeModification CreateAttributeFromSingleString(string name, string value,
		                                                                      QcAttributeOperation operation)
		{
			// This accepts the full long range, so "3000000000", which would overflow int, parses
			// here. "9223372036854775808" throws OverflowException. Whitespace and a leading sign
			// are allowed, but group separators are not.
			var integer = long.Parse(value, NumberFormatInfo.InvariantInfo);
			return new QcAttributeModification(name, QcAttributeType.LargeInteger, new[] {integer}, operation);
		}

		public static QcAttributeModification CreateAttributeFromString(string name, IList<string> values,
		                                                                 QcAttributeOperation operation)
		{
			var ivalues = new long[values.Count];
			// An empty list gives an empty array. The first unparseable entry throws and nothing
			// is returned.
			for (int i = 0; i < values.Count; i++)
			{
				ivalues[i] = long.Parse(values[i], NumberFormatInfo.InvariantInfo);
			}
			return new QcAttributeModification(name, QcAttributeType.LargeInteger, ivalues, operation);
		}

		public static QcMergeAttributeModification CreateAttributeFromString(string name, string sourceAttributeName,
		                                                                     IList<string> values,
		                                                                     QcAttributeOperation operation)
		{
			var ivalues = new long[values.Count];
			for (int i = 0; i < values.Count; i++)
			{
				ivalues[i] = long.Parse(values[i], NumberFormatInfo.InvariantInfo);
			}
			return new QcMergeAttributeModification(name, QcAttributeType.LargeInteger, ivalues, operation,
			                                        sourceAttributeName);
		}

		public static IList<string> ConvertToString(QcAttribute attr)
		{
			// This guard keeps the (long) cast below from throwing on values of another type.
			if (attr.Type != QcAttributeType.LargeInteger)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			var result = new string[attr.Values.Count];
			for (int i = 0; i < attr.Values.Count; i++)
			{
				result[i] = ((long) attr.Values[i]).ToString(NumberFormatInfo.InvariantInfo);
			}
			return result;
		}

		public static string ConvertToSingleString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.LargeInteger)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			// An attribute with no values yields an empty string.
			if (attr.Values.Count <= 0)
			{
				return String.Empty;
			}
			return attr.GetLargeIntegerValue().ToString(NumberFormatInfo.InvariantInfo);
		}

		#endregion
	}

	#endregion
}
