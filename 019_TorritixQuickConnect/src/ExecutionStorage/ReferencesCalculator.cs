/*
 * Picks a strategy for each operation type and turns that strategy's query results into add,
 * replace or delete operation values. Provisioning, updating and deprovisioning each map to one
 * strategy built over the source and target storages. Back sync uses an update strategy with the
 * storages swapped, and the ignored type pairs are computed with the connection ids swapped as
 * well. Both public methods open one database connection and run the strategy queries on it in a
 * fixed order: replace, add, mapped delete, then not-mapped delete when the options ask for
 * removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal class ReferencesCalculator: IReferenceOperationValuesCalculator
  {
    private readonly LinkedConnectionsPair connectionsPairConfig;
    private readonly ImportExecutionStorage sourceImportStorage;
    private readonly ImportExecutionStorage targetImportStorage;
    private readonly IQcDbConnectionProvider connectionProvider;
    /// <summary>
    /// Holds exactly the three operation types registered in the constructor; GetImplementation
    /// throws for any other type.
    /// </summary>
    private readonly Dictionary<OperationType, ReferencesCalculatorImplementation> implementations;
    private readonly ReferencesCalculatorImplementation backSyncImplementation;
    
    public ReferencesCalculator(LinkedConnectionsPair connectionsPairConfig, 
      ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnectionProvider connectionProvider)
    {
      this.connectionsPairConfig = connectionsPairConfig;
      this.sourceImportStorage = sourceImportStorage;
      this.targetImportStorage = targetImportStorage;
      this.connectionProvider = connectionProvider;

      implementations = new Dictionary<OperationType, ReferencesCalculatorImplementation>(3);

      implementations[OperationType.Provisioning] = new ProvisionReferencesCalculator(sourceImportStorage);
      implementations[OperationType.Updating] =
        new UpdateReferencesCalculator(sourceImportStorage, targetImportStorage, false);
      implementations[OperationType.Deprovisioning] = new DeprovisionReferencesCalculator(sourceImportStorage, targetImportStorage);

      // Storages are passed in reverse order and with true instead of false, unlike the forward
      // updating strategy.
      backSyncImplementation = new UpdateReferencesCalculator(targetImportStorage, sourceImportStorage, true);
    }

    #region IReferenceOperationValuesCalculator Members

    public IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(
        MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName, SystemEntry targetObject, string targetAttrName, 
        OperationType opType, ReferencesSyncOptions options, bool backSync)
    {
      // In back sync the options' source type lists are matched against the target storage's
      // connection, and the target lists against the source storage's connection.
      var ignoredTypesPairIds = backSync
        ? GetIgnoredTypesPairIds(options, connectionsPairConfig, targetImportStorage.ConnectionId, sourceImportStorage.ConnectionId)
        : GetIgnoredTypesPairIds(options, connectionsPairConfig, sourceImportStorage.ConnectionId, targetImportStorage.ConnectionId);

      var impl = backSync ? backSyncImplementation : GetImplementation(opType);
      // Every lazy query below is enumerated through FirstOrDefault inside this block, before the
      // connection is disposed.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        // Calculate attr value to update
        SystemEntry refValue = impl.CalculateReferencesToReplace(
          dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection).FirstOrDefault();
        // A replace result ends the search; later steps run only when none is found. The target
        // attribute's current value is looked up so the operation records what it overwrites.
        if (refValue != null)
        {
          var operationValue = CreateRefAttrOperationValue(refValue, QcAttributeOperation.Replace);
          operationValue.ReplacedValueSystemEntry = impl.CalculateReplacedValues(targetObject, targetAttrName, dbConnection).FirstOrDefault();
          return operationValue;
        }

        // Calculate attr value to add
        refValue = impl.CalculateReferencesToAdd(
          dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection).FirstOrDefault();
        if (refValue != null)
        {
          // In this single-valued method an add result is also emitted as Replace, with the old
          // value recorded the same way.
          var operationValue = CreateRefAttrOperationValue(refValue, QcAttributeOperation.Replace);
          operationValue.ReplacedValueSystemEntry = impl.CalculateReplacedValues(targetObject, targetAttrName, dbConnection).FirstOrDefault();
          return operationValue;
        }

        // Calculate remove operation
        refValue = impl.CalculateMappedReferencesToDelete(
          dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection).FirstOrDefault();
        if (refValue != null)
        {
          // Mapped deletes carry no replaced value.
          return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Delete);
        }

        // Not mapped references
        if (options.NotMappedAction == NotMappedReferencesAction.Remove)
        {
          // With ignored target types disabled, an empty list makes the target type filter empty,
          // so no type restricts the search.
          var ignoredTargetTypes = options.IgnoredTargetTypesEnabled ? options.IgnoredTargetTypes : EmptyArray<string>.Instance;
          refValue = impl.CalculateNotMappedReferencesToDelete(
            dictionary, targetObject, targetAttrName, ignoredTypesPairIds, ignoredTargetTypes, dbConnection, options.InvertIgnoredTargetTypes).FirstOrDefault();
          if (refValue != null)
          {
            return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Delete);
          }
        }
        // Null means the attribute needs no change.
        return null; // no value was found
      }
    }

    public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
        MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName, SystemEntry targetObject, string targetAttrName, 
        OperationType opType, ReferencesSyncOptions options, bool backSync)
    {
      var ignoredTypesPairIds = backSync
        ? GetIgnoredTypesPairIds(options, connectionsPairConfig, targetImportStorage.ConnectionId, sourceImportStorage.ConnectionId)
        : GetIgnoredTypesPairIds(options, connectionsPairConfig, sourceImportStorage.ConnectionId, targetImportStorage.ConnectionId);

      var impl = backSync ? backSyncImplementation : GetImplementation(opType);
      // Because this is an iterator, the connection opens on first enumeration and is disposed
      // when enumeration finishes or the enumerator is disposed. All four queries stream over it
      // one after another.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        foreach (SystemEntry refValue in impl.CalculateReferencesToReplace(
          dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection))
        {
          yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Replace);
        }

        foreach (SystemEntry refValue in impl.CalculateReferencesToAdd(
          dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection))
        {
          // Unlike the single-valued method, add results are emitted as Add here, and no replaced
          // values are looked up.
          yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Add);
        }

        foreach (SystemEntry refValue in impl.CalculateMappedReferencesToDelete(
          dictionary, sourceObject, sourceAttrName, targetObject, targetAttrName, ignoredTypesPairIds, dbConnection))
        {
          yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Delete);
        }

        if (options.NotMappedAction == NotMappedReferencesAction.Remove)
        {
          var ignoredTargetTypes = options.IgnoredTargetTypesEnabled ? options.IgnoredTargetTypes : EmptyArray<string>.Instance;
          foreach (SystemEntry refValue in impl.CalculateNotMappedReferencesToDelete(
            dictionary, targetObject, targetAttrName, ignoredTypesPairIds, ignoredTargetTypes, dbConnection, options.InvertIgnoredTargetTypes))
          {
            yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Delete);
          }
        }
      }
    }

    #endregion

    private ReferencesCalculatorImplementation GetImplementation(OperationType opType)
    {
      ReferencesCalculatorImplementation retVal;
      if (!implementations.TryGetValue(opType, out retVal))
      {
        // Reached only for an operation type that was not registered in the constructor.
        throw new InvalidOperationException();
      }

      return retVal;
    }


    private RefAttributeOperationValue CreateRefAttrOperationValue(SystemEntry value, QcAttributeOperation attrOperation)
    {
      return new RefAttributeOperationValue
               {
                 ValueSystemEntry = value,
                 AttributeOperation = attrOperation,
               };
    }

    /// <summary>
    /// Returns the ids of linked type pairs to exclude from mapping dictionary lookups. When
    /// nothing applies it returns a shared empty array, which makes the SQL filter empty.
    /// </summary>
    private static ICollection<Guid> GetIgnoredTypesPairIds(ReferencesSyncOptions options, LinkedConnectionsPair connectionsPairConfig,
      Guid sourceConnectionId, Guid targetConnectionId)
    {
      // When every enabled list is empty, the loop is skipped entirely, even in inverted mode,
      // where an empty list would otherwise mark every pair as ignored.
      if ((options.IgnoredSourceTypesEnabled && options.IgnoredSourceTypes.Count > 0) ||
          (options.IgnoredTargetTypesEnabled && options.IgnoredTargetTypes.Count > 0))
      {
        List<Guid> retValue = new List<Guid>();

        foreach (LinkedObjectTypesPair objectTypesPair in connectionsPairConfig.LinkedObjectTypePairs)
        {
          string sourceObjectType = objectTypesPair.ObjectType[sourceConnectionId];
          string targetObjectType = objectTypesPair.ObjectType[targetConnectionId];
          // A pair is ignored when either enabled list ignores it. In inverted mode a pair is
          // ignored when its type is not listed; e.g. with list {A} inverted, pairs of type B are
          // ignored and type A is kept.
          if (options.IgnoredSourceTypesEnabled)
          {
            bool ignoreSourceType = options.IgnoredSourceTypes.Contains(sourceObjectType);
            if ((ignoreSourceType && !options.InvertIgnoredSourceTypes) || 
                (!ignoreSourceType && options.InvertIgnoredSourceTypes))
            {
              // Example: pairs with source types A and B and a non-inverted list {A} give only the
              // A pair's id.
              retValue.Add(objectTypesPair.Id);
            }
          }
          if (options.IgnoredTargetTypesEnabled)
          {
            bool ignoreTargetType = options.IgnoredTargetTypes.Contains(targetObjectType);
            if ((ignoreTargetType && !options.InvertIgnoredTargetTypes) || 
                (!ignoreTargetType && options.InvertIgnoredTargetTypes))
            {
              // A pair ignored by both lists is added twice, which only repeats its not-equal
              // condition in the filter.
              retValue.Add(objectTypesPair.Id);
            }
          }
        }

        return retValue;
      }

      return EmptyArray<Guid>.Instance;
    }
  }
}
