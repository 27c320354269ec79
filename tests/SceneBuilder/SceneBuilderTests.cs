/*
 * Drives the DOM scene builder the way a modelling tool would, creating objects, cameras, lights,
 * materials, textures, geometry, metadata and animations, and then checks the result in one of
 * three places. These are the builder's live scene graph under /Scene and /__DefaultViewport__,
 * the saved .vis zip or unpacked .daliml folder read back as a document, or the scene compiled and
 * loaded into a started Runtime. Each test gets its own builder and a temp folder for input files
 * and saved scenes; Dispose releases both. The small static helpers build the hierarchy paths,
 * placed transforms and materials that the builder calls take.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Jalnetia.Core;
using Jalnetia.Core.Animation;
using Jalnetia.Core.Visuals;
using Jalnetia.Design.SceneBuilder;
using Jalnetia.Dom;
using Jalnetia.Dom.Xml;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Jalnetia.Tests.Dom;
using Xunit;

namespace Jalnetia.Tests.SceneBuilder
{
	/// <summary>
	/// The player tests share this collection, and xUnit does not run classes of one collection in
	/// parallel, so runtimes started here and there never overlap.
	/// </summary>
	[Collection("Runtime")]
	public class SceneBuilderTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance per test, so the Guid gives every test a fresh folder and
		/// fixed names like box.eog never collide.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "SceneBuilderTests" + Guid.NewGuid().ToString("N"));
		readonly JalnetiaDomSceneBuilder builder = new JalnetiaDomSceneBuilder();

		public SceneBuilderTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			builder.Dispose();
			// Recursive delete also removes the packages and unpacked folders that the saves
			// wrote.
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Creation calls take the parent path ("" is the scene root, "Room/Shelf" nests under
		/// Room), while queries such as IsObjectCreated take the object's own path.
		/// </summary>
		static SceneHierarchy At(string path)
		{
			SceneHierarchy hierarchy = new SceneHierarchy();
			hierarchy.InitFromPath(path, "/");
			return hierarchy;
		}

		/// <summary>
		/// Creation calls take two of these: the tool transform for the object itself and an offset
		/// that goes to a child _offset_ node.
		/// </summary>
		static SceneTransform Place(Transform transform)
		{
			SceneTransform placed = new SceneTransform();
			placed.Transform = transform;
			return placed;
		}

		static SceneMaterial Material(string name)
		{
			SceneMaterial material = new SceneMaterial();
			material.Name = name;
			return material;
		}

		static NodeInstance Node(SceneGraphInstance scene, string path)
		{
			return scene.FindNodeByPath(path);
		}

		/// <summary>
		/// Looks in the builder's live, unsaved root definition.
		/// </summary>
		NodeInstance Node(string path)
		{
			return Node(((TypeWithInnerSceneDefinition)builder.RootDefinition).SceneGraph, path);
		}

		/// <summary>
		/// Fails the test unless the property refers to another node, and returns that node.
		/// </summary>
		static NodeInstance Target(NodeInstance node, string property)
		{
			NodeInstance target;
			Assert.True(node.TryGetTargetInstanceOfProperty(property, out target));
			return target;
		}

		/// <summary>
		/// The bytes are arbitrary; tests only compare them after the builder copies the file into
		/// a package.
		/// </summary>
		string File(string name, params byte[] content)
		{
			string path = Path.Combine(folder, name);
			System.IO.File.WriteAllBytes(path, content);
			return path;
		}

		/// <summary>
		/// Later tests depend on these names (Wood, Red, BoxMesh, Box at the root) and file
		/// contents (wood.png = 1,2,3, box.eog = 4,5).
		/// </summary>
		void AddTexturedBox()
		{
			SceneTexture2D wood = new SceneTexture2D();
			wood.Name = "Wood";
			wood.ImageSourceFilePath = File("wood.png", 1, 2, 3);
			builder.CreateTexture(wood);
			SceneMaterial red = Material("Red");
			red.DiffuseTexture = "Wood";
			builder.CreateMaterial(red);
			builder.CreateGeometryFromFile("BoxMesh", File("box.eog", 4, 5));
			builder.CreateObject("Box", "BoxMesh", "Red", At(""), Place(new Transform()), Place(new Transform()), false);
		}

		// Saves the scene, compiles it with the Dom compiler and loads it into the started runtime.
		Scene Run(Runtime runtime, string name)
		{
			// Saving as .daliml unpacks into a folder named after the file, so the compiler reads
			// folder/name/main.daliml; the runtime must be started before the assembly is loaded.
			builder.PersistToFile(Path.Combine(folder, name + ".daliml"), null, null);
			string assembly = Path.Combine(folder, name + ".dll");
			new Compiler().CompileFromXmlFile(Path.Combine(folder, name, "main.daliml"), assembly);
			runtime.Start();
			runtime.ApplicationManager.LoadApplicationFrom(new Uri(assembly));
			return DomDocuments.SceneOf(runtime.ApplicationManager.Application);
		}

		static Document Read(Stream scene)
		{
			return DomXmlReader.Read(scene, Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);
		}

		[Fact]
		public void DummyObjectIsMadeAlongItsPathWithTheToolTransformMapped()
		{
			// Expected mapping of this tool transform: the rotation of 0.5 rad about Z comes out
			// as −0.5, scale (−2, 1, −3) as (2, 1, 3), and the translation is unchanged.
			Transform tool = new Transform(new Vector3(1, 2, 3), new Rotation(new Vector3(0, 0, 1), 0.5), new Vector3(-2, 1, -3), new Rotation(), true);
			builder.CreateDummyObject("Lamp", At("Room/Shelf"), Place(tool), Place(new Transform(new Vector3(0, 1, 0))), false);

			// The intermediate path Room/Shelf counts as created, but Room/Lamp does not, since
			// Lamp sits under Shelf.
			Assert.True(builder.IsObjectCreated(At("Room/Shelf")));
			Assert.False(builder.IsObjectCreated(At("Room/Lamp")));
			Transform stored = (Transform)Node("/Scene/Room/Shelf/Lamp").GetSimpleValue("Transform");
			Assert.Equal(-0.5, stored.Rotation.Angle, 6);
			Assert.Equal(new Vector3(2, 1, 3), stored.Scale);
			Assert.Equal(new Vector3(1, 2, 3), stored.Translation);
			Assert.Equal(new Vector3(0, 1, 0), ((Transform)Node("/Scene/Room/Shelf/Lamp/_offset_").GetSimpleValue("Transform")).Translation);
			// The scene group turns the tool's Z-up world a quarter turn about -X.
			Rotation turn = ((Transform)Node("/Scene").GetSimpleValue("Transform")).Rotation;
			// Multiplying by the negated axis X accepts +π/2 about −X or −π/2 about +X alike.
			Assert.Equal(System.Math.PI / 2, turn.Angle * -turn.Axis.X, 6);
		}

		[Fact]
		public void ObjectGetsAShapeWithItsGeometryAndMaterial()
		{
			builder.CreateMaterial(Material("Red"));
			builder.CreateGeometryFromFile("BoxMesh", File("box.eog", 4, 5));
			builder.CreateObject("Box", "BoxMesh", "Red", At("Room"), Place(new Transform()), Place(new Transform()), false);

			// The shape child is named after the object plus "Shape".
			NodeInstance shape = Node("/Scene/Room/Box/BoxShape");
			Assert.Equal(typeof(ShapeNode).FullName, shape.GetTypeName());
			Assert.Equal(typeof(MeshNode).FullName, Target(shape, "Geometry").GetTypeName());
			Assert.Equal("Red", Target(shape, "Material").Name);
			Assert.True(builder.IsObjectCreated(At("Room/Box")));
			Assert.True(builder.IsGeometryCreated("BoxMesh"));
			Assert.False(builder.IsGeometryCreated("Sphere"));
		}

		[Fact]
		public void GeometryFromStreamAndFileAreMeshResourcesOfTheSavedScene()
		{
			// Both kinds become mesh resources in creation order, with file paths relative to the
			// unpacked folder.
			builder.CreateGeometryFromStream("Streamed", new ComStream(new byte[] { 9, 8, 7 }));
			builder.CreateGeometryFromFile("Filed", File("filed.eog", 6));
			builder.PersistToFile(Path.Combine(folder, "Meshes.daliml"), null, null);

			string unpacked = Path.Combine(folder, "Meshes");
			Document document;
			using (Stream scene = System.IO.File.OpenRead(Path.Combine(unpacked, "main.daliml")))
				document = Read(scene);
			MeshResourceDefinition[] meshes = document.TypeDefinitions.OfType<MeshResourceDefinition>().ToArray();
			Assert.Equal(new[] { "Streamed", "Filed" }, meshes.Select(mesh => mesh.Name));
			Assert.Equal(new byte[] { 9, 8, 7 }, System.IO.File.ReadAllBytes(Path.Combine(unpacked, meshes[0].File)));
			Assert.Equal(new byte[] { 6 }, System.IO.File.ReadAllBytes(Path.Combine(unpacked, meshes[1].File)));
		}

		[Fact]
		public void CameraIsPlacedWithItsPropertiesAndTheActiveOneDrivesTheViewport()
		{
			// The test expects 90 to come out as π/2 radians, true as orthographic projection and
			// 50 as Far; the final true makes this the viewport's camera.
			builder.CreateCamera(new SceneCamera("Front", 90f, true, 1f, 50f, 0f), At(""), Place(new Transform()), Place(new Transform()), true);
			builder.CreateCamera(new SceneCamera("Top"), At(""), Place(new Transform()), Place(new Transform()), false);

			NodeInstance front = Node("/Scene/Front");
			NodeInstance camera = Target(front, "Properties");
			Assert.Equal(System.Math.PI / 2, (float)camera.GetSimpleValue("FieldOfView"), 5);
			Assert.Equal(CameraProjectionType.Orthographic, camera.GetSimpleValue("ProjectionType"));
			Assert.Equal(50f, camera.GetSimpleValue("Far"));
			// A camera looks down -Z, the tool's down its Y: a quarter turn about X.
			Rotation turn = ((Transform)front.GetSimpleValue("Transform")).Rotation;
			// Same product check as for the scene group, here about +X.
			Assert.Equal(System.Math.PI / 2, turn.Angle * turn.Axis.X, 6);
			// The viewport refers to the camera's transform node, not to its Properties target.
			Assert.Same(front, Target(Node("/__DefaultViewport__"), "Camera"));

			builder.SetActiveCamera("Top", null);
			Assert.Same(Node("/Scene/Top"), Target(Node("/__DefaultViewport__"), "Camera"));
		}

		[Fact]
		public void LightIsPlacedWithItsKindColourAndSpotRange()
		{
			// The third spot parameter, 40, is expected back as LinearAttenuation.
			builder.CreateLight(new SceneLight("Spot", SceneLight.LightType.LIGHTTYPE_SPOT, new SpotLightParam(0.3f, 0.5f, 40f), new ColorRGB(1, 0.5f, 0), true), At(""), Place(new Transform()), Place(new Transform()));

			NodeInstance spot = Target(Node("/Scene/Spot"), "Properties");
			Assert.Equal(typeof(SpotLightNode).FullName, spot.GetTypeName());
			Assert.Equal(0.5f, ((ColorRGB)spot.GetSimpleValue("DiffuseColor")).Green);
			Assert.Equal(40f, spot.GetSimpleValue("LinearAttenuation"));
		}

		[Fact]
		public void AmbientLightOfASavedSceneLightsTheRunningScene()
		{
			builder.CreateLight(new SceneLight("Sky", SceneLight.LightType.LIGHTTYPE_AMBIENT, null, new ColorRGB(0.2f, 0.3f, 0.4f), true), At(""), Place(new Transform()), Place(new Transform()));

			using (Runtime runtime = Runtime.Create())
			{
				// Runtime paths have no leading slash; the light's first property targets the node
				// carrying the ambient colour.
				TransformNode sky = (TransformNode)Run(runtime, "Lit").FindNodeByPath("Scene/Sky");
				Assert.Equal(0.3f, ((LightModelNode)sky.Properties[0].Target).AmbientColor.Green);
			}
		}

		[Fact]
		public void MaterialAndGeometrySetOnAnObjectsPathReachItsShapeInTheRunningScene()
		{
			builder.CreateMaterial(Material("Red"));
			builder.CreateMaterial(Material("Blue"));
			builder.CreateGeometryFromFile("BoxMesh", File("box.eog", 4, 5));
			builder.CreateGeometryFromFile("Dome", File("dome.eog", 6));
			builder.CreateObject("Box", "BoxMesh", "Red", At("Room"), Place(new Transform()), Place(new Transform()), false);
			// Replacing the material and geometry after creation must show on the existing shape
			// in the compiled scene.
			builder.SetObjectMaterial("Blue", At("Room/Box"));
			builder.SetObjectGeometry("Dome", At("Room/Box"));

			using (Runtime runtime = Runtime.Create())
			{
				ShapeNode shape = (ShapeNode)Run(runtime, "Repainted").FindNodeByPath("Scene/Room/Box/BoxShape");
				Assert.Equal("Blue", ((Node)shape.Material).Name);
				Assert.Equal("Dome", ((Node)shape.Geometry).Name);
			}
		}

		[Fact]
		public void MaterialsAreQueriedBackAsTheyWereMade()
		{
			SceneMaterial red = Material("Red");
			red.Diffuse = new ColorRGB(1, 0, 0);
			red.Power = 200f;
			red.Opacity = 0.75f;
			red.Culling = 1;
			builder.CreateMaterial(red);
			SceneMaterialAdvanced bumpy = new SceneMaterialAdvanced();
			bumpy.Name = "Bumpy";
			builder.CreateMaterial(bumpy);
			SceneMultiMaterial both = new SceneMultiMaterial();
			both.Name = "Both";
			both.AddSubMaterial("Red");
			both.AddSubMaterial("Bumpy");
			builder.CreateMaterial(both);

			SceneMaterial back = (SceneMaterial)builder.QueryMaterial("Red");
			Assert.Equal(1f, back.Diffuse.Red);
			// Power alone does not round-trip: 200 is expected back as 127, while diffuse, opacity
			// and culling come back unchanged.
			Assert.Equal(127f, back.Power);
			Assert.Equal(0.75f, back.Opacity);
			Assert.Equal(1, back.Culling);
			// An advanced material is queried back as a plain SceneMaterial.
			Assert.IsType<SceneMaterial>(builder.QueryMaterial("Bumpy"));
			SceneMultiMaterial multi = (SceneMultiMaterial)builder.QueryMaterial("Both");
			// Sub-materials come back as locators in the order they were added.
			Assert.Equal(new[] { "Red", "Bumpy" }, Enumerable.Range(0, (int)multi.GetSubMaterialCount()).Select(i => multi.GetSubMaterial((uint)i).Locator));
			// IsMaterialCreated and IsTextureCreated take a locator, not a name.
			Assert.True(builder.IsMaterialCreated(builder.GetMaterialLocator("Both")));
		}

		[Fact]
		public void TextureIsAnImageOfThePackageThatAMaterialShows()
		{
			AddTexturedBox();
			// .vis is a zip, and textures land under resources/images under their source file
			// name.
			builder.PersistToFile(Path.Combine(folder, "Textured.vis"), null, null);

			Assert.True(builder.IsTextureCreated(builder.GetTextureLocator("Wood")));
			Assert.Equal("Wood", ((SceneMaterial)builder.QueryMaterial("Red")).DiffuseTexture);
			using (ZipFile zip = new ZipFile(Path.Combine(folder, "Textured.vis")))
				Assert.NotNull(zip.GetEntry("resources/images/wood.png"));
		}

		[Fact]
		public void MetadataReplacesTheEntryOfTheSameName()
		{
			builder.CreateDummyObject("Lamp", At(""), Place(new Transform()), Place(new Transform()), false);
			builder.SetMetaData(At("Lamp"), "Author", "Ann");
			builder.SetMetaData(At("Lamp"), "Note", "old");
			builder.SetMetaData(At("Lamp"), "Author", "Bo");

			// Replacing Author removes the old entry and appends the new one, so Note now comes
			// first.
			Assert.Equal(new[] { "Note=old", "Author=Bo" }, Node("/Scene/Lamp").Meta.CustomMeta.Select(meta => meta.Name + "=" + meta.Data));
		}

		[Fact]
		public void CustomFieldsAreMetadataOfTheObjectThatASavedSceneKeeps()
		{
			builder.CreateDummyObject("Lamp", At(""), Place(new Transform()), Place(new Transform()), false);
			// Each value is stored as invariant text metadata, read back below with the matching
			// Parse, in the order set.
			builder.SetCustomField(At("Lamp"), "Glow", new Vector3(0.5, 1, -2));
			builder.SetCustomField(At("Lamp"), "Lit", true);
			builder.SetCustomField(At("Lamp"), "Maker", "Ann");
			builder.SetCustomField(At("Lamp"), "Bulbs", 3);
			builder.PersistToFile(Path.Combine(folder, "Fields.vis"), null, null);

			using (JalnetiaDomSceneBuilder next = new JalnetiaDomSceneBuilder())
			{
				next.InitFromFile(Path.Combine(folder, "Fields.vis"));
				CustomMetaCollection fields = Node(((TypeWithInnerSceneDefinition)next.RootDefinition).SceneGraph, "/Scene/Lamp").Meta.CustomMeta;
				Assert.Equal(new[] { "Glow", "Lit", "Maker", "Bulbs" }, fields.Select(field => field.Name));
				Assert.Equal(new Vector3(0.5, 1, -2), Vector3.Parse(fields[0].Data, CultureInfo.InvariantCulture));
				Assert.True(bool.Parse(fields[1].Data));
				Assert.Equal("Ann", fields[2].Data);
				Assert.Equal(3, int.Parse(fields[3].Data, CultureInfo.InvariantCulture));
			}
		}

		[Fact]
		public void TransformAnimationOfASavedSceneMovesTheObjectInTheRuntime()
		{
			builder.CreateDummyObject("Box", At(""), Place(new Transform()), Place(new Transform()), false);
			SceneTransformAnimation swing = new SceneTransformAnimation();
			swing.Name = "Swing";
			swing.LoopMode = SceneTransformAnimation.LoopType.SWING;
			// Keys at 0 and 0.2 s, so with SWING each leg of the swing lasts 0.2 s.
			swing.AddTransformKey(new SceneTransformKey(0, Place(new Transform())));
			// The tool's quarter turn about Z is the engine's the other way round.
			swing.AddTransformKey(new SceneTransformKey(0.2, Place(new Transform(new Vector3(10, 0, 0), new Rotation(new Vector3(0, 0, 1), -System.Math.PI / 2)))));
			builder.CreateObjectTransformAnimation(swing, At("Box"), true);

			// Progress events are queued here so the assertions run on the test thread, not inside
			// the event handler.
			var steps = new BlockingCollection<Tuple<double, Transform>>();
			using (Runtime runtime = Runtime.Create())
			{
				Scene scene = Run(runtime, "Swinging");
				TransformNode box = (TransformNode)scene.FindNodeByPath("Scene/Box");
				((SequencerNode)scene.FindNodeByPath("Swing")).AnimationProgress += (sender, e) => steps.Add(Tuple.Create(e.CurrentTime, box.Transform));
				Tuple<double, Transform> step;
				// Past one swing out and back, each step stands where the swing puts it.
				do
				{
					// A 5 s wait per step fails the test if the animation stops reporting.
					Assert.True(steps.TryTake(out step, 5000));
					// Even periods run forward, odd ones back: at t = 0.3, Floor(1.5) = 1 is odd,
					// so at = 1 − 0.1 / 0.2 = 0.5, giving X = 5 and an angle of π/4.
					double at = System.Math.Floor(step.Item1 / 0.2) % 2 == 0 ? step.Item1 % 0.2 / 0.2 : 1 - step.Item1 % 0.2 / 0.2;
					Assert.Equal(10 * at, step.Item2.Translation.X, 1e-9);
					// The engine turns about +Z by the positive angle, opposite to the key's −π/2.
					Assert.Equal(at * System.Math.PI / 2, step.Item2.Rotation.Angle * step.Item2.Rotation.Axis.Z, 1e-9);
				}
				while (step.Item1 < 0.5);
			}
		}

		[Fact]
		public void BackgroundColourIsTheViewports()
		{
			builder.SetSceneBackgroundColor(0.2f, 0.4f, 0.6f);

			// The background colour is kept on the default viewport, not on the scene.
			ColorRGB background = (ColorRGB)Node("/__DefaultViewport__").GetSimpleValue("BackgroundColor");
			Assert.Equal(new[] { 0.2f, 0.4f, 0.6f }, new[] { background.Red, background.Green, background.Blue });
		}

		[Fact]
		public void NamesAreCheckedAndMadeValid()
		{
			Assert.True(builder.ValidateName("Box_1"));
			Assert.False(builder.ValidateName("Box 1"));
			Assert.False(builder.ValidateName("Room/Box"));
			// The leading digit, the space and the slash each become an underscore: "2 big/box" →
			// "__big_box".
			Assert.Equal("__big_box", builder.MakeNameValid("2 big/box"));
			// Assert.Throws needs the exact type, so an invalid name raises a plain Exception.
			Assert.Throws<Exception>(() => builder.CreateDummyObject("Box 1", At(""), Place(new Transform()), Place(new Transform()), false));
		}

		[Fact]
		public void PersistToVisWritesAZipOfTheSceneDocumentNamedAfterTheFile()
		{
			AddTexturedBox();
			// Namespace and application name both come from the file name City.
			builder.PersistToFile(Path.Combine(folder, "City.vis"), null, null);

			Document document;
			using (ZipFile zip = new ZipFile(Path.Combine(folder, "City.vis")))
				document = Read(zip.GetInputStream(zip.GetEntry("main.daliml")));
			Assert.Equal("City", document.Namespace);
			ApplicationDefinition application = (ApplicationDefinition)document.TypeDefinitions[0];
			Assert.Equal("City", application.Name);
			Assert.Equal("Red", Target(Node(application.SceneGraph, "/Scene/Box/BoxShape"), "Material").Name);
		}

		[Fact]
		public void PersistToDalimlUnpacksIntoAFolderBesideTheFile()
		{
			AddTexturedBox();
			builder.PersistToFile(Path.Combine(folder, "City.vis"), null, null);
			// The unpacked folder holds the scene plus resources/images and resources/meshes
			// copies of the input files.
			builder.PersistToFile(Path.Combine(folder, "City.daliml"), null, null);

			string unpacked = Path.Combine(folder, "City");
			Assert.True(System.IO.File.Exists(Path.Combine(unpacked, "main.daliml")));
			Assert.Equal(new byte[] { 1, 2, 3 }, System.IO.File.ReadAllBytes(Path.Combine(unpacked, "resources", "images", "wood.png")));
			Assert.Equal(new byte[] { 4, 5 }, System.IO.File.ReadAllBytes(Path.Combine(unpacked, "resources", "meshes", "box.eog")));
		}

		[Fact]
		public void InitFromFileGoesOnFromASavedScene()
		{
			AddTexturedBox();
			SceneMaterial oak = Material("Oak");
			oak.DiffuseTexture = "Wood";
			builder.CreateMaterial(oak);
			// Two materials sharing one texture is what makes the saved Oak point at Red's image.
			builder.CreateObject("Shelf", "BoxMesh", "Oak", At(""), Place(new Transform()), Place(new Transform()), false);
			builder.PersistToFile(Path.Combine(folder, "City.vis"), null, null);

			using (JalnetiaDomSceneBuilder next = new JalnetiaDomSceneBuilder())
			{
				// A .daliml name stands for the .vis beside it.
				next.InitFromFile(Path.Combine(folder, "City.daliml"));
				Assert.True(next.IsObjectCreated(At("Box")));
				// Oak's texture was written as a path to Red's.
				Assert.Equal("Wood", ((SceneMaterial)next.QueryMaterial("Oak")).DiffuseTexture);
				// BoxMesh and Red come from the loaded scene, not from calls on this builder.
				next.CreateObject("Crate", "BoxMesh", "Red", At(""), Place(new Transform()), Place(new Transform()), false);
				next.PersistToFile(Path.Combine(folder, "Town.daliml"), null, null);
			}

			Document document;
			using (Stream scene = System.IO.File.OpenRead(Path.Combine(folder, "Town", "main.daliml")))
				document = Read(scene);
			SceneGraphInstance town = ((ApplicationDefinition)document.TypeDefinitions[0]).SceneGraph;
			// Geometry is stored as a reference that only resolves against the scene graph it
			// lives in.
			ReferenceInstance mesh = (ReferenceInstance)Node(town, "/Scene/Crate/CrateShape").GetSimpleValue("Geometry");
			Assert.Equal("BoxMesh", mesh.ResolveNodeInstance(town).Name);
			Assert.NotNull(Node(town, "/Scene/Box"));
			// Resources of the loaded package carry over into the new save.
			Assert.True(System.IO.File.Exists(Path.Combine(folder, "Town", "resources", "images", "wood.png")));
		}

		[Fact]
		public void InitFromFileTakesThePackagesSceneWhenNoneIsNamedMain()
		{
			AddTexturedBox();
			builder.PersistToFile(Path.Combine(folder, "City.daliml"), null, null);
			string unpacked = Path.Combine(folder, "City");
			// With main.daliml renamed and the folder repacked, loading must find the scene by
			// some other means.
			System.IO.File.Move(Path.Combine(unpacked, "main.daliml"), Path.Combine(unpacked, "City.daliml"));
			VisProjFile.CreateFromFolder(unpacked, Path.Combine(folder, "Other.vis"));

			using (JalnetiaDomSceneBuilder next = new JalnetiaDomSceneBuilder())
			{
				next.InitFromFile(Path.Combine(folder, "Other.vis"));
				Assert.True(next.IsObjectCreated(At("Box")));
			}
		}

		[Fact]
		public void CallsNamingWhatWasNotMadeAreRefused()
		{
			SceneMaterial textured = Material("Textured");
			textured.DiffuseTexture = "Missing";
			SceneMultiMaterial multi = new SceneMultiMaterial();
			multi.Name = "Multi";
			multi.AddSubMaterial("Missing");

			// Each call names something never created: an empty geometry, a missing material,
			// object, camera or sub-material, an undefined light type, or a missing file. Missing
			// references inside a material definition give InvalidOperationException; bad direct
			// arguments give ArgumentException.
			Assert.Throws<ArgumentException>(() => builder.CreateObject("Box", "", "Missing", At(""), Place(new Transform()), Place(new Transform()), false));
			Assert.Throws<ArgumentException>(() => builder.SetObjectGeometry("Missing", At("Box")));
			Assert.Throws<InvalidOperationException>(() => builder.CreateMaterial(textured));
			Assert.Throws<InvalidOperationException>(() => builder.CreateMaterial(multi));
			Assert.Throws<ArgumentException>(() => builder.QueryMaterial("Missing"));
			Assert.Throws<ArgumentException>(() => builder.SetActiveCamera("Nowhere", null));
			Assert.Throws<ArgumentException>(() => builder.SetMetaData(At("Nowhere"), "Author", "Ann"));
			Assert.Throws<ArgumentException>(() => builder.CreateLight(new SceneLight("Odd", (SceneLight.LightType)7), At(""), Place(new Transform()), Place(new Transform())));
			Assert.Throws<FileNotFoundException>(() => builder.InitFromFile(Path.Combine(folder, "Missing.vis")));
		}
	}
}
