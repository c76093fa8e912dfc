/*
 * Wraps a scope entry together with a distance. It offers a shared comparer that orders entries by
 * ascending distance.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class OimScopeEntry
    {
        #region Comparer define

        /// <summary>
        /// Scope distance comparer.
        /// </summary>
        private class _scopeDistanceComparer : IComparer<OimScopeEntry>
        {
            public int Compare(OimScopeEntry x, OimScopeEntry y)
            {
                // Subtracting puts the nearer entry first: distances 1 and 3 give -2.
                return (x.Distance - y.Distance);
            }
        }

        /// <summary>
        /// One shared instance, because the nested comparer class is private.
        /// </summary>
        public static readonly IComparer<OimScopeEntry> ScopeDistanceComparer = new _scopeDistanceComparer();

        #endregion

        readonly QcScopeEntry _entry;
        readonly int _distance;

        public OimScopeEntry(QcScopeEntry entry, int distance)
        {
            _entry = entry;
            _distance = distance;
        }

        public QcScopeEntry ScopeEntry
        {
            get { return _entry; }
        }

        public int Distance
        {
            get { return _distance; }
        }
    }
}
