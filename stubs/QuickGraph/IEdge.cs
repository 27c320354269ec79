// Stand-in for QuickGraph.Concepts.IEdge of the old non-generic QuickGraph library, written
// from its one caller, Jalnetia.Dom.NodePathResolver.
namespace QuickGraph.Concepts
{
    /// <summary>
    /// A directed edge from Source to Target.
    /// </summary>
    public interface IEdge
    {
        IVertex Source { get; }

        IVertex Target { get; }
    }
}
