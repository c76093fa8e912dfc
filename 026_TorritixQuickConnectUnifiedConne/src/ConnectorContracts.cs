namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    using System;
    using System.Collections.Generic;

    // The contracts a connector implements and the server calls (QcConnector, RemoteConnector):
    // the current forms of the interfaces part 031 holds in JalneBex.ConnectorModel.

    public interface IConnect
    {
        void Connect(IConnectionParameterCollection connectionParameters);

        bool IsConnected();

        void Disconnect();
    }

    public interface IInitialization
    {
        /// <summary>
        /// Write-only: the connector is given its id attributes and has no getter for them.
        /// </summary>
        QcAttributeNameCollection IdAttributes { set; }
    }

    public interface ISchema
    {
        IEnumerable<ClassSchemaDefinition> GetClasses();

        IEnumerable<AttributeSchemaDefinition> GetAttributes(string className);
    }

    public interface IBrowse
    {
        ContainerEntry LookupContainerById(string containerId);

        ContainerEntry LookupContainerByPath(string path);

        IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer);

        bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

        bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);
    }

    public interface IImport
    {
        IEnumerable<SystemEntry> Import(ImportContext context);

        SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad);
    }

    /// <summary>
    /// Each change is applied to the target entry given, and the entry is returned as it stands
    /// afterwards with the attributes asked for.
    /// </summary>
    public interface IExport
    {
        SystemEntry Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad);

        void Delete(SystemEntry targetObject);
    }

    public interface IObjectReferenceAttributesSupport
    {
        IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// operation is one of Add, Delete or Replace, applied with the given references.
        /// </summary>
        void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values);
    }

    public interface ISyncStatusHandler
    {
        void HandleObjectSyncStatus(ObjectSyncStatus status);
    }

    public interface IDBConnector
    {
        IEnumerable<string> GetServers();

        IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters);

        IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters);

        /// <summary>
        /// Preview rows come back as untyped object arrays.
        /// </summary>
        IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount);
    }

    public interface IRequest
    {
        Guid RequestId { get; }
    }

    public interface ICreateRequest : IRequest
    {
        string ParentPath { get; }

        string Name { get; }

        IList<string> AlternativeNames { get; }

        string ObjectType { get; }

        QcAttributeCollection Attributes { get; }
    }

    public interface IModifyAttributesRequest : IRequest
    {
        QcAttributeModificationCollection Attributes { get; }
    }

    /// <summary>
    /// Holds only the destination container; the entry being moved is passed alongside.
    /// </summary>
    public interface IMoveRequest : IRequest
    {
        string ParentPath { get; }
    }

    /// <summary>
    /// The new name, with the names to try in turn when it is taken.
    /// </summary>
    public interface IRenameRequest : IRequest
    {
        string Name { get; }

        IList<string> AlternativeNames { get; }
    }

    public interface IConnectionParameter
    {
        string Name { get; }

        /// <summary>
        /// Value is the only member this interface lets you set; the name and the encryption flags
        /// are read-only.
        /// </summary>
        string Value { get; set; }

        bool IsEncrypted { get; }

        bool MustBeEncrypted { get; }
    }

    public interface IConnectionParameterCollection : IEnumerable<IConnectionParameter>
    {
        IConnectionParameter this[string parameterName] { get; }

        bool Contains(string parameterName);

        /// <summary>
        /// Each Add overload returns the new parameter, whose Value can still be set afterwards.
        /// </summary>
        IConnectionParameter Add(string parameterName);

        IConnectionParameter Add(string parameterName, string parameterValue);

        IConnectionParameter Add(string parameterName, string parameterValue, bool encryptValue);

        bool Remove(string parameterName);

        int Count { get; }

        void Clear();

        IConnectionParameterCollection Clone();
    }

    public interface IConnectionPointDescription
    {
        string CompanyName { get; }

        string ProductName { get; }

        string ProductVersion { get; }

        Guid ProtocolVersion { get; }

        string ServiceURL { get; }

        Guid ConnectionId { get; }

        string QuickConnectServiceDNSName { get; }

        DateTime LastUpdated { get; }

        Guid ReplicationGroupId { get; }

        string Site { get; }

        Guid ServiceId { get; }

        IList<string> SupportedActions { get; }

        int UpdatePeriod { get; }
    }

    public interface IConnectionPointSupport
    {
        IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid);

        void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription);

        void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription);
    }
}
