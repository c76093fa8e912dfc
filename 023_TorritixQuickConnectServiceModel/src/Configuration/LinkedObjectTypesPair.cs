using System;
using System.Xml;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// The object defines and object types pair between two connections
    /// </summary>
    public class LinkedObjectTypesPair : IdentifiedConfigurationObject<LinkedObjectTypesPair>
    {
        /// <summary>
        /// Accessor for object types
        /// </summary>
        public interface IObjectTypeAccessor
        {
            /// <summary>
            /// Object type accessor from a connection id index
            /// </summary>
            string this[Guid connectionId] { get; set; }
        }

        private const string linkedObjectTypesPairTag = "linkedObjectTypesPair";
        private const string mappingRulesTag = "mappingRules";
        private const string sharedMappingSettingsCollectionTag = "sharedMappingSettingsCollection";
        private const string sharedMappingSettingsTag = "sharedMappingSettings";

        private const string linkedConnectionsPairIdAttributeName = "linkedConnectionsPairId";
        private const string idAttributeName = "id";
        private const string connection1AttributeName = "connection1";
        private const string connection2AttributeName = "connection2";
        private const string objectType1AttributeName = "objectType1";
        private const string objectType2AttributeName = "objectType2";


        private readonly IObjectTypeAccessor objectTypeAccessor;
        private readonly MappingRuleCollection mappingRules;
        private readonly SharedMappingSettingsCollection sharedMappingSettingsCollection = new SharedMappingSettingsCollection();
        private Guid linkedConnectionsPairId = Guid.Empty;
        private Guid connection1Id = Guid.Empty;
        private Guid connection2Id = Guid.Empty;
        private string connection1ObjectType = String.Empty;
        private string connection2ObjectType = String.Empty;

        /// <summary>
        /// Constructor in order to have a default constructor for a serialization issue
        /// </summary>
        public LinkedObjectTypesPair()
            : this(Guid.Empty, Guid.Empty)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public LinkedObjectTypesPair(Guid connection1Id, Guid connection2Id)
            : this(Guid.NewGuid(), connection1Id, connection2Id)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">MappingRule's id</param>
        /// <param name="connection1Id">MappingRule's first connection id</param>
        /// <param name="connection2Id">MappingRule's second connection id</param>
        public LinkedObjectTypesPair(Guid id, Guid connection1Id, Guid connection2Id)
            : base( id )
        {
            // The two ids fix which side each object type belongs to; they have no setter, so only
            // ReadXml can change them afterwards.
            this.connection1Id = connection1Id;
            this.connection2Id = connection2Id;
            // The accessor and the rule collection both keep a reference to this instance, so they
            // must be built here, after the connection ids are set.
            this.objectTypeAccessor = new ObjectTypeAccessor(this);
            this.mappingRules = new MappingRuleCollection(this);
        }

        /// <summary>
        /// Create a new mapping rule associated to this object type pair
        /// </summary>
        /// <returns></returns>
        public MappingRule CreateNewMappingRule()
        {
            return new MappingRule(this);
        }

        /// <summary>
        /// Create a new mapping condition that is a part of this pair
        /// </summary>
        /// <returns></returns>
        public MappingCondition CreateNewMappingCondition()
        {
            return new MappingCondition(this);
        }

        /// <summary>
        /// Public accessor for the link pair id
        /// </summary>
        public Guid LinkedConnectionsPairId
        {
            get { return this.linkedConnectionsPairId; }
            internal set { this.linkedConnectionsPairId = value; }
        }


        /// <summary>
        /// Connection 1 id
        /// </summary>
        public Guid Connection1Id
        {
            get
            {
                return this.connection1Id;
            }
        }


        /// <summary>
        /// Connection 2 id
        /// </summary>
        public Guid Connection2Id
        {
            get
            {
                return this.connection2Id;
            }
        }

        /// <summary>
        /// Object type accessor
        /// </summary>
        public IObjectTypeAccessor ObjectType
        {
            get
            {
                return this.objectTypeAccessor;
            }
        }

        /// <summary>
        /// Mapping rule accessor
        /// </summary>
        public MappingRuleCollection MappingRules
        {
            get
            {
                return this.mappingRules;
            }
        }

        /// <summary>
        /// The other pairs this pair shares its mapped objects with.
        /// </summary>
        public SharedMappingSettingsCollection SharedMappingSettingsCollection
        {
            get
            {
                return this.sharedMappingSettingsCollection;
            }
        }

        /// <summary>
        /// Serializing method
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Reads to the end of the reader's input, so it expects to be handed a reader scoped
            // to this pair's subtree.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case linkedObjectTypesPairTag:
                            // Each attribute is optional; a missing one leaves the value from
                            // construction. A present but malformed GUID throws FormatException.
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                Id = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(linkedConnectionsPairIdAttributeName))
                            {
                                this.linkedConnectionsPairId = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(connection1AttributeName))
                            {
                                this.connection1Id = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(connection2AttributeName))
                            {
                                this.connection2Id = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(objectType1AttributeName))
                            {
                                this.connection1ObjectType = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(objectType2AttributeName))
                            {
                                this.connection2ObjectType = reader.ReadContentAsString();
                            }
                            break;
                        case mappingRulesTag:
                            // An empty element such as <mappingRules/> has no children, so reading
                            // into it would consume the next sibling.
                            if (!reader.IsEmptyElement && reader.Read())
                            {
                                // ReadInOuterScope has to leave the reader past each rule,
                                // otherwise this loop would never end.
                                while (reader.IsStartElement())
                                {
                                    MappingRule rule = XmlTools.ReadInOuterScope(
                                            reader,
                                            new MappingRule(this),
                                            (r, mr) => MappingSerializationTools.ReadXml(mr, r));

                                    // Rules read from XML are appended to any rules the collection
                                    // already holds.
                                    this.mappingRules.Add(rule);
                                }
                            }
                            break;
                        case sharedMappingSettingsCollectionTag:
                            break;
                        case sharedMappingSettingsTag:
                            this.sharedMappingSettingsCollection.Add(SharedMappingSettings.ReadXml(reader, this));
                            break;
                        default:
                            // Unknown elements are logged and skipped rather than failing the
                            // whole load.
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Serializing method
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(linkedObjectTypesPairTag);

            // The "B" format writes braces, e.g. {00000000-0000-0000-0000-000000000000}; the Guid
            // string constructor reads that form back.
            writer.WriteAttributeString(idAttributeName, this.Id.ToString("B"));
            writer.WriteAttributeString(linkedConnectionsPairIdAttributeName, this.linkedConnectionsPairId.ToString("B"));
            writer.WriteAttributeString(connection1AttributeName, this.connection1Id.ToString("B"));
            writer.WriteAttributeString(connection2AttributeName, this.connection2Id.ToString("B"));
            writer.WriteAttributeString(objectType1AttributeName, this.connection1ObjectType);
            writer.WriteAttributeString(objectType2AttributeName, this.connection2ObjectType);

            // The mappingRules element is written even with no rules, and ReadXml handles it as an
            // empty element.
            writer.WriteStartElement(mappingRulesTag);
            foreach (MappingRule rule in this.mappingRules)
            {
                MappingSerializationTools.WriteXml(rule, writer);
            }
            writer.WriteEndElement();

            if (this.sharedMappingSettingsCollection.Count > 0)
            {
                writer.WriteStartElement(sharedMappingSettingsCollectionTag);
                foreach (SharedMappingSettings settings in this.sharedMappingSettingsCollection)
                {
                    settings.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();


        #region ObjectTypeAccessor implementation
        class ObjectTypeAccessor: IObjectTypeAccessor
        {
            private readonly LinkedObjectTypesPair parent;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="parent">owner object</param>
            public ObjectTypeAccessor(LinkedObjectTypesPair parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Indexed object type accessor
            /// </summary>
            /// <param name="connectionId">connection id from where to retrieve the object type</param>
            /// <returns></returns>
            public string this[Guid connectionId]
            {
                get
                {
                    // Connection 1 is checked first, so if both ids are equal (for example both
                    // Guid.Empty from the parameterless constructor) connection 1's type is always
                    // the one returned.
                    if (Object.Equals(this.parent.connection1Id, connectionId))
                    {
                        return this.parent.connection1ObjectType;
                    }
                    if (Object.Equals(this.parent.connection2Id, connectionId))
                    {
                        return this.parent.connection2ObjectType;
                    }
                    // An id matching neither connection is an error rather than a null or empty
                    // result.
                    throw new ArgumentOutOfRangeException(nameof(connectionId));
                }

                set
                {
                    // As in the getter, equal connection ids mean only connection 1's type can
                    // ever be set.
                    if (Object.Equals(this.parent.connection1Id, connectionId))
                    {
                        this.parent.connection1ObjectType = value;
                    }
                    else if (Object.Equals(this.parent.connection2Id, connectionId))
                    {
                        this.parent.connection2ObjectType = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(connectionId));
                    }
                }
            }
        }
        #endregion
    }
}
