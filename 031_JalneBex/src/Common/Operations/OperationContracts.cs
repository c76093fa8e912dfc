/*
 * Contracts for sync operations and their results: a blank becomes an IOperation once ToOperation
 * is given a Request, and IOperationResult pairs an operation with its time, service and error
 * data plus result entries. Mapping operations name two connection ids and reach entries through
 * ISystemEntryAccessor, which is indexed by connection id. Both enums are data-contract types, so
 * their members can cross service boundaries.
 */
namespace JalneBex.Common.Operations
{
    using System;
    using System.Runtime.Serialization;
    using JalneBex.Common.Requests;
    using JalneBex.ConnectorModel;

    public interface IMappingOperation
    {
        Guid Connection1Id { get; }

        Guid Connection2Id { get; }

        ISystemEntryAccessor Object { get; }

        QcMappingType MappingType { get; }
    }

    public interface IOperation
    {
        OperationType Type { get; }

        Guid SourceConnectionId { get; }

        SystemEntry SourceObject { get; }

        Guid TargetConnectionId { get; }

        SystemEntry TargetObject { get; }

        Request OperationRequest { get; }
    }

    /// <summary>
    /// Carries the same source and target fields as IOperation but no Request; ToOperation supplies
    /// one.
    /// </summary>
    public interface IOperationBlank
    {
        IOperation ToOperation(Request request);

        OperationType Type { get; }

        Guid SourceConnectionId { get; }

        SystemEntry SourceObject { get; }

        Guid TargetConnectionId { get; }

        SystemEntry TargetObject { get; }
    }

    /// <summary>
    /// Generic over the operation type so one result shape can wrap different operation kinds;
    /// IOperationResult fixes it to IOperation.
    /// </summary>
    public interface IOperationResult<TOperation>
    {
        TOperation Operation { get; }

        DateTime OperationTime { get; }

        Guid ServiceId { get; }

        string ServiceName { get; }

        bool IsFailed { get; }

        string ErrorMessage { get; }
    }

    /// <summary>
    /// The result of an operation as sync history returns it.
    /// </summary>
    public interface IOperationResult : IOperationResult<IOperation>
    {
        SystemEntry ResultObject { get; }

        SystemEntry BackSyncResultObject { get; }
    }

    public interface IRefAttributeOperationValue
    {
        SystemEntry ValueSystemEntry { get; }

        QcAttributeOperation AttributeOperation { get; }
    }

    public interface ISystemEntryAccessor
    {
        SystemEntry this[Guid connectionId] { get; }
    }

    /// <summary>
    /// Every member carries EnumMember, which DataContractSerializer needs in order to serialize
    /// it; a new member added without that attribute would fail to serialize.
    /// </summary>
    [DataContract]
    public enum OperationType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Provisioning,
        [EnumMember]
        Updating,
        [EnumMember]
        Deprovisioning,
        [EnumMember]
        PasswordSynchronization,
    }

    [DataContract]
    public enum QcMappingType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        ByRule,
        [EnumMember]
        ManualMapping,
        [EnumMember]
        Provisioning,
        [EnumMember]
        ClearMapping,
    }
}
