/*
 * Checks the DOM reader and writer on small documents, without a runtime. It covers values of any
 * type carried by generic Value elements through a write-and-read round trip, and input the reader
 * must reject. It also covers reference and uniform values, meta data, top-level node definitions,
 * orphans, and the reference kinds implied by a visual child. Nodes come from the DomDocuments
 * helpers and are taken from the first scene graph.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalnetia.Core.Visuals;
using Jalnetia.Dom;
using Jalnetia.Dom.Xml;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Dom
{
	public class DomRulesTests
	{
		/// <summary>
		/// Wraps one node in a minimal application and returns the first node of its scene, so
		/// tests can check either what was read or that reading throws.
		/// </summary>
		static NodeInstance ReadNode(string node)
		{
			return DomDocuments.SceneOf(DomDocuments.ReadScene(node)).Nodes[0];
		}

		[Fact]
		public void ValuesOfOtherTypesGoThroughValueElementsByTheirTypeAndUnparsableOnesAreReadErrors()
		{
			Document doc = DomDocuments.ReadScene("<Node type='Shape'>" +
				"<Property name='Cull'><Value type='CullMode'>CULL_BACK</Value></Property>" +
				"<Property name='Count'><Value type='int'>4</Value></Property></Node>");
			// Corner is set in code rather than read from XML, so the round trip must also carry a
			// value the reader never saw.
			DomDocuments.SceneOf(doc).Nodes[0].SetSimpleValue("Corner", new Vector4F(1, 2, 3, 4));
			MemoryStream written = new MemoryStream();
			DomXmlWriter.Write(written, doc);

			NodeInstance node = DomDocuments.SceneOf(DomDocuments.Read(Encoding.UTF8.GetString(written.ToArray()))).Nodes[0];
			// The enum member name is read back as the CullMode value and "int" as the Int32 4.
			Assert.Equal(CullMode.CULL_BACK, node.GetSimpleValue("Cull"));
			Assert.Equal(4, node.GetSimpleValue("Count"));
			Assert.Equal(new Vector4F(1, 2, 3, 4), node.GetSimpleValue("Corner"));
			// Reading fails both for an unknown type name and for a known node type given as a
			// text value.
			Assert.Throws<XmlReadException>(() => ReadNode("<Node type='Shape'><Property name='P'><Value type='No.Such.Type'>x</Value></Property></Node>"));
			Assert.Throws<XmlReadException>(() => ReadNode("<Node type='Shape'><Property name='P'><Value type='CameraNode'>x</Value></Property></Node>"));
		}

		[Fact]
		public void ReaderRejectsAmbiguousOrRepeatedValuesInvalidNamesAndForeignDocuments()
		{
			// A reference that has both a target and a nested node is ambiguous and is refused.
			Assert.Throws<XmlReadException>(() => ReadNode("<Group><ReferenceValue target='#a'><Group/></ReferenceValue></Group>"));
			// A repeated property name fails with InvalidOperationException rather than a read
			// error.
			Assert.Throws<InvalidOperationException>(() => ReadNode("<Group><Property name='P'><Int32Value>1</Int32Value></Property><Property name='P'><Int32Value>2</Int32Value></Property></Group>"));
			// A namespace starting with a digit, a type name with a hyphen, and a foreign schema
			// namespace are each refused.
			Assert.Throws<InvalidNamespaceDomException>(() => DomDocuments.Read(DomDocuments.Head.Replace("name='Sample'", "name='1st'") + "</Jalnetia>"));
			Assert.Throws<InvalidTypenameDomException>(() => DomDocuments.Read(DomDocuments.Head + "<Application name='a-b'><Interface/><Scene/></Application></Jalnetia>"));
			Assert.Throws<XmlReadException>(() => DomDocuments.Read(DomDocuments.Head.Replace("www.vendor.example", "other.example") + "</Jalnetia>"));
			// The check runs on a task with a 5-second limit, so slow validation of this long
			// hyphenated name fails the test instead of hanging it; the name is invalid.
			System.Threading.Tasks.Task<bool> longName = System.Threading.Tasks.Task.Run(() => Document.IsValidNamespace("ApartmentLivingRoomWithFurniture-v2"));
			Assert.True(longName.Wait(5000));
			Assert.False(longName.Result);
		}

		[Fact]
		public void ValuesOfReferenceAndUniformTypeMetaTextNodeDefinitionsAndOrphansAreRead()
		{
			Document doc = DomDocuments.Read(DomDocuments.Head + "<Node name='Later'/><Application name='A'><Interface/><Scene>" +
				"<Group name='G'><Meta><Description>d</Description><Icon>i</Icon><Custom name='c'>v</Custom></Meta>" +
				"<Property name='R'><Value type='ReferenceValue' target='#x'/></Property>" +
				"<Property name='U'><Value type='UniformValue' name='u'><FloatValue>0.5</FloatValue></Value></Property></Group>" +
				"<Orphans><Group name='O'/></Orphans></Scene></Application></Jalnetia>");
			SceneGraphInstance sg = DomDocuments.SceneOf(doc);
			NodeInstance group = sg.Nodes[0];

			// The top-level Node named Later is not a type definition; only the application
			// counts.
			Assert.IsType<ApplicationDefinition>(Assert.Single(doc.TypeDefinitions));
			Assert.Equal("c", Assert.Single(group.Meta.CustomMeta).Name);
			ReferenceInstance reference = Assert.IsType<ReferenceInstance>(group.GetSimpleValue("R"));
			Assert.Equal("#x", reference.Target);
			// A reference read without a type attribute has an empty type list.
			Assert.Empty(reference.Type);
			Uniform uniform = Assert.IsType<Uniform>(group.GetSimpleValue("U"));
			// The uniform takes its name from the attribute and its GLSL type and value from the
			// nested FloatValue, giving Float and 0.5f.
			Assert.Equal(new object[] { "u", GLSLType.Float, 0.5f }, new[] { uniform.Name, uniform.GLSLType, uniform.Value });
			// Orphans are listed among the nodes but are not root children.
			Assert.Equal(new[] { "G", "O" }, sg.Nodes.Select(n => n.Name));
			Assert.Equal(new[] { "G" }, sg.RootChildren.Select(n => n.Name));

			Jalnetia.Timing.Timestamp before = sg.Timestamp;
			// Removing the group from the root children leaves none and replaces the Timestamp
			// with a new object.
			sg.SetAsRootChild(group, false);
			Assert.Empty(sg.RootChildren);
			Assert.NotSame(before, sg.Timestamp);
		}

		[Fact]
		public void AVisualReferenceIsAlsoASceneReferenceAndALink()
		{
			NodeInstance group = ReadNode("<Group><Group name='Child' reference='visual'/></Group>");

			ReferenceInstance child = Assert.IsType<ReferenceInstance>(group.Properties["Children"].Value[0]);
			// A visual reference expands to the kinds visual, scene and link, in that order.
			Assert.Equal(new[] { "visual", "scene", "link" }, child.Type.ToArray());
			Assert.Equal("Child", child.TargetInstance.Name);
		}
	}
}
