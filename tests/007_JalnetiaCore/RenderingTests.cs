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
        public static Action<RenderTestApp> Build;
        public static RenderTestApp Current;

        public RenderTestApp()
        {
            Current = this;
            Build(this);
        }

        public Scene Scene
        {
            get { return InnerScene; }
        }

        public T Add<T>(T node) where T : Node
        {
            AttachNode(node);
            return node;
        }

        public T Child<T>(GroupNode parent, T node) where T : Node
        {
            parent.AddChild(Add(node));
            return node;
        }

        /// <summary>Hangs node on owner as a property node (a shape, camera, light or state).</summary>
        public T Property<T>(Node owner, T node) where T : Node
        {
            owner.Properties.Add(new NodeReferenceValue(Add(node), new[] { ReferenceType.Visual, ReferenceType.Scene, ReferenceType.Property }));
            return node;
        }

        public static NodeReferenceValue Ref(Node node)
        {
            return new NodeReferenceValue(node, new[] { ReferenceType.Visual, ReferenceType.Scene });
        }
    }

    /// <summary>An image the resource service creates by type name: a tiny PPM file.</summary>
    public class TestImageResource : ImageResource
    {
        public TestImageResource()
            : base(new MemoryStream(new byte[] { 0x50, 0x36, 0x0A, 0x31, 0x20, 0x31, 0x0A, 0x32, 0x35, 0x35, 0x0A, 1, 2, 3 }), "test.ppm")
        {
        }
    }

    [Collection("Runtime")]
    public class RenderingTests
    {
        /// <summary>Starts a runtime with a RenderTestApp whose scene build fills, and runs test.</summary>
        static void Run(Action<RenderTestApp> build, Action<RenderTestApp> test)
        {
            RenderTestApp.Build = build;
            Runtime runtime = Runtime.Create();
            try
            {
                runtime.Start();
                runtime.ApplicationManager.LoadApplication(typeof(RenderTestApp));
                runtime.ApplicationManager.Start();
                test(RenderTestApp.Current);
            }
            finally
            {
                runtime.Dispose();
            }
        }

        /// <summary>Changes the scene on the simulation thread, where the program changes it.</summary>
        static void Change(Action change)
        {
            SimulationService.Instance.Invoke(change);
        }

        /// <summary>The renderer's graph after a synchronous frame, one line per node id.</summary>
        static Dictionary<uint, string> Renderer()
        {
            RenderService.Instance.RenderSynchrounously();
            string file = Path.GetTempFileName();
            try
            {
                RenderService.Instance.NativeRenderer.WriteTreeToFile(file);
                return File.ReadAllLines(file).Where(l => char.IsDigit(l[0])).ToDictionary(l => uint.Parse(l.Split(' ')[0]), l => l);
            }
            finally
            {
                File.Delete(file);
            }
        }

        static string Line(Dictionary<uint, string> tree, Node node)
        {
            Assert.True(tree.ContainsKey(node.Handle.ID), node.GetType().Name + " missing from the renderer");
            return tree[node.Handle.ID];
        }

        /// <summary>The bracketed list after "name=" in a renderer line.</summary>
        static string Field(string line, string name)
        {
            return Regex.Match(line, Regex.Escape(name) + @"=\[([^\]]*)\]").Groups[1].Value;
        }

        [Fact]
        public void SceneNodesAreCreatedChangedAndDeletedInTheRenderer()
        {
            TransformNode frame = null;
            ShapeNode shape = null;
            BoxNode box = null;
            SwitchNode sw = null;
            GroupNode second = null;
            LevelOfDetailNode lod = null;
            Run(app =>
            {
                frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                frame.Transform = new Transform(new Vector3(5, 0, 0));
                shape = app.Property(frame, new ShapeNode("Shape"));
                box = app.Add(new BoxNode("Box", new Vector3(2, 2, 2)));
                shape.Geometry.Value = RenderTestApp.Ref(box);
                sw = app.Child(app.Scene.Root, new SwitchNode("Switch"));
                app.Child(sw, new GroupNode("First"));
                second = app.Child(sw, new GroupNode("Second"));
                sw.Value = 1;
                lod = app.Child(app.Scene.Root, new LevelOfDetailNode("Lod"));
                lod.RangeList = new float[] { 0, 10, 100 };
                app.Child(app.Scene.Root, new AutoTransformNode("Auto")).AutoRotateMode = AutoRotateMode.RotateToCamera;
            },
            app =>
            {
                var tree = Renderer();
                Assert.Contains("Transform", Line(tree, frame));
                Assert.Equal("1 0 0 5 0 1 0 0 0 0 1 0 0 0 0 1", Field(Line(tree, frame), "matrix"));
                Assert.Equal(shape.Handle.ID.ToString(), Field(Line(tree, frame), "children"));
                Assert.StartsWith(box.Handle.ID + " ", Field(Line(tree, shape), "links"));
                Assert.Equal("2 2 2", Field(Line(tree, box), "size"));
                Assert.Contains(" Switch ", Line(tree, sw));
                Assert.StartsWith("1 ", Field(Line(tree, sw), "links"));
                Assert.Contains(second.Handle.ID.ToString(), Field(Line(tree, sw), "children"));
                Assert.Equal("0 10 100", Field(Line(tree, lod), "values"));
                Assert.Equal("0 2 0", Field(tree.Values.Single(l => l.Contains(" AutoTransform ")), "settings"));

                Change(() => frame.Transform = new Transform(new Vector3(0, 3, 0)));
                Assert.Equal("1 0 0 0 0 1 0 3 0 0 1 0 0 0 0 1", Field(Line(Renderer(), frame), "matrix"));

                Change(() => app.Scene.Root.Children.RemoveAt(0));
                tree = Renderer();
                Assert.False(tree.ContainsKey(frame.Handle.ID));
                Assert.False(tree.ContainsKey(shape.Handle.ID));
                Assert.False(tree.ContainsKey(box.Handle.ID));
                Assert.True(tree.ContainsKey(sw.Handle.ID));
            });
        }

        [Fact]
        public void VisualNodesReachTheRendererWithTheirSettings()
        {
            CameraNode camera = null;
            PointLightNode point = null;
            SpotLightNode spot = null;
            MaterialNode material = null;
            TextureNode texture = null;
            FogNode fog = null;
            DepthStateNode depth = null;
            LightModelNode lightModel = null;
            GLSLMaterialNode program = null;
            DynamicVertexShaderNode vertex = null;
            DefaultShaderMaterialNode standard = null;
            SkyboxNode sky = null;
            TransformNode frame = null;
            Run(app =>
            {
                frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                camera = app.Property(frame, new CameraNode("Camera", CameraProjectionType.Orthographic, 0.5f));
                point = app.Property(frame, new PointLightNode("Point"));
                point.DiffuseColor = new ColorRGB(1, 0.5f, 0.25f);
                spot = app.Property(frame, new SpotLightNode("Spot"));
                spot.CutOff = 0.25f;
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

                ShapeNode programmed = app.Property(frame, new ShapeNode("Programmed"));
                programmed.Geometry.Value = RenderTestApp.Ref(app.Add(new BoxNode("Box", new Vector3(1, 1, 1))));
                program = app.Add(new GLSLMaterialNode("Program"));
                vertex = app.Add(new DynamicVertexShaderNode());
                vertex.Source = "void main() { gl_Position = ftransform(); }";
                program.VertexShader.Value = RenderTestApp.Ref(vertex);
                program.SetUniformValue("scale", 2.5f);
                program.SetUniformValue("offset", new Vector3F(1, 2, 3));
                programmed.Material.Value = RenderTestApp.Ref(program);
            },
            app =>
            {
                // Its shader nodes join the scene when it starts, so it comes into a running scene.
                Change(() =>
                {
                    ShapeNode lit = app.Property(frame, new ShapeNode("Lit"));
                    lit.Geometry.Value = RenderTestApp.Ref(app.Add(new BoxNode("Box2", new Vector3(1, 1, 1))));
                    standard = app.Add(new DefaultShaderMaterialNode("Standard"));
                    lit.Material.Value = RenderTestApp.Ref(standard);
                });
                var tree = Renderer();
                Assert.StartsWith("1 2 0 0.5 0 0.00999", Field(Line(tree, camera), "settings"));
                Assert.StartsWith("0.05", Field(Line(tree, point), "settings"));
                Assert.Contains(" 1 0.5 0.25 ", Field(Line(tree, point), "settings"));
                Assert.Equal("0.25", Field(Line(tree, spot), "settings").Split(' ')[10]);
                Assert.Equal("0 1 0", string.Join(" ", Field(Line(tree, material), "settings").Split(' ').Skip(3).Take(3)));
                Assert.Equal("2", Field(Line(tree, material), "settings").Split(' ')[14]);
                Assert.Contains(" texture=" + texture.Handle.ID, Line(tree, material));
                Assert.Equal("3 1 1 0 1", string.Join(" ", Field(Line(tree, texture), "settings").Split(' ').Skip(10).Take(5)));
                Assert.StartsWith("2 0.5 0.5 0.5", Field(Line(tree, fog), "settings"));
                Assert.StartsWith("1 4", Field(Line(tree, depth), "settings"));
                Assert.Equal("0.25 0.25 0.25 0", Field(Line(tree, lightModel), "settings"));
                Assert.Equal("100 100 100", Field(Line(tree, sky), "size"));
                string frameAttributes = Field(Line(tree, frame), "attributes");
                Assert.Equal(3, frameAttributes.Split(' ').Length);
                Assert.Contains(fog.Handle.ID.ToString(), frameAttributes);

                Assert.Contains(" ShaderMaterial ", Line(tree, program));
                Assert.StartsWith(vertex.Handle.ID + " ", Field(Line(tree, program), "links"));
                Assert.Contains("textLength=" + vertex.Source.Length, Line(tree, vertex));
                Assert.Contains(" uniform:scale:0x1406:1=[2.5]", Line(tree, program));
                Assert.Contains(" uniform:offset:0x8B51:1=[1 2 3]", Line(tree, program));
                Assert.Contains(" uniform:materialDiffuse:0x8B52:1=[1 0 0 1]", Line(tree, standard));
                string standardShader = tree.Values.Single(l => l.Contains(" name=\"DefaultVS\""));
                string source = ((DynamicShaderNode)app.Scene.FindNodeByNodeId(new Handle(uint.Parse(standardShader.Split(' ')[0])))).Source;
                Assert.Contains("#define numberOfLights 1", source);
                Assert.Contains("gl_Position", source);
                Assert.Contains("textLength=" + source.Length, standardShader);
            });
        }
    }
}
