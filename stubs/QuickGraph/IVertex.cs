// Stand-in for QuickGraph.Concepts.IVertex of the old non-generic QuickGraph library, written
// from its one caller, Jalnetia.Dom.NodePathResolver, which asks nothing of a vertex but that
// the graph holds it.
namespace QuickGraph.Concepts
{
    /// <summary>
    /// A vertex of a graph. The graph tells vertices apart by reference.
    /// </summary>
    public interface IVertex
    {
    }
}
