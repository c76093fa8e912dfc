/*
 * Carries the data of one password synchronization operation as a data contract: each value lives
 * in a private field behind a get/set property, and those properties are marked for
 * DataContractSerializer. The object can therefore be stored or sent and read back with the same
 * values. No member checks, converts or computes anything; every setter just assigns and every
 * getter returns the field, apart from Type, which is a constant.
 */
using System;
using System.Runtime.Serialization;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.Common.Requests;

namespace JalneBex.PasswordService.Entries
{
    [DataContract]
    public class PasswordOperationEntry : IOperation
    {
        #region IOperation Members

        /// <summary>
        /// Has no backing field and no DataMember, so it is not serialized; every instance,
        /// including a deserialized one, reports PasswordSynchronization whatever its other values
        /// are.
        /// </summary>
        public OperationType Type
        {
            get { return OperationType.PasswordSynchronization; }
        }

        /// <summary>
        /// Holds 0 until it is assigned, since the setter is the only place that changes it.
        /// </summary>
        long id;
        /// <summary>
        /// Gets or sets the operation id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember]
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        long inputId;

        [DataMember]
        public long InputId
        {
            get { return inputId; }
            set { inputId = value; }
        }

        DateTime originalUtcTime;
        [DataMember]
        public DateTime OriginalUtcTime
        {
            get { return originalUtcTime; }
            set { originalUtcTime = value; }
        }

        /// <summary>
        /// Nullable, so an entry can hold and serialize no apply time at all; a new instance starts
        /// with null here.
        /// </summary>
        DateTime? applyTime;
        [DataMember]
        public DateTime? ApplyTime
        {
            get { return applyTime; }
            set { applyTime = value; }
        }

        /// <summary>
        /// An unset Guid stays Guid.Empty, and nothing here rejects that value.
        /// </summary>
        Guid ruleId;
        [DataMember]
        public Guid RuleId
        {
            get { return ruleId; }
            set { ruleId = value; }
        }

        Guid sourceConnectionId;
        [DataMember]
        public Guid SourceConnectionId
        {
            get { return sourceConnectionId; }
            set { sourceConnectionId = value; }
        }

        Guid targetConnectionId;
        [DataMember]
        public Guid TargetConnectionId
        {
            get { return targetConnectionId; }
            set { targetConnectionId = value; }
        }

        SystemEntry source;
        [DataMember]
        public SystemEntry SourceObject
        {
            get { return source; }
            set { source = value; }
        }

        SystemEntry target;
        [DataMember]
        public SystemEntry TargetObject
        {
            get { return target; }
            set { target = value; }
        }

        Request operationRequest;
        [DataMember]
        public Request OperationRequest
        {
            get { return operationRequest; }
            set { operationRequest = value; }
        }



        /// <summary>
        /// Starts as false on a new instance, and the public setter lets callers change it at any
        /// time.
        /// </summary>
        private bool isFailed;

        /// <summary>
        /// Gets whether this instance of <see cref="IOperation"/> is failed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is failed; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsFailed
        {
            get { return this.isFailed; }
            set { this.isFailed = value; }
        }

        /// <summary>
        /// Starts at 0; the setter takes any int, including negative values, with no upper bound.
        /// </summary>
        int retryCount;

        [DataMember]
        public int RetryCount
        {
            get { return retryCount; }
            set { retryCount = value; }
        }

        Guid serviceId;

        [DataMember]
        public Guid ServiceId
        {
            get { return serviceId; }
            set { serviceId = value; }
        }

        #endregion
    }
}
