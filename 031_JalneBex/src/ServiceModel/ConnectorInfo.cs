/*
 * Holds the descriptive metadata and capability flags of one connector and converts them to and
 * from a ConnectorInfo XML element. ReadXml fills the private fields from child elements by name.
 * The public properties then derive effective values, falling back to sync-engine or
 * container-based defaults when a field was left empty or unset. WriteXml emits only values that
 * differ from those defaults, so an unset field reads back unset and the fallbacks keep applying
 * after a round trip. The dictionaries and the custom-parameter list are added to entry by entry
 * and never cleared, so reading into an already filled instance adds to what it holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalneBex.Common;
using JalneBex.Common.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace JalneBex.ServiceModel
{
	[Serializable]
	public class ConnectorInfo : IXmlSerializable
	{
		/// <summary>
		/// Pack name that ConnectorPack reports for a connector that names no pack and is not a
		/// sync engine connector; the same condition makes IsNotLicensed true.
		/// </summary>
		public const string NotSpecifiedConnectorPack = "Other Connectors";
		/// <summary>
		/// Pack name reported for a sync engine connector that names no pack of its own.
		/// </summary>
		public const string SyncEngineConnectorPack = "Built-in Connectors";

		/// <summary>
		/// An empty string is the "not given" state: the IsXxxExplicitlySpecified checks and
		/// WriteXml treat an empty value as absent, and an empty XML element reads back as empty,
		/// so it also leaves the fallback in force.
		/// </summary>
		string id = String.Empty, type = String.Empty, name = String.Empty, version = String.Empty, connectorPack = String.Empty, connectorPackVersion = String.Empty, 
		       implementationDll = String.Empty, implementationType = String.Empty, description = String.Empty;
		/// <summary>
		/// Starts non-null and empty, so WriteXml can test Length without a null check; ReadXml
		/// replaces the array rather than changing it.
		/// </summary>
		string[] defaultAnchor = EmptyArray<String>.Instance;

		/// <summary>
		/// These starting values are what WriteXml compares against: supportsExport and
		/// supportsDeltaImport start true, and every other flag here starts false.
		/// </summary>
		bool canChangeAnchor = false, supportsContainers = false, supportsExport = true, supportsDeltaImport = true, supportsSyncStatusHandler = false,
		     canBePasswordSyncTarget = false, passwordSyncIsOnByDefault = false, supportsConnectionPoints = false, isNotLicensed = false, isSyncEngineConnector = false;
		/// <summary>
		/// Null means the XML did not give the flag, and the matching property then derives it from
		/// supportsContainers or SupportsNames.
		/// </summary>
		bool? supportsNames = null, supportsProvisionNames = null, supportsMove = null, supportsRename = null;

		/// <summary>
		/// Keyed by each entry's ObjectType, compared ignoring case; the license dictionary below
		/// is built with the same comparer and String.Empty argument.
		/// </summary>
		readonly DictionaryWithSuperKey<string, PasswordSourceConfigurationEntry> passwordsSourceConfiguration = new DictionaryWithSuperKey<string, PasswordSourceConfigurationEntry>(StringComparer.OrdinalIgnoreCase, String.Empty);
		readonly DictionaryWithSuperKey<string, PasswordConfigurationEntry> passwordsConfiguration = new DictionaryWithSuperKey<string, PasswordConfigurationEntry>(StringComparer.OrdinalIgnoreCase, String.Empty);
		/// <summary>
		/// Plain dictionaries: ReadXml fills them with Add, so two entries whose ObjectType is
		/// equal ignoring case throw ArgumentException, and a null ObjectType throws
		/// ArgumentNullException.
		/// </summary>
		readonly Dictionary<string, AccountControlConfigurationEntry> accountControlConfiguration = new Dictionary<string, AccountControlConfigurationEntry>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, DeprovisionConfigurationEntry> deprovisionConfiguration = new Dictionary<string, DeprovisionConfigurationEntry>(StringComparer.OrdinalIgnoreCase);
		readonly DictionaryWithSuperKey<string, LicenseConfigurationEntry> licenseConfigurationEntries = new DictionaryWithSuperKey<string, LicenseConfigurationEntry>(StringComparer.OrdinalIgnoreCase, String.Empty);
		
		readonly List<CustomConnectorParameter> customParameters = new List<CustomConnectorParameter>();

		public string Id { get { return id; } }
		public string Type { get { return type; } }
		public string Description { get { return description; } }
		public string Name { get { return name; } }
		/// <summary>
		/// Example: with version empty and isSyncEngineConnector true, the result is the product
		/// version with build number; an empty version on any other connector gives an empty
		/// string; a version read from XML always wins.
		/// </summary>
		public string Version { get { return IsVersionExplicitlySpecified ? version : (IsSyncEngineConnector ? SolutionWideGlobals.ProductVersionWithBuildNumber : String.Empty); } }
		public bool IsVersionExplicitlySpecified { get { return !String.IsNullOrEmpty(version); } }
		/// <summary>
		/// Example: with no ConnectorPack element and isSyncEngineConnector false, the result is
		/// "Other Connectors"; the same connector marked as a sync engine connector gets "Built-in
		/// Connectors".
		/// </summary>
		public string ConnectorPack { get { return IsConnectorPackExplicitlySpecified ? connectorPack : (IsSyncEngineConnector ? SyncEngineConnectorPack : NotSpecifiedConnectorPack); } }
		public bool IsConnectorPackExplicitlySpecified { get { return !String.IsNullOrEmpty(connectorPack); } }
		public bool IsSyncEngineConnector { get { return isSyncEngineConnector; } }
		public string ConnectorPackVersion { get { return IsConnectorPackVersionExplicitlySpecified? connectorPackVersion : (IsSyncEngineConnector ? SolutionWideGlobals.ProductVersionWithBuildNumber : String.Empty);  } }
		public bool IsConnectorPackVersionExplicitlySpecified { get { return !String.IsNullOrEmpty(connectorPackVersion); } }
		public string ImplementationDll { get { return implementationDll; } }
		public string ImplementationType { get { return implementationType; } }
		/// <summary>
		/// Returns the array itself as an IList: items can be replaced in place and the change
		/// reaches WriteXml, but Add and Remove throw NotSupportedException because an array has a
		/// fixed size.
		/// </summary>
		public IList<string> DefaultAnchor { get { return defaultAnchor; } }
		public bool CanChangeAnchor { get { return canChangeAnchor; } }
		/// <summary>
		/// With nothing explicit and supportsContainers true, SupportsNames is true, and through it
		/// SupportsProvisionNames and SupportsRename are true. SupportsMove reads
		/// supportsContainers directly, so an explicit SupportsNames of false turns off rename and
		/// provision names but not move.
		/// </summary>
		public bool SupportsNames { get { return supportsNames.HasValue? supportsNames.Value : supportsContainers ; } }
		public bool SupportsProvisionNames { get { return supportsProvisionNames.HasValue ? supportsProvisionNames.Value : SupportsNames; } }
		public bool SupportsContainers { get { return supportsContainers; } }
		public bool SupportsMove { get { return supportsMove.HasValue ? supportsMove.Value : supportsContainers; } }
		public bool SupportsRename { get { return supportsRename.HasValue ? supportsRename.Value : SupportsNames; } }
		public bool SupportsExport { get { return supportsExport; } }
		public bool SupportsDeltaImport { get { return supportsDeltaImport; } }
		public bool SupportsSyncStatusHandler { get { return supportsSyncStatusHandler; } }
		public bool CanBePasswordSyncTarget { get { return canBePasswordSyncTarget; } }
		public bool PasswordSyncIsOnByDefault { get { return passwordSyncIsOnByDefault; } }
		/// <summary>
		/// These return the live dictionaries, so a caller's changes are exactly what WriteXml
		/// later writes.
		/// </summary>
		public IDictionary<string, PasswordSourceConfigurationEntry> PasswordsSourceConfiguration { get { return passwordsSourceConfiguration; } }
		public IDictionary<string, PasswordConfigurationEntry> PasswordsConfiguration { get { return passwordsConfiguration; } }
		public IDictionary<string, AccountControlConfigurationEntry> AccountControlConfiguration { get { return accountControlConfiguration; } }
		public IDictionary<string, DeprovisionConfigurationEntry> DeprovisionConfiguration { get { return deprovisionConfiguration; } }

		public IDictionary<string, LicenseConfigurationEntry> LicenseConfigurationEntries { get { return licenseConfigurationEntries; } }
		/// <summary>
		/// Builds a new ObservableCollection copied from the list on every call: adding to or
		/// removing from the result leaves customParameters unchanged, and two calls give two
		/// separate collections.
		/// </summary>
		public ObservableCollection<CustomConnectorParameter> CustomParameters { get { return new ObservableCollection<CustomConnectorParameter>(customParameters); } }

		/// <summary>
		/// Neither ReadXml nor WriteXml touches this field, so it does not survive an XML round
		/// trip and has to be assigned again after reading.
		/// </summary>
		string connectorPath;
		public string ConnectorPath { get { return connectorPath; } set { connectorPath = value; } }

		public bool SupportsConnectionPoints { get { return supportsConnectionPoints;} }
		/// <summary>
		/// Example: isNotLicensed false, isSyncEngineConnector false and no ConnectorPack element
		/// gives true; naming any pack, or being a sync engine connector, leaves only the stored
		/// flag to decide.
		/// </summary>
		public bool IsNotLicensed { get { return isNotLicensed || (!IsSyncEngineConnector && !IsConnectorPackExplicitlySpecified); } }
		
		#region IXmlSerializable Members

		/// <summary>
		/// No schema is supplied; null is the value IXmlSerializable expects here.
		/// </summary>
		public XmlSchema GetSchema() { return null; }

		public void ReadXml(XmlReader reader)
		{
			// If no ConnectorInfo element follows, nothing is read and every field keeps its
			// starting value.
			if (reader.ReadToFollowing("ConnectorInfo"))
			{
				// Read steps into every element in turn, including the children of names not
				// listed below, so a nested element with a listed name is read as the connector's
				// own; the loop ends when the reader runs out of nodes, not at the ConnectorInfo
				// end tag.
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						// Names are compared case-sensitively. Flags go through Boolean.Parse,
						// which accepts True or False in any case with surrounding white space and
						// throws FormatException for anything else, an empty element included. A
						// flag element present in the XML gives a nullable flag a value, so its
						// fallback stops applying.
						if (reader.Name == "Id")
							id = reader.ReadString();
						else if (reader.Name == "Type")
							type = reader.ReadString();
						else if (reader.Name == "Name")
							name = reader.ReadString();
						else if (reader.Name == "Version")
							version = reader.ReadString();
						else if (reader.Name == "ConnectorPack")
							connectorPack = reader.ReadString();
						else if (reader.Name == "ConnectorPackVersion")
							connectorPackVersion = reader.ReadString();
						else if (reader.Name == "UIConfiguration")
						{
							// the console's page settings, which the current model writes among the
							// connector's own: passed over, so that their ImplementationDll and
							// ImplementationType do not overwrite the connector's
							using (XmlReader uiReader = reader.ReadSubtree())
								while (uiReader.Read()) { }
						}
						else if (reader.Name == "ImplementationDll")
							implementationDll = reader.ReadString();
						else if (reader.Name == "ImplementationType")
							implementationType = reader.ReadString();
						else if (reader.Name == "Description")
							description = reader.ReadString();
						else if (reader.Name == "CanChangeAnchor")
							canChangeAnchor = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsNames")
							supportsNames = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsProvisionNames")
							supportsProvisionNames = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsContainers")
							supportsContainers = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsMove")
							supportsMove = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsRename")
							supportsRename = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsExport")
							supportsExport = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsDeltaImport")
							supportsDeltaImport = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsSyncStatusHandler")
							supportsSyncStatusHandler = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "CanBePasswordSyncTarget")
							canBePasswordSyncTarget = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "PasswordSyncIsOnByDefault")
							passwordSyncIsOnByDefault = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "SupportsConnectionPoints")
							supportsConnectionPoints = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "IsNotLicensed")
							isNotLicensed = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "IsSyncEngineConnector")
							isSyncEngineConnector = Boolean.Parse(reader.ReadString());
						else if (reader.Name == "DefaultAnchor")
						{
							String anchors = reader.ReadString();
							// Empty pieces are dropped: "a;;b;" gives two anchors, a and b, and an
							// empty element gives an empty array, which WriteXml then omits.
							defaultAnchor = anchors.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries);
						}
						else if (reader.Name == "PasswordsSourceConfiguration")
						{
							// ReadToDescendant moves onto the first entry; when the container
							// holds none it returns false and the loop is skipped.
							if (reader.ReadToDescendant("PasswordSourceConfigurationEntry"))
							{
								// The loop ends only when the reader is no longer on such an
								// entry, so CreateFromReader has to move the reader past each
								// entry it reads; IsStartElement also steps over white space and
								// comments between entries.
								while (reader.IsStartElement("PasswordSourceConfigurationEntry"))
								{
									PasswordSourceConfigurationEntry entry = XmlTools.CreateFromReader<PasswordSourceConfigurationEntry>(reader);
									// Goes through the property, which returns the same dictionary
									// as the field used in the other branches.
									PasswordsSourceConfiguration.Add(entry.ObjectType, entry);
								}
							}
						}
						else if (reader.Name == "PasswordsConfiguration")
						{
							if (reader.ReadToDescendant("PasswordConfigurationEntry"))
							{
								while (reader.IsStartElement("PasswordConfigurationEntry"))
								{
									PasswordConfigurationEntry entry = XmlTools.CreateFromReader<PasswordConfigurationEntry>(reader);
									passwordsConfiguration.Add(entry.ObjectType, entry);
								}
							}
						}
						else if (reader.Name == "AccountControlConfiguration")
						{
							if (reader.ReadToDescendant("AccountControlConfigurationEntry"))
							{
								while (reader.IsStartElement("AccountControlConfigurationEntry"))
								{
									AccountControlConfigurationEntry entry = XmlTools.CreateFromReader<AccountControlConfigurationEntry>(reader);
									accountControlConfiguration.Add(entry.ObjectType, entry);
								}
							}
						}
						else if (reader.Name == "DeprovisionConfiguration")
						{
							if (reader.ReadToDescendant("DeprovisionConfigurationEntry"))
							{
								while (reader.IsStartElement("DeprovisionConfigurationEntry"))
								{
									DeprovisionConfigurationEntry entry = XmlTools.CreateFromReader<DeprovisionConfigurationEntry>(reader);
									deprovisionConfiguration.Add(entry.ObjectType, entry);
								}
							}
						}
						else if (reader.Name == "LicenseConfiguration")
						{
							if (reader.ReadToDescendant("LicenseConfigurationEntry"))
							{
								while (reader.IsStartElement("LicenseConfigurationEntry"))
								{
									LicenseConfigurationEntry entry = XmlTools.CreateFromReader<LicenseConfigurationEntry>(reader);
									// The element name LicenseConfiguration differs from the
									// property name LicenseConfigurationEntries; WriteXml writes
									// the same element name that is read here.
									licenseConfigurationEntries.Add(entry.ObjectType, entry);
								}
							}
						}
						else if (reader.Name == "CustomParameters")
						{
							if (reader.ReadToDescendant("CustomParameter"))
							{
								while (reader.IsStartElement("CustomParameter"))
								{
									// Parameters keep their XML order in the list, and WriteXml
									// writes them back in that order.
									customParameters.Add(XmlTools.CreateFromReader<CustomConnectorParameter>(reader));
								}
							}
						}
					}
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Writes its own ConnectorInfo element around the fields; this is the element ReadXml
			// looks for with ReadToFollowing.
			writer.WriteStartElement("ConnectorInfo");
			
				// Id, Type, Name, ImplementationDll and ImplementationType are written even when
				// empty. The optional strings are written only when non-empty, matching the
				// empty-means-absent rule of the properties.
				writer.WriteElementString("Id", id);
				writer.WriteElementString("Type", type);
				writer.WriteElementString("Name", name);
				// Writes the stored field, not the Version property, so a sync engine connector's
				// derived product version is never stored and is derived again after reading.
				if (IsVersionExplicitlySpecified)
				{
					writer.WriteElementString("Version", version);
				}
				if (IsConnectorPackExplicitlySpecified)
				{
					writer.WriteElementString("ConnectorPack", connectorPack);
				}
				if (IsConnectorPackVersionExplicitlySpecified)
				{
					writer.WriteElementString("ConnectorPackVersion", connectorPackVersion); 
				}
				writer.WriteElementString("ImplementationDll", implementationDll);
				writer.WriteElementString("ImplementationType", implementationType);
				if (!String.IsNullOrEmpty(description))
				{
					writer.WriteElementString("Description", description);
				}

				// Example: anchors a and b are joined as "a;b", which ReadXml splits back into the
				// same two entries.
				if (defaultAnchor.Length > 0)
				{
					writer.WriteElementString("DefaultAnchor", String.Join(";", defaultAnchor));
				}
				if (canChangeAnchor)
				{
					writer.WriteElementString("CanChangeAnchor", canChangeAnchor.ToString());
				}
				// Nullable flags are written whenever they hold a value, even false, so an
				// explicit setting stays apart from an unset one; bool's ToString gives True or
				// False, which Boolean.Parse reads back.
				if (supportsNames != null)
				{
					writer.WriteElementString("SupportsNames", supportsNames.Value.ToString());
				}
				if (supportsProvisionNames != null)
				{
					writer.WriteElementString("SupportsProvisionNames", supportsProvisionNames.Value.ToString());
				}
				if (supportsContainers)
				{
					writer.WriteElementString("SupportsContainers", supportsContainers.ToString());
				}
				if (supportsMove != null)
				{
					writer.WriteElementString("SupportsMove", supportsMove.Value.ToString());
				}
				if (supportsRename != null)
				{
					writer.WriteElementString("SupportsRename", supportsRename.Value.ToString());
				}
				if (isSyncEngineConnector)
				{
					writer.WriteElementString("IsSyncEngineConnector", isSyncEngineConnector.ToString());
				}
				if (supportsConnectionPoints)
				{
					writer.WriteElementString("SupportsConnectionPoints", supportsConnectionPoints.ToString());
				}
				if (isNotLicensed)
				{
					writer.WriteElementString("IsNotLicensed", isNotLicensed.ToString());
				}
				// Written only when false, because ReadXml starts this flag at true and a missing
				// element therefore reads back as true.
				if (!supportsExport)
				{
					writer.WriteElementString("SupportsExport", supportsExport.ToString());
				}
				if (!supportsDeltaImport)
				{
					writer.WriteElementString("SupportsDeltaImport", supportsDeltaImport.ToString());
				}
				if (supportsSyncStatusHandler)
				{
					writer.WriteElementString("SupportsSyncStatusHandler", supportsSyncStatusHandler.ToString());
				}
				if (canBePasswordSyncTarget)
				{
					writer.WriteElementString("CanBePasswordSyncTarget", canBePasswordSyncTarget.ToString());
				}
				if (passwordSyncIsOnByDefault)
				{
					writer.WriteElementString("PasswordSyncIsOnByDefault", passwordSyncIsOnByDefault.ToString());
				}
				// Each container is written only when it has entries, so ReadXml sees either no
				// container or one whose first child is an entry; each entry writes its own
				// element.
				if (PasswordsSourceConfiguration.Count > 0)
				{
                    writer.WriteStartElement("PasswordsSourceConfiguration");
					foreach (PasswordSourceConfigurationEntry ce in PasswordsSourceConfiguration.Values)
					{
						ce.WriteXml(writer);
					}		
					writer.WriteEndElement();
				}
				if (PasswordsConfiguration.Count > 0)
				{
                    writer.WriteStartElement("PasswordsConfiguration");
					foreach (PasswordConfigurationEntry ce in PasswordsConfiguration.Values)
					{
						ce.WriteXml(writer);
					}		
					writer.WriteEndElement();
				}
				if (accountControlConfiguration.Count > 0)
				{
					writer.WriteStartElement("AccountControlConfiguration");
					foreach (AccountControlConfigurationEntry ce in accountControlConfiguration.Values)
					{
						ce.WriteXml(writer);
					}		
					writer.WriteEndElement();
				}
				if (deprovisionConfiguration.Count > 0)
				{
					writer.WriteStartElement("DeprovisionConfiguration");
					foreach (DeprovisionConfigurationEntry ce in deprovisionConfiguration.Values)
					{
						ce.WriteXml(writer);
					}		
					writer.WriteEndElement();
				}
				if (licenseConfigurationEntries.Count > 0)
				{
					writer.WriteStartElement("LicenseConfiguration");
					foreach (LicenseConfigurationEntry ce in licenseConfigurationEntries.Values)
					{
						ce.WriteXml(writer);
					}		
					writer.WriteEndElement();
				}
				if (customParameters.Count > 0)
				{
					writer.WriteStartElement("CustomParameters");
					foreach (CustomConnectorParameter cp in customParameters)
					{
						cp.WriteXml(writer);
					}		
					writer.WriteEndElement();
				}
			// Closes the ConnectorInfo element opened at the start; each element opened in between
			// is closed within its own block.
			writer.WriteEndElement();
		}

		#endregion
	}
}
