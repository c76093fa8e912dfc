/*
 * Describes one recorded operation in sync history: the source and destination connections and
 * entries, the Request, the counter and step it belongs to, and an error message. Pages of these
 * come from GetWorkflowSyncHistoryOperationsPage.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using JalneBex.Common.Configuration;
using JalneBex.Common.Requests;
using JalneBex.ConnectorModel;
using JalneBex.Counters;

namespace JalneBex.ServiceModelPublic
{
  [DataContract(Name = "QCSyncHistoryOperation")]
  public class QCSyncHistoryOperation
  {
    /// <summary>
    /// Each DataMember names its wire element explicitly, so renaming a property leaves the message
    /// format unchanged, while editing a Name string changes it.
    /// </summary>
    [DataMember(Name = "SrcConnectionName")]
    public string SrcConnectionName { get; set; }

    [DataMember(Name = "SrcObject")]
    public SystemEntry SrcObject { get; set; }

    [DataMember(Name = "DstConnectionName")]
    public string DstConnectionName { get; set; }

    [DataMember(Name = "DstObject")]
    public SystemEntry DstObject { get; set; }

    [DataMember(Name = "Request")]
    public Request Request { get; set; }

    [DataMember(Name = "CounterType")]
    public QcCounterType CounterType { get; set; }

    [DataMember(Name = "CounterName")]
    public string CounterName { get; set; }
    
    [DataMember(Name = "StepType")]
    public SyncSettingsType StepType { get; set; }

    [DataMember(Name = "StepName")]
    public string StepName { get; set; }

    [DataMember(Name = "StepNumber")]
    public int StepNumber { get; set; }

    [DataMember(Name = "ErrorMessage")]
    public string ErrorMessage { get; set; }
  }
}
