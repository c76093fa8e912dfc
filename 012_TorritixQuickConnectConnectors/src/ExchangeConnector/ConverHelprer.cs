/*
 * Converts between the loosely typed values returned by PowerShell and Exchange cmdlets and the
 * connector's QcAttribute, SystemEntry and ExchangeObject types. Scalar parsers read a value's
 * string form as a bool, Int32, Int64 or DateTime, and fall back to that string when parsing
 * fails. ConvertQCAttributeToList applies these parsers to single-valued attributes, and the
 * array, object and SystemEntry helpers build on its list. Other helpers unwrap PSObject
 * collections into string lists, build PSCredential and SecureString values from plain text, and
 * map the UI's Authentication enum onto PowerShell's AuthenticationMechanism. The class keeps no
 * state between calls.
 */
namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
    using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;
    using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    static class ConverHelprer
    {
        /// <summary>
        /// Parses the value's string form, so a bool and the text "True" or "false" (any case) both
        /// yield a bool. Text such as "yes" comes back unchanged as a string, and null stays null.
        /// </summary>
        public static object GetBoolean(object org)
        {
            if (org == null)
            {
                return null;
            }

            bool temp;

            if (bool.TryParse(org.ToString(), out temp))
            {
                return temp;
            }

            return org.ToString();
        }

        /// <summary>
        /// Follows the same pattern as GetBoolean: "42" becomes 42, while "3000000000" overflows
        /// Int32 and is returned as the string "3000000000".
        /// </summary>
        public static object GetInt32(object org)
        {
            if (org == null)
            {
                return null;
            }

            Int32 temp;

            if (Int32.TryParse(org.ToString(), out temp))
            {
                return temp;
            }

            return org.ToString();
        }

        /// <summary>
        /// Accepts the full Int64 range, so "3000000000" becomes a long here. Non-numeric text is
        /// returned as a string.
        /// </summary>
        public static object GetInt64(object org)
        {
            if (org == null)
            {
                return null;
            }

            Int64 temp;

            if (Int64.TryParse(org.ToString(), out temp))
            {
                return temp;
            }

            return org.ToString();
        }

        /// <summary>
        /// DateTime.TryParse reads the string with the current culture, so the same text can parse
        /// on one machine and fall back to a string on another.
        /// </summary>
        public static object GetDateTime(object org)
        {
            if (org == null)
            {
                return null;
            }

            DateTime temp;

            if (DateTime.TryParse(org.ToString(), out temp))
            {
                return temp;
            }

            return org.ToString();
        }

        /// <summary>
        /// Returns the elements' string forms only when the value is a PSObject whose BaseObject is
        /// an IList. Any other input, or an empty list, gives null rather than an empty list.
        /// </summary>
        public static List<string> ConvertPSObjectToList(object value)
        {
            PSObject psValue = value as PSObject;
            if (psValue != null)
            {
                var list = psValue.BaseObject as System.Collections.IList;
                if (list != null)
                {
                    List<string> values = new List<string>();
                    foreach (var temp in list)
                    {
                        values.Add(temp.ToString());
                    }

                    if (values.Count > 0)
                    {
                        return values;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any ICollection is flattened to its elements' strings. A single non-collection value
        /// becomes a one-item list, and this includes a string, because string is not an
        /// ICollection. Null input or an empty collection returns null.
        /// </summary>
        public static IList<string> ConverMultiValuedPropertyToList(object value)
        {
            if (value != null)
            {
                var list = value as System.Collections.ICollection;
                List<string> values = new List<string>();
                if (list != null)
                {
                    foreach (var temp in list)
                    {
                        values.Add(temp.ToString());
                    }
                }
                else
                {
                    values.Add(value.ToString());
                }

                if (values.Count > 0)
                {
                    return values;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps each value to the mechanism of the same name. Any Authentication value without its
        /// own case falls back to Kerberos.
        /// </summary>
        public static AuthenticationMechanism ConvertAuthenticationToAuthenticationMechanism(Authentication auth)
        {
            switch (auth)
            {
                case Authentication.Default:
                    return AuthenticationMechanism.Default;
                case Authentication.Basic:
                    return AuthenticationMechanism.Basic;
                case Authentication.Negotiate:
                    return AuthenticationMechanism.Negotiate;
                case Authentication.Credssp:
                    return AuthenticationMechanism.Credssp;
                case Authentication.Digest:
                    return AuthenticationMechanism.Digest;
                case Authentication.Kerberos:
                    return AuthenticationMechanism.Kerberos;
                default:
                    return AuthenticationMechanism.Kerberos;
            }
        }

        // Convert the Login/Password to a PSCredential Object
        public static PSCredential GetPSCredential(string login, string password)
        {
            // create a "System.Security.SecureString" object and assign it the value of our password string
            SecureString password1 = new SecureString();

            // Characters are appended one at a time because SecureString has no constructor taking
            // a string. The password must not be null, since ToCharArray is called on it, and an
            // empty password gives an empty SecureString.
            foreach (char c in password.ToCharArray())
            {
                password1.AppendChar(c);
            }

            // create our "System.Management.Automation.PSCredential" object
            return new PSCredential(login, password1);
        }

        /// <summary>
        /// Does the same character-by-character copy as GetPSCredential, but returns the
        /// SecureString without a login.
        /// </summary>
        public static SecureString ConvertStringToSecureString(string password)
        {
            SecureString password1 = new SecureString();

            foreach (char c in password.ToCharArray())
            {
                password1.AppendChar(c);
            }

            return password1;
        }

        /// <summary>
        /// Never returns null: a null attribute yields an empty array, and any other attribute
        /// yields the list from ConvertQCAttributeToList as an array.
        /// </summary>
        public static object[] ConvertQCAttributeToArray(QcAttribute attribute)
        {
            var list = ConvertQCAttributeToList(attribute);
            if (list != null)
            {
                return list.ToArray();
            }
            return new List<object>().ToArray();
        }

        /// <summary>
        /// The result's shape depends on the value count. A null attribute gives null, and two or
        /// more values are copied as they are with no type parsing. One value is parsed by the
        /// attribute type. Zero values give a one-element list holding null, not an empty list.
        /// </summary>
        public static List<object> ConvertQCAttributeToList(QcAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            if (attribute.Values.Count > 1)
            {
                List<object> list = new List<object>();
                foreach (var v in attribute.Values)
                {
                    list.Add(v);
                }
                return list;
            }
            else
            {
                object target = null;
                if (attribute.Values.Count == 1)
                {
                    // A single value is parsed by the attribute type. An Integer attribute holding
                    // "42" becomes 42, while "abc" stays "abc".
                    switch (attribute.Type)
                    {
                        case QcAttributeType.DateTime:
                            target = ConverHelprer.GetDateTime(attribute.Values[0]);
                            break;
                        case QcAttributeType.Boolean:
                            target = ConverHelprer.GetBoolean(attribute.Values[0]);
                            break;
                        case QcAttributeType.Integer:
                            target = ConverHelprer.GetInt32(attribute.Values[0]);
                            break;
                        case QcAttributeType.LargeInteger:
                            target = ConverHelprer.GetInt64(attribute.Values[0]);
                            break;
                        // Types other than the four handled above keep the value's string form.
                        default:
                            target = attribute.Values[0].ToString();
                            break;
                    }
                }

                return new List<object>() { target };
            }
        }

        /// <summary>
        /// Collapses the list: a one-element list gives its element and several give an object[]. A
        /// null attribute gives string.Empty, because the null list reaches the empty case of
        /// ConverListObjectToObject.
        /// </summary>
        public static object ConvertQCAttributeToObject(QcAttribute attribute)
        {
            return ConvertQCAttributeToList(attribute).ConverListObjectToObject();
        }

        /// <summary>
        /// Unwraps only object[] and List&lt;object&gt;. Empty gives null and one element gives
        /// that element. Anything longer, or of another type, is returned unchanged.
        /// </summary>
        public static object ConvertArrayToObject(object source)
        {
            if (source is object[])
            {
                var array = source as object[];
                if (array == null || array.Length == 0)
                {
                    return null;
                }
                if (array.Length == 1)
                {
                    return array[0];
                }
            }
            if (source is List<object>)
            {
                var list = source as List<object>;
                if (list == null || list.Count == 0)
                {
                    return null;
                }
                if (list.Count == 1)
                {
                    return list[0];
                }
            }

            return source;
        }

        /// <summary>
        /// Unlike ConvertArrayToObject, an empty or null list yields string.Empty rather than null.
        /// Two or more items become an object[] copy.
        /// </summary>
        public static object ConverListObjectToObject(this List<object> list)
        {
            if (list == null || list.Count == 0)
            {
                return string.Empty;
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            return list.ToArray();
        }

        /// <summary>
        /// Copies every PowerShell property into a new ExchangeObject, then derives Name and
        /// ObjectId. Virtual attributes are applied last, so one with the same key replaces the
        /// copied value. A null psObject still yields an object that carries only the virtual
        /// attributes.
        /// </summary>
        public static ExchangeObject ConverPSObjectToExchangeObject(this PSObject psObject, string anchorID, string objectType, IEnumerable<KeyValuePair<string, object>> virtualAttributes = null)
        {
            var exchangeObject = new ExchangeObject(objectType);

            if (psObject != null)
            {
                // parse the source properties
                foreach (var property in psObject.Properties)
                {
                    exchangeObject.AddProperty(property.Name, property.Value);
                }

                if (exchangeObject.Properties.ContainsKey("Name"))
                {
                    exchangeObject.Name = exchangeObject.Properties["Name"].ToString();
                }

                // The property named by anchorID is mirrored under "ObjectID", and its string form
                // becomes ObjectId. If that property is absent, ObjectId is not set here.
                if (exchangeObject.Properties.ContainsKey(anchorID))
                {
                    exchangeObject.AddProperty("ObjectID", exchangeObject.Properties[anchorID]);
                    exchangeObject.ObjectId = exchangeObject.Properties[anchorID].ToString();
                }
            }

            if (virtualAttributes != null)
            {
                foreach (var da in virtualAttributes)
                {
                    if (exchangeObject.Properties.ContainsKey(da.Key))
                    {
                        exchangeObject.Properties[da.Key] = da.Value;
                    }
                    else
                    {
                        exchangeObject.AddProperty(da.Key, da.Value);
                    }
                }
            }

            return exchangeObject;
        }

        /// <summary>
        /// A string that parses as a Guid is stored as a Guid value, and any other string is kept
        /// as it is, so the caller gets one attribute either way.
        /// </summary>
        public static QcAttribute TryConvertToIDAttribute(string name, string str)
        {
            Guid id;
            if (Guid.TryParse(str, out id))
            {
                return new QcAttribute(name, id);
            }

            return new QcAttribute(name, str);
        }

        /// <summary>
        /// Name matching ignores case by lower-casing both sides. Only a single matching attribute
        /// yields values; no match, or several matches, give an empty array.
        /// </summary>
        public static object[] ConvertSystemEntryToArray(this SystemEntry targetObject, string name)
        {
            var targetAttribute = targetObject.Attributes.Where(x => x.Name.ToLower() == name.ToLower());

            if (targetAttribute == null)
            {
                return new object[0];
            }

            if (targetAttribute.ToList().Count == 1)
            {
                var temp = ConvertQCAttributeToList(targetAttribute.ToList()[0]);
                if (temp != null)
                {
                    return temp.ToArray();
                }
            }

            return new object[0];
        }

        /// <summary>
        /// Null passes through as null. Anything else becomes its lower-cased string form, so the
        /// number 5 comes back as "5".
        /// </summary>
        public static object ToLower(this object value)
        {
            if (value != null)
            {
                return value.ToString().ToLower();
            }

            return value;
        }
    }
}
