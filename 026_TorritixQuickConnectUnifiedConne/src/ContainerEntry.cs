/*
 * Carries a container's identity, display text, type, path and description as a data contract.
 * Serialization targets the private fields, so renaming a field changes the contract even when its
 * property stays the same. When created through the constructor, ParentPrintablePath and
 * Description start as empty strings while the other four start null; every property is a plain
 * read/write pass-through.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  [DataContract]
  public class ContainerEntry
  {
    public ContainerEntry()
    {
    }

    public string Id
    {
      get
      {
        return _id ;
      }
      set
      {
        _id = value ;
      }
    }

    public string DisplayName
    {
      get
      {
        return _displayName ;
      }
      set
      {
        _displayName = value ;
      }
    }

    public string ObjectType
    {
      get
      {
        return _objectType ;
      }
      set
      {
        _objectType = value ;
      }
    }

    public string Path
    {
      get
      {
        return _path ;
      }
      set
      {
        _path = value ;
      }
    }

    public string ParentPrintablePath
    {
      get
      {
        return _parentPrintablePath ;
      }
      set
      {
        _parentPrintablePath = value ;
      }
    }

    public string Description
    {
      get
      {
        return _description ;
      }
      set
      {
        _description = value ;
      }
    }

    [DataMember]
    private string _id ;
    [DataMember]
    private string _displayName ;
    [DataMember]
    private string _objectType ;
    [DataMember]
    private string _path ;
    [DataMember]
    private string _parentPrintablePath = string.Empty ;
    [DataMember]
    private string _description = string.Empty ;
  }
}
