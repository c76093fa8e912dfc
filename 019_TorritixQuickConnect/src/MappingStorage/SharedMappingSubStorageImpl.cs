/*
 * Binds one shared mapping rule to the mapping storage that owns it and forwards insert requests
 * to that storage. Each InsertAlreadyMappedObjects overload passes the rule, the destination
 * table, the source and target sides and the caller's open connection to the parent's
 * InsertAlreadyMappedObjectsToSharedMappedTable. This class neither opens nor disposes the
 * connection.
 */
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Collections.Concurrent;

using NLog;

using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.MappingStorage
{
    internal class SharedMappingSubStorageImpl : ISharedMappingSubStorage
    {
        private readonly SharedMappingSettings sharedMappingRule;
        /// <summary>
        /// The owning storage that does the actual inserts for every overload below.
        /// </summary>
        private readonly MappingStorageImpl parent;

        public SharedMappingSubStorageImpl(SharedMappingSettings sharedMappingRule, MappingStorageImpl parent)
        {
            this.sharedMappingRule = sharedMappingRule;
            this.parent = parent;
        }

        #region ISharedMappingSubStorage Members

        /// <summary>
        /// Exposes the rule this sub-storage was built with; it cannot be changed after
        /// construction.
        /// </summary>
        public SharedMappingSettings SharedMappingRule
        {
            get { return sharedMappingRule; }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Writes into a MappedTable rather than into the mapping dictionary; both sides are import
        /// storages.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappedTable toTable, ImportExecutionStorage sharedSourceImportStorage, ImportExecutionStorage sharedTargetImportStorage,
            IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjectsToSharedMappedTable(sharedMappingRule, toTable, sharedSourceImportStorage, sharedTargetImportStorage, dbConnection);
        }

        /// <summary>
        /// Dictionary-table variant with both sides as import storages. MappingDictionary calls it
        /// after checking the argument types, inside its own connection scope.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage,
            IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjectsToSharedMappedTable(sharedMappingRule, toTable, sourceImportStorage, targetImportStorage, dbConnection);
        }

        /// <summary>
        /// The source side is a connector sub-space and the target side an import storage.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ConnectorSubSpace sourceSubSpace, ImportExecutionStorage targetImportStorage,
            IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjectsToSharedMappedTable(sharedMappingRule, toTable, sourceSubSpace, targetImportStorage, dbConnection);
        }

        /// <summary>
        /// The source side is an import storage and the target side a connector sub-space.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ImportExecutionStorage sourceImportStorage, ConnectorSubSpace targetSubSpace,
            IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjectsToSharedMappedTable(sharedMappingRule, toTable, sourceImportStorage, targetSubSpace, dbConnection);
        }

        /// <summary>
        /// Both sides are connector sub-spaces; the connection still belongs to the caller.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ConnectorSubSpace sourceSubSpace, ConnectorSubSpace targetSubSpace,
            IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjectsToSharedMappedTable(sharedMappingRule, toTable, sourceSubSpace, targetSubSpace, dbConnection);
        }

        #endregion
    }
}
