/*
 * Checks that the XML reader builds a document from scene markup, that the writer's output reads
 * back as the same document, and that bad markup is reported with its line. AssertSample holds
 * each check on the sample document so it can run on both the read text and the read-back written
 * text. Write serialises a document into a memory stream and decodes it as UTF-8. The round-trip
 * tests also compare a second write with the first, so the written form must not change across
 * read and write cycles.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Jalnetia.Core.Visuals;
using Jalnetia.Dom;
using Jalnetia.Dom.Xml;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Dom
{
	public class DomXmlTests
	{
		/// <summary>
		/// What the sample document holds, read from its text or from what the writer made of it.
		/// </summary>
		static void AssertSample(Document doc)
		{
			Assert.Equal("Sample", doc.Title);
			Assert.Equal("Sample", doc.Namespace);
			Assert.Equal(new[] { "Jalnetia.Core", "Jalnetia.Core.Visuals" }, doc.UsingList);
			ApplicationDefinition app = Assert.IsType<ApplicationDefinition>(Assert.Single(doc.TypeDefinitions));
			Assert.Equal("SampleApplication", app.Name);
			SceneGraphInstance sg = app.SceneGraph;
			// Nodes lists every node in document order, nested ones included; RootChildren has
			// only the scene's direct children, so the nested Source is left out.
			Assert.Equal(new[] { "Camera", "Stage", "Source", "Target", "Route" }, sg.Nodes.Select(n => n.Name));
			Assert.Equal(new[] { "Camera", "Stage", "Target", "Route" }, sg.RootChildren.Select(n => n.Name));

			Assert.Equal("Jalnetia.Core.Visuals.CameraNode", sg.GetNodeInstanceById("camera").Type);
			NodeInstance stage = sg.Nodes[1];
			Assert.Equal("Jalnetia.Core.TransformNode", stage.Type);
			Assert.Equal(new Vector3(1, 2, 3), ((Transform)stage.GetSimpleValue("Transform")).Translation);
			// The nested Source becomes the target of the Stage's Children property.
			Assert.True(stage.TryGetTargetInstanceOfProperty("Children", out NodeInstance child));
			Assert.Same(sg.GetNodeInstanceById("source"), child);
			CustomMeta meta = Assert.Single(stage.Meta.CustomMeta);
			Assert.Equal(new[] { "author", "tests" }, new[] { meta.Name, meta.Data });
			Assert.Equal(false, sg.GetNodeInstanceById("target").GetSimpleValue("Visible"));

			NodeInstance route = sg.Nodes[4];
			Assert.Equal("RouteNode", route.Type);
			// The route's source text '#source.VisibilityChanged' is split into a reference to
			// '#source' and the event name.
			Assert.Equal("#source", ((ReferenceInstance)route.GetSimpleValue("SourceNode")).Target);
			Assert.Equal("VisibilityChanged", route.GetSimpleValue("SourceEvent"));
			Assert.Equal("#target", ((ReferenceInstance)route.GetSimpleValue("TargetNode")).Target);
			Assert.Equal("Visible", route.GetSimpleValue("Target"));
		}

		static string Write(Document doc)
		{
			MemoryStream stream = new MemoryStream();
			DomXmlWriter.Write(stream, doc);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		[Fact]
		public void ReadBuildsTheDocumentItsNodesValuesAndSourceLocations()
		{
			Document doc = DomDocuments.Read(DomDocuments.Sample);

			AssertSample(doc);
			SceneGraphInstance sg = DomDocuments.SceneOf(doc);
			Assert.IsType<RouteNodeInstance>(sg.Nodes[4]);
			Assert.Equal(5, sg.GetNodeInstanceById("camera").SourceData.BlockStart.Line);
			Assert.Equal(11, sg.GetNodeInstanceById("target").SourceData.BlockStart.Line);
		}

		[Fact]
		public void MalformedInputGivesXmlReadExceptionWithTheLocation()
		{
			string invalid = DomDocuments.Head + "<Application name='A'><Interface/>\n<Scene><Box><Bogus/></Box></Scene></Application></Jalnetia>";
			XmlReadException e = Assert.Throws<XmlReadException>(() => DomDocuments.Read(invalid));
			Assert.Equal(4, Assert.IsType<XmlSchemaValidationException>(e.InnerException).LineNumber);
			// The outer message includes the inner one, so the reported text carries the parser's
			// own explanation.
			Assert.Contains(e.InnerException.Message, e.Message);

			string broken = DomDocuments.Head + "<Application name='A'><Interface/>\n\n<Scene></Application></Jalnetia>";
			// Assigning the thrown XmlReadException to DomException relies on it deriving from
			// DomException.
			DomException d = Assert.Throws<XmlReadException>(() => DomDocuments.Read(broken));
			Assert.Equal(5, Assert.IsType<XmlException>(d.InnerException).LineNumber);
			Assert.Contains(d.InnerException.Message, d.Message);
		}

		[Fact]
		public void WrittenDocumentReadsBackTheSame()
		{
			string written = Write(DomDocuments.Read(DomDocuments.Sample));
			Document again = DomDocuments.Read(written);

			AssertSample(again);
			// The writer quotes attributes with double quotes, although the input used single
			// quotes.
			Assert.Contains("<Transform name=\"Stage\">", written);
			Assert.Contains("<Camera name=\"Camera\" id=\"camera\"", written);
			Assert.Equal(written, Write(again));
		}

		[Fact]
		public void EveryValueKindTheWriterWritesReadsBackAsItWas()
		{
			Document doc = DomDocuments.Read(DomDocuments.Sample);
			NodeInstance target = DomDocuments.SceneOf(doc).GetNodeInstanceById("target");
			object[] values =
			{
				"text", 1.5f, 2.5, new Vector2(1, 2), new Vector4(1, 2, 3, 4), new Rotation(new Vector3(0, 1, 0), 0.5),
				new Matrix2(new double[,] { { 1, 2 }, { 3, 4 } }), new Matrix3(new double[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 8, 9 } }), Matrix4.Identity,
				new Quaternion(1, 0, 0, 0), new Transform(new Vector3(1, 0, 0), new Rotation(new Vector3(0, 0, 1), 1), new Vector3(2, 2, 2), new Rotation(new Vector3(0, 1, 0), 1), true),
				new ColorRGB(0.5f, 0.25f, 1), new ColorRGBA(0.5f, 0.25f, 1, 0.75f), new Uniform("tint", GLSLType.Float, 0.5f),
				new Rectangle(1, 2, 3, 4), new TypeReference("Jalnetia.Core.GroupNode"),
			};
			for (int i = 0; i < values.Length; i++)
			{
				// The sixteen values go into properties Value0 to Value15 of the target node, one
				// for each kind checked below.
				target.SetSimpleValue("Value" + i, values[i]);
			}

			string written = Write(doc);
			Document again = DomDocuments.Read(written);

			// An equal second write shows each value read back into the same form the writer gave
			// it.
			Assert.Equal(written, Write(again));
			foreach (string kind in new[] { "String", "Float", "Double", "Vector2", "Vector4", "Rotation", "Matrix2", "Matrix3", "Matrix4",
				"Quaternion", "Transform", "ColorRGB", "ColorRGBA", "Uniform", "Rectangle", "TypeReference" })
			{
				// Each kind is written as an element named after it, such as "<FloatValue".
				Assert.Contains("<" + kind + "Value", written);
			}
		}
	}
}
