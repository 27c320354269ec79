// Stand-in for QuickGraph.Collections.EdgeCollection of the old non-generic QuickGraph library,
// written from its one caller, Jalnetia.Dom.NodePathResolver, which indexes and enumerates it.
using System.Collections;
using System.Collections.Generic;
using QuickGraph.Concepts;

namespace QuickGraph.Collections
{
    /// <summary>
    /// The edges that leave or enter one vertex, in the order they were added.
    /// </summary>
    public class EdgeCollection : IEnumerable
    {
        private readonly List<IEdge> m_edges = new List<IEdge>();

        public IEdge this[int index]
        {
            get
            {
                return m_edges[index];
            }
        }

        public int Count
        {
            get
            {
                return m_edges.Count;
            }
        }

        internal void Add(IEdge edge)
        {
            m_edges.Add(edge);
        }

        public IEnumerator GetEnumerator()
        {
            return m_edges.GetEnumerator();
        }
    }
}
