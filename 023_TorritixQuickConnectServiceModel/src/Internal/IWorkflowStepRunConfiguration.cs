/*
 * Extends the per-connection run configuration with fixed source and target views for one workflow
 * step. It adds the step settings, the connection pair and, for each side, the connection,
 * connector info, used schemas and import attribute names. The inherited methods take a connection
 * id, whereas these properties name the side directly.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface IWorkflowStepRunConfiguration : ISyncRunConfiguration
   {
      WorkflowStep StepConfig { get; }
      LinkedConnectionsPair ConnectionsPairConfiguration { get; }
      Connection SourceConnection { get; }
      Connection TargetConnection { get; }
      QcConnectorInfo SourceConnectorConfig { get; }
      QcConnectorInfo TargetConnectorConfig { get; }
      IDictionary<string, AttributeSchemaCollection> SourceUsedAttributes { get; }
      IDictionary<string, AttributeSchemaCollection> TargetUsedAttributes { get; }
      IDictionary<string, QcAttributeNameCollection> SourceAttributesForImport { get; }
      IDictionary<string, QcAttributeNameCollection> TargetAttributesForImport { get; }
   }
}
