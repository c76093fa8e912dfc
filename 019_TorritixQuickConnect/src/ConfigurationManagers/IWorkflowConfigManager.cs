/*
 * Declares the contract for workflow configurations: list all, list by name filter, fetch or
 * delete by Guid, and save one.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IWorkflowConfigManager
    {
        Workflow[] EnumerateWorkflows();

        Workflow[] GetWorkflowsByNameFilter(string nameFilter);

        Workflow GetWorkflowById(Guid id);

        void SaveWorkflow(Workflow workflow);

        void DeleteWorkflow(Guid id);
    }
}
