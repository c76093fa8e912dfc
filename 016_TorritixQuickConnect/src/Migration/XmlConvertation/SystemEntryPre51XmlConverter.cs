using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Text;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration.XmlConvertation
{
    /// <summary>
    /// Do not modify. You will break the migration process if do so just before a new upgrade draft.
    /// 'SystemEntry' converter to handle old schema version.
    /// </summary>
    internal static class SystemEntryPre51XmlConverter
    {
        /// <summary>
        /// Entry properties come from the systemEntry element's attributes; attribute collections
        /// are handed to the collection converter within their own scope.
        /// </summary>
        public static void Convert(XmlReader reader, SystemEntry entry)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "systemEntry":
                            if (reader.MoveToAttribute("ObjectType"))
                            {
                                entry.ObjectType = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute("ParentPath"))
                            {
                                entry.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute("Name"))
                            {
                                entry.Name = reader.ReadContentAsString();
                            }
                            break;
                        case "qcObjectIdentifier":
                        case "qcAttributeCollection":
                            // Both element names feed the same Attributes collection.
                            // The loop reads on from the end tag, so the element that follows is not
                            // skipped.
                            XmlTools.ReadInOuterScope<QcAttributeCollection>(reader, entry.Attributes,
                                                                             QcAttributeCollectionPre51XmlConverter.
                                                                                 Convert, false);
                            break;
                    }
                }
            }
        }
    }
}
