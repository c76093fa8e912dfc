using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using VI.DB;

using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    /// <summary>
    /// Implementation of IOimConnect, IOimBrowse, IOimExport, IOimImport, IOimObjectReferenceSupport, IOimSchema and IOimSyncStatusHandler.
    /// </summary>
    public class ConnectorImpl : IOimSyncStatusHandler,
                                 IOimConnect, 
                                 IOimBrowse, 
                                 IOimExport, 
                                 IOimImport, 
                                 IOimObjectReferenceSupport, 
                                 IOimSchema
    {
        #region Private fields
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private IConnection _connection;
        private OimConnectorConfiguration _connectorConfig;
        private BrowseManager _browseManager;
        private OimOperations _operations;
        private OimSchema _oimSchema;
        #endregion

        #region IOimSyncStatusHandler implementation
        /// <summary>
        /// Only sending statuses are written back, as the XTouched flag. Every other status type is
        /// ignored without a database call.
        /// </summary>
        void IOimSyncStatusHandler.HandleObjectSyncStatus(QcObjectSyncStatus status)
        {
            try
            {
                LogUtils.DebugLog(_log, "IOimSyncStatusHandler.HandleObjectSyncStatus: XObjectKey: '{0}', Status: '{1}'", status.Object.Attributes.GetStringValue("XObjectKey"), status.StatusType);

                QcAttributeModification qcStatus = GetStatusQcAttribute(status.StatusType);
                if (qcStatus == null)
                    return;

                OimObjectId targetOid = GetObjectIdFromSystemEntry(status.Object);
                QcAttributeModificationCollection modification = new QcAttributeModificationCollection();
                modification.Add(qcStatus);
                // Writes with the SyncStatusFullSync setting and requests no attributes back,
                // because the returned object is not used.
                ModifyObjectContext context = new ModifyObjectContext(targetOid, modification, _connectorConfig.SyncStatusFullSync, new QcAttributeNameCollection());
                Operations.Modify(context);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a chain of OimException that keeps each message in
                // order but drops the original exception types and stack traces, so callers cannot
                // catch specific remote exception types.
                throw ProcessRemoteException(ex);
            }
        }
        /// <summary>
        /// Returns null for statuses that must not touch the object. Failed maps to "E", while
        /// completed and pending both map to "S".
        /// </summary>
        private QcAttributeModification GetStatusQcAttribute(SyncStatusType statusType)
        {
            string flagValue;
            switch (statusType)
            {
                case SyncStatusType.SendingFailed:
                    flagValue = "E";
                    break;
                case SyncStatusType.SendingCompleted:
                case SyncStatusType.SendingPending:
                    flagValue = "S";
                    break;
                default:
                    return null;
            }
            QcAttributeModification result = new QcAttributeModification("XTouched", QcAttributeType.String, new string[]{flagValue}, QcAttributeOperation.Replace);
            return result;    
        }
        /// <summary>
        /// Prefers the XObjectKey attribute and falls back to the entry path when the attribute is
        /// absent. A null entry throws ArgumentNullException.
        /// </summary>
        private static OimObjectId GetObjectIdFromSystemEntry(SystemEntry target)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            OimObjectId oid = null;
            if (target.Attributes.Contains("XObjectKey"))
            {
                oid = OimObjectId.Create(target.Attributes.GetStringValue("XObjectKey"));
            }
            else
                oid = OimObjectId.Create(target.Path);
            return oid;
        }
        #endregion
        #region Operations

        /// <summary>
        /// Created on first access from the connection and DefaultFullSync value current at that
        /// moment, then reused.
        /// </summary>
        private OimOperations Operations
        {
            get
            {
                if (_operations == null)
                    _operations = new OimOperations(_connection, _connectorConfig.DefaultFullSync);
                return _operations;
            }
        }
        #endregion
        #region IOimConnect Implemenation
        /// <summary>
        /// It should connect to remote system.
        /// </summary>
        /// <param name="connectionParameters">Collection of key-value pairs that hold values used to connect.</param>
        public void Connect(QcConnectionParameterCollection connectionParameters, OimConnectorConfiguration connectorCfg)
        {
            LogUtils.DebugLog(_log, "[ConnectorImpl.Connect]: Begin...");
            // Disposes any earlier connection before the configuration and connection are
            // replaced.
            Disconnect();
            _connectorConfig = connectorCfg;
            try
            {
                _connection = OimConnectionProvider.CreateConnection(connectionParameters, _connectorConfig);
                // Authentication runs before FullSync is set, so the variable is set only on a
                // signed-in connection.
                _connection.Authenticate(string.Format("Module={0}", "QCAAuthenticator"));
                _connection.Variables["FullSync"] = _connectorConfig.DefaultFullSync;
            }
            catch (Exception ex)
            {
                // Disposes a connection that was created but failed to authenticate or configure,
                // so it does not stay in _connection. The original exception is rethrown
                // unchanged, not wrapped.
                Disconnect();
                LogUtils.DebugException(_log, "Connect: ", ex);
                LogUtils.DebugLog(_log, "[ConnectorImpl.Connect]: FAILED ...End");
                throw;
            }
            LogUtils.DebugLog(_log, "[ConnectorImpl.Connect]: SUCCESS ...End");
        }
        /// <summary>
        /// Disconnect from remote system. 
        /// </summary>
        public void Disconnect()
        {
            // Safe to call repeatedly; after the first call _connection is null and further calls
            // do nothing.
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
                _operations = null;
                _oimSchema = null;
                _browseManager = null;
            }
        }
        #endregion
        #region Exception processing
        /// <summary>
        /// Rebuilds the exception chain as OimExceptions, outermost first. For example, A with
        /// inner B with inner C becomes OimException(A) wrapping OimException(B) wrapping
        /// OimException(C).
        /// </summary>
        private OimException ProcessRemoteException(Exception ex)
        {
            LogUtils.DebugLog(_log, string.Format("Error: {0}", OimUtils.GetExceptionMessage(ex)));
            LogUtils.DebugException(_log, "Exception: ", ex);
            // Inner exception often has insufficient messages. We collect all the exceptions here.
            List<Exception> exList = new List<Exception>();
            Exception curEx = ex;
            exList.Add(curEx);
            while (curEx.InnerException != null)
            {
                curEx = curEx.InnerException;
                exList.Add(curEx);
            }
            // We create the chain of OimExceptions.
            OimException newEx = new OimException(exList[exList.Count - 1].Message);
            for (int i = exList.Count - 2; i >= 0; i--)
            {
                newEx = new OimException(exList[i].Message, newEx);
            }
            return newEx;
        }
        #endregion
        #region IOimBrowse Implementation

        /// <summary>
        /// Checks whether the possibleChild is a child of the parentContainer or not.
        /// </summary>
        /// <param name="parentContainer">The supposed parent</param>
        /// <param name="possibleChild">The supposed child</param>
        /// <returns>True if possibleChild is child of the parent, otherwise false.</returns>
        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            // A null argument answers false instead of throwing.
            if (parentContainer == null || possibleChild == null)
                return false;
            try
            {
                string possibleChildId = possibleChild.Attributes.GetStringValue("XObjectKey");
                LogUtils.DebugLog(_log, "[IOimBrowse.IsParent]: parentContainer='{0}', child='{1}'", parentContainer.Id, possibleChildId);
                return BrowseManager.IsParent(parentContainer.Id, possibleChildId);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// Checks whether the possibleChildContainer is a child of the parentContainer or not.
        /// </summary>
        /// <param name="parentContainer">The supposed parent</param>
        /// <param name="possibleChildContainer">The supposed child</param>
        /// <returns>True if possibleChildContainer is child of the parent, otherwise false.</returns>
        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            if (parentContainer == null || possibleChildContainer == null)
                return false;
            try
            {
                LogUtils.DebugLog(_log, "[IOimBrowse.IsParent]: parentContainer='{0}', childContainer='{1}'", parentContainer.Id, possibleChildContainer.Id);
                return BrowseManager.IsParent(parentContainer.Id, possibleChildContainer.Id);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// Looks up a container by its Id.
        /// </summary>
        /// <param name="containerId">The Id of the container which should be found.</param>
        /// <returns>A ContainerEntry instance or null to indicate that the container couldn't be found.</returns>
        public ContainerEntry LookupContainerById(string containerId)
        {
            try
            {
                LogUtils.DebugLog(_log, "[IOimBrowse.LookupContainerById]: containerId='{0}'", containerId);
                return OimConverter.OimSimpleObjectToContainerEntry(BrowseManager.Lookup(containerId));
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// Looks up a container by its path.
        /// </summary>
        /// <param name="path">Path of the container which should be found.</param>
        /// <returns>a ContainerEntry instance or null to indicate that the container couldn't be found.</returns>
        public ContainerEntry LookupContainerByPath(string path)
        {
            try
            {
                LogUtils.DebugLog(_log, "[IOimBrowse.LookupContainerByPath]: path='{0}'", path);
                return OimConverter.OimSimpleObjectToContainerEntry(BrowseManager.Lookup(path));
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }
        /// <summary>
        /// Searches one level below rootPath and returns the containers found there.
        /// </summary>
        /// <param name="rootPath">The root path that should be searched.</param>
        /// <returns>IEnumerable instance containing all containers</returns>
        public IEnumerable<ContainerEntry> Search(string rootPath)
        {
            try
            {
                LogUtils.DebugLog(_log, "[IOimBrowse.Search]: rootPath='{0}'", rootPath);
                // InternalSearch is an iterator, so nothing runs here. Errors raised while the
                // caller enumerates the result pass through unchanged rather than through
                // ProcessRemoteException.
                return InternalSearch(rootPath);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }
        /// <summary>
        /// Built on first use; it needs Operations and Schema, which are created lazily in turn.
        /// </summary>
        private BrowseManager BrowseManager
        {
            get
            {
                if (_browseManager == null)
                    _browseManager = new BrowseManager(Operations, Schema, _connectorConfig);
                return _browseManager;
            }
        }
        private IEnumerable<ContainerEntry> InternalSearch(string rootPath)
        {
            foreach (OimSimpleObject resObj in BrowseManager.OneLevelBrowse(rootPath))
            {
                yield return OimConverter.OimSimpleObjectToContainerEntry(resObj);
            }
        }
        #endregion
        #region IOimExport Implementation
        /// <summary>
        /// Creates new object in remote system.
        /// </summary>
        /// <param name="request">QcCreateRequest object. It contains all information needed for creation of new object. Type of object, its attributes. </param>
        /// <returns>Returns new SystemEntry object.</returns>
        public SystemEntry Create(QcCreateRequest request)
        {
            try
            {
                LogUtils.DebugLog(_log, "IOimExport.Create: ObjectType: '{0}', ParentPath: '{1}'", request.ObjectType, request.ParentPath);
                // Each export and import entry point initialises the M:N operations against the
                // schema before the operation itself runs.
                Operations.InitMnOperations(Schema);
                CreateObjectContext context = new CreateObjectContext(request.ObjectType, request.Attributes, _connectorConfig.CreateFullSync, request.AttributesToLoad);
                // The parent path travels as a pseudo attribute plus handlers, so the Create call
                // receives it together with the ordinary attributes.
                AddCreateHandlers(request, context);
                OimSimpleObject oimObj = Operations.Create(context);
                // Convert the OimSimpleObject to SystemEntry
                QcAttributeNameCollection attrToLoad = new QcAttributeNameCollection();
                // A fresh collection is built so the request's own AttributesToLoad is not handed
                // on directly to the converter.
                attrToLoad.AddRange(request.AttributesToLoad);
                SystemEntry newEntry = OimConverter.OimSimpleObjectToSystemEntry(oimObj, attrToLoad, Schema);
                return newEntry;
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// Deletes object in remote system.
        /// </summary>
        /// <param name="targetObject">SystemEntry object await for deletion. It is SystemEntry object returned by one of Import() methods.</param>
        public void Delete(SystemEntry targetObject)
        {
            // Deleting a null entry is a no-op.
            if (targetObject == null)
                return;
            try
            {
                LogUtils.DebugLog(_log, "[IOimExport.Delete: XObjectKey: '{0}'", targetObject.Attributes.GetStringValue("XObjectKey"));
                Operations.InitMnOperations(Schema);
                OimObjectId target = GetObjectIdFromSystemEntry(targetObject);
                // The target is taken from XObjectKey when present, otherwise from the entry path.
                DeleteObjectContext context = new DeleteObjectContext(target, _connectorConfig.DeleteFullSync);
                Operations.Delete(context);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// It modifies object in remote system.
        /// </summary>
        /// <param name="targetObject">SystemEntry object await for modification. It is SystemEntry object returned by one of Import() methods.</param>
        /// <param name="request">QcModifyRequest object. It contains all modifications to apply to target object.</param>
        /// <returns>Returns SystemEntry object that represents modified object. Returned value reflects all possible changes done by connector. </returns>
        /// <remarks>
        /// This method can be called anytime.
        /// </remarks>
        public SystemEntry Modify(SystemEntry targetObject, QcModifyRequest request)
        {
            try
            {
                LogUtils.DebugLog(_log, "[IOimExport.Modify]: XObjectKey: '{0}'", targetObject.Attributes.GetStringValue("XObjectKey"));
                Operations.InitMnOperations(Schema);
                OimObjectId target = GetObjectIdFromSystemEntry(targetObject);
                ModifyObjectContext context = new ModifyObjectContext(target, request.Attributes, _connectorConfig.ModifyFullSync, request.AttributesToLoad);
                // The object type of the existing entry selects the password and parent path
                // handling, because a modify request carries no type.
                AddModifyHandlers(targetObject.ObjectType, context);
                OimSimpleObject oimObj = Operations.Modify(context);
                // Convert the OimSimpleObject to SystemEntry
                QcAttributeNameCollection attrToLoad = new QcAttributeNameCollection();
                attrToLoad.AddRange(request.AttributesToLoad);
                SystemEntry newEntry = OimConverter.OimSimpleObjectToSystemEntry(oimObj, attrToLoad, Schema);
                return newEntry;
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// It moves an object under a new parent in the remote system.
        /// </summary>
        /// <param name="targetObject">The object that should be moved.</param>
        /// <param name="request">Represents the destination container and what attributes to load on the object when completed. The QcMoveRequest includes a ParentPath and an AttributesToLoad property.</param>
        /// <returns>Returns SystemEntry object that represents modified object. Returned value reflects all possible changes.</returns>
        /// <remarks>
        /// This method can be called anytime.
        /// </remarks>
        public SystemEntry Move(SystemEntry targetObject, QcMoveRequest request)
        {
            try
            {
                LogUtils.DebugLog(_log, "[IOimExport.Move]: XObjectKey: '{0}'", targetObject.Attributes.GetStringValue("XObjectKey"));
                Operations.InitMnOperations(Schema);
                OimObjectId target = GetObjectIdFromSystemEntry(targetObject);
                // A move is sent as a modify with no caller attributes. The new parent comes only
                // from the pseudo attribute and the handlers added next.
                ModifyObjectContext context = new ModifyObjectContext(target, new QcAttributeModificationCollection(), _connectorConfig.MoveFullSync, request.AttributesToLoad);
                AddMoveHandlers(request, target, targetObject.ParentPath, context);
                OimSimpleObject oimObj = Operations.Modify(context);
                // Convert the OimSimpleObject to SystemEntry
                QcAttributeNameCollection attrToLoad = new QcAttributeNameCollection();
                attrToLoad.AddRange(request.AttributesToLoad);
                SystemEntry newEntry = OimConverter.OimSimpleObjectToSystemEntry(oimObj, attrToLoad, Schema);
                return newEntry;
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }
        /// <summary>
        /// Renaming is not supported.
        /// </summary>
        /// <param name="targetObject">The object that should be renamed.</param>
        /// <param name="request">Represents the new name which should be applied and what attributes to load on the object when completed.</param>
        /// <returns>Never returns; always throws NotSupportedException.</returns>
        public SystemEntry Rename(SystemEntry targetObject, QcRenameRequest request)
        {
            // Always throws, so callers must not rely on renaming.
            throw new NotSupportedException(Strings.RenameIsNotSupported);
        }
        #endregion
        #region Modify handlers
        private void AddCreateHandlers(QcCreateRequest request, CreateObjectContext context)
        {
            // __oimNewParentPath__ is an internal pseudo attribute that carries the requested
            // parent path to the handlers. It is added with Replace, so it holds a single value.
            context.Attributes.Add(new QcAttributeModification("__oimNewParentPath__", QcAttributeType.String, new string[] { request.ParentPath }, QcAttributeOperation.Replace));
            context.Handlers.Add(new PwdAttributeHandler(request.ObjectType, _connectorConfig.PasswordAttributes));
            context.Handlers.Add(new CreateParentAttributeHandler(request.ObjectType, Schema, BrowseManager));
            context.Handlers.Add(new ParentPathAttributeHandler(request.ObjectType, BrowseManager));
            context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
        }
        private void AddModifyHandlers(string objectClass, ModifyObjectContext context)
        {
            context.Handlers.Add(new PwdAttributeHandler(objectClass, _connectorConfig.PasswordAttributes));
            context.Handlers.Add(new ParentPathAttributeHandler(objectClass, BrowseManager));
            context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
        }
        private void AddMoveHandlers(QcMoveRequest request, OimObjectId target, string parentPath, ModifyObjectContext context)
        {
            context.Attributes.Add(new QcAttributeModification("__oimNewParentPath__", QcAttributeType.String, new string[] { request.ParentPath }, QcAttributeOperation.Replace));
            // Receives both the object id and its current parent path, so the handler has the old
            // location as well as the new one.
            context.Handlers.Add(new MoveObjectAttributeHandler(target, parentPath, Schema, _connectorConfig.ChildRelations));
            // The table name of the object id is used as the class here, not the entry's
            // ObjectType.
            context.Handlers.Add(new ParentPathAttributeHandler(target.TableName, BrowseManager));
            context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
        }
        #endregion
        #region IOimImport Implementation
        /// <summary>
        /// It imports object from remote system. This is used during all types of synchronization.
        /// </summary>
        /// <param name="context">QcImportContext object. It contains information how synchronization is done. Object filter, full/delta and specific details.</param>
        /// <returns>IEnumerable list of SystemEntry items. Each of them is and object in remote system. All objects respect any filtering given in context object</returns>
        public IEnumerable<SystemEntry> Import(QcImportContext context)
        {
            try
            {
                Operations.InitMnOperations(Schema);
                // InternalImport is an iterator, so this try block only covers InitMnOperations.
                // Errors raised during enumeration are not wrapped.
                return InternalImport(context);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// Gets the SystemEntry object from remote system which contains an object based on the information provided by the supplied SystemEntry.
        /// </summary>
        /// <param name="objectToReimport">Specifies which object in remote system should be reimported. It is just a value in remote system.</param>
        /// <param name="attributesToLoad">Specifies which attributes should be read from the remote system object. </param>
        /// <returns>SystemEntry object that represents object in remote systems</returns>
        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                Operations.InitMnOperations(Schema);
                OimObjectId oid = GetObjectIdFromSystemEntry(objectToReimport);
                SearchObjectContext context = new SearchObjectContext(oid.TableName, _connectorConfig.DefaultFullSync);
                // When FilterDeletedObjects is set, rows with VI_Consistent equal to "D" are
                // excluded, so a deleted object reimports as null.
                if (_connectorConfig.FilterDeletedObjects)
                {
                    context.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And,
                                        OimSearchCondition.CreateComparison("XObjectKey", OimSearchOperator.Equal, oid.XObjectKey, OimValType.String),
                                        OimSearchCondition.CreateComparison("VI_Consistent", OimSearchOperator.NotEqual, "D", OimValType.String)
                    );
                }
                else
                {
                    context.Condition = OimSearchCondition.CreateComparison("XObjectKey", OimSearchOperator.Equal, oid.XObjectKey, OimValType.String);
                }
                context.RequestedAttributes.AddRange(attributesToLoad);
                context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
                context.Handlers.Add(new ParentPathAttributeHandler(objectToReimport.ObjectType, BrowseManager));
                // Only the first match is returned. If nothing matches, the result is null rather
                // than an exception.
                foreach (OimSimpleObject oimObj in Operations.Search(context))
                    return OimConverter.OimSimpleObjectToSystemEntry(oimObj, attributesToLoad, Schema);
                return null;
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }
        private IEnumerable<SystemEntry> InternalImport(QcImportContext context)
        {
            foreach (OimSimpleObject oimObj in BrowseManager.Import(context))
            {
                // Convert the OimSimpleObject to SystemEntry
                yield return OimConverter.OimSimpleObjectToSystemEntry(oimObj, context.AttributesToLoad, Schema);
            }
        }
        #endregion
        #region IOimObjectReferenceSupport Implementation

        /// <summary>
        /// Returns the SystemEntry objects that are pointed by the specified resource object's attribute.
        /// </summary>
        /// <param name="rootEntry">The resource to which this operation is applied.</param>
        /// <param name="referenceAttributeName">The object's attribute to which this operation is applied.</param>
        /// <param name="attributesToLoad">Specifies which attributes should be read from the remote system object. </param>
        /// <returns>SystemEntry objects that are pointed by the specified resource object's attribute.</returns>
        public IEnumerable<SystemEntry> AttributeScopeQuery(SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                // InternalAttributeScopeQuery is an iterator, so its body runs only when the
                // caller enumerates. Errors from that point on are not wrapped here.
                return InternalAttributeScopeQuery(rootEntry, referenceAttributeName, attributesToLoad);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }
        /// <summary>
        /// Yields nothing, rather than throwing, when the id, the object, the attribute, its value
        /// or the referenced table cannot be resolved. Each of these cases is only logged.
        /// </summary>
        private IEnumerable<SystemEntry> InternalAttributeScopeQuery(SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            LogUtils.DebugLog(_log, "[InternalAttributeScopeQuery]: begin...");
            OimObjectId targetId = GetObjectIdFromSystemEntry(rootEntry);
            // Both a null id and an empty id end the query quietly.
            if (OimObjectId.IsNullOrEmpty(targetId))
            {
                LogUtils.DebugLog(_log, "[ConnectorImpl.InternalAttributeScopeQuery]: Couldn't craete TargetId. Path: '{0}'", rootEntry.Path);
                yield break;
            }
            GetObjectContext context = new GetObjectContext(targetId, _connectorConfig.ObjRefFullSync);
            context.RequestedAttributes.Add(referenceAttributeName);
            context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
            context.Handlers.Add(new ParentPathAttributeHandler(rootEntry.ObjectType, BrowseManager));
            // With FilterDeletedObjects set, a deleted root object is treated as not found.
            context.IgnoreDeletedObjects = _connectorConfig.FilterDeletedObjects;
            Operations.InitMnOperations(Schema);
            OimSimpleObject oimObj = Operations.Get(context);
            if (oimObj == null)
            {
                LogUtils.DebugLog(_log, "[ConnectorImpl.InternalAttributeScopeQuery]: Couldn't get object. TargetId: '{0}'", targetId);
                yield break;
            }
            if (!oimObj.Attributes.ContainsKey(referenceAttributeName))
            {
                LogUtils.DebugLog(_log, "[ConnectorImpl.InternalAttributeScopeQuery]: Couldn't read reference attribute. TargetId: '{0}', Attribute: '{1}'", targetId, referenceAttributeName);
                yield break;
            }
            object attrValue = oimObj.Attributes[referenceAttributeName];
            if (attrValue == null || !(attrValue is string)) // Any attribute value can only contain the PK of the object as string or is empty. We MUST NOT check the type of value based on schema since it may be a special attribute not in schema!
            {
                LogUtils.DebugLog(_log, "[ConnectorImpl.InternalAttributeScopeQuery]: Reference attribute value is null. TargetId: '{0}', Attribute: '{1}'", targetId, referenceAttributeName);
                yield break;
            }
            QcAttribute refAttr = OimUtils.NewQcAttribute(rootEntry.ObjectType, referenceAttributeName, attrValue, Schema);
            if (refAttr == null)
            {
                LogUtils.DebugLog(_log, "[ConnectorImpl.InternalAttributeScopeQuery]: Couldn't get QcAttribute. TargetId: '{0}', Attribute: '{1}'", targetId, referenceAttributeName);
                yield break;
            }
            // Resolving the table after reading the value means an unknown relation still costs
            // one Get call.
            string refTableName = GetReferenceTableName(rootEntry.ObjectType, referenceAttributeName);
            if (string.IsNullOrEmpty(refTableName))
            {
                LogUtils.DebugLog(_log, "[ConnectorImpl.InternalAttributeScopeQuery]: refTableName == null. ObjectClass: '{0}', RefAttribute: '{1}'", rootEntry.ObjectType, referenceAttributeName);
                yield break;
            }
            // Values that are not strings, and referenced objects that cannot be loaded, are
            // skipped. The result may therefore hold fewer entries than the attribute has values.
            foreach (object val in refAttr.Values)
            {
                string refValStr = val as string;
                if (refValStr == null)
                    continue;
                OimObjectId refOid = OimObjectId.Create(refTableName, refValStr);
                SystemEntry refEntry = LoadSystemEntry(refOid, attributesToLoad);
                if (refEntry == null)
                    continue;
                yield return refEntry;
            }
            LogUtils.DebugLog(_log, "[InternalAttributeScopeQuery]: ...end");
        }
        /// <summary>
        /// Updates reference attribute of a resource object.
        /// </summary>
        /// <param name="rootEntry">The resource to which this operation is applied, eg. a group.</param>
        /// <param name="referenceAttributeName">The object's attribute to which this operation is applied.</param>
        /// <param name="operation">The operation involved (eg. replace)</param>
        /// <param name="references">References. May be empty but can't be null</param>
        public void UpdateReferenceAttribute(SystemEntry rootEntry, string referenceAttributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> references)
        {
            LogUtils.DebugLog(_log, "[UpdateReferenceAttribute]: begin...");
            try
            {
                OimObjectId oid = GetObjectIdFromSystemEntry(rootEntry);
                // References without a usable id are dropped silently, and only their primary keys
                // are sent. An empty reference list still issues the modify with the given
                // operation.
                List<string> list = references.Select(GetObjectIdFromSystemEntry).Where(a => !OimObjectId.IsNullOrEmpty(a)).Select(a => a.PK).ToList();
                QcAttributeModification refModif = new QcAttributeModification(referenceAttributeName, QcAttributeType.String, list, operation);
                QcAttributeModificationCollection refMmodifs = new QcAttributeModificationCollection();
                refMmodifs.Add(refModif);
                // Uses the SyncStatusFullSync setting, not ModifyFullSync.
                ModifyObjectContext context = new ModifyObjectContext(oid, refMmodifs, _connectorConfig.SyncStatusFullSync, new QcAttributeNameCollection());
                Operations.InitMnOperations(Schema);
                Operations.Modify(context);
            }
            catch (Exception ex)
            {
                // Logged here in addition to the logging in ProcessRemoteException.
                LogUtils.DebugException(_log, "[UpdateReferenceAttribute]: ", ex);
                throw ProcessRemoteException(ex);
            }
            LogUtils.DebugLog(_log, "[UpdateReferenceAttribute]: ...end");
        }

        /// <summary>
        /// Returns the table that a reference attribute points to, or null when that cannot be
        /// decided.
        /// </summary>
        private string GetReferenceTableName(string objectClass, string attribute)
        {
            // First we determine whether the attribute is an XOrg, XMemberOf, ... attribute. In case it is not a M:N attribute, it means that it is an FK attribute pointing to a Mn table.
            if (MnAttribute.IsMnAttribute(attribute))
            {
                // Because of the filtered relations we need to initialize them before MnAttribute.Parse
                Operations.InitMnOperations(Schema);
                // Returns null when the relation is filtered out of the configuration.
                MnAttribute mnAttr = Operations.TryParse(attribute);
                // An M:N attribute names two tables. The result is the side opposite objectClass:
                // with ParentTable A and ChildTable B, class B yields A and class A yields B. Any
                // other class yields null.
                if (mnAttr == null) // If mnAttr == null then the attribute is not relevant for QC because of filtering
                    return null;
                if (string.Equals(mnAttr.ParentTable, objectClass, StringComparison.OrdinalIgnoreCase))
                    return mnAttr.ChildTable;
                else if (string.Equals(mnAttr.ChildTable, objectClass, StringComparison.OrdinalIgnoreCase))
                    return mnAttr.ParentTable;
                else
                    return null;
            }
            // For an FK attribute, exactly one parent relation whose child column has this name
            // must exist. Zero matches or several ambiguous matches give null.
            var parents = Schema.GetParentsForChild(objectClass);
            if (parents == null || parents.Count == 0)
                return null;
            var result = parents.Where(a => string.Equals(a.Child.Name, attribute, StringComparison.OrdinalIgnoreCase)).ToList();
            if (result.Count != 1)
                return null;
            return result[0].Parent.TableName;
        }

        /// <summary>
        /// Errors are logged and turned into null, so one unreadable reference does not stop the
        /// enumeration in InternalAttributeScopeQuery.
        /// </summary>
        private SystemEntry LoadSystemEntry(OimObjectId target, ICollection<string> attributesToLoad)
        {
            try
            {
                GetObjectContext context = new GetObjectContext(target, _connectorConfig.DefaultFullSync);
                context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
                context.Handlers.Add(new ParentPathAttributeHandler(target.TableName, BrowseManager));
                context.IgnoreDeletedObjects = _connectorConfig.FilterDeletedObjects;
                // A null attribute list requests no extra attributes but is still passed to the
                // converter.
                if (attributesToLoad != null)
                    context.RequestedAttributes.AddRange(attributesToLoad);
                OimSimpleObject oimObj = Operations.Get(context);
                if (oimObj == null)
                    return null;
                return OimConverter.OimSimpleObjectToSystemEntry(oimObj, attributesToLoad, Schema);
            }
            catch (Exception ex)
            {
                LogUtils.DebugException(_log, "[ConnectorImpl.LoadSystemEntry]: Failed: {0}", ex);
            }
            return null;
        }
        #endregion
        #region IOimSchema Implementation
        /// <summary>
        /// Provides QcConnector with the classes in remote system
        /// </summary>
        /// <returns>IEnumerable of simplified class description</returns>
        public IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            try
            {
                // The schema is built on first use from Operations, so the first schema call needs
                // an open connection.
                return Schema.GetQCSchemaClasses();
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }

        /// <summary>
        /// Provides QcConnector with the attributes of the requested class.
        /// </summary>
        /// <param name="objectClass">The class for which we want its attributes</param>
        /// <returns>IEnumerable of simplified attribute information</returns>
        public IEnumerable<AttributeSchemaDefinition> GetAttributes(string objectClass)
        {
            try
            {
                return Schema.GetQCSchemaAttributes(objectClass);
            }
            catch (Exception ex)
            {
                throw ProcessRemoteException(ex);
            }
        }
        /// <summary>
        /// Created once from Operations and reused for all schema lookups and conversions.
        /// </summary>
        private OimSchema Schema
        {
            get
            {
                if (_oimSchema == null)
                    _oimSchema = new OimSchema(Operations);
                return _oimSchema;
            }
        }
        #endregion
    }
}
