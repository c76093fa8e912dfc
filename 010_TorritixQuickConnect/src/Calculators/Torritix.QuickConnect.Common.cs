using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Calculators {
    /// <summary>
    /// Provides methods that can be used to retrieve the object types used in the Step configuration
    /// </summary>
    public static class UsedObjectTypesCalculator {

        /// <summary>
        /// Gets a collection of all used source object types based on a Step configuration
        /// </summary>
        /// <param name="stepConfig">a Step configuration</param>
        /// <returns>a collection of source object types</returns>
        public static IEnumerable<string> GetUsedSourceObjectTypes(WorkflowStep stepConfig) {
            /* Identical string are provided for object types, so string comparison is sufficient here. */
            HashSet<string> usedSourceObjectTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The step's own source object type is always in the result, even when no rule names
            // another type. The set drops duplicates, so a rule that repeats this type adds
            // nothing.
            usedSourceObjectTypes.Add(stepConfig.SourceObjectType);

            SyncSettings settings = stepConfig.StepSyncSettings;
            // A settings type outside these three cases adds no rule types. The result then holds
            // only the step's source object type.
            switch (settings.Type) {
                case SyncSettingsType.Provision:
                    ProvisionSyncSettings provisionSettings = settings.AsProvisionSyncSettings;
                    AddUsedSourceNestedClassesToCollection(usedSourceObjectTypes, provisionSettings.InitialPopulationRules);
                    break;

                case SyncSettingsType.Update:
                    UpdateSyncSettings updateSettings = settings.AsUpdateSyncSettings;
                    AddUsedSourceNestedClassesToCollection(usedSourceObjectTypes, updateSettings.UpdateRules);
                    break;

                case SyncSettingsType.Deprovision:
                    DeprovisionSyncSettings deprovisionSeettings = settings.AsDeprovisionSyncSettings;
                    AddUsedSourceNestedClassesToCollection(usedSourceObjectTypes, deprovisionSeettings.DeprovisionRules);
                    break;
            }

            return usedSourceObjectTypes;
        }

        /// <summary>
        /// Gets a collection of all used target object types based on a Step configuration
        /// </summary>
        /// <param name="stepConfig">a Step configuration</param>
        /// <returns>a collection of target object types</returns>
        public static IEnumerable<string> GetUsedTargetObjectTypes(WorkflowStep stepConfig) {
            /* Identical string are provided for object types, so string comparison is sufficient here. */
            HashSet<string> usedTargetObjectTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The step's own target object type is always included, and the set removes any repeat
            // from the rules.
            usedTargetObjectTypes.Add(stepConfig.TargetObjectType);

            SyncSettings settings = stepConfig.StepSyncSettings;
            // For a settings type not listed here, only the step's target object type is returned.
            switch (settings.Type) {
                case SyncSettingsType.Provision:
                    ProvisionSyncSettings provisionSettings = settings.AsProvisionSyncSettings;
                    AddUsedTargetNestedClassesToCollection(usedTargetObjectTypes, provisionSettings.InitialPopulationRules);
                    break;

                case SyncSettingsType.Update:
                    UpdateSyncSettings updateSettings = settings.AsUpdateSyncSettings;
                    AddUsedTargetNestedClassesToCollection(usedTargetObjectTypes, updateSettings.UpdateRules);
                    break;

                case SyncSettingsType.Deprovision:
                    DeprovisionSyncSettings deprovisionSeettings = settings.AsDeprovisionSyncSettings;
                    AddUsedTargetNestedClassesToCollection(usedTargetObjectTypes, deprovisionSeettings.DeprovisionRules);
                    break;
            }

            return usedTargetObjectTypes;
        }

        /// <summary>
        /// Return true if referenced object rules are used for source objects
        /// </summary>
        /// <param name="stepConfig">The step configuration object</param>
        /// <returns>true if at least one rule uses referenced object rule, false otherwise.</returns>
        public static bool IsSourceReferencedObjectRulesUsed(WorkflowStep stepConfig) {
            SyncSettings stepSyncSettings = stepConfig.StepSyncSettings;
            // Each case returns directly, so only the rule collection that matches the settings
            // type is examined.
            switch (stepSyncSettings.Type) {
                case SyncSettingsType.Provision:
                    ProvisionSyncSettings provisionSyncSettings = stepSyncSettings.AsProvisionSyncSettings;
                    return IsSourceReferencedObjectRulesUsed(provisionSyncSettings.InitialPopulationRules);

                case SyncSettingsType.Update:
                    UpdateSyncSettings updateSyncSettings = stepSyncSettings.AsUpdateSyncSettings;
                    return IsSourceReferencedObjectRulesUsed(updateSyncSettings.UpdateRules);

                case SyncSettingsType.Deprovision:
                    DeprovisionSyncSettings deprovisionSyncSettings = stepSyncSettings.AsDeprovisionSyncSettings;
                    return IsSourceReferencedObjectRulesUsed(deprovisionSyncSettings.DeprovisionRules);
            }

            // This is reached only for a settings type with no case above. Such a step never
            // reports referenced object rules.
            return false;
        }

        /// <summary>
        /// Return true if referenced object rules are used for target objects
        /// </summary>
        /// <param name="stepConfig">The step configuration object</param>
        /// <returns>true if at least one rule uses referenced object rule, false otherwise.</returns>
        public static bool IsTargetReferencedObjectRulesUsed(WorkflowStep stepConfig) {
            SyncSettings stepSyncSettings = stepConfig.StepSyncSettings;
            switch (stepSyncSettings.Type) {
                case SyncSettingsType.Provision:
                    ProvisionSyncSettings provisionSyncSettings = stepSyncSettings.AsProvisionSyncSettings;
                    return IsTargetReferencedObjectRulesUsed(provisionSyncSettings.InitialPopulationRules);

                case SyncSettingsType.Update:
                    UpdateSyncSettings updateSyncSettings = stepSyncSettings.AsUpdateSyncSettings;
                    return IsTargetReferencedObjectRulesUsed(updateSyncSettings.UpdateRules);

                case SyncSettingsType.Deprovision:
                    DeprovisionSyncSettings deprovisionSyncSettings = stepSyncSettings.AsDeprovisionSyncSettings;
                    return IsTargetReferencedObjectRulesUsed(deprovisionSyncSettings.DeprovisionRules);
            }

            // This is reached only for a settings type with no case above, and it reports no
            // referenced object rules.
            return false;
        }

        private static void AddUsedSourceNestedClassesToCollection(ICollection<string> to, AttributeGenerationRuleCollection rules) {
            foreach (AttributeGenerationRule rule in rules) {
                // In a reverse-sync rule the roles swap, so the rule's TargetObjectRule describes
                // an object on the source side. Keep this branch the mirror image of the one in
                // AddUsedTargetNestedClassesToCollection.
                if (AttributeGenerationRuleUtils.IsReverseSyncRule(rule)) {
                    AddNestedClassToCollection(rule.TargetObjectRule, to);
                }
                else if (rule.ValueRule.RuleType == ValueGenerationRuleType.AttributeValue) {
                    AddNestedClassToCollection(rule.ValueRule.AsAttributeValueRule.ObjectRule, to);
                }
            }
        }

        private static void AddUsedTargetNestedClassesToCollection(ICollection<string> to, AttributeGenerationRuleCollection rules) {
            foreach (AttributeGenerationRule rule in rules) {
                // This mirrors the source method: in a reverse-sync rule the target object comes
                // from the value rule, and in a forward rule it comes from TargetObjectRule.
                if (AttributeGenerationRuleUtils.IsReverseSyncRule(rule)) {
                    if (rule.ValueRule.RuleType == ValueGenerationRuleType.AttributeValue) {
                        AddNestedClassToCollection(rule.ValueRule.AsAttributeValueRule.ObjectRule, to);
                    }
                }
                else {
                    AddNestedClassToCollection(rule.TargetObjectRule, to);
                }
            }
        }

        /// <summary>
        /// A null rule is skipped. Only ReferencedObject and ParentContainer rules contribute a
        /// type, and any other rule type adds nothing.
        /// </summary>
        private static void AddNestedClassToCollection(ObjectRule objectRule, ICollection<string> to) {
            if (objectRule == null) {
                return;
            }

            if (objectRule.RuleType == ObjectRuleType.ReferencedObject) {
                to.Add(objectRule.AsReferencedObjectRule.ReferencedObjectType);
            }
            else if (objectRule.RuleType == ObjectRuleType.ParentContainer) {
                to.Add(objectRule.AsParentContainerRule.ParentContainerType);
            }
        }

        /// <summary>
        /// This picks the same object rule as AddUsedSourceNestedClassesToCollection for each rule.
        /// If the two drift apart, the reported types and the referenced-rule flag will disagree.
        /// </summary>
        private static bool IsSourceReferencedObjectRulesUsed(AttributeGenerationRuleCollection rules) {
            foreach (AttributeGenerationRule rule in rules) {
                // This stays null when a forward rule's value is not an attribute-value rule.
                // IsReferencedObjectRuleUsed then treats that rule as not using a referenced
                // object.
                ObjectRule objectRule = null;

                if (AttributeGenerationRuleUtils.IsReverseSyncRule(rule)) {
                    objectRule = rule.TargetObjectRule;
                }
                else if (rule.ValueRule.RuleType == ValueGenerationRuleType.AttributeValue) {
                    objectRule = rule.ValueRule.AsAttributeValueRule.ObjectRule;
                }

                // This returns on the first match, so later rules are not inspected once one uses
                // a referenced object.
                if (IsReferencedObjectRuleUsed(objectRule)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is the target-side counterpart of IsSourceReferencedObjectRulesUsed and uses the
        /// same role swap for reverse-sync rules.
        /// </summary>
        private static bool IsTargetReferencedObjectRulesUsed(AttributeGenerationRuleCollection rules) {
            foreach (AttributeGenerationRule rule in rules) {
                ObjectRule objectRule = null;

                if (AttributeGenerationRuleUtils.IsReverseSyncRule(rule)) {
                    if (rule.ValueRule.RuleType == ValueGenerationRuleType.AttributeValue) {
                        objectRule = rule.ValueRule.AsAttributeValueRule.ObjectRule;
                    }
                }
                else {
                    objectRule = rule.TargetObjectRule;
                }

                if (IsReferencedObjectRuleUsed(objectRule)) {
                    return true;
                }
            }

            return false;
        }

        private static bool IsReferencedObjectRuleUsed(ObjectRule objectRule) {
            // Only ReferencedObject counts here. A ParentContainer rule adds its type in
            // AddNestedClassToCollection but does not make this return true.
            if ((objectRule != null) && (objectRule.RuleType == ObjectRuleType.ReferencedObject)) {
                return true;
            }

            return false;
        }
    }
}

namespace Torritix.QuickConnect.Common.LongOperation {
    /// <summary>
    /// Provides method to launch long operations from no args
    /// </summary>
    public interface INoArgLongOperationSupport {
        /// <summary>
        /// Launches an action on a pooled thread
        /// </summary>
        /// <param name="action">the action to be launched</param>
        /// <returns>a <c>LongOperation</c></returns>
        LongOperation AsLongOperation(Action action);
    }

    /// <summary>
    /// Provides method to launch long operations from a object
    /// </summary>
    /// <typeparam name="T">the type of the object that will be supplied to method as argument</typeparam>
    public interface IOneArgLongOperationSupport<T> {
        /// <summary>
        /// Launches an action on a pooled thread
        /// </summary>
        /// <param name="action">the action to be launched</param>
        /// <param name="t">the argument of the action</param>
        /// <returns>a <c>LongOperation</c></returns>
        LongOperation AsLongOperation(Action<T> action, T t);
    }
}

namespace Torritix.QuickConnect.RunHistory {
    
    /// <summary>
    /// Run History Property Names.</summary>
    public static class PropertyNames {

        /// <summary>
        /// The run history reads fields and columns by these exact strings, so changing a value
        /// changes which field or column is matched.
        /// </summary>
        public const string Name = "Name";

        public const string ObjectType = "ObjectType";

        /// <summary>
        /// Parent path of object.
        /// </summary>
        public const string ParentPath = "ParentPath";

        /// <summary>
        /// Path of object.
        /// </summary>
        public const string Path = "Path";

        /// <summary>
        /// Attribute operation
        /// </summary>
        public const string AttributeOperation = "Operation";

        /// <summary>
        /// Time of the operation.
        /// </summary>
        public const string OperationTime = "Completed";

        /// <summary>
        /// Actual operation (e.g. Create, Update, etc.).
        /// </summary>
        public const string OperationType = "Operation";

        /// <summary>
        /// Name of the service performing operation.
        /// </summary>
        public const string OperationService = "Quick Connect Service";

        /// <summary>
        /// Name of the workflow.
        /// </summary>
        public const string WorkflowName = "Workflow name";

        /// <summary>
        /// Parent object.
        /// </summary>
        public const string Parent = "Parent";

        /// <summary>
        /// Mapping pair - Source or Target Connection.
        /// </summary>
        public const string MappingPairConn1 = "Connection name:";

        /// <summary>
        /// Mapping pair - Source or Target Object Type.
        /// </summary>
        public const string MappingPairObjType1 = "Object type:";

        /// <summary>
        /// When Source or Target Connection is source.  Text of row.
        /// </summary>
        public const string MappingPairSource = "Connection and object ←";

        /// <summary>
        /// Mapping pair - Source or Target Connection.
        /// </summary>
        public const string MappingPairConn2 = " Connection name:";

        /// <summary>
        /// Mapping pair - Source or Target Object Type.
        /// </summary>
        public const string MappingPairObjType2 = " Object type:";

        /// <summary>
        /// When Source or Target Connection is target.  Text of row.
        /// </summary>
        public const string MappingPairTarget = "Connection and object →";

        /// <summary>
        /// Mapping Direction/Type.  Either Source or Target.
        /// </summary>
        public const string MappingType = "Operation";

        /// <summary>
        /// Started
        /// </summary>
        public const string Started = "Started";

        /// <summary>
        /// Finished
        /// </summary>
        public const string Finished = "Finished";

        /// <summary>
        /// Scheduled or Manual
        /// </summary>
        public const string IsScheduled = "Scheduled";

        /// <summary>
        /// Status.
        /// </summary>
        public const string Status = "Status";

        /// <summary>
        /// Mapping Arrow Direction.
        /// </summary>
        public const string MappingArrows = "MappingArrows";
    }
}
