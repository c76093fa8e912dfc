/*
 * Treats a parent collection as a stack whose top is its first node. PopTop splits off that first
 * object and copies the rest into a new collection. PushTop builds a new collection with the
 * object placed in front. Neither method changes the source. Both keep its attribute name, and
 * distances are renumbered from 1 by Add.
 */
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    /// <summary>
    /// Static methods to manipulate parent nodes collections.
    /// </summary>
    public class OimParentNodeCollectionUtils
    {
        #region Static methods

        /// <summary>
        /// Operation similar to Pop operation of a stack.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="resulBranch"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        public static bool PopTop(OimParentNodeCollection source,
                                  out OimParentNodeCollection resulBranch,
                                  out OimObjectId root)
        {
            resulBranch = null;
            root = null;
            // When nothing can be popped, both out values stay null.
            if (source == null || source.Count == 0)
            {
                return false;
            }

            if (source[0].Root == null)
            {
                return false;
            }

            root = source[0].Root;
            resulBranch = new OimParentNodeCollection(source.AttributeName);
            // Adding the nodes again through Add renumbers them: a source of [1] A, [2] B, [3] C
            // gives root A and a branch of [1] B, [2] C.
            for (int i = 1; i < source.Count; i++)
            {
                resulBranch.Add(source[i].Root);
            }
            return true;
        }

        public static OimParentNodeCollection PushTop(OimParentNodeCollection source, OimObjectId root)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            OimParentNodeCollection result = new OimParentNodeCollection(source.AttributeName);
            // Add throws ArgumentNullException for a null root, so pushing null fails here.
            result.Add(root);
            result.AddRange(source.RawObjects);
            return result;
        }

        #endregion
    }
}
