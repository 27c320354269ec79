/*
 * Runs each rendering test against a fresh Runtime. Run stores the scene builder in
 * RenderTestApp.Build, starts the runtime and loads RenderTestApp, whose constructor calls Build;
 * it then hands the app to the test and disposes the runtime. Scene edits made after start go
 * through Change onto the simulation thread. Renderer renders a frame, has the native renderer
 * write its tree to a temporary file and indexes the node lines by node id. Line and Field pick a
 * node's line and one bracketed field from it, which the tests compare, together with the
 * intersect, resource and window services, against the scene they built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Jalnetia.Core;
using Jalnetia.Core.Rendering;
using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Core
{
    /// <summary>
    /// The application the rendering tests load: Build fills its scene before it starts.
    /// </summary>
    public class RenderTestApp : Application
    {
        /// <summary>
        /// Static because the application manager constructs the app from its type; Run sets it
        /// before LoadApplication so that the constructor finds it.
        /// </summary>
        public static Action<RenderTestApp> Build;
        /// <summary>
        /// Set by the constructor so that Run can pass the loaded instance to the test.
        /// </summary>
        public static RenderTestApp Current;

        public RenderTestApp()
        {
            Current = this;
            // The scene is filled here, while the app is being loaded and before the application
            // manager starts it.
            Build(this);
        }

        public Scene Scene
        {
            get { return InnerScene; }
        }

        public T Add<T>(T node) where T : Node
        {
            // Attaches the node to the application before it is linked anywhere, and returns it so
            // that a builder can attach and keep a node in one expression.
            AttachNode(node);
            return node;
        }

        public T Child<T>(GroupNode parent, T node) where T : Node
        {
            // Attaches the node first and only then adds it under parent.
            parent.AddChild(Add(node));
            return node;
        }

        /// <summary>Hangs node on owner as a property node (a shape, camera, light or state).</summary>
        public T Property<T>(Node owner, T node) where T : Node
        {
            // Property references carry Property in addition to the Visual and Scene kinds that
            // Ref gives.
            owner.Properties.Add(new NodeReferenceValue(Add(node), new[] { ReferenceType.Visual, ReferenceType.Scene, ReferenceType.Property }));
            return node;
        }

        public static NodeReferenceValue Ref(Node node)
        {
            // A value reference, as used here for geometry, materials, textures, shaders and
            // passes.
            return new NodeReferenceValue(node, new[] { ReferenceType.Visual, ReferenceType.Scene });
        }
    }

    /// <summary>An image the resource service creates by type name: a tiny PPM file.</summary>
    public class TestImageResource : ImageResource
    {
        /// <summary>
        /// The stream holds 14 bytes under the name test.ppm, and the renderer later reports that
        /// same count for the image resource.
        /// </summary>
        public TestImageResource()
            : base(new MemoryStream(new byte[] { 0x50, 0x36, 0x0A, 0x31, 0x20, 0x31, 0x0A, 0x32, 0x35, 0x35, 0x0A, 1, 2, 3 }), "test.ppm")
        {
        }
    }

    /// <summary>
    /// Tests in the Runtime collection, the navigation tests included, run one at a time, since
    /// each creates its own runtime and shares the static service instances.
    /// </summary>
    [Collection("Runtime")]
    public class RenderingTests
    {
        /// <summary>
        /// The renderer reports this handle back: the window line shows host=4711, and
        /// GetRenderWindowHandle returns it for the main window.
        /// </summary>
        static readonly IntPtr HostWindow = new IntPtr(4711);

        // The renderer stand-in's input: what the windowing system would post to the host window.
        [DllImport("JalnetiaOSGRenderer.dll")]
        internal static extern int JalnetiaOSGRenderer_PostMouseEvent(IntPtr host, int kind, int x, int y, int positiveFlank, int state);

        /// <summary>
        /// Posts a key with its character and repeat count; the window test posts 'a' with 2 and
        /// expects both values back.
        /// </summary>
        [DllImport("JalnetiaOSGRenderer.dll")]
        internal static extern int JalnetiaOSGRenderer_PostKeyEvent(IntPtr host, int character, int repeat);

        /// <summary>Starts a runtime with a RenderTestApp whose scene build fills, and runs test.</summary>
        internal static void Run(Action<RenderTestApp> build, Action<RenderTestApp> test)
        {
            // Uses the shared HostWindow handle.
            Run(build, test, HostWindow);
        }

        internal static void Run(Action<RenderTestApp> build, Action<RenderTestApp> test, IntPtr host)
        {
            // Must be set before LoadApplication, which constructs the app and so runs Build.
            RenderTestApp.Build = build;
            Runtime runtime = Runtime.Create();
            try
            {
                WindowManagerService.Instance.HostWindowHandle = host;
                runtime.Start();
                runtime.ApplicationManager.LoadApplication(typeof(RenderTestApp));
                runtime.ApplicationManager.Start();
                // Runs on the test thread after the application has started.
                test(RenderTestApp.Current);
            }
            finally
            {
                // In finally, so that a failing assertion still disposes the runtime before the
                // next test in the collection creates its own.
                runtime.Dispose();
            }
        }

        /// <summary>Changes the scene on the simulation thread, where the program changes it.</summary>
        internal static void Change(Action change)
        {
            // Every scene change after start goes through here rather than straight from the test
            // thread.
            SimulationService.Instance.Invoke(change);
        }

        /// <summary>What the renderer holds after a synchronous frame, or as it stands without one: a line per node, then per window.</summary>
        static string[] RendererLines(bool render = true)
        {
            // Rendering first makes the dump reflect the latest changes; pass false to read the
            // tree as it stands.
            if (render)
                RenderService.Instance.RenderSynchrounously();
            // The temporary file is deleted in finally, even when reading it fails.
            string file = Path.GetTempFileName();
            try
            {
                RenderService.Instance.NativeRenderer.WriteTreeToFile(file);
                return File.ReadAllLines(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>The renderer's node lines by node id.</summary>
        internal static Dictionary<uint, string> Renderer(bool render = true)
        {
            // Node lines begin with their numeric id and window lines with "window ", so the digit
            // test keeps only the nodes; a line such as "12 Transform ..." is filed under 12.
            return RendererLines(render).Where(l => char.IsDigit(l[0])).ToDictionary(l => uint.Parse(l.Split(' ')[0]), l => l);
        }

        internal static string Line(Dictionary<uint, string> tree, Node node)
        {
            // The failure message gives the node's type name, which shows which node never reached
            // the renderer.
            Assert.True(tree.ContainsKey(node.Handle.ID), node.GetType().Name + " missing from the renderer");
            return tree[node.Handle.ID];
        }

        /// <summary>The bracketed list after "name=" in a renderer line.</summary>
        internal static string Field(string line, string name)
        {
            // Captures up to the first ], so "size=[2 2 2]" gives "2 2 2"; when the field is
            // missing the match fails and its group value is the empty string.
            return Regex.Match(line, Regex.Escape(name) + @"=\[([^\]]*)\]").Groups[1].Value;
        }

        [Fact]
        public void SceneNodesAreCreatedChangedAndDeletedInTheRenderer()
        {
            TransformNode frame = null;
            ShapeNode shape = null;
            BoxNode box = null;
            SphereNode ball = null;
            MaterialNode paint = null;
            SwitchNode sw = null;
            GroupNode second = null;
            LevelOfDetailNode lod = null;
            BillboardNode billboard = null;
            Run(app =>
            {
                frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                // Translation 5 on X shows in the dumped matrix as the fourth value of its first
                // row: 1 0 0 5 ...
                frame.Transform = new Transform(new Vector3(5, 0, 0));
                shape = app.Property(frame, new ShapeNode("Shape"));
                box = app.Add(new BoxNode("Box", new Vector3(2, 2, 2)));
                shape.Geometry.Value = RenderTestApp.Ref(box);
                shape.Material.Value = RenderTestApp.Ref(paint = app.Add(new MaterialNode("Paint")));
                sw = app.Child(app.Scene.Root, new SwitchNode("Switch"));
                app.Child(sw, new GroupNode("First"));
                second = app.Child(sw, new GroupNode("Second"));
                // Value 1, the index of Second, is dumped as the first of the switch's links.
                sw.Value = 1;
                lod = app.Child(app.Scene.Root, new LevelOfDetailNode("Lod"));
                // The ranges come back as the level-of-detail node's values, 0 10 100.
                lod.RangeList = new float[] { 0, 10, 100 };
                // No variable keeps this node, so its line is later found by its AutoTransform
                // type tag.
                app.Child(app.Scene.Root, new AutoTransformNode("Auto")).AutoRotateMode = AutoRotateMode.RotateToCamera;
                billboard = app.Child(app.Scene.Root, new BillboardNode());
            },
            app =>
            {
                var tree = Renderer();
                Assert.Contains("Transform", Line(tree, frame));
                Assert.Equal("1 0 0 5 0 1 0 0 0 0 1 0 0 0 0 1", Field(Line(tree, frame), "matrix"));
                // The shape, hung on the frame as a property, is the frame's only child in the
                // renderer.
                Assert.Equal(shape.Handle.ID.ToString(), Field(Line(tree, frame), "children"));
                // The shape's links start with its geometry, the box.
                Assert.StartsWith(box.Handle.ID + " ", Field(Line(tree, shape), "links"));
                Assert.Equal("2 2 2", Field(Line(tree, box), "size"));
                Assert.Contains(" Switch ", Line(tree, sw));
                Assert.StartsWith("1 ", Field(Line(tree, sw), "links"));
                Assert.Contains(second.Handle.ID.ToString(), Field(Line(tree, sw), "children"));
                Assert.Equal("0 10 100", Field(Line(tree, lod), "values"));
                Assert.Equal("0 2 0", Field(tree.Values.Single(l => l.Contains(" AutoTransform ")), "settings"));
                Assert.Contains(" Billboard ", Line(tree, billboard));

                Change(() =>
                {
                    frame.Transform = new Transform(new Vector3(0, 3, 0));
                    // The geometry is swapped for a new sphere while the frame moves to y 3.
                    shape.Geometry.Value = RenderTestApp.Ref(ball = app.Add(new SphereNode("Ball")));
                });
                tree = Renderer();
                // The translation now sits at the end of the second row.
                Assert.Equal("1 0 0 0 0 1 0 3 0 0 1 0 0 0 0 1", Field(Line(tree, frame), "matrix"));
                // The new geometry replaces the old one and leaves the shape's material in place.
                Assert.StartsWith(ball.Handle.ID + " " + paint.Handle.ID + " ", Field(Line(tree, shape), "links"));
                // The box is no longer referenced and is gone from the renderer.
                Assert.False(tree.ContainsKey(box.Handle.ID));

                // Removing Root's first child, the frame, deletes the frame with its shape and the
                // shape's sphere, while the switch stays.
                Change(() => app.Scene.Root.Children.RemoveAt(0));
                tree = Renderer();
                Assert.False(tree.ContainsKey(frame.Handle.ID));
                Assert.False(tree.ContainsKey(shape.Handle.ID));
                Assert.False(tree.ContainsKey(ball.Handle.ID));
                Assert.True(tree.ContainsKey(sw.Handle.ID));
            });
        }

        [Fact]
        public void VisualNodesReachTheRendererWithTheirSettings()
        {
            CameraNode camera = null;
            PointLightNode point = null;
            SpotLightNode spot = null;
            DirectionalLightNode sun = null;
            EffectNode effect = null;
            PassNode pass = null;
            MaterialNode material = null;
            TextureNode texture = null;
            FogNode fog = null;
            DepthStateNode depth = null;
            LightModelNode lightModel = null;
            GLSLMaterialNode program = null;
            DynamicVertexShaderNode vertex = null;
            DefaultShaderMaterialNode standard = null;
            SkyboxNode sky = null;
            MultiMaterialNode multi = null;
            ConeNode cone = null;
            RenderTextureNode target = null;
            TransformNode frame = null;
            Run(app =>
            {
                frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                camera = app.Property(frame, new CameraNode("Camera", CameraProjectionType.Orthographic, 0.5f));
                point = app.Property(frame, new PointLightNode("Point"));
                point.DiffuseColor = new ColorRGB(1, 0.5f, 0.25f);
                spot = app.Property(frame, new SpotLightNode("Spot"));
                spot.CutOff = 0.25f;
                sun = app.Property(frame, new DirectionalLightNode("Sun"));
                fog = app.Property(frame, new FogNode("Fog"));
                fog.Mode.Value = FogMode.Exp2;
                fog.Color.Value = new ColorRGB(0.5f, 0.5f, 0.5f);
                fog.Density.Value = 0.125f;
                depth = app.Property(frame, new DepthStateNode());
                depth.DepthFunction = DepthFunction.GREATER;
                lightModel = app.Property(frame, new LightModelNode("LightModel"));
                lightModel.AmbientColor = new ColorRGB(0.25f, 0.25f, 0.25f);
                sky = app.Property(frame, new SkyboxNode("Sky", new Vector3(100, 100, 100)));

                ShapeNode shape = app.Property(frame, new ShapeNode("Shape"));
                shape.Geometry.Value = RenderTestApp.Ref(app.Add(new SphereNode("Sphere")));
                material = app.Add(new MaterialNode("Material"));
                material.DiffuseColor = new ColorRGB(0, 1, 0);
                material.CullFace = CullMode.CULL_BACK;
                shape.Material.Value = RenderTestApp.Ref(material);
                texture = app.Add(new TextureNode("Texture"));
                texture.WrapU = WrapMode.ClampToEdge;
                texture.MinFilter = MinFilterMode.Nearest;
                material.DiffuseTexture.Value = RenderTestApp.Ref(texture);

                ShapeNode multiShape = app.Property(frame, new ShapeNode("Multi"));
                cone = app.Add(new ConeNode("Cone"));
                cone.Height = 4;
                multiShape.Geometry.Value = RenderTestApp.Ref(cone);
                multi = app.Add(new MultiMaterialNode("Materials"));
                multi.SubMaterials.Add(RenderTestApp.Ref(material));
                multiShape.Material.Value = RenderTestApp.Ref(multi);
                target = app.Property(frame, new RenderTextureNode("Target"));
                target.Width = 4;
                target.Height = 2;
                target.RenderToImage = true;

                ShapeNode programmed = app.Property(frame, new ShapeNode("Programmed"));
                programmed.Geometry.Value = RenderTestApp.Ref(app.Add(new BoxNode("Box", new Vector3(1, 1, 1))));
                program = app.Add(new GLSLMaterialNode("Program"));
                vertex = app.Add(new DynamicVertexShaderNode());
                vertex.Source = "void main() { gl_Position = ftransform(); }";
                program.VertexShader.Value = RenderTestApp.Ref(vertex);
                program.SetUniformValue("scale", 2.5f);
                program.SetUniformValue("offset", new Vector3F(1, 2, 3));
                program.SetUniform(new Uniform("map", RenderTestApp.Ref(texture)));
                programmed.Material.Value = RenderTestApp.Ref(program);
                // An effect's passes, one of them without a shader yet, reach the renderer as groups.
                effect = app.Child(frame, new EffectNode("Effect"));
                pass = app.Add(new PassNode());
                pass.Shader = RenderTestApp.Ref(program);
                effect.Passes.Add(RenderTestApp.Ref(pass));
                effect.Passes.Add(RenderTestApp.Ref(app.Add(new PassNode())));

                ShapeNode lit = app.Property(frame, new ShapeNode("Lit"));
                lit.Geometry.Value = RenderTestApp.Ref(app.Add(new BoxNode("Box2", new Vector3(1, 1, 1))));
                standard = app.Add(new DefaultShaderMaterialNode("Standard"));
                lit.Material.Value = RenderTestApp.Ref(standard);
            },
            app =>
            {
                var tree = Renderer();
                Assert.StartsWith("1 2 0 0.5 0 0.00999", Field(Line(tree, camera), "settings"));
                // Its planes from the field of view, bound to the wider side: a wide window narrows the height.
                double radius = 0.01f * System.Math.Tan(0.25);
                Assert.Equal(new Vector4(-radius, radius, -radius / 2, radius / 2), camera.ComputeAdjustedPlanes(2));
                Assert.StartsWith("0.05", Field(Line(tree, point), "settings"));
                // The point light's diffuse colour 1 0.5 0.25 appears inside its settings.
                Assert.Contains(" 1 0.5 0.25 ", Field(Line(tree, point), "settings"));
                // The spot light's cut-off of 0.25 is the eleventh value.
                Assert.Equal("0.25", Field(Line(tree, spot), "settings").Split(' ')[10]);
                Assert.Contains(" DirectionalLight ", Line(tree, sun));
                // The material's diffuse colour 0 1 0 occupies values four to six.
                Assert.Equal("0 1 0", string.Join(" ", Field(Line(tree, material), "settings").Split(' ').Skip(3).Take(3)));
                Assert.Equal("2", Field(Line(tree, material), "settings").Split(' ')[14]);
                // The diffuse texture shows as a texture= entry carrying the texture's id.
                Assert.Contains(" texture=" + texture.Handle.ID, Line(tree, material));
                Assert.Equal("3 1 1 0 1", string.Join(" ", Field(Line(tree, texture), "settings").Split(' ').Skip(10).Take(5)));
                // The multi-material's one slot holds the material's id.
                Assert.Equal(material.Handle.ID.ToString(), Field(Line(tree, multi), "slots"));
                // The cone keeps radius 1 next to the height of 4 set on it.
                Assert.Contains(" radius=1 height=4", Line(tree, cone));
                RawImage image = target.ReadBufferImage();
                Assert.Equal(4, image.Width);
                // 24 bytes: 2 rows of 4 pixels at 3 bytes each.
                Assert.Equal(2 * 4 * 3, image.RawData.Length);
                Assert.StartsWith("2 0.5 0.5 0.5", Field(Line(tree, fog), "settings"));
                Assert.StartsWith("1 4", Field(Line(tree, depth), "settings"));
                // The ambient colour 0.25 0.25 0.25, followed by a 0.
                Assert.Equal("0.25 0.25 0.25 0", Field(Line(tree, lightModel), "settings"));
                Assert.Equal("100 100 100", Field(Line(tree, sky), "size"));
                string frameAttributes = Field(Line(tree, frame), "attributes");
                // Three of the properties hung on the frame reach the renderer as its attributes,
                // the fog among them.
                Assert.Equal(3, frameAttributes.Split(' ').Length);
                Assert.Contains(fog.Handle.ID.ToString(), frameAttributes);

                // A GLSLMaterialNode is dumped as a ShaderMaterial whose links begin with its
                // vertex shader.
                Assert.Contains(" ShaderMaterial ", Line(tree, program));
                Assert.StartsWith(vertex.Handle.ID + " ", Field(Line(tree, program), "links"));
                // The program's log names its vertex shader by id.
                Assert.Contains(" vertex shader " + vertex.Handle.ID + " ", program.LastLog);
                // The dumped text length matches the source set in build.
                Assert.Contains("textLength=" + vertex.Source.Length, Line(tree, vertex));
                // Each uniform is dumped as uniform:name:type code:1=[values]; the texture uniform
                // holds the texture's id followed by 0.
                Assert.Contains(" uniform:scale:0x1406:1=[2.5]", Line(tree, program));
                Assert.Contains(" uniform:offset:0x8B51:1=[1 2 3]", Line(tree, program));
                Assert.Contains(" uniform:map:0x8B5E:1=[" + texture.Handle.ID + " 0]", Line(tree, program));
                // The effect has one child per pass, including the pass that has no shader.
                Assert.Equal(2, Field(Line(tree, effect), "children").Split(' ').Length);
                // The pass's only child is the program set as its shader.
                Assert.Equal(program.Handle.ID.ToString(), Field(Line(tree, pass), "children"));
                // The default shader material carries a materialDiffuse uniform of 1 0 0 1,
                // although no colour was set on it.
                Assert.Contains(" uniform:materialDiffuse:0x8B52:1=[1 0 0 1]", Line(tree, standard));
                // The generated vertex shader has no variable, so it is found by its DefaultVS
                // name and read back from the scene by the id that starts its line.
                string standardShader = tree.Values.Single(l => l.Contains(" name=\"DefaultVS\""));
                string source = ((DynamicShaderNode)app.Scene.FindNodeByNodeId(new Handle(uint.Parse(standardShader.Split(' ')[0])))).Source;
                Assert.Contains("#define numberOfLights 1", source);
                Assert.Contains("gl_Position", source);
                // Its dumped length matches the generated source.
                Assert.Contains("textLength=" + source.Length, standardShader);
            });
        }

        [Fact]
        public void IntersectionsPicksAndBoundsComeFromTheScene()
        {
            TransformNode frame = null, hiddenFrame = null, eye = null;
            ShapeNode shape = null, face = null;
            CameraNode camera = null;
            GroupNode world = null;
            ViewportNode viewport = null;
            Run(app =>
            {
                world = app.Child(app.Scene.Root, new GroupNode("World"));
                frame = app.Child(world, new TransformNode("Frame"));
                frame.Transform = new Transform(new Vector3(5, 0, 0));
                shape = app.Property(frame, new ShapeNode("Shape"));
                shape.Geometry.Value = RenderTestApp.Ref(app.Add(new BoxNode("Box", new Vector3(2, 2, 2))));
                // A triangle across the X axis at x = 10, as an indexed face set.
                face = app.Property(world, new ShapeNode("Face"));
                CoordinatesNode corners = app.Add(new CoordinatesNode("Corners"));
                corners.Points.AddRange(new[] { new Vector3(10, -1, -1), new Vector3(10, 1, -1), new Vector3(10, 0, 2) });
                IndexedFaceSetNode triangle = app.Add(new IndexedFaceSetNode("Triangle"));
                triangle.Coordinates.Value = RenderTestApp.Ref(corners);
                triangle.CoordinateIndexes.AddRange(new[] { 0, 1, 2 });
                face.Geometry.Value = RenderTestApp.Ref(triangle);
                hiddenFrame = app.Child(app.Scene.Root, new TransformNode("Hidden"));
                hiddenFrame.Transform = new Transform(new Vector3(20, 0, 0));
                app.Property(hiddenFrame, new ShapeNode("HiddenShape")).Geometry.Value = RenderTestApp.Ref(app.Add(new SphereNode("Sphere")));
                // The visibility node hides this frame.
                app.Property(hiddenFrame, new VisibilityNode("Visibility", false));
                // The hidden frame now has two parents, Root and World.
                world.AddChild(hiddenFrame);
                eye = app.Child(app.Scene.Root, new TransformNode("Eye"));
                eye.Transform = new Transform(new Vector3(5, 0, 10));
                camera = app.Property(eye, new CameraNode("Camera"));
                viewport = app.Child(app.Scene.Root, new ViewportNode("Viewport"));
                viewport.Camera.Value = RenderTestApp.Ref(eye);
                // The viewport looks through the eye at the World branch only.
                viewport.Root.Value = RenderTestApp.Ref(world);
            },
            app =>
            {
                // Renders a frame so that the services below see the built scene.
                Renderer();
                // Along the X axis from 0 to 30, the box, centred at 5 with half-size 1, is hit at
                // x 4 and x 6, and the triangle at x 10. The hidden sphere at 20 adds nothing,
                // which leaves three hits, nearest first.
                HitCollection hits = IntersectService.Instance.LineSegmentIntersect(app.Scene, new LineSegment3(new Vector3(0, 0, 0), new Vector3(30, 0, 0)), null, false);
                Assert.Equal(3, hits.Count);
                Assert.Equal(new Node[] { app.Scene.Root, world, frame, shape }, hits[0].NodePath);
                // In frame coordinates the hit is at 4 - 5 = -1.
                Assert.Equal(new Vector3(-1, 0, 0), hits[0].LocalIntersectPoint);
                Assert.Equal(new Vector3(4, 0, 0), hits[0].WorldIntersectPoint);
                // The normal points along -X, back toward the segment's start.
                Assert.Equal(new Vector3(-1, 0, 0), hits[0].WorldIntersectNormal);
                Assert.Equal(new Vector3(6, 0, 0), hits[1].WorldIntersectPoint);
                Assert.Equal(new Node[] { app.Scene.Root, world, face }, hits[2].NodePath);
                Assert.Equal(new Vector3(10, 0, 0), hits[2].WorldIntersectPoint);

                HitCollection picked = IntersectService.Instance.Pick(app.Scene, new Vector2(0, 0), camera, null, false);
                // From the eye at (5, 0, 10) looking down -Z, the pick meets the box's near face
                // at z 1.
                Assert.Equal(new Vector3(5, 0, 1), picked[0].WorldIntersectPoint);
                HitCollection pixel = IntersectService.Instance.Pick(app.Scene, 160, 100, new Rectangle(0, 0, 1, 1), camera, null, false);
                Assert.Equal(new Vector3(5, 0, 1), pixel[0].WorldIntersectPoint);
                // The pick at pixel 160, 100 hits the same point, while pixel 0, 0 hits nothing.
                Assert.Empty(IntersectService.Instance.Pick(app.Scene, 0, 0, new Rectangle(0, 0, 1, 1), camera, null, false));
                // The viewport's Camera holds the eye, yet its links give World first and then the
                // camera node hung on the eye.
                Assert.StartsWith(world.Handle.ID + " " + camera.Handle.ID + " ", Field(Renderer()[viewport.Handle.ID], "links"));
                HitCollection inViewport = IntersectService.Instance.Pick(160, 100, viewport);
                // Paths from a viewport start at its root, World, not at Scene.Root.
                Assert.Equal(new Node[] { world, frame, shape }, inViewport[0].NodePath);
                Assert.Equal(new Vector3(5, 0, 1), inViewport[0].WorldIntersectPoint);
                // A 20-pixel square around 160, 100 picks the shape once, and a square at the
                // corner picks nothing.
                Assert.Equal(new Node[] { world, frame, shape }, IntersectService.Instance.PickRect(150, 90, 170, 110, viewport).Single().NodePath);
                Assert.Empty(IntersectService.Instance.PickRect(0, 0, 10, 10, viewport));

                // The box's world bounds: centre 5 with half-size 1 gives x from 4 to 6, and y and
                // z from -1 to 1.
                Box bounds = RenderService.Instance.ComputeBoundingBox(new[] { new List<Node> { app.Scene.Root, world, frame } });
                Assert.Equal(new Vector3(4, -1, -1), new Vector3(bounds.MinX, bounds.MinY, bounds.MinZ));
                Assert.Equal(new Vector3(6, 1, 1), new Vector3(bounds.MaxX, bounds.MaxY, bounds.MaxZ));
                // The eye holds only a camera, so it has no bounding box.
                Assert.Null(RenderService.Instance.ComputeHierarchyBoundingBox(eye.Handle));
                // A hidden branch never reaches the renderer, under either of its parents.
                var unknown = Assert.Throws<InvalidOperationException>(() => RenderService.Instance.ComputeHierarchyBoundingBox(hiddenFrame.Handle));
                // The wrapped renderer exception shows that the renderer does not know the hidden
                // frame's id.
                Assert.IsType<InvalidNodeIDSceneGraphNativeRendererException>(unknown.InnerException);
            });
        }

        [Fact]
        public void ResourcesLoadByTypeNameAndReachTheRenderer()
        {
            TextureNode texture = null;
            MeshNode mesh = null;
            VertexShaderNode shader = null;
            // The scene searches these namespaces for the short resource names below; the last one
            // holds TestImageResource.
            string[] usings = { "Jalnetia.Core", "Jalnetia.Core.Visuals", "Jalnetia.Tests.Core" };
            Run(app =>
            {
                app.Scene.UsingAddRange(usings);
                TransformNode frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                ShapeNode shape = app.Property(frame, new ShapeNode("Shape"));
                mesh = app.Add(new MeshNode("Mesh"));
                // Loads the mesh at once instead of in the background.
                mesh.SynchrounousLoad = true;
                mesh.Mesh = new TypeReference("OrbitCrossGeometry");
                shape.Geometry.Value = RenderTestApp.Ref(mesh);
                MaterialNode material = app.Add(new MaterialNode("Material"));
                shape.Material.Value = RenderTestApp.Ref(material);
                texture = app.Add(new TextureNode("Texture", new TypeReference("TestImage")));
                material.DiffuseTexture.Value = RenderTestApp.Ref(texture);
                GLSLMaterialNode program = app.Add(new GLSLMaterialNode("Program"));
                shader = app.Add(new VertexShaderNode("Vertex"));
                shader.Source.Value = new TypeReference("DefaultVertexShader");
                program.VertexShader.Value = RenderTestApp.Ref(shader);
                app.Property(frame, new ShapeNode("Programmed")).Material.Value = RenderTestApp.Ref(program);
            },
            app =>
            {
                ResourceService resources = ResourceService.Instance;
                // TestImage resolves to TestImageResource, so a name works with or without the
                // Resource suffix.
                Resource image = resources.CreateResource(new TypeReference("TestImage"), usings);
                Assert.IsType<TestImageResource>(image);
                // Asking again by the full name returns the same instance.
                Assert.Same(image, resources.CreateResource(new TypeReference("TestImageResource"), usings));
                Assert.IsType<AudioResource>(resources.CreateResource(new TypeReference("Audio"), usings));
                Assert.IsType<VideoResource>(resources.CreateResource(new TypeReference("Video"), usings));
                // An unknown name throws TypeNotFoundResourceServiceException.
                Assert.Throws<TypeNotFoundResourceServiceException>(() => resources.CreateResource(new TypeReference("Missing"), usings));

                // The texture loads in the background, as it does by default; the mesh loads at once.
                for (int i = 0; i < 100 && !texture.IsLoaded(); i++)
                    Thread.Sleep(50);
                // Dumped after waiting up to 5 s (100 waits of 50 ms) for the texture's background
                // load.
                var tree = Renderer();
                uint imageId = resources.GetResourceHandle(image).ID;
                // The texture's links start with the image resource's handle.
                Assert.StartsWith(imageId + " ", Field(Line(tree, texture), "links"));
                Assert.Contains(" ImageResource ", tree[imageId]);
                // 14 is the length of the stream TestImageResource was made from.
                Assert.Contains(" bytes=14", tree[imageId]);
                // The mesh's first link is its mesh resource.
                string meshResource = tree[uint.Parse(Field(Line(tree, mesh), "links").Split(' ')[0])];
                Assert.Contains(" MeshResource ", meshResource);
                string textResource = tree[uint.Parse(Field(Line(tree, shader), "links").Split(' ')[0])];
                Assert.Contains(" TextResource ", textResource);
                // The shader's text resource has the text length of a new
                // DefaultVertexShaderResource.
                Assert.Contains("textLength=" + new DefaultVertexShaderResource().Text.Length, textResource);
            });
        }

        [Fact]
        public void WindowsTakeTheirSizeAndInputFromTheRenderer()
        {
            Run(app => { }, app =>
            {
                WindowManagerService windows = WindowManagerService.Instance;
                var moved = new List<MouseEventArgs>();
                var pressed = new List<MouseEventArgs>();
                var keys = new List<KeyboardEventArgs>();
                windows.CursorMoveEvent += new EventHandler<MouseEventArgs>((s, e) => moved.Add(e));
                windows.LeftButtonDownEvent += new EventHandler<MouseEventArgs>((s, e) => pressed.Add(e));
                windows.KeyboardEvent += new EventHandler<KeyboardEventArgs>((s, e) => keys.Add(e));

                // Posted on the simulation thread, so that no post falls between the update's
                // reads and its clearing of the events.
                SimulationService.Instance.Invoke(new Action(() =>
                {
                    // Kind 0 with state 8 is expected back as a move with Shift held and no left
                    // button, and kind 1 with flank 1 and state 1 as a left button press.
                    JalnetiaOSGRenderer_PostMouseEvent(HostWindow, 0, 10, 20, 0, 8);
                    JalnetiaOSGRenderer_PostMouseEvent(HostWindow, 1, 11, 21, 1, 1);
                    JalnetiaOSGRenderer_PostKeyEvent(HostWindow, 'a', 2);
                }));
                // Polls for up to 5 s for the key event, the last of the three posts.
                for (int i = 0; i < 100 && keys.Count == 0; i++)
                    Thread.Sleep(50);
                Change(() => { }); // the step that raised the events has ended
                Assert.Single(moved);
                Assert.True(moved[0].ShiftButtonState && !moved[0].LeftMouseButtonState);
                // The cursor position comes from the move at 10, 20, not from the press at 11, 21.
                Assert.Equal(10, windows.CursorXPosition);
                Assert.Equal(20, windows.CursorYPosition);
                Assert.Single(pressed);
                Assert.True(pressed[0].LeftMouseButtonState);
                Assert.Equal('a', keys.Single().CharacterCode);
                // The key keeps its character and its repeat count of 2.
                Assert.Equal(2, keys.Single().RepeatCount);

                windows.MainWindow.SetSize(640, 480);
                // Resetting first leaves Arrow beneath the pushed Hand.
                windows.CursorShapeReset();
                windows.CursorShapePush(WindowManagerService.CursorShapes.Hand);
                string window = RendererLines().Single(l => l.StartsWith("window "));
                // The window line reports the host handle and the new size.
                Assert.Contains(" host=4711 size=640x480 fullsize=0 ", window);
                Assert.EndsWith(" cursor=Hand", window);
                // A pop brings back the shape beneath, in the renderer too.
                Assert.Equal(WindowManagerService.CursorShapes.Arrow, windows.CursorShapePop());
                // The dump is rendered again after the pop, so it shows the restored shape.
                Assert.EndsWith(" cursor=Arrow", RendererLines().Single(l => l.StartsWith("window ")));
                // Popping the base entry too leaves Arrow, not an empty stack.
                Assert.Equal(WindowManagerService.CursorShapes.Arrow, windows.CursorShapePop());
                // The renderer maps the main window's id back to the host handle passed in.
                Assert.Equal(HostWindow, RenderService.Instance.NativeRenderer.GetRenderWindowHandle(windows.MainWindow.WindowID));
            });
        }
    }
}
