/*
 * Presents one table as a browsable tree under a synthetic root node, where each row's parent is
 * named by a single linked attribute, and answers which ancestors a row has. All state is cached
 * lazily. Load builds the root node and three case-insensitive dictionaries once. OneLevelBrowse
 * and Lookup then fill the object cache from searches or single fetches, and GetParents walks each
 * object's ParentPath upward. Every fetched row gets a __oimParentPath__ value holding its
 * parent's XObjectKey, or the root's. OneLevelBrowse, Lookup and GetParents call Load first,
 * because the caches are null until then.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;
using NLog;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class CustomBrowser : ITreeBrowser, IParents
    {
        private readonly string _nsName;
        private readonly OimOperations _op;
        private readonly ParentToChildRelation _parenttochild;
        private readonly string _table;
        private readonly string _parentToChildAttribute = String.Empty;
        public CustomBrowser(OimOperations operations, string nsName, string table,
                             ParentToChildRelation parenttochild)
        {
            _nsName = nsName;
            _table = table;
            _parenttochild = parenttochild;
            _op = operations;

            // Only a relation with exactly one child relation carrying exactly one linked
            // attribute names the parent column. Any other shape leaves the attribute empty, which
            // stops LoadChildNodes from searching below non-root nodes.
            if (_parenttochild != null && _parenttochild.ChildRelations != null && _parenttochild.ChildRelations.Length == 1
                    && _parenttochild.ChildRelations[0].LinkedAttributes != null && _parenttochild.ChildRelations[0].LinkedAttributes.Length == 1)
            {
                _parentToChildAttribute = _parenttochild.ChildRelations[0].LinkedAttributes[0].Name;
            }
        }

        #region fields

        /// <summary>
        /// Maps a parent XObjectKey to the XObjectKeys of its children and is filled by
        /// LoadChildNodes; all three dictionaries compare keys case-insensitively.
        /// </summary>
        private Dictionary<string, List<string>> _childrenByParent;
        private bool _loaded;
        private OimSimpleObject _nsRootNode;
        /// <summary>
        /// Maps a child XObjectKey to its ancestors' keys, nearest first, and is filled by
        /// FindParents; an empty list also marks a key that was already looked up.
        /// </summary>
        private Dictionary<string, List<String>> _parentsByChild;
        /// <summary>
        /// Holds every row fetched so far, keyed by XObjectKey; the first copy stored for a key is
        /// kept.
        /// </summary>
        private Dictionary<string, OimSimpleObject> _rawObjects;

        #endregion

        private readonly Logger log = LogManager.GetCurrentClassLogger();

        #region ITreeBrowser Members

        /// <summary>
        /// Yields the direct children of root. They come from _childrenByParent when that parent
        /// was already browsed; otherwise they come from a search through LoadChildNodes, which
        /// fills the cache as it is enumerated.
        /// </summary>
        public IEnumerable<OimSimpleObject> OneLevelBrowse(OimObjectId root)
        {
            Load();
            // An empty root means the top of the tree, so the synthetic root node is yielded
            // first, followed by the top-level rows.
            if (OimObjectId.IsNullOrEmpty(root))
            {
                yield return _nsRootNode;
            }
            var rootXKey = string.Empty;
            if (!OimObjectId.IsNullOrEmpty(root))
            {
                rootXKey = root.XObjectKey;
            }
            List<string> res;
            if (_childrenByParent.TryGetValue(rootXKey, out res))
            {
                foreach (string key in res)
                {
                    OimSimpleObject obj;
                    // Keys that have no entry in _rawObjects are skipped.
                    if (_rawObjects.TryGetValue(key, out obj))
                    {
                        yield return obj;
                    }
                }
            }
            else
            {
                // On a cache miss an empty root is replaced by the root node's id, so top-level
                // rows are searched and stored under the root's key.
                foreach (OimSimpleObject obj in LoadChildNodes(OimObjectId.IsNullOrEmpty(root) ? _nsRootNode.Id : root))
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Answers from the cache first, including the root node itself, and fetches the row only
        /// on a miss; the fetched row is cached, so a second lookup of the same id hits.
        /// </summary>
        public OimSimpleObject Lookup(OimObjectId id)
        {
            Load();
            OimSimpleObject obj = GetFromRaw(id);
            if (obj != null)
            {
                return obj;
            }
            return GetByXobjectKey(id);

        }

        /// <summary>
        /// Get the OimSimpleObject by the objId.XObjectKey,
        /// which actually not getting by XObjectKey,
        /// but by XUID.
        /// </summary>
        private OimSimpleObject GetByXobjectKey(OimObjectId objID)
        {
            // Only ids from the root node's object class can be fetched here; any other table
            // returns null without a call.
            if (objID.TableName == null || string.Compare(objID.TableName, _nsRootNode.ObjectClass, true) != 0)
            {
                return null;
            }

            GetObjectContext ctx = new GetObjectContext(objID, _op.DefaultFullSync);
            // The parent attribute is requested so the parent link can be read from the result.
            ctx.RequestedAttributes.Add(_parentToChildAttribute);
            ctx.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);

            try
            {
                OimSimpleObject res = _op.Get(ctx);
                object parentKeyField;
                // The parent link is the parent's PK in the same table. A row whose link is empty,
                // names itself, or names a parent that cannot be fetched is hung directly under
                // the root.
                if (res.Attributes.TryGetValue(_parentToChildAttribute, out parentKeyField) &&
                        !string.IsNullOrEmpty((string)parentKeyField))
                {
                    var parObj = OimObjectId.Create(_nsRootNode.ObjectClass, (string)parentKeyField);
                    if (objID != parObj)
                    {
                        GetObjectContext ctxParentObj = new GetObjectContext(OimObjectId.Create(_nsRootNode.ObjectClass,
                            (string)parentKeyField), _op.DefaultFullSync);
                        // The parent is fetched only to confirm it exists; it is not added to the
                        // cache.
                        OimSimpleObject pObj = _op.Get(ctxParentObj);
                        if (pObj != null)
                        {
                            res["__oimParentPath__"] = pObj.Id.XObjectKey;
                        }
                        else
                        {
                            res["__oimParentPath__"] = _nsRootNode.Id.XObjectKey;
                        }
                    }
                    else
                    {
                        res["__oimParentPath__"] = _nsRootNode.Id.XObjectKey;
                    }
                }
                else
                {
                    res["__oimParentPath__"] = _nsRootNode.Id.XObjectKey;
                }
                AddToRawObjects(res);
                return res;
            }
            catch (Exception ex)
            {
                // Any failure of the fetch is logged at debug level and reported as null, which
                // callers treat as not found.
                LogUtils.DebugLog(log, "CustomBrowser.GetByXobjectKey Exception: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Cache-only lookup: returns null for an empty id, the synthetic root for the root's id,
        /// and otherwise the entry under the id's XObjectKey, or null if there is none.
        /// </summary>
        private OimSimpleObject GetFromRaw(OimObjectId id)
        {
            if (OimObjectId.IsNullOrEmpty(id))
            {
                return null;
            }
            if (id == _nsRootNode.Id)
            {
                return _nsRootNode;
            }
            var objId = string.Empty;
            if (!OimObjectId.IsNullOrEmpty(id))
            {
                objId = id.XObjectKey;
            }
            OimSimpleObject res;
            return _rawObjects.TryGetValue(objId, out res) ? res : null;
        }

        #endregion

        #region IParents Members

        /// <summary>
        /// Returns one ancestor chain per parent path. The list is empty for an empty id.
        /// </summary>
        public List<OimParentNodeCollection> GetParents(OimObjectId objId, ChildRelation priorityRelation)
        {
            Load();
            var result = new List<OimParentNodeCollection>();
            if (OimObjectId.IsNullOrEmpty(objId))
            {
                return result;
            }

            // With no relation configured, every row of the table sits directly under the root, so
            // the chain holds only the root id; rows of other tables get no chain.
            if (_parenttochild == null)
            {   //flat ns
                if (string.Equals(_table, objId.TableName, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(new OimParentNodeCollection(null, _nsRootNode.Id));
                }
            }
            else
            {
                // A configured relation goes through FindParents even when it left the attribute
                // empty, and FindParents adds at most one chain.
                FindParents(objId, new OimParentNodeCollection(_parentToChildAttribute), result);
            }
            return result;
        }

        /// <summary>
        /// This browser offers no forced parent lookup; callers get NotSupportedException.
        /// </summary>
        public List<OimParentNodeCollection> GetParentsForce(OimSimpleObject obj, ChildRelation priorityRelation)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Builds one chain for id. It copies parentsChain, appends each cached ancestor nearest
        /// first, ends with the root id and adds the chain to result. Ids of another table, empty
        /// ids and the root itself add nothing.
        /// </summary>
        private void FindParents(OimObjectId id, OimParentNodeCollection parentsChain, List<OimParentNodeCollection> result)
        {
            if (OimObjectId.IsNullOrEmpty(id) || string.IsNullOrEmpty(id.TableName) || string.Compare(id.TableName, _nsRootNode.ObjectClass, true) != 0)
            {
                return;
            }
            if (id == _nsRootNode.Id)
            {
                return;
            }
            var myChain = new OimParentNodeCollection(parentsChain);

            List<string> parents;
            if (!_parentsByChild.TryGetValue(id.XObjectKey, out parents))
            {   // 如果在缓存中未找到，则在底层网络中查找
                parents = new List<string>();
                // An empty list is cached before the lookup, so a row that cannot be fetched, or
                // that sits directly under the root, is not fetched again on the next call.
                _parentsByChild[id.XObjectKey] = new List<string>();
                // The row itself is fetched into the cache if needed, which also sets its parent
                // path.
                OimSimpleObject obj = GetFromRaw(id) ?? GetByXobjectKey(id);
                if (obj != null)
                {
                    // A row whose parent path is the root needs no walk, and its chain gets only
                    // the root appended.
                    if (!string.Equals(obj.ParentPath, _nsRootNode.Id.XObjectKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // Walks parent paths upward until one points at the root, collecting each
                        // ancestor's key nearest first. The id itself is left out if a parent path
                        // loops back to it. The walk stops at a missing ancestor, a missing parent
                        // path or a key already visited.
                        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        visited.Add(id.XObjectKey);
                        do
                        {
                            if (obj.ParentPath == null)
                            {
                                break;
                            }
                            OimObjectId idPath = OimObjectId.Create(obj.ParentPath);
                            OimSimpleObject ret = (GetFromRaw(idPath) ?? GetByXobjectKey(idPath));
                            if (ret == null || !visited.Add(ret.Id.XObjectKey))
                            {
                                break;
                            }
                            if (ret.Id != id)
                            {
                                parents.Add(ret.Id.XObjectKey);
                            }
                            obj = ret;
                        }
                        while (string.Compare(obj.ParentPath, _nsRootNode.Id.XObjectKey, StringComparison.OrdinalIgnoreCase) != 0 || obj.ParentPath == null);
                        // The walked list replaces the placeholder, even when the walk was cut
                        // short.
                        _parentsByChild[id.XObjectKey] = parents;
                    }
                }
            }
            // Only ancestors present in _rawObjects become chain entries; the walk above caches
            // each ancestor it reaches.
            if (parents != null && parents.Count != 0 && (parents[0] != String.Empty))
            {
                foreach (string key in parents)
                {
                    OimSimpleObject retObj;
                    if (_rawObjects.TryGetValue(key, out retObj))
                    {
                        myChain.Add(retObj.Id);
                    }
                }
            }
            // The root always closes the chain, so a row with no known ancestors yields the copied
            // chain plus the root.
            myChain.Add(_nsRootNode.Id);
            result.Add(myChain);

        }

        /// <summary>
        /// Keeps the first object stored per key, so a later fetch of the same row does not replace
        /// the cached copy or its parent path.
        /// </summary>
        private void AddToRawObjects(OimSimpleObject obj)
        {
            string xkey = obj.Id.XObjectKey;
            if (!_rawObjects.ContainsKey(xkey))
            {
                _rawObjects[xkey] = obj;
            }
        }

        /// <summary>
        /// Caches are built once per instance. Reload runs only from here, so fetched rows and
        /// child lists last as long as the browser does.
        /// </summary>
        private void Load()
        {
            if (!_loaded)
            {
                Reload();
            }
        }

        private void Reload()
        {
            // The root's id has the browsed table and an empty key, and the root object is built
            // from the namespace name.
            var nsrootId = OimObjectId.Create(_table, string.Empty);
            _nsRootNode = new OimSimpleObject(nsrootId, _nsName);
            _rawObjects = new Dictionary<string, OimSimpleObject>(StringComparer.OrdinalIgnoreCase);
            _childrenByParent = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            _parentsByChild = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            _loaded = true;
        }

        /// <summary>
        /// Searches the table for rows whose parent attribute equals the parent's PK. It records
        /// them as that parent's children and stamps each with the parent's key as
        /// __oimParentPath__. Nothing is searched for a non-root parent with an empty PK, or for
        /// any non-root parent when no parent attribute is configured.
        /// </summary>
        private IEnumerable<OimSimpleObject> LoadChildNodes(OimObjectId parentXKey)
        {
            if ((string.IsNullOrEmpty(parentXKey.PK) && parentXKey != _nsRootNode.Id) ||
                    (string.IsNullOrEmpty(_parentToChildAttribute) && !string.IsNullOrEmpty(parentXKey.PK)))
            {
                yield break;
            }

            var ctx = new SearchObjectContext(_table, _op.DefaultFullSync);
            ctx.RequestedAttributes.Add(_parentToChildAttribute);
            ctx.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
            // The compared value is null when the parent has no XObjectKey, and otherwise its PK,
            // which is empty for the root node.
            ctx.Condition = OimSearchCondition.CreateComparison(_parentToChildAttribute,
                OimSearchOperator.Equal,
                string.IsNullOrEmpty(parentXKey.XObjectKey) ? null : parentXKey.PK, OimValType.String);

            // Root-level children are filed under the root node's XObjectKey; other children are
            // filed under the parent's own key.
            string parKey = string.IsNullOrEmpty(parentXKey.PK) ? _nsRootNode.Id.XObjectKey : parentXKey.XObjectKey;
            // The list is replaced on every call and grows only as the caller enumerates, because
            // the method is an iterator.
            _childrenByParent[parKey] = new List<string>();

            foreach (OimSimpleObject obj in _op.Search(ctx))
            {
                obj["__oimParentPath__"] = parKey;
                AddToRawObjects(obj);
                _childrenByParent[parKey].Add(obj.Id.XObjectKey);

                yield return obj;
            }
        }
    }
}
