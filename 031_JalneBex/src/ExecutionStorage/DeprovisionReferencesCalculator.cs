using System;
using System.Collections.Generic;
using System.Linq;
using JalneBex.QcProjects.TableManagers;
using JalneBex.ConnectorModel;
using JalneBex.Common;
using System.Data.SqlClient;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Deprovisioning variant of the update calculator: when the root operation has no source
    /// object, reference additions are suppressed and deletions are driven from the target side
    /// alone.
    /// </summary>
    internal class DeprovisionReferencesCalculator : UpdateReferencesCalculator
    {
        /// <summary>
        /// References imported from the target side; read only by the deletion query that runs
        /// without a source object.
        /// </summary>
        private readonly ImportedReferencesTable targetReferencesTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeprovisionReferencesCalculator"/> class.
        /// </summary>
        /// <param name="connectionsPairConfig">The connections pair config.</param>
        /// <param name="sourceImportStorage">The source import storage.</param>
        /// <param name="targetImportStorage">The target import storage.</param>
        /// <param name="connectionProvider">The connection provider.</param>
        public DeprovisionReferencesCalculator(LinkedConnectionsPair connectionsPairConfig, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnectionProvider connectionProvider)
            : base(connectionsPairConfig, sourceImportStorage, targetImportStorage, connectionProvider)
        {
            targetReferencesTable = targetImportStorage.ReferencesTable;
        }

        /// <summary>
        /// Calculates the references to add.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="rootOperationBlank">The root operation blank.</param>
        /// <param name="sourceAttrName">Name of the source attr.</param>
        /// <param name="targetAttrName">Name of the target attr.</param>
        /// <param name="ignoredTypesPairIds">The ignored types pair ids.</param>
        /// <param name="dbConnection">The db connection.</param>
        /// <returns></returns>
        protected override IEnumerable<SystemEntry> CalculateReferencesToAdd(ReferencesDictionary dictionary, ITestModeOperationBlank rootOperationBlank, string sourceAttrName, string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
        {
            // Without a source object there is no source reference list to map from, so nothing
            // can be added.
            if (rootOperationBlank.SourceObject == null)
            {
                return EmptyArray<SystemEntry>.Instance;
            }
            return base.CalculateReferencesToAdd(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, dbConnection);
        }

        /// <summary>
        /// Calculates the mapped references to delete.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="rootOperationBlank">The root operation blank.</param>
        /// <param name="sourceAttrName">Name of the source attr.</param>
        /// <param name="targetAttrName">Name of the target attr.</param>
        /// <param name="ignoredTypesPairIds">The ignored types pair ids.</param>
        /// <param name="dbConnection">The db connection.</param>
        /// <returns></returns>
        protected override IEnumerable<SystemEntry> CalculateMappedReferencesToDelete(ReferencesDictionary dictionary, ITestModeOperationBlank rootOperationBlank, string sourceAttrName, string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
        {
            // With no source object the base computation has no source references to compare, so
            // the target's own references are used instead.
            if (rootOperationBlank.SourceObject == null)
            {
                return CalculateMappedReferencesToDeleteWithoutSourceObject(dictionary, rootOperationBlank, targetAttrName, ignoredTypesPairIds, dbConnection);
            }

            return base.CalculateMappedReferencesToDelete(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, dbConnection);
        }

        /// <summary>
        /// Calculates the mapped references to delete without source object.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="rootOperationBlank">The root operation blank.</param>
        /// <param name="targetAttrName">Name of the target attr.</param>
        /// <param name="ignoredTypesPairIds">The ignored types pair ids.</param>
        /// <param name="dbConnection">The db connection.</param>
        /// <returns></returns>
        private IEnumerable<SystemEntry> CalculateMappedReferencesToDeleteWithoutSourceObject(ReferencesDictionary dictionary, ITestModeOperationBlank rootOperationBlank, string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
        {
            // Returns every reference of the target root attribute whose object appears as a
            // target in the dictionary, so any target reference that the mapping covers is
            // deleted.
            const string mappedReferencesToDeleteQuery =
                @"select systemEntry from [$targetReferencesTable] targetReferences where rootObjectId = @targetRootObjectId and attrName = @targetAttrName
                    and exists
                    (select 1 from [$referencesDictionaryTable] refDict where refDict.targetObjectId = targetReferences.objectId $additionalRefDictionaryFilter)
                ";

            // Capacity is the two fixed parameters plus one per ignored types pair, the most the
            // filter builder appends.
            List<SqlParameter> restSourceTableParams = new List<SqlParameter>(2 + ignoredTypesPairIds.Count)
                                                           {
                                                               new SqlParameter("@targetRootObjectId", rootOperationBlank.TargetObject.ObjectId.AsAnchor()),
                                                               new SqlParameter("@targetAttrName", targetAttrName),
                                                           };

            QueryBuilder queryBuilder = new QueryBuilder(mappedReferencesToDeleteQuery);
            queryBuilder.AddParameter("$referencesDictionaryTable", dictionary.DictionaryTable.TableName);
            queryBuilder.AddParameter("$targetReferencesTable", targetReferencesTable.TableName);
            // The filter builder appends its parameters to the same list, so the list must be
            // turned into an array only after this call.
            queryBuilder.AddParameter("$additionalRefDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalRefDictionaryFilter(ignoredTypesPairIds, restSourceTableParams));
            // Lazy iterator: the query runs only when the caller enumerates, using the connection
            // passed in, which must still be open at that point.
            foreach (var record in dbConnection.GetQueryResult(queryBuilder.GetParametrizedQuery(), restSourceTableParams.ToArray()))
            {
                yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record["systemEntry"]);
            }
        }
    }
}
