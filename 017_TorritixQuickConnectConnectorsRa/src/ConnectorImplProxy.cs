/*
 * Exposes the connector interfaces to the host and forwards each call to a ConnectorImpl created
 * during Connect. The implementation is held as an untyped object and viewed through the Oim*
 * interfaces by casting. Connect sets up assembly resolution from the configured binaries path,
 * creates and connects the implementation with converted parameters, and only then marks the proxy
 * connected; Disconnect clears both. Most operations call CheckConnected first and convert host
 * request types into their Qc counterparts before delegating. Import also copies the import cookie
 * back to the host context. A second Connect without an intervening Disconnect is rejected.
 */
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
    public class ConnectorImplProxy : IConnect, IImport, ISchema, IExport, IBrowse, ISyncStatusHandler, IObjectReferenceAttributesSupport
    {
        /// <summary>
        /// Each view casts _stub with as, so it yields null whenever no implementation is held.
        /// </summary>
        private IOimConnect Connect { get { return _stub as IOimConnect; } }
        private IOimBrowse Browse { get { return _stub as IOimBrowse; } }
        private IOimExport Export { get { return _stub as IOimExport; } }
        private IOimImport Import { get { return _stub as IOimImport; } }
        private IOimObjectReferenceSupport ObjectReference { get { return _stub as IOimObjectReferenceSupport; } }


        /// <summary>
        /// Holds the ConnectorImpl from a successful Connect until Disconnect, and is null before,
        /// after, and on a failed Connect.
        /// </summary>
        private object _stub;
        /// <summary>
        /// Set only after the implementation's Connect returns without error; Disconnect clears it
        /// before doing anything else.
        /// </summary>
        private bool _connected;

        #region Connector

        /// <summary>
        /// Establishes a connection using the supplied collection of connection parameters
        /// specific to a particular installed instance of the connector.
        /// </summary> 
        /// <param name="connectionParameters">The collection of connection parameters associated with this instance of the connector</param> 
        void IConnect.Connect(IConnectionParameterCollection connectionParameters)
        {
            if (_connected) { throw new OimException(Strings.AlreadyConnected); }
            try
            {
                var config = OimConnectorConfiguration.GetConfiguration();

                // Resolution is initialized with the configured binaries path before ConnectorImpl
                // is constructed and connected.
                AssemblyResolveHandlerManager.Instance.Initialize(config.OimBinariesPath);

                _stub = new ConnectorImpl();
                Connect.Connect(QcConnectionParameterCollection.FromIConnectionParameterCollection(connectionParameters), config);

                _connected = true;
            }
            catch
            {
                // On any failure the half-built implementation is dropped and _connected stays
                // false, so Connect can be tried again; the original exception is rethrown
                // unchanged.
                _stub = null;
                throw;
            }
        }

        /// <summary>
        /// Shuts down a connection and frees allocated resources. Failures during the disconnect are ignored.
        /// </summary> 
        void IConnect.Disconnect()
        {
            // The flag is cleared first, so the proxy reports disconnected even when the
            // implementation's Disconnect throws.
            _connected = false;
            if (_stub == null) { return; }
            try { Connect.Disconnect(); }
            catch { }
            finally { _stub = null; }
        }

        /// <summary> 
        /// Reports whether the connector implementation is in a connected state.
        /// </summary> 
        /// <returns>returns true if the connector has a logical connection, otherwise false.</returns>
        bool IConnect.IsConnected()
        {
            return _connected;
        }
        #endregion

        #region Browse

        bool IBrowse.IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            CheckConnected();
            return Browse.IsParent(parentContainer, possibleChildContainer);
        }

        bool IBrowse.IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            CheckConnected();
            return Browse.IsParent(parentContainer, possibleChild);
        }


        ContainerEntry IBrowse.LookupContainerById(string containerId)
        {
            CheckConnected();
            return Browse.LookupContainerById(containerId);
        }

 

        ContainerEntry IBrowse.LookupContainerByPath(string path)
        {
            CheckConnected();
            return Browse.LookupContainerByPath(path);
        }

        IEnumerable<ContainerEntry> IBrowse.GetChildren(ContainerEntry rootContainer)
        {
            CheckConnected();
            // A null root is passed on as a null path rather than rejected, leaving the
            // implementation to decide what a search without a root returns.
            return Browse.Search(rootContainer == null ? null : rootContainer.Path);
        }

        #endregion

        #region Export

        SystemEntry IExport.Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad) 
        {
            CheckConnected();
            var qcRequest = QcCreateRequest.FromICreateRequest(request, attributesToLoad);

            return Export.Create(qcRequest); 
        }
        
        void IExport.Delete(SystemEntry targetObject) 
        {
            CheckConnected();
            Export.Delete(targetObject); 
        }

        SystemEntry IExport.Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad) 
        {
            CheckConnected();
            var qcRequest = QcModifyRequest.FromIModifyAttributesRequest(request, attributesToLoad);
            
            return Export.Modify(targetObject, qcRequest); 
        }

        SystemEntry IExport.Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad) 
        {
            CheckConnected();
            var qcRequest = QcMoveRequest.FromIMoveObjectRequest(request, attributesToLoad);
            
            return Export.Move(targetObject, qcRequest); 
        }

        SystemEntry IExport.Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad) 
        {
            CheckConnected();
            var qcRequest = QcRenameRequest.FromIRenameRequest(request, attributesToLoad);

            return Export.Rename(targetObject, qcRequest);
        } 

        #endregion

        #region Import

        IEnumerable<SystemEntry> IImport.Import(ImportContext context)
        {
            // Because this method is an iterator, CheckConnected and the conversion run only when
            // the caller starts enumerating, not when Import is called.
            CheckConnected();
            var impContext = QcImportContext.FromImportContext(context);

            foreach (var entry in Import.Import(impContext)) { yield return entry; }

            // The cookie is copied back only after the caller has enumerated every entry; if
            // enumeration stops early, context.ImportCookie keeps its old value.
            context.ImportCookie = impContext.ImportCookie;
        }

        SystemEntry IImport.ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            return Import.ReimportObject( objectToReimport, attributesToLoad);
        }

        #endregion

        #region IObjectReferenceAttributesSupport


        IEnumerable<SystemEntry> IObjectReferenceAttributesSupport.GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnected();
            return  ObjectReference.AttributeScopeQuery(targetObject, attributeName, attributesToLoad);
        }


        void IObjectReferenceAttributesSupport.UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            CheckConnected();
            // The values are copied into a list, so the caller's sequence is enumerated exactly
            // once here, before the implementation is called.
            var tempColl = new List<SystemEntry>(values);
            ObjectReference.UpdateReferenceAttribute(targetObject, attributeName, operation, tempColl);
        }

        #endregion


        #region ISchema

        IEnumerable<ClassSchemaDefinition> ISchema.GetClasses()
        {
            CheckConnected();
            // Schema and sync status calls cast _stub inline instead of going through a view
            // property; like the views, the cast yields null when nothing matches.
            return (_stub as IOimSchema).GetClasses();
        }

        IEnumerable<AttributeSchemaDefinition> ISchema.GetAttributes(string objectClass)
        {
            CheckConnected();
            return (_stub as IOimSchema).GetAttributes(objectClass);
        }
        #endregion

        #region SyncStatus

        void ISyncStatusHandler.HandleObjectSyncStatus(ObjectSyncStatus status)
        {
            CheckConnected();
            (_stub as IOimSyncStatusHandler).HandleObjectSyncStatus(QcObjectSyncStatus.FromObjectSyncStatus(status));
        }
        #endregion


        private void CheckConnected()
        {
            // Every guarded call made before Connect succeeds, or after Disconnect, ends here with
            // OimException.
            if (_connected) return;
            throw new OimException(Strings.ConnectorIsNotConnected);
        }

    }
}
