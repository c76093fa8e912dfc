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

    public AttributeSchemaDefinition()
    {}

    /// <summary>
    /// Copies all four fields. from must not be null.
    /// </summary>
    public AttributeSchemaDefinition(AttributeSchemaDefinition from)
    {
      _name = from._name;
      _displayName = from._displayName;
      _type = from._type;
      _isSingleValued = from._isSingleValued;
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
  }

  [Serializable]
  public class ClassSchemaDefinition
  {
    private String name;
    private String displayName;
    private readonly IList<AttributeSchemaDefinition> attributes;

    /// <summary>
    /// Starts with an empty attribute list of zero capacity.
    /// </summary>
    public ClassSchemaDefinition()
      : this(0)
    {}

    public ClassSchemaDefinition(ClassSchemaDefinition from)
    {
      name = from.name;
      displayName = from.displayName;
      // Copies the list but not its items. Both definitions then share the same
      // AttributeSchemaDefinition objects, so editing one attribute shows in both.
      attributes = new List<AttributeSchemaDefinition>(from.attributes);
    }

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

    /// <summary>
    /// The list itself is never replaced, but callers may add or remove items through it.
    /// </summary>
    public IList<AttributeSchemaDefinition> Attributes
    {
      get { return (attributes); }
    }
  }
}
