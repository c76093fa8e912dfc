/*
 * Describes the configuration snapshot that a sync run used. The base interface looks up the
 * connection, connector, used attributes and import attributes by connection id. The workflow step
 * variant also exposes these as fixed source and target properties, next to the step and its
 * connections pair.
 */
using JalneBex.Common.Configuration;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.SyncHistory
{
    public interface ISyncRunConfiguration
    {
        LinkedObjectTypesPair LinkedTypesPairConfiguration { get; }
        Connection Connection(System.Guid connectionId);
        ConnectorInfo ConnectorConfig(System.Guid connectionId);
        AttributeSchemaCollection UsedAttributes(System.Guid connectionId);
        QcAttributeNameCollection AttributesForImport(System.Guid connectionId);
    }

    /// <summary>
    /// The configuration a mapping run used: both sides of one linked object types pair.
    /// </summary>
    public interface IMappingRunConfiguration : ISyncRunConfiguration
    {
    }

    /// <summary>
    /// Mapping runs have only the lookups by connection id, because IMappingRunConfiguration adds
    /// nothing to the base interface.
    /// </summary>
    public interface IWorkflowStepRunConfiguration : ISyncRunConfiguration
    {
        WorkflowStep StepConfig { get; }
        LinkedConnectionsPair ConnectionsPairConfiguration { get; }

        Connection SourceConnection { get; }
        Connection TargetConnection { get; }

        ConnectorInfo SourceConnectorConfig { get; }
        ConnectorInfo TargetConnectorConfig { get; }

        AttributeSchemaCollection SourceUsedAttributes { get; }
        AttributeSchemaCollection TargetUsedAttributes { get; }

        QcAttributeNameCollection SourceAttributesForImport { get; }
        QcAttributeNameCollection TargetAttributesForImport { get; }
    }
}
