using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using Jalnetia.Core;
using Jalnetia.Core.Animation;
using Jalnetia.Core.Visuals;
using Jalnetia.Dom;
using Quat=Jalnetia.Math.Rotation;
using Mat4=Jalnetia.Math.Matrix4;
using Vec3=Jalnetia.Math.Vector3;
using Jalnetia.Math;
using Jalnetia.Graphics;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Design.SceneBuilder
{
	/// <summary>
	/// Implementation of ISceneBuilder using Jalnetia DOM.
	/// </summary>
	/// <remarks>
	/// Produces a .daliml application script (or a VIS file).
	/// </remarks>
	[Guid("B627F88F-DA60-3EA0-8186-E1FDF85CEB01")]
	[ComVisible(true)]
	public class JalnetiaDomSceneBuilder : ISceneBuilder, IDisposable
	{
		/// <summary>
		/// Document type to create.
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// An ApplicationDefinition (this is the default).
			/// </summary>
			Application	= 0,
			/// <summary>
			/// A CompositeNodeDefinition.
			/// </summary>
			CompositeNode = 1
		};

		/// <summary>
		/// Name of the root node for day navigation UI.
		/// </summary>
		public const string NavigationNodeName = "__SceneNavigation__";
		/// <summary>
		/// Name of the default viewport.
		/// </summary>
		public const string ViewportNodeName = "__DefaultViewport__";
		/// <summary>
		/// Name of the default camera.
		/// </summary>
		public const string CameraNodeName = "__DefaultCamera__";
		/// <summary>
		/// Tag to uniquely identify files which were exported by scene builder.
		/// </summary>
		public const string SceneBuilderTag = "Exported by Jalnetia SceneBuilder";
		/// <summary>
		/// Name of the scene root group.
		/// </summary>
		public const string SceneGroupName = "Scene";
		/// <summary>
		/// The document we are creating.
		/// </summary>
		private Document document;
		/// <summary>
		/// The most useful top-level type definition in our document.
		/// </summary>
		private TypeDefinition rootType;
		/// <summary>
		/// The most useful group node in our scene, all user nodes will reside under here.
		/// </summary>
		private NodeInstance rootGroup;
		/// <summary>
		/// Default navigation node.
		/// </summary>
		private NodeInstance viewportNode;
		/// <summary>
		/// Pointer to the current scene graph.
		/// </summary>
		private SceneGraphInstance scenegraph;
		/// <summary>
		/// Property of the root node that children are added to.
		/// </summary>
		private PropertyValue rootChildren;
		/// <summary>
		/// File for images and geometry etc.
		/// </summary>
		private VisProjFile visprojFile;
		/// <summary>
		/// True if this object has been disposed.
		/// </summary>
		private bool disposed = false;
		
		/// <summary>
		/// Returns the root definition in the document.
		/// </summary>
		/// <remarks>
		/// This is used to extract the created type for testing.
		/// </remarks>
		public TypeDefinition RootDefinition
		{
			get
			{
				return rootType;
			}
		}
		
		/// <summary>
		/// This holds a record of resources we have added. It makes it easier for people to reference created materials/textures/geometry.
		/// </summary>
		Dictionary<string, NodeInstance> resourceRepository = new Dictionary<string, NodeInstance>();
		
		/// <summary>
		/// Create an instance of this class, with the scene builder initialized as an Application.
		/// </summary>
		/// <remarks>
		/// Call InitFromFile after this. This constructor must be kept for COM interoping.
		/// </remarks>
		public JalnetiaDomSceneBuilder()
		{
			// COM activation needs this parameterless constructor, which builds an application
			// document.
			initializeContent(Type.Application);
		}
		
		
		/// <summary>
		/// Create an instance of this class, with the scene builder initialized to the type specified.
		/// </summary>
		/// <remarks>
		/// Call InitFromFile after this.
		/// </remarks>
		public JalnetiaDomSceneBuilder(Type type)
		{
			initializeContent(type);
		}

		/// <summary>
		/// Create an instance of this class, with the scene builder initialized to the type specified.
		/// </summary>
		/// <remarks>
		/// Call InitFromFile after this.
		/// </remarks>
		protected void initializeContent(Type t)
		{
			// Create our backing store
			CreateBackingStorage("");

			// Create the root level container in our document and "seed" it with the objects we always create.
			document = new Document();
			// Our root type is either an instanceable node or an application node.
			switch (t)
			{
				case Type.Application:
				{
					ApplicationDefinition root = new ApplicationDefinition();
					scenegraph = root.SceneGraph;
					rootType = root;
				}
				break;
				default:
				{
					CompositeNodeDefinition root = new CompositeNodeDefinition();
					scenegraph = root.SceneGraph;
					rootType = root;
				}
				break;
			}
			document.TypeDefinitions.Add(rootType);
			document.UsingList.Add("Jalnetia.Core");
			document.UsingList.Add("Jalnetia.Core.Visuals");

			// Create our "main" group located within that type, all objects will be added under this.
			rootGroup = new NodeInstance(typeof(TransformNode).FullName, SceneGroupName);
			scenegraph.Nodes.Add(rootGroup);
			rootChildren = new PropertyValue();
			rootGroup.Properties.GetOrCreate("Children").Value = rootChildren;
            scenegraph.SetAsRootChild(rootGroup, true);

			Transform xform = new Transform();
			// Horrifying bit of code here!
			// First bit is to get the values in the right coordinate space (e.g. 3Ds Max = RH/XZ-up, .NET = LH/YZ-up, Jalnetia = RH/YZ-up)
			// Second bit is to align the coordinate system to look good on screen (because we arbitrarily place (0,0,0) on the screen)
			Mat4 xformMatrix = xform.ToMatrix4();
			// A quarter turn about the negative X axis, applied through the scene root group so
			// every user node inherits it. The identity transform gives an identity matrix, so the
			// product is just this rotation.
			Mat4 opMatrix = new Transform(new Vec3(), new Quat(new Vec3(-1f, 0f, 0f), System.Math.PI/2)).ToMatrix4();
			// Only the root group carries this turn. Nodes under it store their own transforms,
			// mapped separately by CreateDummyObject.
			rootGroup.SetSimpleValue("Transform", Transform.CreateFromMatrix(Mat4.Multiply(xformMatrix, opMatrix)));

			// Create a viewport node
			viewportNode = new NodeInstance(typeof(ViewportNode).FullName, ViewportNodeName);
			viewportNode.Id = ViewportNodeName;
			scenegraph.Nodes.Add(viewportNode);
			scenegraph.SetAsRootChild(viewportNode, true);

			// A new document starts with no registered resources.
			resourceRepository.Clear();
		}

		/// <summary>
		/// Utility to find a resource instance in the repository.
		/// </summary>
		/// <returns>Null or the resource node.</returns>
		/// <param name='resourceName'>
		/// Resource to find.
		/// </param>
		protected NodeInstance LookupResource(string resourceName)
		{
			NodeInstance instance;
			if (resourceRepository.TryGetValue(resourceName, out instance))
			{
				return instance;
			}
			return null;
		}

		/// <summary>
		/// Register a created resource in the repository.
		/// </summary>
		/// <param name='resourceName'>
		/// Resource name.
		/// </param>
		/// <param name='resourceNode'>
		/// Resource node to associate with that name.
		/// </param>
		protected void RegisterResource(string resourceName, NodeInstance resourceNode)
		{
			// The indexer overwrites silently, so materials, textures and geometry share one name
			// space and the last registration for a name wins.
			resourceRepository[resourceName] = resourceNode;
		}

		public SceneMaterialBase QueryMaterial(SceneResourceLocator material)
		{
			NodeInstance materialInstance = LookupResource(material.Locator);
			if (materialInstance == null)
			{
				throw new System.ArgumentException("Material not found in resource repository.");
			}
			SceneMaterialBase result;
			string type = materialInstance.GetTypeName();
			// The stored node type alone decides whether the result is rebuilt as a multi-material
			// or as a standard material.
			if (type == typeof(MultiMaterialNode).FullName)
			{
				result = new SceneMultiMaterial();
				MapMultiMaterial(materialInstance, result as SceneMultiMaterial);
			}
			else
			{
				result = new SceneMaterial();
				MapStandardMaterial(materialInstance, result as SceneMaterial);
			}
			return result;
		}
		
		public void InitFromFile(string fileName)
		{
			if (System.IO.Path.GetExtension(fileName).ToLowerInvariant() == ".daliml")
			{
				fileName = System.IO.Path.ChangeExtension(fileName, ".vis");
			}
			
			try
			{
				CreateBackingStorage(fileName);
			}
			catch (System.SystemException)
			{
				throw;
			}

			// The package's main scene becomes the document, and its resources are registered
			// again under their node names.
			using (Stream sceneStream = File.OpenRead(visprojFile.MainSceneFile))
			{
				document = Jalnetia.Dom.Xml.DomXmlReader.Read(sceneStream, Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);
			}
			// References written as paths point at their nodes again, as the builder's own do.
			document.ResolveAndReplace(Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);
			rootType = document.TypeDefinitions[0];
			scenegraph = ((TypeWithInnerSceneDefinition)rootType).SceneGraph;
			rootGroup = scenegraph.FindNodeByPath("/"+SceneGroupName);
			viewportNode = scenegraph.FindNodeByPath("/"+ViewportNodeName);
			resourceRepository.Clear();
			foreach (NodeInstance node in scenegraph.Nodes)
			{
				string type = node.GetTypeName();
				if (type == typeof(MaterialNode).FullName || type == typeof(MultiMaterialNode).FullName || type == typeof(TextureNode).FullName || type == typeof(MeshNode).FullName)
				{
					RegisterResource(node.Name, node);
				}
			}
		}

		/// <summary>
		/// Create a .vis file, if the original content provided is not empty then copy it.
		/// </summary>
		/// <param name='originalContent'>
		/// A path to a .daliml file if required, or empty string.
		/// </param>
		protected void CreateBackingStorage(string originalContent)
		{
			string tempPath = System.IO.Path.GetTempFileName();
			// The temporary name only supplies a unique base, and the project file itself uses the
			// ".vis" extension.
			tempPath = System.IO.Path.ChangeExtension(tempPath, ".vis");
			if (originalContent.Length > 0)
			{
				// Copy original .vis file, we do not support the original .daliml file yet.
				System.IO.File.Copy(originalContent, tempPath, true);
			}

			// Close existing stream (if required).
			if (visprojFile != null)
			{
				visprojFile.Close();
			}
			
			// Open the file.
			visprojFile = new VisProjFile(tempPath);
		}

		public void PersistToFile(string fileName, ISceneBuilderSaveSettings saveSettings, IEONProgressReporter pReporter)
		{
			// Our name must be the name of the output file.
			string namespaceName = System.IO.Path.GetFileNameWithoutExtension(fileName);
			// The namespace and root type are named after the output file. For example,
			// "out/City.vis" gives "City".
			this.document.Namespace = namespaceName;
			rootType.Name = namespaceName;

			// Add the scene file to the query file.
			visprojFile.AddSceneFile(document);
			
			// Pull the temporary .vis file up
			string tempVisFile = visprojFile.FilePath;
			
			// Dump the file to disk, close it and tidy up
			visprojFile.Flush();
			// The data is flushed and closed before the file is copied or unpacked, so the copy
			// holds everything that was added.
			visprojFile.Close();
			
			// Handle the different save types
			if (System.IO.Path.GetExtension(fileName).ToLowerInvariant() == ".daliml")
			{
				// Unpack the contents of the zip to a folder and quit.
				string targetFolder = System.IO.Path.GetDirectoryName(fileName);
				// Unpacking goes into a folder named after the file, next to it. For example,
				// "out/City.daliml" unpacks to "out/City", and a bare "City.daliml" unpacks to
				// "City".
				if (targetFolder.Length == 0)
				{
					targetFolder = namespaceName;
				}
				else
				{
					targetFolder = targetFolder+System.IO.Path.DirectorySeparatorChar+namespaceName;
				}
				System.IO.Directory.CreateDirectory(targetFolder);
				VisProjFile.UnpackToFolder(visprojFile.FilePath, targetFolder);
			}
			else if (System.IO.Path.GetExtension(fileName).ToLowerInvariant() == ".vis")
			{
				// For ".vis", the packed temporary file is copied as is, overwriting any existing
				// file. Other extensions are not written anywhere.
				System.IO.File.Copy(tempVisFile, fileName, true);
			}
		}

		public SceneResourceLocator GetMaterialLocator(string shortName)
		{
			// We however currently have no default group in which to place materials.
			return new SceneResourceLocator(shortName);
		}

		public SceneResourceLocator GetTextureLocator(string shortName)
		{
			// We however currently have no default group in which to place textures.
			return new SceneResourceLocator(shortName);
		}

		public NodeInstance CreateDummyObject(string name, SceneHierarchy location , SceneTransform transform, SceneTransform offset, bool dof, bool coordinateSpaceInvariant)
		{
			ValidateNameWithException(name);

			SceneHierarchy ourLocation = new SceneHierarchy(location);
			ourLocation.Push(name);
			NodeInstance rootObject = GetNodeInstance(ourLocation, typeof(TransformNode).FullName);
			// Add transform property, replace as required
			rootObject.Properties.GetOrCreate("Transform").Value.Clear();
			// If we are not doing "non-coordinate-space-invariant" content we must map from 3Ds Max to Jalnetia (3Ds Max is LH/ZY <-> Jalnetia is RH/YZ). This is only required for the object lookup path's we provide.
			if (coordinateSpaceInvariant == true)
			{
				rootObject.Properties.GetOrCreate("Transform").Value.Add(transform.Transform);
			}
			else
			{
				rootObject.Properties.GetOrCreate("Transform").Value.Add(CoordinateMapper.ToJalnetiaTransform(transform.Transform));
			}
			// The actualy geometry is stored on a sub-node to the position marker for an object, this is because we have two hierarchies, one for external access and one for rendering.
			// Where relevant (so not cameras etc)
			if (!offset.Transform.Equals(new Jalnetia.Math.Transform()))
			{
				ourLocation.Push("_offset_");
				NodeInstance offsetObject = GetNodeInstance(ourLocation, typeof(TransformNode).FullName);
				offsetObject.Properties.GetOrCreate("Transform").Value.Add(coordinateSpaceInvariant? offset.Transform : CoordinateMapper.ToJalnetiaTransform(offset.Transform));
				return offsetObject;
			}
			else
			{
				return rootObject;
			}
		}

		public void CreateDummyObject(string name, SceneHierarchy location , SceneTransform transform, SceneTransform offset, bool dof)
		{
			CreateDummyObject(name, location, transform, offset, dof, false);
		}

		protected NodeInstance FindNodeInstance(SceneHierarchy location)
		{
			StringBuilder path = new StringBuilder(location.GetPath('/'));
			// Every lookup is rooted under the scene group. For example, "a/b" becomes
			// "/Scene/a/b".
			path.Insert(0, '/'+SceneGroupName+'/');
			try
			{
				return scenegraph.FindNodeByPath(path.ToString());
			}
			// Like all good "queries", FindNodeByPath throws an exception if it does not find the object.
			catch (Jalnetia.Core.NodeNotFoundNodePathException)
			{
				// Return null to indicate that we have not found the object.
				return null;
			}
		}

		// The shape node that CreateObject made under the object at the given path, or null.
		protected NodeInstance FindShapeNode(SceneHierarchy obj)
		{
			NodeInstance objectNode = FindNodeInstance(obj);
			if (objectNode == null)
			{
				return null;
			}
			SceneHierarchy shape = new SceneHierarchy(obj);
			shape.Push(objectNode.Name+"Shape");
			return FindNodeInstance(shape);
		}

		protected NodeInstance GetNodeInstance(SceneHierarchy location , string nodeTypeName)
		{
			// See if we can find it
			NodeInstance result = FindNodeInstance(location);
			
			// If not, create path.
			if (result == null)
			{
				// Only node parts are walked. Each segment that does not exist yet is created with
				// the same requested type and attached to the previous one. For example, with only
				// "/Scene/a" present, "a/b/c" creates b and c, both of nodeTypeName.
				NodePath nodePath = new NodePath(location.GetPath('/'));
				StringBuilder currentPath = new StringBuilder("/"+SceneGroupName+'/');
				NodeInstance currentParent = rootGroup;
				foreach(NodePathPart aPart in nodePath.Parts)
				{
					if (aPart.Type == NodePathPart.PartType.Name)
					{
						currentPath.Append(aPart.Value);
						try
						{
							// Move down into our childed level if the part is already there.
							currentParent = scenegraph.FindNodeByPath(currentPath.ToString());
						}
						catch (Jalnetia.Core.NodeNotFoundNodePathException)
						{
							// Oh dear, it's not there, time for us to create a node of the requested type.
							NodeInstance newNode = new NodeInstance(nodeTypeName, aPart.Value);
							scenegraph.AddNode(newNode);
							currentParent.AddChild(newNode);
							currentParent = newNode;
						}
						currentPath.Append('/');
					}
				}
				// This is the deepest node, either found or newly created.
				result = currentParent;
			}
			
			// all good
			return result;
		}

		#region Cameras
		public void CreateCamera(SceneCamera pCamera, SceneHierarchy location, SceneTransform transform, SceneTransform offset, bool setAsActive)
		{
			// Create the camera property
			// FOV for Jalnetia is in Radians (not Degrees like 3Ds Max's SDK).
			NodeInstance sceneCameraProperty = new NodeInstance(typeof(CameraNode).FullName, pCamera.Name+"_Property");
			// The incoming field of view is in degrees and the camera node takes radians. For
			// example, 90 becomes 90 * π / 180 ≈ 1.5708.
			sceneCameraProperty.SetSimpleValue("FieldOfView", (float)(pCamera.FieldOfView * System.Math.PI / 180));
			sceneCameraProperty.SetSimpleValue("FocusDistance",  pCamera.FocusDistance);
			sceneCameraProperty.SetSimpleValue("Near",  pCamera.NearClippingPlane);
			sceneCameraProperty.SetSimpleValue("Far",  pCamera.FarClippingPlane);
			sceneCameraProperty.SetSimpleValue("ProjectionType",  pCamera.Orthogonal==true?CameraProjectionType.Orthographic:CameraProjectionType.Perspective);

			scenegraph.AddNode(sceneCameraProperty);

			// First make a node with the default properties probably empty in the scene:
			SceneTransform newTransform = new SceneTransform();
			newTransform.Transform = CoordinateMapper.ToJalnetiaCamera(transform.Transform);
			// Camera transforms use their own mapping and are marked coordinate-space invariant,
			// so CreateDummyObject leaves them as they are.
			NodeInstance sceneCameraNode = CreateDummyObject(pCamera.Name, location, newTransform, offset, false, true);
			// Add the property to it:
			sceneCameraNode.AddSimpleValue("Properties", new ReferenceInstance(ReferenceInstance.SourceType.Instance, sceneCameraProperty, new string[] { "scene", "property", "visual" }));

			// Make it active if required
			if (setAsActive == true)
			{
				SetActiveCamera(sceneCameraNode);
			}
		}

		public void SetActiveCamera(SceneHierarchy cameraLocation, SceneCamera pCamera)
		{
			NodeInstance sceneCameraNode = FindNodeInstance(cameraLocation);
			if (sceneCameraNode == null)
			{
				throw new System.ArgumentException("Cannot find camera node");
			}

			SetActiveCamera(sceneCameraNode);
		}

		/// <summary>
		/// Set the camera to use by searching the scene graph for an exported camera.
		/// </summary>
		/// <param name='cameraLocation'>
		/// Path to the camera object.
		/// </param>
		public void SetActiveCamera(string cameraLocation, SceneCamera pCamera)
		{
			SceneHierarchy cameraHierarchy = new SceneHierarchy();
			cameraHierarchy.InitFromPath(cameraLocation, "/");
			NodeInstance sceneCameraNode = FindNodeInstance(cameraHierarchy);
			if (sceneCameraNode == null)
			{
				throw new System.ArgumentException("Cannot find camera node");
			}

			SetActiveCamera(sceneCameraNode);
		}

		/// <summary>
		/// Activate a camera node.
		/// </summary>
		/// <param name='cameraToSet'>
		/// camera node to activate.
		/// </param>
		public void SetActiveCamera(NodeInstance cameraToSet)
		{
			// We can however set the initial camera used
			viewportNode.SetSimpleValue("Camera", new ReferenceInstance(cameraToSet));
		}
		#endregion

        #region Objects

		/// <summary>
		/// Creates an object with the given material and geometry at the given location.
		/// </summary>
		/// <param name="name">Name of the object.</param>
		/// <param name="geometry">Geometry locator (as a resource locator), see CreateGeometry and CreateGeometryFromFile for more information.</param>
		/// <param name="material">Material locator point (as a resource locator), see CreateMaterial, GetMaterialLocator for more information.</param>
		/// <param name="location">Location identified by a SceneHierarchy object. Can come from the IntersectRay or ReserveObjectLocation method of ISceneExporterParent3.</param>
		/// <param name="transform">Transformation matrix containing rotation, translation and scale information.</param>
		/// <param name="offset">Transformation matrix for geometry offset from parent transformation.</param>
		/// <param name="dof">Dof yes or no.</param>
		public void CreateObject(string name, SceneResourceLocator geometry, SceneResourceLocator material, SceneHierarchy location, SceneTransform transform, SceneTransform offset, bool dof)
		{
			ValidateNameWithException(name);
			
            // First Create a dummy object
			NodeInstance rootObject = CreateDummyObject(name, location, transform, offset, dof, false);

			// Now create an actual Jalnetia Geometry node
			NodeInstance shapeNode = new NodeInstance(typeof(ShapeNode).FullName, name+"Shape");
			scenegraph.AddNode(shapeNode);
			rootObject.AddChild(shapeNode);
			
			// Now set the material and geometry on the node.
			if (geometry.Locator.Length > 0)
			{
				SetObjectGeometry(geometry, shapeNode);
			}
			if (material.Locator.Length > 0)
			{
				SetObjectMaterial(material, shapeNode);
			}
		}

		/// <summary>
		/// Set the material property on the existing object.
		/// </summary>
		/// <param name='matName'>
		/// Material resource to set.
		/// </param>
		/// <param name='node'>
		/// Geometry to set.
		/// </param>
		public void SetObjectMaterial(SceneResourceLocator matName, NodeInstance node)
		{
			// Find the material resource
			NodeInstance materialNode = LookupResource(matName.Locator);
			if (materialNode == null)
			{
				throw new System.ArgumentException("Material not found in resource repository.");
			}
			node.SetSimpleValue("Material", ReferenceInstance.CreateVisualScene(materialNode));
		}

		/// <summary>
		/// Set a material on a node.
		/// </summary>
		/// <param name='matName'>
		/// Locator for the material to set.
		/// </param>
		/// <param name='obj'>
		/// Path to the object to tag with the material.
		/// </param>
		public void SetObjectMaterial(SceneResourceLocator matName, SceneHierarchy obj)
		{
			NodeInstance objectNode = FindShapeNode(obj);
			if (objectNode == null)
			{
				throw new System.ArgumentException("Object node not found with that path.");
			}

			SetObjectMaterial(matName, objectNode);
		}

		/// <summary>
		/// Set a geometry resource an existing object.
		/// </summary>
		/// <param name='geometry'>
		/// Geometry to set.
		/// </param>
		/// <param name='node'>
		/// Node to set it on.
		/// </param>
		public void SetObjectGeometry(SceneResourceLocator geometry, NodeInstance node)
		{
			// Find the geometry resource
			NodeInstance geometryNode = LookupResource(geometry.Locator);
			if (geometryNode == null)
			{
				throw new System.ArgumentException("Geometry not found in resource repository.");
			}
			node.SetSimpleValue("Geometry", ReferenceInstance.CreateVisualScene(geometryNode));
		}

		/// <summary>
		/// Set a geometry on a node.
		/// </summary>
		/// <param name='geometry'>
		/// Locator for the geometry to set.
		/// </param>
		/// <param name='obj'>
		/// Path to the object to tag with the geometry.
		/// </param>
		public void SetObjectGeometry(SceneResourceLocator geometry, SceneHierarchy obj)
		{
			NodeInstance objectNode = FindShapeNode(obj);
			if (objectNode == null)
			{
				throw new System.ArgumentException("Object node not found with that path.");
			}

			SetObjectGeometry(geometry, objectNode);
		}

		#endregion

		#region Materials

		/// <summary>
		/// Create a material
		/// <summary>
		/// <param name="material">
		/// The physical properties of the material.
		/// </param>
		public void CreateMaterial(SceneMaterialBase pBaseMaterial)
		{
			string materialType;
			NodeInstance materialNode = null;
			string name = pBaseMaterial.Name;

			// Convert to derived types and process.
			// Sub materials.
			SceneMultiMaterial subMaterial = pBaseMaterial as SceneMultiMaterial;
			if (subMaterial != null)
			{
				materialType = typeof(MultiMaterialNode).FullName;
				materialNode = new NodeInstance(materialType, pBaseMaterial.Name);
				MapMultiMaterial(subMaterial, materialNode);
			}
			else
			{
				// Non material types without types still default to the basic jalnetia material type.
				SceneMaterialAdvanced advMaterial = pBaseMaterial as SceneMaterialAdvanced;
				if (advMaterial != null)
				{
					materialType = typeof(MaterialNode).FullName;
				}
				else
				{
					materialType = typeof(MaterialNode).FullName;
				}
	
				materialNode = new NodeInstance(materialType, pBaseMaterial.Name);
	
				// Normal material return.
				MapStandardMaterial(pBaseMaterial as SceneMaterial, materialNode);
			}
			// The material is registered under its own name. Multi-materials can only refer to it
			// once this has run.
			RegisterResource(name, materialNode);
		}
		
		/// <summary>
		/// Map from our struct representation of a multi material to the actual jalnetia node.
		/// </summary>
		/// <param name='multiMat'>
		/// Value type holding the multi material.
		/// </param>
		/// <param name='matNode'>
		/// Output node to populate.
		/// </param>
		private void MapMultiMaterial(SceneMultiMaterial multiMat, NodeInstance matNode)
		{
			// Lookup the required source nodes and add them as sub materials
			uint subMaterialCount = multiMat.GetSubMaterialCount();
			for (uint i = 0; i < subMaterialCount; i++)
			{
				SceneResourceLocator sceneMaterial = multiMat.GetSubMaterial(i);
				NodeInstance sceneMaterialNode = LookupResource(sceneMaterial.Locator);
				if (sceneMaterialNode == null)
				{
					// Sub-materials are resolved at creation time, so each one must have gone
					// through CreateMaterial before the multi-material that lists it.
					throw new System.InvalidOperationException("The sub materials referenced by a Multi-material must have been created first.");
				}
				matNode.AddSimpleValue("SubMaterials", new ReferenceInstance(ReferenceInstance.SourceType.Instance, sceneMaterialNode, new string[]{"scene", "visual"}));
			}
		}

		/// <summary>
		/// Map our internal multimaterial model to the "real" values.
		/// </summary>
		/// <param name='sourceNode'>
		/// Jalnetia node to map from.
		/// </param>
		/// <param name='destination'>
		/// Output material to map to.
		/// </param>
		private void MapMultiMaterial(NodeInstance sourceNode, SceneMultiMaterial destination)
		{
			// Ensure we are multimaterial
			PropertyValue materials;
			if (!sourceNode.TryGetPropertyValue("SubMaterials", out materials))
			{
				throw new System.InvalidOperationException("The source node is not a valid multi-material node (missing SubMaterials property).");
			}
			// Map out all of the materials
			int materialCount = materials.Count;
			for (int i = 0; i < materialCount; i++)
			{
				NodeInstance referenceInstance;
				if (!sourceNode.TryGetTargetInstanceOfProperty("SubMaterials", i, out referenceInstance))
				{
					throw new System.InvalidOperationException("The source node is not a valid multi-material node (invalid SubMaterials references).");
				}
				// Only the target node's name comes back, and it is used as the locator. This
				// matches how CreateMaterial registered the node under that name.
				destination.AddSubMaterial(new SceneResourceLocator(referenceInstance.Name));
			}
		}

		/// <summary>
		/// Map from the material node to our struct representation of a material.
		/// </summary>
		/// <param name='matNode'>
		/// Material node instance to use as source.
		/// </param>
		/// <param name='sceneMat'>
		/// Struct material to output.
		/// </param>
		private void MapStandardMaterial(NodeInstance matNode, SceneMaterial sceneMat)
		{
			sceneMat.Ambient = (ColorRGB)matNode.GetSimpleValue("AmbientColor");
			sceneMat.Diffuse = (ColorRGB)matNode.GetSimpleValue("DiffuseColor");
			sceneMat.Specular = (ColorRGB)matNode.GetSimpleValue("SpecularColor");
			sceneMat.Power = (float)matNode.GetSimpleValue("Shininess");
			sceneMat.Emissive = (ColorRGB)matNode.GetSimpleValue("EmissiveColor");
			// Opacity and Transparency are complements. A stored Transparency of 0.25 reads back
			// as Opacity 0.75, the inverse of the writer below.
			sceneMat.Opacity = 1.0f - (float)matNode.GetSimpleValue("Transparency");
			// Check for textures
			NodeInstance textureRef;
			if (matNode.TryGetTargetInstanceOfProperty("DiffuseTexture", out textureRef) == true)
			{
				sceneMat.DiffuseTexture = textureRef.Name;
			}
			// This is the reverse of the culling mapping used when writing: none gives 0, back
			// gives 1, front gives 2. An unlisted cull mode reads back as 0.
			int cullMode = 0;
			switch ((CullMode)matNode.GetSimpleValue("CullFace"))
			{
				case CullMode.CULL_NONE:
					cullMode = 0;
				break;
				case CullMode.CULL_BACK:
					cullMode = 1;
				break;
				case CullMode.CULL_FRONT:
					cullMode = 2;
				break;
			}
			sceneMat.Culling = cullMode;
		}
		
		/// <summary>
		/// Map from our struct representation of a material to the actual material.
		/// </summary>
		/// <param name='sceneMat'>
		/// Struct material to use as source.
		/// </param>
		/// <param name='matNode'>
		/// Material node instance to output.
		/// </param>
		private void MapStandardMaterial(SceneMaterial sceneMat, NodeInstance matNode)
		{
			matNode.SetSimpleValue("AmbientColor", sceneMat.Ambient);
			matNode.SetSimpleValue("DiffuseColor", sceneMat.Diffuse);
			matNode.SetSimpleValue("SpecularColor", sceneMat.Specular);
			// Shininess is capped at 127, so a Power of 200 is stored as 127 and reads back as
			// 127, not 200. Values at or below 127, including negatives, pass through unchanged.
			matNode.SetSimpleValue("Shininess", sceneMat.Power>127f?127f:sceneMat.Power);
			matNode.SetSimpleValue("EmissiveColor", sceneMat.Emissive);
			// Opacity 0.75 is written as Transparency 0.25, which mirrors the reader above.
			matNode.SetSimpleValue("Transparency", 1.0f - sceneMat.Opacity);
			if (!string.IsNullOrEmpty(sceneMat.DiffuseTexture))
			{
				// This links to the texture resource instance.
				NodeInstance textureNode = LookupResource(sceneMat.DiffuseTexture);
				if (textureNode == null)
				{
					// Textures must be created, via CreateTexture, before any material that names
					// them as its diffuse texture.
					throw new System.InvalidOperationException("The material references a texture that has not been created yet.");
				}
				matNode.SetSimpleValue("DiffuseTexture", new ReferenceInstance(ReferenceInstance.SourceType.Instance, textureNode, new string[]{"visual", "scene"}));
			}
			// Culling codes map 0 to none, 1 to back and 2 to front. Any other integer falls
			// through and is stored as CULL_NONE.
			CullMode cullMode = CullMode.CULL_NONE;
			switch (sceneMat.Culling)
			{
				case 0:
					cullMode = CullMode.CULL_NONE;
				break;
				case 1:
					cullMode = CullMode.CULL_BACK;
				break;
				case 2:
					cullMode = CullMode.CULL_FRONT;
				break;
			}
			matNode.SetSimpleValue("CullFace", cullMode);
		}

		/// <summary>
		/// Check if a material is created.
		/// <summary>
		/// <param name="name">The name of the material.</param>
		public bool IsMaterialCreated(SceneResourceLocator locator)
		{
			// Materials, geometry and textures share one repository. All three IsXCreated checks
			// therefore return true for any resource registered under that name, whatever its
			// kind.
			return (LookupResource(locator.Locator) != null)?true:false;
		}

		/// <summary>
		/// Check if a geometry is created.
		/// <summary>
		/// <param name="name">The name of the material.</param>
		public bool IsGeometryCreated(SceneResourceLocator locator)
		{
			return (LookupResource(locator.Locator) != null)?true:false;
		}

		/// <summary>
		/// Check if a texture is created.
		/// <summary>
		/// <param name="name">The name of the material.</param>
		public bool IsTextureCreated(SceneResourceLocator locator)
		{
			return (LookupResource(locator.Locator) != null)?true:false;
		}
		#endregion

		#region Geometry
		public void CreateGeometry(Geometry pGeo)
		{
			System.Diagnostics.Debugger.Break();
		}

		public unsafe void CreateGeometryFromStream(string name, IStream stream)
		{
			// Need to dump what we are passed to a temporary file.
			long streamLength;
			// Origin 2 is the end of the stream, so the new position, which is the stream length,
			// lands in streamLength. The second seek, with origin 0, rewinds to the start before
			// reading.
			stream.Seek(0, 2, new System.IntPtr(&streamLength));
			// The buffer is sized from this int, so the whole stream is read in one call. A short
			// read is treated as failure just below.
			int length = (int)streamLength;
			stream.Seek(0, 0, System.IntPtr.Zero);
			byte[] streamContent = new byte[length];
			int amountRead;
			stream.Read(streamContent, length, new System.IntPtr(&amountRead));
			if (amountRead != length)
			{
				throw new System.InvalidOperationException("Stream cannot be read");
			}
			
			// Has to have a real extension
			string filePath = System.IO.Path.GetTempPath() + System.IO.Path.DirectorySeparatorChar + name + ".eog";
			FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write);
			try
			{
				fs.Write(streamContent, 0, length);
				// flush and close
				fs.Close();
		
				CreateGeometryFromFile(name, filePath);
				
				// delete the temp file now we no longer need it.
				System.IO.File.Delete(filePath);
			}
			finally
			{
				if (fs != null)
					((System.IDisposable)fs).Dispose();
			}
		}

		public void CreateGeometryFromFile(string name, string sourceFile)
		{
			// Create the resource and add it.
			MeshResourceDefinition resource = new MeshResourceDefinition(name, visprojFile.AddResourceFile(VisProjFile.ResourceType.Geometry, sourceFile));
			// Add to our scene (NOTE: It is valid to make a resource file URI defined in the Scene section)
			document.TypeDefinitions.Add(resource);

			// Create a reference node for it.
			NodeInstance geometryReference = new NodeInstance(typeof(MeshNode).FullName, name);
			geometryReference.SetSimpleValue("Mesh", new TypeReference(resource.Name));
			scenegraph.AddNode(geometryReference);
			// Meshes are registered by resource name in the same repository as materials and
			// textures. A later resource with the same name replaces this entry.
			RegisterResource(resource.Name, geometryReference);
		}

		#endregion

		#region Lights
		public void CreateLight(SceneLight light, SceneHierarchy location, SceneTransform transform, SceneTransform offset)
		{
			string className;

            switch (light.Type)
			{
				case SceneLight.LightType.LIGHTTYPE_POINT:
					className = typeof(PointLightNode).FullName;
				break;
				case SceneLight.LightType.LIGHTTYPE_DIRECTIONAL:
					className = typeof(DirectionalLightNode).FullName;
				break;
				case SceneLight.LightType.LIGHTTYPE_AMBIENT:
					className = typeof(LightModelNode).FullName;
				break;
				case SceneLight.LightType.LIGHTTYPE_SPOT:
					className = typeof(SpotLightNode).FullName;
				break;
				default:
					throw new System.ArgumentException("Invalid light type specified");
			}
			
			NodeInstance lightNode = new NodeInstance(className, light.Name);
			// Ambient lights take their colour as AmbientColor, while all other types use
			// DiffuseColor.
			lightNode.SetSimpleValue(light.Type==SceneLight.LightType.LIGHTTYPE_AMBIENT? "AmbientColor" : "DiffuseColor", light.Color);
			if (light.Type == SceneLight.LightType.LIGHTTYPE_SPOT)
			{
				// The spot range is stored as the linear attenuation value.
				lightNode.SetSimpleValue("LinearAttenuation", light.SpotParam.Range);
			}
			scenegraph.AddNode(lightNode);

			// First make a node with the default properties probably empty in the scene:
			SceneTransform xform = new SceneTransform();
			xform.Transform = CoordinateMapper.ToJalnetiaLight(transform.Transform);
			// Lights are positioned like cameras: mapped with their own function and then marked
			// invariant.
			NodeInstance lightPosition = CreateDummyObject(light.Name, location, xform, offset, false, true);
			// Add the property to it:
			lightPosition.AddSimpleValue("Properties", new ReferenceInstance(ReferenceInstance.SourceType.Instance, lightNode, new string[] { "scene", "property", "visual" }));
		}
		#endregion

		#region Textures
		public void CreateTexture(SceneTextureBase texture)
		{
			string resourceName = texture.Name;
			// Create the texture definition and add the image resource file for it to the visproj file
			ImageResourceDefinition res = new ImageResourceDefinition(resourceName, visprojFile.AddResourceFile(VisProjFile.ResourceType.Image, texture.ImageSourceFilePath));
			// Add to our scene (NOTE: It is valid to make a resource file URI defined in the Scene section)
			document.TypeDefinitions.Add(res);

			// Create a reference node for it.
			NodeInstance textureNode = new NodeInstance(typeof(TextureNode).FullName, texture.Name);
			textureNode.SetSimpleValue("Image", new TypeReference(res.Name));
			scenegraph.AddNode(textureNode);
			RegisterResource(resourceName, textureNode);
		}
		#endregion

		/// <summary>
		/// Set the overall scene background color.
		/// </summary>
		/// <param name="red">Amount of red, from 0.0f (none) to 1.0f (maximum).</param>
		/// <param name="green">Amount of green, from 0.0f (none) to 1.0f (maximum).</param>
		/// <param name="blue">Amount of blue, from 0.0f (none) to 1.0f (maximum).</param>
		public void SetSceneBackgroundColor(float red, float green, float blue)
		{
			viewportNode.SetSimpleValue("BackgroundColor", new ColorRGB(red, green, blue));
		}

		/// <summary>
		/// Uses the same validation functions as .NET to ensure that the given name is compliant
		/// with Path and Type name standards in Jalnetia.(.NET uses valid Foo types which are mostly the same rules).
		/// </summary>
		/// <param name='nameToCheck'>
		/// Name to check.
		/// </param>
		public bool ValidateName(string nameToCheck)
		{
			// A name must pass both the node path rules and the type name rules.
			return (NodePath.IsPathNameValid(nameToCheck) == true && TypeDefinition.IsValidName(nameToCheck) == true)?true:false;
		}

		/// <summary>
		/// Fix up a name to make it valid for Jalnetia.
		/// </summary>
		public string MakeNameValid(string name)
		{
			// The path rules are applied first and the type name rules second, with '_' as the
			// replacement in both.
			string nameResult = NodePath.MakePathNameValid(name, '_');
			return TypeDefinition.MakeNameValid(nameResult, '_');
		}

		/// <summary>
		/// Check if a object is created.
		/// <summary>
		/// <param name="name">The name of the object.</param>
		public bool IsObjectCreated(SceneHierarchy path)
		{
			NodeInstance sceneObjectNode = FindNodeInstance(path);
			if (sceneObjectNode != null)
			{
				// Type names may be given either fully qualified or as short native names.
				if (sceneObjectNode.Type == "Jalnetia.Core.ObjectNode" || sceneObjectNode.Type == "ObjectNode" || sceneObjectNode.Type == typeof(TransformNode).FullName || sceneObjectNode.Type == "TransformNode")
				{
					return true;
				}
			}
			return false;
			
		}

		/// <summary>
		/// Check that a name is valid, or throw a .NET exception if it is not (this is a helper function for our "Create" methods which always take either names or paths).
		/// </summary>
		/// <param name='name'>
		/// Name to check.
		/// </param>
		protected void ValidateNameWithException(string name)
		{
			if (ValidateName(name) == false)
			{
				throw new System.Exception("Invalid name");
			}
		}

		public void SetHostApplicationType(int type)
		{
		}

		/// <summary>
		/// Custom fields are kept as the object's metadata, the value written invariantly in the
		/// form its type parses back (a vector as "x y z", a flag as "True" or "False").
		/// </summary>
		public void SetCustomField(SceneHierarchy obj, string fieldName, Vector3 fieldValue)
		{
			SetMetaData(obj, fieldName, fieldValue.ToString(null, CultureInfo.InvariantCulture));
		}

		public void SetCustomField(SceneHierarchy obj, string fieldName, bool fieldValue)
		{
			SetMetaData(obj, fieldName, fieldValue.ToString(CultureInfo.InvariantCulture));
		}

		public void SetCustomField(SceneHierarchy obj, string fieldName, string fieldValue)
		{
			SetMetaData(obj, fieldName, fieldValue);
		}

		public void SetCustomField(SceneHierarchy obj, string fieldName, int fieldValue)
		{
			SetMetaData(obj, fieldName, fieldValue.ToString(CultureInfo.InvariantCulture));
		}

		public void CreateCustomNode(string clsidString, SceneHierarchy nodePath)
		{
		}

		public void SetMetaData(SceneHierarchy node, string name, string value)
		{
			NodeInstance nodeInstance = FindNodeInstance(node);
			if (nodeInstance != null)
			{
				if (nodeInstance.Meta == null)
				{
					nodeInstance.Meta = new Meta();
				}
				// Only the first entry with this name is replaced, and the new value is added at
				// the end.
				CustomMeta replaceMe = null;
				foreach (CustomMeta aMeta in nodeInstance.Meta.CustomMeta)
				{
					if (aMeta.Name == name)
					{
						replaceMe = aMeta;
						break;
					}
				}
				// Remove old value.
				if (replaceMe != null)
				{
					nodeInstance.Meta.CustomMeta.Remove(replaceMe);
				}
				// Add new value.
				nodeInstance.Meta.CustomMeta.Add(new CustomMeta(name, value));
			}
			else
			{
				throw new System.ArgumentException("Specified node cannot be found");
			}
		}

		public void CreateObjectTransformAnimation(SceneTransformAnimation anim, SceneHierarchy obj, bool ActiveFromStart)
		{
			NodeInstance objectNode = FindNodeInstance(obj);
			if (objectNode == null)
			{
				throw new System.ArgumentException("Object node not found with that path.");
			}

			// Each key's transform is mapped as the object's own is (CreateDummyObject) and split
			// into a translation and a rotation track, which a motion node joins into a transform.
			NodeInstance translation = new NodeInstance(typeof(VectorKeyframeNode).FullName, anim.Name+"_Translation");
			NodeInstance rotation = new NodeInstance(typeof(RotationKeyframeNode).FullName, anim.Name+"_Rotation");
			for (int i = 0; i < anim.GetTransformKeyCount(); i++)
			{
				SceneTransformKey key = anim.GetTransformKey(i);
				Transform keyTransform = CoordinateMapper.ToJalnetiaTransform(key.Transform.Transform);
				translation.AddSimpleValue("KeyframeList", new VectorKeyframe(key.Time, keyTransform.Translation));
				rotation.AddSimpleValue("KeyframeList", new QuaternionKeyframe(key.Time, keyTransform.Rotation.GetQuaternion()));
			}
			NodeInstance motion = new NodeInstance(typeof(MotionKeyframeNode).FullName, anim.Name+"_Motion");
			motion.SetSimpleValue("Translation", ReferenceInstance.CreateScene(translation));
			motion.SetSimpleValue("Rotation", ReferenceInstance.CreateScene(rotation));

			// A sequencer plays the motion onto the object's transform with the keys as they are.
			// The loop types match the repeat modes in order (OFF Single, CYCLIC Loop, SWING
			// PingPong); played once, it ends at the last key and holds it, a loop never ends.
			NodeInstance sequencer = new NodeInstance(typeof(SequencerNode).FullName, anim.Name);
			sequencer.SetSimpleValue("Animation", ReferenceInstance.CreateScene(motion));
			sequencer.AddSimpleValue("Targets", new ReferenceInstance(objectNode));
			sequencer.SetSimpleValue("TargetProperty", "Transform");
			sequencer.SetSimpleValue("Relative", false);
			sequencer.SetSimpleValue("ResetsOnFinished", false);
			sequencer.SetSimpleValue("RepeatMode", (AnimationRepeatMode)anim.LoopMode);
			sequencer.SetSimpleValue("Duration", anim.LoopMode == SceneTransformAnimation.LoopType.OFF ? anim.GetTransformKey(anim.GetTransformKeyCount()-1).Time : double.PositiveInfinity);
			if (ActiveFromStart)
			{
				sequencer.SetSimpleValue("DesiredRunState", RunState.Started);
			}
			scenegraph.AddNode(translation);
			scenegraph.AddNode(rotation);
			scenegraph.AddNode(motion);
			scenegraph.AddNode(sequencer);
			scenegraph.SetAsRootChild(sequencer, true);
		}

		public void CreateEOZHeader()
		{
		}

		public void CreateEOPHeader()
		{
		}

		public void InitFromNodebag(object nodebag)
		{
		}

		public void GetCustomNodeWithPath(object startNode, string nodePath, ref object nodeFound)
		{
			nodeFound = new object();
		}

		public void GetNodeBag(ref object nodebag)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Currently not supported by JalnetiaDomSceneBuilder.
		/// </summary>
		/// <param name='filePath'>
		/// Not supported.
		/// </param>
		public void SetDistributionFilepath(string filePath)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Perform cleanup in the dispose call as required.
		/// </summary>
		public void Dispose()
		{
   			Dispose(true);
   			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Cleanup any required resources.
		/// Will be either called from the destructor or dispose depending upon if the call was deterministic or not.
		/// </summary>
		/// <param name='disposing'>
		/// True from the dispose call, false if being called from the destructor.
		/// </param>
		private void Dispose(bool disposing)
		{
			// The project file is a managed object, so it is only released on the Dispose path and
			// never from the finalizer.
			if (!disposed)
   			{
   				 if (disposing)
				 {
   				     visprojFile.Dispose();
					 visprojFile = null;
				 }
			}
			disposed = true;
		}

		/// <summary>
		/// Final (destructor) calls Dispose(), but non deterministically (to fix memory leaks caused by not calling Dispose).
		/// </summary>
		~JalnetiaDomSceneBuilder()
		{
   			Dispose(false);
		}

		public void CreateSkeletonFromStream(string name, SceneResourceLocator material, IStream skeletonStream, SceneHierarchy objFramePath, IStream animationStream)
		{
			throw new NotSupportedException();
		}
	}
}
