using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Jalnetia.Dom
{
	/// <summary>
	/// Responisble for holding a list of NodeInstances which describes a path in the tree. First element must
	/// be the root node and last element must be a leaf node.
	///
	/// </summary>
	public class NodeInstancePath : ReadOnlyCollection<NodeInstance>
	{
		public NodeInstancePath() : base(new List<NodeInstance>()) {}

		/// <summary>
		/// Copies the list, so later changes to the source list do not affect this path.
		/// </summary>
		public NodeInstancePath(IList<NodeInstance> niCollection) : base(new List<NodeInstance>(niCollection)) {}

		public NodeInstancePath(NodeInstance firstNode) : base(new List<NodeInstance>())
		{
		    Items.Add( firstNode );
		}

		/// <summary>
		/// Returns a new path and leaves this one as it is. A path with a single node is returned
		/// unchanged, so the root is never removed.
		/// </summary>
		public NodeInstancePath RemoveLeafNode()
		{
		    NodeInstancePath ret = new NodeInstancePath(this);
		    if (ret.Count > 1)
			    ret.Items.RemoveAt(ret.Count - 1);

			return ret;
		}

		/// <summary>
		/// Throws on an empty path.
		/// </summary>
		public NodeInstance LeafNode
		{
		    get
		    {
		        return Items[Items.Count - 1];
		    }
		}

		public override bool Equals(object obj)
		{
		    if (null==obj)
		        return false;
		    NodeInstancePath nip = obj as NodeInstancePath;
		    if (null==nip)
		        return false;

			if (nip.Count != this.Count)
			    return false;

			for (int i = 0; i < Count; i++)
			{
				if (this[i] != nip[i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Count*7 XOR the hashes of the nodes. The XOR ignores order, so two paths with the same
		/// nodes in a different order hash alike, which is consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
		    int sum = this.Count * 7;

            for (int i = 0; i < Count; i++)
			{
				sum ^= this[i].GetHashCode();
			}

			return sum;
		}

		public NodeInstancePath Append( NodeInstance childNode )
		{
		    NodeInstancePath ret = new NodeInstancePath(this);
		    ret.Items.Add(childNode);
		    return ret;
		}
	}
}
