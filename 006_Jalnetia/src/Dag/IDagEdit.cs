/*
 * Declares edit operations on pairs of left and right nodes: adding and removing children under a
 * named parent field, creating and deleting nodes, and syncing properties.
 */
namespace Jalnetia.Dag
{
    public interface IDagEdit
    {
        void RemoveChild(IDagNode rightNode, IDagNode rightParentNode, string parentField);

        void AddChild(IDagNode leftNode, IDagNode rightNode, IDagNode leftParentNode, IDagNode rightParentNode, string parentField);

        void SynchronizeProperties(IDagNode l, IDagNode r);

        void DeleteNode(IDagNode rightNode);

        void CreateNode(IDagNode leftNode, IDagNode rightNode);
    }
}
