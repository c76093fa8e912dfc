/*
 * Pairs a container with a scope entry type as an immutable data contract; the constructor sets
 * both values once, and they are serialized from the private fields.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  [DataContract]
  public class ScopeEntry
  {
    [DataMember]
    private readonly ContainerEntry container ;
    [DataMember]
    private readonly ScopeEntryType type ;


    public ScopeEntry( ContainerEntry container, ScopeEntryType type )
    {
      this.container = container ;
      this.type = type ;
    }

    public ContainerEntry Container
    {
      get
      {
        return container ;
      }
    }

    public ScopeEntryType Type
    {
      get
      {
        return type ;
      }
    }
  }
}
