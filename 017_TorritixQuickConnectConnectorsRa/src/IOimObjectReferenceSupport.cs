/*
 * Declares reference-attribute support: a query returns system entries reached from a root entry
 * through a named attribute, loading only the listed attributes.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia {
    public interface IOimObjectReferenceSupport {
        IEnumerable<SystemEntry> AttributeScopeQuery(SystemEntry rootEntry,
            string referenceAttributeName,
            QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Applies one attribute operation to the root entry's named reference attribute, using the
        /// given entries.
        /// </summary>
        void UpdateReferenceAttribute(SystemEntry rootEntry,
            string referenceAttributeName,
            QcAttributeOperation operation,
            IEnumerable<SystemEntry> references);
    }
}
