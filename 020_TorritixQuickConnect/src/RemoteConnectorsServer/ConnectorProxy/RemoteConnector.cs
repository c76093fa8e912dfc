/*
 * Wraps one connector object behind a single type that claims every connector capability, so a
 * remote caller can call any of them whether or not the wrapped object supports it. The
 * constructor probes the object once with as casts for each optional interface and keeps each
 * result in a readonly field, which is null when that capability is missing. Every optional
 * capability method then either forwards its arguments unchanged to the matching field or, when
 * that field is null, falls back to a neutral value: null for single entries,
 * Internal.EmptyArray<T>.Instance for sequences, false for IsParent, and nothing for void calls.
 * The capability set is therefore fixed once the constructor returns.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using Internal = Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy {
    /// <summary>
    /// The fallbacks mean a caller cannot tell from a return value alone whether a capability is
    /// absent or the connector simply produced nothing; initialization is the only capability with
    /// a flag, IsSupportedIInitialization, that reports this.
    /// </summary>
    public class RemoteConnector : IRemoteConnector, IConnect, IInitialization, IBrowse, IImport, IExport, IObjectReferenceAttributesSupport, IConnectionPointSupport, ISyncStatusHandler, IDBConnector, ISchema {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The mandatory connection object; Connect and Disconnect call it without a null test, so
        /// those two calls need a non-null constructor argument.
        /// </summary>
        readonly IConnect connectInterface;

        /// <summary>
        /// Each of these fields refers to the same object as connectInterface when it implements
        /// that interface, otherwise it is null; the null test at the top of each method below is
        /// what selects the fallback path.
        /// </summary>
        readonly IInitialization initializationInterface;
        readonly ISchema schemaInterface;
        readonly IBrowse browseInterface;
        readonly IImport importInterface;
        readonly IExport exportInterface;
        readonly IObjectReferenceAttributesSupport objectReferenceSupportInterface;
        readonly IConnectionPointSupport connectionPointSupportInterface;
        readonly ISyncStatusHandler syncStatusHandlerInterface;
        readonly IDBConnector dbConnectorInterface;

        /// <summary>
        /// Example: if connectedSystem implements only IConnect, IBrowse and ISchema,
        /// browseInterface and schemaInterface refer to it and the other seven capability fields
        /// stay null, so Import returns the EmptyArray instance and Create returns null.
        /// </summary>
        public RemoteConnector(IConnect connectedSystem) {
            connectInterface = connectedSystem;

            // An as cast never throws; a missing interface, or a null connectedSystem, just leaves
            // the field null.
            initializationInterface = connectedSystem as IInitialization;
            schemaInterface = connectedSystem as ISchema;
            browseInterface = connectedSystem as IBrowse;
            importInterface = connectedSystem as IImport;
            exportInterface = connectedSystem as IExport;
            objectReferenceSupportInterface = connectedSystem as IObjectReferenceAttributesSupport;
            connectionPointSupportInterface = connectedSystem as IConnectionPointSupport;
            syncStatusHandlerInterface = connectedSystem as ISyncStatusHandler;
            dbConnectorInterface = connectedSystem as IDBConnector;
        }

        #region IConnect methods

        public void Connect(IConnectionParameterCollection connectionParameters) {
            connectInterface.Connect(connectionParameters);
        }

        public void Disconnect() {
            connectInterface.Disconnect();
        }

        /// <summary>
        /// Unlike Connect and Disconnect, this guards against a null wrapped object and reports
        /// false in that case.
        /// </summary>
        public bool IsConnected() {
            return connectInterface != null && connectInterface.IsConnected();
        }
        #endregion

        #region IInitialization methods

        /// <summary>
        /// Callers can test this before setting IdAttributes, because that setter otherwise drops
        /// the value without any signal.
        /// </summary>
        public bool IsSupportedIInitialization {
            get { return initializationInterface != null; }
        }

        /// <summary>
        /// Write-only: there is no getter, and without an IInitialization implementation the
        /// assigned collection is discarded.
        /// </summary>
        public QcAttributeNameCollection IdAttributes {
            set {
                if (initializationInterface != null) {
                    initializationInterface.IdAttributes = value;
                }
            }
        }

        #endregion

        #region IBrowse methods

        /// <summary>
        /// Both lookups return null when browsing is unsupported, so a null result alone does not
        /// show whether browsing is supported.
        /// </summary>
        public ContainerEntry LookupContainerById(string containerId) {
            if (browseInterface == null) {
                return null;
            }

            return browseInterface.LookupContainerById(containerId);
        }

        public ContainerEntry LookupContainerByPath(string path) {
            if (browseInterface == null) {
                return null;
            }

            return browseInterface.LookupContainerByPath(path);
        }

        /// <summary>
        /// Without browse support the result is the EmptyArray instance rather than a null
        /// reference, so callers can enumerate it directly.
        /// </summary>
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer) {
            if (browseInterface == null) {
                return Internal.EmptyArray<ContainerEntry>.Instance;
            }

            return browseInterface.GetChildren(rootContainer);
        }

        /// <summary>
        /// Both IsParent overloads answer false without browse support, so no containment is
        /// reported for any pair of entries.
        /// </summary>
        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer) {
            if (browseInterface == null) {
                return false;
            }

            return browseInterface.IsParent(parentContainer, possibleChildContainer);
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild) {
            if (browseInterface == null) {
                return false;
            }

            return browseInterface.IsParent(parentContainer, possibleChild);
        }

        #endregion

        #region IImport methods

        /// <summary>
        /// Without import support the context is not inspected and the EmptyArray instance is
        /// returned.
        /// </summary>
        public IEnumerable<SystemEntry> Import(ImportContext context) {
            if (importInterface == null) {
                return Internal.EmptyArray<SystemEntry>.Instance;
            }

            return importInterface.Import(context);
        }

        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad) {
            if (importInterface == null) {
                return null;
            }

            return importInterface.ReimportObject(objectToReimport, attributesToLoad);
        }

        #endregion

        #region IObjectReferenceSupport methods

        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad) {
            if (objectReferenceSupportInterface == null) {
                return Internal.EmptyArray<SystemEntry>.Instance;
            }

            return objectReferenceSupportInterface.GetObjectReferenceAttributeValues(targetObject, attributeName, attributesToLoad);
        }

        /// <summary>
        /// Without object reference support the update is skipped and no exception reports that it
        /// was not applied.
        /// </summary>
        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values) {
            if (objectReferenceSupportInterface == null) {
                return;
            }

            objectReferenceSupportInterface.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, values);
        }

        #endregion

        #region IConnectionPointSupport methods

        /// <summary>
        /// The protocol Guid is passed through unchanged; without support the EmptyArray instance
        /// is returned for any Guid.
        /// </summary>
        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid) {
            if (connectionPointSupportInterface == null) {
                return Internal.EmptyArray<IConnectionPointDescription>.Instance;
            }

            return connectionPointSupportInterface.EnumerateConnectionPoints(protocolGuid);
        }

        /// <summary>
        /// Save and Delete both return without doing anything when connection points are
        /// unsupported.
        /// </summary>
        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription) {
            if (connectionPointSupportInterface == null) {
                return;
            }

            connectionPointSupportInterface.SaveConnectionPoint(connectionPointDescription);
        }

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription) {
            if (connectionPointSupportInterface == null) {
                return;
            }

            connectionPointSupportInterface.DeleteConnectionPoint(connectionPointDescription);
        }

        #endregion

        #region ISyncStatusHandler methods

        /// <summary>
        /// Status reports are dropped when the wrapped object has no sync status handler.
        /// </summary>
        public void HandleObjectSyncStatus(ObjectSyncStatus status) {
            if (syncStatusHandlerInterface == null) {
                return;
            }

            syncStatusHandlerInterface.HandleObjectSyncStatus(status);
        }

        #endregion

        #region IDBConnector methods

        /// <summary>
        /// All four database methods fall back to EmptyArray instances; PreviewQuery passes
        /// limitCount on without a range check, so any bound on it is left to the wrapped
        /// connector.
        /// </summary>
        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters) {
            if (dbConnectorInterface == null) {
                return Internal.EmptyArray<string>.Instance;
            }

            return dbConnectorInterface.GetDatabases(connectionParameters);
        }

        public IEnumerable<string> GetServers() {
            if (dbConnectorInterface == null) {
                return Internal.EmptyArray<string>.Instance;
            }

            return dbConnectorInterface.GetServers();
        }

        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters) {
            if (dbConnectorInterface == null) {
                return Internal.EmptyArray<string>.Instance;
            }

            return dbConnectorInterface.GetTables(connectionParameters);
        }

        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount) {
            if (dbConnectorInterface == null) {
                return Internal.EmptyArray<object[]>.Instance;
            }

            return dbConnectorInterface.PreviewQuery(queryContainer, limitCount);
        }
        #endregion

        #region ISchema methods

        /// <summary>
        /// Without ISchema the connector appears to have no classes and no attributes for any
        /// className.
        /// </summary>
        public IEnumerable<ClassSchemaDefinition> GetClasses() {
            if (schemaInterface == null) {
                return Internal.EmptyArray<ClassSchemaDefinition>.Instance;
            }

            return schemaInterface.GetClasses();
        }

        public IEnumerable<AttributeSchemaDefinition> GetAttributes(string className) {
            if (schemaInterface == null) {
                return Internal.EmptyArray<AttributeSchemaDefinition>.Instance;
            }

            return schemaInterface.GetAttributes(className);
        }

        #endregion

        #region IExport methods

        /// <summary>
        /// Create, Modify, Move and Rename return null without export support, so a null entry is
        /// the only sign the write did not happen; Delete then returns without acting.
        /// </summary>
        public SystemEntry Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad) {
            if (exportInterface == null) {
                return null;
            }

            return exportInterface.Create(request, attributesToLoad);
        }

        public SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad) {
            if (exportInterface == null) {
                return null;
            }

            return exportInterface.Modify(targetObject, request, attributesToLoad);
        }

        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad) {
            if (exportInterface == null) {
                return null;
            }

            return exportInterface.Move(targetObject, request, attributesToLoad);
        }

        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad) {
            if (exportInterface == null) {
                return null;
            }

            return exportInterface.Rename(targetObject, request, attributesToLoad);
        }

        public void Delete(SystemEntry targetObject) {
            if (exportInterface == null) {
                return;
            }

            exportInterface.Delete(targetObject);
        }

        #endregion
    }
}
