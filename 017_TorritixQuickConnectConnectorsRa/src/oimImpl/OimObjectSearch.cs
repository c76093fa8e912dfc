/*
 * Imports objects of one class through the operations layer and finds, for any object, the chains
 * of parent objects above it, grouped by the column that links them. The schema's parent relations
 * for a class are sorted once into three kinds. Reference parents are read from a single column.
 * Parent-child parents are walked upward, fetching one object at a time. Indirect parents come
 * from a column that points into a table with its own parent-child relation. Sorted relation data
 * is cached per object class and walked chains per relation, in dictionaries that live as long as
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
    using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;

    // Objekte heavy:     alle Werte holen
    // Objekte keyviel:  id anlegen
    public class OimObjectSearch : IParents
    {
        NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        readonly OimOperations _op;
        readonly OimSchema _schema;

        /// <summary>
        /// Holds one ParentsCacheEntry per relation key, created on first use by GetCacheEntry, so
        /// chains already walked for one object can be looked up again for later objects on the
        /// same chain.
        /// </summary>
        readonly Dictionary<string, ParentsCacheEntry> _parentsCache;
        readonly Dictionary<string, ParentsData> _cachedParentsData;    // locale Cachedaten fuer Hierarchie-Infos zu ObjektKlasse

        public OimObjectSearch(OimOperations operations, OimSchema schema)
        {
            this._op = operations;
            this._schema = schema;

            // Both dictionaries ignore case, so class names or relation keys that differ only in
            // case share one entry.
            this._parentsCache = new Dictionary<string, ParentsCacheEntry>(StringComparer.OrdinalIgnoreCase);
            this._cachedParentsData = new Dictionary<string, ParentsData>(StringComparer.OrdinalIgnoreCase);
        }
        
        // importiert OIM Objekte
        public IEnumerable<OimSimpleObject> Import(string objectClass, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributes, bool filterDeletedObjects, DateTime? cookie, BrowseManager browseManager)
        {
            // Import is an iterator, so this context is built and the search runs only when the
            // caller starts enumerating the result.
            SearchObjectContext context = new SearchObjectContext(objectClass, this._op.DefaultFullSync);
            context.RequestedAttributes.AddRange(attributes);
            
            OimSearchCondition deletedObjectCondition = null;   // dont filter deleted objects
            if (filterDeletedObjects)
            {
                deletedObjectCondition = OimSearchCondition.CreateComparison("VI_Consistent", OimSearchOperator.NotEqual, "D", OimValType.String);
            }

            OimSearchCondition cookieCondition = null;
            if (cookie != null)
            {
                cookieCondition = OimSearchCondition.CreateComparison("XDateUpdated", OimSearchOperator.GreaterThan, (DateTime)cookie, OimValType.Date);
            }

            // Either condition may still be null at this point; both are handed to the And
            // composite as they are.
            context.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And, new OimSearchCondition[] { deletedObjectCondition, cookieCondition });

            // berechnete Attribute mit rein holen:
            context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
            // Besides the display name, each found object gets a parent path computed by this
            // handler for the imported class.
            context.Handlers.Add(new ParentPathAttributeHandler(objectClass, browseManager));

            foreach (OimSimpleObject obj in this._op.Search(context))
            {
                // Objects whose id is null or empty are dropped from the result.
                if (!OimObjectId.IsNullOrEmpty(obj.Id))
                {
                    yield return obj;
                }
            }
        }

        // liefert alle Parent-Objekte eines OimObjektes;
        // das OimSimpleObject wird rein gegeben; werden noetige Werte nicht gefunden, macht die Methode einen GetObject
        public List<OimParentNodeCollection> GetParentsForce(OimSimpleObject obj, ChildRelation priorityRelation)
        {
            OimObjectSearch.ParentsData pData;
            List<OimParentNodeCollection> returnValue = new List<OimParentNodeCollection>();

            if (obj == null || OimObjectId.IsNullOrEmpty(obj.Id))
            {
                return returnValue;
            }

            // Unlike GetParents, no object is fetched here: the parent columns are read from the
            // passed object as it is, so the columns named by GetParentsAttributes for its class
            // should already be loaded on it.
            pData = this.GetParentsData(obj.Id.TableName, priorityRelation);
            // RawParents is null when the schema has no parent relations for the table, and the
            // result is then an empty list.
            if (pData.RawParents == null)
            {
                return returnValue;
            }
            returnValue = this.InternalGetParents(obj, pData);
            return returnValue;
        }

        // liefert alle Parent-Objekte eines OimObjektes
        public List<OimParentNodeCollection> GetParents(OimObjectId objId, ChildRelation priorityRelation)
        {
            OimObjectSearch.ParentsData pData;
            List<OimParentNodeCollection> returnValue = new List<OimParentNodeCollection>();
            if (OimObjectId.IsNullOrEmpty(objId))
            {
                return returnValue;
            }

            pData = this.GetParentsData(objId.TableName, priorityRelation);
            if (pData.RawParents == null)
            {
                return returnValue;
            }

            // The object is fetched with exactly the child columns of the kept relations, which is
            // what InternalGetParents reads; a failed fetch gives null and so an empty result.
            OimSimpleObject obj = this.GetHeavyOimObject(objId, pData.GetParentAttributes());
            if (obj != null)
            {
                returnValue = this.InternalGetParents(obj, pData);
            }
            return returnValue;
        }

        public IEnumerable<string> GetParentsAttributes(string objectClass, ChildRelation priorityRelation)
        {
            ParentsData pData = this.GetParentsData(objectClass, priorityRelation);
            return pData.GetParentAttributes();
        }

        /// <summary>
        /// Builds one collection per relation, named after the linking column or, for indirect
        /// parents, the column key, and keeps only non-empty ones; reference groups come first,
        /// then parent-child, then indirect.
        /// </summary>
        List<OimParentNodeCollection> InternalGetParents(OimSimpleObject obj, ParentsData pData)
        {
            List<OimParentNodeCollection> returnValue = new List<OimParentNodeCollection>();
            OimParentNodeCollection parents;

            foreach (AeRelation refParent in pData.RefParents)
            {
                parents = new OimParentNodeCollection(refParent.Child.Name);
                this.LoadRefParents(obj, refParent, parents);
                if (parents.Count > 0)
                {
                    returnValue.Add(parents);
                }
            }

            ParentsCacheEntry cacheEntry;
            foreach (AeRelation pcParent in pData.PcParents)
            {
                cacheEntry = this.GetCacheEntry(pcParent);
                parents = new OimParentNodeCollection(pcParent.Child.Name);
                this.LoadPcParents(obj, pcParent, cacheEntry, parents);
                if (parents.Count > 0)
                {
                    returnValue.Add(parents);
                }
            }

            foreach (KeyValuePair<string, AeRelation> ppcParent in pData.PpcParents)
            {
                cacheEntry = this.GetCacheEntry(ppcParent.Value); ;
                parents = new OimParentNodeCollection(ppcParent.Key);
                this.LoadPpcParents(obj, ppcParent.Key, ppcParent.Value, cacheEntry, parents);
                if (parents.Count > 0)
                {
                    returnValue.Add(parents);
                }
            }

            return returnValue;
        }

        // laedt Reference-Objects
        void LoadRefParents(OimSimpleObject obj, AeRelation refParent, OimParentNodeCollection parents)
        {
            // Only one level is resolved: the column value is taken as the key of the parent in
            // the relation's parent table, and no further lookup follows.
            string xObjectKey = obj[refParent.Child.Name] as string;
            if (string.IsNullOrEmpty(xObjectKey))
            {
                return;
            }

            OimObjectId parentId = OimObjectId.Create(refParent.Parent.TableName, xObjectKey);
            if (parentId != obj.Id) // object is root of itself
            {
                parents.Add(parentId);
            }
        }

        // laedt PC-Parents; ist der Parent bereits im cacheEntry enthalten, wird die Liste aus dem cacheEntry rein kopiert
        void LoadPcParents(OimSimpleObject obj, AeRelation pcParent, ParentsCacheEntry cacheEntry, OimParentNodeCollection parents)
        {
            // Walks up one level per call, with all calls sharing the same parents collection.
            // Example: A points to B, B points to C, and C has an empty parent column. Starting
            // from A, the walk adds B and fetches B, then adds C and fetches C. It then finds C's
            // empty column and hands [B, C] to the cache entry.
            if (obj == null)
            {
                return;
            }
            // If a chain is already cached for this object, it is appended without the object's
            // own id.
            OimParentNodeCollection xParents = cacheEntry.GetParents(obj.Id);
            if (xParents != null)
            {
                // Count is read before appending: a non-empty collection means the walk started
                // lower down, so the longer combined chain is stored too; a direct hit on the
                // starting object stores nothing new.
                bool addCacheEntry = parents.Count > 0;
                parents.AddRange(xParents.RawObjects.Where(p => p != obj.Id));
                if (addCacheEntry)
                {
                    cacheEntry.AddParents(parents);
                }
                return;
            }

            string xObjectKey = obj[pcParent.Child.Name] as string;
            if (string.IsNullOrEmpty(xObjectKey))
            {
                // An empty parent column marks the top of the chain, so the collected chain is
                // stored as it stands.
                cacheEntry.AddParents(parents);
                return;
            }
            OimObjectId parentId = OimObjectId.Create(pcParent.Parent.TableName, xObjectKey);
            // If the column points back to the object itself, the walk ends here without storing
            // anything.
            if (parentId != obj.Id) // object is root of itself
            {
                OimSimpleObject parentObj;
                parents.Add(parentId);

                // Only the linking column is requested for the parent, since that is all the next
                // step reads.
                parentObj = this.GetHeavyOimObject(parentId, new[] { pcParent.Child.Name });
                if (parentObj == null)
                {
                    // A parent that cannot be fetched ends the chain at the last id added, and
                    // that chain is stored.
                    cacheEntry.AddParents(parents);
                    return;
                }
                this.LoadPcParents(parentObj, pcParent, cacheEntry, parents);
            }
        }

        // laedt PPC-Parents; ist der Parent bereits im cacheEntry enthalten, wird die Liste aus dem cacheEntry rein kopiert
        void LoadPpcParents(OimSimpleObject obj, string attributeName, AeRelation ppcParent, ParentsCacheEntry cacheEntry, OimParentNodeCollection parents)
        {
            if (obj == null)
            {
                return;
            }
            // attributeName is the column of obj's own table that points into the table carrying
            // the parent-child relation; the parent id is therefore built on that relation's child
            // table, not on obj's table.
            string xObjectKey = obj[attributeName] as string;
            if (string.IsNullOrEmpty(xObjectKey))
            {
                return;
            }
            OimObjectId parentId = OimObjectId.Create(ppcParent.Child.TableName, xObjectKey);
            // On a cache hit the first parent is added, then its cached chain without obj's own
            // id; unlike LoadPcParents, nothing is stored back here.
            OimParentNodeCollection xParents = cacheEntry.GetParents(parentId);
            if (xParents != null)
            {
                parents.Add(parentId);
                parents.AddRange(xParents.RawObjects.Where(p => p != obj.Id));
                return;
            }

            OimSimpleObject parentObj;
            // Otherwise the first parent is fetched with the relation's linking column, and
            // LoadPcParents walks and stores the rest of the chain.
            parentObj = this.GetHeavyOimObject(parentId, new[] { ppcParent.Child.Name });
            if (parentObj != null && parentObj.Id != obj.Id)
            {
                parents.Add(parentObj.Id);
                this.LoadPcParents(parentObj, ppcParent, cacheEntry, parents);
            }
        }

        OimSimpleObject GetHeavyOimObject(OimObjectId id, IEnumerable<string> attributes)
        {
            GetObjectContext goc;
            try
            {
                // Any exception while building or running the fetch is logged at debug level and
                // turned into null, which callers take as no object and so as the end of a chain.
                goc = new GetObjectContext(id, this._op.DefaultFullSync);
                goc.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
                goc.RequestedAttributes.AddRange(attributes);
                return this._op.Get(goc);
            }
            catch (Exception e)
            {
                LogUtils.DebugException(this._log, "GetHeavyOimObject: ", e);
                return null;
            }
        }

        ParentsCacheEntry GetCacheEntry(AeRelation relation)
        {
            ParentsCacheEntry returnValue;
            // Entries are keyed by the key derived from the relation, so relations that give the
            // same key share one entry.
            string key = ParentsCacheEntry.GetCacheEntryKey(relation);
            if (!this._parentsCache.TryGetValue(key, out returnValue))
            {
                // Table A doesnt know anything about table B; therefore it is assumed, that one entry in the relation is the child table,
                // in VI_AEParent its Parent Child-Tabelle; that is why parentChildRelation.Child is the relevant relation.
                returnValue = new ParentsCacheEntry(relation);
                this._parentsCache.Add(key, returnValue);
            }
            return returnValue;
        }

        ParentsData GetParentsData(string objectClass, ChildRelation priorityRelation)
        {
            ParentsData pData;
            if (!this._cachedParentsData.TryGetValue(objectClass, out pData))
            {
                // The empty ParentsData is cached before it is filled, and a class without parent
                // relations stays cached with RawParents null, so GetRelations runs once per class
                // name.
                this._cachedParentsData.Add(
                    objectClass,
                    pData = new ParentsData());

                List<AeRelation> refParents = new List<AeRelation>();
                List<AeRelation> pcParents = new List<AeRelation>();
                List<KeyValuePair<string, AeRelation>> ppcParents = new List<KeyValuePair<string, AeRelation>>();
                var list = this.GetRelations(objectClass, refParents, pcParents, ppcParents, priorityRelation);

                pData.ObjectClass = objectClass;
                pData.RefParents = refParents;
                pData.PcParents = pcParents;
                pData.PpcParents = ppcParents;
                pData.RawParents = list;
            }
            return pData;
        }

        // die ParentsData enthaelt deswegen noch mal expliziten Listen der verschiedenen Parent-Typen: REF, PC, PPC
        List<AeRelation> GetRelations(string objectClass, IList<AeRelation> refRelations, IList<AeRelation> pcRelations, IList<KeyValuePair<string, AeRelation>> ppcRelations, ChildRelation priorityRelation)
        {
            // A null from the schema makes RawParents null, which callers read as no parents.
            List<AeRelation> rawParent = this._schema.GetParentsForChild(objectClass);
            if (rawParent == null)
            {
                return null;
            }

            List<AeRelation> parentRelations;
            if (priorityRelation == null)
            {
                parentRelations = rawParent;
            }
            else
            {
                parentRelations = new List<AeRelation>();
                // With a priority relation, only relations whose child column matches one of its
                // linked attribute names, ignoring case, are kept, in the order of the linked
                // attributes. Example: linked names [cola] keep a relation on ColA and drop one on
                // ColB.
                foreach (LinkedAttribute linkedAttribute in priorityRelation.LinkedAttributes)
                {
                    foreach (AeRelation relation in rawParent)
                    {
                        if (string.Equals(relation.Child.Name, linkedAttribute.Name, StringComparison.OrdinalIgnoreCase) == true)
                        {
                            parentRelations.Add(relation);
                        }
                    }
                }
            }
            AeRelation ppcRelation;
            foreach (AeRelation parentRelation in parentRelations)
            {
                // Relations flagged as parent-child go to PC. Any other relation becomes indirect
                // if its parent table has its own parent-child relation, keyed by this relation's
                // child column; otherwise it is a plain reference.
                if (parentRelation.IsParentChildRelation == true)
                {
                    pcRelations.Add(parentRelation);
                }
                else
                {
                    // likely not the most perfect solution, as multiple VI_AEParent can point the same way; but works for now
                    ppcRelation = this._schema.GetParentChildRelation(parentRelation.Parent.TableName);
                    if (ppcRelation != null)
                    {
                        ppcRelations.Add(new KeyValuePair<string, AeRelation>(parentRelation.Child.Name, ppcRelation));
                    }
                    else
                    {
                        refRelations.Add(parentRelation);
                    }
                }
            }
            // The returned list holds the kept relations before sorting, used as RawParents and as
            // the source of the parent columns to request.
            return parentRelations;
        }

        // cached die ermittelten Parent-Hierarchie-Daten einer ObjektKlasse
        // ist nur eine workaround fuer mangelhafte Metadaten (es gibt etwa im Schema keine euindeutige ObjektKlassen-Bezeichnung -> elementary Column)
        class ParentsData
        {
            /// <summary>
            /// Class name the data was built for, as given on the first request.
            /// </summary>
            public string ObjectClass;

            // RawParents alle Parents; bei der hierarchischen Anzeige die vorhandenen Parents im Baum anzeigen
            public List<AeRelation> RawParents;

            // REF + PC : Parents, die anhand der Parent-Child-Relation ermittelt werden
            public List<AeRelation> RefParents;     // VI_AEParent: Child = Parents;  Parent = is comparisont
            public List<AeRelation> PcParents;      // VI_AEParent: Child = Childs;   Parent = is parent for

            // PPC : Parents, die anhand einer unbenannten Parent/Child-Tabelle ermittelt werden
            //       wenn der in Tabelle A verwendete Parent-Child in Tabelle B existiert, wird die Parent-Child-Tabelle aus B verwendet
            public List<KeyValuePair<string/*ChildTableColumnName*/, AeRelation>> PpcParents;

            /// <summary>
            /// Returns the child column names of RawParents, i.e. the columns an object needs
            /// loaded for parent lookup; empty when the class has no parent relations.
            /// </summary>
            public IEnumerable<string> GetParentAttributes()
            {
                if (this.RawParents == null)
                {
                    return new string[0];
                }
                return this.RawParents.Select(p => p.Child.Name);
            }
        }
    }
}
