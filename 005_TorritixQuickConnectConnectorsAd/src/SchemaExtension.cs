/*
 * Collects extra attribute names per class from XML fragments and returns them for a given class.
 * Entries stored under the empty class name apply to every class, and GetExtendedAttributes merges
 * those with the class-specific ones. Each call to ReadClassSchemaExtension adds to what earlier
 * calls stored.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using System.Xml;
using Torritix.QuickConnect.Connectors.AdsiConnector;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    public class SchemaExtension : ISchemaExtension
    {
        /// <summary>
        /// Keys are class names compared ignoring case; the empty-string key holds attributes that
        /// apply to any class.
        /// </summary>
        private readonly IDictionary<string, List<string>> extensions = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        public IEnumerable<string> GetExtendedAttributes(string forClass)
        {
            // Builds a new list on each call, general entries first, without removing duplicates:
            // with "" mapped to [a] and "user" mapped to [b, a], the result for "User" is [a, b,
            // a].
            var attributesFromClasses = new List<string>();
            List<string> tmp;
            if (extensions.TryGetValue(String.Empty, out tmp))
            {
                // get all extensions for ANY class
                attributesFromClasses.AddRange(tmp);
            }
            if (extensions.TryGetValue(forClass, out tmp))
            {
                // get all extensions for specified class
                attributesFromClasses.AddRange(tmp);
            }

            return attributesFromClasses;
        }

        /// <summary>
        /// Starts at the first ClassSchemaExtension element and then reads every later element
        /// until the reader ends; if no ClassName element appears, className stays empty and the
        /// attributes are stored for every class.
        /// </summary>
        public void ReadClassSchemaExtension(XmlReader reader)
        {
            string className = String.Empty;
            List<string> attributes = new List<string>();

            if (reader.ReadToFollowing("ClassSchemaExtension"))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // If ClassName appears more than once the last value wins, while
                            // repeated Attributes elements add to one list.
                            case "ClassName": className = reader.ReadString(); break;
                            // Attributes may be separated by ';' or ','; empty entries are
                            // dropped and whitespace around each name is trimmed.
                            case "Attributes":
                                foreach (var name in reader.ReadString().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                                    if (name.Trim().Length > 0) attributes.Add(name.Trim());
                                break;
                        }
                    }
                }
            }

            // A fragment with no usable attribute names stores nothing, even when it names a
            // class.
            if (attributes.Count > 0)
            {
                if (extensions.ContainsKey(className))
                {
                    // A class seen before gets the new names appended to its stored list,
                    // duplicates included.
                    extensions[className].AddRange(attributes);
                }
                else
                {
                    extensions[className] = attributes;
                }
            }
        }
    }
}
