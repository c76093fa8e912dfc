/*
 * Works out which references of a target root object's attribute must be added or deleted during
 * an update import, by running SQL over the reference tables of two import storages and a
 * references dictionary that maps source object ids to target object ids. Each override builds SQL
 * text with $-placeholders, fills them with table names and filter fragments through QueryBuilder,
 * and passes values separately as SqlParameters. The source and target reference tables are taken
 * once in the constructor and used by all three queries. Rows come back as XML strings that are
 * turned into SystemEntry objects lazily through yield, so a query runs only when the caller
 * enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.ConnectorModel;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.TableManagers;

namespace JalneBex.ExecutionStorage
{
    internal class UpdateReferencesCalculator : ReferencesCalculator
    {
        /// <summary>
        /// Reference rows from the source import, matched in the queries by rootObjectId, attrName
        /// and objectId; the target table below is matched the same way.
        /// </summary>
        private readonly ImportedReferencesTable sourceReferencesTable;
        private readonly ImportedReferencesTable targetReferencesTable;

        public UpdateReferencesCalculator(
            LinkedConnectionsPair connectionsPairConfig,
            ImportExecutionStorage sourceImportStorage,
            ImportExecutionStorage targetImportStorage,
            IQcDbConnectionProvider connectionProvider)
            : base(connectionsPairConfig, sourceImportStorage, targetImportStorage, connectionProvider)
        {
            sourceReferencesTable = sourceImportStorage.ReferencesTable;
            targetReferencesTable = targetImportStorage.ReferencesTable;
        }

        /// <summary>
        /// Returns mapped target objects whose source counterpart is referenced by the source
        /// root's attribute but which the target root's attribute does not yet reference.
        /// ROW_NUMBER partitioned by targetObjectId, keeping only rn = 1, yields each target object
        /// once. For example, if source refs S1 and S2 both map to T1 and the target lacks T1, T1
        /// is returned a single time.
        /// </summary>
        protected override IEnumerable<SystemEntry> CalculateReferencesToAdd(
            ReferencesDictionary dictionary, 
            ITestModeOperationBlank rootOperationBlank, 
            string sourceAttrName, 
            string targetAttrName,
            ICollection<Guid> ignoredTypesPairIds,
            IQcDbConnection dbConnection)
        {
            string sql = @"select targetObject from 
                  (
                    select targetObject, ROW_NUMBER() over(partition by targetObjectId order by targetObjectId) as rn from [$referencesDictionaryTable] refDict
                    where exists
                        (select 1 from [$sourceReferencesTable] where rootObjectId = @sourceRootObjectId and attrName = @sourceAttrName and objectId = refDict.sourceObjectId)
                    and not exists 
                        (select 1 from [$targetReferencesTable] where rootObjectId = @targetRootObjectId and attrName = @targetAttrName and objectId = refDict.targetObjectId)
                    $additionalRefDictionaryFilter
                  ) as res where rn = 1
                ";

            // The list is handed to the filter builder below, so any parameters its fragment needs
            // travel with the query; the capacity leaves room for one per ignored type-pair id.
            List<SqlParameter> parameters = new List<SqlParameter>(4 + ignoredTypesPairIds.Count);
            parameters.Add(new SqlParameter("@sourceRootObjectId", rootOperationBlank.SourceObject.ObjectId.AsAnchor()));
            parameters.Add(new SqlParameter("@sourceAttrName", sourceAttrName));
            parameters.Add(new SqlParameter("@targetRootObjectId", rootOperationBlank.TargetObject.ObjectId.AsAnchor()));
            parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

            // Table names cannot be passed as SQL parameters, so they are substituted into the
            // text, while the filter values stay in SqlParameters.
            QueryBuilder sb = new QueryBuilder(sql);
            sb.AddParameter("$referencesDictionaryTable", dictionary.DictionaryTable.TableName);
            sb.AddParameter("$sourceReferencesTable", sourceReferencesTable.TableName);
            sb.AddParameter("$targetReferencesTable", targetReferencesTable.TableName);
            sb.AddParameter("$additionalRefDictionaryFilter",
                            ReferenceCalculatorUtils.BuildAdditionalRefDictionaryFilter(ignoredTypesPairIds, parameters));

            string resultedSql = sb.GetParametrizedQuery();

            // The targetObject column holds XML that is deserialized into a SystemEntry for each
            // row.
            foreach (var record in dbConnection.GetQueryResult(resultedSql, parameters.ToArray()))
                yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record["targetObject"]);
        }

        /// <summary>
        /// Returns target references of the target root's attribute that have a dictionary mapping,
        /// but where no mapping for that target object leads back to an object the source root's
        /// attribute references. For example, with target refs T1 and T2, dictionary S1→T1 and
        /// S2→T2, and source refs only S1, T2 is returned.
        /// </summary>
        protected override IEnumerable<SystemEntry> CalculateMappedReferencesToDelete(
            ReferencesDictionary dictionary, 
            ITestModeOperationBlank rootOperationBlank, 
            string sourceAttrName, 
            string targetAttrName,
            ICollection<Guid> ignoredTypesPairIds, 
            IQcDbConnection dbConnection)
        {
            // The same dictionary filter fragment is inserted into both subqueries, so the "is
            // mapped" check and the "still referenced in source" check skip the same dictionary
            // rows.
            string sql = @"select systemEntry from [$targetReferencesTable] targetReferences where rootObjectId = @targetRootObjectId and attrName = @targetAttrName
                    and exists
                    (select 1 from [$referencesDictionaryTable] refDict where refDict.targetObjectId = targetReferences.objectId $additionalRefDictionaryFilter)
                    and not exists 
                    (select 1 from [$referencesDictionaryTable] refDict2 where refDict2.targetObjectId = targetReferences.objectId $additionalRefDictionaryFilter
                        and exists
                        (select 1 from [$sourceReferencesTable] where rootObjectId = @sourceRootObjectId and attrName = @sourceAttrName and objectId = refDict2.sourceObjectId)
                    )
                ";

            List<SqlParameter> parameters = new List<SqlParameter>(4 + ignoredTypesPairIds.Count);
            parameters.Add(new SqlParameter("@sourceRootObjectId", rootOperationBlank.SourceObject.ObjectId.AsAnchor()));
            parameters.Add(new SqlParameter("@sourceAttrName", sourceAttrName));
            parameters.Add(new SqlParameter("@targetRootObjectId", rootOperationBlank.TargetObject.ObjectId.AsAnchor()));
            parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

            QueryBuilder sb = new QueryBuilder(sql);
            sb.AddParameter("$referencesDictionaryTable", dictionary.DictionaryTable.TableName);
            sb.AddParameter("$sourceReferencesTable", sourceReferencesTable.TableName);
            sb.AddParameter("$targetReferencesTable", targetReferencesTable.TableName);
            sb.AddParameter("$additionalRefDictionaryFilter",
                            ReferenceCalculatorUtils.BuildAdditionalRefDictionaryFilter(ignoredTypesPairIds, parameters));

            string resultedSql = sb.GetParametrizedQuery();

            foreach (var record in dbConnection.GetQueryResult(resultedSql, parameters.ToArray()))
                yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record["systemEntry"]);
        }

        /// <summary>
        /// Returns target references of the target root's attribute that have no dictionary mapping
        /// at all once ignored type pairs are filtered out, so no source attribute is needed. With
        /// target refs T1 and T3 and only S1→T1 mapped, T3 is returned unless the target-type
        /// filter built from ignoredTargetTypes excludes it.
        /// </summary>
        protected override IEnumerable<SystemEntry> CalculateNotMappedReferencesToDelete(
            ReferencesDictionary dictionary, 
            ITestModeOperationBlank rootOperationBlank, 
            string targetAttrName,
            ICollection<Guid> ignoredTypesPairIds,
            ICollection<string> ignoredTargetTypes,
            IQcDbConnection dbConnection)
        {
            string sql = @"select systemEntry from [$targetReferencesTable] targetReferences where rootObjectId = @targetRootObjectId and attrName = @targetAttrName
                    $additionalTargetRefFilter
                    and not exists
                    (select 1 from [$referencesDictionaryTable] refDict where refDict.targetObjectId = targetReferences.objectId $additionalRefDictionaryFilter)
                ";

            // Only the two target-side values are needed here, with room left for the parameters
            // of both filter fragments.
            List<SqlParameter> parameters = new List<SqlParameter>(2 + ignoredTypesPairIds.Count + ignoredTargetTypes.Count);
            parameters.Add(new SqlParameter("@targetRootObjectId", rootOperationBlank.TargetObject.ObjectId.AsAnchor()));
            parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

            QueryBuilder sb = new QueryBuilder(sql);
            sb.AddParameter("$referencesDictionaryTable", dictionary.DictionaryTable.TableName);
            sb.AddParameter("$targetReferencesTable", targetReferencesTable.TableName);
            sb.AddParameter("$additionalRefDictionaryFilter",
                            ReferenceCalculatorUtils.BuildAdditionalRefDictionaryFilter(ignoredTypesPairIds, parameters));
            // This fragment sits before the not-exists clause and narrows the target references
            // themselves, while the dictionary fragment narrows which mappings count.
            sb.AddParameter("$additionalTargetRefFilter",
                            ReferenceCalculatorUtils.BuildAdditionalTargetRefFilter(ignoredTargetTypes, parameters));

            string resultedSql = sb.GetParametrizedQuery();

            // Rows are read from the systemEntry column of the target references table and
            // deserialized one at a time.
            foreach (var record in dbConnection.GetQueryResult(resultedSql, parameters.ToArray()))
                yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record["systemEntry"]);
        }
    }
}
