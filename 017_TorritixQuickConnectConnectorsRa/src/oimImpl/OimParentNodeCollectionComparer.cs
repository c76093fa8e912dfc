/*
 * Orders parent collections so that longer chains come first. It compares by subtracting lengths.
 * The constructor is private, so the one shared instance is reached through DescendingByLength.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    /// <summary>
    /// Comparer of <see cref="OimParentNodeCollection"/> instances.
    /// </summary>
    public class OimParentNodeCollectionComparer : IComparer<OimParentNodeCollection>
    {
        static readonly OimParentNodeCollectionComparer _descendingByLength;

        static OimParentNodeCollectionComparer()
        {
            _descendingByLength = new OimParentNodeCollectionComparer();
        }

        private OimParentNodeCollectionComparer() { }

        public static OimParentNodeCollectionComparer DescendingByLength
        {
            get { return _descendingByLength; }
        }

        #region IComparer<OimParentNodeCollection> Members

        public int Compare(object x, object y)
        {
            // On object operands == compares references, so the same instance, or two nulls,
            // compare equal.
            if (x == y)
            {
                return 0;
            }
            // An argument that is not a parent collection becomes null through as.
            return Compare(x as OimParentNodeCollection, y as OimParentNodeCollection);
        }

        public int Compare(OimParentNodeCollection x, OimParentNodeCollection y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            return InternalCompare(x, y);
        }

        #endregion

        private int InternalCompare(OimParentNodeCollection x, OimParentNodeCollection y)
        {
            // The result is positive when y is longer, so y sorts first: lengths 3 and 5 give 2. A
            // null x or y reaching this point throws NullReferenceException.
            return (y.MaxDistance - x.MaxDistance);
        }
    }
}
