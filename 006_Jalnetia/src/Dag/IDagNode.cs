/*
 * Exposes a node's named child fields and the child list under each field.
 */
using System.Collections.Generic;

namespace Jalnetia.Dag
{
    public interface IDagNode
    {
        IEnumerable<string> ChildrenFields { get; }

        IList<IDagNode> Children(string fieldName);
    }
}
