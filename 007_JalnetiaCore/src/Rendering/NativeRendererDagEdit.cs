/*
 * Mirrors edits of one node graph onto a native renderer. The DAG framework calls the overrides
 * below with paired left and right nodes, and each call becomes handle-based create, delete, link
 * or property calls on NativeRenderer. Per-type work goes through a list of nested sync handlers,
 * each serving one node type and its subtypes and holding the renderer it was given at
 * registration. LookupSyncHandler returns the first handler that accepts a type, and
 * RegisterSyncHandler orders the list so handlers for derived types come before handlers for their
 * bases. Types with no handler fall back to inline branches for external visuals and image, mesh
 * and text resources, and otherwise to plain groups. Property pushes run only when the left node's
 * visual age is newer than the right node's, and a counter records how many pushes were attempted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Jalnetia.Core.Overlay;
using Jalnetia.Core.Visuals;
using Jalnetia.Dag;
using Jalnetia.Graphics;
using Jalnetia.Math;

namespace Jalnetia.Core.Rendering
{
	/// <summary>
	/// Holds the target renderer and the per-type handler list. Only the constructor that takes a
	/// renderer registers handlers, so an instance made with the parameterless constructor resolves
	/// every node through the inline fallback branches.
	/// </summary>
	internal class NativeRendererDagEdit : DagEdit
	{
		/// <summary>
		/// Every call made directly by this class goes to this renderer. Handlers keep the copy
		/// they received in RegisterSyncHandler, so replacing it later through the NativeRenderer
		/// property changes only the calls made here, not those made by handlers.
		/// </summary>
		private NativeRenderer m_nativeRenderer = null;
		/// <summary>
		/// Counts calls to syncProperties that passed the age check. It is incremented before the
		/// push, so a push that then throws is still counted. Only ResetPropertiesSyncedCount sets
		/// it back to zero.
		/// </summary>
		private int m_propertiesSyncedCounter;

		/// <summary>
		/// Leaves the renderer null and the handler list empty. The NativeRenderer property must be
		/// set before any edit is applied, and even then no handler will be found, so every node
		/// takes the inline branches.
		/// </summary>
		public NativeRendererDagEdit()
		{
		}

		public NativeRendererDagEdit(NativeRenderer nr)
		{
			// The field must be set before RegisterSyncHandlers runs, because each registration
			// copies m_nativeRenderer into the handler. The syncHandlers list already exists at
			// this point because field initializers run before the constructor body.
			m_nativeRenderer = nr;
			RegisterSyncHandlers();
		}

		public NativeRenderer NativeRenderer
		{
			get
			{ return m_nativeRenderer; }
			set
			{ m_nativeRenderer = value; }
		}

		/// <summary>
		/// Runs the base bookkeeping first, then pushes the left node's state to the renderer
		/// object under the left node's handle. Only AccessViolationException is wrapped. Other
		/// exceptions pass through unchanged, such as NotSupportedException for a type with no
		/// handler or an InvalidCastException from a handler.
		/// </summary>
		public override void SynchronizeProperties(IDagNode l, IDagNode r)
		{
			base.SynchronizeProperties(l, r);
			try
			{
				syncProperties(m_nativeRenderer, (Node)l, (Node)r);
			}
			catch (AccessViolationException ex)
			{
				// Rethrows the renderer's access violation as a synchronizer exception that keeps
				// the original as its inner exception. The message points at CreateNode order, so
				// a likely cause is a handle whose renderer object was never created.
				throw new RenderGraphSychronizerException("Synchronize properties Failed, is the order correct in CreateNode?", ex);
			}
		}

		/// <summary>
		/// Undoes a link on the right-hand graph. The else-if chain is tested top to bottom and the
		/// first match wins. A child whose type is a state node is always removed as a state
		/// attribute, whatever the field. Otherwise the parent type and the field name pick one
		/// slot, which is cleared by setting it to Handle.Null. Any other pair falls through to the
		/// renderer's generic RemoveChild.
		/// </summary>
		public override void RemoveChild(IDagNode rightNode, IDagNode rightParentNode,
		                                 String parentField)
		{
			// Field names are compared with ordinal, case-sensitive string equality. A field
			// spelled "material", for example, matches no slot branch and reaches the generic
			// RemoveChild instead of clearing the shape material.
			base.RemoveChild(rightNode, rightParentNode, parentField);
			// This code should be equal to method RemoveChild of SceneGraphSynchronizer

			Handle rightChildHandle = ((Node)rightNode).Handle;
			// The child's handle is used only by the state-attribute branch and the generic
			// fallback. Every slot branch clears its slot using the parent handle alone.
			Type childType = ((Node)rightNode).Type;

			// Type tests use IsAssignableFrom, so a subclass of a listed parent type takes the
			// same branch. For example, a parent whose type derives from ShapeNode, with field
			// "Geometry", gets SetShapeGeometry(parent, Handle.Null).
			Handle rightParentHandle = ((Node)rightParentNode).Handle;
			// The GLSL material "PrimitiveShader" branch makes no renderer call. Because it
			// matches, that child never reaches the generic RemoveChild at the end of the chain.
			// The ButtonNode branch is the only one that checks "MousedownMaterial"; the other
			// widget material fields are tested against WidgetNode.
			Type parentType = ((Node)rightParentNode).Type;

			// Dynamic States

			if (typeof(StateNode).IsAssignableFrom(childType))
				m_nativeRenderer.RemoveStateAttribute(rightParentHandle, rightChildHandle);
			else if (typeof(ShapeNode).IsAssignableFrom(parentType) && parentField == "Geometry")
				m_nativeRenderer.SetShapeGeometry(rightParentHandle, Handle.Null);
			else if (typeof(ShapeNode).IsAssignableFrom(parentType) && parentField == "Material")
				m_nativeRenderer.SetShapeMaterial(rightParentHandle, Handle.Null);
			else if (typeof(MaterialNode).IsAssignableFrom(parentType) && parentField == "DiffuseTexture")
				m_nativeRenderer.SetMaterialTexture(rightParentHandle, 0, Handle.Null);
			else if (typeof(GLSLMaterialNode).IsAssignableFrom(parentType) && parentField == "VertexShader")
				m_nativeRenderer.SetShaderMaterialVertexShader(rightParentHandle, Handle.Null);
			else if (typeof(GLSLMaterialNode).IsAssignableFrom(parentType) && parentField == "FragmentShader")
				m_nativeRenderer.SetShaderMaterialFragmentShader(rightParentHandle, Handle.Null);
			else if (typeof(GLSLMaterialNode).IsAssignableFrom(parentType) && parentField == "PrimitiveShader")
				/* do nothing */;
			else if (typeof(StaticShaderNode).IsAssignableFrom(parentType) && parentField == "ActiveResource")
				m_nativeRenderer.SetShaderSourceResource(rightParentHandle, Handle.Null);
			else if (typeof(MeshNode).IsAssignableFrom(parentType) && parentField == "ActiveResource")
				m_nativeRenderer.SetMeshResource(rightParentHandle, Handle.Null);
			else if (typeof(TextureNode).IsAssignableFrom(parentType) && parentField == "ActiveResource")
				m_nativeRenderer.SetTextureResource(rightParentHandle, Handle.Null);

			else if (typeof(IndexedLineSetNode).IsAssignableFrom(parentType) && parentField == "Coordinates")
				m_nativeRenderer.SetIndexedSetCoordinates(rightParentHandle, Handle.Null);
			else if (typeof(IndexedFaceSetNode).IsAssignableFrom(parentType) && parentField == "Coordinates")
				m_nativeRenderer.SetIndexedSetCoordinates(rightParentHandle, Handle.Null);
			else if (typeof(IndexedFaceSetNode).IsAssignableFrom(parentType) && parentField == "Colors")
				m_nativeRenderer.SetIndexedSetColors(rightParentHandle, Handle.Null);
			else if (typeof(IndexedLineSetNode).IsAssignableFrom(parentType) && parentField == "Colors")
				m_nativeRenderer.SetIndexedSetColors(rightParentHandle, Handle.Null);

			// For animation

			else if (typeof(WidgetNode).IsAssignableFrom(parentType) && parentField == "Material")
				m_nativeRenderer.SetGeometryMaterial(rightParentHandle, Handle.Null);
			else if (typeof(WidgetNode).IsAssignableFrom(parentType) && parentField == "DisabledMaterial")
				m_nativeRenderer.SetGeometryDisabledMaterial(rightParentHandle, Handle.Null);
			else if (typeof(WidgetNode).IsAssignableFrom(parentType) && parentField == "MouseoverMaterial")
				m_nativeRenderer.SetGeometryMouseoverMaterial(rightParentHandle, Handle.Null);
			else if (typeof(ButtonNode).IsAssignableFrom(parentType) && parentField == "MousedownMaterial")
				m_nativeRenderer.SetGeometryMousedownMaterial(rightParentHandle, Handle.Null);

			else if (typeof(ViewportNode).IsAssignableFrom(parentType) && parentField == "BackgroundImageMaterial")
				m_nativeRenderer.SetBackgroundImageMaterial(rightParentHandle, Handle.Null);

			else
				m_nativeRenderer.RemoveChild(rightParentHandle, rightChildHandle);
		}

		/// <summary>
		/// Mirror of RemoveChild on the add side. The child is bound into one slot of the parent,
		/// attached as a state attribute, or appended through the renderer's generic AddChild, with
		/// the same rule that the first matching branch wins.
		/// </summary>
		public override void AddChild(IDagNode leftNode, IDagNode rightNode, IDagNode leftParentNode,
		                              IDagNode rightParentNode, String parentField)
		{
			// The child handle is taken from the left node and the parent handle from the right
			// node. RemoveChild, by contrast, takes both handles from the right-hand nodes.
			base.AddChild(leftNode, rightNode, leftParentNode, rightParentNode, parentField);
			// This code should be equal to method AddChild of SceneGraphSynchronizer

			Handle leftChildHandle = ((Node)leftNode).Handle;
			// State nodes are tested on the child's type before any parent test. A state child is
			// therefore attached as a state attribute even under a parent and field that have a
			// slot branch.
			Type childType = ((Node)leftNode).Type;

			// Binding to a slot replaces whatever the slot held before. For example, a child added
			// under a ShapeNode's "Material" field calls SetShapeMaterial. A child under a field
			// with no branch, such as an ordinary group child, goes to the generic AddChild.
			Handle rightParentHandle = ((Node)rightParentNode).Handle;
			// DiffuseTexture is always bound to texture unit 0 of the material. As in RemoveChild,
			// the "PrimitiveShader" branch exists only to keep that child out of the generic
			// AddChild.
			Type parentType = ((Node)rightParentNode).Type;

			// Dynamic States

			if (typeof(StateNode).IsAssignableFrom(childType))
				m_nativeRenderer.AddStateAttribute(rightParentHandle, leftChildHandle);
			else if (typeof(ShapeNode).IsAssignableFrom(parentType) && parentField == "Geometry")
				m_nativeRenderer.SetShapeGeometry(rightParentHandle, leftChildHandle);
			else if (typeof(ShapeNode).IsAssignableFrom(parentType) && parentField == "Material")
				m_nativeRenderer.SetShapeMaterial(rightParentHandle, leftChildHandle);
			else if (typeof(GLSLMaterialNode).IsAssignableFrom(parentType) && parentField == "VertexShader")
				m_nativeRenderer.SetShaderMaterialVertexShader(rightParentHandle, leftChildHandle);
			else if (typeof(GLSLMaterialNode).IsAssignableFrom(parentType) && parentField == "FragmentShader")
				m_nativeRenderer.SetShaderMaterialFragmentShader(rightParentHandle, leftChildHandle);
			else if (typeof(GLSLMaterialNode).IsAssignableFrom(parentType) && parentField == "PrimitiveShader")
				/* do nothing */;
			else if (typeof(StaticShaderNode).IsAssignableFrom(parentType) && parentField == "ActiveResource")
				m_nativeRenderer.SetShaderSourceResource(rightParentHandle, leftChildHandle);
			else if (typeof(MaterialNode).IsAssignableFrom(parentType) && parentField == "DiffuseTexture")
				m_nativeRenderer.SetMaterialTexture(rightParentHandle, 0, leftChildHandle);
			else if (typeof(MeshNode).IsAssignableFrom(parentType) && parentField == "ActiveResource")
				m_nativeRenderer.SetMeshResource(rightParentHandle, leftChildHandle);
			else if (typeof(TextureNode).IsAssignableFrom(parentType) && parentField == "ActiveResource")
				m_nativeRenderer.SetTextureResource(rightParentHandle, leftChildHandle);

			else if (typeof(IndexedFaceSetNode).IsAssignableFrom(parentType) && parentField == "Coordinates")
				m_nativeRenderer.SetIndexedSetCoordinates(rightParentHandle, leftChildHandle);
			else if (typeof(IndexedLineSetNode).IsAssignableFrom(parentType) && parentField == "Coordinates")
				m_nativeRenderer.SetIndexedSetCoordinates(rightParentHandle, leftChildHandle);
			else if (typeof(IndexedFaceSetNode).IsAssignableFrom(parentType) && parentField == "Colors")
				m_nativeRenderer.SetIndexedSetColors(rightParentHandle, leftChildHandle);
			else if (typeof(IndexedLineSetNode).IsAssignableFrom(parentType) && parentField == "Colors")
				m_nativeRenderer.SetIndexedSetColors(rightParentHandle, leftChildHandle);

			// For animation

			else if (typeof(WidgetNode).IsAssignableFrom(parentType) && parentField == "Material")
				m_nativeRenderer.SetGeometryMaterial(rightParentHandle, leftChildHandle);
			else if (typeof(WidgetNode).IsAssignableFrom(parentType) && parentField == "DisabledMaterial")
				m_nativeRenderer.SetGeometryDisabledMaterial(rightParentHandle, leftChildHandle);
			else if (typeof(WidgetNode).IsAssignableFrom(parentType) && parentField == "MouseoverMaterial")
				m_nativeRenderer.SetGeometryMouseoverMaterial(rightParentHandle, leftChildHandle);
			else if (typeof(ButtonNode).IsAssignableFrom(parentType) && parentField == "MousedownMaterial")
				m_nativeRenderer.SetGeometryMousedownMaterial(rightParentHandle, leftChildHandle);

			else if (typeof(ViewportNode).IsAssignableFrom(parentType) && parentField == "BackgroundImageMaterial")
				m_nativeRenderer.SetBackgroundImageMaterial(rightParentHandle, leftChildHandle);

			else
				m_nativeRenderer.AddChild(rightParentHandle, leftChildHandle);
		}

		/// <summary>
		/// Creates the renderer object for a new right-hand node, under that node's handle. A
		/// registered handler takes precedence. After that, external visuals and the three resource
		/// kinds are handled inline. Any other type becomes a renderer group, so an unrecognised
		/// node still gets an object that can hold children.
		/// </summary>
		public override void CreateNode(IDagNode leftNode, IDagNode rightNode)
		{
			base.CreateNode(leftNode, rightNode);
			// This code should be equal to method CreateNode of SceneGraphSynchronizer

			Type nodeType = ((Node)rightNode).Type;
			// The handle comes from the right node, while the resource bytes and text below are
			// read from the left node's CoreResource.
			Handle nodeHandle = ((Node)rightNode).Handle;
			// A type served by more than one handler gets the most derived one, because of the
			// ordering RegisterSyncHandler keeps.
			SyncHandler h = LookupSyncHandler(nodeType);
			if (h != null)
				h.Create(nodeHandle);
			else if (typeof(ExternalVisualNode).IsAssignableFrom(nodeType))
				m_nativeRenderer.CreateExternalVisual(nodeHandle);
			else if (typeof(ImageResource).IsAssignableFrom(nodeType))
			{
				// The image object is created first because LoadImageResource addresses it by the
				// same handle. The byte count is the int array length cast to uint, and it is
				// passed together with the bytes and the file name.
				m_nativeRenderer.CreateImageResource(nodeHandle);
				// CoreResource must be an ImageResource here. With `as`, any other object gives
				// null, and the next line throws NullReferenceException after the renderer object
				// has already been created.
				ImageResource im = ((Node)leftNode).CoreResource as ImageResource;
				m_nativeRenderer.LoadImageResource(nodeHandle, (uint)im.MemoryFile.Length, im.MemoryFile, im.Filename);
			}
			else if (typeof(MeshResource).IsAssignableFrom(nodeType))
			{
				// Mesh resources follow the same create-then-load order as images. The mesh loader
				// takes only the length and the bytes, with no file name, and the same `as`
				// precondition applies to CoreResource.
				m_nativeRenderer.CreateMeshResource(nodeHandle);
				MeshResource m = ((Node)leftNode).CoreResource as MeshResource;
				m_nativeRenderer.LoadMeshResource(nodeHandle, (uint)m.MemoryFile.Length, m.MemoryFile);
			}
			else if (typeof(TextResource).IsAssignableFrom(nodeType))
			{
				// Text resources are filled from a string rather than bytes. The text is read from
				// the left node's resource only after the renderer object exists.
				m_nativeRenderer.CreateTextResource(nodeHandle);
				TextResource textData = ((Node)leftNode).CoreResource as TextResource;
				String text = textData.Text;
				m_nativeRenderer.SetTextResourceData(nodeHandle, text);
			}
			else
				m_nativeRenderer.CreateGroup(nodeHandle);
		}

		/// <summary>
		/// Inserts the handler before the first registered handler whose NodeType equals or is a
		/// base of the new handler's type, and appends it when there is none. This keeps every
		/// handler ahead of all handlers for bases of its type, so the first match in
		/// LookupSyncHandler is the most derived one. Example: with ShaderSyncHandler registered,
		/// VertexShaderSyncHandler is inserted before it if VertexShaderNode derives from
		/// ShaderNode. A base handler registered after a derived one is appended, because the
		/// derived handler does not match the base type.
		/// </summary>
		void RegisterSyncHandler(ISyncHandler sh)
		{
			(sh as SyncHandler).NativeRenderer = m_nativeRenderer;

			// The renderer has already been copied into the handler above. Registering an
			// ISyncHandler that is not a SyncHandler would make that `as` cast return null and
			// throw.
			for (int i = 0; i < syncHandlers.Count; ++i)
				if ((syncHandlers[i] as SyncHandler).Matches(sh.NodeType))
				{
					// Equal node types also match here. A second handler for the same type is
					// therefore placed before the first one and hides it from lookup.
					syncHandlers.Insert(i, sh);
					return;
				}
			// Reached when no registered handler covers a base of the new type. Appending keeps
			// any handlers for its derived types, which are already in the list, ahead of it.
			syncHandlers.Add(sh);
		}

		/// <summary>
		/// Returns the first handler whose NodeType is assignable from the given type, or null when
		/// none matches; callers then use their inline branches. The scan is linear and runs on
		/// every create, delete and property push.
		/// </summary>
		SyncHandler LookupSyncHandler(Type type)
		{
			foreach (SyncHandler sh in syncHandlers)
				if (sh.Matches(type))
					return sh;
			return null;
		}

		/// <summary>
		/// Declared with the interface type, but every entry is cast back to SyncHandler when used,
		/// so only SyncHandler subclasses can be stored.
		/// </summary>
		private List<ISyncHandler> syncHandlers = new List<ISyncHandler>();

		/// <summary>
		/// The order of the calls below does not affect lookup, because RegisterSyncHandler places
		/// derived handlers before base ones. EffectSyncHandler and PassSyncHandler are registered
		/// last, yet they still come before GroupSyncHandler if EffectNode and PassNode derive from
		/// GroupNode.
		/// </summary>
		private void RegisterSyncHandlers()
		{
			RegisterSyncHandler(new ShapeSyncHandler());
			RegisterSyncHandler(new TransformSyncHandler());
			RegisterSyncHandler(new AutoTransformSyncHandler());
			RegisterSyncHandler(new ObjectSyncHandler());
			RegisterSyncHandler(new CameraSyncHandler());
			RegisterSyncHandler(new LevelOfDetailSyncHandler());
			RegisterSyncHandler(new GroupSyncHandler());
			RegisterSyncHandler(new PointLightSyncHandler());
			RegisterSyncHandler(new DirectionalLightSyncHandler());
			RegisterSyncHandler(new SpotLightSyncHandler());
			RegisterSyncHandler(new MaterialSyncHandler());
			RegisterSyncHandler(new MultiMaterialSyncHandler());
			RegisterSyncHandler(new MeshSyncHandler());
			RegisterSyncHandler(new ViewportSyncHandler());
			RegisterSyncHandler(new TextureSyncHandler());
			RegisterSyncHandler(new RenderTextureSyncHandler());
			RegisterSyncHandler(new SphereSyncHandler());
			RegisterSyncHandler(new CylinderSyncHandler());
			RegisterSyncHandler(new BoxSyncHandler());
			RegisterSyncHandler(new ConeSyncHandler());
			RegisterSyncHandler(new IndexedFaceSetSyncHandler());
			RegisterSyncHandler(new IndexedLineSetSyncHandler());
			RegisterSyncHandler(new CoordinatesSyncHandler());
			RegisterSyncHandler(new NormalsSyncHandler());
			RegisterSyncHandler(new ColorsSyncHandler());
			RegisterSyncHandler(new SwitchSyncHandler());
			RegisterSyncHandler(new HeightFieldSyncHandler());
			RegisterSyncHandler(new TextLabelSyncHandler());
			RegisterSyncHandler(new AxisWidgetSyncHandler());
			RegisterSyncHandler(new ScreenSyncHandler());
			RegisterSyncHandler(new ButtonSyncHandler());
			RegisterSyncHandler(new PanelSyncHandler());
			RegisterSyncHandler(new GLSLMaterialSyncHandler());
			RegisterSyncHandler(new ShaderSyncHandler());
			RegisterSyncHandler(new VertexShaderSyncHandler());
			RegisterSyncHandler(new FragmentShaderSyncHandler());
			RegisterSyncHandler(new PrimitiveShaderSyncHandler());
			RegisterSyncHandler(new DynamicVertexShaderSyncHandler());
			RegisterSyncHandler(new DynamicFragmentShaderSyncHandler());
			RegisterSyncHandler(new DynamicPrimitiveShaderSyncHandler());
			RegisterSyncHandler(new LightModelSyncHandler());
			RegisterSyncHandler(new FogSyncHandler());
			RegisterSyncHandler(new DepthStateSyncHandler());
			RegisterSyncHandler(new SkyboxSyncHandler());
			RegisterSyncHandler(new BillboardSyncHandler());
			RegisterSyncHandler(new EffectSyncHandler());
			RegisterSyncHandler(new PassSyncHandler());
		}

		/// <summary>
		/// Counterpart of CreateNode: it releases the renderer object under the node's handle.
		/// Dispatch follows the same sequence of handler, external visual, resource kinds and then
		/// group. The object is freed as the same kind it was created as only while the node's type
		/// resolves the same way both times.
		/// </summary>
		public override void DeleteNode(IDagNode node)
		{
			base.DeleteNode(node);
			// This code should be equal to method DeleteNode of SceneGraphSynchronizer
			Type type = ((Node)node).Type;
			Handle nodeHandle = ((Node)node).Handle;
			// The node has no left partner here, so type and handle come from the single node
			// given, and the same handle is passed to whichever delete call is chosen.
			SyncHandler h = LookupSyncHandler(type);
			if (h != null)
				h.Delete(nodeHandle);
			else if (typeof(ExternalVisualNode).IsAssignableFrom(type))
				m_nativeRenderer.DeleteExternalVisual(((Node)node).Handle);
			else if (typeof(MeshResource).IsAssignableFrom(type))
				m_nativeRenderer.DeleteMeshResource(((Node)node).Handle);
			else if (typeof(ImageResource).IsAssignableFrom(type))
				m_nativeRenderer.DeleteImageResource(((Node)node).Handle);
			else if (typeof(TextResource).IsAssignableFrom(type))
				m_nativeRenderer.DeleteTextResource(((Node)node).Handle);
			else
				m_nativeRenderer.DeleteGroup(((Node)node).Handle);
		}

		/// <summary>
		/// Use this with PropertiesSyncedCount to measure one sync pass: reset the count, run the
		/// pass, then read how many node pairs passed the age check.
		/// </summary>
		public void ResetPropertiesSyncedCount()
		{ m_propertiesSyncedCounter = 0; }
		public int PropertiesSyncedCount
		{ get { return m_propertiesSyncedCounter; } }

		// Synchronize properties od two subgraph nodes
		private void syncProperties(NativeRenderer nr, Node l, Node r)
		{
			// Only synchronize if the left node is younger
			if (l.VisualAge > r.VisualAge)
			{
				// The age test skips pairs where the right node is already at or past the left
				// node. For example, left age 5 and right age 3 pushes and then sets the right
				// node to 5, so an immediate second call does nothing.
				m_propertiesSyncedCounter++;

				// Type and handle come from the left node here. CreateNode, by contrast, creates
				// objects under the right node's handle.
				Type type = l.Type;
				Handle nodeHandle = l.Handle;

				// Set manager property to support inverted scene graph
				// Could be set in native renderer but seems redundant
				Jalnetia.Core.Node o = l.Core as Jalnetia.Core.Node;
				// The root core node gets no manager call. Other core nodes get the manager string
				// from a ManagedNode extended property, or an empty string when none is attached,
				// so removing the property clears the manager on the next push.
				if (o != null && o.GetType() != typeof(RootNode))
				{
					Jalnetia.Core.Node mn;
					if (o.TryGetExtendedPropertyByType(typeof(ManagedNode), out mn))
					{
						string manager = (string)((ManagedNode)mn).Manager;
						nr.SetManager(nodeHandle, manager);
					}
					else
						nr.SetManager(nodeHandle, "");
				}

				// Handled types push their state through the handler. The handler reads from
				// l.Core, the core object, not from the wrapper node.
				SyncHandler h = LookupSyncHandler(type);
				if (h != null)
					h.SyncProperties(nodeHandle, l.Core);
				else if (typeof(ExternalVisualNode).IsAssignableFrom(type))
				{
					// External visuals have no handler. Their only pushed property is the file
					// name, which is reloaded on every push that passes the age check.
					ExternalVisualNode evn = (ExternalVisualNode)(l.Core);
					nr.LoadExternalVisual(nodeHandle, evn.FileName);
				}
				else
					throw new NotSupportedException("Cannot sync properties for unsupported type " + type);
				// Reached only after a successful push. If a handler throws, or the
				// unsupported-type branch throws, the right node keeps its old age and the pair is
				// tried again on the next sync.
				r.VisualAge = l.VisualAge;
			}
		}

