/*
 * Keeps, for each object, a cache of its loaded reference attribute values and its parent entry,
 * keyed by the object's Guid anchor. The outer cache creates a per-object entry on the first
 * request for an anchor. Later requests return that same instance, which callers fill in and read
 * directly.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class LoadedReferencesCache
    {
        private readonly IDictionary<Guid, LoadedObjectReferencesCache> loadedObjectsReferences = new Dictionary<Guid, LoadedObjectReferencesCache>();

        public LoadedObjectReferencesCache GetLoadedObjectReferencesCache(Guid objectAnchor)
        {
            LoadedObjectReferencesCache refs;
            // A missing anchor is added on first lookup, so this method never returns null and two
            // calls with one anchor share state.
            if(!loadedObjectsReferences.TryGetValue(objectAnchor, out refs))
            {
                refs = new LoadedObjectReferencesCache();
                loadedObjectsReferences[objectAnchor] = refs;
            }
            return refs;
        }
    }

    public class LoadedObjectReferencesCache
    {
        /// <summary>
        /// Attribute names compare case-insensitively. Each inner dictionary maps a referenced
        /// object's anchor to its entry.
        /// </summary>
        private readonly IDictionary<string, IDictionary<Guid, SystemEntry>> loadedReferences = new Dictionary<string, IDictionary<Guid, SystemEntry>>(StringComparer.OrdinalIgnoreCase);
        private SystemEntry parent;

        public IDictionary<string, IDictionary<Guid, SystemEntry>> LoadedReferences
        {
            get { return loadedReferences; }
        }

        public SystemEntry Parent
        {
            get { return parent; }
            set { parent = value; }
        }
    }
}
