using System;
using Jalnetia.Core;
using Jalnetia.Core.Rendering;
using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;
using Jalnetia.Input;
using Jalnetia.Math;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Core
{
	/// <summary>
	/// Service for managing intersections
	/// </summary>
	public class IntersectService : global::Jalnetia.Core.Service
	{
		#region " Statics "

		/// <summary>
		/// Gets the instance of this service.
		/// </summary>
		/// <value>The instance of this service.</value>
		/// <exception cref="System.InvalidOperationException">
		/// No runtime exists and therefore this service can not exist.
		/// </exception>
		public static IntersectService Instance
		{
			// Reading the instance is not allowed before a Runtime exists, because the
			// ServiceManager it resolves through needs one.
			get
			{
				if (Runtime.Instance == null)
				{
					throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}
				return (IntersectService)ServiceManager.Instance.GetService(typeof(IntersectService));
			}
		} // Instance

		/// <summary>
		/// Gets the instance of this service.
		/// </summary>
		/// <param name="runtime">The runtime to retrieve this instance from.</param>
		/// <returns>The instance of this service.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref>
		///   <name>runtime</name>
		/// </paramref>
		/// is <see langword="null" />.
		/// </exception>
		public static IntersectService GetInstance (Runtime runtime)
		{
			if (runtime == null)
			{
				throw new System.ArgumentNullException("runtime");
			}

			return (IntersectService)runtime.GetService(typeof(IntersectService));
		} // GetInstance

		/// <summary>
		/// Gets whether this service has been instantiated.
		/// </summary>
		public static bool IsInstanced
		{
			get { return ServiceManager.Instance.IsCreated(typeof(IntersectService)); }
		} // IsInstanced

		/// <summary>
		///   Creates an instance and initializes it.
		/// </summary>
		/// <returns>An <see cref="IntersectService" /> instance.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// No runtime exists and therefore this service can not exist.
		/// Services can only be created by ServiceManager.
		/// </exception>
		public static IntersectService Create ()
		{
			// The lock serializes creation so two threads cannot both pass the checks and
			// construct separate instances.
			lock (s_singletonLock)
			{
				// This is required because our manager requires a runtime.
				if (Runtime.Instance == null)
				{
					throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				// Construction is allowed only while the ServiceManager is in the middle of
				// creating this service type, so direct calls from elsewhere fail here.
				if (!ServiceManager.Instance.IsCreating(typeof(IntersectService)))
				{
					throw new System.InvalidOperationException("Services can only be created by ServiceManager.");
				}

				IntersectService service = new IntersectService();
				// Initialize runs before the instance is returned, so the render-service
				// dependency is registered before the manager can start the service.
				service.Initialize();
				return service;
			}
		} // Create

		private static readonly object s_singletonLock = new object();

		#endregion
		#region " Disposal "

		/// <summary>
		///   Disposes of this instance.
		/// </summary>
		/// <param name="disposing">
		///   <para>If <see langword="true" />, the resources should
		///	    be disposed of deterministically.</para>
		///	  <para>If <see langword="false" />, only resources unused by other
		///	    objects should be released.</para>
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// The ServiceManager check applies only to deterministic disposal; the finalizer
				// path (disposing false) skips it and just sets the flag.
				if (disposing)
				{
					if (!ServiceManager.Instance.IsDisposing(typeof(IntersectService)))
					{
						throw new System.InvalidOperationException("Services can only be disposed by ServiceManager.");
					}

					// No managed resources currently.
					Uninitialize();
				}
				disposed = true;
			}
			// The base class is disposed on every call, including repeated calls after the
			// disposed flag is set.
			base.Dispose(disposing);
		} // Dispose

		/// <summary>
		///   Disposed flag.
		/// </summary>
		private bool disposed;

		#endregion
		#region " Constructors "

		/// <summary>
		/// Hide constructor.
		/// </summary>
		private IntersectService ()
			: base()
		{
		} // IntersectService

		#endregion
		#region "  Initialization "

		/// <summary>
		///   Initializes the instance.
		/// </summary>
		private void Initialize ()
		{
			// Declaring RenderService as a run-state dependency ties this service's run state to
			// the renderer, which every intersect call reaches through GetNativeRenderer.
			RunStateDependencies += Rendering.RenderService.Instance;
		} // Initialize

		/// <summary>
		///   Uninitializes the instance.
		/// </summary>
		private void Uninitialize ()
		{
		} // Uninitialize

		#endregion
		#region " Fetch NativeRenderer "

		private Jalnetia.Core.Rendering.NativeRenderer GetNativeRenderer ()
		{
			// The renderer is fetched lazily and cached on first use, so RenderService.Instance is
			// read once rather than on every pick.
			if (m_nativeRenderer == null)
			{
				m_nativeRenderer = Jalnetia.Core.Rendering.RenderService.Instance.NativeRenderer;
			}
	
			return m_nativeRenderer;
		}
		private Jalnetia.Core.Rendering.NativeRenderer m_nativeRenderer;

		#endregion
		#region " Hit Collection Processing "

		/// <summary>
		/// Recursively expands the composite node IDs and compacts multiple instances of composite nodes into one in the nodepath.
		/// </summary>
		/// <param name="nodeid">The node ID to look for.</param>
		/// <param name="scene">The scene to search.</param>
		/// <param name="list">The nodepath to append the list of nodes to.</param>
		private bool RecurseFindNodeIDInCompositeNodes (Jalnetia.Core.Handle nodeid, Scene scene, System.Collections.Generic.List<Node> list)
		{
			// Depth-first search: the node is looked up in this scene first, then inside each
			// composite node's inner scene. The list holds the chain of composite nodes that leads
			// to the match.
			Node node = scene.FindNodeByNodeId(nodeid);
			if (node != null)
			{
				list.Add(node);
				return true;
			}

			foreach (CompositeNode childCompositeNode in scene.CompositeNodes)
			{
				// The composite node is pushed before recursing and popped again on failure, so
				// when the method returns true the list ends with the found node, preceded by the
				// composites enclosing it (outermost first).
				list.Add(childCompositeNode);
				if (RecurseFindNodeIDInCompositeNodes(nodeid, childCompositeNode.GetInnerScene(), list))
				{
					return true;
				}
				else
				{
					list.RemoveAt(list.Count-1);
				}
			}

			// On failure the list is left exactly as it was on entry.
			return false;
		} // RecurseFindNodeIDInCompositeNodes

		/// <summary>
		/// Recursively expands the composite node IDs and compacts multiple instances of composite nodes into one in the nodepath.
		/// </summary>
		/// <param name="nodeid">The node ID to look for.</param>
		/// <param name="scene">The scene to search.</param>
		private System.Collections.Generic.List<Node> RecurseFindNodeIDInCompositeNodes (Jalnetia.Core.Handle nodeid, Scene scene)
		{
			// The list is empty when the handle is found nowhere in the scene or its nested
			// composites.
			System.Collections.Generic.List<Node> list = new System.Collections.Generic.List<Node>();

			RecurseFindNodeIDInCompositeNodes(nodeid, scene, list);
			return list;
		} // RecurseFindNodeIDInCompositeNodes

		private static Matrix3 ComputeNormalMatrix (Matrix4 m44)
		{
			// Normals are transformed by the inverse transpose of the upper 3x3 so they stay
			// perpendicular to surfaces under non-uniform scale. A pure translation leaves that
			// block as identity, so normals pass through unchanged. A singular 3x3 (for example a
			// zero scale) leaves nothing to invert.
			Matrix3 m = Matrix3.Transpose(Matrix3.Inverse(m44.SubMatrix3(0,0)));	// The transpose of the inverse of the upper 3x3 matrix
			return m;
		} // ComputeNormalMatrix

		private HitCollection ConvertHitCollection (Scene scene, Node root, Jalnetia.Core.Rendering.HitCollection hc, bool unwrapCompositeNodes)
		{
			// The native hit count is read once, and every GetHit call in the loop depends on the
			// native collection that is released at the end.
			int numHits = hc.NumberOfHits;
			System.Collections.Generic.List<Hit> newHits = new System.Collections.Generic.List<Hit>();

			for (int i = 0; i < numHits; i++)
			{
				System.Collections.Generic.List<Node> nodes = new System.Collections.Generic.List<Node>();
				Jalnetia.Core.Rendering.Hit h = hc.GetHit(i);
				Vector4 pointWorld = Vector4.m_zero;
				Vector3 normalWorld = Vector3.Zero;

				// With no scene, hits keep an empty node path and zero world point and normal, and
				// only the local point and normal are meaningful.
				if (scene != null)
				{
					// find all the nodes in the hit path (except the last two which will be the nodes in the mesh itself)
					if (root == null)
					{
						// add in the root
						nodes.Add(scene.Root);
					}

					// Each native handle becomes one Node. Index 0 of the search result is the
					// outermost composite node, so by default nested content is represented by its
					// top-level composite; with unwrapCompositeNodes set, the innermost match is
					// used instead.
					for (int j = 0; j < h.NodePath.Length; j++)
					{
						Jalnetia.Core.Handle nodeId = h.NodePath[j];
						System.Collections.Generic.List<Node> foundNodesInSceneGraph = RecurseFindNodeIDInCompositeNodes(nodeId, scene);
						if (foundNodesInSceneGraph.Count > 0)
						{
							if (unwrapCompositeNodes)
							{
								nodes.Add(foundNodesInSceneGraph[foundNodesInSceneGraph.Count-1]);
							}
							else
							{
								nodes.Add(foundNodesInSceneGraph[0]);
							}
						}
						else
						{
							// A handle that cannot be found in the scene aborts the whole
							// conversion, and the native collection below is then never released
							// here.
							throw new System.Exception();
						}

					}
					// The world matrix comes from the accumulated node path, so the scene root
					// added above for a null root forms part of the transform chain.
					Matrix4 m44 = Scene.WorldMatrixFromNodePath(nodes);
					// The point is promoted to homogeneous w = 1 so translation applies. For
					// example, local (1,0,0) under a translation of (0,5,0) becomes world (1,5,0).
					pointWorld = Matrix4.Multiply(m44, new Vector4(h.Point, 1));
					Matrix3 m = ComputeNormalMatrix(m44);
					normalWorld = Matrix3.Multiply(m, h.Normal);
				}

				// The polygon index is always -1 here, because the native hits carry no polygon
				// information.
				newHits.Add(new Hit(nodes, h.Point, h.Normal, pointWorld.XYZ, normalWorld, h.MeshGroupIndex, h.MeshGroupMaterialIndex, -1));
			}

			// The native collection is released as soon as it has been copied, so nothing returned
			// to callers refers to native memory.
			hc.Dispose();
			return new HitCollection(newHits);
		} // ConvertHitCollection

		#endregion
		#region " Intersect Methods "

		/// <summary>
		/// Given a line segment, this method returns a sorted collection of all intersection points.  The 
		///	collection begins with the nearest hit and progresses in order from there.  Only objects in the
		///	subdag starting at root will be tested.  Please note that hidden nodes (when visible=false) are
		///	not selectable (no hits will be found).  Only geometry nodes will return intersections.
		/// </summary>
		/// <param name="scene">The scene that the results of the intersect request will be used in.</param>
		/// <param name="lineSegmentWorld">A line segment defined in world space to use to find intersections with.</param>
		/// <param name="root">The root node that specifies a subdag to test for intersections.</param>
		/// <param name="unwrapCompositeNodes">
		///	  <c>true</c> if you want intermediate composite nodes to appear as separate nodes in the hit path (normally not desired).
		///	  This can be useful for debugging purposes.
		/// </param>
		/// <returns>A sorted collection of all hits.</returns>
		public HitCollection LineSegmentIntersect (Scene scene, LineSegment3 lineSegmentWorld, Node root, bool unwrapCompositeNodes)
		{
			// Outside the Running state an empty collection is returned rather than an exception,
			// so callers can pick at any time.
			if (CurrentRunState != RunState.Started)
			{
				return new HitCollection(new System.Collections.Generic.List<Hit>());
			}

			if (lineSegmentWorld == null)
			{
				throw new System.ArgumentNullException("lineSegmentWorld");
			}
			// A root from a different scene would produce node paths that cannot be resolved
			// against the scene given.
			if ((root != null) && (root.Scene != scene))
			{
				throw new System.ArgumentException("root must be in the scene");
			}

			Jalnetia.Core.Rendering.HitCollection hc = GetNativeRenderer().LineSegmentIntersect(lineSegmentWorld, root == null?Jalnetia.Core.Handle.Null:root.Handle);
			return ConvertHitCollection(scene, root, hc, unwrapCompositeNodes);
		} // LineSegmentIntersect 

		/// <summary>
		/// Given a screen position defined as an offset in the current render context's viewport and a camera, this method returns a sorted 
		///	collection of all intersection points.  The collection begins with the nearest hit and progresses in order from there.  Only 
		///	objects in the subdag starting at root will be tested.  Please note that hidden nodes (when visible=false) are
		///	not selectable (no hits will be found).  Only geometry nodes will return intersections.
		/// </summary>
		/// <param name="scene">The scene that the results of the intersect request will be used in.</param>
		/// <param name="positionInViewport">The offset in the render context's viewport to create a pickline for.</param>
		/// <param name="camera">The camera to use to create the pickline.</param>
		/// <param name="root">The root node that specifies a subdag to test for intersections.</param>
		/// <param name="unwrapCompositeNodes">
		///	  <c>true</c> if you want intermediate composite nodes to appear as separate nodes in the hit path (normally not desired).
		///	  This can be useful for debugging purposes.
		/// </param>
		/// <returns>A <see cref="HitCollection"/> that represents the intersections in world space.</returns>
		public HitCollection Pick (Scene scene, Vector2 positionInViewport, Node camera, Node root, bool unwrapCompositeNodes)
		{
			if (CurrentRunState != RunState.Started)
			{
				return new HitCollection(new System.Collections.Generic.List<Hit>());
			}

			if (positionInViewport == null)
			{
				throw new System.ArgumentNullException("positionInViewport");
			}
			if (camera == null)
			{
				throw new System.ArgumentNullException("camera");
			}
			if ((root != null) && (root.Scene != scene))
			{
				throw new System.ArgumentException("root must be in the scene");
			}

			Jalnetia.Core.Rendering.HitCollection hc = GetNativeRenderer().Pick(positionInViewport, camera == null?Jalnetia.Core.Handle.Null:camera.Handle, root == null?Jalnetia.Core.Handle.Null:root.Handle);
			return ConvertHitCollection(scene, root, hc, unwrapCompositeNodes);
		} // Pick

		/// <summary>
		/// Given a screen position defined as an offset in the current render context's viewport and a camera, this method returns a sorted 
		///	collection of all intersection points.  The collection begins with the nearest hit and progresses in order from there.  Only 
		///	objects in the subdag starting at root will be tested.  Please note that hidden nodes (when visible=false) are
		///	not selectable (no hits will be found).  Only geometry nodes will return intersections.
		/// </summary>
		/// <param name="scene">The scene that the results of the intersect request will be used in.</param>
		/// <param name="xpos">The X position in the viewport to create a pickline for.</param>
		/// <param name="ypos">The Y position in the viewport to create a pickline for.</param>
		/// <param name="viewportRect">The rectangle of the viewport.</param>
		/// <param name="camera">The camera to use to create the pickline.</param>
		/// <param name="root">The root node that specifies a subdag to test for intersections.</param>
		/// <param name="unwrapCompositeNodes">
		///	  <c>true</c> if you want intermediate composite nodes to appear as separate nodes in the hit path (normally not desired).
		///	  This can be useful for debugging purposes.
		/// </param>
		/// <returns>A <see cref="HitCollection"/> that represents the intersections in world space.</returns>
		public HitCollection Pick (Scene scene, int xpos, int ypos, Rectangle viewportRect, Node camera, Node root, bool unwrapCompositeNodes)
		{
			// Unlike the other overloads, this one proceeds in every state except Uninitialized,
			// and it does not validate the camera or root.
			if (CurrentRunState == RunState.Stopped)
			{
				return new HitCollection(new System.Collections.Generic.List<Hit>());
			}

			WindowManagerService wms = WindowManagerService.Instance;
			// Screen coordinates are resolved against the main window only.
			uint hostWindowID = wms.MainWindow.WindowID;

			Jalnetia.Core.Rendering.HitCollection hc = GetNativeRenderer().Pick(
										hostWindowID,
										xpos,
										ypos,
										viewportRect,
										camera == null?Jalnetia.Core.Handle.Null:camera.Handle,
										root == null?Jalnetia.Core.Handle.Null:root.Handle);
			return ConvertHitCollection(scene, root, hc, unwrapCompositeNodes);
		} // Pick

		/// <summary>
		/// Given a screen position defined as an offset in the viewport and a viewport node inside a viewport connected to
		///	a render task, this method returns a sorted collection of all intersection points.  The collection begins with the nearest hit and
		///	progresses in order from there.  Only objects in the subdag starting at root will be tested.  Please note that hidden nodes (when 
		///	visible=false) are not selectable (no hits will be found).  Only geometry nodes will return intersections.
		/// </summary>
		/// <param name="xpos">The X position in the viewport to create a pickline for.</param>
		/// <param name="ypos">The Y position in the viewport to create a pickline for.</param>
		/// <param name="viewport">The viewport node (inside a camera node inside a viewport from a render task) to use to define a camera and subdag for intersections.</param>
		/// <returns>A <see cref="HitCollection"/> that represents the intersections in world space.</returns>
		public HitCollection Pick(int xpos, int ypos, ViewportNode viewport)
		{
			if (viewport == null)
			{
				throw new System.ArgumentNullException("viewport");
			}

			Node camera;
			// The viewport's camera target must carry a CameraNode extended property, and that
			// property node, not the target itself, is what gets passed as the camera.
			if (!Reference.Dereference(viewport.Camera.Value).TryGetExtendedPropertyByType(typeof(CameraNode), out camera))
			{
				throw new System.InvalidOperationException("Viewport points to a camera that does not contain a Camera property node.");
			}

			// Composite nodes are never unwrapped on this path.
			return Pick(viewport.Scene, xpos, ypos, viewport.Rectangle, camera, Reference.Dereference(viewport.Root.Value), false);
		} // Pick

		/// <summary>
		/// Given a rectangle defined in screen space in the current render context, this method returns a sorted collection of all
		///	intersection points.  The collection begins with the nearest hit and progresses in order from there.  Only objects in the subdag 
		///	starting at root will be tested.  Please note that hidden nodes (when visible=false) are not selectable (no hits will be found).  
		///	Only geometry nodes will return intersections.  Please note that each mesh hit only returns one hit along the y axis within the
		///	pick rect.  In other words, mulitple vertical scan lines are not tested within the pick recitangle to collect multiple hits for
		///	each mesh.  This is for performance reasons.
		/// </summary>
		/// <param name="scene">The scene that the results of the intersect request will be used in.</param>
		/// <param name="xMin">The min X position in the viewport to create a pickline for.</param>
		/// <param name="yMin">The min Y position in the viewport to create a pickline for.</param>
		/// <param name="xMax">The max X position in the viewport to create a pickline for.</param>
		/// <param name="yMax">The max Y position in the viewport to create a pickline for.</param>
		/// <param name="viewportRect">The rectangle of the viewport.</param>
		/// <param name="camera">The camera to use to create the pickline.</param>
		/// <param name="root">The root node that specifies a subdag to test for intersections.</param>
		/// <param name="unwrapCompositeNodes">
		///	  <c>true</c> if you want intermediate composite nodes to appear as separate nodes in the hit path (normally not desired).
		///	  This can be useful for debugging purposes.
		/// </param>
		/// <returns>A <see cref="HitCollection"/> that represents the intersections in world space.</returns>
		public HitCollection PickRect(Scene scene, int xMin, int yMin, int xMax, int yMax, Rectangle viewportRect, Node camera, Node root, bool unwrapCompositeNodes)
		{
			if (CurrentRunState != RunState.Started)
			{
				return new HitCollection(new System.Collections.Generic.List<Hit>());
			}

			WindowManagerService wms = WindowManagerService.Instance;
			uint hostWindowID = wms.MainWindow.WindowID;

			Jalnetia.Core.Rendering.HitCollection hc = GetNativeRenderer().PickRect(
										hostWindowID,
										xMin,
										yMin,
										xMax,
										yMax,
										viewportRect,
										camera == null?Jalnetia.Core.Handle.Null:camera.Handle,
										root == null?Jalnetia.Core.Handle.Null:root.Handle);
			return ConvertHitCollection(scene, root, hc, unwrapCompositeNodes);
		} // PickRect

		/// <summary>
		/// Given a rectangle defined in screen space in the viewport this method returns a sorted collection of all
		///	intersection points.  The collection begins with the nearest hit and progresses in order from there.  Only objects in the subdag 
		///	starting at root inside the viewportnode will be tested.  Please note that hidden nodes (when visible=false) are not selectable (no hits will be found).  
		///	Only geometry nodes will return intersections.  Please note that each mesh hit only returns one hit along the y axis within the
		///	pick rect.  In other words, mulitple vertical scan lines are not tested within the pick recitangle to collect multiple hits for
		///	each mesh.  This is for performance reasons.
		/// </summary>
		/// <param name="xMin">The min X position in the viewport to create a pickline for.</param>
		/// <param name="yMin">The min Y position in the viewport to create a pickline for.</param>
		/// <param name="xMax">The max X position in the viewport to create a pickline for.</param>
		/// <param name="yMax">The max Y position in the viewport to create a pickline for.</param>
		/// <param name="viewport">The viewport node to use to pick intersections</param>
		/// <returns>A <see cref="HitCollection"/> that represents the intersections in world space.</returns>
		public HitCollection PickRect(int xMin, int yMin, int xMax, int yMax, ViewportNode viewport)
		{
			if (viewport == null)
			{
				throw new System.ArgumentNullException("viewport");
			}

			Node camera;
			if (!Reference.Dereference(viewport.Camera.Value).TryGetExtendedPropertyByType(typeof(CameraNode), out camera))
			{
				throw new System.InvalidOperationException("Viewport points to a camera that does not contain a Camera property node.");
			}

			// As with Pick, the viewport's scene, rectangle and root decide the subdag, and
			// composite nodes stay wrapped.
			return PickRect(viewport.Scene, xMin, yMin, xMax, yMax, viewport.Rectangle, camera, Reference.Dereference(viewport.Root.Value), false);
		} // PickRect

		#endregion


		private bool myOverOverlayFlag; // This service uses the native renderer to do PICK operations and using the GPA to do SceneGraph operations -- if the mouse cursor
										// is over our overlay when we do a scenegraph operation, we get a hang when trying to grab memory mapped pages from the GPU.  If
										// we are over an overlay, then we don't want to do certain scenegraph opertions (especially a traverse nodepaths).
		/// <summary>
		///	Property that tells the intersect service we are hovering over an overlay.
		/// </summary>
		public bool OverOverlay
		{
			// Nothing in this class reads the flag; it only stores the value for callers.
			get { return myOverOverlayFlag; }
			set { myOverOverlayFlag = value; }
		}

		#region " Conversion operators to allow more compact storage of Hit Collections. "

		/// <summary>
		/// converts a <see cref="HitCollection"/> collection to a <see cref="NodeHandleHitCollection"/> collection in order to store it in a smaller amount of memory.
		/// </summary>
		/// <param name="hc">The un-converted hit collection.</param>
		/// <returns>The converted hit collection.</returns>
		public static Jalnetia.Core.NodeHandleHitCollection NodeHandleHitCollectionFromHitCollection (Jalnetia.Core.HitCollection hc)
		{
			// Nodes are reduced to their handles. Turning them back into nodes means looking them
			// up again, so nodes removed from the scene since then cannot be recovered.
			System.Collections.Generic.List<NodeHandleHit> newhits = new System.Collections.Generic.List<NodeHandleHit>();

			foreach (Jalnetia.Core.Hit hit in hc)
			{
				System.Collections.Generic.List<Jalnetia.Core.Handle> h = new System.Collections.Generic.List<Jalnetia.Core.Handle>();
				foreach (Jalnetia.Core.Node node in hit.NodePath)
				{
					h.Add(node.Handle);
				}
				NodeHandleHit nhh = new NodeHandleHit(h, hit.LocalIntersectPoint, hit.LocalIntersectNormal, hit.WorldIntersectPoint, hit.WorldIntersectNormal, hit.MeshGroupIndex, hit.MeshGroupMaterialIndex, hit.PolygonIndex);
				newhits.Add(nhh);
			}

			return new Jalnetia.Core.NodeHandleHitCollection(newhits);
		} // NodeHandleHitCollectionFromHitCollection

		#endregion
	} // IntersectService
} // Jalnetia.Core
