/*
 * Wraps one connected-system object and exposes it through a single class that implements a set of
 * connector interfaces. The constructor probes once which optional interfaces the object supports
 * and caches each as a field. Every member forwards to the matching cached interface when it is
 * present. When it is absent, read-style calls fall back to null, false or an empty array, while
 * write-style calls throw. Connection parameters are cloned and decrypted before they reach the
 * wrapped object, and entries crossing the boundary pass through ConnectorDecryptionHelper
 * conversions. A private state field becomes Connected only after a successful Connect, and
 * Disconnect both checks and resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Common.Collections;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Enums the basic capabilities of a connected system and decides
    /// whether GSA understands those capabilities. Wraps the actual
    /// connected system instance.
    /// </summary>
    public class QcConnector : 
        IQcConnector, 
        IConnect, 
        IInitialization, 
        IBrowse, 
        IImport, 
        IObjectReferenceAttributesSupport,
        IConnectionPointSupport, 
        ISyncStatusHandler, 
        IDBConnector
    {
        /// <summary>
        /// Shared by all instances and used only by Disconnect, to record failures that it
        /// swallows.
        /// </summary>
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The argument is stored unchanged as the IConnect field, and every other field is an
        /// as-cast that is null when the object lacks that interface. Those nulls are what each
        /// member tests to choose between forwarding, a fallback value or an exception.
        /// </summary>
        public QcConnector(IConnect connectedSystem)
        {
            this.connectInterface = connectedSystem;
            this.initializationInterface = connectedSystem as IInitialization;
            this.schemaInterface = connectedSystem as ISchema;
            this.browseInterface = connectedSystem as IBrowse;
            this.importInterface = connectedSystem as IImport;
            this.exportInterface = connectedSystem as IExport;
            this.objectReferenceSupportInterface = connectedSystem as IObjectReferenceAttributesSupport;
            this.connectionPointSupportInterface = connectedSystem as IConnectionPointSupport;
            this.syncStatusHandlerInterface = connectedSystem as ISyncStatusHandler;
            this.dbConnectorInterface = connectedSystem as IDBConnector;
        }

        /// <summary>
        /// Gets the state of the connector.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                // Reflects only the Connect and Disconnect calls made through this wrapper and is
                // never read back from the connected system, so it can disagree with IsConnected.
                return this.state;
            }
        }

        /// <summary>
        /// Gets the attributes and their schema definition.
        /// </summary>
        public AttributeSchemaCollection GetAttributes(string className)
        {
            // Without ISchema the result is an empty collection rather than null, and a new
            // collection is built on every call.
            var schemaDefinitions = this.schemaInterface != null ? this.schemaInterface.GetAttributes(className) : EmptyArray<AttributeSchemaDefinition>.Instance;
            var attributeSchemaCollection = new AttributeSchemaCollection();
            attributeSchemaCollection.AddRange(schemaDefinitions);
            return attributeSchemaCollection;
        }

        public ClassSchemaCollection GetClasses()
        {
            // Same fallback as GetAttributes: an empty collection when the connected system has no
            // schema support.
            var schemaDefinitions = this.schemaInterface != null ? this.schemaInterface.GetClasses() : EmptyArray<ClassSchemaDefinition>.Instance;
            var classSchemaCollection = new ClassSchemaCollection();
            classSchemaCollection.AddRange(schemaDefinitions);
            return classSchemaCollection;
        }

        public bool IsSupportedIInitialization
        {
            // Lets callers find out beforehand whether setting IdAttributes will have any effect,
            // since the setter silently drops the value otherwise.
            get { return this.initializationInterface != null; }
        }

        public void Connect(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
        {   
            if (this.connectInterface != null)
            {
                // Only the concrete ConnectionParameterCollection is accepted, because its Clone
                // is used below. Any other IConnectionParameterCollection implementation is
                // rejected even when it is not null.
                ConnectionParameterCollection connectionParameterCollection = connectionParameters as ConnectionParameterCollection;
                if (connectionParameterCollection == null)
                {
                    throw new InvalidOperationException("only instance of ConnectionParameterCollection is accepted");
                }

                // Decryption runs on a clone, so the caller's collection is left unchanged by it.
                ConnectionParameterCollection decryptedConnectionParameters = connectionParameterCollection.Clone();
                ConnectorDecryptionHelper.DecryptConnectionParameters(decryptedConnectionParameters);

                this.connectInterface.Connect(decryptedConnectionParameters);

                // Reached only when the wrapped Connect returns normally; if it throws, state
                // keeps its previous value.
                this.state = ConnectionState.Connected;
            }
            else
            {
                throw new InvalidOperationException( ErrorStrings.ConnectInterfaceNotSupported );
            }
        }

        public bool IsConnected()
        {
            // Asks the wrapped system directly, so this can report false, for example after the
            // remote side drops, while State still says Connected.
            return this.connectInterface != null && this.connectInterface.IsConnected();
        }

        public void Disconnect()
        {
            try
            {
                // The call is forwarded only after a successful Connect through this wrapper, so
                // calling Disconnect twice forwards once.
                if (this.state == ConnectionState.Connected && this.connectInterface != null)
                {
                    this.connectInterface.Disconnect();
                }
            }
            catch (Exception e)
            {
                // Any exception from the wrapped Disconnect is logged as a warning and not
                // rethrown.
                log.WarnException("Disconnect failed!", e );
            }
            finally
            {
                // The finally block makes state Disconnected whether or not the wrapped call
                // succeeded or was made at all.
                this.state = ConnectionState.Disconnected;
            }
        }

        public QcAttributeNameCollection IdAttributes
        {
            // Write-only; the value is discarded when the connected system does not implement
            // IInitialization.
            set 
            {
                if (this.initializationInterface != null)
                {
                    this.initializationInterface.IdAttributes = value;
                }
            }
        }

        #region IBrowse members

        /// <summary>
        /// Returns null only when browsing is unsupported. Otherwise both a null result and an
        /// exception from the connected system become a QcServiceException carrying the container
        /// id and any failure text.
        /// </summary>
        public ContainerEntry LookupContainerById(string containerId)
        {
            if (this.browseInterface == null)
            {
                return null;
            }

            // Stays empty when the connected system simply returned null, so the formatted message
            // still has a value for that slot.
            string failureInfo = string.Empty;
            ContainerEntry result = null;
            try
            {
                result = this.browseInterface.LookupContainerById(containerId);
            }
            catch (Exception e)
            {
                failureInfo = Utils.BuildExceptionMessage(e);
            }

            if (result == null)
            {
                throw new QcServiceException(string.Format(ErrorStrings.FailedToLookupContainer, containerId, failureInfo));
            }

            return result;
        }

        /// <summary>
        /// Unlike the lookup by id, a null result is passed through and exceptions from the
        /// connected system propagate unchanged.
        /// </summary>
        public ContainerEntry LookupContainerByPath(string path)
        {
            return this.browseInterface != null ? 
                this.browseInterface.LookupContainerByPath(path) : null;
        }

        /// <summary>
        /// An empty sequence when browsing is unsupported, so callers can enumerate without a null
        /// check.
        /// </summary>
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            return this.browseInterface != null ? 
                this.browseInterface.GetChildren(rootContainer) : EmptyArray<ContainerEntry>.Instance;
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            // The && short-circuits, so without browse support the answer is false and the
            // connected system is never asked.
            return this.browseInterface != null && 
                this.browseInterface.IsParent(parentContainer, possibleChildContainer);
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            // Overload for a system entry as the possible child, with the same false fallback.
            return this.browseInterface != null && 
                this.browseInterface.IsParent(parentContainer, possibleChild);
        }

        #endregion

        #region IImport members
        /// <summary>
        /// The connected system's Import is called immediately, but Select is deferred. Each entry
        /// is converted to engine form only when it is enumerated, so conversion errors surface
        /// during enumeration rather than here.
        /// </summary>
        public IEnumerable<SystemEntry> Import(ImportContext context)
        {
            return this.importInterface != null ?
                this.importInterface.Import(context).Select(i => ConnectorDecryptionHelper.ConvertFromConnectorToEngine(i)) :
                             EmptyArray<SystemEntry>.Instance;
        }

        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            // The connected system's result is converted to engine form; null when import is
            // unsupported.
            return this.importInterface != null ?
                ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this.importInterface.ReimportObject(objectToReimport, attributesToLoad)) : null;
        }

        #endregion

        #region IExport members
        public SystemEntry Create(ServiceModel.Internal.Request request, QcAttributeNameCollection attributesToLoad)
        {
            if (this.exportInterface != null)
            {
                // The engine request is converted to connector form and narrowed with
                // AsProvisionRequest, and the created entry is converted back to engine form.
                return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this.exportInterface.Create(ConnectorDecryptionHelper.ConvertProvisionRequestFromEngineToConnector(request).AsProvisionRequest(), attributesToLoad));
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ExportInterfaceNotSupported);
            }
        }

        public SystemEntry Modify(SystemEntry targetObject, ServiceModel.Internal.Request request, QcAttributeNameCollection attributesToLoad)
        {
            if (this.exportInterface != null)
            {
                // The export check runs first, so an unsupported export gives ApplicationException
                // before the request type is examined. Update and Deprovision each convert both
                // the target and the request into the connector's typed request; any other type
                // throws InvalidOperationException.
                switch (request.Type)
                {
                    case ServiceModel.Internal.RequestType.Update :
                        return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this.exportInterface.Modify(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject),ConnectorDecryptionHelper.ConvertUpdateRequestFromEngineToConnector(request).AsUpdateRequest(), attributesToLoad));
                    case ServiceModel.Internal.RequestType.Deprovision :
                        return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this.exportInterface.Modify(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject), ConnectorDecryptionHelper.ConvertDeprovisionRequestFromEngineToConnector(request).AsDeprovisionRequest(),attributesToLoad));
                    default :
                        throw new InvalidOperationException("not supported request type.");
                }
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ExportInterfaceNotSupported);
            }
        }

        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            if (this.exportInterface != null)
            {
                // Only the target entry is converted. The move request and attributesToLoad reach
                // the connected system unchanged, and the result is converted back.
                return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this.exportInterface.Move(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject), request, attributesToLoad));
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ExportInterfaceNotSupported);
            }
        }

        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            if (this.exportInterface != null)
            {
                // Same pattern as Move: the target is converted, the rename request passes
                // through, and the returned entry is converted to engine form.
                return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this.exportInterface.Rename(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject), request, attributesToLoad));
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ExportInterfaceNotSupported);
            }
        }

        public void Delete(SystemEntry targetObject)
        {
            if (this.exportInterface != null)
            {
                // The target is converted to connector form; nothing is returned, and the method
                // throws when export is unsupported.
                this.exportInterface.Delete(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject));
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ExportInterfaceNotSupported);
            }
        }

        #endregion

        #region IObjectReferenceAttributesSupport members

        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            if (this.objectReferenceSupportInterface != null)
            {
                // Values are returned exactly as the connected system yields them, with no engine
                // conversion; empty when unsupported.
                return this.objectReferenceSupportInterface.GetObjectReferenceAttributeValues(targetObject, attributeName, attributesToLoad);
            }
            else
            {
                return EmptyArray<SystemEntry>.Instance;
            }
        }

        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            if (this.objectReferenceSupportInterface != null)
            {
                // Unlike the read above, an unsupported update throws instead of being ignored.
                this.objectReferenceSupportInterface.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, values);
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ObjectReferenceSupportInterfaceNotSupported);
            }
        }

        #endregion

        #region IConnectionPointSupport members

        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid)
        {
            // Enumeration falls back to an empty sequence, while saving and deleting below throw
            // when unsupported.
            return this.connectionPointSupportInterface != null ?
                this.connectionPointSupportInterface.EnumerateConnectionPoints(protocolGuid) : EmptyArray<IConnectionPointDescription>.Instance;
        }

        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            if (this.connectionPointSupportInterface != null)
            {
                this.connectionPointSupportInterface.SaveConnectionPoint(connectionPointDescription);
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ConnectionPointSupportInterfaceNotSupported);
            }
        }

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            if (this.connectionPointSupportInterface != null)
            {
                this.connectionPointSupportInterface.DeleteConnectionPoint(connectionPointDescription);
            }
            else
            {
                throw new ApplicationException(ErrorStrings.ConnectionPointSupportInterfaceNotSupported);
            }
        }

        #endregion

        #region ISyncStatusHandler members

        public void HandleObjectSyncStatus(ObjectSyncStatus status)
        {
            // Ignored without error when the connected system does not handle sync status.
            if (this.syncStatusHandlerInterface != null)
            {
                this.syncStatusHandlerInterface.HandleObjectSyncStatus(status);
            }
        }

        #endregion

        public IEnumerable<string> GetServers()
        {
            // An empty list of servers when the connected system is not a database connector.
            return dbConnectorInterface != null ? dbConnectorInterface.GetServers() :
                              EmptyArray<string>.Instance;
        }

        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            if (dbConnectorInterface != null)
            {
                // Unlike Connect, any IConnectionParameterCollection is accepted and cloned
                // through the interface. The clone is decrypted so the caller's parameters are
                // left unchanged by decryption. When there is no database connector, the
                // parameters are never touched.
                IConnectionParameterCollection decryptedConnectionParameters =
                    connectionParameters.Clone();

                ConnectorDecryptionHelper.DecryptConnectionParameters(decryptedConnectionParameters);

                return dbConnectorInterface.GetDatabases(decryptedConnectionParameters);
            }

            return EmptyArray<string>.Instance;
        }

        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            if (dbConnectorInterface != null)
            {
                // Same clone-then-decrypt sequence as GetDatabases before asking for the tables.
                IConnectionParameterCollection decryptedConnectionParameters =
                    connectionParameters.Clone();

                ConnectorDecryptionHelper.DecryptConnectionParameters(decryptedConnectionParameters);

                return dbConnectorInterface.GetTables(decryptedConnectionParameters);
            }

            return EmptyArray<string>.Instance;
        }

        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            if (dbConnectorInterface != null)
            {
                // The query container and limitCount are forwarded unchanged, and no parameter
                // decryption happens here.
                return dbConnectorInterface.PreviewQuery(queryContainer, limitCount);
            }

            return EmptyArray<object[]>.Instance;
        }

        /// <summary>
        /// Holds the constructor argument itself; each field below is null when the connected
        /// system lacks that interface.
        /// </summary>
        private readonly IConnect connectInterface;
        private readonly IInitialization initializationInterface;
        private readonly ISchema schemaInterface;
        private readonly IBrowse browseInterface;
        private readonly IImport importInterface;
        private readonly IExport exportInterface;
        private readonly IObjectReferenceAttributesSupport objectReferenceSupportInterface;
        private readonly IConnectionPointSupport connectionPointSupportInterface;
        private readonly ISyncStatusHandler syncStatusHandlerInterface;
        private readonly IDBConnector dbConnectorInterface;
        /// <summary>
        /// Starts as Disconnected and is changed only by Connect and Disconnect.
        /// </summary>
        private ConnectionState state = ConnectionState.Disconnected;
    }
}
