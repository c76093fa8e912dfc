/*
 * Holds the parameters of one import: the object type, an opaque cookie and two collections. The
 * attribute-name and scope collections are created once and exposed without setters, so callers
 * fill them in place and every reader sees the same instances.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  public class ImportContext
  {
    public ImportContext()
    {
    }

    public string ObjectType
    {
      get
      {
        return ( objectType ) ;
      }
      set
      {
        objectType = value ;
      }
    }

    public QcAttributeNameCollection AttributesToLoad
    {
      get
      {
        return ( attributesToLoad ) ;
      }
    }

    public IList<ScopeEntry> ScopeConfiguration
    {
      get
      {
        return ( scopeConfiguration ) ;
      }
    }

    public string ImportCookie
    {
      get
      {
        return ( importCookie ) ;
      }

      set
      {
        importCookie = value ;
      }
    }

    private string objectType ;
    private string importCookie ;
    private readonly QcAttributeNameCollection attributesToLoad = new QcAttributeNameCollection() ;
    private readonly IList<ScopeEntry> scopeConfiguration = new List<ScopeEntry>() ;
  }
}
