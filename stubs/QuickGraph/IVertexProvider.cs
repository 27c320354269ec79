// Stand-in for QuickGraph.Concepts.Providers.IVertexProvider of the old non-generic QuickGraph
// library, written from its one caller, Jalnetia.Dom.NodePathResolver.
namespace QuickGraph.Concepts.Providers
{
    /// <summary>
    /// Makes the vertices that a graph adds.
    /// </summary>
    public interface IVertexProvider
    {
        IVertex ProvideVertex();
    }
}
