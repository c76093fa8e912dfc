/*
 * Browses an object tree by id, one level below a root, or looks up one object.
 */
using System.Collections.Generic;


namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl {
    public interface ITreeBrowser {
        IEnumerable<OimSimpleObject> OneLevelBrowse(OimObjectId root);
        OimSimpleObject Lookup(OimObjectId id);
    }
}
