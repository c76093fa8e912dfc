using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Common.Collections;
using Torritix.ValbeRia.Common.Collections;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.Server.QC53Compatibility;
using ConnectionParameter = Torritix.QuickConnect.ServiceModel.Internal.ConnectionParameter;
using Connection = Torritix.QuickConnect.ServiceModel.Internal.Connection;
using ContainerEntry = Torritix.QuickConnect.UnifiedConnectorModel.ContainerEntry;
using IConnectorProxy = Torritix.QuickConnect.ServiceModel.Internal.IConnectorProxy;
using SystemEntry = Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry;
using Filter = Torritix.QuickConnect.ServiceModel.Filter;
#if QC53_CONTRACTS
using QC53 = JalneBex.ServiceModel;
#endif
using QC53Model = JalneBex.ConnectorModel;
using QC53Filter = JalneBex.Common.Configuration.Filter;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.Common;
using NLog;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// internal class that implements backwards compatible with 53 Connector Proxy service contract and then route calls to the
    /// actual service contract implementation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, 
                          ConcurrencyMode = ConcurrencyMode.Single)]
    internal class ConnectorProxy : IConnectorProxy
#if QC53_CONTRACTS
        , JalneBex.ServiceModel.IConnectorProxy
#endif
    {
        #region Private fields

        /// <summary>
        /// One instance serves one client session, and ConcurrencyMode.Single lets only one call in
        /// at a time, so these fields are never read and written concurrently and have no locks.
        /// The channel manager lives as long as the session. Its channels are released only through
        /// DisposeChannel or when the client channel closes, not on Disconnect or a new Connect.
        /// </summary>
        private readonly SyncHistoryChannelManager channelManager = new SyncHistoryChannelManager();
        /// <summary>
        /// The client channel whose Closing event is currently hooked. At most one subscription is
        /// held at a time, because CloseConnector unhooks it before a new one is added.
        /// </summary>
        private ICommunicationObject commObj;
        private IQcConnector connector;
        /// <summary>
        /// State for the older page-by-page browse mode. It is independent of the cookie-based
        /// channels in channelManager.
        /// </summary>
        private IEnumerator<ContainerEntry> browseEnumerator;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #endregion Private fields

        #region Public functions
        /// <summary>
        /// Create connection
        /// </summary>
        /// <param name="connConfig">Connection configuration</param>
        public void Connect(Connection connConfig)
        {
            // The "{" and "}" debug lines mark entry and exit, so a missing "}" in the log points
            // to a call that never returned.
            log.Debug("{");

            // The previous connector and browse state are torn down before anything else. A
            // failure later in this block therefore leaves the session with no connector rather
            // than the old one.
            try
            {
                //close current connect and open new connection
                CloseConnector();
                //set new communication
                commObj = OperationContext.Current.Channel;
                // The Closing handler is attached before the connector is resolved or connected.
                // If lookup or Connect throws, closing the client channel still runs cleanup.
                commObj.Closing += CommObjClosing;
                string connectorId = connConfig.ConnectorId;
                // A provider chosen from the whole connection configuration resolves the
                // connector, unlike the other overload, which always uses LocalConnectorProvider.
                var connectorProvider = Torritix.QuickConnect.Server.Providers.ConnectorProvidersFactory.CreateConnectorProvider(connConfig);
                connector = connectorProvider.GetConnectorById(connectorId);
                //connect connector
                var conParams = connConfig.ConnectionParameters;
                connector.Connect(conParams);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Connect the appropriate connector with the specified connection configuration. 
        /// The appropriate connector is choose by exploring all connectors and takes the first one who support the connectorId parameter
        /// </summary>
        /// <param name="connectorId">Connector ID</param>
        /// <param name="connectionParameters">Connection parameters</param>
        public void Connect(string connectorId, Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
        {
            log.Debug("{");

            try
            {
                // Same ordering as the other overload: release old state, hook the channel, then
                // resolve and connect.
                CloseConnector();
                //set new communication
                commObj = OperationContext.Current.Channel;
                commObj.Closing += CommObjClosing;
                connector = Providers.LocalConnectorProvider.GetConnectorById(connectorId);
                connector.Connect(connectionParameters);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Disconnect from connector
        /// </summary>
        public void Disconnect()
        {
            // The client channel and its import and browse channels stay alive, so cookies
            // obtained earlier can still be read after this call.
            log.Debug("{");

            try
            {
                // The Closing handler stays hooked, so the session's channels are still released
                // when the client channel closes.
                var closingChannel = commObj;
                CloseConnector();
                if (closingChannel != null)
                {
                    commObj = closingChannel;
                    commObj.Closing += CommObjClosing;
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ContainerEntry LookupContainerByPath(string path)
        {
            log.Debug("{");

            try
            {
                // Every pass-through below assumes Connect has succeeded earlier in this session.
                // The connector field is null before that and after Disconnect.
                return connector.LookupContainerByPath(path);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ContainerEntry LookupContainerById(string containerId)
        {
            log.Debug("{");

            try
            {
                return connector.LookupContainerById(containerId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            log.Debug("{");

            try
            {
                return connector.IsParent(parentContainer, possibleChildContainer);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            log.Debug("{");

            try
            {
                return connector.IsParent(parentContainer, possibleChild);
            }
            finally
            {
                log.Debug("}");
            }
        }

        #region Page browse mode

        public bool BrowseInit(ContainerEntry rootContainer)
        {
            log.Debug("{");

            try
            {
                // Re-initialising discards any browse still in progress, so only one page browse
                // runs per session.
                DisposeBrowseEnumerator();
                // Only the enumerator is built here. Children are pulled lazily by later
                // BrowseNext calls, which is why this always returns true even for an empty
                // container.
                browseEnumerator = connector.GetChildren(rootContainer).WrapWithAsyncIterator(true).GetEnumerator();
                return true;
            }
            finally
            {
                log.Debug("}");
            }
        }
        /// <summary>
        /// Get next item of containers from the current browse stream.
        /// </summary>
        /// <param name="count">Number of items to return</param>
        /// <param name="isLastPage">Is it the last page of results?</param>
        /// <returns>List of items</returns>
        public List<ContainerEntry> BrowseNext(int count, out bool isLastPage)
        {
            log.Debug("{");

            try
            {
                // With no active browse (never started, or already finished) the result is an
                // empty page marked as last.
                isLastPage = true;
                List<ContainerEntry> res = new List<ContainerEntry>();
                //fill results
                if (browseEnumerator != null)
                {
                    // The last-page flag is raised only when the enumerator runs dry inside this
                    // call. If exactly count items remain, this call returns a full page with the
                    // flag false, and the next call returns an empty page with the flag true.
                    // Example: 3 items left and count 10 gives 3 items and true. A count of zero
                    // or less returns an empty page with the flag false.
                    isLastPage = false;
                    for (int i = 0; i < count; i++)
                    {
                        if (browseEnumerator.MoveNext())
                        {
                            res.Add(browseEnumerator.Current);
                        }
                        else
                        {
                            isLastPage = true;
                            // Clearing the field makes every later call take the "no active
                            // browse" path until BrowseInit is called again.
                            browseEnumerator = null;
                            break;
                        }
                    }
                }
                return res;
            }
            finally
            {
                log.Debug("}");
            }
        }

        #endregion Page browse mode

        /// <summary>
        /// Get class schemas
        /// </summary>
        /// <returns>Collection of class schemas</returns>
        public ClassSchemaCollection GetClasses()
        {
            log.Debug("{");

            try
            {
                return connector.GetClasses();
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Get attribute schemas
        /// </summary>
        /// <param name="className">Class name</param>
        /// <returns>Collection of attribute schemas</returns>
        public AttributeSchemaCollection GetAttributes(string className)
        {
            log.Debug("{");

            try
            {
                return this.connector.GetAttributes(className);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Import preview
        /// </summary>
        /// <param name="objectType">Object type to preview</param>
        /// <param name="attributesToLoad">Attributes to import</param>
        /// <param name="maxCount">Maximum objects to preview</param>
        /// <returns>List of preview system entries</returns>
        public List<SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount)
        {
            // No scope or filter is set, so the preview draws on the connector's default import
            // for the type.
            ImportContext ctx = new ImportContext();
            ctx.ObjectType = objectType;
            ctx.AttributesToLoad.AddRange(attributesToLoad);
            
            // Take stops pulling from the connector's sequence after maxCount entries, and ToList
            // materialises them before the reply is serialised. A maxCount of 0 returns an empty
            // list.
            return connector.Import(ctx).Take(maxCount).ToList();
        }

        /// <summary>
        /// Re-Import an object from this connector with full conflict detection and resolution
        /// </summary>
        /// <param name="objectToReimport">The object to re-import</param>
        /// <param name="attributesToLoad">The list of the attributes to load</param>
        /// <returns>Re-loaded system entry</returns>
        public SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad)
        {
            // The plain string list is copied into the connector's attribute-name collection. The
            // same pattern follows in each create, modify, move and rename method.
            QcAttributeNameCollection loadAttrName = new QcAttributeNameCollection();
            loadAttrName.AddRange(attributesToLoad);
            return connector.ReimportObject(objectToReimport, loadAttrName);
        }
        
        /// <summary>
        /// Create new system entry based on import request
        /// </summary>
        /// <param name="createRequest">The create object request</param>
        /// <param name="attributesToLoad">The list of the attributes to load</param>
        /// <returns>Newly created system entry</returns>
        public SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad)
        {
            QcAttributeNameCollection loadAttrName = new QcAttributeNameCollection();
            loadAttrName.AddRange(attributesToLoad);
            return connector.Create(createRequest, loadAttrName);
        }

        /// <summary>
        /// Modify specified object based on the import request
        /// </summary>
        /// <param name="targetObject">Targer system entry</param>
        /// <param name="modifyRequest">The modify object request</param>
        /// <param name="attributesToLoad">The list of the attributes to load</param>
        /// <returns>The modified system entry</returns>
        public SystemEntry ModifyObject(SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad)
        {
            QcAttributeNameCollection loadAttrName = new QcAttributeNameCollection();
            loadAttrName.AddRange(attributesToLoad);
            return connector.Modify(targetObject, modifyRequest, loadAttrName);
        }

        /// <summary>
        /// Move specified object based on the import request
        /// </summary>
        /// <param name="targetObject">Targer system entry</param>
        /// <param name="moveRequest">The move object request</param>
        /// <param name="attributesToLoad">The list of the attributes to load</param>
        /// <returns>The moved system entry</returns>
        public SystemEntry MoveObject(SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad)
        {
            QcAttributeNameCollection loadAttrName = new QcAttributeNameCollection();
            loadAttrName.AddRange(attributesToLoad);
            // The connector receives the update form of the request for move and rename, while
            // create and modify pass the request as given.
            return connector.Move(targetObject, moveRequest.AsUpdateRequest(), loadAttrName);
        }

        /// <summary>
        /// Rename specified object based on the import request
        /// </summary>
        /// <param name="targetObject">Targer system entry</param>
        /// <param name="renameRequest">The rename object request</param>
        /// <param name="attributesToLoad">The list of the attributes to load</param>
        /// <returns>The renamed system entry</returns>
        public SystemEntry RenameObject(SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad)
        {
            QcAttributeNameCollection loadAttrName = new QcAttributeNameCollection();
            loadAttrName.AddRange(attributesToLoad);
            return connector.Rename(targetObject, renameRequest.AsUpdateRequest(), loadAttrName);
        }

        /// <summary>
        /// Delete specified object
        /// </summary>
        /// <param name="targetObject">Targer system entry</param>
        public void DeleteObject(SystemEntry targetObject)
        {
            connector.Delete(targetObject);
        }

        /// <summary>
        /// Create channel for import
        /// </summary>
        /// <param name="objectType">Object type to import</param>
        /// <param name="attributesToLoad">Attributes to import</param>
        /// <param name="scope">Scopes for importing</param>
        /// <param name="filter">Custom filter</param>
        /// <returns>Cookie</returns>
        public Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope, Filter filter)
        {
            // The two CreateImportChannel overloads build the same context. They differ only in
            // the unique-id attributes handed to the filter.
            ImportContext ctx = new ImportContext();
            ctx.ObjectType = objectType;
            ctx.AttributesToLoad.AddRange(attributesToLoad);
            if (filter != null)
            {
                // Attributes the filter reads are added to the load list, so the filter can be
                // evaluated even when the client did not ask for those attributes.
                UsedAttributesCalculator.AddUsedSourceAttributesToCollection(ctx.AttributesToLoad, filter, Managers.ExtensionsManager);
            }
            ctx.ScopeConfiguration.AddRange(scope);
            // Nothing is imported here. The iterator runs only as GetImportedObjects pulls pages,
            // and the returned Guid is the only handle to it.
            return channelManager.CreateChannel(ImportAndFilterObjects(connector.Import(ctx), filter, null));
        }

        /// <summary>
        /// Filter objects (if needed)
        /// </summary>
        /// <param name="entries">Entries to filter</param>
        /// <param name="filter">The filter</param>
        /// <param name="uniqueIdAttributes">Unique id attributes</param>
        /// <returns>Flitered entities</returns>
        private IEnumerable<SystemEntry> ImportAndFilterObjects(IEnumerable<SystemEntry> entries, Filter filter, QcAttributeNameCollection uniqueIdAttributes)
        {
            // This is an iterator method, so none of this body runs until the first item is
            // requested. The command processor is created on first pull and disposed in the
            // finally when enumeration ends or the enumerator is disposed, which includes channel
            // disposal.
            QcExtensionCommandProcessor commandProcessor = null;
            try
            {
                if (filter != null)
                {
                    commandProcessor = new QcExtensionCommandProcessor();
                }

                // With no filter, both the calculator and the processor stay null and every entry
                // is yielded unchanged.
                FilterCalculator filterCalculator = null;
                if (filter != null)
                {
                    filterCalculator = new FilterCalculator(filter,commandProcessor, uniqueIdAttributes);
                }

                // The source is wrapped in InternalAsyncIterator before filtering. Filtering
                // consumes entries in the same order the import produces them.
                foreach (var entry in new InternalAsyncIterator<SystemEntry>(entries))
                {
                    bool isFiltered = false;
                    if (filterCalculator != null)
                    {
                        // Entries that fail the filter are dropped silently, so a page can hold
                        // fewer items than pageSize even before the import is exhausted.
                        isFiltered = !filterCalculator.MeetFilter(entry);
                    }
                    if (!isFiltered)
                    {
                        yield return entry;
                    }
                }
            }
            finally
            {
                if (commandProcessor != null)
                {
                    commandProcessor.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Create channel for import with unique id attributes
        /// </summary>
        /// <param name="objectType">Object type to import</param>
        /// <param name="attributesToLoad">Attributes to import</param>
        /// <param name="scope">Scopes for importing</param>
        /// <param name="filter">Custom filter</param>
        /// <param name="uniqueIdAttributes">Unique id attributes</param>
        /// <returns>Cookie</returns>
        public Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope, Filter filter, QcAttributeNameCollection uniqueIdAttributes)
        {
            ImportContext ctx = new ImportContext();
            ctx.ObjectType = objectType;
            ctx.AttributesToLoad.AddRange(attributesToLoad);
            if (filter != null)
            {
                UsedAttributesCalculator.AddUsedSourceAttributesToCollection(ctx.AttributesToLoad, filter, Managers.ExtensionsManager);
            }
            ctx.ScopeConfiguration.AddRange(scope);
            return channelManager.CreateChannel(ImportAndFilterObjects(connector.Import(ctx), filter, uniqueIdAttributes));
        }

        /// <summary>
        /// Get items from bulk import
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="pageSize">Max items to return</param>
        /// <returns>List of returned items</returns>
        public IList<SystemEntry> GetImportedObjects(Guid cookie, int pageSize)
        {
            // The cookie must come from CreateImportChannel. The element type has to match what
            // the channel was created with.
            return channelManager.GetNextItems<SystemEntry>(cookie, pageSize);
        }

        /// <summary>
        /// Create channel for browse
        /// </summary>
        /// <param name="rootContainer">The parent container</param>
        /// <returns>Cookie of the channel</returns>
        public Guid CreateChildrenChannel(ContainerEntry rootContainer)
        {
            // A cookie-based alternative to BrowseInit/BrowseNext. Several children channels can
            // be open at once, unlike the single page-browse enumerator.
            return channelManager.CreateChannel(connector.GetChildren(rootContainer));
        }

        /// <summary>
        /// Get items from bulk import or browse
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="pageSize">Max items to return</param>
        /// <returns>List of returned items</returns>
        public IList<ContainerEntry> GetChildren(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<ContainerEntry>(cookie, pageSize);
        }

        /// <summary>
        /// Dispose channel for bulk import or browse
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <returns>True - disposed, False - nothing done</returns>
        public bool DisposeChannel(Guid cookie)
        {
            return channelManager.DisposeChannel(cookie);
        }

        /// <summary>
        /// Get list of servers (for DB connectors)
        /// </summary>
        /// <returns>List of servers</returns>
        public IEnumerable<string> GetServers()
        {
            // ToArray forces the connector's sequence to be fully read inside this call, before
            // the result leaves the service. The same applies to GetDatabases, GetTables and
            // PreviewQuery.
            return connector.GetServers().ToArray();
        }

        /// <summary>
        /// Get list of databases (for DB connectors)
        /// </summary>
        /// <param name="connectionParameters">Connection parameters for the DB server</param>
        /// <returns>List of databases</returns>
        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            return connector.GetDatabases(connectionParameters).ToArray();
        }

        /// <summary>
        /// Get list of tables (for DB connectors)
        /// </summary>
        /// <param name="connectionParameters">Connection parameters for the DB server</param>
        /// <returns>List of tables</returns>
        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            return connector.GetTables(connectionParameters).ToArray();
        }

        /// <summary>
        /// Preview a superior query (for DB connectors)
        /// </summary>
        /// <param name="queryContainer">Container that contains the superior query to preview</param>
        /// <param name="limitCount">Limit the number of results to preview</param>
        /// <returns>List of results. First result row is the row of the column names</returns>
        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            // As documented above, the first row holds column names, so limitCount rows of data
            // come back as up to limitCount plus one arrays only if the connector counts the
            // header separately.
            return connector.PreviewQuery(queryContainer, limitCount).ToArray();
        }
        #endregion Public functions

        #region Private functions

        private void CloseConnector()
        {
            log.Debug("{");

            try
            {
                //dettach from close event
                if (commObj != null)
                {
                    // The handler is unhooked before the reference is dropped, so closing an old
                    // channel cannot tear down a connector created for a later Connect.
                    commObj.Closing -= CommObjClosing;
                    commObj = null;
                }
                //dispose browse enumerator
                DisposeBrowseEnumerator();
                //disconnect current connection
                if (connector != null)
                {
                    // The field is cleared even when there was nothing to disconnect. A second
                    // call is therefore a no-op apart from logging.
                    connector.Disconnect();
                }
                connector = null;
            }
            finally
            {
                log.Debug("}");
            }
        }

        private void DisposeBrowseEnumerator()
        {
            if (browseEnumerator != null)
            {
                // Disposing the enumerator lets the connector's child sequence release whatever it
                // holds mid-browse.
                browseEnumerator.Dispose();
            }

            browseEnumerator = null;
        }

        private void CommObjClosing(object sender, EventArgs e)
        {
            log.Debug("{");

            try
            {
                // The connector is closed first, then every open import and children channel of
                // the session is disposed. This is the only place all channels are released.
                CloseConnector();
                channelManager.DisposeAllChannels();
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion Private functions

#if QC53_CONTRACTS
        #region QC 53 conversion for old clients

        /// <summary>
        /// The explicit QC53 members below only convert arguments from the old model, call the
        /// current implementation, and convert results back. Behaviour and state are shared with
        /// current clients.
        /// </summary>
        bool JalneBex.ServiceModel.IConnectorProxy.BrowseInit(QC53Model.ContainerEntry rootContainer)
        {
            return BrowseInit(QC53DataTransformation.ConvertFrom53(rootContainer));
        }

        List<QC53Model.ContainerEntry> JalneBex.ServiceModel.IConnectorProxy.BrowseNext(int count, out bool isLastPage)
        {
            // BrowseNext runs fully first, so the last-page flag is already set when the page is
            // converted.
            return BrowseNext(count, out isLastPage).Select(cont => QC53DataTransformation.ConvertTo53(cont)).ToList();
        }

        void JalneBex.ServiceModel.IConnectorProxy.Connect(string connectorId, QC53Model.IConnectionParameterCollection connectionParameters)
        {
            Connect(connectorId, QC53DataTransformation.ConvertFrom53(connectionParameters));
        }

        void JalneBex.ServiceModel.IConnectorProxy.Connect(JalneBex.Common.Configuration.Connection connConfig)
        {
            Connect(QC53DataTransformation.ConvertFrom53(connConfig));
        }

        Guid JalneBex.ServiceModel.IConnectorProxy.CreateChildrenChannel(QC53Model.ContainerEntry rootContainer)
        {
            return CreateChildrenChannel(QC53DataTransformation.ConvertFrom53(rootContainer));
        }

        Guid JalneBex.ServiceModel.IConnectorProxy.CreateImportChannel(string objectType, List<string> attributesToLoad, List<QC53Model.ScopeEntry> scope, QC53Filter filter, QC53Model.QcAttributeNameCollection uniqueIdAttributes)
        {
            return CreateImportChannel(objectType, attributesToLoad, QC53DataTransformation.ConvertFrom53(scope), QC53DataTransformation.ConvertFrom53(filter), QC53DataTransformation.ConvertFrom53(uniqueIdAttributes));
        }

        Guid JalneBex.ServiceModel.IConnectorProxy.CreateImportChannel(string objectType, List<string> attributesToLoad, List<QC53Model.ScopeEntry> scope, QC53Filter filter)
        {
            return CreateImportChannel(objectType, attributesToLoad, QC53DataTransformation.ConvertFrom53(scope), QC53DataTransformation.ConvertFrom53(filter));
        }

        QC53Model.SystemEntry JalneBex.ServiceModel.IConnectorProxy.CreateObject(JalneBex.Common.Requests.Request createRequest, List<string> attributesToLoad)
        {
            return QC53DataTransformation.ConvertTo53(CreateObject(QC53DataTransformation.ConvertFrom53(createRequest), attributesToLoad));
        }

        void JalneBex.ServiceModel.IConnectorProxy.DeleteObject(QC53Model.SystemEntry targetObject)
        {
            DeleteObject(QC53DataTransformation.ConvertFrom53(targetObject));
        }

        JalneBex.Common.Schema.AttributeSchemaCollection JalneBex.ServiceModel.IConnectorProxy.GetAttributes(string className)
        {
            return QC53DataTransformation.ConvertTo53(GetAttributes(className));
        }

        IList<QC53Model.ContainerEntry> JalneBex.ServiceModel.IConnectorProxy.GetChildren(Guid cookie, int pageSize)
        {
            return GetChildren(cookie, pageSize).Select(cont => QC53DataTransformation.ConvertTo53(cont)).ToArray();
        }

        JalneBex.Common.Schema.ClassSchemaCollection JalneBex.ServiceModel.IConnectorProxy.GetClasses()
        {
            return QC53DataTransformation.ConvertTo53(GetClasses());
        }

        IEnumerable<string> JalneBex.ServiceModel.IConnectorProxy.GetDatabases(QC53Model.IConnectionParameterCollection connectionParameters)
        {
            return GetDatabases(QC53DataTransformation.ConvertFrom53(connectionParameters));
        }

        IList<QC53Model.SystemEntry> JalneBex.ServiceModel.IConnectorProxy.GetImportedObjects(Guid cookie, int pageSize)
        {
            return GetImportedObjects(cookie, pageSize).Select(obj => QC53DataTransformation.ConvertTo53(obj)).ToArray();
        }

        JalneBex.Common.Schema.Schema JalneBex.ServiceModel.IConnectorProxy.GetSchema()
        {
            // Old clients get the whole schema in one call, built from the class list plus one
            // GetAttributes call per class.
            var classSchemas = GetClasses().Select(classSchema => QC53DataTransformation.ConvertTo53(classSchema)).ToArray();
            // Class names are keyed case-insensitively. Two classes whose names differ only by
            // case end up with one entry, holding the attributes of the later class.
            Dictionary<string, IEnumerable<QC53Model.AttributeSchemaDefinition>> attrSchemas = new Dictionary<string, IEnumerable<QC53Model.AttributeSchemaDefinition>>(classSchemas.Length, StringComparer.OrdinalIgnoreCase);
            foreach (var classSchema in classSchemas)
            {
                IEnumerable<QC53Model.AttributeSchemaDefinition> attrs = GetAttributes(classSchema.Name).Select(attrSchema => QC53DataTransformation.ConvertTo53(attrSchema)).ToArray();
                attrSchemas[classSchema.Name] = attrs;
            }
            return JalneBex.Common.Schema.SchemaBuilder.CreateSchema(classSchemas, attrSchemas);
        }

        IEnumerable<string> JalneBex.ServiceModel.IConnectorProxy.GetTables(QC53Model.IConnectionParameterCollection connectionParameters)
        {
            return GetTables(QC53DataTransformation.ConvertFrom53(connectionParameters));
        }

        bool JalneBex.ServiceModel.IConnectorProxy.IsParent(QC53Model.ContainerEntry parentContainer, QC53Model.ContainerEntry possibleChildContainer)
        {
            return IsParent(QC53DataTransformation.ConvertFrom53(parentContainer), QC53DataTransformation.ConvertFrom53(possibleChildContainer));
        }

        bool JalneBex.ServiceModel.IConnectorProxy.IsParent(QC53Model.ContainerEntry parentContainer, QC53Model.SystemEntry possibleChild)
        {
            return IsParent(QC53DataTransformation.ConvertFrom53(parentContainer), QC53DataTransformation.ConvertFrom53(possibleChild));
        }

        QC53Model.ContainerEntry JalneBex.ServiceModel.IConnectorProxy.LookupContainerById(string containerId)
        {
            return QC53DataTransformation.ConvertTo53(LookupContainerById(containerId));
        }

        QC53Model.ContainerEntry JalneBex.ServiceModel.IConnectorProxy.LookupContainerByPath(string path)
        {
            return QC53DataTransformation.ConvertTo53(LookupContainerByPath(path));
        }

        QC53Model.SystemEntry JalneBex.ServiceModel.IConnectorProxy.ModifyObject(QC53Model.SystemEntry targetObject, JalneBex.Common.Requests.Request modifyRequest, List<string> attributesToLoad)
        {
            return QC53DataTransformation.ConvertTo53(ModifyObject(QC53DataTransformation.ConvertFrom53(targetObject), QC53DataTransformation.ConvertFrom53(modifyRequest), attributesToLoad));
        }

        QC53Model.SystemEntry JalneBex.ServiceModel.IConnectorProxy.MoveObject(QC53Model.SystemEntry targetObject, JalneBex.Common.Requests.Request moveRequest, List<string> attributesToLoad)
        {
            return QC53DataTransformation.ConvertTo53(MoveObject(QC53DataTransformation.ConvertFrom53(targetObject), QC53DataTransformation.ConvertFrom53(moveRequest), attributesToLoad));
        }

        List<QC53Model.SystemEntry> JalneBex.ServiceModel.IConnectorProxy.Preview(string objectType, List<string> attributesToLoad, int maxCount)
        {
            return Preview(objectType, attributesToLoad, maxCount).Select(obj => QC53DataTransformation.ConvertTo53(obj)).ToList();
        }

        QC53Model.SystemEntry JalneBex.ServiceModel.IConnectorProxy.ReimportObject(QC53Model.SystemEntry objectToReimport, List<string> attributesToLoad)
        {
            return QC53DataTransformation.ConvertTo53(ReimportObject(QC53DataTransformation.ConvertFrom53(objectToReimport), attributesToLoad));
        }

        QC53Model.SystemEntry JalneBex.ServiceModel.IConnectorProxy.RenameObject(QC53Model.SystemEntry targetObject, JalneBex.Common.Requests.Request renameRequest, List<string> attributesToLoad)
        {
            return QC53DataTransformation.ConvertTo53(RenameObject(QC53DataTransformation.ConvertFrom53(targetObject), QC53DataTransformation.ConvertFrom53(renameRequest), attributesToLoad));
        }

        #endregion QC 53 conversion for old clients
#endif
    }
}