#pragma warning disable 1591, 0419
		/// <summary>
		/// Base class for all per-type handlers. NodeType and Matches decide which node types a
		/// handler serves, subclasses included. Create and Delete are abstract. SyncProperties does
		/// nothing by default, so handlers that do not override it still count as supported and
		/// never reach the NotSupportedException branch.
		/// </summary>
		abstract class SyncHandler : ISyncHandler
		{
			public abstract Type NodeType { get; }
			public abstract void Create(Handle id);
			public abstract void Delete(Handle id);
			public virtual void SyncProperties(Handle id, object node) { }
			public bool Matches(Type type)
			{ return NodeType.IsAssignableFrom(type); }
			/// <summary>
			/// Write-only; RegisterSyncHandler sets it once. Later changes to the owning edit's
			/// renderer do not reach the handler.
			/// </summary>
			public NativeRenderer NativeRenderer
			{ set { m_nativeRenderer = value; } }

			protected NativeRenderer m_nativeRenderer = null;
		}

		/// <summary>
		/// Shapes push no properties of their own. Their geometry and material are bound as
		/// children through the "Geometry" and "Material" slots in AddChild.
		/// </summary>
		class ShapeSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ShapeNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateShape(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShape(id); }
		}

		class TransformSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(TransformNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateTransform(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteTransform(id); }
			override public void SyncProperties(Handle id, object node)
			{
				TransformNode tn = (TransformNode)node;
				Transform xform = tn.Transform;
				// The whole transform is sent as one 4x4 matrix from ToMatrix4, so the renderer
				// receives only the composed result and not the separate parts.
				m_nativeRenderer.SetTransformProperties(id, xform.ToMatrix4());
			}
		}

		class AutoTransformSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(AutoTransformNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateAutoTransform(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteAutoTransform(id); }
			override public void SyncProperties(Handle id, object node)
			{
				AutoTransformNode xform = (AutoTransformNode)node;

				// The rotate mode is sent as its enum's integer value, so the renderer must number
				// the modes the same way. The eye-movement tolerance and the scale-to-screen flag
				// are passed unchanged.
				m_nativeRenderer.SetAutoTransformProperties(id,
				                                            xform.AutoUpdateEyeMovementTolerance,
				                                            (int)(xform.AutoRotateMode),
				                                            xform.AutoScaleToScreen);
			}

		}

		/// <summary>
		/// Object nodes reuse the renderer's transform object and are synced exactly like
		/// TransformNode, from their own Transform.
		/// </summary>
		class ObjectSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ObjectNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateTransform(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteTransform(id); }
			override public void SyncProperties(Handle id, object node)
			{
				ObjectNode objn = (ObjectNode)node;
				Transform xform = objn.Transform;
				m_nativeRenderer.SetTransformProperties(id, xform.ToMatrix4());
			}
		}

		class CameraSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(CameraNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateCamera(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteCamera(id); }
			override public void SyncProperties(Handle id, object node)
			{
				CameraNode cam = (CameraNode)node;
				float fov = cam.FieldOfView;
				float near = cam.Near;
				float far = cam.Far;

				// Projection type, field-of-view binding and field specification mode are sent as
				// enum integers. Eye separation and focus distance are widened to double, and the
				// sixth argument is always false.
				m_nativeRenderer.SetCameraProperties(
				                id,
				                (int)cam.ProjectionType,
				                (int)cam.FieldOfViewBinding,
				                (int)cam.FieldSpecificationMode,
				                cam.FieldOfView,
				                false,
				                cam.Near,
				                cam.Far,
				                cam.Uniform,
				                cam.Left,
				                cam.Right,
				                cam.Bottom,
				                cam.Top,
				                (double)(cam.EyeSeparation),
				                (double)(cam.FocusDistance));
			}
		}

		class LevelOfDetailSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(LevelOfDetailNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateLevelOfDetail(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteLevelOfDetail(id); }
			override public void SyncProperties(Handle id, object node)
			{
				LevelOfDetailNode lod = (LevelOfDetailNode)node;
				float[] ranges = lod.RangeList;
				// The range array is passed exactly as the node returns it, without copying it or
				// checking its length.
				m_nativeRenderer.SetLevelOfDetailProperties(id, ranges);
			}
		}

		/// <summary>
		/// Groups have no settings to push. Their children are linked through the generic AddChild
		/// and RemoveChild fallbacks.
		/// </summary>
		class GroupSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(GroupNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateGroup(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteGroup(id); }
		}

		/// <summary>
		/// Like groups, billboards push no properties and only need a matching create and delete.
		/// </summary>
		class BillboardSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(BillboardNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateBillboard(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteBillboard(id); }
		}

		/// <summary>
		/// The renderer has no effect objects of its own: an effect and its passes stand as groups
		/// that hold the passes and their shaders, with no settings to push.
		/// </summary>
		class EffectSyncHandler : GroupSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(EffectNode); } }
		}

		/// <summary>
		/// Like EffectSyncHandler, this inherits group creation and deletion and changes only the
		/// node type it matches.
		/// </summary>
		class PassSyncHandler : GroupSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(PassNode); } }
		}

		class PointLightSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(PointLightNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreatePointLight(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeletePointLight(id); }
			override public void SyncProperties(Handle id, object node)
			{
				// The node is cast to LightNode, so any type served here must derive from
				// LightNode. Only the ambient, diffuse and specular colours are pushed; the
				// directional handler below does the same.
				LightNode ln = (LightNode)node;
				// Attenuation type is not set here even if core supplies it
				m_nativeRenderer.SetLightProperties(id,
				                                    ln.AmbientColor,
				                                    ln.DiffuseColor,
				                                    ln.SpecularColor);
			}
		}

		class DirectionalLightSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(DirectionalLightNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateDirectionalLight(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteDirectionalLight(id); }
			override public void SyncProperties(Handle id, object node)
			{
				LightNode ln = (LightNode)node;
				// Attenuation type is not set here even if core supplies it
				m_nativeRenderer.SetLightProperties(id,
				                                    ln.AmbientColor,
				                                    ln.DiffuseColor,
				                                    ln.SpecularColor);
			}
		}

		class SpotLightSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(SpotLightNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateSpotLight(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteSpotLight(id); }
			override public void SyncProperties(Handle id, object node)
			{
				SpotLightNode ln = (SpotLightNode)node;
				// Attenuation type is not set here even if core supplies it
				m_nativeRenderer.SetLightProperties(id,
				                                    ln.AmbientColor,
				                                    ln.DiffuseColor,
				                                    ln.SpecularColor);
				// Spot lights get the shared colour call first, then their exponent, cut-off and
				// three attenuation terms in a second call on the same handle.
				m_nativeRenderer.SetSpotLightProperties(id,
				                                        ln.Exponent,
				                                        ln.CutOff,
				                                        ln.ConstantAttenuation,
				                                        ln.LinearAttenuation,
				                                        ln.QuadraticAttenuation);
			}
		}

		class MaterialSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(MaterialNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateMaterial(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteMaterial(id); }
			override public void SyncProperties(Handle id, object node)
			{
				MaterialNode matn = (MaterialNode)node;
				// Opacity is read through GetOpacity, and cull face, render bin and polygon mode
				// are sent in the same call as the colours.
				m_nativeRenderer.SetMaterialProperties(id,
				                                       matn.AmbientColor,
				                                       matn.DiffuseColor,
				                                       matn.SpecularColor,
				                                       matn.EmissiveColor,
				                                       matn.Shininess,
				                                       matn.GetOpacity(),
				                                       matn.CullFace,
				                                       matn.RenderBin,
				                                       matn.PolygonMode);
			}
		}

		class MultiMaterialSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(MultiMaterialNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateMultiMaterial(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteMultiMaterial(id); }
			override public void SyncProperties(Handle id, object node)
			{
				MultiMaterialNode matn = (MultiMaterialNode)node;
				Handle[] handles;
				// The handle array keeps the order and length of the sub-material list, with
				// Handle.Null for an empty entry. For example, sub-materials [A, none, B] become
				// [handle of A, Handle.Null, handle of B], so slot indices stay aligned.
				handles = new Handle[matn.SubMaterials.Count];
				for (int i = 0; i < handles.Length; ++i)
				{
					if (!matn.SubMaterials[i].IsNull())
						handles[i] = ((Jalnetia.Core.Node)matn.SubMaterials[i].Target).Handle;
					else
						handles[i] = Handle.Null;
				}
				m_nativeRenderer.SetMultiMaterialProperties(id, handles);
			}
		}
		/// <summary>
		/// Mesh data is attached through the "ActiveResource" slot in AddChild, so this handler
		/// pushes nothing.
		/// </summary>
		class MeshSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(MeshNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateMesh(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteMesh(id); }
		}

		class ViewportSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ViewportNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateViewport(0, id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteViewport(id); }
			override public void SyncProperties(Handle id, object node)
			{
				// The camera reference points at a core node, and the CameraNode is looked up as
				// an extended property of that node. If the referenced node has none, or there is
				// no reference, cam stays null and Handle.Null is sent.
				ViewportNode viewport = (ViewportNode)node;
				Jalnetia.Core.Node cam = null;
				if (!Jalnetia.Core.Reference.IsNull(viewport.Camera.Value))
					((Jalnetia.Core.Node)viewport.Camera.Value.Target).TryGetExtendedPropertyByType(typeof(CameraNode), out cam);

				Jalnetia.Core.Node rootNode = null;

				// The root is the referenced node itself, with no extended-property lookup; an
				// empty reference sends Handle.Null.
				if (!Jalnetia.Core.Reference.IsNull(viewport.Root.Value)) {
					rootNode = (Jalnetia.Core.Node)viewport.Root.Value.Target;
				}

				// The rectangle is sent as left, bottom, right, top, each narrowed to float,
				// followed by the root and camera handles and the background and clear settings.
				m_nativeRenderer.SetViewportProperties(id,
				                                       (float)(viewport.Rectangle.Left),
				                                       (float)(viewport.Rectangle.Bottom),
				                                       (float)(viewport.Rectangle.Right),
				                                       (float)(viewport.Rectangle.Top),
				                                       (rootNode == null) ? Handle.Null : rootNode.Handle,
				                                       (cam == null) ? Handle.Null : cam.Handle,
				                                       viewport.BackgroundColor,
				                                       viewport.ClearColor,
				                                       viewport.ClearDepth,
				                                       viewport.BackgroundImage);

				Handle[] handles;
				// Dependencies become handles in list order, with Handle.Null for empty
				// references, using the same scheme as the sub-materials of a multi-material.
				handles = new Handle[viewport.Dependencies.Count];
				for (int i = 0; i < handles.Length; ++i)
				{
					if (!viewport.Dependencies[i].IsNull())
						handles[i] = ((Jalnetia.Core.Node)viewport.Dependencies[i].Target).Handle;
					else
						handles[i] = Handle.Null;
				}

				Jalnetia.Core.Node targetNode = null;

				if (!viewport.Target.Value.IsNull()) {
					targetNode = (Jalnetia.Core.Node)viewport.Target.Value.Target;
				}

				// The render target, sub-surface selection, render order and dependency handles go
				// in a second call after the main viewport properties; the render order is sent as
				// an enum integer.
				m_nativeRenderer.SetViewportTargetProperties(id,
				                                             (targetNode == null) ? Handle.Null : targetNode.Handle,
				                                             viewport.TargetSubSurface.MipLevel,
				                                             viewport.TargetSubSurface.StereoView,
				                                             viewport.TargetSubSurface.CubeSide,
				                                             (int)viewport.RenderOrder,
				                                             handles);
			}
		}

		class TextureSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(TextureNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateTexture(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteTexture(id); }
			override public void SyncProperties(Handle id, object node)
			{
				TextureNode texture = (TextureNode)node;
				float scaleU = texture.ScaleU;
				float scaleV = texture.ScaleV;
				float scaleW = texture.ScaleW;
				// The three scale factors become a scale matrix that is sent as the texture
				// matrix. For example, ScaleU 2, ScaleV 2 and ScaleW 1 give a matrix scaling by 2,
				// 2 and 1.
				Matrix4 texMat = Matrix4.CreateScale(scaleU, scaleV, scaleW);

				// Wrap and filter enums are sent as unsigned integers, and the maximum anisotropy
				// and border colour are passed unchanged.
				m_nativeRenderer.SetTextureProperties(
				                id,
				                (uint)texture.WrapU,
				                (uint)texture.WrapV,
				                (uint)texture.WrapW,
				                (uint)texture.MinFilter,
				                (uint)texture.MagFilter,
				                texture.MaxAnisotropy,
				                texture.BorderColor,
				                texMat);
			}
		}

		class RenderTextureSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(RenderTextureNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateRenderTexture(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteRenderTexture(id); }
			override public void SyncProperties(Handle id, object node)
			{
				RenderTextureNode rendertexture = (RenderTextureNode)node;

				// Mip levels are counted from the larger side of the texture.
				int size = System.Math.Max(rendertexture.Width, rendertexture.Height);

				int mipCount = 0;
				if (rendertexture.Mipmap)
				{
					// Counts halvings until the size reaches zero. 256 passes through 256, 128,
					// 64, 32, 16, 8, 4, 2 and 1, giving 9 levels. 300 also gives 9. Without
					// mipmapping, or with a size of 0, the count stays 0.
					while (size >= 1)
					{
						size = size >> 1;
						mipCount++;
					}
				}
				m_nativeRenderer.SetRenderTextureProperties(id,
				                                            rendertexture.Width,
				                                            rendertexture.Height,
				                                            1, //No 3D render texture support yet
				                                            (int)rendertexture.TextureType,
				                                            (int)rendertexture.PixelFormat,
				                                            mipCount,
				                                            rendertexture.Stereo,
				                                            rendertexture.RenderToImage);
				// Render textures then get the same sampler-settings call as ordinary textures, on
				// the same handle, but with an identity texture matrix because no scale values are
				// read from them.
				m_nativeRenderer.SetTextureProperties(
				                id,
				                (uint)rendertexture.WrapU,
				                (uint)rendertexture.WrapV,
				                (uint)rendertexture.WrapW,
				                (uint)rendertexture.MinFilter,
				                (uint)rendertexture.MagFilter,
				                rendertexture.MaxAnisotropy,
				                rendertexture.BorderColor,
				                Matrix4.Identity);
			}
		}
		class SphereSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(SphereNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateSphere(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteSphere(id); }
			override public void SyncProperties(Handle id, object node)
			{
				SphereNode sphere = (SphereNode)node;
				float r = sphere.Radius;
				// Only the radius is pushed; the sphere has no centre field here.
				m_nativeRenderer.SetSphereProperties(id, r);
			}
		}

		class CylinderSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(CylinderNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateCylinder(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteCylinder(id); }
			override public void SyncProperties(Handle id, object node)
			{
				CylinderNode cyl = (CylinderNode)node;
				// The centre is converted to Vector3F; radius and height are sent as floats. The
				// cone handler below sends the same three values.
				Vector3F center = cyl.Center.ToVector3F();
				float r = cyl.Radius;
				float h = cyl.Height;
				m_nativeRenderer.SetCylinderProperties(id, center, r, h);
			}
		}

		class BoxSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(BoxNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateBox(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteBox(id); }
			override public void SyncProperties(Handle id, object node)
			{
				BoxNode box = (BoxNode)node;
				// Centre and size are both converted to Vector3F and sent in one call.
				Vector3F center = box.Center.ToVector3F();
				Vector3F size = box.Size.ToVector3F();
				m_nativeRenderer.SetBoxProperties(id, center, size);
			}
		}

		class ConeSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ConeNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateCone(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteCone(id); }
			override public void SyncProperties(Handle id, object node)
			{
				ConeNode cone = (ConeNode)node;
				Vector3F center = cone.Center.ToVector3F();
				float r = cone.Radius;
				float h = cone.Height;
				m_nativeRenderer.SetConeProperties(id, center, r, h);
			}
		}

		class SkyboxSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(SkyboxNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateSkybox(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteSkybox(id); }
			override public void SyncProperties(Handle id, object node)
			{
				SkyboxNode skybox = (SkyboxNode)node;
				Vector3 size = skybox.Size;
				// The size goes as a Vector3 with no conversion, unlike the other primitives,
				// which send Vector3F.
				m_nativeRenderer.SetSkyboxProperties(id, size);
			}
		}

		class IndexedFaceSetSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(IndexedFaceSetNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateIndexedFaceSet(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteIndexedFaceSet(id); }
			override public void SyncProperties(Handle id, object node)
			{
				IndexedFaceSetNode ifs = (IndexedFaceSetNode)node;
				// Index lists are copied into new arrays, coordinate indices first and colour
				// indices second. An empty list gives a zero-length array, and that array is still
				// sent.
				int[] cIndices = new int[ifs.CoordinateIndexes.Count];
				ifs.CoordinateIndexes.CopyTo(cIndices, 0);
				m_nativeRenderer.SetIndexedSetCoordinateIndices(id, cIndices);
				int[] colIndices = new int[ifs.ColorIndexes.Count];
				ifs.ColorIndexes.CopyTo(colIndices, 0);
				m_nativeRenderer.SetIndexedSetColorIndices(id, colIndices);
			}
		}

		/// <summary>
		/// Same as the face-set handler, but bound to IndexedLineSetNode.
		/// </summary>
		class IndexedLineSetSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(IndexedLineSetNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateIndexedLineSet(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteIndexedLineSet(id); }
			override public void SyncProperties(Handle id, object node)
			{
				IndexedLineSetNode ils = (IndexedLineSetNode)node;
				int[] cIndices = new int[ils.CoordinateIndexes.Count];
				ils.CoordinateIndexes.CopyTo(cIndices, 0);
				m_nativeRenderer.SetIndexedSetCoordinateIndices(id, cIndices);
				int[] colIndices = new int[ils.ColorIndexes.Count];
				ils.ColorIndexes.CopyTo(colIndices, 0);
				m_nativeRenderer.SetIndexedSetColorIndices(id, colIndices);
			}
		}

		class CoordinatesSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(CoordinatesNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateCoordinates(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteCoordinates(id); }
			override public void SyncProperties(Handle id, object node)
			{
				CoordinatesNode cn = (CoordinatesNode)node;
				// Points are flattened to x, y, z floats, with point i at positions 3i to 3i+2.
				// For example, two points give six floats. Each component is cast to float.
				float[] points = new float[cn.Points.Count * 3];
				for (int i = 0; i < cn.Points.Count; ++i)
				{
					Vector3 p = cn.Points[i];
					points[3 * i] = (float)(p.X);
					points[3 * i + 1] = (float)(p.Y);
					points[3 * i + 2] = (float)(p.Z);
				}
				m_nativeRenderer.SetCoordinatesProperties(id, points);
			}
		}

		class NormalsSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(NormalsNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateNormals(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteNormals(id); }
			override public void SyncProperties(Handle id, object node)
			{
			}
		}

		class ColorsSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ColorsNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateColors(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteColors(id); }
			override public void SyncProperties(Handle id, object node)
			{
				ColorsNode cn = (ColorsNode)node;
				// Colours are flattened to four floats each, in red, green, blue, alpha order,
				// with colour i at positions 4i to 4i+3. For example, two colours give eight
				// floats.
				float[] cols = new float[cn.Colors.Count * 4];
				for (int i = 0; i < cn.Colors.Count; ++i)
				{
					ColorRGBA c = cn.Colors[i];
					// Red, green and blue are read through a ColorRGB view of each entry. An entry
					// that is not a ColorRGB gives null there and throws.
					cols[4 * i] = (c as ColorRGB).Red;
					cols[4 * i + 1] = (c as ColorRGB).Green;
					cols[4 * i + 2] = (c as ColorRGB).Blue;
					cols[4 * i + 3] = c.Alpha;
				}
				m_nativeRenderer.SetColorsProperties(id, cols);
			}
		}

		class SwitchSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(SwitchNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateSwitch(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteSwitch(id); }
			override public void SyncProperties(Handle id, object node)
			{
				SwitchNode sw = (SwitchNode)node;
				// The switch value is converted to uint before it is sent.
				uint value = (uint)sw.Value;
				m_nativeRenderer.SetSwitchProperties(id, value);
			}
		}

		class HeightFieldSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(HeightFieldNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateHeightField(id); }
			override public void Delete(Handle id)
			{ }
			override public void SyncProperties(Handle id, object node)
			{
			}
		}

		class AxisWidgetSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(AxisWidgetNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateAxisWidget(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteAxisWidget(id); }
			override public void SyncProperties(Handle id, object node)
			{
				AxisWidgetNode awn = (AxisWidgetNode)node;

				Quaternion rot;
				// The rotation comes from the camera transform's rotation matrix and is inverted
				// as a quaternion. Its vector part X, Y, Z and its scalar S are sent as four
				// separate arguments.
				Matrix3 m = awn.CameraTransform.Transform.Rotation.GetRotationMatrix();
				rot = new Quaternion(m).Inverse();

				// Position, size, enabled, visible and the absolute-axis flags are unpacked from
				// their value wrappers. ZOrder is sent on its own, not packed with the position.
				m_nativeRenderer.SetAxisWidgetProperties(id, awn.Position.Value.X, awn.Position.Value.Y, awn.ZOrder.Value,
				                                         awn.Size.Value.X, awn.Size.Value.Y, awn.Enabled.Value,
				                                         awn.Visible.Value, rot.V.X, rot.V.Y, rot.V.Z, rot.S,
				                                         awn.AbsoluteXAxisCoordinates.Value,
				                                         awn.AbsoluteYAxisCoordinates.Value);
			}
		}

		class TextLabelSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(TextlabelNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateText(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteText(id); }
			override public void SyncProperties(Handle id, object node)
			{
				TextlabelNode tln = (TextlabelNode)node;

				// Position X and Y are packed with ZOrder into one Vector3, and size, minimum size
				// and maximum size into Vector2s. Alignment is sent as its enum integer.
				m_nativeRenderer.SetTextProperties(id, tln.Text.Value, tln.Font.Value,
				                                   tln.FontHeight.Value,
				                                   new Vector3(tln.Position.Value.X, tln.Position.Value.Y, tln.ZOrder.Value),
				                                   new Vector2(tln.Size.Value.X, tln.Size.Value.Y), tln.Color.Value,
				                                   tln.DisabledColor.Value, tln.MouseoverColor.Value, tln.Enabled.Value,
				                                   tln.Visible.Value, tln.Statistics.Value, tln.SimulationFPS.Value,
				                                   (int)tln.Alignment.Value,
				                                   tln.AutoFontHeight.Value,
				                                   tln.AutoFontHeightFactor.Value,
				                                   new Vector2(tln.MinSize.Value.X, tln.MinSize.Value.Y),
				                                   new Vector2(tln.MaxSize.Value.X, tln.MaxSize.Value.Y),
				                                   tln.AbsoluteXAxisCoordinates.Value,
				                                   tln.AbsoluteYAxisCoordinates.Value);
			}
		}

		class ScreenSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ScreenNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateScreen(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteScreen(id); }
			override public void SyncProperties(Handle id, object node)
			{
				ScreenNode sn = (ScreenNode)node;

				// Screens get position, size and size limits as Vector2s, with no z order,
				// together with the enabled, visible and absolute-axis flags.
				m_nativeRenderer.SetScreenProperties(id,
				                                     new Vector2(sn.Position.Value.X, sn.Position.Value.Y),
				                                     new Vector2(sn.Size.Value.X, sn.Size.Value.Y), sn.Enabled.Value,
				                                     sn.Visible.Value,
				                                     new Vector2(sn.MinSize.Value.X, sn.MinSize.Value.Y),
				                                     new Vector2(sn.MaxSize.Value.X, sn.MaxSize.Value.Y),
				                                     sn.AbsoluteXAxisCoordinates.Value, sn.AbsoluteYAxisCoordinates.Value);

			}
		}

		/// <summary>
		/// Buttons and panels both map to the renderer's geometry object. Their materials are bound
		/// through the WidgetNode and ButtonNode slots in AddChild.
		/// </summary>
		class ButtonSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ButtonNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateGeometry(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteGeometry(id); }
			override public void SyncProperties(Handle id, object unknode)
			{
				ButtonNode bn = (ButtonNode)unknode;

				// Four colours are sent in this order: normal, disabled, mouseover and mousedown.
				// Position includes ZOrder as its third component.
				m_nativeRenderer.SetGeometryProperties(id, new Vector3(bn.Position.Value.X, bn.Position.Value.Y, bn.ZOrder.Value),
				                                       new Vector2(bn.Size.Value.X, bn.Size.Value.Y),
				                                       bn.Color.Value,
				                                       bn.DisabledColor.Value,
				                                       bn.MouseoverColor.Value,
				                                       bn.MousedownColor.Value,
				                                       bn.Enabled.Value,
				                                       bn.Visible.Value,
				                                       new Vector2(bn.MinSize.Value.X, bn.MinSize.Value.Y),
				                                       new Vector2(bn.MaxSize.Value.X, bn.MaxSize.Value.Y),
				                                       bn.AbsoluteXAxisCoordinates.Value, bn.AbsoluteYAxisCoordinates.Value);
			}
		}

		class PanelSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(PanelNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateGeometry(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteGeometry(id); }
			override public void SyncProperties(Handle id, object unknode)
			{
				PanelNode pn = (PanelNode)unknode;

				// The panel's Color is passed in the mousedown colour position as well as in the
				// normal position, so both receive the same value.
				m_nativeRenderer.SetGeometryProperties(id, new Vector3(pn.Position.Value.X, pn.Position.Value.Y, pn.ZOrder.Value), new Vector2(pn.Size.Value.X,
				                                                                                                                                 pn.Size.Value.Y), pn.Color.Value,
				                                       pn.DisabledColor.Value,
				                                       pn.MouseoverColor.Value,
				                                       pn.Color.Value,
				                                       pn.Enabled.Value, pn.Visible.Value,
				                                       new Vector2(pn.MinSize.Value.X, pn.MinSize.Value.Y),
				                                       new Vector2(pn.MaxSize.Value.X, pn.MaxSize.Value.Y),
				                                       pn.AbsoluteXAxisCoordinates.Value, pn.AbsoluteYAxisCoordinates.Value);
			}
		}

		class GLSLMaterialSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(GLSLMaterialNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateShaderMaterial(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShaderMaterial(id); }
			override public void SyncProperties(Handle id, object unknode)
			{
				// The `as` cast gives null for any other node type, and the first member access
				// below then throws.
				GLSLMaterialNode shader = unknode as GLSLMaterialNode;

				// When the node asks for a log, the renderer's info log and variable list are read
				// back into the node before any uniform is set, so they reflect the state left by
				// earlier pushes.
				if (shader.WantLog) {
					string log = m_nativeRenderer.GetShaderMaterialInfoLog(id);
					shader.SetLog(log);

					ProgramVarInfo[] vars = m_nativeRenderer.GetShaderMaterialVariables(id, 1);
					shader.SetVariables(vars);
				}
				// A non-empty Id takes precedence over Name; ShaderSyncHandler names plain shaders
				// by the same rule.
				if (shader.Id.Length > 0)
					m_nativeRenderer.SetShaderMaterialName(id, shader.Id);
				else
					m_nativeRenderer.SetShaderMaterialName(id, shader.Name);
				// Counts texture units given to sampler uniforms during this push, starting from 0
				// each time. For example, uniforms [sampler on texture A, float, sampler on
				// texture B] give A unit 0 and B unit 1. A sampler whose target is not a texture
				// takes no unit.
				int textureUnit = 0;
				// Sync uniform variables
				for (int i = 0; i < shader.Uniforms.Count; ++i)
				{
					Uniform u = shader.Uniforms[i];
					// Array uniforms: matrix, sampler and void arrays are skipped. Every other
					// type is sent only when the value has the matching array type and is ignored
					// otherwise, except Int, which is cast without a check.
					if (u.IsArray)
					{
						GLSLType type = u.GLSLType;
						switch (type)
						{
						case GLSLType.Mat2:
							break;
						case GLSLType.Mat3:
							break;
						case GLSLType.Mat4:
							break;
						case GLSLType.Void:
							break;
						case GLSLType.Sampler1D:
							break;
						case GLSLType.Sampler2D:
							break;
						case GLSLType.Sampler3D:
							break;
						case GLSLType.SamplerCube:
							break;
						case GLSLType.Sampler1DShadow:
							break;
						case GLSLType.Sampler2DShadow:
							break;
						case GLSLType.Float:
							// Float arrays accept float[] or double[], and each is sent through
							// its own overload of the same renderer method.
							if (u.Value is float[])
							{
								float[] f = (float[])(u.Value);
								m_nativeRenderer.SetShaderMaterialUniformFloatArray(id, u.Name, f);
							}
							else if (u.Value is double[])
								m_nativeRenderer.SetShaderMaterialUniformFloatArray(id, u.Name, u.Value as double[]);
							break;
						case GLSLType.Vec2:
							if (u.Value is Vector2[])
								m_nativeRenderer.SetShaderMaterialUniformVec2Array(id, u.Name, u.Value as Vector2[]);
							else if (u.Value is Vector2F[])
								m_nativeRenderer.SetShaderMaterialUniformVec2Array(id, u.Name, u.Value as Vector2F[]);
							break;
						case GLSLType.Vec3:
							if (u.Value is Vector3[])
								m_nativeRenderer.SetShaderMaterialUniformVec3Array(id, u.Name, u.Value as Vector3[]);
							else if (u.Value is Vector3F[])
								m_nativeRenderer.SetShaderMaterialUniformVec3Array(id, u.Name, u.Value as Vector3F[]);
							else if (u.Value is ColorRGB[])
							{
								m_nativeRenderer.SetShaderMaterialUniformVec3Array(id, u.Name, u.Value as ColorRGB[]);
							}
							break;
						case GLSLType.Vec4:
							if (u.Value is Vector4[])
								m_nativeRenderer.SetShaderMaterialUniformVec4Array(id, u.Name, u.Value as Vector4[]);
							else if (u.Value is Vector4F[])
								m_nativeRenderer.SetShaderMaterialUniformVec4Array(id, u.Name, u.Value as Vector4F[]);
							else if (u.Value is ColorRGBA[])
							{
								m_nativeRenderer.SetShaderMaterialUniformVec4Array(id, u.Name, u.Value as ColorRGBA[]);
							}
							break;
						case GLSLType.Int:
							{
								// Unlike the other array cases, there is no type check here. A
								// value that is not int[] throws InvalidCastException, which
								// escapes SynchronizeProperties unwrapped.
								int[] ia = (int[])(u.Value);
								m_nativeRenderer.SetShaderMaterialUniformIntArray(id, u.Name, ia);
							}
							break;
						case GLSLType.Ivec2:
							if (u.Value is Vector2Int32[])
								m_nativeRenderer.SetShaderMaterialUniformInt2Array(id, u.Name, u.Value as Vector2Int32[]);
							break;
						case GLSLType.Ivec3:
							if (u.Value is Vector3Int32[])
								m_nativeRenderer.SetShaderMaterialUniformInt3Array(id, u.Name, u.Value as Vector3Int32[]);
							break;
						case GLSLType.Ivec4:
							if (u.Value is Vector4Int32[])
								m_nativeRenderer.SetShaderMaterialUniformInt4Array(id, u.Name, u.Value as Vector4Int32[]);
							break;
						case GLSLType.Bool:
							if (u.Value is bool[])
								m_nativeRenderer.SetShaderMaterialUniformBoolArray(id, u.Name, u.Value as bool[]);
							break;
						case GLSLType.Bvec2:
							if (u.Value is Vector2Bool[])
								m_nativeRenderer.SetShaderMaterialUniformBool2Array(id, u.Name, u.Value as Vector2Bool[]);
							break;
						case GLSLType.Bvec3:
							if (u.Value is Vector3Bool[])
								m_nativeRenderer.SetShaderMaterialUniformBool3Array(id, u.Name, u.Value as Vector3Bool[]);
							break;
						case GLSLType.Bvec4:
							if (u.Value is Vector4Bool[])
								m_nativeRenderer.SetShaderMaterialUniformBool4Array(id, u.Name, u.Value as Vector4Bool[]);
							break;
						}
					}
					else
					{
						// Single values: the scalar cases and the else branches use direct casts,
						// so a value of the wrong type throws InvalidCastException and the right
						// node's age is left unchanged. Void has no case and is skipped.
						switch (u.GLSLType)
						{
						case GLSLType.Float:
							m_nativeRenderer.SetShaderMaterialUniformFloat(id, u.Name, (float)(u.Value));
							break;
						case GLSLType.Vec2:
							if (u.Value is Vector2)
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Vector2)(u.Value));
							else
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Vector2F)(u.Value));
							break;
						case GLSLType.Vec3:
							if (u.Value is ColorRGB)
							{
								ColorRGB c3 = u.Value as ColorRGB;
								// A ColorRGB is repacked as a Vector3F from its red, green and
								// blue. The Vec4 case below does the same for ColorRGBA, adding
								// alpha.
								Vector3F v3 = new Vector3F(c3.Red, c3.Green, c3.Blue);
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, v3);
							}
							else if (u.Value is Vector3)
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Vector3)(u.Value));
							else
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Vector3F)(u.Value));
							break;
						case GLSLType.Vec4:
							if (u.Value is ColorRGBA)
							{
								ColorRGBA c4 = u.Value as ColorRGBA;
								Vector4F v4 = new Vector4F(c4.Red, c4.Green, c4.Blue, c4.Alpha);
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, v4);
							}
							else if (u.Value is Vector4)
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Vector4)(u.Value));
							else
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Vector4F)(u.Value));
							break;
						case GLSLType.Int:
							m_nativeRenderer.SetShaderMaterialUniformInt(id, u.Name, (int)(u.Value));
							break;
						case GLSLType.Ivec2:
							if (u.Value is Vector2Int32)
							{
								// Integer vector values are unpacked into int arrays of matching
								// length; a value already given as int[] is passed as it is. The
								// boolean vector cases below follow the same pattern with bool
								// arrays.
								int[] v2 = new int[2];
								v2[0] = (u.Value as Vector2Int32).X;
								v2[1] = (u.Value as Vector2Int32).Y;
								m_nativeRenderer.SetShaderMaterialUniformInt2(id, u.Name, v2);
							}
							else
								m_nativeRenderer.SetShaderMaterialUniformInt2(id, u.Name, (int[])(u.Value));
							break;
						case GLSLType.Ivec3:
							if (u.Value is Vector3Int32)
							{
								int[] v3 = new int[3];
								v3[0] = (u.Value as Vector3Int32).X;
								v3[1] = (u.Value as Vector3Int32).Y;
								v3[2] = (u.Value as Vector3Int32).Z;
								m_nativeRenderer.SetShaderMaterialUniformInt3(id, u.Name, v3);
							}
							else
								m_nativeRenderer.SetShaderMaterialUniformInt3(id, u.Name, (int[])(u.Value));
							break;
						case GLSLType.Ivec4:
							if (u.Value is Vector4Int32)
							{
								int[] v4 = new int[4];
								v4[0] = (u.Value as Vector4Int32).X;
								v4[1] = (u.Value as Vector4Int32).Y;
								v4[2] = (u.Value as Vector4Int32).Z;
								v4[3] = (u.Value as Vector4Int32).W;
								m_nativeRenderer.SetShaderMaterialUniformInt4(id, u.Name, v4);
							}
							else
								m_nativeRenderer.SetShaderMaterialUniformInt4(id, u.Name, (int[])(u.Value));
							break;
						case GLSLType.Bool:
							m_nativeRenderer.SetShaderMaterialUniformBool(id, u.Name, (bool)(u.Value));
							break;
						case GLSLType.Bvec2:
							if (u.Value is Vector2Bool)
							{
								bool[] v2 = new bool[2];
								v2[0] = (u.Value as Vector2Bool).X;
								v2[1] = (u.Value as Vector2Bool).Y;
								m_nativeRenderer.SetShaderMaterialUniformBool2(id, u.Name, v2);
							}
							else
								m_nativeRenderer.SetShaderMaterialUniformBool2(id, u.Name, (bool[])(u.Value));
							break;
						case GLSLType.Bvec3:
							if (u.Value is Vector3Bool)
							{
								bool[] v3 = new bool[3];
								v3[0] = (u.Value as Vector3Bool).X;
								v3[1] = (u.Value as Vector3Bool).Y;
								v3[2] = (u.Value as Vector3Bool).Z;
								m_nativeRenderer.SetShaderMaterialUniformBool3(id, u.Name, v3);
							}
							else
								m_nativeRenderer.SetShaderMaterialUniformBool3(id, u.Name, (bool[])(u.Value));
							break;
						case GLSLType.Bvec4:
							if (u.Value is Vector4Bool)
							{
								bool[] v4 = new bool[4];
								v4[0] = (u.Value as Vector4Bool).X;
								v4[1] = (u.Value as Vector4Bool).Y;
								v4[2] = (u.Value as Vector4Bool).Z;
								v4[3] = (u.Value as Vector4Bool).W;
								m_nativeRenderer.SetShaderMaterialUniformBool4(id, u.Name, v4);
							}
							else
								m_nativeRenderer.SetShaderMaterialUniformBool4(id, u.Name, (bool[])(u.Value));
							break;
						case GLSLType.Mat2:
							if (u.Value is Matrix2)
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Matrix2)(u.Value));
							else
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Matrix2F)(u.Value));
							break;
						case GLSLType.Mat3:
							if (u.Value is Matrix3)
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Matrix3)(u.Value));
							else
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Matrix3F)(u.Value));
							break;
						case GLSLType.Mat4:
							if (u.Value is Matrix4)
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Matrix4)(u.Value));
							else
								m_nativeRenderer.SetShaderMaterialUniform(id, u.Name, (Matrix4F)(u.Value));
							break;
						case GLSLType.Sampler1D:
						case GLSLType.Sampler2D:
						case GLSLType.Sampler3D:
						case GLSLType.SamplerCube:
						case GLSLType.Sampler1DShadow:
						case GLSLType.Sampler2DShadow:
							// A sampler value may be a Reference or the node itself. RealNode is
							// taken before the texture check, so the handle that is bound belongs
							// to the resolved node.
							Jalnetia.Core.Node n;
							if (u.Value is Reference)
								n = (Jalnetia.Core.Node)(u.Value as Reference).Target;
							else
								n = u.Value as Jalnetia.Core.Node;
							if (n != null)
								n = n.RealNode;
							// Only texture nodes are bound, and the unit counter advances only
							// when a bind happens.
							if (n is TextureBaseNode)
								m_nativeRenderer.SetShaderMaterialUniformSampler(id, u.Name, n.Handle, textureUnit++);
							break;
						}
					}
				}
				// Attributes are bound name to index in list order, after all uniforms.
				for (int i = 0; i < shader.Attributes.Count; ++i)
				{
					GLSLAttribute a = shader.Attributes[i];
					m_nativeRenderer.SetShaderMaterialAttribute(id, a.Name, a.Index);
				}		
				// Cull face, render bin and polygon mode are set last, after uniforms and
				// attributes.
				m_nativeRenderer.SetShaderMaterialProperties(id, shader.CullFace,shader.RenderBin,shader.PolygonMode);
			}
		}

		class ShaderSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(ShaderNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateShader(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{
				Jalnetia.Core.Node s = (Jalnetia.Core.Node)node;
				// Names the shader by Id when it is non-empty, otherwise by Name. The shader-kind
				// subclasses call this from their own SyncProperties.
				if (s.Id.Length > 0)
					m_nativeRenderer.SetShaderName(id, s.Id);
				else
					m_nativeRenderer.SetShaderName(id, s.Name);
			}
		}

		class VertexShaderSyncHandler : ShaderSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(VertexShaderNode); } }
			override public void Create(Handle id)
			{
				m_nativeRenderer.CreateShader(id);
				// The type code is set right after creation. DynamicVertexShaderSyncHandler uses
				// the same code; likewise the fragment pair share a code, and so do the primitive
				// pair.
				m_nativeRenderer.SetShaderType(id, 1);
			}
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{ base.SyncProperties(id, node); }
		}

		class FragmentShaderSyncHandler : ShaderSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(FragmentShaderNode); } }
			override public void Create(Handle id)
			{
				m_nativeRenderer.CreateShader(id);
				m_nativeRenderer.SetShaderType(id, 2);
			}
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{ base.SyncProperties(id, node); }
		}

		class PrimitiveShaderSyncHandler : ShaderSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(PrimitiveShaderNode); } }
			override public void Create(Handle id)
			{
				m_nativeRenderer.CreateShader(id);
				m_nativeRenderer.SetShaderType(id, 3);
			}
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{ base.SyncProperties(id, node); }
		}

		class DynamicVertexShaderSyncHandler : ShaderSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(DynamicVertexShaderNode); } }
			override public void Create(Handle id)
			{
				m_nativeRenderer.CreateShader(id);
				m_nativeRenderer.SetShaderType(id, 1);
			}
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{
				base.SyncProperties(id, node);
				DynamicShaderNode shader = node as DynamicShaderNode;
				// The source is sent after the name. The `as` cast requires a DynamicShaderNode,
				// otherwise Source is read from null and throws; the fragment and primitive
				// variants below do the same.
				m_nativeRenderer.SetShaderCode(id, shader.Source);
			}
		}

		class DynamicFragmentShaderSyncHandler : ShaderSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(DynamicFragmentShaderNode); } }
			override public void Create(Handle id)
			{
				m_nativeRenderer.CreateShader(id);
				m_nativeRenderer.SetShaderType(id, 2);
			}
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{
				base.SyncProperties(id, node);
				DynamicShaderNode shader = node as DynamicShaderNode;
				m_nativeRenderer.SetShaderCode(id, shader.Source);
			}
		}

		class DynamicPrimitiveShaderSyncHandler : ShaderSyncHandler
		{
			override public Type NodeType
			{ get { return typeof(DynamicPrimitiveShaderNode); } }
			override public void Create(Handle id)
			{
				m_nativeRenderer.CreateShader(id);
				m_nativeRenderer.SetShaderType(id, 3);
			}
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteShader(id); }
			override public void SyncProperties(Handle id, object node)
			{
				base.SyncProperties(id, node);
				DynamicShaderNode shader = node as DynamicShaderNode;
				m_nativeRenderer.SetShaderCode(id, shader.Source);
			}
		}

		class LightModelSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(LightModelNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateLightModelState(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteLightModelState(id); }
			override public void SyncProperties(Handle id, object node)
			{
				LightModelNode lm = node as LightModelNode;
				// The ambient colour is sent as the array returned by GetArray.
				m_nativeRenderer.SetLightModelStateProperties(id,
				                                              lm.AmbientColor.GetArray());
			}
		}

		class FogSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(FogNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateFogState(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteFogState(id); }
			override public void SyncProperties(Handle id, object node)
			{
				FogNode fog = (FogNode)node;
				// The fog mode is sent as its enum integer, and the colour as an array. Start
				// distance, end distance and density are unpacked from their value wrappers.
				m_nativeRenderer.SetFogStateProperties(id,
				                                       (int)(fog.Mode.Value),
				                                       fog.Color.Value.GetArray(),
				                                       fog.StartDistance.Value,
				                                       fog.EndDistance.Value,
				                                       fog.Density.Value);
			}
		}

		class DepthStateSyncHandler : SyncHandler
		{
			override public Type NodeType
			{ get { return typeof(DepthStateNode); } }
			override public void Create(Handle id)
			{ m_nativeRenderer.CreateDepthState(id); }
			override public void Delete(Handle id)
			{ m_nativeRenderer.DeleteDepthState(id); }
			override public void SyncProperties(Handle id, object node)
			{
				DepthStateNode ds = (DepthStateNode)node;
				// The depth function is sent as its enum integer, together with the enable flag,
				// the near and far range and the write flag.
				m_nativeRenderer.SetDepthStateProperties(
				                id, ds.Enable, (int)ds.DepthFunction,
				                ds.DepthNear, ds.DepthFar,
				                ds.WriteDepth);
			}
		}

		/// <summary>
		/// Contract used as the element type of the handler list. Entries are cast back to
		/// SyncHandler on use, and SyncHandler supplies Matches and the renderer setter, which are
		/// not declared here.
		/// </summary>
		interface ISyncHandler
		{
			Type NodeType { get; }
			void Create(Handle id);
			void Delete(Handle id);
			void SyncProperties(Handle id, object node);
		}
#pragma warning restore 1591, 0419
	}
}
