/*
 * Converts the three kinds of sync settings (provision, deprovision, update) to and from XML. The
 * public ReadXml walks the reader until it finds one of the three root element names, creates the
 * matching settings object, and hands it to the private ReadXml overload for that type. The public
 * WriteXml switches on the settings' Type and passes it to the private WriteXml overload for that
 * type. Element and attribute names live in shared constants, so reading and writing stay in step.
 * Each private reader picks out child sections by element name and fills the collections that the
 * settings object already owns.
 */
using System;
using NLog;
using System.Xml;

namespace JalneBex.Common.Configuration
{
    internal static class SyncSettingsSerializer
    {
        /// <summary>
        /// Returns null if no provisionSyncSettings, deprovisionSyncSettings or updateSyncSettings
        /// element is found before the reader ends. Element names are matched exactly, so the match
        /// is case-sensitive.
        /// </summary>
        public static SyncSettingsBase ReadXml(XmlReader reader)
        {
            // Every known root element overwrites ret, so if the stream holds more than one, the
            // last one read is returned.
            SyncSettingsBase ret = null;
            // Only element nodes are looked at. Text, whitespace, comments and end tags fall
            // through the outer switch unchanged.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            // Overload resolution on the new instance's type binds the ReadXml
                            // method group to the private ProvisionSyncSettings overload. The same
                            // happens for deprovision and update in the two cases below.
                            case provisionSyncSettingsTag:
                                ret = XmlTools.ReadInOuterScope(reader, new ProvisionSyncSettings(), ReadXml);
                                break;
                            case deprovisionSyncSettingsTag:
                                ret = XmlTools.ReadInOuterScope(reader, new DeprovisionSyncSettings(), ReadXml);
                                break;
                            case updateSyncSettingsTag:
                                ret = XmlTools.ReadInOuterScope(reader, new UpdateSyncSettings(), ReadXml);
                                break;
                            // Unknown element names are only logged and not consumed. The loop
                            // then keeps calling Read and steps into their children, so child
                            // elements still get checked against the known names.
                            default:
                                log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                                break;
                        }
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reading Type on a null argument throws NullReferenceException before any XML is written.
        /// </summary>
        public static void WriteXml(XmlWriter writer, SyncSettingsBase syncSettings)
        {
            // The cast inside each case fixes, at compile time, which private overload is called.
            // The Type value alone decides which one runs.
            switch (syncSettings.Type) {
                case SyncSettingsType.Provision:
                    WriteXml(writer, syncSettings as ProvisionSyncSettings);
                    break;
                case SyncSettingsType.Deprovision:
                    WriteXml(writer, syncSettings as DeprovisionSyncSettings);
                    break;
                case SyncSettingsType.Update:
                    WriteXml(writer, syncSettings as UpdateSyncSettings);
                    break;
                // Reached only for a SyncSettingsType value outside the three handled here.
                // Nothing has been written to the writer at that point.
                default:
                    throw new InvalidOperationException("Unknown sync settings type");
            }
        }

        #region Constants
        /// <summary>
        /// These element names are used by both the readers and the writers. Renaming one means
        /// existing XML files would no longer be recognised, and the matching section would be
        /// logged as unknown instead of read.
        /// </summary>
        private const string provisionSyncSettingsTag = "provisionSyncSettings";
        private const string deprovisionSyncSettingsTag = "deprovisionSyncSettings";
        private const string updateSyncSettingsTag = "updateSyncSettings";
        private const string containersConditionTag = "containersCondition";
        private const string filterConditionTag = "filterCondition";
        private const string targetContainerTag = "targetContainer";
        /// <summary>
        /// The nameGenerationRules and attributeRules tags are shared by all three settings kinds.
        /// attributeRules maps to InitialPopulationRules, DeprovisionRules or UpdateRules,
        /// depending on the object being filled.
        /// </summary>
        private const string nameGenerationRulesTag = "nameGenerationRules";
        private const string attributeRulesTag = "attributeRules";
        private const string initialPasswordTag = "initialPassword";
        private const string accountControlOptionsTag = "accountControlOptions";

