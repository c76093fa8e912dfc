/*
 * Serves one workflow step run: it loads reference attributes, finds parent objects, computes
 * reference operation values and creates test-mode operations. Reference attributes are fetched
 * from the source or target connector only when the matching import storage does not yet list them
 * as loaded, and then read back from that storage. Parent lookups try the import storage cache
 * first, then the connector space by path, then a stub entry; the result is reimported and cached.
 * The mapping dictionary is built on first use and reused for the rest of the run, and operation
 * ids come from a counter kept by each instance.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torritix.QuickConnect.ConnectorSpace;
    using Torritix.QuickConnect.ExecutionStorage;
    using Torritix.QuickConnect.MappingStorage;
    using Torritix.QuickConnect.Server.Calculators;
    using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// The Operation Calculator Helper created on step run time
    /// </summary>
    internal class WorkflowStepOperationCalculatorHelper : IOperationCalculatorHelper
    {
        /// <summary>
        /// Filter key used by GetParent to find the connector space object whose Path equals the
        /// root object's ParentPath.
        /// </summary>
        private static readonly QcPropertyDescriptor pathDescriptor = new QcPropertyPropertyDescriptor("Path");

        private readonly IWorkflowStepRunContext currentStepRunContext;
        /// <summary>
        /// Created once from the step's execution storage; every reference value request goes
        /// through it together with the lazily built mapping dictionary.
        /// </summary>
        private readonly IReferenceOperationValuesCalculator referencesCalculator;
        /// <summary>
        /// Searched from the last entry to the first, so when several earlier steps match, the most
        /// recently added one wins.
        /// </summary>
        private readonly IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages;

        /// <summary>
        /// GetNextOperationId returns the current value and then increments it, so operations get
        /// ids 1, 2, 3 and so on for each helper instance.
        /// </summary>
        private int operationsCounter = 1;

        /// <summary>
        /// Stays null until CurrentStepMappingDictionary is first read; after that it is filled
        /// once and never rebuilt.
        /// </summary>
        private MappingDictionary mappingDictionary;

        public WorkflowStepOperationCalculatorHelper(IWorkflowStepRunContext currentStepRunContext, IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            this.currentStepRunContext = currentStepRunContext;
            // Requires a non-null run context with an execution storage, because the calculator is
            // created here rather than on first use.
            this.referencesCalculator = currentStepRunContext.ExecutionStorage.CreateReferencesCalculator();
            this.previouslyExecutedStepsStorages = previouslyExecutedStepsStorages;
        }

        public IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(
            SystemEntry sourceObject, string sourceAttrName, QcAttributeNameCollection sourceAttrsToLoad,
            SystemEntry targetObject, string targetAttrName, QcAttributeNameCollection targetAttrsToLoad, OperationType opType, ReferencesSyncOptions options, bool backSync)
        {
            // Both sides' reference attributes are loaded into their import storages before the
            // mapping dictionary is used, so the calculator can read their values from storage.
            this.EnsureReferenceAttributesLoaded(sourceObject, sourceAttrName, sourceAttrsToLoad, targetObject, targetAttrName, targetAttrsToLoad);

            MappingDictionary mappings = this.CurrentStepMappingDictionary;
            // Back-sync swaps roles: the target object and attribute are passed in the source
            // slots, and the final flag is true.
            if (backSync)
            {
                return this.referencesCalculator.GetSingleValuedRefAttrOperationValue(mappings, targetObject, targetAttrName, sourceObject, sourceAttrName, opType, options, true);
            }

            return this.referencesCalculator.GetSingleValuedRefAttrOperationValue(mappings, sourceObject, sourceAttrName, targetObject, targetAttrName, opType, options, false);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            SystemEntry sourceObject, string sourceAttrName,
            QcAttributeNameCollection sourceAttrsToLoad, SystemEntry targetObject,
            string targetAttrName, QcAttributeNameCollection targetAttrsToLoad, OperationType opType, ReferencesSyncOptions options, bool backSync)
        {
            this.EnsureReferenceAttributesLoaded(sourceObject, sourceAttrName, sourceAttrsToLoad, targetObject, targetAttrName, targetAttrsToLoad);

            MappingDictionary mappings = this.CurrentStepMappingDictionary;
            // Same role swap as the single-valued case, so back-sync values are computed from
            // target to source.
            if (backSync)
            {
                return this.referencesCalculator.GetReferenceOperationValues(mappings, targetObject, targetAttrName, sourceObject, sourceAttrName, opType, options, true);
            }

            return this.referencesCalculator.GetReferenceOperationValues(mappings, sourceObject, sourceAttrName, targetObject, targetAttrName, opType, options, false);
        }

        /// <summary>
        /// Returns the Path of a target object mapped on the source object's parent, or null when
        /// the source is null or its parent has no mapping.
        /// </summary>
        public string GetMappingBasedTargetParentPath(SystemEntry sourceObject)
        {
            if (sourceObject != null)
            {
                MappingDictionary mappingDict = this.CurrentStepMappingDictionary;
                // When several target objects are mapped on the same parent path, only the first
                // one returned is used.
                SystemEntry targetParent = mappingDict.GetTargetObjectsMappedOn(sourceObject.ParentPath).FirstOrDefault();
                if (targetParent != null)
                {
                    return targetParent.Path;
                }
            }

            return null;
        }

        public IEnumerable<SystemEntry> GetSourceReferenceAttributeValues(SystemEntry rootObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            if (rootObject != null)
            {
                IImportExecutionStorage importStorage = this.currentStepRunContext.ExecutionStorage.SourceImportStorage;
                // Loads the attribute from the source connector only if the source import storage
                // lacks it, then serves the references from storage.
                EnsureReferenceAttributeLoaded(rootObject, attributeName, attributesToLoad, importStorage, this.currentStepRunContext.SourceConnector);
                return importStorage.GetReferences(rootObject, attributeName);
            }

            // A null root gives a shared empty sequence rather than null, so callers can enumerate
            // the result without checking.
            return UnifiedConnectorModel.Internal.EmptyArray<SystemEntry>.Instance;
        }

        public IEnumerable<SystemEntry> GetTargetReferenceAttributeValues(SystemEntry rootObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            if (rootObject != null)
            {
                IImportExecutionStorage importStorage = this.currentStepRunContext.ExecutionStorage.TargetImportStorage;
                // Same pattern as the source side, but uses the target storage and target
                // connector.
                EnsureReferenceAttributeLoaded(rootObject, attributeName, attributesToLoad, importStorage, this.currentStepRunContext.TargetConnector);
                return importStorage.GetReferences(rootObject, attributeName);
            }

            return UnifiedConnectorModel.Internal.EmptyArray<SystemEntry>.Instance;
        }

        public SystemEntry GetSourceObjectParent(SystemEntry rootObject, QcAttributeNameCollection attributesToLoad, string preferredObjectType)
        {
            IImportExecutionStorage importStorage = this.currentStepRunContext.ExecutionStorage.SourceImportStorage;
            IQcConnectorConnection connector = this.currentStepRunContext.SourceConnector;
            IConnectorSpace connectorSpace = this.currentStepRunContext.SourceConnectorSpace;

            // Source-side inputs for the shared lookup chain in GetParent.
            return GetParent(rootObject, attributesToLoad, preferredObjectType, importStorage, connector, connectorSpace);
        }

        public SystemEntry GetTargetObjectParent(SystemEntry rootObject, QcAttributeNameCollection attributesToLoad, string preferredObjectType)
        {
            IImportExecutionStorage importStorage = this.currentStepRunContext.ExecutionStorage.TargetImportStorage;
            IQcConnectorConnection connector = this.currentStepRunContext.TargetConnector;
            IConnectorSpace connectorSpace = this.currentStepRunContext.TargetConnectorSpace;

            // Target-side inputs for the shared lookup chain in GetParent.
            return GetParent(rootObject, attributesToLoad, preferredObjectType, importStorage, connector, connectorSpace);
        }

        public IOperation CreateOperation(SystemEntry sourceObject, SystemEntry targetObject, Request request, Request backSyncRequest, OperationType opType)
        {
            // Each call takes a new id from the counter, so ids stay unique among operations
            // created by this helper.
            return new TestModeOperation
            {
                WorkflowRunId = this.currentStepRunContext.WorkflowRunId,
                WorkflowStepRunId = this.currentStepRunContext.StepRunId,
                SourceConnectionId = this.currentStepRunContext.StepConfig.SourceConnectionId,
                TargetConnectionId = this.currentStepRunContext.StepConfig.TargetConnectionId,
                OperationId = this.GetNextOperationId(),
                SourceObject = sourceObject,
                TargetObject = targetObject,
                OperationRequest = request,
                BackSyncRequest = backSyncRequest,
                Type = opType
            };
        }

        public IMergeStorage MergeStorage
        {
            get
            {
                // Resolved on every read from the current step's linked types pair id; nothing is
                // cached.
                return this.currentStepRunContext.MappingStorage.GetSubStorage(this.currentStepRunContext.StepConfig.LinkedObjectTypesPairId);
            }
        }

        public int GetNextOperationId()
        {
            return this.operationsCounter++;
        }

        /// <summary>
        /// Finds the root object's parent in this order: the import storage's cached parent, then
        /// the connector space object whose Path matches, then a stub. A reimported result is
        /// cached. Returns null for a null root or when the reimport returns null.
        /// </summary>
        private static SystemEntry GetParent(SystemEntry rootObject, QcAttributeNameCollection attributesToLoad, string preferredObjectType, IImportExecutionStorage importStorage, IQcConnectorConnection connector, IConnectorSpace connectorSpace)
        {
            if (rootObject != null)
            {
                SystemEntry cachedParent = importStorage.GetParent(rootObject);
                if (cachedParent != null)
                {
                    return cachedParent;
                }

                // At most one object is requested, which is enough for an exact path match.
                var filters = new[] { new PropertyFilter(pathDescriptor, rootObject.ParentPath) };
                SystemEntry csParent = connectorSpace.GetObjects(filters, 1).FirstOrDefault();
                if (csParent == null)
                {
                    // If the connector space has no such object, a stub with only Path and the
                    // caller's preferred object type is built so the connector can still reimport
                    // it.
                    csParent = new SystemEntry { Path = rootObject.ParentPath, ObjectType = preferredObjectType };
                }

                // Runs for connector space hits too, so the returned parent always carries the
                // requested attributesToLoad from the connector.
                csParent = connector.ReimportObject(csParent, attributesToLoad);

                if (csParent != null)
                {
                    // Cached against the root object, so the next lookup for the same root returns
                    // without calling the connector.
                    importStorage.SaveParent(rootObject, csParent);
                    return csParent;
                }
            }

            return null;
        }

        private static void EnsureReferenceAttributeLoaded(SystemEntry rootObject, string attributeName, QcAttributeNameCollection attrsToLoad, IImportExecutionStorage storage, IQcConnectorConnection connector)
        {
            if (rootObject != null)
            {
                QcAttributeNameCollection loadedReferenceAttributes = storage.GetLoadedReferenceAttributes(rootObject);
                // The connector call is skipped when the storage already lists the attribute as
                // loaded for this object.
                if (!loadedReferenceAttributes.Contains(attributeName))
                {
                    storage.ImportReferences(rootObject, attributeName, connector.GetObjectReferenceAttributeValues(rootObject, attributeName, attrsToLoad));
                }
            }
        }

        private MappingDictionary CurrentStepMappingDictionary
        {
            get
            {
                if (this.mappingDictionary == null)
                {
                    // The field must be assigned before FillMappingDictionary runs, because that
                    // method writes into this.mappingDictionary directly.
                    this.mappingDictionary = this.currentStepRunContext.ExecutionStorage.CreateMappingDictionary();
                    this.FillMappingDictionary();
                }

                return this.mappingDictionary;
            }
        }

        private void EnsureReferenceAttributesLoaded(SystemEntry sourceObject, string sourceAttrName, QcAttributeNameCollection sourceAttrsToLoad, SystemEntry targetObject, string targetAttrName, QcAttributeNameCollection targetAttrsToLoad)
        {
            // Each side is checked on its own, so one null object still lets the other side load.
            if (sourceObject != null)
            {
                IImportExecutionStorage sourceStorage = this.currentStepRunContext.ExecutionStorage.SourceImportStorage;
                IQcConnectorConnection sourceConnector = this.currentStepRunContext.SourceConnector;

                EnsureReferenceAttributeLoaded(sourceObject, sourceAttrName, sourceAttrsToLoad, sourceStorage, sourceConnector);
            }

            if (targetObject != null)
            {
                IImportExecutionStorage targetStorage = this.currentStepRunContext.ExecutionStorage.TargetImportStorage;
                IQcConnectorConnection targetConnector = this.currentStepRunContext.TargetConnector;
                EnsureReferenceAttributeLoaded(targetObject, targetAttrName, targetAttrsToLoad, targetStorage, targetConnector);
            }
        }

        private void FillMappingDictionary()
        {
            // Goes through every linked types pair of the connection pair and adds its mapping
            // data from one of three places: the current step's storage, an earlier step's storage
            // in test mode, or the stored mappings read with connector spaces.
            LinkedConnectionsPair connectionPairConfiguration = this.currentStepRunContext.ExecutionStorage.RunConfiguration.ConnectionsPairConfiguration;
            WorkflowStep thisStepConfiguration = this.currentStepRunContext.StepConfig;

            foreach (LinkedObjectTypesPair typesPair in connectionPairConfiguration.LinkedObjectTypePairs)
            {
                // For the pair this step runs, mapping data comes from the current execution
                // storage, with the flag false.
                if (typesPair.Id == thisStepConfiguration.LinkedObjectTypesPairId)
                {
                    // add data about current objects
                    this.mappingDictionary.AddDataFrom(this.currentStepRunContext.ExecutionStorage, false);
                }
                else if (this.currentStepRunContext.Mode == ExecutionMode.TestMode)
                {
                    // adding mapping data from prev executed steps
                    IWorkflowStepExecutionStorage executedStepStorage = this.FindPrevExecutedStorageWithTypesPair(typesPair);
                    // An earlier step that ran the same types pair supplies the data. The flag is
                    // true when its source connection is not this step's source connection.
                    if (executedStepStorage != null)
                    {
                        // add data about objects imported in prev executed steps
                        this.mappingDictionary.AddDataFrom(executedStepStorage, thisStepConfiguration.SourceConnectionId != executedStepStorage.SourceImportStorage.ConnectionId);
                    }
                    else
                    {
                        // try get existing objects mapping information from prev execution storages
                        IImportExecutionStorage prevExecutedImportStorgeForSource = this.FindPreviouslyExecutedImportStorge(thisStepConfiguration.SourceConnectionId, typesPair.ObjectType[thisStepConfiguration.SourceConnectionId]);
                        IImportExecutionStorage prevExecutedImportStorgeForTarget = this.FindPreviouslyExecutedImportStorge(thisStepConfiguration.TargetConnectionId, typesPair.ObjectType[thisStepConfiguration.TargetConnectionId]);

                        // Either storage may be null; the called method uses the connector space
                        // for any side that has no storage.
                        this.AddDataToMappingDictionaryFromImportStoragesOrConnectorSpaces(typesPair, prevExecutedImportStorgeForSource, prevExecutedImportStorgeForTarget);
                    }
                }
                else
                {
                    // add data about existing objects
                    this.AddDataToMappingDictionaryFromImportStoragesOrConnectorSpaces(typesPair, null, null);
                }
            }
        }

        private IWorkflowStepExecutionStorage FindPrevExecutedStorageWithTypesPair(LinkedObjectTypesPair typesPair)
        {
            // Newest to oldest; a step matches only when both its connection pair id and its types
            // pair id equal those of the given pair.
            for (int i = this.previouslyExecutedStepsStorages.Count - 1; i >= 0; i--)
            {
                IWorkflowStepExecutionStorage executedStorage = this.previouslyExecutedStepsStorages[i];

                LinkedObjectTypesPair linkedTypes = executedStorage.RunConfiguration.LinkedTypesPairConfiguration;
                if (linkedTypes.LinkedConnectionsPairId == typesPair.LinkedConnectionsPairId && linkedTypes.Id == typesPair.Id)
                {
                    return executedStorage;
                }
            }

            return null;
        }

        private IImportExecutionStorage FindPreviouslyExecutedImportStorge(Guid connectionId, string objectType)
        {
            // Each earlier step's source import storage is checked before its target one, and
            // later steps are checked before earlier ones.
            for (int i = this.previouslyExecutedStepsStorages.Count - 1; i >= 0; i--)
            {
                IWorkflowStepExecutionStorage executedStorage = this.previouslyExecutedStepsStorages[i];
                IImportExecutionStorage executedImportStorage = executedStorage.SourceImportStorage;
                // Object types compare without regard to case, so for example "User" and "user"
                // match.
                if (executedImportStorage.ConnectionId == connectionId && string.Equals(executedImportStorage.ObjectType, objectType, System.StringComparison.OrdinalIgnoreCase))
                {
                    return executedImportStorage;
                }

                executedImportStorage = executedStorage.TargetImportStorage;
                if (executedImportStorage.ConnectionId == connectionId && string.Equals(executedImportStorage.ObjectType, objectType, System.StringComparison.OrdinalIgnoreCase))
                {
                    return executedImportStorage;
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses data sources per side: an earlier import storage when one was found, otherwise
        /// the connector subspace for the pair's object type on that connection. Data is read
        /// through the pair's own mapping substorage and then through every shared mapping
        /// substorage the run context returns for the pair.
        /// </summary>
        private void AddDataToMappingDictionaryFromImportStoragesOrConnectorSpaces(LinkedObjectTypesPair typesPair, IImportExecutionStorage prevExecutedImportStorgeForSource, IImportExecutionStorage prevExecutedImportStorgeForTarget)
        {
            WorkflowStep stepConfiguration = this.currentStepRunContext.StepConfig;
            // Uses the substorage of the pair being added, which may differ from the current
            // step's pair.
            IMappingSubStorage mappingSubStorage = this.currentStepRunContext.MappingStorage.GetSubStorage(typesPair.Id);

            if (prevExecutedImportStorgeForSource != null && prevExecutedImportStorgeForTarget != null)
            {
                // use prev executed import storges as data source (connector spaces not required)
                this.mappingDictionary.AddDataFrom(mappingSubStorage, prevExecutedImportStorgeForSource, prevExecutedImportStorgeForTarget);
                foreach (ISharedMappingSubStorage sharedMappingStorage in this.currentStepRunContext.GetSharedMappingSubStorages(typesPair))
                {
                    this.mappingDictionary.AddDataFrom(sharedMappingStorage, prevExecutedImportStorgeForSource, prevExecutedImportStorgeForTarget);
                }
            }
            else if (prevExecutedImportStorgeForSource != null)
            {
                // partially use prev executed import storges and target connector space
                var csTarget = this.currentStepRunContext.TargetConnectorSpace.GetSubSpace(typesPair.ObjectType[stepConfiguration.TargetConnectionId]);
                // The source side comes from the earlier import storage and the target side from
                // the target connector subspace.
                this.mappingDictionary.AddDataFrom(mappingSubStorage, prevExecutedImportStorgeForSource, csTarget);
                foreach (ISharedMappingSubStorage sharedMappingStorage in this.currentStepRunContext.GetSharedMappingSubStorages(typesPair))
                {
                    this.mappingDictionary.AddDataFrom(sharedMappingStorage, prevExecutedImportStorgeForSource, csTarget);
                }
            }
            else if (prevExecutedImportStorgeForTarget != null)
            {
                // partially use prev executed import storges and source connector space
                var csSource = this.currentStepRunContext.SourceConnectorSpace.GetSubSpace(typesPair.ObjectType[stepConfiguration.SourceConnectionId]);
                // Mirror case: the source connector subspace is paired with the earlier target
                // import storage.
                this.mappingDictionary.AddDataFrom(mappingSubStorage, csSource, prevExecutedImportStorgeForTarget);
                foreach (ISharedMappingSubStorage sharedMappingStorage in this.currentStepRunContext.GetSharedMappingSubStorages(typesPair))
                {
                    this.mappingDictionary.AddDataFrom(sharedMappingStorage, csSource, prevExecutedImportStorgeForTarget);
                }
            }
            else
            {
                // With no earlier storages, both sides come from connector subspaces picked by the
                // pair's object type on each connection.
                var csSource = this.currentStepRunContext.SourceConnectorSpace.GetSubSpace(typesPair.ObjectType[stepConfiguration.SourceConnectionId]);
                var csTarget = this.currentStepRunContext.TargetConnectorSpace.GetSubSpace(typesPair.ObjectType[stepConfiguration.TargetConnectionId]);

                this.mappingDictionary.AddDataFrom(mappingSubStorage, csSource, csTarget);
                foreach (ISharedMappingSubStorage sharedMappingStorage in this.currentStepRunContext.GetSharedMappingSubStorages(typesPair))
                {
                    this.mappingDictionary.AddDataFrom(sharedMappingStorage, csSource, csTarget);
                }
            }
        }
    }
}
