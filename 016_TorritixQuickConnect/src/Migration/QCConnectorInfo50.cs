/*
 * Holds one connector's description, loaded from a ConnectorInfo XML element and written back as
 * XML, and adds rules that fill in values left unset. ReadXml goes through the elements one at a
 * time and stores each one in a private field or keyed collection. The properties read those
 * fields and work out fallbacks from the sync-engine flag and the containers flag. WriteXml writes
 * only values that were set explicitly or differ from their defaults, so the fallbacks are worked
 * out again after reloading. Custom parameters are read in the CustomConnectorParameter50 shape
 * and turned into ConnectionParameterDefinition objects by renaming their XML text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using System.Collections;
using Torritix.QuickConnect.QcProjects;

namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Its state is filled only by ReadXml, apart from ConnectorPath, which has a setter. Because
    /// many fields have defaults or nullable "unset" states, a new instance and a read instance can
    /// report different values for the same property.
    /// </summary>
    public class QCConnectorInfo50 : System.Xml.Serialization.IXmlSerializable
    {
        #region init
        /// <summary>
        /// ConnectorPack returns this when no pack was read and the connector is not a sync engine
        /// connector. That same condition also makes IsNotLicensed true.
        /// </summary>
        public const string NotSpecifiedConnectorPack = "Other Connectors";
        /// <summary>
        /// ConnectorPack returns this for sync engine connectors that have no explicit pack.
        /// </summary>
        public const string SyncEngineConnectorPack = "Built-in Connectors";

        private string id = string.Empty;
        private string name = string.Empty;
        private string version = string.Empty;
        private string connectorPack = string.Empty;
        private string connectorPackVersion = string.Empty;

        private string implementationDll = string.Empty;
        private string implementationType = string.Empty;

        private string description = string.Empty;
        /// <summary>
        /// Starts as a shared empty array. ReadXml replaces it with the split DefaultAnchor text,
        /// or with the fixed value set in FillConnectorSpecificParameters.
        /// </summary>
        private string[] defaultAnchor = EmptyArray<string>.Instance;
        private bool canChangeAnchor;
        /// <summary>
        /// The nullable flags (names, provision names, move, rename) use null to mean "not stated".
        /// In that case the matching property falls back to another capability, and WriteXml leaves
        /// the element out.
        /// </summary>
        private bool? supportsNames;
        private bool? supportsProvisionNames;
        private bool supportsContainers;
        private bool? supportsMove;
        private bool? supportsRename;
        /// <summary>
        /// Defaults to true, so WriteXml writes SupportsExport only when it is false.
        /// SupportsDeltaImport below follows the same rule.
        /// </summary>
        private bool supportsExport = true;
        private bool supportsDeltaImport = true;
        private bool supportsSyncStatusHandler;
        private bool canBePasswordSyncTarget;
        private bool passwordSyncIsOnByDefault;
        /// <summary>
        /// Keyed by each entry's ObjectType with case-insensitive comparison, so object types that
        /// differ only in letter case share one key.
        /// </summary>
        private readonly DictionaryWithSuperKey<string, PasswordSourceConfigurationEntry> passwordsSourceConfiguration = new DictionaryWithSuperKey<string, PasswordSourceConfigurationEntry>(StringComparer.OrdinalIgnoreCase, String.Empty);
        private readonly DictionaryWithSuperKey<string, PasswordConfigurationEntry> passwordsConfiguration = new DictionaryWithSuperKey<string, PasswordConfigurationEntry>(StringComparer.OrdinalIgnoreCase, String.Empty);
        /// <summary>
        /// A plain Dictionary with a case-insensitive comparer: Add throws ArgumentException when a
        /// second entry has the same ObjectType, ignoring case.
        /// </summary>
        private readonly Dictionary<string, AccountControlConfigurationEntry> accountControlConfiguration = new Dictionary<string, AccountControlConfigurationEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DeprovisionConfigurationEntry> deprovisionConfiguration = new Dictionary<string, DeprovisionConfigurationEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly DictionaryWithSuperKey<string, LicenseConfigurationEntry> licenseConfigurationEntries = new DictionaryWithSuperKey<string, LicenseConfigurationEntry>(StringComparer.OrdinalIgnoreCase, string.Empty);
        private bool supportsConnectionPoints;
        private bool isNotLicensed;

        private bool isSyncEngineConnector;

        /// <summary>
        /// Filled only by the CustomParameters branch of ReadXml, in document order.
        /// </summary>
        private readonly List<ConnectionParameterDefinition> customParameters = new List<ConnectionParameterDefinition>();

        private ConnectorUIConfiguration uiConfiguration;
        private string connectorPath;

        #endregion init

        #region properties
        /// <summary>
        /// The unique identifier for this connector.
        /// </summary>
        public string Id { get { return this.id; } }

        /// <summary>
        /// The description text to show connector in UI.
        /// </summary>
        public string Description { get { return this.description; } }

        public string Name { get { return this.name; } }

        public ConnectorUIConfiguration UIConfiguration
        {
            get { return uiConfiguration; }
        }

        /// <summary>
        /// Returns the explicit version when one was read. If not, a sync engine connector reports
        /// SolutionWideGlobals.ProductVersionWithBuildNumber and any other connector reports an
        /// empty string.
        /// </summary>
        public string Version
        {
            get
            {
                if (!IsVersionExplicitlySpecified)
                {
                    if (!IsSyncEngineConnector)
                        return string.Empty;

                    // For sync engine connectors set the version automatically
                    return SolutionWideGlobals.ProductVersionWithBuildNumber;
                }

                return version;
            }
        }

        /// <summary>
        /// An empty Version element counts as not specified, because ReadString returns an empty
        /// string for it.
        /// </summary>
        public bool IsVersionExplicitlySpecified
        {
            get { return !String.IsNullOrEmpty(version); }
        }

        /// <summary>
        /// Fallback order: the explicit pack, then SyncEngineConnectorPack for sync engine
        /// connectors, then NotSpecifiedConnectorPack.
        /// </summary>
        public string ConnectorPack
        {
            get
            {
                if (!IsConnectorPackExplicitlySpecified)
                {
                    if (!IsSyncEngineConnector)
                        return NotSpecifiedConnectorPack;

                    // For sync engine connectors set the connector pack automatically
                    return SyncEngineConnectorPack;
                }

                return connectorPack;
            }
        }

        public bool IsConnectorPackExplicitlySpecified
        {
            get { return !String.IsNullOrEmpty(connectorPack); }
        }

        public bool IsSyncEngineConnector
        {
            get { return isSyncEngineConnector; }
        }

        /// <summary>
        /// Follows the same fallback as Version: the explicit value, then the product version for
        /// sync engine connectors, then an empty string.
        /// </summary>
        public string ConnectorPackVersion
        {
            get
            {
                if (!IsConnectorPackVersionExplicitlySpecified)
                {
                    if (!IsSyncEngineConnector)
                        return string.Empty;

                    return SolutionWideGlobals.ProductVersionWithBuildNumber;
                }

                return connectorPackVersion;
            }
        }

        public bool IsConnectorPackVersionExplicitlySpecified
        {
            get { return !String.IsNullOrEmpty(connectorPackVersion); }
        }


        public string ImplementationDll { get { return this.implementationDll; } }

        public string ImplementationType { get { return this.implementationType; } }

        /// <summary>
        /// The attributes which represent unique identifiers for each object.
        /// </summary>
        public IList<string> UniqueID { get { return this.defaultAnchor; } }

        public bool CanChangeUniqueID { get { return this.canChangeAnchor; } }

        /// <summary>
        /// Falls back to SupportsContainers when no SupportsNames element was read. For example,
        /// with only SupportsContainers=true read, this returns true.
        /// </summary>
        public bool SupportsNames
        {
            get
            {
                if (supportsNames.HasValue)
                    return supportsNames.Value;

                return supportsContainers;
            }
        }

        /// <summary>
        /// Falls back through SupportsNames, so it can end at SupportsContainers. For example, with
        /// neither names flag read and containers true, this returns true.
        /// </summary>
        public bool SupportsProvisionNames
        {
            get
            {
                if (supportsProvisionNames.HasValue)
                    return supportsProvisionNames.Value;

                return SupportsNames;
            }
        }

        public bool SupportsContainers { get { return this.supportsContainers; } }

        /// <summary>
        /// true to indicate that the connector supports moving objects within its container.
        /// 
        /// The default value is SupportContainers.
        /// </summary>
        public bool SupportsMove
        {
            get
            {
                if (supportsMove.HasValue)
                    return supportsMove.Value;

                return supportsContainers;
            }
        }

        /// <summary>
        /// Falls back to SupportsNames rather than containers, so an explicit SupportsNames=false
        /// makes rename false even when containers are supported.
        /// </summary>
        public bool SupportsRename
        {
            get
            {
                if (supportsRename.HasValue)
                    return supportsRename.Value;

                return SupportsNames;
            }
        }

        /// <summary>
        /// Indicates whether this connector supports export -- that is,
        /// writing changes to the underlying data set represented by this connector. 
        /// If false, this connector is read-only.
        /// </summary>
        public bool SupportsExport { get { return this.supportsExport; } }

        public bool SupportsDeltaImport { get { return this.supportsDeltaImport; } }

        public bool SupportsSyncStatusHandler { get { return this.supportsSyncStatusHandler; } }

        public bool CanBePasswordSyncTarget { get { return this.canBePasswordSyncTarget; } }

        public bool PasswordSyncIsOnByDefault { get { return this.passwordSyncIsOnByDefault; } }

        public IDictionary<string, PasswordSourceConfigurationEntry> PasswordsSourceConfiguration { get { return this.passwordsSourceConfiguration; } }

        public IDictionary<string, PasswordConfigurationEntry> PasswordsConfiguration { get { return passwordsConfiguration; } }

        public IDictionary<string, AccountControlConfigurationEntry> AccountControlConfiguration { get { return this.accountControlConfiguration; } }

        public IDictionary<string, DeprovisionConfigurationEntry> DeprovisionConfiguration { get { return this.deprovisionConfiguration; } }

        public IDictionary<string, LicenseConfigurationEntry> LicenseConfigurationEntries { get { return this.licenseConfigurationEntries; } }

        /// <summary>
        /// Builds a new ObservableCollection copy on every call, so adding to or removing from the
        /// result does not change the stored parameters.
        /// </summary>
        public ObservableCollection<ConnectionParameterDefinition> ConnectionParameterDefinitions
        { get { return new ObservableCollection<ConnectionParameterDefinition>(customParameters); } }

        /// <summary>
        /// WriteXml writes this value, but ReadXml never reads it, so it must be set after loading
        /// if it is needed.
        /// </summary>
        public string ConnectorPath
        {
            get { return connectorPath; }

            set { connectorPath = value; }
        }

        public bool SupportsConnectionPoints { get { return this.supportsConnectionPoints; } }

        /// <summary>
        /// True when IsNotLicensed was read as true, or when the connector is not a sync engine
        /// connector and has no explicit pack. For example, a non-sync-engine connector with no
        /// ConnectorPack element is reported as not licensed.
        /// </summary>
        public bool IsNotLicensed { get { return isNotLicensed || (!IsSyncEngineConnector && !IsConnectorPackExplicitlySpecified); } }

        #endregion properties

        #region IXmlSerializable Members

        /// <summary>
        /// IXmlSerializable implementers are expected to return null here; no schema is provided.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Reads element by element and dispatches on element name; names it does not recognise are
        /// skipped. Values from later elements overwrite earlier ones, and the keyed collections
        /// are added to without being cleared first.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // If no ConnectorInfo element follows, nothing is read and all fields keep their
            // defaults.
            if (reader.ReadToFollowing("ConnectorInfo"))
            {
                // The loop runs until the reader has no more nodes, not until ConnectorInfo
                // closes. Any matching element names later in the input are therefore also applied
                // to this object.
                while (reader.Read())
                {
                    #region Element type

                    // Text, whitespace and end-tag nodes fall through; only start elements are
                    // matched against the known names.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Id")
                        {
                            this.id = reader.ReadString();

                            // Runs right after Id is read. A DefaultAnchor element later in the
                            // document therefore replaces the anchor set here, while one that came
                            // earlier is overwritten by it.
                            FillConnectorSpecificParameters();
                        }
                        else if (reader.Name == "Name")
                        {
                            this.name = reader.ReadString();
                        }
                        else if (reader.Name == "Version")
                        {
                            this.version = reader.ReadString();
                        }
                        else if (reader.Name == "ConnectorPack")
                        {
                            this.connectorPack = reader.ReadString();
                        }
                        else if (reader.Name == "ConnectorPackVersion")
                        {
                            this.connectorPackVersion = reader.ReadString();
                        }
                        else if (reader.Name == "ImplementationDll")
                        {
                            this.implementationDll = reader.ReadString();
                        }
                        else if (reader.Name == "ImplementationType")
                        {
                            this.implementationType = reader.ReadString();
                        }

                        else if (reader.Name == "Description")
                        {
                            this.description = reader.ReadString();
                        }
                        else if (reader.Name == "CanChangeAnchor")
                        {
                            // bool.Parse accepts "True" or "False" in any case, with surrounding
                            // whitespace. Any other text, including an empty element, throws
                            // FormatException and ends the read.
                            this.canChangeAnchor = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsNames")
                        {
                            // Assigning a value, even false, marks the flag as stated, which turns
                            // off the fallback in SupportsNames.
                            this.supportsNames = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsProvisionNames")
                        {
                            this.supportsProvisionNames = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsContainers")
                        {
                            this.supportsContainers = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsMove")
                        {
                            this.supportsMove = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsRename")
                        {
                            this.supportsRename = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsExport")
                        {
                            this.supportsExport = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsDeltaImport")
                        {
                            this.supportsDeltaImport = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsSyncStatusHandler")
                        {
                            this.supportsSyncStatusHandler = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "CanBePasswordSyncTarget")
                        {
                            this.canBePasswordSyncTarget = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "PasswordSyncIsOnByDefault")
                        {
                            this.passwordSyncIsOnByDefault = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "SupportsConnectionPoints")
                        {
                            this.supportsConnectionPoints = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "IsNotLicensed")
                        {
                            this.isNotLicensed = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "IsSyncEngineConnector")
                        {
                            this.isSyncEngineConnector = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "DefaultAnchor")
                        {
                            var anchorValue = reader.ReadString();
                            // Splits on ';' and drops empty parts, so "A;;B;" becomes two anchors,
                            // A and B, and an empty element gives an empty array.
                            this.defaultAnchor = anchorValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else if (reader.Name == "PasswordsSourceConfiguration")
                        {
                            // If the container has no entry child, nothing is added and reading
                            // continues with the outer loop.
                            if (reader.ReadToDescendant("PasswordSourceConfigurationEntry"))
                            {
                                // Each pass relies on CreateFromReader moving the reader past the
                                // entry it consumed. The loop stops at the first node that is not
                                // another entry start tag.
                                while (reader.IsStartElement("PasswordSourceConfigurationEntry"))
                                {
                                    var objectDefinitionEntry = XmlTools.CreateFromReader<PasswordSourceConfigurationEntry>(reader);

                                    // Adds through the public property, which returns the same
                                    // dictionary as the field used by the other branches.
                                    this.PasswordsSourceConfiguration.Add(objectDefinitionEntry.ObjectType, objectDefinitionEntry);
                                }
                            }
                        }
                        else if (reader.Name == "PasswordsConfiguration")
                        {
                            if (reader.ReadToDescendant("PasswordConfigurationEntry"))
                            {
                                while (reader.IsStartElement("PasswordConfigurationEntry"))
                                {
                                    var objectDefinitionEntry = XmlTools.CreateFromReader<PasswordConfigurationEntry>(reader);

                                    this.passwordsConfiguration.Add(objectDefinitionEntry.ObjectType, objectDefinitionEntry);
                                }
                            }
                        }
                        else if (reader.Name == "AccountControlConfiguration")
                        {
                            if (reader.ReadToDescendant("AccountControlConfigurationEntry"))
                            {
                                while (reader.IsStartElement("AccountControlConfigurationEntry"))
                                {
                                    var objectDefinitionEntry = XmlTools.CreateFromReader<AccountControlConfigurationEntry>(reader);

                                    // Two entries whose ObjectType matches, ignoring case, make
                                    // Add throw ArgumentException and abort the read.
                                    this.accountControlConfiguration.Add(objectDefinitionEntry.ObjectType, objectDefinitionEntry);
                                }
                            }
                        }
                        else if (reader.Name == "DeprovisionConfiguration")
                        {
                            if (reader.ReadToDescendant("DeprovisionConfigurationEntry"))
                            {
                                while (reader.IsStartElement("DeprovisionConfigurationEntry"))
                                {
                                    var objectDefinitionEntry = XmlTools.CreateFromReader<DeprovisionConfigurationEntry>(reader);

                                    this.deprovisionConfiguration.Add(objectDefinitionEntry.ObjectType, objectDefinitionEntry);
                                }
                            }
                        }
                        else if (reader.Name == "LicenseConfiguration")
                        {
                            if (reader.ReadToDescendant("LicenseConfigurationEntry"))
                            {
                                while (reader.IsStartElement("LicenseConfigurationEntry"))
                                {
                                    var licenseConfigurationEntry = XmlTools.CreateFromReader<LicenseConfigurationEntry>(reader);

                                    this.licenseConfigurationEntries.Add(licenseConfigurationEntry.ObjectType, licenseConfigurationEntry);
                                }
                            }
                        }
                        else if (reader.Name == "CustomParameters")
                        {
                            // This if has no braces; its body is the whole while loop that
                            // follows.
                            if (reader.ReadToDescendant("CustomParameter"))
                                while (reader.IsStartElement("CustomParameter"))
                                {
                                    var customConnectorParameter = XmlTools.CreateFromReader<CustomConnectorParameter50>(reader);

                                    // Converts the legacy parameter shape by serializing it and
                                    // renaming the text. Replace works on the whole XML string, so
                                    // the substring is also renamed inside any name, description
                                    // or default value that contains it.
                                    var parameterXmlString = XmlTools.GetXmlRepresentation(customConnectorParameter).Replace("CustomParameter", "ConnectionParameterDefinition");
                                    // The renamed XML must match what
                                    // ConnectionParameterDefinition expects; any element it does
                                    // not understand is left to its own reader.
                                    var definition = XmlTools.CreateFromXmlString<ConnectionParameterDefinition>(parameterXmlString);

                                    this.customParameters.Add(definition);
                                }
                        }
                    }

                    #endregion Element type
                }
            }
        }

        /// <summary>
        /// Adds anchor values tied to a particular Id. It must run after id is assigned, because it
        /// reads the Id property.
        /// </summary>
        private void FillConnectorSpecificParameters()
        {
            // string.Equals here is an ordinal, case-sensitive comparison, so only the exact text
            // PSConnector matches.
            if (Id.Equals("PSConnector"))
            {
                defaultAnchor = new string[] { "ObjectID" };
            }
        }

        /// <summary>
        /// Writes the required identity elements unconditionally and everything else only when it
        /// is set or differs from its default. Reading the output back therefore rebuilds the same
        /// property values through the fallbacks.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ConnectorInfo");

            writer.WriteElementString("Id", this.id);
            writer.WriteElementString("Name", this.name);
            // ConnectorPath is written here even though ReadXml has no branch for it.
            writer.WriteElementString("ConnectorPath", this.connectorPath);

            // Fallback values for version, pack and pack version are not written, so they are
            // worked out again from IsSyncEngineConnector when the output is read.
            if (IsVersionExplicitlySpecified)
                writer.WriteElementString("Version", this.version);

            if (IsConnectorPackExplicitlySpecified)
                writer.WriteElementString("ConnectorPack", this.connectorPack);

            if (IsConnectorPackVersionExplicitlySpecified)
                writer.WriteElementString("ConnectorPackVersion", this.connectorPackVersion);

            writer.WriteElementString("ImplementationDll", this.implementationDll);
            writer.WriteElementString("ImplementationType", this.implementationType);

            if (!string.IsNullOrEmpty(this.description))
                writer.WriteElementString("Description", this.description);

            // Written under the name UniqueID with ';' between values, while ReadXml reads the
            // name DefaultAnchor. CanChangeUniqueID below is likewise read as CanChangeAnchor.
            if (defaultAnchor.Length != 0)
                writer.WriteElementString("UniqueID", string.Join(";", defaultAnchor));

            if (canChangeAnchor)
                writer.WriteElementString("CanChangeUniqueID", canChangeAnchor.ToString());

            // Only stated nullable flags are written, so an unset flag keeps its fallback
            // behaviour after a round trip.
            if (this.supportsNames.HasValue)
                writer.WriteElementString("SupportsNames", this.supportsNames.Value.ToString());

            if (this.supportsProvisionNames.HasValue)
                writer.WriteElementString("SupportsProvisionNames", this.supportsProvisionNames.Value.ToString());

            if (this.supportsContainers)
                writer.WriteElementString("SupportsContainers", this.supportsContainers.ToString());

            if (this.supportsMove.HasValue)
                writer.WriteElementString("SupportsMove", this.supportsMove.Value.ToString());

            if (this.supportsRename.HasValue)
                writer.WriteElementString("SupportsRename", this.supportsRename.Value.ToString());

            // This flag is also written only when true, because false is its field default.
            if (isSyncEngineConnector)
                writer.WriteElementString("IsSyncEngineConnector", isSyncEngineConnector.ToString());

            if (this.supportsConnectionPoints)
                writer.WriteElementString("SupportsConnectionPoints", this.supportsConnectionPoints.ToString());

            if (isNotLicensed)
                writer.WriteElementString("IsNotLicensed", this.isNotLicensed.ToString());

            // Inverse of the other booleans: written only when false, because the field starts as
            // true.
            if (!this.supportsExport)
                writer.WriteElementString("SupportsExport", this.supportsExport.ToString());

            if (!this.supportsDeltaImport)
                writer.WriteElementString("SupportsDeltaImport", this.supportsDeltaImport.ToString());

            if (this.supportsSyncStatusHandler)
                writer.WriteElementString("SupportsSyncStatusHandler", this.supportsSyncStatusHandler.ToString());

            if (this.canBePasswordSyncTarget)
                writer.WriteElementString("CanBePasswordSyncTarget", this.canBePasswordSyncTarget.ToString());

            if (this.passwordSyncIsOnByDefault)
                writer.WriteElementString("PasswordSyncIsOnByDefault", this.passwordSyncIsOnByDefault.ToString());

            // Wraps the configuration in a UI element only when one is present.
            if (this.uiConfiguration != null)
            {
                writer.WriteStartElement("UI");
                uiConfiguration.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Each keyed collection is written only when it has entries, with its entries in the
            // dictionary's enumeration order under the container name that ReadXml expects.
            if (this.PasswordsSourceConfiguration.Count != 0)
            {
                writer.WriteStartElement("PasswordsSourceConfiguration");
                foreach (PasswordSourceConfigurationEntry entry in this.PasswordsSourceConfiguration.Values)
                {
                    entry.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (this.PasswordsConfiguration.Count != 0)
            {
                writer.WriteStartElement("PasswordsConfiguration");
                foreach (var entry in this.PasswordsConfiguration.Values)
                {
                    entry.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (this.accountControlConfiguration.Count != 0)
            {
                writer.WriteStartElement("AccountControlConfiguration");
                foreach (AccountControlConfigurationEntry entry in this.accountControlConfiguration.Values)
                {
                    entry.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (this.deprovisionConfiguration.Count != 0)
            {
                writer.WriteStartElement("DeprovisionConfiguration");
                foreach (DeprovisionConfigurationEntry entry in this.deprovisionConfiguration.Values)
                {
                    entry.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (this.licenseConfigurationEntries.Count != 0)
            {
                writer.WriteStartElement("LicenseConfiguration");
                foreach (LicenseConfigurationEntry entry in this.licenseConfigurationEntries.Values)
                {
                    entry.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            // Parameters are written under ConnectionParameterDefinitions, while ReadXml reads
            // them from CustomParameters, so this output does not feed back into that branch.
            if (this.customParameters.Count != 0)
            {
                writer.WriteStartElement("ConnectionParameterDefinitions");
                foreach (ConnectionParameterDefinition parameter in customParameters)
                {
                    parameter.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            // Closes the ConnectorInfo element opened at the start; every conditional block above
            // opens and closes its own element.
            writer.WriteEndElement();
        }

        #endregion IXmlSerializable Members
    }

    /// <summary>
    /// Holds one parameter in the CustomParameter shape that ReadXml reads. Only its XML text is
    /// used, after it is renamed into a ConnectionParameterDefinition.
    /// </summary>
    public class CustomConnectorParameter50 : System.Xml.Serialization.IXmlSerializable
    {
        private string name = string.Empty;
        private string description = string.Empty;
        private string defaultValue = string.Empty;
        private bool isEncrypted;
        /// <summary>
        /// IsEncrypted and Required both default to false when their elements are missing.
        /// </summary>
        private bool required = false;

        public string Name { get { return this.name; } }

        public string Description { get { return this.description; } }

        public string DefaultValue { get { return this.defaultValue; } }

        public bool IsEncrypted { get { return this.isEncrypted; } }

        public bool Required { get { return this.required; } }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Like the reader above, it moves to CustomParameter and then reads until the reader has
        /// no more nodes, so later matching names overwrite earlier values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.ReadToFollowing("CustomParameter"))
            {
                while (reader.Read())
                {
                    #region Element type

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Name")
                        {
                            this.name = reader.ReadString();
                        }
                        else if (reader.Name == "Description")
                        {
                            this.description = reader.ReadString();
                        }
                        else if (reader.Name == "DefaultValue")
                        {
                            this.defaultValue = reader.ReadString();
                        }
                        else if (reader.Name == "IsEncrypted")
                        {
                            // A value that is not True or False throws FormatException.
                            this.isEncrypted = bool.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "Required")
                        {
                            this.required = bool.Parse(reader.ReadString());
                        }
                    }

                    #endregion Element type
                }
            }
        }

        /// <summary>
        /// Writes all five elements every time, defaults included. The ConnectorInfo reader relies
        /// on this root name before renaming it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("CustomParameter");

            writer.WriteElementString("Name", this.name);
            writer.WriteElementString("Description", this.description);
            writer.WriteElementString("DefaultValue", this.defaultValue);
            writer.WriteElementString("IsEncrypted", this.isEncrypted.ToString());
            writer.WriteElementString("Required", this.required.ToString());

            writer.WriteEndElement();
        }
    }
}
