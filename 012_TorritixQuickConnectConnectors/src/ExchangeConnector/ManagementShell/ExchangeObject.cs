/*
 * Holds one object returned by a management command: its type, name, id and a property bag whose
 * keys ignore case. GetSystemEntry turns it into a SystemEntry. It walks every property, keeps
 * only the requested names when a filter is given, and lets GetQcAttribute build a typed
 * QcAttribute chosen by the runtime type name of the value. Null values and empty strings produce
 * no attribute. Strings whose key appears in ExchangeDictionaryConst.UnlimitedAttributes go
 * through ParseUnlimited. PSObject and multi-valued values become string lists through
 * ConverHelprer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell
{
    /// <summary>
    /// Used for transferring information from Exchange
    /// </summary>
    public class ExchangeObject
    {
        /// <summary>
        /// Fields start as string.Empty rather than null. GetSystemEntry copies ObjectType and Name
        /// but not ObjectId.
        /// </summary>
        private string objectType = string.Empty;

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        private string name = string.Empty;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string objectId = string.Empty;

        public string ObjectId
        {
            get { return objectId; }
            set { objectId = value; }
        }

        /// <summary>
        /// OrdinalIgnoreCase lets lookups such as Properties["fqdn"] find a key stored as "Fqdn".
        /// Assigning a new dictionary through the setter replaces this comparer with whatever that
        /// dictionary uses.
        /// </summary>
        private Dictionary<string, object> objectProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stores the attributes
        /// </summary>
        public Dictionary<string, object> Properties
        {
            get { return objectProperties; }
            set { objectProperties = value; }
        }

        public ExchangeObject(string objectType)
        {
            this.objectType = objectType;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, and that includes keys that
        /// differ only in case.
        /// </summary>
        public void AddProperty(string key, object value)
        {
            objectProperties.Add(key, value);
        }

        /// <summary>
        /// Get system entry.
        /// </summary>
        /// <param name="attributesToLoad">The attribtues you required. If null, get all attributes. </param>
        /// <returns></returns>
        public SystemEntry GetSystemEntry(QcAttributeNameCollection attributesToLoad)
        {
            SystemEntry entry = new SystemEntry();
            entry.ObjectType = this.objectType;
            entry.Name = this.name;

            // Attributes are added in the dictionary's enumeration order. A property whose
            // conversion returns null is skipped, so the entry can hold fewer attributes than
            // Properties.
            foreach (var pair in this.Properties)
            {
                if (attributesToLoad == null)
                {
                    QcAttribute attribute = GetQcAttribute(pair);

                    if (attribute != null)
                        entry.Attributes.Add(attribute);
                }
                else
                {
                    if (attributesToLoad.Contains(pair.Key))
                    {
                        QcAttribute attribute = GetQcAttribute(pair);

                        if (attribute != null)
                            entry.Attributes.Add(attribute);
                    }
                }
            }

            return entry;
        }

        private QcAttribute GetQcAttribute(KeyValuePair<string, object> pair)
        {
            if (pair.Value != null)
            {
                // Dispatches on the lower-cased simple type name. For example, Int32 becomes
                // "int32", String[] becomes "string[]", and a generic MultiValuedProperty<T>
                // becomes "multivaluedproperty`1".
                switch (pair.Value.GetType().Name.ToLower())
                {
                    case "string":
                        {
                            // An empty string falls through to the break and ends up returning
                            // null.
                            if (pair.Value.ToString() != string.Empty)
                            {
                                if (ExchangeDictionaryConst.UnlimitedAttributes.Contains(pair.Key))
                                {
                                    return new QcAttribute(pair.Key, ParseUnlimited(pair.Value.ToString()));
                                }
                                else
                                {
                                    return new QcAttribute(pair.Key, pair.Value.ToString());
                                }
                            }
                        }
                        break;
                    case "int32":
                        return new QcAttribute(pair.Key, Convert.ToInt32(pair.Value));
                    case "int64":
                        return new QcAttribute(pair.Key, Convert.ToInt64(pair.Value));
                    case "boolean":
                        return new QcAttribute(pair.Key, Convert.ToBoolean(pair.Value));
                    case "guid":
                        // An explicit unbox works here because the type name has already
                        // identified a Guid.
                        return new QcAttribute(pair.Key, (Guid)pair.Value);
                    case "datetime":
                        return new QcAttribute(pair.Key, Convert.ToDateTime(pair.Value));
                    case "psobject":
                        {
                            // A null list from the helper means no attribute is produced.
                            List<string> list = ConverHelprer.ConvertPSObjectToList(pair.Value);
                            if (list != null)
                                return new QcAttribute(pair.Key, list);
                            else
                                return null;
                        }
                    case "multivaluedproperty`1":
                        {
                            IList<string> list = ConverHelprer.ConverMultiValuedPropertyToList(pair.Value);
                            if (list != null)
                                return new QcAttribute(pair.Key, list);
                            else
                                return null;
                        }
                    case "string[]":
                        {
                            string[] slist = pair.Value as string[];
                            if (slist != null)
                                return new QcAttribute(pair.Key, slist.ToList());
                            else
                                return null;
                        }
                    // Any other type is stored as its ToString text; an enum value, for example,
                    // becomes its member name.
                    default:
                        {
                            if (pair.Value.ToString() != string.Empty)
                                return new QcAttribute(pair.Key, pair.Value.ToString());
                        }
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Given "104857600 (100 MB) (104,857,600 bytes)", group 1 captures "104,857,600 ", and
        /// stripping spaces, dots and commas yields "104857600". The "(100 MB)" part cannot match,
        /// because the letters stop the character class. Text with no "(… bytes)" part, such as
        /// "Unlimited", is returned unchanged.
        /// </summary>
        private string ParseUnlimited(string str)
        {
            // the str is in this format: 104857600 (100 MB) (104,857,600 bytes)
            Match match = Regex.Match(str, @"[(]{1}([0-9,\.\s\,]*)bytes[)]{1}");
            if (match.Success)
                return match.Groups[1].Value.Replace(" ", "").Replace(".", "").Replace(",", "");
            else
                return str;
        }
    }
}
