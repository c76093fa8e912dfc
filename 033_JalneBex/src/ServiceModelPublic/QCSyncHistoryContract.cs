/*
 * Declares the session-bound contract for reading synchronization history, its counter and filter
 * data contracts, and a client that forwards every operation over ClientBase's Channel. A single
 * run is fetched directly by id. Everything else follows a channel pattern: a Create… call returns
 * a Guid, the matching Get…Page call is repeated with that Guid and a page size, and
 * CloseSyncHistoryChannel ends it. Runs, step runs, step counters and counter operations each have
 * their own create and page calls. A counter object is itself the input for the operations
 * channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using JalneBex.Common.Configuration;
using JalneBex.Counters;
using JalneBex.SyncHistory;

namespace JalneBex.ServiceModelPublic
{
  /// <summary>
  /// Plain data contract with no constructor; DataContractSerializer sets each member through its
  /// setter, and members the sender left unset arrive as type defaults, such as DateTime.MinValue
  /// for the two times.
  /// </summary>
  [DataContract(Name = "QCSyncHistoryStepCounter")]
  public class QCSyncHistoryStepCounter
  {
    [DataMember(Name = "Name")]
    public string Name { get; set; }

    [DataMember(Name = "CounterType")]
    public QcCounterType CounterType { get; set; }

    [DataMember(Name = "Value")]
    public int Value { get; set; }

    [DataMember(Name = "StartTime")]
    public DateTime StartTime { get; set; }

    [DataMember(Name = "EndTime")]
    public DateTime EndTime { get; set; }

    [DataMember(Name = "RunId")]
    public long RunId { get; set; }

    [DataMember(Name = "WorkflowName")]
    public string WorkflowName { get; set; }

    [DataMember(Name = "ConnectionName")]
    public string ConnectionName { get; set; }

    [DataMember(Name = "StepRunId")]
    public long StepRunId { get; set; }

    [DataMember(Name = "StepName")]
    public string StepName { get; set; }
    
    [DataMember(Name = "StepType")]
    public SyncSettingsType StepType { get; set; }

    [DataMember(Name = "StepNumber")]
    public int StepNumber { get; set; }

    [DataMember(Name = "IsCounterResultsAvailable")]
    public bool IsCounterResultsAvailable { get; set; }

  }

  /// <summary>
  /// The run operations return the interfaces IWorkflowSyncHistoryRun and
  /// IWorkflowStepSyncHistoryRun. DataContractSerializer can only write or read an interface-typed
  /// value whose concrete type it has been told about. These attributes add the concrete types to
  /// every operation, so removing one makes replies carrying that type fail to serialize.
  /// </summary>
  [ServiceKnownType(typeof(WorkflowSyncHistoryRun))]
  [ServiceKnownType(typeof(WorkflowStepSyncHistoryRun))]
  [ServiceKnownType(typeof(MappingSyncHistoryRun))]
  [ServiceKnownType(typeof(FilterForRuns))]
  [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCSyncHistoryReaderContract", SessionMode = SessionMode.Required)]
  public interface IQCSyncHistoryReaderContract
  {
    /// <summary>
    /// Fetches one run directly by its id, with no channel to create or close.
    /// </summary>
    [OperationContract]
    IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId);

    [OperationContract]
    Guid CreateSyncHistoryWorkflowRunsChannel(string workflowName, FilterForRuns filter);

    [OperationContract]
    IList<IWorkflowSyncHistoryRun> GetWorkflowSyncHistoryRunsPage(Guid channelId, int pageSize);

    /// <summary>
    /// Step (singular) takes one workflow run id, while CreateSyncHistoryWorkflowsStepsRunsChannel,
    /// with Workflows, takes a workflow name and a FilterForRuns. The only page call that returns
    /// step runs is GetWorkflowSyncHistoryStepRunsPage.
    /// </summary>
    [OperationContract]
    Guid CreateSyncHistoryWorkflowStepsRunsChannel(long workflowRunId);

    [OperationContract]
    Guid CreateSyncHistoryWorkflowsStepsRunsChannel(string workflowName, FilterForRuns filter);

    [OperationContract]
    IList<IWorkflowStepSyncHistoryRun> GetWorkflowSyncHistoryStepRunsPage(Guid channelId, int pageSize);

    /// <summary>
    /// The same singular/plural split holds for the counter channels: this one goes by run id, the
    /// next by workflow name and filter.
    /// </summary>
    [OperationContract]
    Guid CreateSyncHistoryWorkflowStepsCountersChannel(long workflowRunId);

    [OperationContract]
    Guid CreateSyncHistoryWorkflowsStepsCountersChannel(string workflowName, FilterForRuns filter);

    [OperationContract]
    IList<QCSyncHistoryStepCounter> GetWorkflowSyncHistoryStepCountersPage(Guid channelId, int pageSize);

    /// <summary>
    /// Takes a whole QCSyncHistoryStepCounter rather than an id, together with a
    /// FilterForOperations; pages are read with GetWorkflowSyncHistoryOperationsPage.
    /// </summary>
    [OperationContract]
    Guid CreateSyncHistoryWorkflowStepCounterOperationsChannel(QCSyncHistoryStepCounter counter, FilterForOperations filter);

    [OperationContract]
    IList<QCSyncHistoryOperation> GetWorkflowSyncHistoryOperationsPage(Guid channelId, int pageSize);

    /// <summary>
    /// One close operation serves channels of every kind created above; it takes only the Guid.
    /// </summary>
    [OperationContract]
    bool CloseSyncHistoryChannel(Guid channelId);
  }

  /// <summary>
  /// Each shorter constructor chains to the five-argument one and fills each omitted bound with its
  /// widest value: DateTime.MaxValue for the before bounds and DateTime.MinValue for the after
  /// ones. For example, new FilterForRuns(5, t) gives StartedBefore t, StartedAfter MinValue,
  /// EndedBefore MaxValue and EndedAfter MinValue. The properties are nullable, but no constructor
  /// leaves them null.
  /// </summary>
  [DataContract(Name = "FilterForRuns")]
  public class FilterForRuns
  {
    public FilterForRuns(int lastN)
      : this(lastN, DateTime.MaxValue, DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue)
    {
    }

    public FilterForRuns(int lastN, DateTime startedBefore)
      : this(lastN, startedBefore, DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue)
    {
    }

    public FilterForRuns(int lastN, DateTime startedBefore, DateTime startedAfter)
      : this(lastN, startedBefore, startedAfter, DateTime.MaxValue, DateTime.MinValue)
    {
    }

    public FilterForRuns(int lastN, DateTime startedBefore, DateTime startedAfter, DateTime endedBefore)
      : this(lastN, startedBefore, startedAfter, endedBefore, DateTime.MinValue)
    {
    }

    public FilterForRuns(int lastN, DateTime startedBefore, DateTime startedAfter, DateTime endedBefore, DateTime endedAfter)
    {
      LastN = lastN;
      StartedBefore = startedBefore;
      StartedAfter = startedAfter;
      EndedBefore = endedBefore;
      EndedAfter = endedAfter;
    }

    /// <summary>
    /// No constructor checks lastN, so zero or a negative value is sent as given.
    /// </summary>
    [DataMember(Name = "LastN")]
    public int LastN { get; private set; }

    [DataMember(Name = "StartedBefore")]
    public DateTime? StartedBefore { get; private set; }

    [DataMember(Name = "StartedAfter")]
    public DateTime? StartedAfter { get; private set; }

    [DataMember(Name = "EndedBefore")]
    public DateTime? EndedBefore { get; private set; }

    [DataMember(Name = "EndedAfter")]
    public DateTime? EndedAfter { get; private set; }
  }

  /// <summary>
  /// Constructors chain to the four-argument one and leave omitted filters null, dropping Request
  /// first, then Dst. For example, new FilterForOperations(50, src) sends SrcFilter src with
  /// DstFilter and RequestFilter null. numberOfObjects is not checked.
  /// </summary>
  [DataContract(Name = "FilterForOperations")]
  public class FilterForOperations
  {
    public FilterForOperations(int numberOfObjects, Hashtable srcFilter, Hashtable dstFilter, Hashtable requestFilter)
    {
      NumberOfObjects = numberOfObjects;
      SrcFilter = srcFilter;
      DstFilter = dstFilter;
      RequestFilter = requestFilter;
    }

    public FilterForOperations(int numberOfObjects, Hashtable srcFilter, Hashtable dstFilter):this(numberOfObjects, srcFilter, dstFilter, null)
    {
    }

    public FilterForOperations(int numberOfObjects, Hashtable srcFilter) : this(numberOfObjects, srcFilter, null, null)
    {
    }

    public FilterForOperations(int numberOfObjects): this(numberOfObjects, null, null, null)
    {
    }

    [DataMember(Name = "NumberOfObjects")]
    public int NumberOfObjects { get; private set; }

    [DataMember(Name = "SrcFilter")]
    public Hashtable SrcFilter { get; private set; }

    [DataMember(Name = "DstFilter")]
    public Hashtable DstFilter { get; private set; }

    [DataMember(Name = "RequestFilter")]
    public Hashtable RequestFilter { get; private set; }
  }

  /// <summary>
  /// Unlike the workflow and password clients, these methods add no logging; exceptions from
  /// Channel reach the caller directly.
  /// </summary>
  public class QCSyncHistoryReaderClient : ClientBase<IQCSyncHistoryReaderContract>, IQCSyncHistoryReaderContract
  {
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    public QCSyncHistoryReaderClient() { }

    public QCSyncHistoryReaderClient(string endpointConfigurationName) :
      base(endpointConfigurationName) { }

    public QCSyncHistoryReaderClient(string endpointConfigurationName, string remoteAddress) :
      base(endpointConfigurationName, remoteAddress) { }

    public QCSyncHistoryReaderClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
      base(endpointConfigurationName, remoteAddress) { }

    public QCSyncHistoryReaderClient(Binding binding, EndpointAddress remoteAddress) :
      base(binding, remoteAddress) { }



    public Guid CreateSyncHistoryWorkflowRunsChannel(string workflowName, FilterForRuns filter)
    {
      return Channel.CreateSyncHistoryWorkflowRunsChannel(workflowName, filter);
    }

    public Guid CreateSyncHistoryWorkflowStepsRunsChannel(long workflowRunId)
    {
      return Channel.CreateSyncHistoryWorkflowStepsRunsChannel(workflowRunId);
    }

    public Guid CreateSyncHistoryWorkflowsStepsRunsChannel(string workflowName, FilterForRuns filter)
    {
      return Channel.CreateSyncHistoryWorkflowsStepsRunsChannel(workflowName, filter);
    }

    public Guid CreateSyncHistoryWorkflowStepsCountersChannel(long workflowRunId)
    {
      return Channel.CreateSyncHistoryWorkflowStepsCountersChannel(workflowRunId);
    }

    public Guid CreateSyncHistoryWorkflowsStepsCountersChannel(string workflowName, FilterForRuns filter)
    {
      return Channel.CreateSyncHistoryWorkflowsStepsCountersChannel(workflowName, filter);
    }

    public Guid CreateSyncHistoryWorkflowStepCounterOperationsChannel(QCSyncHistoryStepCounter counter, FilterForOperations filter)
    {
      return Channel.CreateSyncHistoryWorkflowStepCounterOperationsChannel(counter, filter);
    }

    public IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId)
    {
      return Channel.GetWorkflowSyncHistoryRun(runId);
    }

    public IList<IWorkflowSyncHistoryRun> GetWorkflowSyncHistoryRunsPage(Guid channelId, int pageSize)
    {
      return Channel.GetWorkflowSyncHistoryRunsPage(channelId, pageSize);
    }

    public IList<IWorkflowStepSyncHistoryRun> GetWorkflowSyncHistoryStepRunsPage(Guid channelId, int pageSize)
    {
      return Channel.GetWorkflowSyncHistoryStepRunsPage(channelId, pageSize);
    }

    public IList<QCSyncHistoryStepCounter> GetWorkflowSyncHistoryStepCountersPage(Guid channelId, int pageSize)
    {
      return Channel.GetWorkflowSyncHistoryStepCountersPage(channelId, pageSize);
    }

    public IList<QCSyncHistoryOperation> GetWorkflowSyncHistoryOperationsPage(Guid channelId, int pageSize)
    {
      return Channel.GetWorkflowSyncHistoryOperationsPage(channelId, pageSize);
    }

    public bool CloseSyncHistoryChannel(Guid channelId)
    {
      return Channel.CloseSyncHistoryChannel(channelId);
    }
  }
}
