/*
 * Finds the target objects that a source object's reference attribute should point to, and returns
 * them as deserialized entries. The source object's anchor and the attribute name select rows in
 * the source references table. Each referenced object id is then matched to mapping dictionary
 * rows, optionally narrowed by a filter that drops ignored type pairs. One row is kept per target
 * object id. The query runs lazily, on the connection the caller passes in, only when the result
 * is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal class ProvisionReferencesCalculator : ReferencesCalculatorImplementation
  {
    private readonly ImportExecutionStorage sourceImportStorage;

    public ProvisionReferencesCalculator(ImportExecutionStorage sourceImportStorage)
    {
      this.sourceImportStorage = sourceImportStorage;
    }

    public override IEnumerable<SystemEntry> CalculateReferencesToReplace(
        MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName, 
        SystemEntry targetObject, string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
    {
      // Sized for the two fixed parameters plus the ignored pair ids, because the filter builder
      // appends its parameters to this same list before it is turned into an array.
      List<SqlParameter> sqlParams = new List<SqlParameter>(2 + ignoredTypesPairIds.Count);
      sqlParams.Add(new SqlParameter("@sourceRootObjectId", sourceObject.CreateAnchor(sourceImportStorage.UniqueIdAttributes)));
      sqlParams.Add(new SqlParameter("@sourceAttrName", sourceAttrName));

      // ROW_NUMBER partitioned by targetObjectId, kept only where rn = 1, yields each target once
      // even when several source references map to it. The $ placeholders are filled in below.
      QueryBuilder queryBuilder = new QueryBuilder(@"select targetObject from 
                  (
                    select targetObject, ROW_NUMBER() over(partition by targetObjectId order by targetObjectId) as rn from [$mappingDictionaryTable] mappingDict
                    where exists
                        (select 1 from [$sourceReferencesTable] where rootObjectId = @sourceRootObjectId and attrName = @sourceAttrName and objectId = mappingDict.sourceObjectId)
                    $additionalMappingDictionaryFilter
                  ) as res where rn = 1
                ");

      queryBuilder.AddParameter("$mappingDictionaryTable", dictionary.DictionaryTable.TableName);
      queryBuilder.AddParameter("$sourceReferencesTable", sourceImportStorage.ReferencesTable.TableName);
      // This call adds its parameters to sqlParams and returns empty text when no pairs are
      // ignored, so it must run before sqlParams.ToArray().
      queryBuilder.AddParameter("$additionalMappingDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalMappingDictionaryFilter(ignoredTypesPairIds, sqlParams));

      string textQuery = queryBuilder.GetParametrizedQuery();

      // As an iterator, nothing executes until the caller enumerates, so dbConnection must still
      // be open at that point.
      foreach (IDataRecord tableRow in dbConnection.GetQueryResult(textQuery, sqlParams.ToArray()))
      {
        // The targetObject column holds a SystemEntry serialized as XML.
        yield return XmlTools.CreateFromXmlString<SystemEntry>((string)tableRow["targetObject"]);
      }
    }
  }
}
