// Stand-in for QuickGraph.Concepts.Providers.IEdgeProvider of the old non-generic QuickGraph
// library, written from its one caller, Jalnetia.Dom.NodePathResolver.
namespace QuickGraph.Concepts.Providers
{
    /// <summary>
    /// Makes the edges that a graph adds, from u to v.
    /// </summary>
    public interface IEdgeProvider
    {
        IEdge ProvideEdge(IVertex u, IVertex v);
    }
}
