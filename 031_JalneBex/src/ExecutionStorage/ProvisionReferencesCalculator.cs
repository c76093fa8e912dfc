/*
 * Computes, for one root object and reference attribute, the target-side objects that should
 * replace that attribute's references when provisioning. It reads the source side's imported
 * references for the root and translates each referenced object id through the references
 * dictionary into target objects. Dictionary rows that belong to ignored linked types pairs are
 * left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalneBex.Common;
using System.Data.SqlClient;
using JalneBex.ConnectorModel;
using JalneBex.QcProjects.TableManagers;
using JalneBex.QcDbConnection;
using JalneBex.Common.Configuration;

namespace JalneBex.ExecutionStorage
{
    internal class ProvisionReferencesCalculator : ReferencesCalculator
    {
        /// <summary>
        /// References table of the source import storage; the replace query looks up the root's
        /// outgoing references for the attribute in it.
        /// </summary>
        private readonly ImportedReferencesTable sourceReferencesTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionReferencesCalculator"/> class.
        /// </summary>
        /// <param name="connectionsPairConfig">The connections pair config.</param>
        /// <param name="sourceImportStorage">The source import storage.</param>
        /// <param name="targetImportStorage">The target import storage.</param>
        /// <param name="connectionProvider">The connection provider.</param>
        public ProvisionReferencesCalculator(LinkedConnectionsPair connectionsPairConfig, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnectionProvider connectionProvider)
            : base(connectionsPairConfig, sourceImportStorage, targetImportStorage, connectionProvider)
        {
            sourceReferencesTable = sourceImportStorage.ReferencesTable;
        }

        /// <summary>
        /// Calculates the references to replace.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="rootOperationBlank">The root operation blank.</param>
        /// <param name="sourceAttrName">Name of the source attr.</param>
        /// <param name="targetAttrName">Name of the target attr.</param>
        /// <param name="ignoredTypesPairIds">The ignored types pair ids.</param>
        /// <param name="dbConnection">The db connection.</param>
        /// <returns></returns>
        protected override IEnumerable<SystemEntry> CalculateReferencesToReplace(ReferencesDictionary dictionary, ITestModeOperationBlank rootOperationBlank, string sourceAttrName, string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
        {
            // The root's source references pick dictionary rows by sourceObjectId, then ROW_NUMBER
            // partitioned by targetObjectId keeps one row per target object, so a target reached
            // from several source references or listed in several dictionary rows is returned
            // once. The $additionalRefDictionaryFilter placeholder sits inside the where clause,
            // so its 'and ...' fragment narrows the dictionary rows, and an empty fragment leaves
            // only the exists test.
            const string referencesToReplaceQuery =
            @"select targetObject from 
                  (
                    select targetObject, ROW_NUMBER() over(partition by targetObjectId order by targetObjectId) as rn from [$referencesDictionaryTable] refDict
                    where exists
                        (select 1 from [$sourceReferencesTable] where rootObjectId = @sourceRootObjectId and attrName = @sourceAttrName and objectId = refDict.sourceObjectId)
                    $additionalRefDictionaryFilter
                  ) as res where rn = 1
                ";

            // Sized for the two root parameters plus one per ignored types pair id; the filter
            // builder appends its parameters to this same list, and the query then runs with all
            // of them. SourceObject must be non-null here because its ObjectId is read directly.
            List<SqlParameter> restSourceTableParams = new List<SqlParameter>(2 + ignoredTypesPairIds.Count)
                                                           {
                                                               new SqlParameter("@sourceRootObjectId", rootOperationBlank.SourceObject.ObjectId.AsAnchor()),
                                                               new SqlParameter("@sourceAttrName", sourceAttrName),
                                                           };

            QueryBuilder queryBuilder = new QueryBuilder(referencesToReplaceQuery);
            queryBuilder.AddParameter("$referencesDictionaryTable", dictionary.DictionaryTable.TableName);
            queryBuilder.AddParameter("$sourceReferencesTable", sourceReferencesTable.TableName);
            queryBuilder.AddParameter("$additionalRefDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalRefDictionaryFilter(ignoredTypesPairIds, restSourceTableParams));
            // Results stream lazily through yield, so the query runs only when the caller
            // enumerates and dbConnection must stay open until enumeration ends. Each targetObject
            // value holds XML that is parsed into a SystemEntry.
            foreach (var record in dbConnection.GetQueryResult(queryBuilder.GetParametrizedQuery(), restSourceTableParams.ToArray()))
            {
                yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record["targetObject"]);
            }
        }
    }
}
