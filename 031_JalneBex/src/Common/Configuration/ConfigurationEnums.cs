/*
 * Enumerations that configuration objects use to choose modes: text case, how sync history is
 * cleared, condition operators, deprovisioning actions and criteria, handling of unmapped
 * references, rule entry kinds, sync settings kinds, threshold kinds and value-generation rules.
 */
namespace JalneBex.Common.Configuration
{
    using System;

    public enum Case
    {
        Uppercase,
        Lowercase,
    }

    public enum ClearSyncHistorySettingsType
    {
        AllRecords,
        OlderThanDays,
    }

    public enum ConditionOperator
    {
        Contains,
        NotContain,
        Equals,
        NotEqual,
        BeginsWith,
        NotBeginWith,
        EndsWith,
        NotEndWith,
        IsPresent,
        IsNotPresent,
    }

    public enum DeprovisionAction
    {
        Delete,
        Deprovision,
        Modify,
    }

    /// <summary>
    /// The Flags attribute lets criteria combine bitwise, so members are powers of two and None is
    /// 0; IsDeleted | MeetsConditions gives 5, and HasFlag(None) is true for any value.
    /// </summary>
    [Flags]
    public enum DeprovisionCriteria
    {
        None = 0,
        IsDeleted = 1,
        IsDeprovisioned = 2,
        MeetsConditions = 4,
    }

    public enum NotMappedReferencesAction
    {
        Keep,
        Remove,
    }

    public enum RuleEntryType
    {
        Attribute,
        Text,
    }

    public enum SyncSettingsType
    {
        Provision,
        Update,
        Deprovision,
    }

    public enum ThresholdType
    {
        NumberOfOperations,
        PercentOfScope,
    }

    public enum ValueGenerationRuleType
    {
        AttributeValue,
        Rule,
        Script,
        StringValue,
        NullValue,
    }
}
