/*
 * Mirrors the managed scene graph into the native renderer by building a DAG from the scene root
 * and handing it to the base DagSynchronizer. When the scene or root is unset, it builds the DAG
 * from an empty RootNode instead, so everything previously pushed to the renderer is removed. The
 * overrides here supply the right-side node factory, the create and delete specifications, and the
 * IDagEdit those specifications apply through. That edit is a NativeRendererDagEdit bound to the
 * same renderer, and the render loop reads its diagnostics and synced-property count to decide
 * whether a frame must be drawn.
 */
using System;

using Jalnetia.Core.Visuals;
using Jalnetia.Dag;
using Jalnetia.Math;

namespace Jalnetia.Core.Rendering
{
	public class RenderGraphSynchronizer : DagSynchronizer
	{
		private Jalnetia.Core.Node m_root = null;
		private Scene m_scene = null;
		private NativeRenderer m_nativeRenderer = null;
		private NativeRendererDagEdit m_nativeRendererDagEdit = null;

		private class CreateSpecification : DagCreateSpecification
		{
			public CreateSpecification(Node left, Node leftParent, Node rightParent, string parentField)
				: base(left, leftParent, rightParent, parentField)
			{
			}

			/// <summary>
			/// Creates the right-side counterpart of the left node and registers it with the edit
			/// object, which is the native renderer edit set by CreateCreateSpecification. It then
			/// links the new node under its parent and returns it.
			/// </summary>
			public override DagNode Apply()
			{
				Node n = (Node)node.CreateRight();
				DagApplyChanges.CreateNode(node, n);
				ApplyInsert(n);
				return n;
			}

			public Handle ID
			{
				get { return ((Node)node).Handle; }
			}

			public Type Type
			{
				get { return ((Node)node).Type; }
			}
		}

		private class DeleteSpecification : DagDeleteSpecification
		{
			public DeleteSpecification(Node r)
				: base(r)
			{
			}

			public Handle ID
			{
				get { return ((Node)Node).Handle; }
			}

			public Type Type
			{
				get { return ((Node)Node).Type; }
			}
		}

		/// <summary>
		/// A ShapeNode's Geometry field is not detached with RemoveChild. Instead, the shape's
		/// properties are reset to null handles.
		/// </summary>
		private static void applyRemoveChild(NativeRenderer nr, Handle nodeID, Type nodeType, Handle parentID, Type parentType, string parentField)
		{
			if (typeof(ShapeNode).IsAssignableFrom(parentType) && parentField == "Geometry")
			{
				nr.SetShapeProperties(parentID, Handle.Null, Handle.Null);
			}
			else
			{
				nr.RemoveChild(parentID, nodeID);
			}
		}

		protected override DagCreateSpecification CreateCreateSpecification(DagNode left, DagNode leftParent, DagNode rightParent, string parentField)
		{
			// The object initializer binds each specification to the native renderer edit, so
			// Apply writes straight into the renderer.
			return new CreateSpecification((Node)left, (Node)leftParent, (Node)rightParent, parentField) { DagApplyChanges = DagEdit };
		}

		protected override DagDeleteSpecification CreateDeleteSpecification(DagNode r)
		{
			return new DeleteSpecification((Node)r) { DagApplyChanges = DagEdit };
		}

		protected override DagNode CreateNode()
		{
			// Right-side nodes start with a null handle and no type.
			return new Node(Handle.Null, null);
		}

		public Scene Scene
		{
			get { return m_scene; }
			set { m_scene = value; }
		}

		public Jalnetia.Core.Node Root
		{
			get { return m_root; }
			set { m_root = value; }
		}

		/// <summary>
		/// The same renderer instance is shared with the edit object; the NativeRenderer setter
		/// keeps the two in step later.
		/// </summary>
		internal RenderGraphSynchronizer(NativeRenderer nativeRenderer)
		{
			m_nativeRenderer = nativeRenderer;

			m_nativeRendererDagEdit = new NativeRendererDagEdit(nativeRenderer);
		}

		internal void Initialize(Scene scene, Jalnetia.Core.Node root)
		{
			m_root = root;
			m_scene = scene;
		}

		/// <summary>
		/// With root and scene cleared, the following Synchronize diffs against an empty RootNode
		/// and so deletes everything previously mirrored.
		/// </summary>
		internal void Uninitialize()
		{
			// Dag edit will still be alive and usable if Synchronize is called after UnInitialize is called...
			m_root = null;
			m_scene = null;

			Synchronize();
		}

		/// <summary>
		/// A CompositeNode yields its RealNode, any other Node is returned as is, and a NodeProxy
		/// yields GetNode(); any other implementation throws.
		/// </summary>
		internal static Jalnetia.Core.Node Deref(IReferenceObject r)
		{
			// Must be declared IReferenceObject so
			//   1. we can switch between types in Reference
			//   2. we can handle anything in IReferenceObject

			if (r is Jalnetia.Core.Node)
			{
				if (r is CompositeNode)
				{
					return (r as CompositeNode).RealNode;
				}
				else
				{
					return r as Jalnetia.Core.Node;
				}
			}
			else if (r is NodeProxy)
			{
				return (r as NodeProxy).GetNode();
			}
			else
			{
				throw new Exception();
			}
		}

		/// <summary>
		/// A null reference maps to null instead of reaching the throwing overload.
		/// </summary>
		internal static Jalnetia.Core.Node Deref(Reference r)
		{
			if (r.IsNull())
			{
				return null;
			}
			else
			{
				IReferenceObject ro = r.Target;
				return Deref(ro);
			}
		}

		public void Synchronize()
		{
			// Without a renderer nothing is synchronized, and InternalDagRoot is not created.
			if (m_nativeRenderer == null)
			{
				return;
			}

			if (m_scene == null || m_root == null)
			{
				// Need to clean out the renderer and release all resources
				Synchronize(Node.BuildDag((IReferenceObject)new RootNode()));
			}
			else
			{
				Jalnetia.Core.Node r = m_root.RealNode;
				Node rt = Node.BuildDag(r);
				Synchronize(rt);
			}
		}

		/// <summary>
		/// The right-side root is created lazily on the first synchronization, so the base always
		/// has a tree to diff into.
		/// </summary>
		public override void Synchronize(DagNode leftTree)
		{
			if (InternalDagRoot == null)
			{
				InternalDagRoot = CreateNode();
			}

			base.Synchronize(leftTree);
		}

		internal NativeRenderer NativeRenderer
		{
			get { return m_nativeRenderer; }
			// Updates both the field and the edit object so specifications and diagnostics target
			// the same renderer.
			set
			{
				m_nativeRenderer = value;
				m_nativeRendererDagEdit.NativeRenderer = value;
			}
		}

		protected override IDagEdit DagEdit
		{
			get
			{
				return m_nativeRendererDagEdit;
			}
		}

		public ISynchronizerDiagnostics SynchronizerDiagnostics
		{
			get
			{
				return m_nativeRendererDagEdit;
			}
		}

		public int PropertiesSyncedCount
		{
			get
			{
				return m_nativeRendererDagEdit.PropertiesSyncedCount;
			}
		}

		public void ResetPropertiesSyncedCount()
		{
			m_nativeRendererDagEdit.ResetPropertiesSyncedCount();
		}
	}
}
