using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.UnifiedConnectorModel;
using VI.Base;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    /// <summary>
    /// Hooks of one computed or pseudo attribute into the native operations; each hook does nothing
    /// unless a handler overrides it.
    /// </summary>
    public abstract class AttributeHandler
    {
        protected static readonly Logger Log = LogManager.GetCurrentClassLogger();

        protected AttributeHandler(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public virtual void HandlePreSearch(QcAttributeNameCollection requestedAttributes) { }

        public virtual void HandlePreGet(QcAttributeNameCollection requestedAttributes) { }

        public virtual void HandlePostGet(QcAttributeNameCollection requestedAttributes, IValueProvider dbObj, OimSimpleObject result) { }

        public virtual void HandlePreCreate(QcAttributeModificationCollection attributes) { }

        public virtual void HandlePreModify(QcAttributeModificationCollection attributes) { }

        protected bool IsAttributePresent(IEnumerable<string> requestedAttributes)
        {
            return requestedAttributes != null && requestedAttributes.Contains(Name, StringComparer.OrdinalIgnoreCase);
        }

        protected static bool IsParametersValid(IValueProvider dbObj, OimSimpleObject result)
        {
            return dbObj != null && result != null;
        }

        /// <summary>Takes the pseudo attribute's single string value out of the request.</summary>
        protected static string TakeValue(QcAttributeModificationCollection attributes, string name)
        {
            var attr = attributes[name];
            if (attr == null)
                return null;
            attributes.Remove(name);
            return attr.Values != null && attr.Values.Count > 0 ? attr.Values[0] as string : null;
        }

        /// <summary>
        /// The foreign key column of objectClass that points to parentTable; a configured primary
        /// link wins where several columns do.
        /// </summary>
        protected static AeRelation FindParentRelation(OimSchema schema, ChildRelation priority, string objectClass, string parentTable)
        {
            var parents = schema.GetParentsForChild(objectClass);
            if (parents == null)
                return null;
            var candidates = parents.Where(r => string.Equals(r.Parent.TableName, parentTable, StringComparison.OrdinalIgnoreCase)).ToList();
            if (priority != null)
            {
                var primary = candidates.FirstOrDefault(r => { var la = priority.GetLinkedAttribute(r.Child.Name); return la != null && la.PrimaryLink; });
                if (primary != null)
                    return primary;
            }
            return candidates.FirstOrDefault();
        }
    }

    public class AttributeHandlerCollection : List<AttributeHandler>
    {
    }

    /// <summary>
    /// Exposes a column's value under another (pseudo) attribute name; the column is read with the
    /// object whenever the pseudo attribute is requested.
    /// </summary>
    public class CopyAttributeAttributeHandler : AttributeHandler
    {
        private readonly string _source;

        public CopyAttributeAttributeHandler(string sourceColumn, string targetName)
            : base(targetName)
        {
            _source = sourceColumn;
        }

        public override void HandlePreSearch(QcAttributeNameCollection requestedAttributes) { AddSource(requestedAttributes); }

        public override void HandlePreGet(QcAttributeNameCollection requestedAttributes) { AddSource(requestedAttributes); }

        private void AddSource(QcAttributeNameCollection requestedAttributes)
        {
            if (IsAttributePresent(requestedAttributes) && !requestedAttributes.Contains(_source))
                requestedAttributes.Add(_source);
        }

        public override void HandlePostGet(QcAttributeNameCollection requestedAttributes, IValueProvider dbObj, OimSimpleObject result)
        {
            object value;
            if (IsAttributePresent(requestedAttributes) && result != null && result.Attributes.TryGetValue(_source, out value))
                result[Name] = value;
        }
    }

    /// <summary>
    /// Fills "__oimParentPath__" with the object key of the object's nearest parent; the parent key
    /// columns are read with the object.
    /// </summary>
    public class ParentPathAttributeHandler : AttributeHandler
    {
        private readonly string _objectClass;
        private readonly BrowseManager _browseManager;

        public ParentPathAttributeHandler(string objectClass, BrowseManager browseManager)
            : base("__oimParentPath__")
        {
            _objectClass = objectClass;
            _browseManager = browseManager;
        }

        public override void HandlePreSearch(QcAttributeNameCollection requestedAttributes) { AddParentAttributes(requestedAttributes); }

        public override void HandlePreGet(QcAttributeNameCollection requestedAttributes) { AddParentAttributes(requestedAttributes); }

        private void AddParentAttributes(QcAttributeNameCollection requestedAttributes)
        {
            if (!IsAttributePresent(requestedAttributes) || string.IsNullOrEmpty(_objectClass))
                return;
            requestedAttributes.AddRange(_browseManager.GetParentAttributes(_objectClass).Where(a => !requestedAttributes.Contains(a)));
        }

        public override void HandlePostGet(QcAttributeNameCollection requestedAttributes, IValueProvider dbObj, OimSimpleObject result)
        {
            if (!IsAttributePresent(requestedAttributes) || !IsParametersValid(dbObj, result) || result.ParentPath != null)
                return;
            var parents = _browseManager.GetParentsForObjectForce(result);
            var nearest = parents.Where(p => p.Count > 0).Select(p => p[0].Root).FirstOrDefault();
            if (nearest != null)
                result[Name] = nearest.XObjectKey;
        }
    }

    /// <summary>
    /// Turns the requested parent path of a new object into the value of its foreign key column that
    /// points to the parent's table.
    /// </summary>
    public class CreateParentAttributeHandler : AttributeHandler
    {
        private readonly string _objectClass;
        private readonly OimSchema _schema;
        private readonly BrowseManager _browseManager;

        public CreateParentAttributeHandler(string objectClass, OimSchema schema, BrowseManager browseManager)
            : base("__oimNewParentPath__")
        {
            _objectClass = objectClass;
            _schema = schema;
            _browseManager = browseManager;
        }

        public override void HandlePreCreate(QcAttributeModificationCollection attributes)
        {
            var parentPath = TakeValue(attributes, Name);
            var parentId = DomainXObjectKey.GetRealXObjectKey(OimObjectId.Create(parentPath));
            if (OimObjectId.IsNullOrEmpty(parentId))
                return;
            var relation = FindParentRelation(_schema, null, _objectClass, parentId.TableName);
            if (relation == null)
            {
                LogUtils.DebugLog(Log, "[CreateParentAttributeHandler]: no column of '{0}' points to '{1}'", _objectClass, parentId.TableName);
                return;
            }
            // A value the request gives for the column itself wins.
            if (!attributes.Contains(relation.Child.Name))
                attributes.Add(new QcAttributeModification(relation.Child.Name, QcAttributeType.String, new[] { parentId.PK }, QcAttributeOperation.Replace));
        }
    }

    /// <summary>
    /// Moves an object: the foreign key column that points to the new parent's table gets the new
    /// parent's key, and the column that pointed to the old parent is cleared when it is another one.
    /// </summary>
    public class MoveObjectAttributeHandler : AttributeHandler
    {
        private readonly OimObjectId _target;
        private readonly string _oldParentPath;
        private readonly OimSchema _schema;
        private readonly ChildRelationCollection _childRelations;

        public MoveObjectAttributeHandler(OimObjectId target, string oldParentPath, OimSchema schema, ChildRelationCollection childRelations)
            : base("__oimNewParentPath__")
        {
            _target = target;
            _oldParentPath = oldParentPath;
            _schema = schema;
            _childRelations = childRelations;
        }

        public override void HandlePreModify(QcAttributeModificationCollection attributes)
        {
            var newParent = DomainXObjectKey.GetRealXObjectKey(OimObjectId.Create(TakeValue(attributes, Name)));
            if (OimObjectId.IsNullOrEmpty(newParent))
                throw new OimException(string.Format(Strings.CannotMoveObject, _target));
            var priority = _childRelations == null ? null : _childRelations.GetRelation(_target.TableName);
            var relation = FindParentRelation(_schema, priority, _target.TableName, newParent.TableName);
            if (relation == null)
                throw new OimException(string.Format(Strings.CannotMoveObject, _target));
            attributes.Add(new QcAttributeModification(relation.Child.Name, QcAttributeType.String, new[] { newParent.PK }, QcAttributeOperation.Replace));

            var oldParent = DomainXObjectKey.GetRealXObjectKey(OimObjectId.Create(_oldParentPath));
            if (OimObjectId.IsNullOrEmpty(oldParent))
                return;
            var oldRelation = FindParentRelation(_schema, priority, _target.TableName, oldParent.TableName);
            if (oldRelation != null && !string.Equals(oldRelation.Child.Name, relation.Child.Name, StringComparison.OrdinalIgnoreCase))
                attributes.Add(new QcAttributeModification(oldRelation.Child.Name, QcAttributeType.String, new string[0], QcAttributeOperation.Replace));
        }
    }

    /// <summary>
    /// Writes the password that the service sends under the connector's password pseudo attribute
    /// to the column configured for the object class; without one the password is dropped.
    /// </summary>
    public class PwdAttributeHandler : AttributeHandler
    {
        private readonly string _objectClass;
        private readonly PwdAttrDefCollection _pwdAttributes;

        public PwdAttributeHandler(string objectClass, PwdAttrDefCollection pwdAttributes)
            : base(Constants.PwdAttribute)
        {
            _objectClass = objectClass;
            _pwdAttributes = pwdAttributes;
        }

        public override void HandlePreCreate(QcAttributeModificationCollection attributes) { MapPassword(attributes); }

        public override void HandlePreModify(QcAttributeModificationCollection attributes) { MapPassword(attributes); }

        private void MapPassword(QcAttributeModificationCollection attributes)
        {
            var pwd = attributes[Name];
            if (pwd == null)
                return;
            attributes.Remove(Name);
            var column = _pwdAttributes == null ? null : _pwdAttributes.GetAttributeForClass(_objectClass);
            if (string.IsNullOrEmpty(column))
            {
                LogUtils.DebugLog(Log, "[PwdAttributeHandler]: no password attribute for class '{0}'", _objectClass);
                return;
            }
            attributes.Add(new QcAttributeModification(column, QcAttributeType.String, pwd.Values, pwd.Operation));
        }
    }
}
