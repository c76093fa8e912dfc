/*
 * Serializes every call into a wrapped connector behind a single per-instance lock, so one
 * connector can be shared between threads. Each member takes the lock, forwards its arguments
 * unchanged and returns the wrapped result. Members that return sequences are iterators: they take
 * the lock only when enumeration starts and hold it across every yielded item until the loop ends
 * or the enumerator is disposed, so other threads calling this wrapper wait meanwhile.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server {
    public class QcConnectorTS : IQcConnector, IConnect, IInitialization, IBrowse, IImport, IObjectReferenceAttributesSupport, IConnectionPointSupport, ISyncStatusHandler, IDBConnector {
        /// <summary>
        /// The wrapped connector; every forwarded call goes through it under syncObject. Code
        /// holding a direct reference to it bypasses this locking.
        /// </summary>
        private IQcConnector connector;
        /// <summary>
        /// Private lock object, so outside code cannot lock the same monitor and the serialization
        /// covers only calls made through this instance.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Rejects null up front so a missing connector fails here rather than on the first
        /// forwarded call.
        /// </summary>
        public QcConnectorTS(IQcConnector connector) {
            if (connector == null) {
                throw new ArgumentNullException("connector");
            }
            this.connector = connector;
        }

        public AttributeSchemaCollection GetAttributes(string className) {
            lock (syncObject) {
                return connector.GetAttributes(className);
            }
        }

        public ClassSchemaCollection GetClasses() {
            lock (syncObject) {
                return connector.GetClasses();
            }
        }

        /// <summary>
        /// Even reads take the lock, so State is never read while a Connect or Disconnect on
        /// another thread is still inside the connector.
        /// </summary>
        public ConnectionState State {
            get {
                lock (syncObject) {
                    return connector.State;
                }
            }
        }

        public bool IsSupportedIInitialization {
            get {
                lock (syncObject) {
                    return connector.IsSupportedIInitialization;
                }
            }
        }

        /// <summary>
        /// Mutations hold the lock for the whole forwarded call, so Create, Modify, Move, Rename
        /// and Delete never overlap with any other operation on the same connector.
        /// </summary>
        public SystemEntry Create(Request request, QcAttributeNameCollection attributesToLoad) {
            lock (syncObject) {
                return connector.Create(request, attributesToLoad);
            }
        }

        public SystemEntry Modify(SystemEntry targetObject, Request request, QcAttributeNameCollection attributesToLoad) {
            lock (syncObject) {
                return connector.Modify(targetObject, request, attributesToLoad);
            }
        }

        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad) {
            lock (syncObject) {
                return connector.Move(targetObject, request, attributesToLoad);
            }
        }

        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad) {
            lock (syncObject) {
                return connector.Rename(targetObject, request, attributesToLoad);
            }
        }

        public void Delete(SystemEntry targetObject) {
            lock (syncObject) {
                connector.Delete(targetObject);
            }
        }

        /// <summary>
        /// Connect, Disconnect and IsConnected share the one lock, so a connection change waits for
        /// an in-flight call to return and blocks new ones until it finishes.
        /// </summary>
        public void Connect(IConnectionParameterCollection connectionParameters) {
            lock (syncObject) {
                connector.Connect(connectionParameters);
            }
        }

        public void Disconnect() {
            lock (syncObject) {
                connector.Disconnect();
            }
        }

        public bool IsConnected() {
            lock (syncObject) {
                return connector.IsConnected();
            }
        }

        /// <summary>
        /// Setter only; the assignment is made under the lock so the value cannot change partway
        /// through another call on this wrapper.
        /// </summary>
        public QcAttributeNameCollection IdAttributes {
            set {
                lock (syncObject) {
                    connector.IdAttributes = value;
                }
            }
        }

        public ContainerEntry LookupContainerById(string containerId) {
            lock (syncObject) {
                return connector.LookupContainerById(containerId);
            }
        }

        public ContainerEntry LookupContainerByPath(string path) {
            lock (syncObject) {
                return connector.LookupContainerByPath(path);
            }
        }

        /// <summary>
        /// Deferred: calling this neither locks nor touches the connector; the first MoveNext takes
        /// the lock. Because Monitor is reentrant, the consuming thread may call other members
        /// mid-loop while other threads block. Enumeration must finish on the thread that started
        /// it, since a monitor can only be released by its owning thread.
        /// </summary>
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer) {
            lock (syncObject) {
                foreach (ContainerEntry vsentry in connector.GetChildren(rootContainer)) {
                    yield return vsentry;
                }
            }
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer) {
            lock (syncObject) {
                return connector.IsParent(parentContainer, possibleChildContainer);
            }
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild) {
            lock (syncObject) {
                return connector.IsParent(parentContainer, possibleChild);
            }
        }

        /// <summary>
        /// A caller that stops early must dispose the enumerator (foreach does this), otherwise the
        /// lock stays held and every later call from another thread waits indefinitely.
        /// </summary>
        public IEnumerable<SystemEntry> Import(ImportContext context) {
            lock (syncObject) {
                foreach (SystemEntry vsentry in connector.Import(context)) {
                    yield return vsentry;
                }
            }
        }

        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad) {
            lock (syncObject) {
                return connector.ReimportObject(objectToReimport, attributesToLoad);
            }
        }

        /// <summary>
        /// The wrapped sequence is consumed lazily, item by item inside the lock, rather than
        /// copied into a list first.
        /// </summary>
        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad) {
            lock (syncObject) {
                foreach (SystemEntry vsentry in connector.GetObjectReferenceAttributeValues(targetObject, attributeName, attributesToLoad)) {
                    yield return vsentry;
                }
            }
        }

        /// <summary>
        /// The values sequence is handed over as given; if it is lazy, it is enumerated by the
        /// connector while this lock is held.
        /// </summary>
        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values) {
            lock (syncObject) {
                connector.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, values);
            }
        }

        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid) {
            lock (syncObject) {
                foreach (IConnectionPointDescription vsentry in connector.EnumerateConnectionPoints(protocolGuid)) {
                    yield return vsentry;
                }
            }
        }

        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription) {
            lock (syncObject) {
                connector.SaveConnectionPoint(connectionPointDescription);
            }
        }

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription) {
            lock (syncObject) {
                connector.DeleteConnectionPoint(connectionPointDescription);
            }
        }

        /// <summary>
        /// Status notifications are serialized with all other operations, so they never run
        /// concurrently with an import or modification on this connector.
        /// </summary>
        public void HandleObjectSyncStatus(ObjectSyncStatus status) {
            lock (syncObject) {
                connector.HandleObjectSyncStatus(status);
            }
        }

        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters) {
            lock (syncObject) {
                foreach (string vsentry in connector.GetDatabases(connectionParameters)) {
                    yield return vsentry;
                }
            }
        }

        /// <summary>
        /// Takes no parameters but still locks for the whole enumeration like the other listing
        /// methods.
        /// </summary>
        public IEnumerable<string> GetServers()
        {
            lock (syncObject)
            {
                foreach (string vsentry in connector.GetServers())
                {
                    yield return vsentry;
                }
            }
        }

        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters) {
            lock (syncObject) {
                foreach (string vsentry in connector.GetTables(connectionParameters)) {
                    yield return vsentry;
                }
            }
        }

        /// <summary>
        /// limitCount passes through unchanged; any capping is up to the wrapped connector. Each
        /// row array is yielded while the lock is held.
        /// </summary>
        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount) {
            lock (syncObject) {
                foreach (object[] vsentry in connector.PreviewQuery(queryContainer, limitCount)) {
                    yield return vsentry;
                }
            }
        }

        protected static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
