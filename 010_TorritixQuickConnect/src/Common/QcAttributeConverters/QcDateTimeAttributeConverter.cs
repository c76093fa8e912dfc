/*
 * Converts attribute values between text and DateTime form, in both directions, always through the
 * invariant culture. Text read and written on machines with different regional settings therefore
 * means the same instant. The create methods parse every string into a DateTime array tagged
 * QcAttributeType.DateTime. They pair it with the operation, plus a source attribute name in the
 * merge overload. The convert methods reject attributes of any other type before casting their
 * values back to text.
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

	#region Class QcDateTimeAttributeConverter

	internal class QcDataTimeAttributeConverter
	{
		#region Conversion

		public static QcAttributeModification CreateAttributeFromSingleString(string name, string value,
		                                                                      QcAttributeOperation operation)
		{
			// With invariant parsing, "03/04/2021 13:05:00" is always March 4, whatever the
			// machine's culture. Unparseable text throws FormatException before anything is
			// created.
			var val = DateTime.Parse(value, DateTimeFormatInfo.InvariantInfo);
			return new QcAttributeModification(name, QcAttributeType.DateTime, new[] {val}, operation);
		}

		public static QcAttributeModification CreateAttributeFromString(string name, IList<string> values,
		                                                                 QcAttributeOperation operation)
		{
			var cvalues = new DateTime[values.Count];
			// Each entry is parsed in order. The first failure throws, and an empty list yields an
			// empty array.
			for (int i = 0; i < values.Count; i++)
			{
				cvalues[i] = DateTime.Parse(values[i], DateTimeFormatInfo.InvariantInfo);
			}
			return new QcAttributeModification(name, QcAttributeType.DateTime, cvalues, operation);
		}

		public static QcMergeAttributeModification CreateAttributeFromString(string name, string sourceAttributeName,
		                                                                     IList<string> values,
		                                                                     QcAttributeOperation operation)
		{
			var cvalues = new DateTime[values.Count];
			for (int i = 0; i < values.Count; i++)
			{
				cvalues[i] = DateTime.Parse(values[i], DateTimeFormatInfo.InvariantInfo);
			}
			return new QcMergeAttributeModification(name, QcAttributeType.DateTime, cvalues, operation,
			                                        sourceAttributeName);
		}

		public static IList<string> ConvertToString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.DateTime)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			var result = new string[attr.Values.Count];
			for (int i = 0; i < attr.Values.Count; i++)
			{
				// ToString with the invariant provider writes the general pattern "MM/dd/yyyy
				// HH:mm:ss", which the parse calls above read back. Fractional seconds are not
				// written.
				result[i] = ((DateTime) attr.Values[i]).ToString(DateTimeFormatInfo.InvariantInfo);
			}
			return result;
		}

		public static string ConvertToSingleString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.DateTime)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			// No values gives an empty string rather than a formatted date.
			if (attr.Values.Count <= 0)
			{
				return String.Empty;
			}
			return attr.GetDateTimeValue().ToString(DateTimeFormatInfo.InvariantInfo);
		}

		#endregion
	}

	#endregion
}
