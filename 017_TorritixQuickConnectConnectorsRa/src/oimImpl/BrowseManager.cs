/*
 * Answers browse, lookup, import and parent queries by combining a UnsTreeBrowser, one
 * CustomBrowser per configured namespace and an OimObjectSearch. Parent chains are assembled in
 * three steps: the tree browser's own parents come first, then the searcher's chains are extended
 * upward through the tree browser, and finally each custom browser's parents are appended. The
 * combined list is then cut down by the primary-link rule and by suffix repetition. Import streams
 * objects lazily, filters them by scope through those parent chains, and records the newest
 * XDateUpdated in the import cookie once enumeration ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Connectors;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class BrowseManager
    {
        /// <summary>
        /// Used by Lookup for debug tracing of the requested id.
        /// </summary>
        private Logger _log = LogManager.GetCurrentClassLogger();
        private OimSchema _schema;
        private IList<ITreeBrowser> _customBrowsers;
        private UnsTreeBrowser _unsBrowser;
        private OimOperations _operations;
        private OimObjectSearch _searcher;
        /// <summary>
        /// Per-class parent relations; they decide which parent attributes are searched and which
        /// link counts as primary.
        /// </summary>
        private ChildRelationCollection _priorityParentRelations;
        private OimConnectorConfiguration _cfg;
        
        public BrowseManager(OimOperations operations, OimSchema schema, OimConnectorConfiguration cfg)
        {
            this._operations = operations;
            this._schema = schema;
            this._cfg = cfg;
            this._searcher = new OimObjectSearch(operations, schema);
            _unsBrowser = new UnsTreeBrowser(operations, schema, _cfg.HiddenObjects);
            _customBrowsers = new List<ITreeBrowser>();
            foreach(var ns in cfg.Namespaces)
            {
                // One browser is created per configured namespace, in configuration order, and
                // that order decides which one wins in Lookup.
                _customBrowsers.Add(new CustomBrowser(operations, ns.Name, ns.Table, ns.ParentToChild));
            }
            this._priorityParentRelations = cfg.ChildRelations;
        }
        #region External methods
        public IEnumerable<ITreeBrowser> CustomBrowsers
        {
            get { return _customBrowsers; }
        }
		
        /// <summary>
        /// Yields the tree browser's children first, then each custom browser's children in turn;
        /// nothing runs until the caller enumerates.
        /// </summary>
        public IEnumerable<OimSimpleObject> OneLevelBrowse(string rootXKey)
        {
            OimObjectId rootId = OimObjectId.Create(rootXKey);
            foreach (OimSimpleObject o in _unsBrowser.OneLevelBrowse(rootId))
            {
                yield return o;
            }
            // The loop variable casts each ITreeBrowser to CustomBrowser, so the list must only
            // hold CustomBrowser instances.
            foreach (CustomBrowser cb in _customBrowsers)
            {
                foreach (OimSimpleObject o in cb.OneLevelBrowse(rootId))
                {
                    yield return o;
                }
            }
        }
		
        public IEnumerable<OimSimpleObject> Import(QcImportContext importContext)
        {
            DateTime? max = null;
            // The cookie holds the previous run's newest timestamp. It is passed to the searcher
            // as the lower bound and is then reused as a per-object scratch value.
            DateTime? lastModifiedInBatch = OimUtils.GetDateTimeFromObject(importContext.ImportCookie);
            QcAttributeNameCollection selectedColumns = new QcAttributeNameCollection();
            selectedColumns.AddRange(importContext.AttributesToLoad);
            // XDateUpdated is always loaded so that every returned row can move the cookie
            // forward.
            selectedColumns.Add("XDateUpdated");
            if(importContext.ScopeConfiguration != null && importContext.ScopeConfiguration.Count > 0)
            {
                // Parent attributes are only needed when a scope is set, because
                // IsObjectInScopeForce then resolves parents from the row's own values.
                selectedColumns.AddRange(_searcher.GetParentsAttributes(importContext.ObjectType, _priorityParentRelations.GetRelation(importContext.ObjectType)));
            }
            foreach (OimSimpleObject o in _searcher.Import(importContext.ObjectType, selectedColumns, _cfg.FilterDeletedObjects, lastModifiedInBatch, this))
            {
                if(IsObjectInScopeForce(o, importContext.ScopeConfiguration))
                {
                    lastModifiedInBatch = OimUtils.GetDateTimeFromObject(o["XDateUpdated"]);
                    if (lastModifiedInBatch.HasValue)
                    {
                        // Only in-scope objects advance the maximum. For example, in-scope dates
                        // 10:00, 12:00 and 11:00 leave max at 12:00.
                        if (!max.HasValue || max.Value < lastModifiedInBatch.Value)
                        {
                            max = lastModifiedInBatch;
                        }
                    }
                    yield return o;
                }
            }
            // This line runs only after the caller has enumerated to the end; an early stop leaves
            // the cookie unchanged. Nothing is written when no in-scope object had a timestamp.
            if (max.HasValue)
            {
                // The round-trip "o" format is used so that GetDateTimeFromObject can parse the
                // value back on the next import.
                importContext.ImportCookie = max.Value.ToString("o");
            }
        }
		
        public bool IsParent(string parentXKey, string possibleChildXKey)
        {
            OimObjectId parentId = OimObjectId.Create(parentXKey);
            OimObjectId childId = OimObjectId.Create(possibleChildXKey);
            return IsParent(parentId, childId);
        }
		
        public OimSimpleObject Lookup(string xKey)
        {
            OimObjectId objId = OimObjectId.Create(xKey);
            LogUtils.DebugLog(_log, "Lookup: ObjectId: '{0}'", objId);
            // A null or empty id returns null without touching any browser.
            if(OimObjectId.IsNullOrEmpty(objId))
            {
                return null;
            }
            OimSimpleObject result = null;
            // The custom browsers are asked first, and the first non-null result wins.
            foreach (ITreeBrowser tb in CustomBrowsers)
            {
                result = tb.Lookup(objId);
                if (result != null)
                {
                    return result;
                }
            }

            // When no custom browser knows the key, it is mapped through DomainXObjectKey before
            // the native lookup.
            OimObjectId xKeyObj = DomainXObjectKey.GetRealXObjectKey(objId);
            return _operations.Lookup(xKeyObj);
        }
		
        public IEnumerable<string> GetParentAttributes(string objectClass)
        {
            if (objectClass == null) {
                throw new ArgumentNullException("objectClass");
            }
            return _searcher.GetParentsAttributes(objectClass, this._priorityParentRelations.GetRelation(objectClass));
        }
		
        /// <summary>
        /// Works like GetParentsForObject, but passes the whole loaded object to the searcher
        /// instead of only its id, and filters by ObjectClass. Import relies on this because the
        /// row already carries its parent attributes.
        /// </summary>
        public List<OimParentNodeCollection> GetParentsForObjectForce(OimSimpleObject obj)
        {
            List<OimParentNodeCollection> parents = this._unsBrowser.GetParents(obj.Id, null);
            List<OimParentNodeCollection> rawParents = _searcher.GetParentsForce(obj, this._priorityParentRelations.GetRelation(obj.Id.TableName));
            foreach (OimParentNodeCollection rp in rawParents)
            {
                ProcessTopParents(rp, parents);
            }
            foreach (CustomBrowser browser in this._customBrowsers)
            {
                List<OimParentNodeCollection> cbParents = browser.GetParents(obj.Id, null);
                // Custom-browser chains start from an empty, unnamed collection, so each one is
                // just the roots of that browser's chain.
                MergeTopParents(new OimParentNodeCollection((string)null), cbParents, parents);
            }
            return FilterByRepetition(FilterByPrimaryLink(parents, obj.ObjectClass));
        }
        public List<OimParentNodeCollection> GetParentsForObject(OimObjectId objId)
        {
            List<OimParentNodeCollection> parents = this._unsBrowser.GetParents(objId, null);
            List<OimParentNodeCollection> rawParents = _searcher.GetParents(objId, this._priorityParentRelations.GetRelation(objId.TableName));
            foreach (OimParentNodeCollection rp in rawParents)
            {
                ProcessTopParents(rp, parents);
            }
            foreach (CustomBrowser browser in this._customBrowsers)
            {
                List<OimParentNodeCollection> cbParents = browser.GetParents(objId, null);
                MergeTopParents(new OimParentNodeCollection((string)null), cbParents, parents);
            }
            return FilterByRepetition(FilterByPrimaryLink(parents, objId.TableName));
        }

        #region Scope configuration - support methods
        /// <summary>
        /// An object passes when no scope is set. Otherwise its nearest matching scope container
        /// across all parent chains decides the result: if no chain matches, it is excluded; if any
        /// entry at the smallest distance is Exclude, it is excluded.
        /// </summary>
        private bool IsObjectInScopeForce(OimSimpleObject obj, IList<QcScopeEntry> scope)
        {
            if (scope == null || scope.Count == 0)
            {
                return true;
            }
            List<OimParentNodeCollection> parents = GetParentsForObjectForce(obj);
            Dictionary<int, List<OimScopeEntry>> scopeEntries = new Dictionary<int, List<OimScopeEntry>>();
            List<int> distances = new List<int>();
            foreach (OimParentNodeCollection p in parents)
            {
                QcScopeEntry matchedEntry;
                int distance = FindNearestScopeEntry(p, scope, out matchedEntry);
                // Only positive distances are recorded, so a match reporting distance 0, like the
                // -1 "no match" result, adds no entry.
                if (distance > 0)
                {
                    OimScopeEntry entry = new OimScopeEntry(matchedEntry, distance);
                    List<OimScopeEntry> sameDistance;
                    if (!scopeEntries.TryGetValue(distance, out sameDistance))
                    {
                        scopeEntries.Add(distance, sameDistance = new List<OimScopeEntry>());
                    }
                    sameDistance.Add(entry);
                    distances.Add(distance);
                }
            }
            return !IsObjectExcluded(scopeEntries, distances);
        }
        /// <summary>
        /// Takes the last node of a searcher-built chain and asks the tree browser for that node's
        /// parents, extending the chain upward. A chain with nothing above it is kept as is, and an
        /// empty chain is dropped.
        /// </summary>
        private void ProcessTopParents(OimParentNodeCollection bottomParentsBrunch, List<OimParentNodeCollection> rawParents)
        {
            if (bottomParentsBrunch.Count == 0)
            {
                return;
            }
            OimParentNode lastParent = bottomParentsBrunch[bottomParentsBrunch.Count - 1];
            List<OimParentNodeCollection> topParents = _unsBrowser.GetParents(lastParent.Root, null);
            if (topParents.Count > 0)
            {
                MergeTopParents(bottomParentsBrunch, topParents, rawParents);
            }
            else
            {
                rawParents.Add(bottomParentsBrunch);
            }
        }
        /// <summary>
        /// For each top chain, builds a collection that starts from the bottom branch and appends
        /// the Root of each top node. An empty top chain adds nothing, and false is returned only
        /// when there are no top chains at all.
        /// </summary>
        private bool MergeTopParents(OimParentNodeCollection bottomParentsBrunch, List<OimParentNodeCollection> topParents, List<OimParentNodeCollection> rawParents)
        {
            if (topParents.Count == 0)
            {
                return false;
            }
            foreach (OimParentNodeCollection tp in topParents)
            {
                OimParentNodeCollection newParentList = new OimParentNodeCollection(bottomParentsBrunch);
                var cnt = 0;
                for (int i = 0; i < tp.Count; i++)
                {
                    newParentList.Add(tp[i].Root);
                    cnt += 1;
                }
                if(cnt>0){
                    rawParents.Add(newParentList); 
                }

            }
            return true;
        }
        /// <summary>
        /// Scans the chain nodes in order and returns the Distance of the first node whose key
        /// matches any scope container id, ignoring case, setting entry to that scope entry. When
        /// nothing matches it returns -1 and leaves entry null.
        /// </summary>
        private int FindNearestScopeEntry(OimParentNodeCollection parents, IList<QcScopeEntry> scope, out QcScopeEntry entry)
        {
            entry = null;
            foreach (OimParentNode pn in parents)
            {
                foreach (QcScopeEntry se in scope)
                {
                    if (String.Equals(pn.Root.XObjectKey, se.Container.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        entry = se;
                        return pn.Distance;
                    }
                }
            }
            return -1;
        }
        private bool IsObjectExcluded(Dictionary<int, List<OimScopeEntry>> scope, List<int> distances)
        {
            // No matching scope entry means the object falls outside every included container, so
            // it is treated as excluded.
            if (scope.Count == 0 || distances.Count == 0)
            {
                return true;
            }
            // After sorting, distances[0] is the closest match. For example, Include at distance 1
            // and Exclude at distance 2 keep the object; Include and Exclude both at distance 1
            // exclude it.
            distances.Sort();
            List<OimScopeEntry> entriesAtSmallestDistance = scope[distances[0]];
            foreach (OimScopeEntry entry in entriesAtSmallestDistance)
            {
                if (entry.ScopeEntry.Type == ScopeEntryType.Exclude)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// When the class has a relation, the first chain whose attribute is marked PrimaryLink is
        /// returned alone. Without such a chain, all chains come back in a new list.
        /// </summary>
        private List<OimParentNodeCollection> FilterByPrimaryLink(List<OimParentNodeCollection> parentsList, string objectClass)
        {
            ChildRelation cr = this._priorityParentRelations.GetRelation(objectClass);
            if (cr == null)
            {
                return parentsList;
            }
            List<OimParentNodeCollection> ret = new List<OimParentNodeCollection>();
            List<OimParentNodeCollection> workList = new List<OimParentNodeCollection>(parentsList);
            foreach (OimParentNodeCollection pnc in workList)
            {
                LinkedAttribute la = cr.GetLinkedAttribute(pnc.AttributeName);
                if (la != null && la.PrimaryLink)
                {
                    return new List<OimParentNodeCollection>(new OimParentNodeCollection[] { pnc });
                }
                ret.Add(pnc);
            }
            return ret;
        }
        /// <summary>
        /// Chains are sorted longest first, and a shorter chain is dropped when a longer,
        /// non-skipped one reports EndsWith for it. For example, with chains A-B-C and B-C, only
        /// A-B-C remains.
        /// </summary>
        private List<OimParentNodeCollection> FilterByRepetition(List<OimParentNodeCollection> parentsList)
        {
            List<OimParentNodeCollection> ret = new List<OimParentNodeCollection>();
            parentsList.Sort(OimParentNodeCollectionComparer.DescendingByLength);
            bool[] skip = new bool[parentsList.Count];
            // The outer loop stops one early because the last chain has no shorter chain after it
            // to compare against.
            for (int i = 0; i < parentsList.Count - 1; i++)
            {
                if (skip[i])
                {
                    continue;
                }
                OimParentNodeCollection current = parentsList[i];
                for (int j = i + 1; j < parentsList.Count; j++)
                {
                    if (current.EndsWith(parentsList[j]))
                    {
                        skip[j] = true;
                    }
                }
            }
            for (int i = 0; i < parentsList.Count; i++)
            {
                if (skip[i])
                {
                    continue;
                }
                ret.Add(parentsList[i]);
            }
            return ret;
        }

        /// <summary>
        /// An id equal to itself is never its own parent. Otherwise the method searches every node
        /// of every filtered parent chain of the child for the parent id.
        /// </summary>
        private bool IsParent(OimObjectId parent, OimObjectId child)
        {
            if (parent != null && child != null && parent == child)
            {
                return false;
            }
            List<OimParentNodeCollection> parentsList = GetParentsForObject(child);
            foreach (OimParentNodeCollection pc in parentsList)
            {
                foreach (OimParentNode pn in pc)
                {
                    if (pn.Root == parent)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
