/*
 * Declares the UI's enumerations: kinds of attribute rules, sort keys for connections, mappings
 * and workflows, hub element kinds, sync log entry kinds, run statuses for mappings and workflows,
 * operation kinds and sort direction.
 */
namespace Torritix.QuickConnect.UI.Enums
{
    public enum AttributeRuleType
    {
        Script,
        PVG,
        Attribute,
        Constant
    }

    public enum ConnectionsSort
    {
        Name,
        ConnectorType,
        UsageInSteps
    }

    public enum HubElementType
    {
        DN,
        InitialPopulation,
        Web,
        InitialPassword,
        Permissions
    }

    /// <summary>
    /// Each event is paired with ARS or CS. With no explicit values, the fifteen members take the
    /// values 0 to 14 in declaration order, so inserting a member shifts every later value.
    /// </summary>
    public enum LogItemType
    {
        ImportedFromARS,
        ImportedFromCS,
        ProvisionedToARS,
        ProvisionedToCS,
        Mapped,
        NotMapped,
        NotMappedInMetaverse,
        NotMappedInCS,
        MappingErrors,
        AmbiguityInARS,
        AmbiguityInCS,
        SynchronizedWithARS,
        SynchronizedWithCS,
        DeprovisionedFromARS,
        DeprovisionedFromCS
    }

    public enum MappingRunStatus
    {
        NotRunning,
        TestMode,
        TestModeCompleted,
        ApplyMode,
        ApplyModeCompleted,
        Stopped,
        Error,
        Unknown
    }

    public enum MappingsSort
    {
        ConnectionName,
        ConnectorType,
        UsageInSteps
    }

    public enum OperationType
    {
        Provisioning,
        Deprovisioning,
        Update,
        PasswordSynchronization
    }

    /// <summary>
    /// None comes first and so has the value 0, which means an uninitialized SortType field reads
    /// as None rather than Ascending.
    /// </summary>
    public enum SortType
    {
        None,
        Ascending,
        Descending
    }

    public enum WorkflowRunStatus
    {
        Running,
        NotRunning,
        ReadyToApply,
        Applying,
        Applied,
        Stopped,
        Error
    }

    public enum WorkflowsSort
    {
        Name,
        LastRun,
        StepsCount
    }
}