        /// <summary>
        /// criteria and action are XML attributes on the deprovisionSyncSettings element. The four
        /// account flags are attributes on accountControlOptions.
        /// </summary>
        private const string criteriaAttributeName = "criteria";
        private const string actionAttributeName = "action";
        private const string accountIsDisabledAttributeName = "accountIsDisabled";
        private const string cannotChangePasswordAttributeName = "cannotChangePassword";
        private const string changePasswordAtNextLogonAttributeName = "changePasswordAtNextLogon";
        private const string passwordNeverExpiresAttributeName = "passwordNeverExpires";
        #endregion

        #region Reading & Writing
        #region ProvisionSyncSettings
        /// <summary>
        /// Keeps reading until the reader itself is exhausted, not just until the end of the
        /// provisionSyncSettings element. Sections can appear in any order because each one is
        /// picked out by name.
        /// </summary>
        private static void ReadXml(XmlReader reader, ProvisionSyncSettings syncSettings)
        {
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            // The root start tag carries no data for provision settings, so it is
                            // passed over. This stops it from being logged as unknown.
                            case provisionSyncSettingsTag:
                                //do nothing
                                break;
                            // An empty element is skipped, because calling Read on it would move
                            // past it and on to a sibling. Otherwise the first Read moves into the
                            // children.
                            case containersConditionTag:
                                if (!reader.IsEmptyElement) {
                                    //read container nodes inside container condition
                                    reader.Read();
                                    // IsStartElement first skips whitespace to the next content
                                    // node. The loop ends at the closing containersCondition tag.
                                    // Each CreateFromReader call must leave the reader past the
                                    // child it consumed, or this loop would not advance.
                                    while (reader.IsStartElement()) {
                                        syncSettings.ProvisionFromContainers.Add(XmlTools.CreateFromReader<ContainerNode>(reader));
                                    }
                                }
                                break;
                            // The Filter is filled in place through its own ReadXml, because
                            // ProvisionCondition is reached through a getter and is not replaced.
                            // The result of ReadInOuterScope is discarded.
                            case filterConditionTag:
                                if (!reader.IsEmptyElement && reader.Read() && !reader.IsStartElement())//bug in .Net's XML reader: for missing condition the reader will skip it's content, checking that the following XmlNode is not a start element is a work-around
                                    XmlTools.ReadInOuterScope(reader, syncSettings.ProvisionCondition, (r, f) => f.ReadXml(r));
                                break;
                            // Only a start element right inside targetContainer is read as a
                            // ContainerRule. An empty targetContainer leaves TargetContainer
                            // unchanged.
                            case targetContainerTag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())// the container rule's own element follows
                                    syncSettings.TargetContainer = XmlTools.CreateFromReader<ContainerRule>(reader);
                                break;
                            case nameGenerationRulesTag:
                                if (!reader.IsEmptyElement) {
                                    //read value nodes inside name generation rules
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.NameGenerationRules.Add(XmlTools.CreateFromReader<ValueGenerationRule>(reader));
                                    }
                                }
                                break;
                            // Rules read here are appended to InitialPopulationRules. Anything
                            // those collections already held stays in front of them.
                            case attributeRulesTag:
                                if (!reader.IsEmptyElement) {
                                    //read value nodes inside attribute generation rules
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.InitialPopulationRules.Add(XmlTools.CreateFromReader<AttributeGenerationRule>(reader));
                                    }
                                }
                                break;
                            // When the condition holds, the value generation rule is created and
                            // assigned to InitialPasswordRule. Otherwise the property keeps its
                            // previous value.
                            case initialPasswordTag:
                                if (!reader.IsEmptyElement && reader.Read() && !reader.IsStartElement())//bug in .Net's XML reader: for missing value generation rule the reader will skip it's content, checking that the following XmlNode is not a start element is a work-around
                                    syncSettings.InitialPasswordRule = XmlTools.CreateFromReader<ValueGenerationRule>(reader);
                                break;
                            // Each flag is set only when its attribute is present. For example,
                            // <accountControlOptions accountIsDisabled="true"/> sets
                            // AccountIsDisabled and leaves the other three flags as they were.
                            // Boolean text is parsed in xs:boolean form, and text that does not
                            // parse throws instead of being ignored.
                            case accountControlOptionsTag:
                                //read all attributes
                                if (reader.MoveToAttribute(accountIsDisabledAttributeName))
                                    syncSettings.AccountControl.AccountIsDisabled = reader.ReadContentAsBoolean();
                                // After MoveToAttribute the reader sits on an attribute. The next
                                // Read of the outer loop moves on past the element, so the order
                                // of these four checks does not matter.
                                if (reader.MoveToAttribute(cannotChangePasswordAttributeName))
                                    syncSettings.AccountControl.CannotChangePassword = reader.ReadContentAsBoolean();
                                if (reader.MoveToAttribute(changePasswordAtNextLogonAttributeName))
                                    syncSettings.AccountControl.ChangePasswordAtNextLogon = reader.ReadContentAsBoolean();
                                if (reader.MoveToAttribute(passwordNeverExpiresAttributeName))
                                    syncSettings.AccountControl.PasswordNeverExpires = reader.ReadContentAsBoolean();
                                break;
                            // Sections that belong only to other settings kinds end up here too.
                            // For example, deprovision or update files have no initialPassword,
                            // and that tag would be logged as unknown.
                            default:
                                log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the sections in a fixed order: containers, filter, targetContainer, name rules,
        /// attribute rules, initial password, account control. Only the reader's name matching, not
        /// this order, decides how a section is read back.
        /// </summary>
        private static void WriteXml(XmlWriter writer, ProvisionSyncSettings syncSettings)
        {
            writer.WriteStartElement(provisionSyncSettingsTag);
            {
                // Empty collections are omitted entirely. Reading the output back then simply
                // leaves the matching collection empty, which round-trips to the same state.
                if (syncSettings.ProvisionFromContainers.Count > 0) {
                    writer.WriteStartElement(containersConditionTag);
                    //write container nodes
                    foreach (ContainerNode containerNode in syncSettings.ProvisionFromContainers)
                        containerNode.WriteXml(writer);
                    writer.WriteEndElement();
                }
                // The filter writes its own content between the start and end tags written here.
                // That keeps filterCondition as a wrapper the reader can recognise by name.
                if (syncSettings.ProvisionCondition.Count > 0) {
                    writer.WriteStartElement(filterConditionTag);
                    syncSettings.ProvisionCondition.WriteXml(writer);
                    writer.WriteEndElement();
                }
                // A null TargetContainer writes nothing, so on reading back the property keeps
                // whatever value the new settings object starts with.
                if (syncSettings.TargetContainer != null) {
                    writer.WriteStartElement(targetContainerTag);
                    syncSettings.TargetContainer.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.NameGenerationRules.Count > 0) {
                    writer.WriteStartElement(nameGenerationRulesTag);
                    //write value generation rules
                    foreach (ValueGenerationRule valueGenerationRule in syncSettings.NameGenerationRules)
                        valueGenerationRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.InitialPopulationRules.Count > 0) {
                    writer.WriteStartElement(attributeRulesTag);
                    //write attribute generation rules
                    foreach (AttributeGenerationRule attributeGenerationRule in syncSettings.InitialPopulationRules)
                        attributeGenerationRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.InitialPasswordRule != null) {
                    writer.WriteStartElement(initialPasswordTag);
                    syncSettings.InitialPasswordRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
                // Unlike the other sections, this element is always written, with all four
                // attributes. XmlConvert produces the lowercase true/false text that
                // ReadContentAsBoolean accepts on the way back in.
                writer.WriteStartElement(accountControlOptionsTag);
                {
                    //write attributes
                    writer.WriteAttributeString(accountIsDisabledAttributeName, XmlConvert.ToString(syncSettings.AccountControl.AccountIsDisabled));
                    writer.WriteAttributeString(cannotChangePasswordAttributeName, XmlConvert.ToString(syncSettings.AccountControl.CannotChangePassword));
                    writer.WriteAttributeString(changePasswordAtNextLogonAttributeName, XmlConvert.ToString(syncSettings.AccountControl.ChangePasswordAtNextLogon));
                    writer.WriteAttributeString(passwordNeverExpiresAttributeName, XmlConvert.ToString(syncSettings.AccountControl.PasswordNeverExpires));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        #region DeprovisionSyncSettings
        /// <summary>
        /// Same structure as the provision reader, but data is also taken from the root tag itself.
        /// There are no initialPassword or accountControlOptions cases.
        /// </summary>
        private static void ReadXml(XmlReader reader, DeprovisionSyncSettings syncSettings)
        {
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            // The two enum values are read from attributes on this start tag. If
                            // an attribute is missing, the matching property keeps its current
                            // value.
                            case deprovisionSyncSettingsTag:
                                //read all attributes
                                if (reader.MoveToAttribute(criteriaAttributeName))
                                    syncSettings.Criteria = (DeprovisionCriteria)Enum.Parse(typeof(DeprovisionCriteria), reader.ReadContentAsString());
                                // Enum.Parse matches enum member names case-sensitively and throws
                                // for a name the enum does not define. An edited file with a
                                // misspelled action therefore aborts the read.
                                if (reader.MoveToAttribute(actionAttributeName))
                                    syncSettings.Action = (DeprovisionAction)Enum.Parse(typeof(DeprovisionAction), reader.ReadContentAsString());
                                break;
                            case containersConditionTag:
                                if (!reader.IsEmptyElement) {
                                    //read container nodes inside container condition
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.DeprovisionFromContainers.Add(XmlTools.CreateFromReader<ContainerNode>(reader));
                                    }
                                }
                                break;
                            // DeprovisionCondition is filled in place in the same way as the
                            // provision filter.
                            case filterConditionTag:
                                if (!reader.IsEmptyElement && reader.Read() && !reader.IsStartElement())//bug in .Net's XML reader: for missing condition the reader will skip it's content, checking that the following XmlNode is not a start element is a work-around
                                    XmlTools.ReadInOuterScope(reader, syncSettings.DeprovisionCondition, (r, f) => f.ReadXml(r));
                                break;
                            case targetContainerTag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())// the container rule's own element follows
                                    syncSettings.TargetContainer = XmlTools.CreateFromReader<ContainerRule>(reader);
                                break;
                            case nameGenerationRulesTag:
                                if (!reader.IsEmptyElement) {
                                    //read value nodes inside name generation rules
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.NameGenerationRules.Add(XmlTools.CreateFromReader<ValueGenerationRule>(reader));
                                    }
                                }
                                break;
                            case attributeRulesTag:
                                // Rules under attributeRules are added to DeprovisionRules for
                                // this settings kind.
                                if (!reader.IsEmptyElement) {
                                    //read value nodes inside deprovision rules
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.DeprovisionRules.Add(XmlTools.CreateFromReader<AttributeGenerationRule>(reader));
                                    }
                                }
                                break;
                            default:
                                log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The criteria and action attributes must be written right after WriteStartElement, before
        /// any child element, because XmlWriter does not accept attributes once element content has
        /// started.
        /// </summary>
        private static void WriteXml(XmlWriter writer, DeprovisionSyncSettings syncSettings)
        {
            writer.WriteStartElement(deprovisionSyncSettingsTag);
            {
                //write attributes
                writer.WriteAttributeString(criteriaAttributeName, syncSettings.Criteria.ToString());
                // Enum ToString writes the member name, which is exactly what the Enum.Parse calls
                // in the deprovision reader expect.
                writer.WriteAttributeString(actionAttributeName, syncSettings.Action.ToString());

                // Each optional section is skipped when empty or null, the same as in the
                // provision writer.
                if (syncSettings.DeprovisionFromContainers.Count > 0) {
                    writer.WriteStartElement(containersConditionTag);
                    //write container nodes
                    foreach (ContainerNode containerNode in syncSettings.DeprovisionFromContainers)
                        containerNode.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.DeprovisionCondition.Count > 0) {
                    writer.WriteStartElement(filterConditionTag);
                    syncSettings.DeprovisionCondition.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.TargetContainer != null) {
                    writer.WriteStartElement(targetContainerTag);
                    syncSettings.TargetContainer.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.NameGenerationRules.Count > 0) {
                    writer.WriteStartElement(nameGenerationRulesTag);
                    //write value generation rules
                    foreach (ValueGenerationRule valueGenerationRule in syncSettings.NameGenerationRules)
                        valueGenerationRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.DeprovisionRules.Count > 0) {
                    writer.WriteStartElement(attributeRulesTag);
                    //write attribute generation rules
                    foreach (AttributeGenerationRule attributeGenerationRule in syncSettings.DeprovisionRules)
                        attributeGenerationRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        #endregion

        #region UpdateSyncSettings
        /// <summary>
        /// Same structure as the provision reader, but without the password and account control
        /// sections. Parsed rules under attributeRules go into UpdateRules.
        /// </summary>
        private static void ReadXml(XmlReader reader, UpdateSyncSettings syncSettings)
        {
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            // The update root tag carries no attributes, so reaching it only
                            // confirms that reading has started.
                            case updateSyncSettingsTag:
                                //do nothing
                                break;
                            case containersConditionTag:
                                if (!reader.IsEmptyElement) {
                                    //read container nodes inside container condition
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.UpdateFromContainers.Add(XmlTools.CreateFromReader<ContainerNode>(reader));
                                    }
                                }
                                break;
                            // UpdateCondition is a read-only Filter created along with the
                            // settings object, so this fills that instance rather than replacing
                            // it.
                            case filterConditionTag:
                                if (!reader.IsEmptyElement && reader.Read() && !reader.IsStartElement())//bug in .Net's XML reader: for missing condition the reader will skip it's content, checking that the following XmlNode is not a start element is a work-around
                                    XmlTools.ReadInOuterScope(reader, syncSettings.UpdateCondition, (r, f) => f.ReadXml(r));
                                break;
                            // The assignment goes through the TargetContainer setter. That setter
                            // throws ArgumentException for a rule whose IsConfigured is false,
                            // which ends the whole read.
                            case targetContainerTag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())// the container rule's own element follows
                                    syncSettings.TargetContainer = XmlTools.CreateFromReader<ContainerRule>(reader);
                                break;
                            case nameGenerationRulesTag:
                                if (!reader.IsEmptyElement) {
                                    //read value nodes inside name generation rules
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.NameGenerationRules.Add(XmlTools.CreateFromReader<ValueGenerationRule>(reader));
                                    }
                                }
                                break;
                            case attributeRulesTag:
                                if (!reader.IsEmptyElement) {
                                    //read value nodes inside update rules
                                    reader.Read();
                                    while (reader.IsStartElement()) {
                                        syncSettings.UpdateRules.Add(XmlTools.CreateFromReader<AttributeGenerationRule>(reader));
                                    }
                                }
                                break;
                            default:
                                log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Produces an updateSyncSettings element whose sections use the same tag names as the
        /// provision and deprovision output, so one reader switch can recognise all three.
        /// </summary>
        private static void WriteXml(XmlWriter writer, UpdateSyncSettings syncSettings)
        {
            writer.WriteStartElement(updateSyncSettingsTag);
            {
                if (syncSettings.UpdateFromContainers.Count > 0) {
                    writer.WriteStartElement(containersConditionTag);
                    //write container nodes
                    foreach (ContainerNode containerNode in syncSettings.UpdateFromContainers)
                        containerNode.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.UpdateCondition.Count > 0) {
                    writer.WriteStartElement(filterConditionTag);
                    syncSettings.UpdateCondition.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.TargetContainer != null) {
                    writer.WriteStartElement(targetContainerTag);
                    syncSettings.TargetContainer.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (syncSettings.NameGenerationRules.Count > 0) {
                    writer.WriteStartElement(nameGenerationRulesTag);
                    //write value generation rules
                    foreach (ValueGenerationRule valueGenerationRule in syncSettings.NameGenerationRules)
                        valueGenerationRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
                // UpdateRules is written under the shared attributeRules tag. The update reader
                // maps it back to UpdateRules.
                if (syncSettings.UpdateRules.Count > 0) {
                    writer.WriteStartElement(attributeRulesTag);
                    //write attribute generation rules
                    foreach (AttributeGenerationRule attributeGenerationRule in syncSettings.UpdateRules)
                        attributeGenerationRule.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        #endregion
        #endregion

        #region Initialization
        /// <summary>
        /// A single static logger shared by every reader here, used only to warn about unrecognised
        /// element names.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
