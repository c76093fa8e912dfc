using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
  /// <summary>
  /// Represents collection of linked object types pairs.
  /// </summary>
  public class LinkedObjectTypesPairCollection : ConfigurationObjectsKeyedCollection<Guid, LinkedObjectTypesPair>
  {
    /// <summary>
    /// Owning connections pair; added types pairs are checked against its ids and receive its Id.
    /// </summary>
    private readonly LinkedConnectionsPair parent;

    internal LinkedObjectTypesPairCollection(LinkedConnectionsPair parent)
      : base(pair => pair.Id)
    {
      this.parent = parent;
    }

    /// <summary>
    /// Gets the item for given connection ids and object types.
    /// </summary>
    /// <param name="connection1Id">Id of the first connection.</param>
    /// <param name="connection2Id">Id of the second connection.</param>
    /// <param name="objectType1">Object type for the first connection.</param>
    /// <param name="objectType2">Object type for the second connection.</param>
    /// <param name="linkedObjectTypesPair">Found types pair; otherwise null.</param>
    /// <returns>True if types pair was found; otherwise false.</returns>
    public bool TryGetItem(
      Guid connection1Id,
      Guid connection2Id,
      string objectType1,
      string objectType2,
      out LinkedObjectTypesPair linkedObjectTypesPair
      )
    {
      foreach( var typesPair in this )
      {
        // Matches either orientation: objectType1 is compared with the type stored for
        // connection1Id, whichever slot that connection fills.
        if(
          (typesPair.Connection1Id == connection1Id && typesPair.Connection2Id == connection2Id &&
            typesPair.ObjectType[typesPair.Connection1Id] == objectType1 && typesPair.ObjectType[typesPair.Connection2Id] == objectType2 )
          ||
          (typesPair.Connection2Id == connection1Id && typesPair.Connection1Id == connection2Id &&
            typesPair.ObjectType[typesPair.Connection2Id] == objectType1 && typesPair.ObjectType[typesPair.Connection1Id] == objectType2 ) )
        {
          linkedObjectTypesPair = typesPair;
          return true;
        }
      }
      linkedObjectTypesPair = null;
      return false;
    }
    
    /// <summary>
    /// Method that tries to retrieve existing object that includes given set of connections id and object types, if not - it is created and appended to collection.
    /// </summary>
    /// <param name="connection1Id">Id of the first connection.</param>
    /// <param name="connection2Id">Id of the second connection.</param>
    /// <param name="objectType1">Object type for the first connection.</param>
    /// <param name="objectType2">Object type for the second connection.</param>
    /// <param name="isNew">Set to true whether instance was created.</param>
    /// <returns>Existing or newly created types pair.</returns>
    public LinkedObjectTypesPair GetExistingOrCreateNewItem(
      Guid connection1Id,
      Guid connection2Id,
      string objectType1,
      string objectType2,
      out bool isNew
      )
    {
      // Throws before any lookup if the ids do not belong to the parent pair.
      ValidateConnectionIds( connection1Id, connection2Id );

      LinkedObjectTypesPair linkedObjectTypesPair;
      if( this.TryGetItem( connection1Id, connection2Id, objectType1, objectType2, out linkedObjectTypesPair ) )
      {
        isNew = false;
        return linkedObjectTypesPair;
      }
      else
      {
        // create and add
        linkedObjectTypesPair = new LinkedObjectTypesPair( connection1Id, connection2Id );
        linkedObjectTypesPair.ObjectType[connection1Id] = objectType1;
        linkedObjectTypesPair.ObjectType[connection2Id] = objectType2;
        this.Add( linkedObjectTypesPair );
        isNew = true;
        return linkedObjectTypesPair;
      }
    }

    protected override void InsertItem( int index, LinkedObjectTypesPair item )
    {
      ValidateConnectionIds( item.Connection1Id, item.Connection2Id );

      base.InsertItem( index, item );
      // The parent link is set only after the base insert succeeds, so a rejected item keeps its
      // previous parent id.
      item.LinkedConnectionsPairId = parent.Id;
    }

    protected override void SetItem( int index, LinkedObjectTypesPair item )
    {
      ValidateConnectionIds( item.Connection1Id, item.Connection2Id );

      base.SetItem( index, item );
      item.LinkedConnectionsPairId = parent.Id;
    }

    private void ValidateConnectionIds(Guid connection1Id, Guid connection2Id)
    {
      bool found = false;
      // Either order of the parent's two connection ids is accepted.
      if (connection1Id == parent.Connection1Id && connection2Id == parent.Connection2Id)
      {
        found = true;
      }
      else if (connection1Id == parent.Connection2Id && connection2Id == parent.Connection1Id)
      {
        found = true;
      }
      if (!found)
      {
        throw new InvalidOperationException();
      }
    }
  }
}
