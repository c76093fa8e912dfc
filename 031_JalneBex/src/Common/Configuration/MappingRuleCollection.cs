/*
 * Keeps mapping rules keyed by their Id and, after the base validation, rejects any rule whose
 * Parent is not the exact LinkedObjectTypesPair instance passed to the constructor.
 */
using System;

namespace JalneBex.Common.Configuration
{
  /// <summary>
  /// Represents collection of mapping rules.
  /// </summary>
  public class MappingRuleCollection : Common.Collections.DenyNullsKeyedCollection<Guid, MappingRule>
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
      // This compares by reference rather than by value, so a separately built pair holding the
      // same values still fails.
      if( !Object.ReferenceEquals( parent, item.Parent ) )
      {
        throw new ArgumentException( "invalid mapping rule", "item.Parent" );
      }
    }
  }
}
