/*
 * Wraps one PowerShell result object. The constructor copies the object's non-null properties into
 * a dictionary, unwrapping nested PSObjects to their base values. It also finds the class schema
 * whose name equals the object class. GetQcObject builds a SystemEntry by looking up each
 * requested attribute in that schema and converting the stored value by its syntax, leaving out
 * attributes that yield no value. Subclasses supply Name and may change the conversion of single
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public abstract class LyncObject
    {
        protected readonly LyncConnection _connection;
        protected readonly LyncClassSchema _schema;

        public string ObjectClass { get; private set; }
        public abstract string Name { get; }

        public Dictionary<string, object> Properties { get; private set; }

        public virtual string Identity
        {
            // The indexer throws KeyNotFoundException when Identity is missing, and a null
            // Identity is never stored because AddProperties skips nulls.
            get { return (string)Properties["Identity"]; }
        }

        protected LyncObject(string objectClass, LyncConnection connection, PSObject psObject)
        {
            ObjectClass = objectClass;
            _connection = connection;
            // The class name must match exactly, including case.
            _schema = connection.Schema.Find(item => item.Name == objectClass);
            Properties = new Dictionary<string, object>();
            AddProperties(psObject);
        }

        public void AddProperties(PSObject psObject)
        {
            foreach (PSPropertyInfo prop in psObject.Properties)
            {
                // Null values are skipped, so a null property and a missing one look the same to
                // the lookups below.
                if (prop.Value != null)
                {
                    object value = prop.Value;
                    // Loops because a value may be wrapped in more than one PSObject layer.
                    while (value is PSObject)
                    {
                        value = ((PSObject)value).BaseObject;
                    }
                    // Dictionary.Add throws on a duplicate name, so a second AddProperties call
                    // that repeats a property fails.
                    Properties.Add(prop.Name, value);
                }
            }
        }

        public SystemEntry GetQcObject(QcAttributeNameCollection AttributesToLoad)
        {
            var se = new SystemEntry();
            se.Name = Name;
            se.ObjectType = ObjectClass;

            foreach (string attrName in AttributesToLoad)
            {
                // The name match is exact, and an attribute missing from the schema aborts the
                // whole entry.
                LyncAttributeSchema schema = _schema.Attributes.Find(item => item.Name == attrName);
                if (schema == null)
                {
                    throw new Exception(string.Format("AttributeSchema for attribute {0} not found", attrName));
                }
                QcAttribute qcAttr = GetQcAttribute(schema);
                // Null means the property has no value, and the attribute is then left out of the
                // entry.
                if (qcAttr != null)
                {
                    se.Attributes.Add(qcAttr);
                }
            }
            return se;
        }
        protected bool IsPropertyHasValue(string name)
        {
            object value;
            // True only when the key exists and its value is not null.
            return Properties.TryGetValue(name, out value) && value != null;
        }

        public object GetProperty(string name)
        {
            object value;
            // A missing name leaves value null, which is returned.
            Properties.TryGetValue(name, out value);
            return value;
        }

        public virtual QcAttribute GetQcAttribute(LyncAttributeSchema schema)
        {
            string name = schema.Name;
            // These three names are served from the object itself, whatever their case or syntax
            // in the schema.
            switch (name.ToLower())
            {
                case "objectclass":
                    return new QcAttribute(name, ObjectClass);
                case "identity":
                    return new QcAttribute(name, Identity);
                case "name":
                    return new QcAttribute(name, Name);
            }
            object value = GetProperty(name);
            switch (schema.Syntax)
            {
                case LyncAttributeType.Boolean:
                    if (value == null)
                    {
                        return null;
                    }
                    return new QcAttribute(name, (bool)value);

                case LyncAttributeType.String:
                    // A missing or empty string is left out rather than returned as empty.
                    if (string.IsNullOrEmpty((string)value))
                    {
                        return null;
                    }
                    return new QcAttribute(name, (string)value);

                case LyncAttributeType.Policy:
                    string policyName;
                    // An unset policy is reported as LyncConnection.DefaultPolicy, so a Policy
                    // attribute is always present.
                    if (string.IsNullOrEmpty((string)value))
                    {
                        policyName = LyncConnection.DefaultPolicy;
                    }
                    else
                    {
                        policyName = (string)value;
                    }
                    return new QcAttribute(name, policyName);
            }
            // Any other syntax, such as User, ends here.
            throw new Exception();
        }
    }
}
