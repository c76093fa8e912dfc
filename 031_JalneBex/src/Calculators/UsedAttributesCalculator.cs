/*
 * Works out which attributes of one object class on one connection are referenced in the
 * configuration. The sources are the connection's filter for that class, its unique id attributes,
 * its post-sync password script, mapping rules of linked connection pairs, and workflow steps that
 * use that connection and class as source or target. Names are first gathered into two string
 * lists. Add then resolves both lists against the class schema into one read-only collection,
 * dropping unknown and repeated names. Script bodies are scanned as plain text for quoted
 * literals.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JalneBex.Common.Configuration;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.Calculators
{
    public class UsedAttributesCalculator
    {
        /// <summary>
        /// Enumerated afresh on every CalculateUsedAttributes call, so each call sees the
        /// sequence's contents at that time.
        /// </summary>
        private readonly IEnumerable<Workflow> allWorkflows;
        private readonly IEnumerable<LinkedConnectionsPair> allConnectionPairs;

        /// <summary>
        /// Null sequences are rejected here, so the loops need no null checks; the elements
        /// themselves are not checked.
        /// </summary>
        public UsedAttributesCalculator(IEnumerable<Workflow> allWorkflows, IEnumerable<LinkedConnectionsPair> allConnectionPairs)
        {
            if (allWorkflows == null) throw new ArgumentNullException("allWorkflows");
            if (allConnectionPairs == null) throw new ArgumentNullException("allConnectionPairs");

            this.allWorkflows = allWorkflows;
            this.allConnectionPairs = allConnectionPairs;
        }

        /// <summary>
        /// forClass, connection and connectorConfig are dereferenced without checks, so none may be
        /// null. Object type matching for linked pairs and workflow steps ignores case; the filter
        /// lookup uses whatever comparer connection.Filters has.
        /// </summary>
        public UsedAttributes CalculateUsedAttributes(ClassSchema forClass, Connection connection, ConnectorInfo connectorConfig)
        {
            string objectType = forClass.Name;

            // Names collected here end up in the returned schema collection and, after filtering,
            // in the returned import list.
            var attributesForImport = new QcAttributeNameCollection();
            // Names collected here reach only the schema collection, unless attributesForImport
            // holds the same name.
            var otherUsedAttributes = new QcAttributeNameCollection();
            // Becomes true once any matching workflow step reports that it needs the deprovision
            // attribute, and is never reset.
            bool needImportDeprovisionAttr = false;

            if (connection.Filters.ContainsKey(objectType))
            {
                AddUsedSourceAttributesToCollection(attributesForImport, connection.Filters[objectType]);
            }

            // Unique id attributes go to the schema only. They appear in the import list only if a
            // filter, script or rule also names them.
            otherUsedAttributes.AddRange(connection.UniqueIdAttributes);

            // The post-sync script is scanned with the target variant, so it contributes only when
            // it mentions $dstObj.
            if (connection.PasswordSyncOptions.RunPostSyncScript)
            {
                AddUsedTargetAttributesToCollection(attributesForImport, connection.PasswordSyncOptions.PostSyncScript);
            }

            foreach (var connectionPair in allConnectionPairs)
            {
                if (connectionPair.Connection1Id != connection.Id && connectionPair.Connection2Id != connection.Id)
                {
                    continue;
                }
                foreach (LinkedObjectTypesPair objectTypePair in connectionPair.LinkedObjectTypePairs)
                {
                    // ObjectType is indexed by connection id, which gives this connection's side
                    // of the pair; "User" matches "user".
                    if (!string.Equals(objectType, objectTypePair.ObjectType[connection.Id], StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Mapping conditions add only source-side names, taken from this connection's
                    // side of each value rule.
                    AddUsedAttributesToCollection(attributesForImport, objectTypePair, connection.Id);
                }
            }


            foreach (Workflow workflow in allWorkflows)
            {
                foreach (WorkflowStep step in workflow.Steps)
                {
                    bool needDeprovisionAttrForStep = false;
                    // A step whose source and target are both this connection and class takes only
                    // this branch, so its target-side attributes are not collected.
                    if (step.SourceConnectionId == connection.Id && string.Equals(step.SourceObjectType, objectType, StringComparison.OrdinalIgnoreCase))
                    {
                        AddUsedSourceAttributesToCollection(attributesForImport, step, out needDeprovisionAttrForStep);
                    }
                    else if (step.TargetConnectionId == connection.Id && string.Equals(step.TargetObjectType, objectType, StringComparison.OrdinalIgnoreCase))
                    {
                        AddUsedTargetAttributesToCollections(attributesForImport, otherUsedAttributes, step, out needDeprovisionAttrForStep);
                    }

                    if (needDeprovisionAttrForStep)
                    {
                        needImportDeprovisionAttr = true;
                    }
                }
            }

            var usedAttributes = new AttributeSchemaCollection();
            // The import list is resolved first and replaced by Add's result, so a name in both
            // lists stays in the import result. Example: import ["mail", "foo", "mail"] with no
            // "foo" in the schema yields the schema entry for mail and the import list ["mail"].
            attributesForImport = Add(usedAttributes, attributesForImport, forClass.Attributes);
            // The returned list is discarded, so these names only add schema entries; names
            // already added by the previous call are skipped.
            Add(usedAttributes, otherUsedAttributes, forClass.Attributes);
            usedAttributes.MakeReadOnly();

            // The deprovision attribute is appended after filtering. It is therefore not checked
            // against the class schema and not added to usedAttributes. If the connector
            // configuration has no entry for the type, nothing is added.
            if (needImportDeprovisionAttr)
            {
                DeprovisionConfigurationEntry deprovisionConfig;
                if (connectorConfig.DeprovisionConfiguration.TryGetValue(objectType, out deprovisionConfig))
                {
                    attributesForImport.Add(deprovisionConfig.DeprovisionAttr);
                }
            }
            return new UsedAttributes(usedAttributes, attributesForImport);
        }

        /// <summary>
        /// Adds schema entries as a side effect and returns, in input order, only the names it
        /// newly added. A name already in usedAttributes, including one repeated within attributes,
        /// is skipped, and a name missing from allSchema is dropped. Matching follows the Contains
        /// and TryGetValue of the collections passed in.
        /// </summary>
        private QcAttributeNameCollection Add(AttributeSchemaCollection usedAttributes, ICollection<string> attributes, AttributeSchemaCollection allSchema)
        {
            var attributesForImport = new QcAttributeNameCollection();
            foreach (string attr in attributes)
            {
                if (usedAttributes.Contains(attr))
                {
                    continue;
                }
                AttributeSchema schema;
                if (!allSchema.TryGetValue(attr, out schema))
                {
                    continue;
                }
                usedAttributes.Add(schema);
                attributesForImport.Add(attr);
            }
            return attributesForImport;
        }

        /// <summary>
        /// Routes a source-side step by its sync settings type; null settings or an unlisted type
        /// add nothing and leave the flag false.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, WorkflowStep step, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = false;
            SyncSettings syncSettings = step.StepSyncSettings;
            if (syncSettings == null)
            {
                return;
            }
            switch (syncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    AddUsedSourceAttributesToCollection(collection, syncSettings.AsProvisionSyncSettings);
                    break;

                case SyncSettingsType.Update:
                    AddUsedSourceAttributesToCollection(collection, syncSettings.AsUpdateSyncSettings);
                    break;
                case SyncSettingsType.Deprovision:
                    AddUsedSourceAttributesToCollection(collection, syncSettings.AsDeprovisionSyncSettings, out needImportDeprovisionAttr);
                    break;
            }
        }

        /// <summary>
        /// Names from a provisioning step go to otherUsedAttributes and so reach only the schema,
        /// while update and deprovision steps feed the import list.
        /// </summary>
        private void AddUsedTargetAttributesToCollections(ICollection<string> attributesForImport, ICollection<string> otherUsedAttributes, WorkflowStep step, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = false;
            SyncSettings syncSettings = step.StepSyncSettings;
            if (syncSettings == null)
            {
                return;
            }
            switch (syncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    AddUsedTargetAttributesToCollections(otherUsedAttributes, syncSettings.AsProvisionSyncSettings);
                    break;

                case SyncSettingsType.Update:
                    AddUsedTargetAttributesToCollection(attributesForImport, syncSettings.AsUpdateSyncSettings);
                    break;
                case SyncSettingsType.Deprovision:
                    AddUsedTargetAttributesToCollection(attributesForImport, syncSettings.AsDeprovisionSyncSettings, out needImportDeprovisionAttr);
                    break;
            }
        }
        /// <summary>
        /// Collects names from the provision condition, each name rule, the container rule when the
        /// container is a value rule, each initial population value rule, and the initial password
        /// rule when one is set.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, ProvisionSyncSettings syncSettings)
        {
            AddUsedSourceAttributesToCollection(collection, syncSettings.ProvisionCondition);

            foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
            {
                AddUsedSourceAttributesToCollection(collection, nameRule);
            }
            if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
            {
                AddUsedSourceAttributesToCollection(collection, syncSettings.TargetContainer.Rule);
            }

            foreach (AttributeGenerationRule rule in syncSettings.InitialPopulationRules)
            {
                AddUsedSourceAttributesToCollection(collection, rule.ValueRule);
            }
            if (syncSettings.InitialPasswordRule != null)
            {
                AddUsedSourceAttributesToCollection(collection, syncSettings.InitialPasswordRule);
            }
        }

        /// <summary>
        /// Uses the same sources as provisioning, except that the update condition and update rules
        /// replace the provision condition, the initial population rules and the password rule.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, UpdateSyncSettings syncSettings)
        {
            AddUsedSourceAttributesToCollection(collection, syncSettings.UpdateCondition);
            foreach (AttributeGenerationRule rule in syncSettings.UpdateRules)
            {
                AddUsedSourceAttributesToCollection(collection, rule.ValueRule);
            }
            foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
            {
                AddUsedSourceAttributesToCollection(collection, nameRule);
            }
            if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
            {
                AddUsedSourceAttributesToCollection(collection, syncSettings.TargetContainer.Rule);
            }
        }

        /// <summary>
        /// The flag follows only the IsDeprovisioned bit of Criteria. The condition is scanned only
        /// when the MeetsConditions bit is set, and the rules only when Action is Modify. Example:
        /// both bits set with Action Deprovision sets the flag, scans the condition and skips the
        /// rules.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, DeprovisionSyncSettings syncSettings, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = ((syncSettings.Criteria & DeprovisionCriteria.IsDeprovisioned) != 0);
            if ((syncSettings.Criteria & DeprovisionCriteria.MeetsConditions) != 0)
            {
                AddUsedSourceAttributesToCollection(collection, syncSettings.DeprovisionCondition);
            }

            if (syncSettings.Action == DeprovisionAction.Modify)
            {
                foreach (AttributeGenerationRule rule in syncSettings.DeprovisionRules)
                {
                    AddUsedSourceAttributesToCollection(collection, rule.ValueRule);
                }
                foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                {
                    AddUsedSourceAttributesToCollection(collection, nameRule);
                }
                if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                {
                    AddUsedSourceAttributesToCollection(collection, syncSettings.TargetContainer.Rule);
                }
            }
        }

        /// <summary>
        /// Records only the target names of initial population rules; their value rules are not
        /// scanned for $dstObj.
        /// </summary>
        private void AddUsedTargetAttributesToCollections(ICollection<string> collection, ProvisionSyncSettings syncSettings)
        {
            foreach (AttributeGenerationRule rule in syncSettings.InitialPopulationRules)
            {
                collection.Add(rule.TargetAttributeName);
            }
        }

        /// <summary>
        /// Each update rule adds its target name unconditionally. The condition, the value rules,
        /// the name rules and the container rule add only quoted names from scripts that mention
        /// $dstObj.
        /// </summary>
        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, UpdateSyncSettings syncSettings)
        {
            AddUsedTargetAttributesToCollection(collection, syncSettings.UpdateCondition);
            foreach (AttributeGenerationRule rule in syncSettings.UpdateRules)
            {
                collection.Add(rule.TargetAttributeName);
                AddUsedTargetAttributesToCollection(collection, rule.ValueRule);
            }
            foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
            {
                AddUsedTargetAttributesToCollection(collection, nameRule);
            }
            if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
            {
                AddUsedTargetAttributesToCollection(collection, syncSettings.TargetContainer.Rule);
            }
        }

        /// <summary>
        /// Unlike the source side, this flag depends on Action being Deprovision and not on the
        /// Criteria bits. Any action other than Modify adds no names beyond the condition.
        /// </summary>
        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, DeprovisionSyncSettings syncSettings, out bool needImportDeprovisionAttr)
        {
            needImportDeprovisionAttr = false;
            if ((syncSettings.Criteria & DeprovisionCriteria.MeetsConditions) != 0)
            {
                AddUsedTargetAttributesToCollection(collection, syncSettings.DeprovisionCondition);
            }

            switch (syncSettings.Action)
            {
                case DeprovisionAction.Modify:
                    foreach (AttributeGenerationRule rule in syncSettings.DeprovisionRules)
                    {
                        collection.Add(rule.TargetAttributeName);
                        AddUsedTargetAttributesToCollection(collection, rule.ValueRule);
                    }
                    foreach (ValueGenerationRule nameRule in syncSettings.NameGenerationRules)
                    {
                        AddUsedTargetAttributesToCollection(collection, nameRule);
                    }
                    if (syncSettings.TargetContainer != null && syncSettings.TargetContainer.IsValueGenerationRule)
                    {
                        AddUsedTargetAttributesToCollection(collection, syncSettings.TargetContainer.Rule);
                    }
                    break;
                case DeprovisionAction.Deprovision:
                    needImportDeprovisionAttr = true;
                    break;
            }
        }

        /// <summary>
        /// Scans every condition of every mapping rule, using the value rule stored under
        /// connectionId.
        /// </summary>
        private void AddUsedAttributesToCollection(ICollection<string> collection, LinkedObjectTypesPair linkedTypesPair, Guid connectionId)
        {
            foreach (MappingRule mappingRule in linkedTypesPair.MappingRules)
            {
                foreach (MappingCondition condition in mappingRule)
                {
                    AddUsedSourceAttributesToCollection(collection, condition.ValueRule[connectionId]);
                }
            }
        }

        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, Filter filter)
        {
            foreach (SubFilter subFilter in filter)
            {
                foreach (Condition condition in subFilter)
                {
                    AddUsedSourceAttributesToCollection(collection, condition.SourceRule);
                }
            }
        }

        /// <summary>
        /// Reads the same SourceRule as the source variant, but picks up only literals from scripts
        /// that mention $dstObj.
        /// </summary>
        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, Filter filter)
        {
            foreach (SubFilter subFilter in filter)
            {
                foreach (Condition condition in subFilter)
                {
                    AddUsedTargetAttributesToCollection(collection, condition.SourceRule);
                }
            }
        }

        /// <summary>
        /// Attribute-value rules add their one source name, and by-rule values add only entries of
        /// type Attribute. Scripts are scanned as text, and any other rule type adds nothing.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, ValueGenerationRule valueRule)
        {
            switch (valueRule.RuleType)
            {
                case ValueGenerationRuleType.AttributeValue:
                    collection.Add(valueRule.AsAttributeValueRule.SourceAttributeName);
                    break;
                case ValueGenerationRuleType.Rule:
                    foreach (RuleEntry entry in valueRule.AsByRuleValueRule.RuleEntries)
                    {
                        if (entry.Type == RuleEntryType.Attribute)
                        {
                            collection.Add(entry.AsAttributeRuleEntry.AttributeName);
                        }
                    }
                    break;
                case ValueGenerationRuleType.Script:
                    AddUsedSourceAttributesToCollection(collection, valueRule.AsScriptRule.ScriptBody);
                    break;
            }
        }

        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, ValueGenerationRule valueRule)
        {
            switch (valueRule.RuleType)
            {
                case ValueGenerationRuleType.Script:
                    AddUsedTargetAttributesToCollection(collection, valueRule.AsScriptRule.ScriptBody);
                    break;
            }
        }

        /// <summary>
        /// The marker check is a case-insensitive substring test. Once it passes, every quoted
        /// literal in the script is collected, not only those tied to $srcObj.
        /// </summary>
        private void AddUsedSourceAttributesToCollection(ICollection<string> collection, string scriptBody)
        {
            if (!String.IsNullOrEmpty(scriptBody) && scriptBody.IndexOf("$srcObj", StringComparison.OrdinalIgnoreCase) != -1)
                AddUsedAttributesToCollection(collection, scriptBody);
        }

        private void AddUsedTargetAttributesToCollection(ICollection<string> collection, string scriptBody)
        {
            if (!String.IsNullOrEmpty(scriptBody) && scriptBody.IndexOf("$dstObj", StringComparison.OrdinalIgnoreCase) != -1)
                AddUsedAttributesToCollection(collection, scriptBody);
        }

        private void AddUsedAttributesToCollection(ICollection<string> collection, string scriptBody)
        {
            //find all text in double quotes
            MatchCollection matches = Regex.Matches(scriptBody, @"""(?'value'[^""]*)""");
            // Matches do not overlap, so quotes pair off from left to right. Example:
            // $srcObj["mail"] + 'x' gives "mail" here and "x" in the next pass. An empty pair ""
            // adds an empty name, which Add drops unless the schema has it.
            foreach (Match match in matches)
            {
                string attributeName = match.Groups["value"].Value;
                collection.Add(attributeName);
            }

            //find all text in single quotes
            matches = Regex.Matches(scriptBody, @"'(?'value'[^']*)'");
            // This pass runs independently of the first, so a literal containing the other kind of
            // quote is seen by both passes.
            foreach (Match match in matches)
            {
                string attributeName = match.Groups["value"].Value;
                collection.Add(attributeName);
            }
        }
    }
}
