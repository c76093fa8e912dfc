/*
 * Describes schema items by a name, an optional display name and case-insensitive metadata;
 * attribute definitions add a value type, a single-valued flag and an object-reference flag.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  public abstract class SchemaDefinitionBase
  {
    public SchemaDefinitionBase()
    {
    }

    internal SchemaDefinitionBase( string name, string displayName )
    {
      this.name = name ;

      // A display name that is empty or equal to the name is not stored, so DisplayName then
      // follows Name; e.g. ("mail", "mail") stores null, and renaming Name later changes
      // DisplayName too.
      if( ( !string.IsNullOrEmpty( displayName ) ) && ( displayName != name ) )
      {
        this.displayName = displayName ;
      }
    }

    public string Name
    {
      get
      {
        return ( name ) ;
      }

      set
      {
        name = value ;
      }
    }

    public string DisplayName
    {
      get
      {
        // Falls back to Name whenever no display name is stored, including after the setter is
        // given null or an empty string.
        return ( string.IsNullOrEmpty( displayName ) ? name : displayName ) ;
      }

      set
      {
        displayName = value ;
      }
    }

    public IDictionary<string, string> MetaData
    {
      get
      {
        return ( metaData ) ;
      }
    }

    private string name ;
    private string displayName ;
    /// <summary>
    /// Keys are compared ordinally and ignoring case, so "Owner" and "owner" address one entry.
    /// </summary>
    private readonly IDictionary<string, string> metaData = new Dictionary<string, string>( System.StringComparer.OrdinalIgnoreCase ) ;
  }

  public class AttributeSchemaDefinition : SchemaDefinitionBase
  {
    private bool _isObjectReference ;
    /// <summary>
    /// A definition created without settings is a single-valued string that is not an object
    /// reference.
    /// </summary>
    private QcAttributeType _type = QcAttributeType.String ;
    private bool _isSingleValued = true ;

    public AttributeSchemaDefinition()
    {
    }

    public AttributeSchemaDefinition( string name, string displayName ) : base( name, displayName )
    {
    }

    public QcAttributeType Type
    {
      get
      {
        return ( _type ) ;
      }

      set
      {
        _type = value ;
      }
    }

    public bool IsSingleValued
    {
      get
      {
        return ( _isSingleValued ) ;
      }

      set
      {
        _isSingleValued = value ;
      }
    }

    public bool IsObjectReference
    {
      get
      {
        return ( _isObjectReference ) ;
      }

      set
      {
        _isObjectReference = value ;
      }
    }

    public override string ToString()
    {
      return ( Name ) ;
    }
  }
}
