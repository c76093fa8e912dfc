using System;
using System.Collections.Generic;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
  /// <summary>
  /// Represent interface for classes that retrieve some calculated information from
  /// mapping dictionary.
  /// </summary>
  internal abstract class ReferencesCalculatorImplementation
  {
    #region Public methods of IReferencesCalculator

    /// <summary>
    /// Find all references which are added into given target object ignoring given types and
    /// return 'source' objects that should be mapped to 'target' values.
    /// </summary>
    public virtual IEnumerable<SystemEntry> CalculateReferencesToReplace(
      MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName,
      SystemEntry targetObject, string targetAttrName,
      ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
    {
      // Default: nothing to replace. Subclasses override only the calculations they support.
      return EmptyArray<SystemEntry>.Instance;
    }

    /// <summary>
    /// Return all target values for targets that are referenced by given target object
    /// that is 'backsynced' to the source.
    /// </summary>
    /// <remarks>
    /// Note that this method's signature is different as 'ignoredTypesPairIds' are not
    /// passed into it: list of references is defined by source <i>sourceTarget</i> and
    /// 'backsynced' object <i>targetObject</i> already and it doesn't make any sense
    /// to ignore them unless 'backsync' is enabled and thus ignore types list is empty.
    /// </remarks>
    public virtual IEnumerable<SystemEntry> CalculateReplacedValues(SystemEntry targetObject,
      string targetAttrName, IQcDbConnection dbConnection)
    {
      // Default: no replaced values, whatever attribute name is passed.
      return EmptyArray<SystemEntry>.Instance;
    }

    /// <summary>
    /// Find all references which are added into given target object ignoring given types and
    /// return 'source' objects that should be mapped to 'target' values.
    /// </summary>
    public virtual IEnumerable<SystemEntry> CalculateReferencesToAdd(
      MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName,
      SystemEntry targetObject, string targetAttrName,
      ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
    {
      // Default: no references to add; the shared empty instance avoids allocating on every call.
      return EmptyArray<SystemEntry>.Instance;
    }

    /// <summary>
    /// Find all references to <b>mapped</b> objects which are added to the given
    /// target object ignoring given types and
    /// return 'source' objects that should be mapped to 'target' values.
    /// </summary>
    public virtual IEnumerable<SystemEntry> CalculateMappedReferencesToDelete(
      MappingDictionary dictionary, SystemEntry sourceObject, string sourceAttrName,
      SystemEntry targetObject, string targetAttrName,
      ICollection<Guid> ignoredTypesPairIds, IQcDbConnection dbConnection)
    {
      // Default: no mapped references to delete; callers get an empty sequence, never null.
      return EmptyArray<SystemEntry>.Instance;
    }


    /// <summary>
    /// Find all references to <b>not mapped</b> objects which are added to the given
    /// target object.
    /// </summary>
    public virtual IEnumerable<SystemEntry> CalculateNotMappedReferencesToDelete(
      MappingDictionary dictionary, SystemEntry targetObject,
      string targetAttrName, ICollection<Guid> ignoredTypesPairIds, ICollection<string> ignoredTargetTypes, IQcDbConnection dbConnection, bool invertIgnoreTypesList)
    {
      // Default: no unmapped references to delete, whatever the ignore lists or the invert flag
      // hold.
      return EmptyArray<SystemEntry>.Instance;
    }

    #endregion
  }
}
