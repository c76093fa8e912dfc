/*
 * Presents one object type's slice of a connector space: each member forwards to the parent
 * ConnectorSpaceImpl, adding this sub-space's objectType where the parent call takes one. Nothing
 * is held here beyond the type name and the parent reference, so every read goes back to the
 * parent. Add and update calls first check that the entry's type matches the sub-space's type.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ConnectorSpace
{
  internal class ConnectorSubSpace : IConnectorSubSpace
  {
    private readonly string objectType;
    private readonly ConnectorSpaceImpl parent;

    public ConnectorSubSpace(string objectType, ConnectorSpaceImpl parent)
    {
      this.objectType = objectType;
      this.parent = parent;
    }

    public Guid ConnectionId { get { return parent.ConnectionId; } }

    public string ObjectType { get { return objectType; } }

    public ImportedDataContext Context
    {
      // Not cached: each read asks the parent for the stored context again.
      get { return parent.GetContext(objectType); }
    }

    public void LoadDataFromImportStorage(IImportExecutionStorage storage)
    {
      parent.LoadDataFromImportStorage(objectType, storage);
    }

    public void AddObject(Guid objectAnchor, Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry newObject)
    {
      // The check ignores case, so an entry typed "User" is accepted by a "user" sub-space; a
      // mismatch throws InvalidOperationException before the parent is called.
      if (!string.Equals(newObject.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
        throw new InvalidOperationException(string.Format("Wrong object type. Connector sub space object type: {0}. Object type: {1}.", objectType, newObject.ObjectType));
      // The parent call takes no objectType; the type travels inside newObject.
      parent.AddObject(objectAnchor, newObject);
    }

    public void UpdateObject(Guid oldObjectAnchor, Guid newObjectAnchor, Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry updatedObject)
    {
      if (!string.Equals(updatedObject.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
        throw new InvalidOperationException(string.Format("Wrong object type. Connector sub space object type: {0}. Object type: {1}.", objectType, updatedObject.ObjectType));
      parent.UpdateObject(oldObjectAnchor, newObjectAnchor, updatedObject);
    }

    public void RemoveObject(Guid objectAnchor)
    {
      // Removal checks nothing here and passes objectType with the anchor, matching the main
      // table's two-column primary key of object id and type.
      parent.RemoveObject(objectAnchor, objectType);
    }

    public Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry GetObject(Guid objectAnchor)
    {
      return parent.GetObject(objectAnchor, objectType);
    }

    public int GetObjectsCount()
    {
      return parent.GetObjectsCount(objectType);
    }

    public IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> GetObjects()
    {
      // Same as calling the filtered overload with no filters and its default topNumber of -1.
      return parent.GetObjects(objectType, Torritix.QuickConnect.UnifiedConnectorModel.Internal.EmptyArray<PropertyFilter>.Instance, -1);
    }

    public IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber = -1)
    {
      return parent.GetObjects(objectType, filters, topNumber);
    }

    public int GetReferencesCount(Guid rootObjectAnchor, string refAttrName)
    {
      return parent.GetReferencesCount(rootObjectAnchor, objectType, refAttrName);
    }

    public IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> GetReferences(Guid rootObjectAnchor, string refAttrName)
    {
      return parent.GetReferences(rootObjectAnchor, objectType, refAttrName);
    }

    public IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> GetReferences(Guid rootObjectAnchor, string refAttrName, PropertyFilter[] filters, int topNumber)
    {
      return parent.GetReferences(rootObjectAnchor, objectType, refAttrName, filters, topNumber);
    }

    public void AddImportedObjectsStat(int objectsCount)
    {
      parent.AddImportedObjectsStat(objectType, objectsCount);
    }

    internal ImportedDataContext CopyDataToStorage(ImportExecutionStorage targetStorage, bool copyReferences, bool setIsImportedLastRun, IQcDbConnection dbConnection)
    {
      return parent.CopyDataToStorage(objectType, targetStorage, copyReferences, setIsImportedLastRun, dbConnection);
    }

    /// <summary>
    /// The lock comes from the parent; this sub-space adds none of its own.
    /// </summary>
    internal IQcDbLock SetReadLock(IQcDbConnection dbConnection)
    {
      return parent.SetReadLock(dbConnection);
    }

    /// <summary>
    /// The parent's per-connection table, so all sub-spaces of one parent report the same table.
    /// </summary>
    internal ConnectorSpaceTable MainTable
    {
      get { return parent.MainTable; }
    }
  }
}
