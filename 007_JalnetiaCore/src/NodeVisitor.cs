using System.Collections.Generic;

namespace Jalnetia.Core {
	public class NodeVisitor {

		public enum TraversalMode {
			None,
			Parents,
			Children
		}

        /// <summary>
        /// With None, Traverse does nothing, so the default visitor never recurses.
        /// </summary>
        private TraversalMode traversalMode = TraversalMode.None;
		private List<Node> nodepath = new List<Node>();

		public NodeVisitor() {
		}

		public NodeVisitor(TraversalMode traversalMode) {
			this.traversalMode = traversalMode;
		}

		public void Traverse(Node node) {
			// Parents walks upward through Ascend, and every other non-None mode walks downward.
			if(traversalMode == TraversalMode.Parents)
				node.Ascend(this);
			else if(traversalMode != TraversalMode.None)
				node.Traverse(this);
		}

		public List<Node> GetNodepath() {
			// Returns a copy, so the path stored in a result is not changed by later pushes and
			// pops.
			return new List<Node>(nodepath);
		}

		public IEnumerable<Node> Nodepath {
			get {
				return nodepath;
			}
		}

		public void PushOntoNodePath(Node node) {
			nodepath.Add(node);
		}

		public void PopFromNodePath() {
			// Throws ArgumentOutOfRangeException when the path is empty, so every pop has to match
			// an earlier push.
			nodepath.RemoveAt(nodepath.Count-1);
		}

		public virtual void Apply(Node node) { Traverse(node); }
		/// <summary>
		/// Each specialized overload falls back to Apply(Node), so a subclass can override only the
		/// node kinds it cares about.
		/// </summary>
		public virtual void Apply(GroupNode node) { Apply((Node)node); }
		public virtual void Apply(TransformNode node) { Apply((Node)node); }
		public virtual void Apply(ObjectNode node) { Apply((Node)node); }
		public virtual void Apply(CompositeNode node) { Apply((Node)node); }
		public virtual void Apply(Jalnetia.Core.Visuals.ShapeNode node) { Apply((Node)node); }
		public virtual void Apply(Jalnetia.Core.Visuals.GeometryNode node) { Apply((Node)node); }
		public virtual void Apply(Jalnetia.Core.Visuals.MaterialNode node ) { Apply((Node)node); }
		public virtual void Apply(Jalnetia.Core.Visuals.TextureNode node) { Apply((Node)node); }
		public virtual void Apply(Jalnetia.Core.Visuals.LightNode node ) { Apply((Node)node); }
		public virtual void Apply(Jalnetia.Core.Visuals.CameraNode node ) { Apply((Node)node); }
		public virtual void Apply(ViewportNode node ) { Apply((Node)node); }
    }

	/// <summary>
	/// The CollectParentPathsNodeVisitor makes it possible to discover all paths from a node to 
	/// every possible common parent.
	/// </summary>
	public class CollectParentPathsNodeVisitor : NodeVisitor {

		private Node haltTraversalAtNode;
		private List<List<Node>> nodepaths = new List<List<Node>>();

		/// <summary>
		/// Creates a new CollectParentPathsNodeVisitor.
		/// </summary>
		public CollectParentPathsNodeVisitor() : base(NodeVisitor.TraversalMode.Parents) {
		}
		
		/// <summary>
		/// Creates a new CollectParentPathsNodeVisitor bound to a specific node.
		/// </summary>
		/// <param name="haltTraversalAtNode"> A new traversal halting node.
		/// </param>
		public CollectParentPathsNodeVisitor(Node haltTraversalAtNode) : base(NodeVisitor.TraversalMode.Parents) {
			this.haltTraversalAtNode = haltTraversalAtNode;
		}

		/// <summary>
		/// This method is called for each node while traversing. It also checks if traversal
		/// should be halted.
		/// </summary>
		/// <param name="node">The node on which the traversal is operating.</param>
		override public void Apply(Node node) {
			// A path is recorded when the walk reaches the halt node or a node with no scene
			// parent. Otherwise the walk continues upward.
			if(node == haltTraversalAtNode || node.HasSceneParent() == false)
				nodepaths.Add(GetNodepath());
			else
				Traverse(node);
		}

        /// <summary>
        /// The node paths obtained from this CollectParentPathsNodeVisitor. 
        /// </summary>
        /// <remarks>
        /// A node path is a list of nodes. Each element in the list represent one node along the
        /// path. Further more each node appears exactly once in the path regardless of
        /// multi-parent status. I.e pseudo-breadth first traversal is performed when creating the node paths
        /// the first time a node is encountered is also the time when the node is stored in the internal node
        /// path structure.
        /// </remarks>
		public List<List<Node>> Nodepaths {
			get {
				return nodepaths;
			}
		}		
	}

	/// <summary>
	/// The CountShapesNodeVisitor class implements a node visitor that can count
	/// all shape nodes beneath a particular node.
	/// </summary>
	/// <remarks>
	/// Usage syntax:
	///
	/// NodeVisitor nv = new CountShapesNodeVisitor();
	/// nv.Apply(theNode);
	/// int shapes = ((CountShapesNodeVisitor)nv).ShapeCount;
	/// </remarks>
	public class CountShapesNodeVisitor : NodeVisitor {
		private int shapeCount;

		/// <summary>
		/// Constructor
		/// </summary>
		public CountShapesNodeVisitor() : base(NodeVisitor.TraversalMode.Children) {
		}

		/// <summary>
		/// The number of shapes
		/// </summary>
		public int ShapeCount {
			get { return shapeCount; }
		}

		/// <summary>
		/// Called by the underlying framework. Overrides parent apply.
		/// </summary>
		/// <param name="node">The node this NodeVisitor instance should operate on.</param>
		public override void Apply(Jalnetia.Core.Visuals.ShapeNode node) {
			// Count first, then continue into the children through the base overload. Without the
			// base call the walk would stop at shapes.
			shapeCount++;
			base.Apply(node);
		}
	}
}
