using System;
using System.Collections.Generic;
using System.Xml;

using JalneBex.ConnectorModel;

namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// Connection settings in XML form (the same connection element that the migration reads as
    /// Connection52); reading and writing must agree on tag and attribute names for a round trip.
    /// </summary>
    public class Connection : IdentifiedConfigurationObject<Connection>
    {
        private const string connectionTag = "connection";
        private const string uniqueIdTag = "uniqueId";
        private const string uniqueIdAttributeTag = "uniqueIdAttr";
        private const string connectionParamsTag = "connectionParams";
        private const string scopeTag = "scope";
        private const string filtersTag = "filters";
        private const string objectTypeFilterTag = "objectTypeFilter";
        private const string pwdSyncOptionsTag = "pwdSyncOptions";
        private const string pwdSyncScriptTag = "pwdSyncScript";

        private const string idAttributeName = "id";
        private const string nameAttributeName = "name";
        private const string descriptionAttributeName = "description";
        private const string connectorIdAttributeName = "connectorId";
        private const string objectTypeAttributeName = "objectType";
        private const string isPwdSyncEnabledAttributeName = "isPwdSyncEnabled";
        private const string runScriptAttributeName = "runScript";

        private string name = string.Empty;
        private string description = string.Empty;
        private string connectorId = string.Empty;

        private readonly ConnectionParameterCollection connectionParams = new ConnectionParameterCollection();
        private readonly QcAttributeNameCollection uniqueIdAttributes = new QcAttributeNameCollection();
        private readonly ScopeNodeCollection scope = new ScopeNodeCollection();
        /// <summary>
        /// Filter keys are compared without regard to case, so object types differing only in case
        /// collide.
        /// </summary>
        private readonly SortedDictionary<string, Filter> filters = new SortedDictionary<string, Filter>(StringComparer.OrdinalIgnoreCase);
        private readonly PasswordSynchronizationOptions passSyncOptions = new PasswordSynchronizationOptions();

        public Connection()
        {
        }

        public Connection(Guid id)
            : base(id)
        {
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public string ConnectorId
        {
            get
            {
                return this.connectorId;
            }
            set
            {
                this.connectorId = value;
            }
        }

        public ConnectionParameterCollection ConnectionParameters
        {
            get
            {
                return this.connectionParams;
            }
        }

        public QcAttributeNameCollection UniqueIdAttributes
        {
            get
            {
                return this.uniqueIdAttributes;
            }
        }

        public ScopeNodeCollection Scope
        {
            get
            {
                return this.scope;
            }
        }

        public IDictionary<string, Filter> Filters
        {
            get
            {
                return this.filters;
            }
        }

        public PasswordSynchronizationOptions PasswordSyncOptions
        {
            get
            {
                return this.passSyncOptions;
            }
        }

        /// <summary>
        /// Walks every element to the end of the reader instead of stopping at the closing
        /// connection tag, so the reader must hold only this connection.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string objectType;
                    Filter filter;

                    switch (reader.Name)
                    {
                        case connectionTag:
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                // Throws if the id attribute is not a valid Guid.
                                this.Id = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(nameAttributeName))
                            {
                                this.name = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(connectorIdAttributeName))
                            {
                                this.connectorId = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(descriptionAttributeName))
                            {
                                this.description = reader.ReadContentAsString();
                            }
                            break;
                        case uniqueIdAttributeTag:
                            // Each uniqueIdAttr element adds one name; the wrapping uniqueId
                            // element itself matches no case and is passed over.
                            this.uniqueIdAttributes.Add(reader.ReadString());
                            break;
                        case connectionParamsTag:
                            if (!reader.IsEmptyElement)
                            {
                                // Steps onto the first child; each CreateFromReader call is
                                // expected to leave the reader on the next sibling or the end tag,
                                // which ends the loop.
                                reader.Read();
                                while (reader.IsStartElement())
                                {
                                    this.ConnectionParameters.Add(XmlTools.CreateFromReader<ConnectionParameter>(reader));
                                }
                            }
                            break;
                        case scopeTag:
                            if (!reader.IsEmptyElement)
                            {
                                reader.Read();
                                while (reader.IsStartElement())
                                {
                                    this.Scope.Add(XmlTools.CreateFromReader<ScopeNode>(reader));
                                }
                            }
                            break;
                        case objectTypeFilterTag:
                            if (reader.MoveToAttribute(objectTypeAttributeName))
                            {
                                objectType = reader.ReadContentAsString();
                                // The filter is taken from the first element directly inside
                                // objectTypeFilter; without one the object type is dropped.
                                if (reader.Read() && reader.IsStartElement())
                                {
                                    filter = XmlTools.CreateFromReader<Filter>(reader);
                                    // Add throws on a duplicate object type, including one
                                    // differing only in case.
                                    this.filters.Add(objectType, filter);
                                }
                            }
                            break;
                        case pwdSyncOptionsTag:
                            if (reader.MoveToAttribute(isPwdSyncEnabledAttributeName))
                            {
                                // Throws if the value is not an XML boolean such as true, false, 1
                                // or 0.
                                this.passSyncOptions.IsPasswordSyncEnabled = reader.ReadContentAsBoolean();
                            }
                            if (reader.MoveToAttribute(runScriptAttributeName))
                            {
                                this.passSyncOptions.RunPostSyncScript = reader.ReadContentAsBoolean();
                            }
                            break;
                        case pwdSyncScriptTag:
                            this.passSyncOptions.PostSyncScript = reader.ReadString();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(connectionTag);

            // The "B" format writes the Guid in braces, which the Guid constructor accepts on
            // read.
            writer.WriteAttributeString(idAttributeName, this.Id.ToString("B"));
            writer.WriteAttributeString(nameAttributeName, this.name);
            writer.WriteAttributeString(connectorIdAttributeName, this.connectorId);
            writer.WriteAttributeString(descriptionAttributeName, this.description);

            writer.WriteStartElement(uniqueIdTag);
            foreach (var attrName in uniqueIdAttributes)
            {
                writer.WriteElementString(uniqueIdAttributeTag, attrName);
            }
            writer.WriteEndElement();

            writer.WriteStartElement(connectionParamsTag);
            foreach (var param in this.connectionParams)
            {
                param.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement(scopeTag);
            foreach (var node in this.scope)
            {
                node.WriteXml(writer);
            }
            writer.WriteEndElement();

            // Each filter is wrapped with its object type as an attribute so ReadXml can rebuild
            // the dictionary key.
            writer.WriteStartElement(filtersTag);
            foreach (var filter in filters)
            {
                writer.WriteStartElement(objectTypeFilterTag);
                writer.WriteAttributeString(objectTypeAttributeName, filter.Key);
                filter.Value.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement(pwdSyncOptionsTag);
            writer.WriteAttributeString(isPwdSyncEnabledAttributeName, XmlConvert.ToString(this.passSyncOptions.IsPasswordSyncEnabled));
            writer.WriteAttributeString(runScriptAttributeName, XmlConvert.ToString(this.passSyncOptions.RunPostSyncScript));
            writer.WriteElementString(pwdSyncScriptTag, passSyncOptions.PostSyncScript);
            writer.WriteEndElement();

            writer.WriteEndElement(); /* connection tag */
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
