/*
 * Collects extra attribute names for each class from XML fragments and returns them on request.
 * Each call to ReadClassSchemaExtension parses one ClassSchemaExtension element and merges its
 * attribute names into a map keyed by class name, where the key is matched case-insensitively. A
 * fragment without a ClassName is stored under the empty key and applies to every class.
 * GetExtendedAttributes builds a new list each time, with the universal names first and the
 * class-specific names after them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    public class SchemaExtension : ISchemaExtension
    {
        private readonly IDictionary<string, List<string>> extensions = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<string> GetExtendedAttributes(string forClass)
        {
            var result = new List<string>();

            // Universal extensions
            List<string> extension;
            // Example: one fragment without a class lists "a", and another for "user" lists "b".
            // Asking for "USER" then returns "a" followed by "b".
            if (this.extensions.TryGetValue(String.Empty, out extension))
                result.AddRange(extension);

            // Class specific extensions
            if (this.extensions.TryGetValue(forClass, out extension))
                result.AddRange(extension);

            return result;
        }


        public void ReadClassSchemaExtension(XmlReader reader)
        {
            string className = String.Empty;
            var extending = new List<string>();
            if (reader.ReadToFollowing("ClassSchemaExtension"))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "ClassName": //only one <ClassName> entry is accounted
                                className = reader.ReadString();
                                break;
                            case "Attributes": //only one <Attributes> entry is accounted
                                // "a; b,c" gives "a", "b", "c"; empty pieces are dropped, and
                                // spaces around each name are removed.
                                foreach (var name in reader.ReadString().Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                                    if (name.Trim().Length != 0)
                                        extending.Add(name.Trim());
                                break;
                        }
                    }
                }
            }
            // A fragment with no usable names changes nothing. When a class name repeats, its new
            // names are appended to the existing list, and duplicate names are kept.
            if (extending.Count != 0)
            {
                if (this.extensions.ContainsKey(className))
                    this.extensions[className].AddRange(extending);
                else
                    this.extensions[className] = extending;
            }
        }
    }
}
