/*
 * Computes reference changes for an import, deferring to UpdateReferencesCalculator except when
 * the source object is null. With no source object, nothing is added, and the references to delete
 * are read straight from the target references table. Only those whose referenced object appears
 * as a target in the mapping dictionary are returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal class DeprovisionReferencesCalculator : UpdateReferencesCalculator
    {
        public DeprovisionReferencesCalculator(ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage)
            : base(sourceImportStorage, targetImportStorage, false)
        {
            Debug.Assert(sourceImportStorage != null);
            Debug.Assert(targetImportStorage != null);
        }

        public override IEnumerable<SystemEntry> CalculateReferencesToAdd(
            MappingDictionary dictionary,
            SystemEntry sourceObject,
            string sourceAttrName,
            SystemEntry targetObject,
            string targetAttrName,
            ICollection<Guid> ignoredTypesPairIds,
            IQcDbConnection dbConnection)
        {
            // With no source object there is nothing to add, so the base calculation is skipped
            // and a shared empty array is returned.
            if (sourceObject == null)
                return EmptyArray<SystemEntry>.Instance;
            return base.CalculateReferencesToAdd(dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection);
        }


        public override IEnumerable<SystemEntry> CalculateMappedReferencesToDelete(
            MappingDictionary dictionary,
            SystemEntry sourceObject,
            string sourceAttrName,
            SystemEntry targetObject,
            string targetAttrName,
            ICollection<Guid> ignoredTypesPairIds,
            IQcDbConnection dbConnection)
        {
            // A null source object still needs a delete list, so it is built from the target side
            // alone.
            if (sourceObject == null)
            {
                return CalculateMappedReferencesToDeleteWithoutSourceObject(dictionary, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection);
            }
            return base.CalculateMappedReferencesToDelete(dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection);
        }

        private IEnumerable<SystemEntry> CalculateMappedReferencesToDeleteWithoutSourceObject(
            MappingDictionary dictionary,
            SystemEntry targetObject,
            string targetAttrName,
            ICollection<Guid> ignoredTypesPairIds,
            IQcDbConnection dbConnection)
        {
            // The list holds the two fixed parameters plus one slot per ignored pair id. It must
            // exist before the filter is built, since the filter builder receives it and may add
            // parameters; it is converted with ToArray only after that.
            var @params = new List<SqlParameter>(2 + ignoredTypesPairIds.Count);
            @params.Add(new SqlParameter("@targetRootObjectId", AnchorBuilder.CreateAnchor(targetObject, targetImportStorage.UniqueIdAttributes)));
            @params.Add(new SqlParameter("@targetAttrName", targetAttrName));
            // Selects stored target references under this root object and attribute whose objectId
            // is a targetObjectId in the mapping dictionary; $-placeholders take table names and
            // the extra filter, while @-names stay SQL parameters.
            var query = new QueryBuilder(
                @"select systemEntry from [$targetReferencesTable] targetReferences where rootObjectId = @targetRootObjectId and attrName = @targetAttrName
                    and exists
                    (select 1 from [$mappingDictionaryTable] mappingDict where mappingDict.targetObjectId = targetReferences.objectId $additionalMappingDictionaryFilter)
                ");
            query.AddParameter("$mappingDictionaryTable", dictionary.DictionaryTable.TableName);
            query.AddParameter("$targetReferencesTable", targetImportStorage.ReferencesTable.TableName);
            query.AddParameter("$additionalMappingDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalMappingDictionaryFilter(ignoredTypesPairIds, @params));
            string selectStmt = query.GetParametrizedQuery();
            // Because the method uses yield, the query runs only when the caller enumerates, and
            // the enumerator is disposed once iteration ends or is abandoned.
            using (IEnumerator<IDataRecord> queryResult = dbConnection.GetQueryResult(selectStmt, @params.ToArray()).GetEnumerator())
            {
                while (queryResult.MoveNext())
                {
                    IDataRecord curResult = queryResult.Current;
                    // Each row's systemEntry column holds XML that is deserialized back into a
                    // SystemEntry.
                    yield return XmlTools.CreateFromXmlString<SystemEntry>((string)curResult["systemEntry"]);
                }
            }
        }
    }
}
