/*
 * Maps one attribute value to the QcAttributeType stored with it, by testing the value's runtime
 * type in a fixed order.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    internal class AdaptersHelper
    {
        /// <summary>
        /// Only string, Int32, Int64, bool, byte[] and DateTime are accepted; null or any other
        /// type, such as a short, throws ArgumentException instead of being widened.
        /// </summary>
        internal static QcAttributeType GetTypeByAttrObject(Object value)
        {
            QcAttributeType objType = default(QcAttributeType);

            if (value is string)
                objType = QcAttributeType.String;
            else if (value is Int32)
                objType = QcAttributeType.Integer;
            else if (value is Int64)
                objType = QcAttributeType.LargeInteger;
            else if (value is bool)
                objType = QcAttributeType.Boolean;
            else if (value is byte[])
                objType = QcAttributeType.Binary;
            else if (value is DateTime)
                objType = QcAttributeType.DateTime;
            else
                throw new ArgumentException("Invalid attribute value type");

            return objType;
        }
    }
}
