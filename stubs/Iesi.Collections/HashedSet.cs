// Stand-in for Iesi.Collections.HashedSet, the non-generic set of the old Iesi.Collections
// library (the served 4.x versions have only generic sets). Holds only the members that
// Jalnetia.Dag.DagSynchronizer calls.
using System.Collections;
using System.Collections.Generic;

namespace Iesi.Collections
{
    /// <summary>
    /// Unordered set of objects, each held once.
    /// </summary>
    public class HashedSet : IEnumerable
    {
        private readonly HashSet<object> m_items = new HashSet<object>();

        /// <summary>
        /// Returns false when the set already holds o.
        /// </summary>
        public bool Add(object o)
        {
            return m_items.Add(o);
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }
}
