/*
 * Connector model contracts: a connector connects with a parameter collection, receives its id
 * attributes, reports schema classes, imports entries for an object type within include and
 * exclude scope containers, and exports changes as create, modify, move and delete requests. The
 * older export interfaces, which name objects by QcObjectIdentifier, are obsolete; IObjectExport
 * works on SystemEntry targets instead. Connection points, container browsing, reference
 * attributes and sync status reporting each have their own contract.
 */
namespace JalneBex.ConnectorModel
{
    using System;
    using System.Collections.Generic;

    public interface IBrowse
    {
        ContainerEntry LookupContainerById(string containerId);

        IEnumerable<ContainerEntry> Search(string rootPath);

        /// <summary>
        /// Two overloads: one tests a container against another container, the other against any
        /// SystemEntry.
        /// </summary>
        bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

        bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);
    }

    public interface IConnect
    {
        /// <summary>
        /// The result is a KeyValuePair whose Key is a bool and whose Value is a string, so callers
        /// read both parts through Key and Value.
        /// </summary>
        KeyValuePair<bool, string> Connect(IConnectionParameterCollection connectionParameters);

        void Disconnect();
    }

    public interface IConnectionParameter
    {
        string Name { get; }

        /// <summary>
        /// Value is the only settable member here; Name and the two encryption flags are read-only
        /// through this interface.
        /// </summary>
        string Value { get; set; }

        bool IsEncrypted { get; }

        bool MustBeEncrypted { get; }
    }

    /// <summary>
    /// Parameters are addressed by name through the indexer, Contains and Remove, and Add has three
    /// overloads, taking a name alone, a name and a value, or a name, a value and an encryption
    /// flag, each returning an IConnectionParameter.
    /// </summary>
    public interface IConnectionParameterCollection : IEnumerable<IConnectionParameter>
    {
        IConnectionParameter this[string parameterName] { get; }

        bool Contains(string parameterName);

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

    /// <summary>
    /// Connection points are enumerated per protocol Guid, and saved or deleted by passing a whole
    /// description.
    /// </summary>
    public interface IConnectionPointSupport
    {
        IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid);

        void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription);

        void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription);
    }

    public interface ICreateRequest : IRequest
    {
        string ParentPath { get; }

        string Name { get; }

        IList<string> AlternativeNames { get; }

        string ObjectType { get; }

        QcAttributeCollection Attributes { get; }
    }

    /// <summary>
    /// Combines connect, id-attribute setup, schema, import and IExport, which is itself marked
    /// Obsolete; the extra members list servers, databases and tables and preview a query.
    /// </summary>
    public interface IDBConnector : IConnect, IInitialization, ISchema, IImport, IExport
    {
        IEnumerable<string> GetServers();

        IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters);

        IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters);

        IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount);
    }

    /// <summary>
    /// Obsolete delete request that names its target by QcObjectIdentifier plus parent path, name
    /// and type; IObjectExport.Delete takes a SystemEntry instead.
    /// </summary>
    [Obsolete]
    public interface IDeleteRequest : IRequest
    {
        QcObjectIdentifier ObjectId { get; }

        string ParentPath { get; }

        string Name { get; }

        string ObjectType { get; }
    }

    [Obsolete]
    public interface IExport
    {
        QcObjectIdentifier Create(ICreateRequest request);

        void Modify(IModifyRequest request, SystemEntry targetObject);

        void Move(IMoveRequest request);

        void Delete(IDeleteRequest request);
    }

    /// <summary>
    /// Same four operations as IExport, but each returns a RequestResult, and GetRequestResult
    /// looks one up by an operation id string.
    /// </summary>
    [Obsolete]
    public interface IExtendedExport
    {
        RequestResult Create(ICreateRequest request);

        RequestResult Modify(IModifyRequest request, SystemEntry targetObject);

        RequestResult Move(IMoveRequest request);

        RequestResult Delete(IDeleteRequest request);

        RequestResult GetRequestResult(string operationId);
    }

    public interface IImport
    {
        IEnumerable<SystemEntry> Import(IImportContext context);
    }

    public interface IImportContext
    {
        string ObjectType { get; }

        QcAttributeNameCollection AttributesToLoad { get; }

        IList<IScopeEntry> ScopeConfiguration { get; }

        /// <summary>
        /// ImportCookie is the only settable member of the context, so an implementation can store
        /// a value in it during import.
        /// </summary>
        string ImportCookie { get; set; }
    }

    public interface IInitialization
    {
        /// <summary>
        /// Set-only: callers hand the connector its id attribute names but cannot read them back
        /// through this interface.
        /// </summary>
        QcAttributeNameCollection IdAttributes { set; }
    }

    public interface IModifyAttributesRequest : IRequest
    {
        QcAttributeCollection Attributes { get; }
    }

    [Obsolete]
    public interface IModifyRequest : IRequest
    {
        QcObjectIdentifier ObjectId { get; }

        string ParentPath { get; }

        string Name { get; }

        string ObjectType { get; }

        QcAttributeCollection Attributes { get; }
    }

    public interface IMoveObjectRequest : IRequest
    {
        string ParentPath { get; }

        string Name { get; }

        IList<string> AlternativeNames { get; }
    }

    [Obsolete]
    public interface IMoveRequest : IRequest
    {
        QcObjectIdentifier ObjectId { get; }

        string ParentPath { get; }

        string Name { get; }

        string ObjectType { get; }

        string NewParentPath { get; }

        string NewName { get; }

        IList<string> NewAlternativeNames { get; }
    }

    /// <summary>
    /// Each call names its target by SystemEntry; Create, Modify and Move return a SystemEntry,
    /// while Delete returns nothing.
    /// </summary>
    public interface IObjectExport
    {
        SystemEntry Create(ICreateRequest request);

        SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request);

        SystemEntry Move(SystemEntry targetObject, IMoveObjectRequest request);

        void Delete(SystemEntry targetObject);
    }

    public interface IObjectReferenceSupport
    {
        IEnumerable<SystemEntry> AttributeScopeQuery(SystemEntry rootEntry, string referenceAttributeName);

        /// <summary>
        /// Applies one QcAttributeOperation, Add, Delete or Replace, with a set of referenced
        /// entries to the named reference attribute of rootEntry.
        /// </summary>
        void UpdateReferenceAttribute(SystemEntry rootEntry, string referenceAttributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> references);
    }

    public interface IRequest
    {
        Guid RequestId { get; }
    }

    public interface ISchema
    {
        IEnumerable<ClassSchemaDefinition> GetClasses();
    }

    public interface IScopeEntry
    {
        ContainerEntry Container { get; }

        ScopeEntryType Type { get; }
    }

    public interface ISyncStatusHandler
    {
        void HandleObjectSyncStatus(ObjectSyncStatus status);
    }

    public enum QcAttributeOperation
    {
        Add,
        Delete,
        Replace,
    }

    /// <summary>
    /// Numbering is implicit, so Unspecified is 0 and a default QcAttributeType value reads as
    /// Unspecified.
    /// </summary>
    [Serializable]
    public enum QcAttributeType
    {
        Unspecified,
        String,
        Boolean,
        Integer,
        LargeInteger,
        DateTime,
        Binary,
        ObjectReference,
    }

    [Obsolete]
    public enum RequestStatus
    {
        Completed,
        Pending,
        Rejected,
    }

    /// <summary>
    /// Include is 0, so a default ScopeEntryType value is Include.
    /// </summary>
    [Serializable]
    public enum ScopeEntryType
    {
        Include,
        Exclude,
    }

    public enum SyncStatusType
    {
        OutOfSyncScope,
        UpToDate,
        SuccessSynced,
        SyncError,
    }
}
