using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
  /// <summary>
  /// Represents collection of mapping rules.
  /// </summary>
  public class MappingRuleCollection : ConfigurationObjectsKeyedCollection<Guid, MappingRule>
  {
    private readonly LinkedObjectTypesPair parent;

    internal MappingRuleCollection( LinkedObjectTypesPair parent )
      : base( rule => rule.Id )
    {
      this.parent = parent;
    }

    protected override void ValidateItem( MappingRule item )
    {
      base.ValidateItem( item );
      // A rule must have been created for this exact types pair; an equal but different instance
      // is rejected.
      if( !Object.ReferenceEquals( parent, item.Parent ) )
      {
        throw new ArgumentException( "invalid mapping rule", "item.Parent" );
      }
    }
  }
}
