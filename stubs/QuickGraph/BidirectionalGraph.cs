// Stand-in for QuickGraph.Representations.BidirectionalGraph of the old non-generic QuickGraph
// library, written from its one caller, Jalnetia.Dom.NodePathResolver: a directed graph that
// keeps both the out-edges and the in-edges of each vertex.
using System;
using System.Collections;
using System.Collections.Generic;
using QuickGraph.Collections;
using QuickGraph.Concepts;
using QuickGraph.Concepts.Providers;

namespace QuickGraph.Representations
{
    /// <summary>
    /// Directed graph whose vertices and edges are made by a provider. Edges may be added while
    /// the vertices are enumerated.
    /// </summary>
    public class BidirectionalGraph
    {
        private readonly IVertexAndEdgeProvider m_provider;
        private readonly bool m_allowParallelEdges;
        private readonly List<IVertex> m_vertices = new List<IVertex>();
        private readonly Dictionary<IVertex, EdgeCollection> m_outEdges = new Dictionary<IVertex, EdgeCollection>();
        private readonly Dictionary<IVertex, EdgeCollection> m_inEdges = new Dictionary<IVertex, EdgeCollection>();

        /// <summary>
        /// Without allowParallelEdges a second edge between the same source and target is refused.
        /// </summary>
        public BidirectionalGraph(IVertexAndEdgeProvider provider, bool allowParallelEdges)
        {
            m_provider = provider;
            m_allowParallelEdges = allowParallelEdges;
        }

        /// <summary>
        /// The vertices in the order they were added.
        /// </summary>
        public IEnumerable Vertices
        {
            get
            {
                return m_vertices;
            }
        }

        /// <summary>
        /// Adds a new vertex from the provider and returns it.
        /// </summary>
        public IVertex AddVertex()
        {
            IVertex vertex = m_provider.ProvideVertex();
            m_vertices.Add(vertex);
            m_outEdges[vertex] = new EdgeCollection();
            m_inEdges[vertex] = new EdgeCollection();
            return vertex;
        }

        /// <summary>
        /// Adds a new edge from the provider between two vertices of this graph and returns it.
        /// </summary>
        public IEdge AddEdge(IVertex source, IVertex target)
        {
            EdgeCollection outEdges = OutEdges(source);
            EdgeCollection inEdges = InEdges(target);
            if (!m_allowParallelEdges)
            {
                foreach (IEdge existing in outEdges)
                {
                    if (existing.Target == target)
                        throw new InvalidOperationException("The graph allows no parallel edges.");
                }
            }
            IEdge edge = m_provider.ProvideEdge(source, target);
            outEdges.Add(edge);
            inEdges.Add(edge);
            return edge;
        }

        /// <summary>
        /// The edges whose target is v.
        /// </summary>
        public EdgeCollection InEdges(IVertex v)
        {
            return m_inEdges[v];
        }

        /// <summary>
        /// The edges whose source is v.
        /// </summary>
        public EdgeCollection OutEdges(IVertex v)
        {
            return m_outEdges[v];
        }
    }
}
