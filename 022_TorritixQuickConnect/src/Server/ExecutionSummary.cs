/*
 * Presents the counters of one run between a source and a target connection as display strings.
 * Object counters are looked up by counter type and connection id, and the source and target
 * properties differ only in which id they pass. Operation counters are looked up by type alone. A
 * counter absent from the collection shows as a dash, not as zero.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
  internal class ExecutionSummary
  {
    /// <summary>
    /// The source and target ids select which connection's object counters the matching properties
    /// read.
    /// </summary>
    private readonly Guid sourceConnectionId;
    private readonly Guid targetConnectionId;
    private readonly QcCounterCollection counters;

    public ExecutionSummary(Guid sourceConnectionId, Guid targetConnectionId, QcCounterCollection counters)
    {
      this.sourceConnectionId = sourceConnectionId;
      this.targetConnectionId = targetConnectionId;
      this.counters = counters;
    }

    /// <summary>
    /// Each property builds a new descriptor and reads the collection on every access, so values
    /// reflect the collection's contents at read time.
    /// </summary>
    public string ProcessedSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.ImportedObjects); } }
    public string NotMeetingScopeConditionsSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.FilteredObjects); } }
    public string ProcessedTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.ImportedObjects); } }
    public string NotMeetingScopeConditionsTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.FilteredObjects); } }

    public string MappedSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.AlreadyMappedObjects); } }
    public string MappedTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.AlreadyMappedObjects); } }

    public string ToMapSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.ObjectsToMap); } }
    public string SourceAmbiguityCount { get { return GetSourceObjectsCounterValue(QcCounterType.AmbiguityObjects); } }
    public string ToMapTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.ObjectsToMap); } }
    public string TargetAmbiguityCount { get { return GetTargetObjectsCounterValue(QcCounterType.AmbiguityObjects); } }

    public string ToUnmapSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.ObjectsToUnmap); } }
    public string ToUnmapTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.ObjectsToUnmap); } }
    public string NotMappedSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.NotMappedObjects); } }
    public string NotMappedTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.NotMappedObjects); } }

    public string MappedInThisRunSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.MappedObjects); } }
    public string MappedInThisRunTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.MappedObjects); } }
    public string UnmappedInThisRunSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.UnmappedObjects); } }
    public string UnmappedInThisRunTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.UnmappedObjects); } }

    /// <summary>
    /// Operation counters carry no connection id; ObjectsToBeProcessedCount reports the test-mode
    /// operations count.
    /// </summary>
    public string ObjectsToBeProcessedCount { get { return GetOperationsCounterValue(QcCounterType.TestModeOperations); } }
    public string OperationCreationErrorsCount { get { return GetOperationsCounterValue(QcCounterType.OperationCreationErrors); } }
    public string ObjectsProcessedCount { get { return GetOperationsCounterValue(QcCounterType.SuccessOperations); } }
    public string ObjectsProcessedErrorsCount { get { return GetOperationsCounterValue(QcCounterType.FailedOperations); } }

    private string GetSourceObjectsCounterValue(QcCounterType counterType)
    {
      return GetObjectsCounterValue(counterType, sourceConnectionId);
    }

    private string GetTargetObjectsCounterValue(QcCounterType counterType)
    {
      return GetObjectsCounterValue(counterType, targetConnectionId);
    }

    /// <summary>
    /// The lookup uses a freshly built descriptor, so it finds a counter only if the collection
    /// treats descriptors with the same type and connection id as the same key.
    /// </summary>
    private string GetObjectsCounterValue(QcCounterType counterType, Guid connectionId)
    {
      return GetCounterValue(new ObjectsCounterDescriptor(counterType, connectionId));
    }

    private string GetOperationsCounterValue(QcCounterType counterType)
    {
      return GetCounterValue(new OperationsCounterDescriptor(counterType));
    }

    /// <summary>
    /// A dash lets a display tell a counter that was never recorded from one whose value is zero.
    /// </summary>
    private const string defaultCounterValue = "-";

    /// <summary>
    /// Example: if the collection has no FailedOperations entry, ObjectsProcessedErrorsCount
    /// returns "-"; if it holds one with value 3, the result is "3".
    /// </summary>
    private string GetCounterValue(CounterDescriptor descriptor)
    {
      IQcCounter counter;
      if (counters.TryGetValue(descriptor, out counter))
      {
        return counter.Value.ToString();
      }
      else
      {
        return defaultCounterValue;
      }
    }
  }
}
