/*
 * Describes one recorded synchronization operation. It pairs a source and a destination object
 * with the request, the counter that counted the operation, and the step it ran in. It has no
 * constructor, so callers and the serializer set each property.
 */
using System.Runtime.Serialization;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [DataContract]
    public class QCSyncHistoryOperation
    {
        [DataMember]
        public string SrcConnectionName
        {
            get;
            set;
        }

        [DataMember]
        public SystemEntry SrcObject
        {
            get;
            set;
        }

        [DataMember]
        public string DstConnectionName
        {
            get;
            set;
        }
        
        [DataMember]
        public SystemEntry DstObject
        {
            get;
            set;
        }
        
        /// <summary>
        /// The request that was issued for this source and destination pair.
        /// </summary>
        [DataMember]
        public Request Request
        {
            get;
            set;
        }

        /// <summary>
        /// CounterType and CounterName together identify the counter, matching the fields of the
        /// same names on QCSyncHistoryStepCounter.
        /// </summary>
        [DataMember]
        public QcCounterType CounterType
        {
            get;
            set;
        }

        [DataMember]
        public string CounterName
        {
            get;
            set;
        }

        /// <summary>
        /// StepType, StepName and StepNumber locate the operation within the workflow's steps.
        /// </summary>
        [DataMember]
        public SyncSettingsType StepType
        {
            get;
            set;
        }

        [DataMember]
        public string StepName
        {
            get;
            set;
        }

        [DataMember]
        public int StepNumber
        {
            get;
            set;
        }

        /// <summary>
        /// The error text recorded for this operation, if there is any.
        /// </summary>
        [DataMember]
        public string ErrorMessage
        {
            get;
            set;
        }
    }
}
