/*
 * Declares a group node type that adds no members of its own.
 */
namespace Jalnetia.Core.Visuals
{
    [Node(DefaultReferenceTypes = "visual,scene")]
    public class BillboardNode : GroupNode
    {
        public BillboardNode() : base()
        {
        }
    }
}
