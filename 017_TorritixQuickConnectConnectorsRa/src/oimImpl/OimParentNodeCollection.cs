using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    /// <summary>
    /// Ordered collection of parents.
    /// </summary>
    public class OimParentNodeCollection : IEnumerable<OimParentNode>
    {
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Declarations

        readonly List<OimParentNode> _nodes;

        readonly string _linkedAttribute;

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Constructor

        /// <summary>
        /// Create new empty collection.
        /// </summary>
        public OimParentNodeCollection(string linkedAttribute)
        {
            _nodes = new List<OimParentNode>();
            _linkedAttribute = linkedAttribute;
        }

        /// <summary>
        /// Create new collection with one object already added.
        /// </summary>
        public OimParentNodeCollection(string linkedAttribute, OimObjectId objId)
        {
            // The single object gets distance 1, matching what Add would assign to the first node.
            _nodes = new List<OimParentNode>(new[] { new OimParentNode(objId, 1) });
            _linkedAttribute = linkedAttribute;
        }


        /// <summary>
        /// Create a new collection using a list of OimObjectIds.
        /// </summary>
        public OimParentNodeCollection(string linkedAttribute, IEnumerable<OimObjectId> objIds)
        {
            _nodes = new List<OimParentNode>();
            _linkedAttribute = linkedAttribute;
            AddRange(objIds);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="otherCollection"></param>
        public OimParentNodeCollection(OimParentNodeCollection otherCollection)
        {
            if (otherCollection == null)
            {
                throw new ArgumentNullException("otherCollection");
            }
            _nodes = new List<OimParentNode>();
            _linkedAttribute = otherCollection._linkedAttribute;
            // Re-adds the other collection's ids, so distances are renumbered from 1 rather than
            // copied. The node list is not shared with the source collection.
            AddRange(otherCollection.RawObjects);
        }
        
        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Methods

        /// <summary>
        /// Add an item at the end of current collection.
        /// </summary>
        /// <param name="objId"></param>
        public void Add(OimObjectId objId)
        {
            if (objId == null)
            {
                throw new ArgumentNullException("objId");
            }

            // Distance is always Count + 1 at insertion, so distances stay 1..Count in list order.
            // For example, adding A, B, C gives distances 1, 2, 3.
            _nodes.Add(new OimParentNode(objId, _nodes.Count + 1));
        }

        /// <summary>
        /// Add a range of objects.
        /// </summary>
        /// <param name="objectIds"></param>
        public void AddRange(IEnumerable<OimObjectId> objectIds)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException("objectIds");
            }
            
            // Null ids inside the sequence throw from Add. Ids added before the null one remain in
            // the collection.
            foreach (OimObjectId id in objectIds)
            {
                Add(id);
            }
        }


        /// <summary>
        /// Compares parents from two child objects.
        /// </summary>
        /// <param name="other">The other parent collection.</param>
        /// <returns>True if the parents collection from both objects are equal.</returns>
        public bool IsParentsEqual(OimParentNodeCollection other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.Count != Count)
            {
                return false;
            }

            // Two empty collections are equal. Null is never equal, even to an empty collection.
            if (other.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < Count; ++i)
            {
                OimParentNode thisNode = this[i];
                OimParentNode otherNode = other[i];

                // Roots are compared with != on OimObjectId, which means reference equality unless
                // that type overloads the operator.
                if (thisNode.Root != otherNode.Root)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares this parents and <paramref name="other"/> parents from the end of the collection.
        /// </summary>
        /// <param name="other">The parent collection checked to be contained at the end of this parent collection.</param>
        /// <returns>True if <paramref name="other"/> is contained at the end of this parent collection, false otherwise.</returns>
        public bool EndsWith(OimParentNodeCollection other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.Count > Count)
            {
                return false;
            }
            
            // An empty collection is a suffix of any collection, including an empty one.
            if (other.Count == 0)
            {
                return true;
            }

            // Walks both chains backwards from their last node. For example, this = [A,B,C] and
            // other = [B,C] returns true, while other = [A,B] returns false.
            int i = this.Count - 1;
            int j = other.Count-1;
            while (j >= 0)
            {
                OimParentNode thisNode = this[i];
                OimParentNode otherNode = other[j];

                if (thisNode.Root != otherNode.Root)
                {
                    return false;
                }
                --i;
                --j;
            }

            return true;
        }

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Properties

        /// <summary>
        /// The name of the attribute describing this parent hierarchy.
        /// </summary>
        public string AttributeName
        {
            get { return _linkedAttribute; }
        }

        /// <summary>
        /// Count the nodes.
        /// </summary>
        public int Count
        {
            get { return _nodes.Count; }
        }

        /// <summary>
        /// Equals Count, because distances run 1..Count.
        /// </summary>
        public int MaxDistance
        {
            get { return Count; }
        }

        public IEnumerable<OimObjectId> RawObjects
        {
            get
            {
                // Evaluated lazily on each enumeration. If the collection changes while this
                // sequence is being enumerated, List throws.
                return _nodes.Select(node => node.Root);
            }
        }

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Indexer

        public OimParentNode this[int index]
        {
            get { return _nodes[index]; }
        }

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Enumerable

        IEnumerator<OimParentNode> IEnumerable<OimParentNode>.GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
    }
}
