/*
 * Presents one workflow step run's counters as a fixed set of QcCounter objects, each paired with
 * a display description. The constructor looks up most counters in the supplied collection by
 * counter type and by source or target connection id. The step-specific counters are looked up
 * through well-known descriptors instead, and their descriptions depend on the step type. The
 * in-scope counters are not looked up; they are computed as imported minus filtered. A counter
 * missing from the collection becomes a QcCounter over null, which reads as zero and not
 * completed, so callers can read every property without null checks.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Wrapper over a possibly null internal counter, so a counter absent from a run still has a
    /// description and safe default values.
    /// </summary>
    public class QcCounter
    {
        readonly IQcCounter internalCounter;
        readonly string description;

        /// <summary>
        /// counter is null when the lookup in QcWorkflowStepRunCounters found nothing.
        /// </summary>
        internal QcCounter(IQcCounter counter, string description)
        {
            internalCounter = counter;
            this.description = description;
        }

        public int Value
        {
            get
            {
                // An absent counter reads as 0.
                if (internalCounter == null) return 0;
                return internalCounter.Value;
            }
        }

        public string Description
        {
            get { return description; }
        }

        public bool IsCompleted
        {
            get
            {
                // An absent counter is never reported as completed.
                if (internalCounter == null) return false;
                return internalCounter.IsCompleted;
            }
        }

        public bool DetailsAvailable
        {
            get
            {
                // Reports the wrapped counter's IsCounterResultsAvailable flag, or false when
                // there is none.
                if (internalCounter == null) return false;
                return internalCounter.IsCounterResultsAvailable;
            }
        }

        /// <summary>
        /// May be null; internal callers must check before using it.
        /// </summary>
        internal IQcCounter InternalCounter
        {
            get { return internalCounter; }
        }
    }

    public class QcWorkflowStepRunCounters
    {
        /// <summary>
        /// Fixed display texts attached to each counter. Source and target variants differ only in
        /// their last words.
        /// </summary>
        private const string ProcessedSrcObjDescription =
            "Processed objects in source";

        private const string ProcessedSrcObjWithInfoDescription =
            "Processed objects selected or merged from duplicates in source";

        private const string ProcessedTgtObjDescription = "Processed objects in target";

        private const string ProcessedTgtObjWithInfoDescription =
            "Processed objects selected or merged from duplicates in target";

        private const string SrcObjOutOfScopeDescription = "Objects not meeting scope conditions in source";

        private const string TgtObjOutOfScopeDescription = "Objects not meeting scope conditions in target";

        private const string SrcObjInOfScopeDescription = "Objects meeting scope conditions in source";

        private const string TgtObjInOfScopeDescription = "Objects meeting scope conditions in target";

        private const string MappedObjDescription = "Mapped objects";

        private const string NotMappedSrcObjDescription = "Not mapped objects in source";

        private const string NotMappedTgtObjDescription = "Not mapped objects in target";

        private const string ObjToMapDescription = "Objects to map";

        private const string SrcAmbiguitiesDescription = "Ambiguities in source";

        private const string TgtAmbiguitiesDescription = "Ambiguities in target";

        private const string ObjToProvisionDescription = "Objects to be provisioned";

        private const string ObjToUpdateDescription = "Objects to be updated";

        private const string ObjToDeprovisionDescription = "Objects to be deprovisioned";

        private const string ProvisionRequestErrorsDescription = "Provisioning request errors";

        private const string UpdateRequestErrorsDescription = "Updating request errors";

        private const string DeprovisionRequestErrorsDescription = "Deprovisioning request errors";

        private const string ObjMappedThisRunDescription = "Objects mapped in this run";

        private const string ProvisionedObjDescription = "Objects provisioned in this run";

        private const string ProvisionErrorsDescription = "Provisioning errors";

        private const string UpdatedObjDescription = "Objects updated in this run";

        private const string UpdateErrorsDescription = "Updating errors";

        private const string DeprovisionedObjDescription = "Objects deprovisioned in this run";

        private const string DeprovisionErrorsDescription = "Deprovisioning errors";


        /// <summary>
        /// This and the next three helpers map the step type to a description. Any type other than
        /// Provision, Update or Deprovision throws InvalidOperationException. The constructor calls
        /// all four, so such a step type makes construction fail.
        /// </summary>
        private static string GetTestModeOperationsCounterDescription(SyncSettingsType stepType)
        {
            switch (stepType)
            {
                case SyncSettingsType.Provision:
                    return ObjToProvisionDescription;
                case SyncSettingsType.Update:
                    return ObjToUpdateDescription;
                case SyncSettingsType.Deprovision:
                    return ObjToDeprovisionDescription;
                default:
                    throw new InvalidOperationException();
            }
        }

        private static string GetOperationCreationErrorsCounterDescription(SyncSettingsType stepType)
        {
            switch (stepType)
            {
                case SyncSettingsType.Provision:
                    return ProvisionRequestErrorsDescription;
                case SyncSettingsType.Update:
                    return UpdateRequestErrorsDescription;
                case SyncSettingsType.Deprovision:
                    return DeprovisionRequestErrorsDescription;
                default:
                    throw new InvalidOperationException();
            }
        }

        private static string GetSuccessOperationsCounterDescription(SyncSettingsType stepType)
        {
            switch (stepType)
            {
                case SyncSettingsType.Provision:
                    return ProvisionedObjDescription;
                case SyncSettingsType.Update:
                    return UpdatedObjDescription;
                case SyncSettingsType.Deprovision:
                    return DeprovisionedObjDescription;
                default:
                    throw new InvalidOperationException();
            }
        }

        private static string GetFailedOperationsCounterDescription(SyncSettingsType stepType)
        {
            switch (stepType)
            {
                case SyncSettingsType.Provision:
                    return ProvisionErrorsDescription;
                case SyncSettingsType.Update:
                    return UpdateErrorsDescription;
                case SyncSettingsType.Deprovision:
                    return DeprovisionErrorsDescription;
                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Counters looked up with the source connection id. The not-filtered one is computed in
        /// the constructor.
        /// </summary>
        private readonly QcCounter sourceImportedObjectsCounter;
        private readonly QcCounter sourceImportedObjectsFormedFromDuplicates;
        private readonly QcCounter sourceFilteredObjectsCounter;
        private readonly QcCounter sourceNotFilteredObjectsCounter;
        private readonly QcCounter sourceNotMappedObjectsCounter;
        private readonly QcCounter sourceAmbiguityObjectsCounter;

        /// <summary>
        /// The same counter types as above, looked up with the target connection id.
        /// </summary>
        private readonly QcCounter targetImportedObjectsCounter;
        private readonly QcCounter targetImportedObjectsFormedFromDuplicatesesCounter;
        private readonly QcCounter targetFilteredObjectsCounter;
        private readonly QcCounter targetNotFilteredObjectsCounter;
        private readonly QcCounter targetNotMappedObjectsCounter;
        private readonly QcCounter targetAmbiguityObjectsCounter;

        /// <summary>
        /// The mapping counters come in pairs: the unsuffixed field uses the source connection id,
        /// and the field ending in 1 uses the target id with the same description.
        /// </summary>
        private readonly QcCounter alreadyMappedObjectsCounter;
        private readonly QcCounter alreadyMappedObjectsCounter1;

        private readonly QcCounter objectsToMapCounter;
        private readonly QcCounter objectsToMapCounter1;

        private readonly QcCounter mappedObjectsCounter;
        private readonly QcCounter mappedObjectsCounter1;

        /// <summary>
        /// Step-specific counters use well-known descriptors with no connection id, so they are
        /// shared across sides.
        /// </summary>
        private readonly QcCounter testModeOperationsCounter;
        private readonly QcCounter operationCreationErrorsCounter;
        private readonly QcCounter successOperationsCounter;
        private readonly QcCounter failedOperationsCounter;

        /// <summary>
        /// Each lookup below reuses the single counter variable, and each TryGetValue call
        /// reassigns it through its out parameter.
        /// </summary>
        internal QcWorkflowStepRunCounters(
            QcCounterCollection counters,
            Guid sourceConnectionId,
            Guid targetConnectionId,
            SyncSettingsType stepType)
        {
            // True only when the collection holds no counters at all. It says nothing about
            // whether a particular lookup below succeeded.
            IsEmpty = (counters.Count == 0);

            // Calculate Source Counters
            IQcCounter counter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, sourceConnectionId), out counter);
            sourceImportedObjectsCounter = new QcCounter(counter, ProcessedSrcObjDescription);

            counters.TryGetValue(
                new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, sourceConnectionId),
                out counter);
            sourceImportedObjectsFormedFromDuplicates = new QcCounter(counter, ProcessedSrcObjWithInfoDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, sourceConnectionId), out counter);
            sourceFilteredObjectsCounter = new QcCounter(counter, SrcObjOutOfScopeDescription);

            // In-scope count = imported − filtered. For example, 120 imported and 20 filtered
            // gives 100. The completion and details flags come from the imported counter only.
            // This must run after both source counters above are assigned, since it reads their
            // values.
            var sourceNotFilteredCounter =
                new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotFilteredObjects,
                    sourceConnectionId),
                    sourceImportedObjectsCounter.Value - sourceFilteredObjectsCounter.Value,
                    sourceImportedObjectsCounter.IsCompleted,
                    sourceImportedObjectsCounter.DetailsAvailable);

            // This QcCounter always wraps a computed counter, so its InternalCounter is never
            // null, even when the source counters were missing and it reads 0.
            sourceNotFilteredObjectsCounter = new QcCounter(sourceNotFilteredCounter, SrcObjInOfScopeDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, sourceConnectionId), out counter);
            sourceNotMappedObjectsCounter = new QcCounter(counter, NotMappedSrcObjDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, sourceConnectionId), out counter);
            sourceAmbiguityObjectsCounter = new QcCounter(counter, SrcAmbiguitiesDescription);

            // Calculate Target Counters
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, targetConnectionId), out counter);
            targetImportedObjectsCounter = new QcCounter(counter, ProcessedTgtObjDescription);

            counters.TryGetValue(
                new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, targetConnectionId),
                out counter);
            targetImportedObjectsFormedFromDuplicatesesCounter =
                new QcCounter(counter, ProcessedTgtObjWithInfoDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, targetConnectionId), out counter);
            targetFilteredObjectsCounter = new QcCounter(counter, TgtObjOutOfScopeDescription);

            // Same derivation as for the source side, using the target imported and filtered
            // counters. For example, 50 imported and 50 filtered gives 0 in scope.
            var targetNotFilteredCounter =
                new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotFilteredObjects,
                    targetConnectionId),
                    targetImportedObjectsCounter.Value - targetFilteredObjectsCounter.Value,
                    targetImportedObjectsCounter.IsCompleted,
                    targetImportedObjectsCounter.DetailsAvailable);

            targetNotFilteredObjectsCounter = new QcCounter(targetNotFilteredCounter, TgtObjInOfScopeDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, targetConnectionId), out counter);
            targetNotMappedObjectsCounter = new QcCounter(counter, NotMappedTgtObjDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, targetConnectionId), out counter);
            targetAmbiguityObjectsCounter = new QcCounter(counter, TgtAmbiguitiesDescription);

            // Common mapping counters
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, sourceConnectionId), out counter);
            // Both sides get the same MappedObjDescription; only the connection id used in the
            // lookup differs.
            alreadyMappedObjectsCounter = new QcCounter(counter, MappedObjDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, targetConnectionId), out counter);
            alreadyMappedObjectsCounter1 = new QcCounter(counter, MappedObjDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, sourceConnectionId), out counter);
            objectsToMapCounter = new QcCounter(counter, ObjToMapDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, targetConnectionId), out counter);
            objectsToMapCounter1 = new QcCounter(counter, ObjToMapDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, sourceConnectionId), out counter);
            mappedObjectsCounter = new QcCounter(counter, ObjMappedThisRunDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, targetConnectionId), out counter);
            mappedObjectsCounter1 = new QcCounter(counter, ObjMappedThisRunDescription);

            // Counters specific to step type
            counters.TryGetValue(WellKnownCounterDescriptors.TestModeOperationsCounterDescriptor, out counter);
            // Looked up without a connection id. The description comes from stepType, and any
            // unsupported stepType throws here, after all the side counters above have been read.
            testModeOperationsCounter = new QcCounter(counter, GetTestModeOperationsCounterDescription(stepType));

            counters.TryGetValue(WellKnownCounterDescriptors.OperationCreationErrorsCounterDescriptor, out counter);
            operationCreationErrorsCounter = new QcCounter(counter, GetOperationCreationErrorsCounterDescription(stepType));

            counters.TryGetValue(WellKnownCounterDescriptors.SuccessOperationsCounterDescriptor, out counter);
            successOperationsCounter = new QcCounter(counter, GetSuccessOperationsCounterDescription(stepType));

            counters.TryGetValue(WellKnownCounterDescriptors.FailedOperationsCounterDescriptor, out counter);
            failedOperationsCounter = new QcCounter(counter, GetFailedOperationsCounterDescription(stepType));
        }

        /// <summary>
        /// Public name for the source ImportedObjects counter.
        /// </summary>
        public QcCounter SourceProcessedObjects
        {
            get
            {
                return sourceImportedObjectsCounter;
            }
        }

        public QcCounter SrcObjectsFormedFromDuplicates
        {
            get
            {
                return sourceImportedObjectsFormedFromDuplicates;
            }
        }

        /// <summary>
        /// Out of scope means the source FilteredObjects counter.
        /// </summary>
        public QcCounter SourceOutOfScopeObjects
        {
            get
            {
                return sourceFilteredObjectsCounter;
            }
        }

        /// <summary>
        /// Returns the computed imported − filtered counter, not one read from the collection.
        /// </summary>
        public QcCounter SourceInScopeObjects
        {
            get
            {
                return sourceNotFilteredObjectsCounter;
            }
        }

        public QcCounter SourceNotMappedObjects
        {
            get
            {
                return sourceNotMappedObjectsCounter;
            }
        }

        public QcCounter SourceAmbiguities
        {
            get
            {
                return sourceAmbiguityObjectsCounter;
            }
        }

        public QcCounter TargetProcessedObjects
        {
            get
            {
                return targetImportedObjectsCounter;
            }
        }

        public QcCounter TgtObjectsFormedFromDuplicates
        {
            get
            {
                return targetImportedObjectsFormedFromDuplicatesesCounter;
            }
        }

        public QcCounter TargetOutOfScopeObjects
        {
            get
            {
                return targetFilteredObjectsCounter;
            }
        }

        public QcCounter TargetInScopeObjects
        {
            get
            {
                return targetNotFilteredObjectsCounter;
            }
        }

        public QcCounter TargetNotMappedObjects
        {
            get
            {
                return targetNotMappedObjectsCounter;
            }
        }

        public QcCounter TargetAmbiguities
        {
            get
            {
                return targetAmbiguityObjectsCounter;
            }
        }

        /// <summary>
        /// Public view of the already-mapped counter looked up with the source connection id.
        /// </summary>
        public QcCounter MappedObjects
        {
            get
            {
                return alreadyMappedObjectsCounter;
            }
        }

        /// <summary>
        /// Internal twin of MappedObjects, looked up with the target connection id.
        /// </summary>
        internal QcCounter MappedObjects1
        {
            get
            {
                return alreadyMappedObjectsCounter1;
            }
        }

        public QcCounter ObjectsToMap
        {
            get
            {
                return objectsToMapCounter;
            }
        }

        internal QcCounter ObjectsToMap1
        {
            get
            {
                return objectsToMapCounter1;
            }
        }

        /// <summary>
        /// Backed by the MappedObjects counter type, unlike MappedObjects above, which uses
        /// AlreadyMappedObjects.
        /// </summary>
        public QcCounter ObjectsMappedInThisRun
        {
            get
            {
                return mappedObjectsCounter;
            }
        }

        internal QcCounter ObjectsMappedInThisRun1
        {
            get
            {
                return mappedObjectsCounter1;
            }
        }

        /// <summary>
        /// Backed by the test-mode operations counter; its description names the step type's
        /// operation.
        /// </summary>
        public QcCounter OperationsToExecute
        {
            get
            {
                return testModeOperationsCounter;
            }
        }

        /// <summary>
        /// Errors counted while creating operation requests, separate from FailedOperations below.
        /// </summary>
        public QcCounter OperationsToExecuteErrors
        {
            get
            {
                return operationCreationErrorsCounter;
            }
        }

        public QcCounter SuccessOperations
        {
            get
            {
                return successOperationsCounter;
            }
        }

        public QcCounter FailedOperations
        {
            get
            {
                return failedOperationsCounter;
            }
        }

        /// <summary>
        /// Set once in the constructor from the collection's count.
        /// </summary>
        public bool IsEmpty
        {
            get; private set;
        }
    }
}
