/*
 * Converts attribute values between text and Boolean form, in both directions. The create methods
 * parse each string with bool.Parse. They wrap the resulting array, tagged
 * QcAttributeType.Boolean, in a modification along with the caller's operation. The merge overload
 * also passes the source attribute name. The convert methods check the attribute type first, then
 * render values with bool.ToString, which yields "True" or "False".
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

#endregion

namespace Torritix.QuickConnect.Common.QcAttributeConverters
{
	#region Namespace

	#endregion

	#region Class QcBooleanAttributeConverter

	internal class QcBooleanAttributeConverter
	{
		#region Conversion

		public static QcAttributeModification CreateAttributeFromSingleString(string name, string value,
		                                                                      QcAttributeOperation operation)
		{
			// bool.Parse accepts "true" or "false" in any letter case, with surrounding
			// whitespace. Any other text throws FormatException and null throws
			// ArgumentNullException, so no modification is built.
			var val = bool.Parse(value);
			return new QcAttributeModification(name, QcAttributeType.Boolean, new[] {val}, operation);
		}

		public static QcAttributeModification CreateAttributeFromString(string name, IList<string> values,
		                                                                 QcAttributeOperation operation)
		{
			var cvalues = new bool[values.Count];
			// An empty list gives an empty value array, not an error. A single bad entry aborts
			// the whole call.
			for (int i = 0; i < values.Count; i++)
			{
				cvalues[i] = bool.Parse(values[i]);
			}
			return new QcAttributeModification(name, QcAttributeType.Boolean, cvalues, operation);
		}

		public static QcMergeAttributeModification CreateAttributeFromString(string name, string sourceAttributeName,
		                                                                     IList<string> values,
		                                                                     QcAttributeOperation operation)
		{
			var cvalues = new bool[values.Count];
			for (int i = 0; i < values.Count; i++)
			{
				cvalues[i] = bool.Parse(values[i]);
			}
			return new QcMergeAttributeModification(name, QcAttributeType.Boolean, cvalues, operation,
			                                        sourceAttributeName);
		}

		public static IList<string> ConvertToString(QcAttribute attr)
		{
			// This check must come first, because the (bool) cast below would throw
			// InvalidCastException on values of another type.
			if (attr.Type != QcAttributeType.Boolean)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			var result = new string[attr.Values.Count];
			for (int i = 0; i < attr.Values.Count; i++)
			{
				result[i] = ((bool) attr.Values[i]).ToString();
			}
			return result;
		}

		public static string ConvertToSingleString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.Boolean)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			// With no values, an empty string is returned and the typed getter is not called.
			if (attr.Values.Count <= 0)
			{
				return String.Empty;
			}
			return attr.GetBooleanValue().ToString();
		}

		#endregion
	}

	#endregion
}
