/*
 * Builds and maintains a scene-graph view of a motion keyframe animation: a line strip along the
 * interpolated translation path, a box at each key, and a manipulator target that carries a copy
 * of the animated object plus either the selected key's box or a copy of the path. It is driven by
 * property changes. Setting MotionKeyframeNode runs Setup once to create the helper nodes, and
 * setting TargetTransformNode then builds the spline targets and the object copy. Redraw reloads
 * the keys into time-sorted lists, redraws the path and boxes, and picks the manipulator target
 * again. After that, each simulation tick checks the keyframe nodes' change flags and redraws,
 * TargetMode and SelectedKeyIndex retarget the manipulator, the Display flags toggle visibility
 * nodes, and setting Visible to false deletes the generated nodes and clears both references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// Visualizes keyframes and interpolation of animataion, and enables manipulation of object aswell as user to manipulate keyframe positions and rotations.
	/// </summary>
	public class MotionKeyframeSplineNode : GroupNode, IRemotable, IMotionKeyframeSplineNode
	{
		/// <summary>
		/// Setting this to false through the property tears the view down in RemoveSpline; setting
		/// it to true has no handler here.
		/// </summary>
		private SimpleProperty<bool> visible;
		[Property]
		public SimpleProperty<bool> Visible { get { return visible; } }

		/// <summary>
		/// Index into the time-sorted key lists shared by translation and rotation; Redraw clamps
		/// it to the last common key.
		/// </summary>
		private SimpleProperty<int> selectedKeyIndex;
		[Property]
		public SimpleProperty<int> SelectedKeyIndex { get { return selectedKeyIndex; } }
		
		/// <summary>
		/// Its target is read as a MotionKeyframeNode whose Translation and Rotation references
		/// lead to a VectorKeyframeNode and a RotationKeyframeNode.
		/// </summary>
		private ReferenceProperty motionKeyframeNode;
		[Property]
		public ReferenceProperty MotionKeyframeNode { get { return motionKeyframeNode; } }
		
		/// <summary>
		/// The animated TransformNode; its node paths decide the spline targets and its child
		/// references are cloned into the object copy.
		/// </summary>
		private ReferenceProperty targetTransformNode;
		[Property]
		public ReferenceProperty TargetTransformNode { get { return targetTransformNode; } }
		
		private SimpleProperty<bool> relativeAnimation;
		[Property]
		public SimpleProperty<bool> RelativeAnimation { get { return relativeAnimation; } }
		
		/// <summary>
		/// Chooses whether the manipulator target carries the whole path (Spline, the default) or
		/// only the selected key (KeyFrame).
		/// </summary>
		private SimpleProperty<TargetMode> targetMode;
		[Property]
		public SimpleProperty<TargetMode> TargetMode { get { return targetMode; } }
		
		/// <summary>
		/// Set in Setup to a TransformNode under splineRootNode that holds the object copy and
		/// either the key box or the path copy.
		/// </summary>
		private ReferenceProperty manipulatorTargetNode;
		[Property]
		public ReferenceProperty ManipulatorTargetNode { get { return manipulatorTargetNode; } }

		private SimpleListProperty<Handle> manipulatorTargetHandlePath;
		[Property, CLSCompliant(false)]
		public SimpleListProperty<Handle> ManipulatorTargetHandlePath
		{
			// Rebuilt on every read as root, this node, the first spline target, splineRootNode
			// and the manipulator target, so it follows only the first kept document path; with no
			// spline targets it is returned empty.
			get
			{
				if(splineTargets.Count > 0)
				{
					manipulatorTargetHandlePath.Clear();
					manipulatorTargetHandlePath.Add(this.Scene.Root.Handle);
					manipulatorTargetHandlePath.Add(this.Handle);
					manipulatorTargetHandlePath.Add(splineTargets[0].Handle);
					manipulatorTargetHandlePath.Add(splineRootNode.Handle);
				
					manipulatorTargetHandlePath.Add(((Node)this.manipulatorTargetNode.Value.Target).Handle);
				}
				else
					manipulatorTargetHandlePath.Clear();
				return manipulatorTargetHandlePath;
			}
		}
		
		private SimpleProperty<bool> displayKeys;
		[Property]
		public SimpleProperty<bool> DisplayKeys { get { return displayKeys; } }
		
		private SimpleProperty<bool> displayObjectCopy;
		[Property]
		public SimpleProperty<bool> DisplayObjectCopy { get { return displayObjectCopy; } }
		
		private SimpleProperty<bool> displaySpline;
		[Property]
		public SimpleProperty<bool> DisplaySpline { get { return displaySpline; } }

		private SimpleProperty<Handle> selectedKeyHandle;
		[Property, CLSCompliant(false)]
		public SimpleProperty<Handle> SelectedKeyHandle { get { return selectedKeyHandle; } }

		private SimpleListProperty<Handle> keyframeHandles;
		[Property, CLSCompliant(false)]
		public SimpleListProperty<Handle> KeyframeHandles
		{
			// Rebuilt from keyframeTransforms on each read, so its order matches the indexes used
			// by SelectedKeyIndex.
			get
			{
				keyframeHandles.Clear();
				foreach(TransformNode transform in keyframeTransforms)
				{
					keyframeHandles.Add(transform.Handle);
				}
				
				return keyframeHandles;
			}
		}
		
		private SimpleProperty<Jalnetia.Math.Transform> manipulatorTransform;
		
		/// <summary>
		///Provides the relative transform to use for manipulatorTransform
		/// </summary>
		[Property]
		public SimpleProperty<Jalnetia.Math.Transform> ManipulatorTransform
		{
			// Returns the manipulator target's offset from a key: the translation difference, and
			// the rotation as the target quaternion times the key's inverse. Example: target at
			// (3,0,0) and key at (1,0,0) give (2,0,0), and equal rotations give the identity.
			// Spline mode measures from key 0 and KeyFrame mode from the selected key, so Redraw
			// must have loaded keys first.
			get 
			{
				Jalnetia.Math.Transform t = (manipulatorTargetNode.Value.Target as TransformNode).Transform;
				if(TargetMode.Value == Animation.TargetMode.Spline)
				{
					manipulatorTransform.Value = new Jalnetia.Math.Transform(
						t.Translation - vectorKeyframes.Values[0].Value,
						new Jalnetia.Math.Rotation(t.Rotation.GetQuaternion()*rotationKeyframes.Values[0].Value.Inverse()));
				}
				else
				{
					manipulatorTransform.Value = new Jalnetia.Math.Transform(
						t.Translation - vectorKeyframes.Values[selectedKeyIndex].Value,
						new Jalnetia.Math.Rotation(t.Rotation.GetQuaternion()*rotationKeyframes.Values[selectedKeyIndex].Value.Inverse()));
				}

				return manipulatorTransform; 
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public MotionKeyframeSplineNode()
		{
			remoteObject = new MotionKeyframeSplineNodeRemoteObject(this);
			InitProperties();
		}

		/// <summary>
		/// Initializes properties.
		/// </summary>
		private void InitProperties()
		{
			// While this is set, OnPropertyChanged ignores the default assignments below, which
			// would otherwise run handlers such as RemoveSpline before the nodes they use exist.
			initializing = true;
			
			// Initializing SimpleProperties
			displayKeys						= new SimpleProperty<bool>( this, "DisplayKeys" );
			displayKeys.Value					= false;
			displayObjectCopy				= new SimpleProperty<bool>( this, "DisplayObjectCopy" );
			displayObjectCopy.Value				= false;
			displaySpline					= new SimpleProperty<bool>( this, "DisplaySpline" );
			displaySpline.Value					= false;
			manipulatorTransform 			= new SimpleProperty<Jalnetia.Math.Transform>( this, "ManipulatorTransform" );
			manipulatorTransform.Value			= new Jalnetia.Math.Transform();
			relativeAnimation				= new SimpleProperty<bool>( this, "RelativeAnimation" );
			relativeAnimation.Value				= true;
			selectedKeyIndex				= new SimpleProperty<int>( this, "SelectedKeyIndex" );
			selectedKeyIndex.Value				= 0;
			selectedKeyHandle				= new SimpleProperty<Handle>( this, "SelectedKeyHandle" );
			selectedKeyHandle.Value				= Jalnetia.Core.Handle.Null;
			targetMode						= new SimpleProperty<Jalnetia.Core.Animation.TargetMode>( this, "TargetMode" );
			targetMode.Value					= Jalnetia.Core.Animation.TargetMode.Spline;
			visible							= new SimpleProperty<bool>( this, "Visible" );
			visible.Value						= false;
			
			// Initializing ReferenceProperties
			manipulatorTargetNode			= new ReferenceProperty( this, "ManipulatorTargetNode" );
			motionKeyframeNode				= new ReferenceProperty( this, "MotionKeyframeNode" );
			targetTransformNode				= new ReferenceProperty( this, "TargetTransformNode" );
		
			// Initializing SimpleListProperties
			keyframeHandles					= new SimpleListProperty<Handle>( this, "KeyframeHandles" );
			manipulatorTargetHandlePath		= new SimpleListProperty<Handle>( this, "ManipulatorTargetHandlePath" );
			initializing = false;
		}
		
		/// <summary>
		/// Setup nodes and instaces needed later to draw spline and keyframes
		/// </summary>
		private void Setup()
		{
			// Create nodes for spline visualization
			splineShapeTransform		= (TransformNode)this.Scene.CreateNode( typeof(TransformNode), "SplineShapeTransformNode" );
			// Runs once, when MotionKeyframeNode first gets a target; isSetup then blocks reruns
			// and lets OnTick work.
			splineMaterialNode			= (MaterialNode)this.Scene.CreateNode( typeof(MaterialNode), "SplineMaterialNode" );
			splineRootNode 				= (TransformNode)Scene.CreateNode(typeof(TransformNode), "SplineRootNode" );
			splineShapeNode 			= (ShapeNode)this.Scene.CreateNode( typeof(ShapeNode), "SplineShapeNode" );
			splineGeometryNode			= (IndexedLineSetNode)this.Scene.CreateNode( typeof(IndexedLineSetNode), "SplineLineSetNode" );
			splineCoordinatesNode		= (CoordinatesNode)this.Scene.CreateNode( typeof(CoordinatesNode), "SplineCoordinatesNode" );
			splineColorsNode			= (ColorsNode)this.Scene.CreateNode( typeof(ColorsNode), "SplineColorsNode" );
			splineVisibilityNode 		= (VisibilityNode)this.Scene.CreateNode( typeof(VisibilityNode), "SplineVisibilityNode" );
			// This node is set to not visible. SetSplineAsTarget attaches it to
			// splineShapeTransform to hide the in-place path while a copy rides on the manipulator
			// target, and SetSelectedKeyIndexAsTarget detaches it again.
			VisibilityNode splineShapeTransformVisibilityNode = (VisibilityNode)this.Scene.CreateNode( typeof(VisibilityNode), "SplineShapeTransformVisibilityNode" );
			splineShapeTransformVisibilityNode.Visible.Value = false;
			splineShapeTransformVisibility = new NodeReferenceValue( splineShapeTransformVisibilityNode, new ReferenceType[]{ReferenceType.Property} );
			
			// Initializing colors
			splineMaterialNode.EmissiveColor 		= new ColorRGB(1.0f, 1.0f, 0.6f);
			
			// Create connections
			splineShapeNode.Geometry.Value 	= Reference.CreateVisualScene( splineGeometryNode );
			splineShapeNode.Material.Value 	= Reference.CreateVisualScene( splineMaterialNode );
			splineGeometryNode.Coordinates.Value = Reference.CreateVisualScene( splineCoordinatesNode );
			splineGeometryNode.Colors.Value	= Reference.CreateVisualScene( splineColorsNode );
			// DisplaySpline toggles this visibility node on the shape.
			splineShapeNode.Properties.Add( new NodeReferenceValue( splineVisibilityNode , new ReferenceType[]{ReferenceType.Property} ) );
			
			// Create nodes for keyframes
			ShapeNode keyframeShapeNode 	= (ShapeNode)this.Scene.CreateNode( typeof(ShapeNode), "KeyframeShape" );
			keyframeVisibilityNode 			= (VisibilityNode)this.Scene.CreateNode( typeof(VisibilityNode), "KeyframeVisibilityNode" );
			VisibilityNode selectedKeyframeVisibilityNode = (VisibilityNode)this.Scene.CreateNode( typeof(VisibilityNode), "SelectedKeyframeVisibilityNode" );
			selectedKeyframeVisibilityNode.Visible.Value = false;
			// Also hidden. It is moved onto the selected key's representation in KeyFrame mode, so
			// that key's box is hidden in place while the manipulator target carries the box.
			selectedKeyframeTransformVisibility = new NodeReferenceValue( selectedKeyframeVisibilityNode, new ReferenceType[]{ReferenceType.Property} );
			
			// Initializing shape of the keyframe representations
			BoxNode keyframeBoxNode = (BoxNode)this.Scene.CreateNode(typeof(BoxNode), "KeyframeShape");
			keyframeBoxNode.Size = new Vector3(1.0,1.0,1.0);
			keyframeShapeNode.Geometry.Value= Reference.CreateVisualScene( keyframeBoxNode );
			
			// Init keyframe node material
			keyframeMaterialNode = (MaterialNode)this.Scene.CreateNode( typeof(MaterialNode), "KeyframeMaterial");	
			keyframeMaterialNode.EmissiveColor = new ColorRGB( 1.0f, 0.96f, 0.67f );
			keyframeShapeNode.Material.Value = Reference.CreateVisualScene( keyframeMaterialNode );
			
			// AutoTransformNode to make the keyframes sizes appropriate on screen
			keyframeTransformNode = (AutoTransformNode)this.Scene.CreateNode( typeof(AutoTransformNode) );
			// Key boxes keep a screen-relative size; below this node, scaleNode scales the unit
			// box by scaleVector.
			keyframeTransformNode.AutoScaleToScreen = true;
			TransformNode scaleNode = (TransformNode)Scene.CreateNode( typeof(TransformNode) );
			scaleNode.Transform = new Jalnetia.Math.Transform(new Vector3(), new Rotation(), scaleVector, Rotation.Zero, false);
			keyframeTransformNode.AddChild( scaleNode );
			scaleNode.AddChild( keyframeShapeNode );
			// One visibility node covers every key box at once, because all key representations
			// share keyframeTransformNode; DisplayKeys toggles it.
			scaleNode.Properties.Add( new NodeReferenceValue( keyframeVisibilityNode , new ReferenceType[]{ReferenceType.Property} ) );
			
			// Init manipulatorTarget
			TransformNode target = (TransformNode)this.Scene.CreateNode(typeof(TransformNode), "SplineManipulatorTarget");
			manipulatorTargetNode.Value = Reference.CreateVisualScene(target);
			
			// Attached to the object copy in InitializeSpline; DisplayObjectCopy toggles it.
			objectCopyVisibilityNode = (VisibilityNode)this.Scene.CreateNode( typeof(VisibilityNode), "ObjectCopyVisibilityNode" );
			
			// Arrange nodes
			splineRootNode.AddChild( (Node)manipulatorTargetNode.Value.Target );
			splineRootNode.AddChild( splineShapeTransform );
			splineShapeTransform.AddChild( splineShapeNode);
			
			isSetup = true;
		}
		
		/// <summary>
		/// Starts the drawing of spline and keyframes.
		/// </summary>
		private void InitializeSpline()
		{
			// Runs whenever TargetTransformNode gets a non-null reference; it uses nodes made in
			// Setup, so MotionKeyframeNode must be set first.
			SetSplineTargets();
			
			(manipulatorTargetNode.Value.Target as TransformNode).Children.Clear();
			// The Clear above removed any earlier object copy before this fresh one is attached.
			TransformNode node = GetTransformCopy(targetTransformNode.Value.Target as TransformNode);
			(manipulatorTargetNode.Value.Target as TransformNode).AddChild( node );
			node.Properties.Add( new NodeReferenceValue(objectCopyVisibilityNode, new ReferenceType[]{ReferenceType.Property}) );
			
			// Starts at the first key; Redraw then clamps it against the keys it has just loaded.
			selectedKeyIndex.Value = 0;
			Redraw();
		}
		
		/// <summary>
		/// Refreshes splien targets with new transform data.
		/// </summary>
		/// <param name="t">
		/// A <see cref="List<Transform>"/>
		/// </param>
		public void RefreshSplineTargetTransform(List<Jalnetia.Math.Transform> t)
		{
			// Copies the transforms pairwise by index and stops at the shorter list: three
			// transforms and two targets update targets 0 and 1 only.
			for(int i=0; i<t.Count; i++)
			{
				if(i >= splineTargets.Count)
					return;
				splineTargets[i].Transform = t[i];
			}
		}
		
		/// <summary>
		/// Sets the transform targets for the spline. Needed for symbols to show correct color in case there are more than one transform between spline-node and root.
		/// </summary>
		private void SetSplineTargets()
		{
			// The previous targets are deleted first, so calling this again does not stack up
			// targets.
			foreach(Node targetNode in splineTargets)
			{
				this.Scene.DeleteNode(targetNode);
			}
			splineTargets.Clear();
			
			// There is one path per route from the scene to the animated node. Only paths whose
			// string contains "Document" get a target, and each name keeps its path index, so
			// skipped paths leave gaps in the numbering.
			List<NodePath> paths = Scene.GetNodePaths((Node)targetTransformNode.Value.Target);
			for(int i=0; i<paths.Count; i++)
			{
				if(paths[i].GetPathString().Contains("Document"))//Only paths in the current document
				{
					TransformNode splineTarget = (TransformNode)Scene.CreateNode(typeof(TransformNode), "SplineTargetTransformNode"+i);
					splineTargets.Add(splineTarget);
					AddChild(splineTarget);
					// Each target is placed at the world transform computed from the node list of
					// its path.
					splineTarget.Transform = Jalnetia.Math.Transform.CreateFromMatrix(Scene.WorldMatrixFromNodePath(this.Scene.NodeListFromNodePath(paths[i], null)));
					// The same splineRootNode is added under every target, giving it one parent
					// per kept path.
					splineTarget.AddChild(splineRootNode);
				}
			}
		}
		
		/// <summary>
		/// Redraw spline and keyframes
		/// </summary>
		private void Redraw()
		{
			System.Diagnostics.Trace.WriteLine("Start drawing");
			// Nothing is drawn until both references are set, even though only the keys are read
			// below.
			if(MotionKeyframeNode.Value.Target == null || TargetTransformNode.Value.Target == null)
				return;
			
			// The translation and rotation nodes reached through these casts are used without null
			// checks.
			MotionKeyframeNode motionKeyframe = motionKeyframeNode.Value.Target as MotionKeyframeNode;
			VectorKeyframeNode vectorKeyframeNode = motionKeyframe.Translation.Value.Target as VectorKeyframeNode;
			RotationKeyframeNode rotationKeyframeNode = motionKeyframe.Rotation.Value.Target as RotationKeyframeNode;
			
			// Clear old data and add new keyframes and sort based on time
			vectorKeyframes.Clear();
			// Keying the SortedList by Time orders the keys by time; two keys with the same Time
			// make Add throw ArgumentException.
			foreach(VectorKeyframe keyframe in vectorKeyframeNode.KeyframeList)
			{
				vectorKeyframes.Add(keyframe.Time, keyframe);
			}

			rotationKeyframes.Clear();
			foreach(QuaternionKeyframe keyframe in rotationKeyframeNode.KeyframeList)
			{
				rotationKeyframes.Add(keyframe.Time, keyframe);
			}
			
			// DrawSpline uses only translation keys, while DrawKeys pairs both lists, so both must
			// be filled first.
			DrawSpline();
			DrawKeys();
			
			// The selection is clamped to the last key common to both lists; with no keys it
			// becomes -1, and it goes back to the first key once keys are added again.
			int keyCount = System.Math.Min(vectorKeyframes.Count, rotationKeyframes.Count);
			// Example: with 3 common keys and SelectedKeyIndex 5, this sets it to 2.
			if(selectedKeyIndex.Value >= keyCount)
			{
				selectedKeyIndex.Value = keyCount-1;
			}
			else if(selectedKeyIndex.Value < 0 && keyCount > 0)
			{
				selectedKeyIndex.Value = 0;
			}
			
			// Both target methods read keyframeTransforms, so retargeting has to come after
			// DrawKeys.
			if(targetMode == Animation.TargetMode.KeyFrame)
			{
				SetSelectedKeyIndexAsTarget( selectedKeyIndex );
			}
			else
			{
				SetSplineAsTarget();
			}
			System.Diagnostics.Trace.WriteLine("End drawing");
		}
		
		/// <summary>
		/// Draws spline.
		/// </summary>
		private void DrawSpline()
		{
			// The previous points and index pairs are cleared before redrawing.
			this.splineCoordinatesNode.Points.Clear();
			this.splineGeometryNode.CoordinateIndexes.Clear();
			
			// The path needs at least one translation key; with none, nothing is drawn.
			if(vectorKeyframes.Count == 0)
				return;
			// Sampling runs from time 0 up to the last key's time, not from the first key's time.
			double maxTime = vectorKeyframes.Values[vectorKeyframes.Count-1].Time;//Time for last keyframe
			Vector3 origin = vectorKeyframes.Values[0].Value;//Setting first keyframe as origo
			double t = 0.0;
			
			//Create splieline
			while(t<maxTime)
			{
				// Samples the TCB interpolation every splineUpdateInterval and stores each point
				// relative to the first key. Example: a last key at time 0.1 gives samples at 0,
				// 0.03, 0.06 and 0.09.
				Vector3 position = Interpolator.TcbInterpolation(vectorKeyframes, t);
				this.splineCoordinatesNode.Points.Add(position-origin);
				t += splineUpdateInterval;
			}
			// The exact last key is appended so the strip ends on it, five points in the example.
			// Because points are relative to the first key, splineShapeTransform is then moved to
			// that key to put them back in place.
			this.splineCoordinatesNode.Points.Add(vectorKeyframes.Values[vectorKeyframes.Count-1].Value-origin);
			//Add indices
			for(int i=0; i<(splineCoordinatesNode.Points.Count-1); i++)
			{
				// Each consecutive pair of points forms one segment: five points give four
				// segments and eight indexes.
				this.splineGeometryNode.CoordinateIndexes.Add(i);
				this.splineGeometryNode.CoordinateIndexes.Add(i+1);
			}
			
			//Move to origin
			this.splineShapeTransform.Transform = new Jalnetia.Math.Transform(vectorKeyframes.Values[0].Value);
		}
		
		/// <summary>
		/// Draws keyframes.
		/// </summary>
		private void DrawKeys()
		{
			// Remove old keyframe representation transformNodes from scene
			string name = "KeyframeTransform";
			// Old representations are found by name prefix and are only unlinked from
			// splineRootNode, not deleted. They are collected first so that removing them does not
			// shift the indexes of the loop.
			List<Reference> removeChildren = new List<Reference>();
			for(int i=0; i<splineRootNode.Children.Count; i++)
			{
				Reference child = splineRootNode.Children[i];
				if(((Node)child.Target).Name.StartsWith(name))
					removeChildren.Add(child);
			}
			foreach(Reference child in removeChildren)
			{
				splineRootNode.Children.Remove(child);
			}
			
			// Clear list of keyframe transforms
			keyframeTransforms.Clear();
			// Keys are paired by their position in the two sorted lists, not by matching times,
			// and only as many as the shorter list holds are built.
			for(int i = 0; i<System.Math.Min(vectorKeyframes.Count, rotationKeyframes.Count); i++)
			{
				// create keyframek representation transformNode
				keyframeTransforms.Add((TransformNode)this.Scene.CreateNode(typeof(TransformNode), name + i));
				keyframeTransforms[i].Transform = new Jalnetia.Math.Transform( vectorKeyframes.Values[i].Value , new Rotation( rotationKeyframes.Values[i].Value ) );
				// Every representation gets the same keyframeTransformNode, so the box and its
				// visibility are defined once.
				keyframeTransforms[i].AddChild( this.keyframeTransformNode );
				
				splineRootNode.AddChild( keyframeTransforms[i] );
			}
		}
		
		/// <summary>
		/// Removes spline and related nodes from scene.
		/// </summary>
		private void RemoveSpline()
		{
			//Remove keyface representations
			foreach(Node n in keyframeTransforms)
			{
				this.Scene.DeleteNode(n);
			}
			keyframeTransforms.Clear();
			
			//Remove keyframe targets
			foreach(Node n in splineTargets)
			{
				this.Scene.DeleteNode(n);
			}
			splineTargets.Clear();			
			
			//Remove targetNode
			(manipulatorTargetNode.Value.Target as TransformNode).Children.Clear();
			
			// Clear propeties for TargetTransform and MotionKeyframe so that spline can read to same references
			TargetTransformNode.Value = Reference.Null;
			this.MotionKeyframeNode.Value = Reference.Null;
		}
		
		/// <summary>
		/// Handles target mode changed events.
		/// </summary>
		private void OnTargetModeChanged()
		{
			// After retargeting, the part in focus gets inFocusMaterialColor and the other part
			// gets nonFocusMaterialColor.
			if(targetMode == Animation.TargetMode.KeyFrame)
			{
				SetSelectedKeyIndexAsTarget(selectedKeyIndex);
				keyframeMaterialNode.EmissiveColor = inFocusMaterialColor;
				splineMaterialNode.EmissiveColor = nonFocusMaterialColor;
			}
			else if(targetMode == Animation.TargetMode.Spline)
			{
				SetSplineAsTarget();
				keyframeMaterialNode.EmissiveColor = nonFocusMaterialColor;
				splineMaterialNode.EmissiveColor = inFocusMaterialColor;
			}
		}
		
		/// <summary>
		/// Sets the selected keyframe representation node as target.
		/// </summary>
		/// <param name="newIndex">
		/// A <see cref="System.Int32"/>
		/// </param>
		private void SetSelectedKeyIndexAsTarget(int newIndex)
		{
			// With no key representations nothing changes; otherwise newIndex must lie within
			// keyframeTransforms.
			if(keyframeTransforms.Count > 0)
			{
				// Removes the earlier path copy or key box first, so the target never carries
				// both.
				ClearOldManipulatorTarget();
				TransformNode node = manipulatorTargetNode.Value.Target as TransformNode;
				
				//Make selectedKey visible and make others invisible (temporarily while they are moved)
				if(!keyframeTransforms[newIndex].Properties.Contains( selectedKeyframeTransformVisibility ))
				{
					List<Node> parents = new List<Node>();
					// The scene parents are copied into a list before removal so the parent set is
					// not altered during its own enumeration; this leaves the hidden node on one
					// key at a time.
					foreach(Node n in ((Node)selectedKeyframeTransformVisibility.Target).SceneParents)
					{
						parents.Add(n);
					}
					foreach(Node n in parents)
					{
						n.Properties.Remove(selectedKeyframeTransformVisibility);
					}
					// Hides the selected key's box in place, since the manipulator target now
					// carries the box.
					keyframeTransforms[newIndex].Properties.Add(selectedKeyframeTransformVisibility);
				}
				
				//Make spline invisible
				if( splineShapeTransform.Properties.Contains( splineShapeTransformVisibility ) )
				{
					// Detaching the hidden visibility node shows the in-place path again.
					splineShapeTransform.Properties.Remove(splineShapeTransformVisibility);
				}
				
				// The shared AutoTransformNode is added by reference, so the box on the target
				// looks like every other key box.
				node.AddChild( keyframeTransformNode );
				
				
				node.Transform = keyframeTransforms[newIndex].Transform;

				// Publishes the handle of the key at selectedKeyIndex and writes the property only
				// when it differs.
				if(selectedKeyHandle.Value != keyframeTransforms[selectedKeyIndex].Handle)
					selectedKeyHandle.Value = keyframeTransforms[selectedKeyIndex].Handle;
			}
		}
		
		/// <summary>
		/// Sets the whole spline as target.
		/// </summary>
		private void SetSplineAsTarget()
		{
			ClearOldManipulatorTarget();
			TransformNode node = manipulatorTargetNode.Value.Target as TransformNode;
			
			//Make spline visibile and selectedKeyframeTransform invisible
			if( !splineShapeTransform.Properties.Contains(splineShapeTransformVisibility) )
			{
				// Hides the in-place path, which the target now carries as a copy; this happens
				// even when there are no keys.
				splineShapeTransform.Properties.Add(splineShapeTransformVisibility);
			}
			// This needs at least one key representation; with none, there is nothing to place.
			if( keyframeTransforms.Count == 0 )
				return;
			// Unhides the selected key's box in place, since no box rides on the target in this
			// mode.
			if( keyframeTransforms[selectedKeyIndex].Properties.Contains( selectedKeyframeTransformVisibility ) )
			{
				keyframeTransforms[selectedKeyIndex].Properties.Remove(selectedKeyframeTransformVisibility);
			}
			
			TransformNode splineNode = (TransformNode)this.Scene.CreateNode(typeof(TransformNode), "ManipulatorSplineTransform");
			splineNode.AddChild( splineShapeNode ); 
			// The copy is counter-rotated by the first key's rotation (same axis, negated angle).
			// The target gets that key's full transform below, so the two rotations cancel and the
			// path keeps its orientation while it follows the target.
			splineNode.Transform = new Jalnetia.Math.Transform(Jalnetia.Math.Vector3.Zero, new Jalnetia.Math.Rotation(keyframeTransforms[0].Transform.Rotation.Axis, (-keyframeTransforms[0].Transform.Rotation.Angle)));
	
			node.AddChild( splineNode );
			// Places the target on the first key, which is also the origin of the path points.
			node.Transform = new Jalnetia.Math.Transform(keyframeTransforms[0].Transform);
		}
		
		/// <summary>
		/// Clears the old manipulator target.
		/// </summary>
		private void ClearOldManipulatorTarget()
		{
			TransformNode node = manipulatorTargetNode.Value.Target as TransformNode;
			Reference splineNodeReference = null;
			List<Reference> keyframeNodeReference = new List<Reference>();
			
			//Find Splinenode or keyframetransform as parent, if there is a reference
			foreach(Reference child in node.Children)
			{
				// The path copy is recognized by the name SetSplineAsTarget gives it.
				if(((Node)child.Target).Name == "ManipulatorSplineTransform")
				{
					splineNodeReference = child;
				}
				else if((object)child.Target == (object)keyframeTransformNode)
				{
					// Only references to keyframeTransformNode are collected, because that node is
					// also a child of every key representation and must survive.
					keyframeNodeReference.Add(child);
				}
			}
			
			//Remove reference from parent, if there is a reference
			if(splineNodeReference != null)
			{
				// The path copy is deleted outright, since SetSplineAsTarget makes a new one each
				// time.
				this.Scene.DeleteNode((Node)splineNodeReference.Target);
			}
			// Other children of the target, such as the object copy, stay in place.
			if(keyframeNodeReference.Count > 0)
			{
				foreach(Reference r in keyframeNodeReference)
				{
					node.Children.Remove(r);
				}
			}
		}
		
		/// <summary>
		/// SCreates a copy of the transforms for the node and its children.
		/// </summary>
		/// <param name="original">
		/// A <see cref="TransformNode"/>
		/// </param>
		/// <returns>
		/// A <see cref="TransformNode"/>
		/// </returns>
		private TransformNode GetTransformCopy(TransformNode original)
		{
			// Only child references are cloned; the original's own Transform is not copied, so the
			// copy takes its placement from the manipulator target.
			TransformNode result = (TransformNode)Scene.CreateNode(typeof(TransformNode), "TargetTransformCopy");
			foreach(Reference r in original.Children)
			{
				result.Children.Add((Reference)r.Clone());
			}
			
			return result;
		}
		
		/// <summary>
		/// OnStop removes this same handler, so start and stop calls should come in pairs.
		/// </summary>
		protected override bool OnStart()
		{
			// add event-handlers
			SimulationService.Instance.Tick += OnTick;

			return base.OnStart();
		}
		
		protected override bool OnStop()
		{
			SimulationService.Instance.Tick -= OnTick;

			return base.OnStop();
		}
		
		/// <summary>
		/// Keeps track of changes in the keyframes and updates the spline and keyframe visualizers.
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="tick">
		/// A <see cref="TickEventArgs"/>
		/// </param>
		protected void OnTick(object sender, TickEventArgs tick)
		{
			// Nothing happens before Setup or after RemoveSpline clears the reference.
			if(motionKeyframeNode.Value.Target != null && isSetup)
			{
				VectorKeyframeNode vectorKeyframeNode = ((motionKeyframeNode.Value.Target as MotionKeyframeNode).Translation.Value.Target as VectorKeyframeNode);
				RotationKeyframeNode rotationKeyframeNode = ((motionKeyframeNode.Value.Target as MotionKeyframeNode).Rotation.Value.Target as RotationKeyframeNode);
				// The change flags are checked every tick, and Redraw runs at most once per tick
				// even if both lists changed.
				if(vectorKeyframeNode.KeyframesHasChanged || rotationKeyframeNode.KeyframesHasChanged)
				{
					Redraw();
					// The flags are reset after Redraw, even when Redraw returned early.
					vectorKeyframeNode.KeyframesHasChanged.Value = false;
					rotationKeyframeNode.KeyframesHasChanged.Value = false;
				}
			}
		}
		
		/// <summary>
		/// Handles changed properties.
		/// </summary>
		/// <param name="e">
		/// A <see cref="NodePropertyChangedEventArgs"/>
		/// </param>
		protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// While initializing, base handling still runs but none of the cases below do.
			if(!initializing)
			{
				if(e.PropertyName == "TargetMode")
				{
					// With no key representations yet, Redraw builds them so that the retarget
					// below has keys to use.
					if(keyframeTransforms.Count == 0)
					{
						Redraw();
					}
					OnTargetModeChanged();
				}
				else if(e.PropertyName == "TargetTransformNode" && this.TargetTransformNode.Value != Reference.Null)
				{
					// A null assignment, as made by RemoveSpline, is ignored.
					InitializeSpline();
				}
				else if(e.PropertyName == "SelectedKeyIndex")
				{
					SetSelectedKeyIndexAsTarget( selectedKeyIndex );
				}
				else if(e.PropertyName == "DisplayKeys")
				{
					keyframeVisibilityNode.Visible.Value = displayKeys;
				}
				else if(e.PropertyName == "DisplaySpline")
				{
					splineVisibilityNode.Visible.Value = displaySpline;
				}
				else if(e.PropertyName == "DisplayObjectCopy")
				{
					objectCopyVisibilityNode.Visible.Value = displayObjectCopy;
				}
				else if(e.PropertyName == "MotionKeyframeNode" && this.MotionKeyframeNode.Value.Target != null && !isSetup)
				{
					// Later changes to MotionKeyframeNode do not rerun Setup; they only change
					// what OnTick and Redraw read.
					Setup();
				}
				else if(e.PropertyName == "Visible" && visible == false)
				{
					// Only a change to false tears down.
					RemoveSpline();
				}
			}
		}

		/// <summary>
		/// For testing only
		/// </summary>
		private void TestSpline()
		{
			// Hangs splineRootNode under the scene root and draws one fixed two-point segment.
			Scene.Root.AddChild( splineRootNode );
			splineCoordinatesNode.Points.Add(new Vector3(-5.0, -5.0, 0.0));
			splineCoordinatesNode.Points.Add(new Vector3(5.0, 5.0, 0.0));
			splineGeometryNode.CoordinateIndexes.Add(0);
			splineGeometryNode.CoordinateIndexes.Add(1);
		}
		
		/// <summary>
		/// RemoteObject of this node.
		/// </summary>
		public RemoteObject RemoteObject
		{
			get { return remoteObject; }
		}
		#region Private	

		#region Containers
		
		//Keyframes
		private List<TransformNode> keyframeTransforms = new List<TransformNode>();
		/// <summary>
		/// Translation keys sorted by time, refilled by Redraw.
		/// </summary>
		private SortedList<double, VectorKeyframe> vectorKeyframes = new SortedList<double, VectorKeyframe>();
		/// <summary>
		/// Rotation keys sorted by time, refilled by Redraw.
		/// </summary>
		private SortedList<double, QuaternionKeyframe> rotationKeyframes = new SortedList<double, QuaternionKeyframe>();
		/// <summary>
		/// One node per kept document path to the animated node; each is a parent of
		/// splineRootNode.
		/// </summary>
		private List<TransformNode> splineTargets = new List<TransformNode>();
		
		#endregion
		
		#region Nodes
		
		//Node for drawing the spline
		private IndexedLineSetNode splineGeometryNode;
		private ColorsNode splineColorsNode;
		private CoordinatesNode splineCoordinatesNode;
		private ShapeNode splineShapeNode;
		/// <summary>
		/// Parent of splineShapeNode, placed at the first key; it holds the in-place path.
		/// </summary>
		private TransformNode splineShapeTransform;
		/// <summary>
		/// Refers to the hidden visibility node that is attached to splineShapeTransform in Spline
		/// mode.
		/// </summary>
		private Reference splineShapeTransformVisibility;
		private MaterialNode splineMaterialNode;
		
		//Keyframe nodes
		private Reference selectedKeyframeTransformVisibility;
		/// <summary>
		/// Single node holding the scaled box, shared by every key representation and by the
		/// manipulator target in KeyFrame mode.
		/// </summary>
		private AutoTransformNode keyframeTransformNode;
		private MaterialNode keyframeMaterialNode;
		
		//Scene-specific nodes
		private TransformNode splineRootNode;
		private VisibilityNode splineVisibilityNode;
		private VisibilityNode keyframeVisibilityNode;
		private VisibilityNode objectCopyVisibilityNode;
		
		#endregion

		#region Variables 
		/// <summary>
		/// True only while InitProperties runs.
		/// </summary>
		private bool initializing;
		/// <summary>
		/// Set at the end of Setup and never cleared here.
		/// </summary>
		private bool isSetup;
		private ColorRGB inFocusMaterialColor = new ColorRGB(1.0f,0.1f,.1f);
		private ColorRGB nonFocusMaterialColor = new ColorRGB(1.0f,1.0f, 1.0f);
		/// <summary>
		/// Sampling step in keyframe time units; a smaller step gives more points along the path.
		/// </summary>
		private double splineUpdateInterval = 0.03;
		/// <summary>
		/// Per-axis scale applied to the unit key box.
		/// </summary>
		private Vector3 scaleVector = new Vector3(10.0, 10.0, 10.0);
		#endregion
		
		#endregion
		
		RemoteObject remoteObject;
		
	}
}
