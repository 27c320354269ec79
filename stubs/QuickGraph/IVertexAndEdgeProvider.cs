// Stand-in for QuickGraph.Concepts.Providers.IVertexAndEdgeProvider of the old non-generic
// QuickGraph library, written from its one caller, Jalnetia.Dom.NodePathResolver.
namespace QuickGraph.Concepts.Providers
{
    /// <summary>
    /// Makes both the vertices and the edges of a graph.
    /// </summary>
    public interface IVertexAndEdgeProvider : IVertexProvider, IEdgeProvider
    {
    }
}
