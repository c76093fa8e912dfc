using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
  /// <summary>
  /// Read-only view of one run's counters, formatted as strings for display. Object counters are
  /// looked up per connection, operation counters are not tied to a connection.
  /// </summary>
  internal class ExecutionSummary
  {
    private readonly Guid sourceConnectionId;
    private readonly Guid targetConnectionId;
    private readonly QcCounterCollection counters;

    public ExecutionSummary(Guid sourceConnectionId, Guid targetConnectionId, QcCounterCollection counters)
    {
      this.sourceConnectionId = sourceConnectionId;
      this.targetConnectionId = targetConnectionId;
      this.counters = counters;
    }

    public string ProcessedSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.ProcessedCount); } }
    public string NotMeetingScopeConditionsSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.NotMeetingScopeConditionsCount); } }
    public string ProcessedTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.ProcessedCount); } }
    public string NotMeetingScopeConditionsTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.NotMeetingScopeConditionsCount); } }

    public string MappedSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.PreviouslyMappedCount); } }
    public string MappedTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.PreviouslyMappedCount); } }

    public string ToMapSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.ToMapCount); } }
    public string SourceAmbiguityCount { get { return GetSourceObjectsCounterValue(QcCounterType.AmbiguityCount); } }
    public string ToMapTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.ToMapCount); } }
    public string TargetAmbiguityCount { get { return GetTargetObjectsCounterValue(QcCounterType.AmbiguityCount); } }

    public string ToUnmapSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.ToUnmapCount); } }
    public string ToUnmapTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.ToUnmapCount); } }
    public string NotMappedSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.NotMappedCount); } }
    public string NotMappedTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.NotMappedCount); } }

    public string MappedInThisRunSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.MappedInRunCount); } }
    public string MappedInThisRunTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.MappedInRunCount); } }
    public string UnmappedInThisRunSourceObjectsCount { get { return GetSourceObjectsCounterValue(QcCounterType.UnmappedInRunCount); } }
    public string UnmappedInThisRunTargetObjectsCount { get { return GetTargetObjectsCounterValue(QcCounterType.UnmappedInRunCount); } }

    public string ObjectsToBeProcessedCount { get { return GetOperationsCounterValue(QcCounterType.OperationsToExecuteCount); } }
    public string OperationCreationErrorsCount { get { return GetOperationsCounterValue(QcCounterType.OperationsCreationErrorsCount); } }
    public string ObjectsProcessedCount { get { return GetOperationsCounterValue(QcCounterType.ExecutedOperationsCount); } }
    public string ObjectsProcessedErrorsCount { get { return GetOperationsCounterValue(QcCounterType.ExecutedOperationsWithErrorsCount); } }

    private string GetSourceObjectsCounterValue(QcCounterType counterType)
    {
      return GetObjectsCounterValue(counterType, sourceConnectionId);
    }

    private string GetTargetObjectsCounterValue(QcCounterType counterType)
    {
      return GetObjectsCounterValue(counterType, targetConnectionId);
    }

    /// <summary>
    /// The same counter type is stored once per connection, so the connection id is part of the
    /// lookup key.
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
    /// Shown in place of a number when the run never recorded that counter, so a missing counter
    /// reads differently from a real zero.
    /// </summary>
    private const string defaultCounterValue = "-";

    /// <summary>
    /// A counter that is absent from the collection is not an error; it yields "-" instead of
    /// throwing.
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
