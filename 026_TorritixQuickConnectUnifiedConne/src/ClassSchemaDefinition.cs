namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  /// <summary>
  /// Schema of one object class: its name, display name and metadata. Connectors that list a
  /// class's attributes subclass it.
  /// </summary>
  public class ClassSchemaDefinition : SchemaDefinitionBase
  {
    public ClassSchemaDefinition()
    {
    }

    public ClassSchemaDefinition( string name, string displayName ) : base( name, displayName )
    {
    }

    public override string ToString()
    {
      return ( Name ) ;
    }
  }
}
