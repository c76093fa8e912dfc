/*
 * Holds the container and scope type of a ScopeEntry in a serializable object whose fields are
 * fixed at construction. The constructor rejects a null entry and reads both values once.
 */
using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
    [Serializable]
    public class QcScopeEntry
    {
        private readonly ContainerEntry _entry;
        private readonly ScopeEntryType _type;

        public QcScopeEntry(ScopeEntry scopeEntry)
        {
            if (scopeEntry == null)
            {
                throw new ArgumentNullException("scopeEntry");
            }
            _entry = scopeEntry.Container;
            _type = scopeEntry.Type;
        }

        public ContainerEntry Container { get { return _entry; } }

        public ScopeEntryType Type { get { return _type; } }
    }
}
