/*
 * Converts attribute values between text and String-typed form, in both directions, with a second
 * encoding for values flagged as encrypted. Plain values pass through as strings. Encrypted values
 * are expected as dash-separated hex byte pairs, such as "0A-FF", and are stored as byte arrays.
 * Reading them back reproduces that text. The secure and encrypted flags go unchanged into every
 * modification. Only the encrypted flag decides whether the payload is strings or byte arrays.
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

	#region Class QcStringAttributeConverter

	internal class QcStringAttributeConverter
	{
		#region Conversion

		public static QcAttributeModification CreateAttributeFromSingleString(string name, string value,
		                                                                      QcAttributeOperation operation,
		                                                                      bool secure = false, bool encrypted = false)
		{
			// When encrypted is true, the value array holds one byte[] rather than a string.
			// Otherwise, the raw string is stored as given.
			return encrypted
			       	? new QcAttributeModification(name, QcAttributeType.String,
			       	                              new[] {(ConvertStringToBytes(value))}, operation, secure, encrypted)
			       	: new QcAttributeModification(name, QcAttributeType.String, new[] {value}, operation, secure,
			       	                              encrypted);
		}

		public static QcAttributeModification CreateAttributeFromString(string name, IList<string> values,
		                                                                QcAttributeOperation operation,
		                                                                bool secure = false, bool encrypted = false)
		{
			// Each string is converted to its own byte array, so the payload is an array of byte
			// arrays with one entry per input string.
			return encrypted
			       	? new QcAttributeModification(name, QcAttributeType.String,
			       	                              (values.Select(i => ConvertStringToBytes(i)).ToArray()), operation,
			       	                              secure, encrypted)
			       	: new QcAttributeModification(name, QcAttributeType.String,
			       	                              (values.ToArray()), operation, secure, encrypted);
		}

		public static QcMergeAttributeModification CreateAttributeFromString(string name, string sourceAttributeName,
		                                                                     IList<string> values,
		                                                                     QcAttributeOperation operation,
		                                                                     bool secure = false, bool encrypted = false)
		{
			// This works the same as the overload above, but the source attribute name is passed
			// after the operation for the merge modification.
			return encrypted
			       	? new QcMergeAttributeModification(name, QcAttributeType.String,
			       	                                   (values.Select(i => ConvertStringToBytes(i)).ToArray()),
			       	                                   operation, sourceAttributeName, secure, encrypted)
			       	: new QcMergeAttributeModification(name, QcAttributeType.String,
			       	                                   (values.ToArray()), operation, sourceAttributeName, secure,
			       	                                   encrypted);
		}

		public static IList<string> ConvertToString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.String)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			// An encrypted attribute always yields exactly one string, built from
			// GetEncryptedValue, however many values it holds.
			if (attr.Encrypted)
			{
				return new[] {ConvertBytesToString(attr.GetEncryptedValue())};
			}
			// The values are copied into a new array, so changes the caller makes to the returned
			// list do not reach attr.Values.
			var result = new string[attr.Values.Count];
			attr.Values.CopyTo(result, 0);
			return result;
		}

		public static string ConvertToSingleString(QcAttribute attr)
		{
			if (attr.Type != QcAttributeType.String)
			{
				throw new ArgumentException("incorrect attribute type", "attr");
			}
			return attr.Encrypted ? ConvertBytesToString(attr.GetEncryptedValue()) : attr.GetStringValue();
		}

		/// <summary>
		/// BitConverter.ToString writes each byte as two upper-case hex digits joined by dashes.
		/// For example, {0x0A, 0xFF} becomes "0A-FF", which is the form ConvertStringToBytes reads.
		/// </summary>
		private static string ConvertBytesToString(byte[] src)
		{
			return BitConverter.ToString(src);
		}

		private static byte[] ConvertStringToBytes(string stringValue)
		{
			// An empty string splits into one empty token, and byte.Parse then throws
			// FormatException. A trailing dash does the same.
			string[] split = stringValue.Split('-');
			var result = new byte[split.Length];

			for (int i = 0; i < split.Length; i++)
			{
				// AllowHexSpecifier reads each token as bare hex without a "0x" prefix, and
				// accepts lower case too. For example, "ff" gives 255, while "100" exceeds a byte
				// and throws OverflowException.
				result[i] = byte.Parse(split[i], System.Globalization.NumberStyles.AllowHexSpecifier);
			}

			return result;
		}

		#endregion
	}

	#endregion
}
