/*
 * Declares parent lookups that return lists of parent-node collections for an object, with a child
 * relation given priority.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl {
    public interface IParents {
        List<OimParentNodeCollection> GetParents(OimObjectId objId, ChildRelation priorityRelation);
        /// <summary>
        /// Takes an already loaded object instead of its id.
        /// </summary>
        List<OimParentNodeCollection> GetParentsForce(OimSimpleObject obj, ChildRelation priorityRelation);
    }
}
