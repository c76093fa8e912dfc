/*
 * Wraps another connector and remembers its schema and container answers: the class list,
 * attribute schemas per class name and containers per id are fetched once from the inner connector
 * and then served from memory. Every other member passes straight through to the inner connector.
 * Disconnect empties all three caches even when the inner disconnect fails, so data read over one
 * connection is not served after it. Attribute and container lookups hold syncObject around both
 * the cache check and the inner call, so concurrent callers asking for the same key cause a single
 * inner call.
 */
namespace Torritix.QuickConnect.Server
{
    using Torritix.QuickConnect.ServerCommon.Exceptions;
    using Torritix.QuickConnect.ServerCommon.Properties;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using NLog;
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.ServerCommon;

    public class QcSchemaCachedConnector : IQcConnector
    {
        private readonly object syncObject = new object();
        private IQcConnector connector;
        /// <summary>
        /// Null means not yet loaded; GetClasses fills it and Disconnect resets it.
        /// </summary>
        private ClassSchemaCollection cachedClasses = null;
        /// <summary>
        /// Keys ignore case, so lookups for Users and USERS share one entry and cause a single
        /// inner lookup; the same holds for attributesSchemaCache.
        /// </summary>
        private IDictionary<string, ContainerEntry> containersCache = new Dictionary<string, ContainerEntry>(StringComparer.OrdinalIgnoreCase);
        private IDictionary<string, AttributeSchemaCollection> attributesSchemaCache = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);

        public QcSchemaCachedConnector(IQcConnector connector)
        {
            // Rejecting null here means every forwarding member below can dereference the inner
            // connector without a check.
            if (null == connector)
            {
                throw new ArgumentNullException("connector");
            }

            this.connector = connector;
        }

        public AttributeSchemaCollection GetAttributes(string className)
        {
            lock (this.syncObject)
            {
                AttributeSchemaCollection attributes;
                // Whatever the inner connector returns is stored, null included, so even a null
                // result is served from cache until Disconnect.
                if (!this.attributesSchemaCache.TryGetValue(className, out attributes))
                {
                    // An exception here propagates and nothing is stored, so the next call asks
                    // again; while this runs under the lock, callers for other class names wait.
                    attributes = this.connector.GetAttributes(className);
                    this.attributesSchemaCache[className] = attributes;
                }

                return attributes;
            }
        }

        public ClassSchemaCollection GetClasses()
        {
            // The unlocked check skips the lock once the list is loaded, and the second check
            // inside the lock keeps two threads that both saw null from both calling the inner
            // connector; a null result makes later calls ask again.
            if (null == this.cachedClasses)
            {
                lock (this.syncObject)
                {
                    if (null == this.cachedClasses)
                    {
                        this.cachedClasses = this.connector.GetClasses();
                    }
                }
            }

            return this.cachedClasses;
        }

        #region IQcConnector implementation

        public ConnectionState State
        {
            get { return this.connector.State; }
        }

        public bool IsSupportedIInitialization
        {
            get { return this.connector.IsSupportedIInitialization; }
        }

        public SystemEntry Create(Torritix.QuickConnect.ServiceModel.Internal.Request request, QcAttributeNameCollection attributesToLoad)
        {
            return this.connector.Create(request, attributesToLoad);
        }

        public SystemEntry Modify(SystemEntry targetObject, Torritix.QuickConnect.ServiceModel.Internal.Request request, QcAttributeNameCollection attributesToLoad)
        {
            return this.connector.Modify(targetObject, request, attributesToLoad);
        }

        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            return this.connector.Move(targetObject, request, attributesToLoad);
        }

        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            return this.connector.Rename(targetObject, request, attributesToLoad);
        }

        public void Delete(SystemEntry targetObject)
        {
            this.connector.Delete(targetObject);
        }

        public void Connect(IConnectionParameterCollection connectionParameters)
        {
            this.connector.Connect(connectionParameters);
        }

        public void Disconnect()
        {
            try
            { 
                // A failure here is logged as a warning and not rethrown to the caller.
                this.connector.Disconnect(); 
            }
            catch (Exception e)
            {
                log.WarnException("Disconnect failed!", e);
            }
            finally
            {
                // In finally, so the caches are cleared whether or not the inner disconnect
                // succeeded.
                this.cachedClasses = null;

                // remove all data from caches
                this.containersCache.Clear();
                this.attributesSchemaCache.Clear();
            }
        }

        public bool IsConnected()
        {
            return this.connector.IsConnected();
        }

        public QcAttributeNameCollection IdAttributes
        {
            set
            {
                this.connector.IdAttributes = value;
            }
        }

        public ContainerEntry LookupContainerById(string containerId)
        {
            lock (this.syncObject)
            {
                ContainerEntry container;
                // Only successful lookups are cached; a failure throws below, and the next call
                // for the same id asks the inner connector again.
                if (!this.containersCache.TryGetValue(containerId, out container))
                {
                    // container is not in cache, ask a connector
                    string exceptionStr = string.Empty;

                    try
                    { 
                        // If this throws, container stays null and only the exception's text is
                        // kept for the error below.
                        container = this.connector.LookupContainerById(containerId);
                    }
                    catch (Exception e)
                    {
                        //if failints simply resolve to null  
                        exceptionStr = Torritix.QuickConnect.ServerCommon.Utils.BuildExceptionMessage(e);
                    }

                    if (null == container)
                    {
                        // A thrown lookup and a null result both end here; the message carries the
                        // id and the exception text, which is empty when the inner call simply
                        // returned null.
                        throw new QcServiceException(string.Format(ErrorStrings.FailedToLookupContainer, containerId, exceptionStr));
                    }

                    // update cache
                    this.containersCache[containerId] = container;
                }

                return container;
            }
        }

        public ContainerEntry LookupContainerByPath(string path)
        {
            // Path lookups are not cached, so every call reaches the inner connector.
            return this.connector.LookupContainerByPath(path);
        }

        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            return this.connector.GetChildren(rootContainer);
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            return this.connector.IsParent(parentContainer, possibleChildContainer);
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            return this.connector.IsParent(parentContainer, possibleChild);
        }

        public IEnumerable<SystemEntry> Import(ImportContext context)
        {
            return this.connector.Import(context);
        }

        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            return this.connector.ReimportObject(objectToReimport, attributesToLoad);
        }

        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            return this.connector.GetObjectReferenceAttributeValues(targetObject, attributeName, attributesToLoad);
        }

        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            this.connector.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, values);
        }

        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid)
        {
            return this.connector.EnumerateConnectionPoints(protocolGuid);
        }

        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            this.connector.SaveConnectionPoint(connectionPointDescription);
        }

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            this.connector.DeleteConnectionPoint(connectionPointDescription);
        }

        public void HandleObjectSyncStatus(ObjectSyncStatus status)
        {
            this.connector.HandleObjectSyncStatus(status);
        }

        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            return this.connector.GetDatabases(connectionParameters);
        }

        public IEnumerable<string> GetServers()
        {
            return this.connector.GetServers();
        }

        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            return this.connector.GetTables(connectionParameters);
        }

        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            return this.connector.PreviewQuery(queryContainer, limitCount);
        }
        #endregion
        /// <summary>
        /// Static, so one logger is shared by every instance and by derived classes.
        /// </summary>
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
