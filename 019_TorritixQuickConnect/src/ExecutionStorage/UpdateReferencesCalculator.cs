/*
 * Works out which references of an anchor attribute to keep, add or delete by running SQL against
 * the references tables of a source and a target import storage and against a mapping dictionary
 * table. Each method puts its parameters in a list and fills the QueryBuilder placeholders with
 * table and column names. It then yields each result row's XML column as a SystemEntry. The
 * methods are lazy iterators, so a query runs only when its result is enumerated, and the
 * connection must still be open then. The backSync flag swaps which dictionary columns count as
 * the source side and which as the target side.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
  /// <summary>
  /// This reference calculator is used to calculate values for references which are used for
  /// anchor attribute update.
  /// </summary>
  internal class UpdateReferencesCalculator : ReferencesCalculatorImplementation
  {
    /// <summary>
    /// Supplies the unique id attributes for source anchors and the table whose rows are the source
    /// object's stored references.
    /// </summary>
    protected readonly ImportExecutionStorage sourceImportStorage;
    /// <summary>
    /// Supplies the target anchors and the target references table that every method reads.
    /// </summary>
    protected readonly ImportExecutionStorage targetImportStorage;

    /// <summary>
    /// When true, each query reads the dictionary's sourceObject and sourceObjectId columns as the
    /// target side and targetObjectId as the source side.
    /// </summary>
    private readonly bool backSync;

    public UpdateReferencesCalculator(ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, bool backSync = false)
    {
      this.sourceImportStorage = sourceImportStorage;
      this.targetImportStorage = targetImportStorage;
      this.backSync = backSync;
    }

    /// <summary>
    /// Returns every reference stored for the target object's attribute, with no dictionary lookup.
    /// The result is the set of values a full replacement would overwrite.
    /// </summary>
    public override IEnumerable<SystemEntry> CalculateReplacedValues(SystemEntry targetObject, string targetAttrName, IQcDbConnection dbConnection)
    {
      var parameters = new List<SqlParameter>(2);
      // The anchor is built from the target object with the target storage's unique id attributes,
      // so it matches the rootObjectId written to the target references table.
      parameters.Add(new SqlParameter("@targetRootObjectId", AnchorBuilder.CreateAnchor(targetObject, targetImportStorage.UniqueIdAttributes)));
      parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

      // Only the table name is put in as text. The row values go in as SQL parameters.
      var query = new QueryBuilder("select systemEntry from [$targetReferencesTable] where rootObjectId = @targetRootObjectId and attrName = @targetAttrName");
      query.AddParameter("$targetReferencesTable", this.targetImportStorage.ReferencesTable.TableName);
      var parametrizedQuery = query.GetParametrizedQuery();

      foreach (var targetReference in dbConnection.GetQueryResult(parametrizedQuery, parameters.ToArray()))
      {
        // we never mapping anything when calculating replaced references
        yield return XmlTools.CreateFromXmlString<SystemEntry>((string) targetReference["systemEntry"]);
      }
    }

    /// <summary>
    /// Yields the mapped counterparts of the objects that the source attribute references, skipping
    /// any the target attribute already references.
    /// </summary>
    public override IEnumerable<SystemEntry> CalculateReferencesToAdd(MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName, SystemEntry targetObject,
                                                                      string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
    {
      // The list is passed to the filter builder below before ToArray is called, so any parameters
      // the builder adds are sent with the query.
      var parameters = new List<SqlParameter>(4 + ignoredTypesPairIds.Count);
      parameters.Add(new SqlParameter("@sourceRootObjectId", AnchorBuilder.CreateAnchor(sourceObject, this.sourceImportStorage.UniqueIdAttributes)));
      parameters.Add(new SqlParameter("@sourceAttrName", sourceAttrName));
      parameters.Add(new SqlParameter("@targetRootObjectId", AnchorBuilder.CreateAnchor(targetObject, this.targetImportStorage.UniqueIdAttributes)));
      parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

      // This one name is both the selected column and the key read from each row in the loop, so
      // the two must stay the same.
      string domain = backSync ? "sourceObject" : "targetObject";

      // ROW_NUMBER with partition by the target id keeps one row per target object. For example,
      // if source objects A and B are both referenced and both map to target T, the dictionary
      // gives two rows for T with rn 1 and 2, and T is returned once. Because the sort key is the
      // partition key, which of the two rows survives is not fixed.
      var query = new QueryBuilder(@"select $targetObjectColumn from 
                  (
                    select $targetObjectColumn, ROW_NUMBER() over(partition by $targetObjectId order by $targetObjectId) as rn from [$mappingDictionaryTable] mappingDict
                    where exists
                        (select 1 from [$sourceReferencesTable] where rootObjectId = @sourceRootObjectId and attrName = @sourceAttrName and objectId = mappingDict.$sourceObjectId)
                    and not exists 
                        (select 1 from [$targetReferencesTable] where rootObjectId = @targetRootObjectId and attrName = @targetAttrName and objectId = mappingDict.$targetObjectId)
                    $additionalMappingDictionaryFilter
                  ) as res where rn = 1
                ");
      query.AddParameter("$mappingDictionaryTable", dictionary.DictionaryTable.TableName);
      query.AddParameter("$targetObjectColumn", domain);
      // With backSync, the target and source id columns swap, in step with the domain column
      // chosen above.
      query.AddParameter("$targetObjectId", backSync ? "sourceObjectId" : "targetObjectId");
      query.AddParameter("$sourceObjectId", backSync ? "targetObjectId" : "sourceObjectId");
      query.AddParameter("$sourceReferencesTable", this.sourceImportStorage.ReferencesTable.TableName);
      query.AddParameter("$targetReferencesTable", this.targetImportStorage.ReferencesTable.TableName);
      // The filter text goes inside the inner query after the not-exists test, so it narrows only
      // which dictionary rows are considered.
      query.AddParameter("$additionalMappingDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalMappingDictionaryFilter(ignoredTypesPairIds, parameters));
      var parametrizedQuery = query.GetParametrizedQuery();

      foreach (var targetReference in dbConnection.GetQueryResult(parametrizedQuery, parameters.ToArray()))
      {
        // Reads the column chosen as domain, which with backSync is sourceObject.
        yield return XmlTools.CreateFromXmlString<SystemEntry>((string) targetReference[domain]);
      }
    }

    /// <summary>
    /// Yields target references whose objects appear in the dictionary but have no dictionary row
    /// that links them to an object the source attribute still references. Target objects missing
    /// from the dictionary are left to CalculateNotMappedReferencesToDelete.
    /// </summary>
    public override IEnumerable<SystemEntry> CalculateMappedReferencesToDelete(MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName, SystemEntry targetObject,
                                                                               string targetAttrName, ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
    {
      var parameters = new List<SqlParameter>(4 + ignoredTypesPairIds.Count);
      parameters.Add(new SqlParameter("@sourceRootObjectId", AnchorBuilder.CreateAnchor(sourceObject, this.sourceImportStorage.UniqueIdAttributes)));
      parameters.Add(new SqlParameter("@sourceAttrName", sourceAttrName));
      parameters.Add(new SqlParameter("@targetRootObjectId", AnchorBuilder.CreateAnchor(targetObject, this.targetImportStorage.UniqueIdAttributes)));
      parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

      // The same filter text is put into both dictionary subqueries, and the builder is called
      // only once. Any parameter names it creates are therefore shared by the two subqueries.
      var query = new QueryBuilder(@"select systemEntry from [$targetReferencesTable] targetReferences where rootObjectId = @targetRootObjectId and attrName = @targetAttrName
                    and exists
                    (select 1 from [$mappingDictionaryTable] mappingDict where mappingDict.$targetObjectId = targetReferences.objectId $additionalMappingDictionaryFilter)
                    and not exists 
                    (select 1 from [$mappingDictionaryTable] mappingDict2 where mappingDict2.$targetObjectId = targetReferences.objectId $additionalMappingDictionaryFilter
                        and exists
                        (select 1 from [$sourceReferencesTable] where rootObjectId = @sourceRootObjectId and attrName = @sourceAttrName and objectId = mappingDict2.$sourceObjectId)
                    )
                ");
      query.AddParameter("$mappingDictionaryTable", dictionary.DictionaryTable.TableName);
      query.AddParameter("$targetObjectId", backSync ? "sourceObjectId" : "targetObjectId");
      query.AddParameter("$sourceObjectId", backSync ? "targetObjectId" : "sourceObjectId");
      query.AddParameter("$sourceReferencesTable", this.sourceImportStorage.ReferencesTable.TableName);
      query.AddParameter("$targetReferencesTable", this.targetImportStorage.ReferencesTable.TableName);
      // The filter's parameters join the list after the four fixed ones, so their order and names
      // come only from the builder.
      query.AddParameter("$additionalMappingDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalMappingDictionaryFilter(ignoredTypesPairIds, parameters));
      var parametrizedQuery = query.GetParametrizedQuery();

      foreach (var referenceToDelete in dbConnection.GetQueryResult(parametrizedQuery, parameters.ToArray()))
      {
        // Each row is parsed from the stored XML as it stands. No mapping is applied, because the
        // value already belongs to the target side.
        yield return XmlTools.CreateFromXmlString<SystemEntry>((string) referenceToDelete["systemEntry"]);
      }
    }

    /// <summary>
    /// Yields target references whose object has no row in the dictionary under the type-pair
    /// filter. Source references play no part, so every reference found is deleted whatever the
    /// source holds.
    /// </summary>
    public override IEnumerable<SystemEntry> CalculateNotMappedReferencesToDelete(MappingDictionary dictionary, SystemEntry targetObject, string targetAttrName,
                                                                                  ICollection<Guid> ignoredTypesPairIds, ICollection<string> ignoredTargetTypes, IQcDbConnection dbConnection, bool invertIgnoreTypesList)
    {
      // The capacity counts both ignore lists because each filter builder below receives this same
      // list.
      var parameters = new List<SqlParameter>(2 + ignoredTypesPairIds.Count + ignoredTargetTypes.Count);
      parameters.Add(new SqlParameter("@targetRootObjectId", AnchorBuilder.CreateAnchor(targetObject, this.targetImportStorage.UniqueIdAttributes)));
      parameters.Add(new SqlParameter("@targetAttrName", targetAttrName));

      // we calculate references to delete regardless of source references
      var query = new QueryBuilder(@"select systemEntry from [$targetReferencesTable] targetReferences where rootObjectId = @targetRootObjectId and attrName = @targetAttrName
                    $additionalTargetRefFilter
                    and not exists
                    (select 1 from [$mappingDictionaryTable] mappingDict where mappingDict.$targetObjectId = targetReferences.objectId $additionalMappingDictionaryFilter)
                ");
      query.AddParameter("$mappingDictionaryTable", dictionary.DictionaryTable.TableName);
      query.AddParameter("$targetObjectId", backSync ? "sourceObjectId" : "targetObjectId");
      query.AddParameter("$targetReferencesTable", this.targetImportStorage.ReferencesTable.TableName);
      query.AddParameter("$additionalMappingDictionaryFilter", ReferenceCalculatorUtils.BuildAdditionalMappingDictionaryFilter(ignoredTypesPairIds, parameters));
      // invertIgnoreTypesList is passed straight to the builder, which decides whether the listed
      // target types are the ones left out or the only ones kept.
      query.AddParameter("$additionalTargetRefFilter", ReferenceCalculatorUtils.BuildAdditionalTargetRefFilter(ignoredTargetTypes, parameters, invertIgnoreTypesList));
      var parametrizedQuery = query.GetParametrizedQuery();

      foreach (var referenceToDelete in dbConnection.GetQueryResult(parametrizedQuery, parameters.ToArray()))
      {
        // Parsing runs once per row as the caller enumerates, so a malformed XML value fails at
        // that point and not when the method is called.
        yield return XmlTools.CreateFromXmlString<SystemEntry>((string) referenceToDelete["systemEntry"]);
      }
    }
  }
}
