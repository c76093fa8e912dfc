/*
 * Runs an import step by getting a duplicate-anchor importer from the import execution storage and
 * handing it to the inherited import routine.
 */
using Torritix.QuickConnect.ExecutionStorage;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs.CommonJobs
{
    class ConsiderDuplicateAnchorImportJob : ImportJobBase
    {
        public ConsiderDuplicateAnchorImportJob(IQcConnectorConnection connector, IImportExecutionStorage importStorage) : base(connector, importStorage)
        {
        }


        public override void Execute()
        {
            // The importer is requested from storage on every Execute call.
            this.ExecuteImport(this.importStorage.CreateConsiderDuplicateAnchorImporter());
        }

    }
}
