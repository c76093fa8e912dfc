/*
 * Caches import storages per connection and per object type so a later step can reuse data already
 * imported. ImportOptimizer keys holders by connection id, and each
 * ImportStoragesHolderForConnection keys per-type holders by object type, ignoring case. Each
 * ImportStoragesHolderForObjectType keeps one storage for full-import requests and one for delta
 * requests. Delta options carrying an explicit import cookie bypass the cache in both lookup and
 * add.
 */
using System;

using Torritix.QuickConnect.ExecutionStorage;

using Connection = Torritix.QuickConnect.ServiceModel.Internal.Connection;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    internal class ImportOptimizer : IImportOptimizer
    {
        #region Implementation of IImportOptimizer

        public IImportExecutionStorage TryGetSourceImportStorage(Guid connectionId, string objectType, ServiceModel.Internal.DeltaImportOptions deltaOptions)
        {
            // A delta import pinned to an explicit cookie is never served from the cache, so the
            // caller gets null.
            if (deltaOptions.UseDeltaImport && !string.IsNullOrEmpty(deltaOptions.ExplicitImportCookie))
            {
                return null;
            }
            ImportStoragesHolderForConnection connectionStorages;
            if (!this.cache.CacheDictionary.TryGetValue(connectionId, out connectionStorages))
            {
                return null;
            }

            return connectionStorages.TryGetSourceImportStorage(objectType, deltaOptions.UseDeltaImport);
        }

        public void DismissImportStorage(Guid connectionId, string objectType)
        {
            ImportStoragesHolderForConnection connectionStorages;
            if (this.cache.CacheDictionary.TryGetValue(connectionId, out connectionStorages))
            {
                connectionStorages.DismissImportStorage(objectType);
            }
        }

        public void AddImportStorage(IImportExecutionStorage storage, ServiceModel.Internal.DeltaImportOptions deltaOptions)
        {
            // Storages from a cookie-pinned delta import are not cached, matching the lookup rule
            // above.
            if (deltaOptions.UseDeltaImport && !string.IsNullOrEmpty(deltaOptions.ExplicitImportCookie))
            {
                return;
            }
            ImportStoragesHolderForConnection connectionStorages;
            if (!this.cache.CacheDictionary.TryGetValue(storage.ConnectionId, out connectionStorages))
            {
                connectionStorages = this.cache.AddItem(storage.ConnectionId, () => new ImportStoragesHolderForConnection());
            }
            
            connectionStorages.AddImportStorage(storage, deltaOptions.UseDeltaImport);
        }

        #endregion

        #region Variables

        private readonly ThreadSafeCache<Guid, ImportStoragesHolderForConnection> cache = new ThreadSafeCache<Guid, ImportStoragesHolderForConnection>();

        #endregion
    }

    internal class ImportStoragesHolderForConnection
    {
        #region Public Methods

        public IImportExecutionStorage TryGetSourceImportStorage(
            string objectType,
            bool forDelta)
        {
            ImportStoragesHolderForObjectType storages;
            if (!this.cache.CacheDictionary.TryGetValue(objectType, out storages))
            {
                return null;
            }

            // Null when the slot for the requested kind was never filled, e.g. only a delta
            // storage was added and a full one is requested.
            return forDelta ? storages.storageForDeltaImport : storages.storageForFullImport;
        }

        public void DismissImportStorage(string objectType)
        {
            // Drops both the full and delta storage for the type at once.
            this.cache.Remove(objectType);
        }

        public void AddImportStorage(IImportExecutionStorage storage, bool forDelta)
        {
            ImportStoragesHolderForObjectType storages;
            if (!this.cache.CacheDictionary.TryGetValue(storage.ObjectType, out storages))
            {
                storages = this.cache.AddItem(storage.ObjectType, () => new ImportStoragesHolderForObjectType());
            }
            
            // A full import also serves later delta requests, but a delta import never fills the
            // full slot. Example: add full S1 for User, then delta S2 for user; delta requests get
            // S2 and full requests still get S1, since the keys match ignoring case.
            storages.storageForDeltaImport = storage;
            if (!forDelta)
            {
                storages.storageForFullImport = storage;
            }
        }

        #endregion

        #region Variables

        private readonly ThreadSafeCache<string, ImportStoragesHolderForObjectType> cache = new ThreadSafeCache<string, ImportStoragesHolderForObjectType>(StringComparer.OrdinalIgnoreCase);

        #endregion
    }

    internal class ImportStoragesHolderForObjectType
    {
        #region Variables

        public IImportExecutionStorage storageForFullImport;
        public IImportExecutionStorage storageForDeltaImport;

        #endregion
    }
}
