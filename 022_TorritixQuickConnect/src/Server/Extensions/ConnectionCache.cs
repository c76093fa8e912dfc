/*
 * Serves object queries for one connection, preferring data imported during the current run over
 * the connector space. A lookup first tries the current execution storage, then the workflow step
 * storages from last to first, source before target, for this connection and object type. When
 * none of these matches, it falls back to the connector space's sub space. The single-argument
 * constructor supplies no storages, so every query made through it goes to the connector space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Extensions
{
    public class ConnectionCache : IQcConnectionCache
    {
        /// <summary>
        /// Searched from the end, so when several steps imported the same connection and object
        /// type, the latest step's storage wins.
        /// </summary>
        private readonly IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages;

        private IImportExecutionStorage currentExecutionStorage;

        public ConnectionCache(IConnectorSpace connectorSpace, IImportExecutionStorage currentExecutionStorage, IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            this.ConnectorSpace = connectorSpace;
            this.currentExecutionStorage = currentExecutionStorage;
            this.previouslyExecutedStepsStorages = previouslyExecutedStepsStorages;
        }

        public ConnectionCache(IConnectorSpace connectorSpace)
        {
            this.ConnectorSpace = connectorSpace;
        }

        public IConnectorSpace ConnectorSpace
        {
            get;
            private set;
        }

        public IEnumerable<SystemEntry> GetObjects(string objectType, QcEntryFilter filter)
        {
            // Passes -1 as the limit; how -1 is read is left to the storage or sub space that
            // receives it.
            return this.GetObjects(objectType, filter, -1);
        }

        public IEnumerable<SystemEntry> GetObjects(string objectType, QcEntryFilter filter, int MaxLimit)
        {
            IImportExecutionStorage importStorageToLoadFrom = this.FindPreviouslyExecutedImportStorge(this.ConnectorSpace.ConnectionId, objectType);
            if (importStorageToLoadFrom != null)
            {
                // Both branches convert the QcEntryFilter the same way, and from a run storage
                // only the not-filtered objects are requested, with the same limit.
                PropertyFilter[] propertiesFilter = ToolsForPropertyFilters.GetPropertyFilters(filter);

                return importStorageToLoadFrom.GetAllNotFilteredObjects(propertiesFilter, MaxLimit);
            }
            else
            {
                // get the sub space
                IConnectorSubSpace subSpace = this.ConnectorSpace.GetSubSpace(objectType);
                return subSpace.GetObjects(ToolsForPropertyFilters.GetPropertyFilters(filter), MaxLimit);
            }
        }

        public int GetObjectsCount(string objectType)
        {
            IImportExecutionStorage importStorageToLoadFrom = this.FindPreviouslyExecutedImportStorge(this.ConnectorSpace.ConnectionId, objectType);
            if (importStorageToLoadFrom != null)
            {
                // The count comes from the same source GetObjects would read, but here without
                // property filters.
                return importStorageToLoadFrom.GetAllNotFilteredObjectsCount();
            }
            else
            {
                return this.ConnectorSpace.GetObjectsCount(objectType);
            }
        }

        public IEnumerable<string> AvailableObjectTypes()
        {
            // Case-insensitive set, so "User" and "user" end up as one entry. The casing kept is
            // that of whichever was added first: the current storage, then steps from last to
            // first, then the connector space.
            HashSet<string> availableObjectTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
          
            if (this.currentExecutionStorage != null)
            {
                availableObjectTypes.Add(this.currentExecutionStorage.ObjectType);
            }

            if (this.previouslyExecutedStepsStorages != null)
            {
                for (int i = this.previouslyExecutedStepsStorages.Count - 1; i >= 0; i--)
                {
                    IWorkflowStepExecutionStorage step = this.previouslyExecutedStepsStorages[i];
                    // Only storages of this connection are counted; steps for other connections
                    // contribute nothing.
                    if (step.SourceImportStorage.ConnectionId == this.ConnectorSpace.ConnectionId && !availableObjectTypes.Contains(step.SourceImportStorage.ObjectType, StringComparer.CurrentCultureIgnoreCase))
                    {
                        availableObjectTypes.Add(step.SourceImportStorage.ObjectType);
                    }

                    if (step.TargetImportStorage.ConnectionId == this.ConnectorSpace.ConnectionId && !availableObjectTypes.Contains(step.TargetImportStorage.ObjectType, StringComparer.CurrentCultureIgnoreCase))
                    {
                        availableObjectTypes.Add(step.TargetImportStorage.ObjectType);
                    }
                }
            }

            // Connector space types are added last, so the result covers them even when no storage
            // exists.
            foreach (string objectType in this.ConnectorSpace.GetObjectTypes())
            {
                availableObjectTypes.Add(objectType);
            }
            
            return availableObjectTypes;
        }

        private IImportExecutionStorage FindPreviouslyExecutedImportStorge(Guid connectionId, string objectType)
        {
            // The current storage is matched by object type alone, without using connectionId, and
            // it is chosen ahead of any step.
            if (this.currentExecutionStorage != null && string.Equals(this.currentExecutionStorage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                return this.currentExecutionStorage;
            }

            if (this.previouslyExecutedStepsStorages != null)
            {
                // going in reverse order and selecting the last step result
                for (int i = this.previouslyExecutedStepsStorages.Count - 1; i >= 0; i--)
                {
                    IWorkflowStepExecutionStorage step = this.previouslyExecutedStepsStorages[i];

                    IImportExecutionStorage sourceStorage = step.SourceImportStorage;
                    if (sourceStorage.ConnectionId == connectionId && string.Equals(sourceStorage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
                    {
                        return sourceStorage;
                    }

                    IImportExecutionStorage destinationStorage = step.TargetImportStorage;
                    if (destinationStorage.ConnectionId == connectionId && string.Equals(destinationStorage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
                    {
                        return destinationStorage;
                    }
                }
            }

            // A null result makes GetObjects and GetObjectsCount fall back to the connector space.
            return null;
        }
    }
}
