/*
 * Works out which schema attributes of one object class a connection must read, by walking every
 * place where configuration can refer to that class: the connection's filters and unique id
 * attributes, enabled extension handlers, linked object type pairs, workflow steps and password
 * synchronization rules. CalculateUsedAttributes drives the walk and passes shared name
 * collections down through overloads that each inspect one kind of setting. The work is split into
 * a source side, where the connection is read from, and a target side, where it is written to, and
 * back-sync rules are handled with the opposite side's logic. Extension commands are resolved
 * through the extensions manager, which may be null. Finally the collected names are matched
 * against the class schema to build a read-only schema set and a filtered name list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Calculators
{
    //Notes:
    //1.methods with value rules used should be after those with object rules used
    //in order false objectrule to be overwritten by true overwrittenby by value rules
    //2.Otherwiserules getting used has to be taken in notice
    //(see methods AddUsedNestedAttributesToCollection)
    //3.for the same sourceobjtype+targetObjType can be 2 rules 
    //copying atributes both ways - so the attributes are to be added to a single collection
    //4.Methods *UsedAttributesToCollection does not include to collection requested attrs of other extension - because we do not know an implementation of the extension(what implements we will know on the  way to front end)

    public class UsedAttributesCalculator
    {
        /// <summary>
        /// These configuration sets are only enumerated, never modified, so one instance can serve
        /// repeated CalculateUsedAttributes calls for different classes and connections.
        /// </summary>
        private readonly IEnumerable<Workflow> allWorkflows;
        private readonly IEnumerable<LinkedConnectionsPair> allConnectionPairs;
        private readonly IEnumerable<PasswordSynchronizationRule> allPwdSyncRules;
        private readonly IEnumerable<Connection> allConnections;
        /// <summary>
        /// May be null: both extension lookups at the end check it first and then add no
        /// attributes.
        /// </summary>
        private readonly IQcExtensionsManager extensionsManager;


        /// <summary>
        /// Stores the collections as passed; they are enumerated on each CalculateUsedAttributes
        /// call rather than copied here.
        /// </summary>
        public UsedAttributesCalculator(IEnumerable<Workflow> allWorkflows,
                                        IEnumerable<Connection> allConnections,
                                        IEnumerable<LinkedConnectionsPair> allConnectionPairs,
                                        IEnumerable<PasswordSynchronizationRule> allPwdSyncRules, 
                                        IQcExtensionsManager extensionsManager)
        {
            // Null collections are rejected up front so the loops in CalculateUsedAttributes can
            // enumerate them without further checks.
            if(allWorkflows == null) throw new ArgumentNullException("allWorkflows");
            if(allConnectionPairs == null) throw new ArgumentNullException("allConnectionPairs");
            if(allPwdSyncRules == null)  throw new ArgumentNullException("allPwdSyncRules");

            this.allWorkflows = allWorkflows;
            this.allConnectionPairs = allConnectionPairs;
            this.allPwdSyncRules = allPwdSyncRules;
            this.allConnections = allConnections;
            this.extensionsManager = extensionsManager;
        }

        /// <summary>
        /// Calculates schema attributes used in workflows and password synchronization rules.
        /// </summary>
        /// <param name="forClass">The class to calculate used attributes for.</param>
        /// <param name="classAttributes">All schema attributes records for this class.</param>
        /// <param name="connection">The connection to calculate used attributes for.</param>
        /// <param name="connectorConfig">The connector config to calculate used attributes for.</param>
        /// <returns>UsedAttributes, which include schema and names of attributes records for this connector_party and class</returns>
        public UsedAttributes CalculateUsedAttributes(string forClass,
                                                      AttributeSchemaCollection classAttributes,
                                                      Connection connection,
                                                      QcConnectorInfo connectorConfig)
        {
            // Main name list, filled from almost every source below and later replaced by the
            // subset that the class schema defines.
            QcAttributeNameCollection usedAttributesNames = new QcAttributeNameCollection();
            // Only filled by provision steps on the target side; these names add schema entries at
            // the end but are not placed in the returned name list.
            QcAttributeNameCollection targetUsedAttributesNames = new QcAttributeNameCollection();
            // Set once any workflow step reports that deprovision state must be imported; it
            // decides at the end whether the connector's deprovision attribute is appended.
            bool needImportDeprovisionAttribute = false;

            //filters
            if (connection.Filters.ContainsKey(forClass))
                AddUsedSourceAttributesToCollection(usedAttributesNames, connection.Filters[forClass], extensionsManager);

            // Unique id attributes are added for every class, but like the rest they survive only
            // if the class schema defines them.
            usedAttributesNames.AddRange(connection.UniqueIdAttributes);

            // For each workflow step that reads from this connection, the step's target connection
            // is looked up by id and its enabled extension handlers are asked which source
            // attributes they read; a step whose target id matches no connection is dropped by the
            // join and adds nothing.
            foreach (var sourceExtension in allWorkflows.SelectMany(w => w.Steps).
                Where(s => s.SourceConnectionId == connection.Id).
                Join(allConnections, s => s.TargetConnectionId, c => c.Id, (s, c) => c).
                SelectMany(c => c.ExtensionHandlers).
                Where(h => h.IsEnabled))
            {
                AddUsedSourceAttributesToCollection(usedAttributesNames, sourceExtension.ExtensionCommand, extensionsManager);
            }

            // This connection's own enabled handlers act when it is written to, so they are asked
            // for target attributes, which still go into the main name list.
            foreach (var targetExtension in connection.ExtensionHandlers.Where(h => h.IsEnabled))
            {
                AddUsedTargetAttributesToCollection(usedAttributesNames, targetExtension.ExtensionCommand, extensionsManager);
            }

            //object pairs
            foreach (var connectionsPair in allConnectionPairs)
            {
                // Only pairs that include this connection on either side matter; inside them
                // ObjectType is indexed by connection id to get the type on this connection's
                // side, which is compared with forClass ignoring case.
                if(connectionsPair.Connection1Id == connection.Id || connectionsPair.Connection2Id == connection.Id)
                    foreach (LinkedObjectTypesPair linkedTypesPair in connectionsPair.LinkedObjectTypePairs)
                    {
                        if (String.Equals(forClass, linkedTypesPair.ObjectType[connection.Id],
                                          StringComparison.OrdinalIgnoreCase))
                        {
                            AddUsedAttributesToCollection(usedAttributesNames, linkedTypesPair, connection.Id);
                        }
                    }
            }


            //workflows
            foreach (Workflow workflow in allWorkflows)
            {
                foreach (WorkflowStep step in workflow.Steps)
                {
                    // Reset for each step, so a step's result only carries forward through
                    // needImportDeprovisionAttribute.
                    bool importNithout = false;
                    // A step whose source and target are both this connection is handled only as a
                    // source, because of the else-if.
                    if (step.SourceConnectionId == connection.Id)
                    {
                        AddUsedSourceAttributesToCollection(usedAttributesNames, step, forClass, out importNithout);
                    }
                    else if (step.TargetConnectionId == connection.Id)
                    {
                        // Target handling receives both collections: provision steps put their
                        // direct attributes into targetUsedAttributesNames, other step types into
                        // usedAttributesNames.
                        AddUsedTargetAttributesToCollections(usedAttributesNames, targetUsedAttributesNames, step, forClass, out importNithout);
                    }

                    // Any step can set the flag and none clears it, so one deprovisioning step is
                    // enough.
                    if (importNithout) needImportDeprovisionAttribute = true;
                }
            }

            //password sync rules
            foreach (PasswordSynchronizationRule rule in allPwdSyncRules)
            {
                // Same source-first rule as for steps: when a rule has this connection on both
                // sides with matching types, only the source branch runs.
                if (rule.SourceConnectionId == connection.Id && String.Equals(rule.SourceObjectType, forClass, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AttributeGenerationRule attributeRule in rule.AttributeRules)
                    {
                        // On the source side only the value rule matters; the rule's target
                        // attribute name belongs to the other connection.
                        AddUsedSourceAttributesToCollection(usedAttributesNames, attributeRule.ValueRule, extensionsManager);
                    }
                }
                else if (rule.TargetConnectionId == connection.Id && String.Equals(rule.TargetObjectType, forClass, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (AttributeGenerationRule attributeRule in rule.AttributeRules)
                    {
                        // On the target side the written attribute is needed, plus whatever an
                        // extension value rule reports as target attributes; non-extension value
                        // rules add nothing here.
                        usedAttributesNames.Add(attributeRule.TargetAttributeName);
                        AddUsedTargetAttributesToCollection(usedAttributesNames, attributeRule.ValueRule, extensionsManager);
                    }
                }
            }


            {//calculate used schema element
                AttributeSchemaCollection usedAttributes = new AttributeSchemaCollection();
                // Add returns only the names it put into the schema set, so the name list is
                // replaced by a filtered one without unknown names or repeats. Example: names [cn,
                // mail, cn, foo] with a schema holding cn and mail give [cn, mail]. The next
                // call's result is discarded, so target-only names reach the schema set but not
                // this list.
                usedAttributesNames = Add(usedAttributes, usedAttributesNames, classAttributes); //schema attrs for the
                // given class names attibutes of which are used as source
                Add(usedAttributes, targetUsedAttributesNames, classAttributes); //schema attrs for the given class
                // names attibutes of which are used as target
                usedAttributes.MakeReadOnly();

                {
                    DeprovisionConfigurationEntry dcConfigEntry;
                    // connectorConfig is only read when the flag is set, thanks to the
                    // short-circuit; the deprovision attribute is appended after filtering, so it
                    // is neither checked against the schema nor added to the schema set.
                    if (needImportDeprovisionAttribute && connectorConfig.DeprovisionConfiguration.TryGetValue(forClass, out dcConfigEntry))
                        usedAttributesNames.Add(dcConfigEntry.DeprovisionAttr);
                }
                return new UsedAttributes(usedAttributes, usedAttributesNames);
            }
        }

        /// <summary>
        /// Moves names into the schema set in input order: a name is taken only if the set does not
        /// already contain it and allSchema defines it, and each name taken is also recorded in the
        /// returned list. Because the set persists across calls, a name taken by the first call is
        /// skipped by the second and left out of its result. Empty input gives an empty result.
        /// </summary>
        private static QcAttributeNameCollection Add
            (AttributeSchemaCollection usedAttributes, ICollection<string> attributes, AttributeSchemaCollection allSchema)
        {
            var added = new QcAttributeNameCollection();
            AttributeSchemaDefinition attribute;

            foreach (string userAttrName in attributes)
                if (!usedAttributes.Contains(userAttrName) && allSchema.TryGetValue(userAttrName, out attribute))
                {
                    usedAttributes.Add(attribute);
                    added.Add(userAttrName);
                }

            return added;
        }


        /// <summary>
        /// Source-side handling of one step: direct attributes count only when the step's source
        /// object type is forClass, while rules that reach forClass indirectly count in every case.
        /// Non back-sync rules read from the source, so their nested reads use the source logic;
        /// back-sync rules write back into the source, so they use the target logic. A step with no
        /// sync settings or another settings type adds nothing and leaves the flag false.
        /// </summary>
        private void AddUsedSourceAttributesToCollection
            (ICollection<string> collection, WorkflowStep step, string forClass, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = false;

            SyncSettings settings = step.StepSyncSettings;
            if (settings == null) return;

            // Compared ignoring case, like every class comparison in this file.
            bool isSourceChangeObject = String.Equals(step.SourceObjectType, forClass, StringComparison.OrdinalIgnoreCase);

            switch (settings.Type)
            {
            case SyncSettingsType.Provision:
            {
                ProvisionSyncSettings provisionSettings = settings.AsProvisionSyncSettings;
                if (isSourceChangeObject)
                    AddUsedSourceAttributesToCollection(collection, provisionSettings);

                //rules, using change's obj's attributes indirectly
                AddUsedSourceNestedAttributesToCollection(collection,
                    provisionSettings.InitialPopulationRules.ExceptBackSyncRules(), forClass);
                // Back-sync population rules write into this source connection; one whose target
                // object rule points to forClass marks its target attribute as used.
                AddUsedTargetNestedAttributesToCollection(collection,
                    provisionSettings.InitialPopulationRules.BackSyncRules(), forClass);
                }
                return;


            case SyncSettingsType.Update:
                {
                UpdateSyncSettings updateSettings = settings.AsUpdateSyncSettings;
                if (isSourceChangeObject)
                    AddUsedSourceAttributesToCollection(collection, updateSettings); 

                //rules, using change's obj's attributes indirectly
                AddUsedSourceNestedAttributesToCollection(collection,
                    updateSettings.UpdateRules.ExceptBackSyncRules(), forClass);
                AddUsedTargetNestedAttributesToCollection(collection,
                    updateSettings.UpdateRules.BackSyncRules(), forClass);
                }
                return;


            case SyncSettingsType.Deprovision:
                {
                DeprovisionSyncSettings deprovisionSettings = settings.AsDeprovisionSyncSettings;
                // Only this deprovision branch can raise the flag on the source side, and only
                // when the step's source object type is forClass.
                if (isSourceChangeObject)
                    AddUsedSourceAttributesToCollection(collection, deprovisionSettings, out needImportDeprovisionAttr);

                //rules, using change's obj's attributes indirectly
                AddUsedSourceNestedAttributesToCollection(collection,
                    deprovisionSettings.DeprovisionRules.ExceptBackSyncRules(), forClass);
                AddUsedTargetNestedAttributesToCollection(collection,
                    deprovisionSettings.DeprovisionRules.BackSyncRules(), forClass);
                }
                return;
            }
        }

        /// <summary>
        /// Mirror of the source-side handler for steps that write to this connection; here the
        /// direct match is against the step's target object type. Non back-sync rules write to this
        /// connection, so their indirect use goes through the target logic, while back-sync rules
        /// read from it and use the source logic.
        /// </summary>
        private void AddUsedTargetAttributesToCollections
            (ICollection<string> attributesForImport, ICollection<string> otherUsedAttributes, WorkflowStep step, string forClass, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = false;

            SyncSettings settings = step.StepSyncSettings;
            if (settings == null) return;

            bool isSourceChangeObject = String.Equals(step.TargetObjectType, forClass, StringComparison.OrdinalIgnoreCase);

            switch (settings.Type)
            {
            case SyncSettingsType.Provision:
                {
                ProvisionSyncSettings provisionSettings = settings.AsProvisionSyncSettings;
                // Provision direct attributes go to otherUsedAttributes, while the update and
                // deprovision branches put theirs into attributesForImport; nested attributes go
                // to attributesForImport in all three branches.
                if (isSourceChangeObject)
                    AddUsedTargetAttributesToCollections(otherUsedAttributes, provisionSettings); 

                //rules, using change's obj's attributes indirectly
                AddUsedTargetNestedAttributesToCollection(attributesForImport,
                    provisionSettings.InitialPopulationRules.ExceptBackSyncRules(), forClass);
                // Back-sync rules read from this target connection, so one reaching forClass
                // through a reference or parent container adds the attribute it reads there.
                AddUsedSourceNestedAttributesToCollection(attributesForImport,
                    provisionSettings.InitialPopulationRules.BackSyncRules(), forClass);
                }
                return;


            case SyncSettingsType.Update:
                {
                UpdateSyncSettings updateSettings = settings.AsUpdateSyncSettings;
                if (isSourceChangeObject)
                    AddUsedTargetAttributesToCollection(attributesForImport, updateSettings); 

                //rules, using change's obj's attributes indirectly
                AddUsedTargetNestedAttributesToCollection(attributesForImport,
                    updateSettings.UpdateRules.ExceptBackSyncRules(), forClass);
                AddUsedSourceNestedAttributesToCollection(attributesForImport,
                    updateSettings.UpdateRules.BackSyncRules(), forClass);
                }
                return;


            case SyncSettingsType.Deprovision:
                {
                DeprovisionSyncSettings deprovisionSettings = settings.AsDeprovisionSyncSettings;
                if (isSourceChangeObject)
                    AddUsedTargetAttributesToCollection(attributesForImport, deprovisionSettings, out needImportDeprovisionAttr);

                //rules, using change's obj's attributes indirectly
                AddUsedTargetNestedAttributesToCollection(attributesForImport,
                    deprovisionSettings.DeprovisionRules.ExceptBackSyncRules(), forClass);
                AddUsedSourceNestedAttributesToCollection(attributesForImport,
                    deprovisionSettings.DeprovisionRules.BackSyncRules(), forClass);
                }
                return;
            }
        }


        /// <summary>
        /// Provision settings read from the source connection through the provision condition, name
        /// rules, a container value rule, initial population rules and the initial password rule
        /// when present. Back-sync population rules are handled as target writes, because the
        /// source is then the side being written.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, ProvisionSyncSettings syncSettings)
        {
            AddUsedSourceAttributesToCollection(collection, syncSettings.ProvisionCondition, extensionsManager);

            foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                AddUsedSourceAttributesToCollection(collection, nameRule, extensionsManager);

            // The container only contributes when it is expressed as a value generation rule;
            // other container forms add nothing.
            if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                AddUsedSourceAttributesToCollection(collection, syncSettings.TargetContainer.Rule, extensionsManager);

            AddUsedSourceDirectAttributesToCollection(collection, syncSettings.InitialPopulationRules.ExceptBackSyncRules());
            AddUsedTargetDirectAttributesToCollection(collection, syncSettings.InitialPopulationRules.BackSyncRules());

            if (syncSettings.InitialPasswordRule != null)
                AddUsedSourceAttributesToCollection(collection, syncSettings.InitialPasswordRule, extensionsManager);
        }

        /// <summary>
        /// Same pieces as provision apart from the password rule, with the update condition and
        /// update rules in their place.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, UpdateSyncSettings syncSettings)
        {
            AddUsedSourceAttributesToCollection(collection, syncSettings.UpdateCondition, extensionsManager);

            //notes(2)
            AddUsedSourceDirectAttributesToCollection(collection, syncSettings.UpdateRules.ExceptBackSyncRules());
            AddUsedTargetDirectAttributesToCollection(collection, syncSettings.UpdateRules.BackSyncRules());

            //notes(4) nameRules,
            foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                AddUsedSourceAttributesToCollection(collection, nameRule, extensionsManager);

            if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                AddUsedSourceAttributesToCollection(collection, syncSettings.TargetContainer.Rule, extensionsManager);
        }

        /// <summary>
        /// Criteria is a flag set: IsDeprovisioned raises the import flag and MeetsConditions adds
        /// the condition's attributes, each on its own. Example: both flags set means the flag is
        /// raised and the condition is read; only IsDeprovisioned means the condition is ignored.
        /// Rules, names and container are read only when the action is Modify.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, DeprovisionSyncSettings syncSettings, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = (syncSettings.Criteria & DeprovisionCriteria.IsDeprovisioned) != 0;

            if ((syncSettings.Criteria & DeprovisionCriteria.MeetsConditions) != 0)
                AddUsedSourceAttributesToCollection(collection, syncSettings.DeprovisionCondition, extensionsManager);

            if (syncSettings.Action == DeprovisionAction.Modify)
            {
                AddUsedSourceDirectAttributesToCollection(collection, syncSettings.DeprovisionRules.ExceptBackSyncRules());
                AddUsedTargetDirectAttributesToCollection(collection, syncSettings.DeprovisionRules.BackSyncRules());

                foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                    AddUsedSourceAttributesToCollection(collection, nameRule, extensionsManager);

                if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                    AddUsedSourceAttributesToCollection(collection, syncSettings.TargetContainer.Rule, extensionsManager);
            }
        }


        /// <summary>
        /// For a provisioned target only the written attributes of non back-sync population rules
        /// count, together with extension target attributes; no condition or name rules are read on
        /// this side.
        /// </summary>
        private void AddUsedTargetAttributesToCollections(ICollection<string> collection, ProvisionSyncSettings syncSettings)
        {
            AddUsedTargetDirectAttributesToCollection(collection, syncSettings.InitialPopulationRules.ExceptBackSyncRules());
        }

        /// <summary>
        /// The update condition goes through the target filter walk, which only reports
        /// extension-based conditions; back-sync update rules read from this connection, so they
        /// use the source logic.
        /// </summary>
        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, UpdateSyncSettings syncSettings)
        {
            AddUsedTargetAttributesToCollection(collection, syncSettings.UpdateCondition);

            //notes 2,4
            AddUsedTargetDirectAttributesToCollection(collection, syncSettings.UpdateRules.ExceptBackSyncRules());
            AddUsedSourceDirectAttributesToCollection(collection, syncSettings.UpdateRules.BackSyncRules());

            foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                AddUsedTargetAttributesToCollection(collection, nameRule, extensionsManager);

            if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                AddUsedTargetAttributesToCollection(collection, syncSettings.TargetContainer.Rule, extensionsManager);
        }

        /// <summary>
        /// Unlike the source side, the IsDeprovisioned criterion is not consulted here; the import
        /// flag depends only on the action.
        /// </summary>
        private void AddUsedTargetAttributesToCollection
            (ICollection<string> collection, DeprovisionSyncSettings syncSettings, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = false;

            if ((syncSettings.Criteria & DeprovisionCriteria.MeetsConditions) != 0)
                AddUsedTargetAttributesToCollection(collection, syncSettings.DeprovisionCondition);

            // Any action other than Modify or Deprovision adds nothing beyond the condition's
            // attributes.
            switch (syncSettings.Action)
            {
            case DeprovisionAction.Modify:
                {
                AddUsedTargetDirectAttributesToCollection(collection, syncSettings.DeprovisionRules.ExceptBackSyncRules());
                AddUsedSourceDirectAttributesToCollection(collection, syncSettings.DeprovisionRules.BackSyncRules());

                foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                    AddUsedTargetAttributesToCollection(collection, nameRule, extensionsManager);

                if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                    AddUsedTargetAttributesToCollection(collection, syncSettings.TargetContainer.Rule, extensionsManager);
                }
                return;

            // A Deprovision action on the target side needs the deprovision attribute to be imported.
            case DeprovisionAction.Deprovision:
                needImportDeprovisionAttr = true;
                return;
            }
        }

        /// <summary>
        /// Collects, for one linked object type pair, the attributes read on this connection's
        /// side: each mapping condition's value rule and the mapping rule's filter, both picked by
        /// connection id.
        /// </summary>
        private void AddUsedAttributesToCollection
            (ICollection<string> collection, LinkedObjectTypesPair linkedTypesPair, Guid connectionId)
        {
            //outer rules are used (MappingRule, filter)
            //OtherwiseUsedRules not  - in this methhod we do not consider target value rules - they are ignored.
            //second target rule can rewrite the value 
            //OtherwiseUsedRule are not recognized indirectly ignored
            foreach (MappingRule mappingRule in linkedTypesPair.MappingRules)
            {
                foreach (MappingCondition mappingCondition in mappingRule)
                {
                    AddUsedSourceAttributesToCollection(collection, mappingCondition.ValueRule[connectionId],
                                                                 extensionsManager);
                }

                if(mappingRule.Filter[connectionId] != null && mappingRule.Filter[connectionId].Count > 0)
                    AddUsedSourceAttributesToCollection(collection, mappingRule.Filter[connectionId],
                                                                 extensionsManager);
            }
        }

        /// <summary>
        /// Static, so it needs no instance state and receives the extensions manager as an
        /// argument. Each condition of each sub-filter contributes the attributes its source rule
        /// reads; an empty filter adds nothing.
        /// </summary>
        public static void AddUsedSourceAttributesToCollection(ICollection<string> collection, Filter filter, IQcExtensionsManager extensionsManager)
        {
            foreach (SubFilter subFilter in filter)
            {
                foreach (Condition condition in subFilter)
                {
                    AddUsedSourceAttributesToCollection(collection, condition.SourceRule, extensionsManager);
                }
            }
        }

        /// <summary>
        /// Conditions are passed on through their SourceRule, but the target value rule handler
        /// only reacts to extension rules, so plain attribute conditions add nothing on this side.
        /// </summary>
        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, Filter filter)
        {
            foreach (SubFilter subFilter in filter)
            {
                foreach (Condition condition in subFilter)
                {
                    AddUsedTargetAttributesToCollection(collection, condition.SourceRule, extensionsManager);
                }
            }
        }


        /// <summary>
        /// Handles rules that read from the step's own source object. A rule that is not an
        /// attribute value rule is expanded generically; an attribute value rule with no object
        /// rule adds its source attribute; one that follows a reference adds only the reference
        /// attribute, since the referenced value belongs to another class. Attribute value rules
        /// with any other object rule type, such as a parent container, add nothing here.
        /// </summary>
        private void AddUsedSourceDirectAttributesToCollection(
            ICollection<string> collection, IEnumerable<AttributeGenerationRule> rules)
        {
            //attribute is used directly (without join to another object)
            foreach (AttributeGenerationRule rule in rules)
            {
                if (rule.ValueRule.RuleType != ValueGenerationRuleType.AttributeValue)
                {
                    AddUsedSourceAttributesToCollection(collection, rule.ValueRule, extensionsManager);
                }
                else
                {
                    AttributeValueRule attributeRule = rule.ValueRule.AsAttributeValueRule;
                    if (attributeRule.ObjectRule == null)
                    {
                        AddUsedSourceAttributesToCollection(collection, rule.ValueRule, extensionsManager);
                    }
                    //attribute is used directly (without join to another object)
                    else if (attributeRule.ObjectRule.RuleType == ObjectRuleType.ReferencedObject)
                    {
                        collection.Add(attributeRule.ObjectRule.AsReferencedObjectRule.ReferenceAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Handles rules written to the step's own target object: with no target object rule the
        /// written attribute itself counts, a reference target counts through its reference
        /// attribute, and any other target object rule adds no name here.
        /// </summary>
        private void AddUsedTargetDirectAttributesToCollection
            (ICollection<string> collection, IEnumerable<AttributeGenerationRule> rules)
        {
            //attribute is used directly (without join to another object)
            foreach (AttributeGenerationRule rule in rules)
            {
                if (rule.TargetObjectRule == null)
                {
                    collection.Add(rule.TargetAttributeName);
                }
                else if (rule.TargetObjectRule.RuleType == ObjectRuleType.ReferencedObject)
                {
                    collection.Add(rule.TargetObjectRule.AsReferencedObjectRule.ReferenceAttribute);
                }

                // Runs for every rule, so an extension-based value rule can add target names on
                // top of the one added above.
                AddUsedTargetAttributesToCollection(collection, rule.ValueRule, extensionsManager);
            }
        }

        /// <summary>
        /// Finds rules that read from another object of type forClass through a reference or a
        /// parent container and adds the attribute read there, via the AttributeValue case of the
        /// value rule expansion. Example: with forClass group, a rule reading description of a
        /// referenced object of type group adds description. Rules without an attribute value rule
        /// or an object rule are skipped.
        /// </summary>
        private void AddUsedSourceNestedAttributesToCollection
            (ICollection<String> collection, IEnumerable<AttributeGenerationRule> rules, string forClass)
        {
            foreach (AttributeGenerationRule rule in rules)
            {
                // Only attribute value rules can carry an object rule that reaches another object.
                if (rule.ValueRule.RuleType != ValueGenerationRuleType.AttributeValue) continue;

                var attrRule = rule.ValueRule.AsAttributeValueRule;
                if (attrRule.ObjectRule == null) continue;

                //is used indirectly
                if (attrRule.ObjectRule.RuleType == ObjectRuleType.ReferencedObject &&
                    String.Equals(attrRule.ObjectRule.AsReferencedObjectRule.ReferencedObjectType, forClass, StringComparison.OrdinalIgnoreCase))
                {
                    AddUsedSourceAttributesToCollection(collection, rule.ValueRule, extensionsManager);
                    continue;
                }
                //is used indirectly
                if (attrRule.ObjectRule.RuleType == ObjectRuleType.ParentContainer &&
                    String.Equals(attrRule.ObjectRule.AsParentContainerRule.ParentContainerType, forClass, StringComparison.OrdinalIgnoreCase))
                {
                    AddUsedSourceAttributesToCollection(collection, rule.ValueRule, extensionsManager);
                    continue;
                }
            }
        }

        /// <summary>
        /// Target counterpart: a rule whose target object rule points to forClass, by reference or
        /// by parent container, writes that attribute of this class, so its target attribute name
        /// is added. Rules without a target object rule are handled only by the direct handler.
        /// </summary>
        private void AddUsedTargetNestedAttributesToCollection
            (ICollection<String> collection, IEnumerable<AttributeGenerationRule> rules, string forClass)
        {
            foreach (AttributeGenerationRule rule in rules)
            {
                if (rule.TargetObjectRule == null) continue;

                if (rule.TargetObjectRule.RuleType == ObjectRuleType.ReferencedObject &&
                    String.Equals(rule.TargetObjectRule.AsReferencedObjectRule.ReferencedObjectType, forClass, StringComparison.OrdinalIgnoreCase))
                {
                    collection.Add(rule.TargetAttributeName);
                    continue;
                }

                if (rule.TargetObjectRule.RuleType == ObjectRuleType.ParentContainer &&
                    String.Equals(rule.TargetObjectRule.AsParentContainerRule.ParentContainerType, forClass, StringComparison.OrdinalIgnoreCase))
                {
                    collection.Add(rule.TargetAttributeName);
                    continue;
                }
            }
        }


        /// <summary>
        /// Expands one value rule into the source attribute names it reads: attribute value and
        /// merge rules give one name each, a by-rule value adds each entry of attribute type, and
        /// an extension rule is asked through its adapter. Any other rule type adds nothing.
        /// </summary>
        private static void AddUsedSourceAttributesToCollection(ICollection<string> collection, ValueGenerationRule valueRule, IQcExtensionsManager extensionsManager)
        {
            switch (valueRule.RuleType)
            {
            case ValueGenerationRuleType.AttributeValue:
                //this is a source change's object attribute value rule
                collection.Add(valueRule.AsAttributeValueRule.SourceAttributeName);
                return;

            case ValueGenerationRuleType.MergeRule:
                collection.Add(valueRule.AsMergeValueRule.SourceAttributeName);
                return;

            case ValueGenerationRuleType.Rule:
                // Only Attribute entries name attributes; other entry types are skipped.
                foreach (RuleEntry ruleEntry in valueRule.AsByRuleValueRule.RuleEntries)
                {
                    //this is a source change's object attribute value rule
                    if (ruleEntry.Type == RuleEntryType.Attribute)
                        collection.Add(ruleEntry.AsAttributeRuleEntry.AttributeName);
                }
                return;

            case ValueGenerationRuleType.Extension:
                // The extension command itself decides which attributes it reads, through the
                // adapter lookup below.
                AddUsedSourceAttributesToCollection(collection, valueRule.AsExtensionRule.Extension, extensionsManager);
                return;
            }
        }

        /// <summary>
        /// On the target side only extension rules can report attributes; every other rule type
        /// adds nothing.
        /// </summary>
        private static void AddUsedTargetAttributesToCollection(ICollection<string> collection, ValueGenerationRule valueRule, IQcExtensionsManager extensionsManager)
        {
            switch (valueRule.RuleType)
            {
            case ValueGenerationRuleType.Extension:
                AddUsedTargetAttributesToCollection(collection, valueRule.AsExtensionRule.Extension, extensionsManager);
                return;
            }
        }


        /// <summary>
        /// Asks an extension which source attributes it reads. Nothing is added when there is no
        /// manager, no adapter for the command or a null answer. The adapter is given this
        /// command's configuration before it is asked, so the answer applies to this command.
        /// </summary>
        private static void AddUsedSourceAttributesToCollection(ICollection<string> collection, ExtensionCommand extensionCommand, IQcExtensionsManager extensionsManager)
        {
            if (extensionsManager != null)
            {
                var extensionAdapter = extensionsManager.FindExtensionAdapter(extensionCommand);
                if (extensionAdapter != null)
                {
                    extensionAdapter.SetConfiguration(extensionCommand);
                    QcAttributeNameCollection attrsUsedByRel = extensionAdapter.GetUsedSourceAttributes();
                    if (attrsUsedByRel != null)
                    {
                        foreach (string attrName in attrsUsedByRel)
                        {
                            collection.Add(attrName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the source lookup above, but asks the configured adapter for the target
        /// attributes it uses.
        /// </summary>
        private static void AddUsedTargetAttributesToCollection(ICollection<string> collection, ExtensionCommand extensionCommand, IQcExtensionsManager extensionsManager)
        {
            if (extensionsManager != null)
            {
                var extensionAdapter = extensionsManager.FindExtensionAdapter(extensionCommand);
                if (extensionAdapter != null)
                {
                    extensionAdapter.SetConfiguration(extensionCommand);
                    QcAttributeNameCollection attrsUsedByRel = extensionAdapter.GetUsedTargetAttributes();
                    if (attrsUsedByRel != null)
                    {
                        foreach (string attrName in attrsUsedByRel)
                        {
                            collection.Add(attrName);
                        }
                    }
                }
            }
        }
    }
}
