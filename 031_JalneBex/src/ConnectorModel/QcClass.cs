/*
 * Describes a connector's schema. A class definition holds a name, a display name, an ordered list
 * of attribute definitions and a metadata map. Each attribute definition holds its value type, a
 * single-valued flag, an object-reference flag and its own metadata. Both types have copy
 * constructors, and these rebuild each metadata dictionary with the same case-insensitive
 * comparer, so lookups behave the same in the copy.
 */
using System;
using System.Collections.Generic;

namespace JalneBex.ConnectorModel
{
  [Serializable]
  public class AttributeSchemaDefinition
  {
    private String _name;
    private String _displayName;
    private QcAttributeType _type;
    private Boolean _isSingleValued;
    private Boolean _isObjectReference;
    private readonly IDictionary<string, string> _metaData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public AttributeSchemaDefinition()
    {}

    /// <summary>
    /// Copies every field, and the metadata gets a new dictionary, so later edits to either
    /// object's MetaData stay separate. A null argument throws NullReferenceException.
    /// </summary>
    public AttributeSchemaDefinition(AttributeSchemaDefinition from)
    {
      _name = from._name;
      _displayName = from._displayName;
      _type = from._type;
      _isSingleValued = from._isSingleValued;
      _isObjectReference = from._isObjectReference;
      _metaData = new Dictionary<string, string>(from._metaData, StringComparer.OrdinalIgnoreCase);
    }

    public String Name
    {
      get { return _name; }
      set { _name = value; }
    }
    public String DisplayName
    {
      get { return _displayName; }
      set { _displayName = value; }
    }
    public QcAttributeType Type
    {
      get { return _type; }
      set { _type = value; }
    }
    public Boolean IsSingleValued
    {
      get { return _isSingleValued; }
      set { _isSingleValued = value; }
    }

    /// <summary>True for an attribute whose values name other objects.</summary>
    public Boolean IsObjectReference
    {
      get { return _isObjectReference; }
      set { _isObjectReference = value; }
    }

    /// <summary>Connector-specific facts about the attribute, keyed case-insensitively.</summary>
    public IDictionary<string, string> MetaData
    {
      // There is only a getter, so callers add or change entries in place but cannot swap the
      // dictionary itself.
      get { return _metaData; }
    }
  }

  [Serializable]
  public class ClassSchemaDefinition
  {
    private String name;
    private String displayName;
    private readonly IList<AttributeSchemaDefinition> attributes;
    private readonly IDictionary<string, string> metaData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A capacity of 0 gives an empty list that grows on the first add.
    /// </summary>
    public ClassSchemaDefinition()
      : this(0)
    {}

    /// <summary>
    /// The attribute list is new but holds the same AttributeSchemaDefinition objects, so editing
    /// an attribute through the copy also edits it in the source. Only the list and the metadata
    /// are independent.
    /// </summary>
    public ClassSchemaDefinition(ClassSchemaDefinition from)
    {
      name = from.name;
      displayName = from.displayName;
      attributes = new List<AttributeSchemaDefinition>(from.attributes);
      metaData = new Dictionary<string, string>(from.metaData, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The capacity only pre-sizes the list, and Attributes still starts empty. A negative value
    /// throws ArgumentOutOfRangeException from List.
    /// </summary>
    public ClassSchemaDefinition(int attributesCountCapacity)
    {
      attributes = new List<AttributeSchemaDefinition>(attributesCountCapacity);
    }

    public String Name
    {
      get { return (name); }
      set { name = (value); }
    }
    public String DisplayName
    {
      get { return (displayName); }
      set { displayName = (value); }
    }

    public IList<AttributeSchemaDefinition> Attributes
    {
      get { return (attributes); }
    }

    /// <summary>Connector-specific facts about the class, keyed case-insensitively.</summary>
    public IDictionary<string, string> MetaData
    {
      get { return metaData; }
    }
  }
}
