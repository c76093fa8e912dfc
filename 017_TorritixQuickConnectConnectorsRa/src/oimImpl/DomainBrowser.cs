/*
 * Loads, once per instance, every row of the relation's child table whose Parent.Name attribute is
 * one of the given values. It groups those rows by the parent id built from their Child.Name
 * attribute. OneLevelBrowse then answers from these two case-insensitive caches without further
 * searches. Rows without an id are dropped, and each kept row gets its PK copied into
 * __unsObjectId__.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class DomainBrowser
    {
        private readonly OimOperations _op;
        private readonly AeRelation _pcRelation;
        private readonly IEnumerable<string> _objects;

        public DomainBrowser(OimOperations operations, AeRelation pcRelation, IEnumerable<string> objects)
        {
            _op = operations;
            _pcRelation = pcRelation;
            _objects = objects;
        }


        #region Fields

        /// <summary>
        /// Rows keyed by XObjectKey; a later row with the same key replaces an earlier one.
        /// </summary>
        private Dictionary<string, OimSimpleObject> _rawObjects = null;
        /// <summary>
        /// Maps a parent XObjectKey to child XObjectKeys in search order; rows with no parent value
        /// are filed under the key of OimObjectId.Empty.
        /// </summary>
        private Dictionary<string, List<String>> _objectsByParentKey = null;
        private bool _loaded = false;

        #endregion


        #region Load/Initialize

        private void Load()
        {
            if (!_loaded)
            {
                Reload();
            }
        }

        private void Reload()
        {
            _rawObjects = new Dictionary<string, OimSimpleObject>(StringComparer.OrdinalIgnoreCase);
            _objectsByParentKey = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            RawLoad();

            _loaded = true;
        }

        #endregion

        /// <summary>
        /// A null key is treated as the empty string, and an unknown parent yields nothing.
        /// </summary>
        public IEnumerable<OimSimpleObject> OneLevelBrowse(string rootXKey)
        {
            #region Validate

            Load();

            #endregion

            string chkRootXKey = rootXKey ?? string.Empty;

            List<string> boundObjs;

            _objectsByParentKey.TryGetValue(chkRootXKey, out boundObjs);

            if (boundObjs == null)
            {
                yield break;
            }

            foreach (string value in boundObjs)
            {
                OimSimpleObject o;
                if (_rawObjects.TryGetValue(value, out o))
                {
                    yield return o;
                }
            }
        }


        #region Load
        private void RawLoad()
        {
            #region Search Context
            SearchObjectContext searchContext = new SearchObjectContext(
                _pcRelation.Child.TableName,
                _op.DefaultFullSync);

            searchContext.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);

            searchContext.RequestedAttributes.Add(_pcRelation.Child.Name);

            // Restricts the search to rows whose Parent.Name value is in _objects. The Child.Name
            // attribute is requested because it holds the parent link read below.
            searchContext.Condition = OimSearchCondition.CreateClause(
                _pcRelation.Parent.Name, OimSearchOperator.In, OimValType.String,
                _objects);
            #endregion

            foreach (OimSimpleObject simpleobject in _op.Search(searchContext))
            {
                // 如果无ObjecyId则忽略
                if (OimObjectId.IsNullOrEmpty(simpleobject.Id))
                {
                    continue;
                }

                simpleobject["__unsObjectId__"] = simpleobject.Id.PK;

                // 加入列表
                _rawObjects[simpleobject.Id.XObjectKey] = simpleobject;

                // 组织父子缓存
                var tmpField = simpleobject[_pcRelation.Child.Name] as string;
                OimObjectId parentId = OimObjectId.Empty;
                if (!string.IsNullOrEmpty(tmpField))
                {
                    // For example, a row whose Child.Name value is 42 is filed under the
                    // XObjectKey of id 42 in the parent table.
                    parentId = OimObjectId.Create(_pcRelation.Parent.TableName, tmpField);
                }
                List<string> childrenSet;
                if (!_objectsByParentKey.TryGetValue(parentId.XObjectKey, out childrenSet))
                {
                    _objectsByParentKey.Add(
                        parentId.XObjectKey, childrenSet = new List<string>());
                }
                childrenSet.Add(simpleobject.Id.XObjectKey);
            }

            return;
        }

        #endregion
    }
}
