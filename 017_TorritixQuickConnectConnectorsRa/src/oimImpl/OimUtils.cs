/*
 * Static helpers that turn raw values into connector data: typed QcAttribute values, a single
 * message built from an exception chain, and UTC DateTime values taken from objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;
using VI.Base;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
	public class OimUtils
	{
		/// <summary>
		/// creates QcAttribute based on the value type
		/// </summary>
        public static QcAttribute NewQcAttribute(string objectClass, string attributeName, object value, OimSchema schema)
		{
			if (value == null)
			{
				return null;
			}
			// Strings take the ToString path after this chain, and so does any type not listed
			// here, such as double or decimal.
			if (value is string) // skip standard types
			{
			}
			else if (value is byte[])
			{
				return new QcAttribute(attributeName, (byte[])value);
			}
			else if (value is bool)
			{
				return new QcAttribute(attributeName, (bool)value);
			}
			else if (value is DateTime)
			{
				return new QcAttribute(attributeName, (DateTime)value);
			}
			else if (value is long)
			{
				return new QcAttribute(attributeName, (long)value);
			}
			else if (value is int)
			{
				return new QcAttribute(attributeName, (int)value);
			}
			else if (value is short)
			{
				return new QcAttribute(attributeName, (short)value);
			}
			else if (value is byte)
			{
				return new QcAttribute(attributeName, (byte)value);
			}

            string valStr = value.ToString();
            // Empty text produces no attribute, the same result as a null value.
            if (string.IsNullOrEmpty(valStr))
            {
                return null;
            }

            if (schema != null)
            {
                var attributeSchema = schema.GetQcAttributeSchema(objectClass, attributeName);
                // When the schema marks the attribute as multi-valued, the text is parsed as a
                // MultiValueProperty and its values are passed as an array. With no schema, or no
                // schema for this attribute, the text stays a single string.
                if (attributeSchema != null && !attributeSchema.IsSingleValued)
                { 
                    var multiVal = new MultiValueProperty(valStr);
                    return new QcAttribute(attributeName, multiVal.ToArray());
                }
            }

            return new QcAttribute(attributeName, valStr);
		}

		/// <summary>
		/// provides full exception message of the exception object (including all inner exceptions)
		/// </summary>
		public static string GetExceptionMessage(Exception ex)
		{
			if (ex == null)
			{
				return string.Empty;
			}
			
            var exMsg = new List<String>();
            var curEx = ex;
            exMsg.Add(curEx.Message);

            // Walks the inner exceptions from the outermost inward; an exception "A" wrapping "B"
            // gives "A\nB".
            while (curEx.InnerException != null)
            {
                curEx = curEx.InnerException;
                exMsg.Add(curEx.Message);
            }

			return string.Join("\n", exMsg.ToArray());
		}

		/// <summary>
        /// returns DateTime  object from the object
		/// </summary>
		public static DateTime? GetDateTimeFromObject(object o)
		{
            if (o == null)
            {
                return null;
            }

            DateTime? retVal = null;
            if (o is DateTime)
            {
                // DateTime values are converted to UTC; ToUniversalTime treats a value of
                // Unspecified kind as local time.
                retVal = ((DateTime)o).ToUniversalTime();
            }
            else if (o is string)
            {
                DateTime parsed;
                // Strings are parsed with the current culture. Text that fails to parse gives
                // null, and so does any object that is neither a DateTime nor a string.
                if (DateTime.TryParse(o as string, out parsed))
                {
                    retVal = parsed.ToUniversalTime();
                }
            }
            return retVal;
		}
	}
}
