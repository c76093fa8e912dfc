/*
 * Picks the import job for one connection in a test-mode mapping run. On a quick run, the
 * connector space job is returned when the loaded data matches the requested import or the run is
 * an unmapping run. Otherwise a live import is chosen: FullImportJob only when duplicate anchors
 * are an error and the connector lacks cascade import, and ConsiderDuplicateAnchorImportJob in
 * every other case.
 */
using System;

using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs.CommonJobs;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    class TestModeMappingExecutionPlanBuilderBase
    {
        protected IExecutionBase GetImportJob(Guid connectionId, IMappingExecutionStorage executionStorage, IMappingRunContext runContext)
        {
            IExecutionBase importJob;

            ServiceModel.Internal.Connection conn = ConfigManagers.ConnectionConfigManager.GetConnectionById(connectionId);
            QcConnectorInfo connector = Providers.LocalConnectorProvider.GetConnectorInfoById(conn.ConnectorId);

            IQcConnectorConnection connectorConnection = runContext.Connector(connectionId);
            IImportExecutionStorage importStorage = executionStorage.GetImportStorage(connectionId);
            
            // build import
            if (runContext.IsQuickRun)
            {
                ExecutionJobs.ImportFromConnectorSpaceJob importFromConnectorSpace = new ExecutionJobs.ImportFromConnectorSpaceJob(importStorage, runContext.ConnectorSpace(connectionId));
                // On an unmapping run the connector space job is used even when IsImportAvailable
                // is false; on a quick run where neither condition holds, the job built here is
                // dropped.
                if (importFromConnectorSpace.IsImportAvailable || runContext.IsUnmappingRun)
                {
                    return importFromConnectorSpace;
                }
            }
                
            if (conn.DupAnchorStrategy == ServiceModel.Internal.AnchorStrategy.Error
                && !connector.SupportsCascadeImport)
            {
                importJob = new ExecutionJobs.FullImportJob(connectorConnection, importStorage);
            }
            else
            {
                importJob = new ExecutionJobs.CommonJobs.ConsiderDuplicateAnchorImportJob(connectorConnection, importStorage);
            }

            return importJob;
        }
    }
}
