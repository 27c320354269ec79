using System.IO;
using System.Reflection;
using System.Text;
using Jalnetia.Dom;
using Jalnetia.Dom.Xml;

namespace Jalnetia.Tests.Dom
{
	/// <summary>
	/// Small scene documents and the reader call the tests share.
	/// </summary>
	static class DomDocuments
	{
		public const string Head =
			"<Jalnetia xmlns='http://www.vendor.example/schemas/Jalnetia/0.1/daliml.xsd'>\n" +
			"<Head><Title>Sample</Title><Using namespace='Jalnetia.Core'/><Using namespace='Jalnetia.Core.Visuals'/><Namespace name='Sample'/></Head>\n";

		/// <summary>
		/// An application whose scene holds a camera, a transform with a child, a second text block
		/// and a route from the child's VisibilityChanged to the text block's Visible.
		/// </summary>
		public const string Sample = Head +
			"<Application name='SampleApplication'><Interface/>\n" +
			"<Scene>\n" +
			"<Camera name='Camera' id='camera'/>\n" +
			"<Transform name='Stage'>\n" +
			"<Meta><Custom name='author'>tests</Custom></Meta>\n" +
			"<Property name='Transform'><TransformValue><Translation x='1' y='2' z='3'/></TransformValue></Property>\n" +
			"<Node type='TextBlock' name='Source' id='source'/>\n" +
			"</Transform>\n" +
			"<Node type='TextBlock' name='Target' id='target'><Property name='Visible'><BoolValue>false</BoolValue></Property></Node>\n" +
			"<Route name='Route' source='#source.VisibilityChanged' target='#target.Visible'/>\n" +
			"</Scene></Application></Jalnetia>";

		public static Document Read(string xml)
		{
			return DomXmlReader.Read(new MemoryStream(Encoding.UTF8.GetBytes(xml)),
				Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);
		}

		public static SceneGraphInstance SceneOf(Document doc)
		{
			return ((TypeWithInnerSceneDefinition)doc.TypeDefinitions[0]).SceneGraph;
		}

		/// <summary>The scene of a loaded application.</summary>
		public static Jalnetia.Core.Scene SceneOf(Jalnetia.Core.Application application)
		{
			return (Jalnetia.Core.Scene)typeof(Jalnetia.Core.Application).GetProperty("InnerScene", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(application);
		}

		/// <summary>Reads an application whose scene holds the given nodes.</summary>
		public static Document ReadScene(string nodes)
		{
			return Read(Head + "<Application name='A'><Interface/><Scene>" + nodes + "</Scene></Application></Jalnetia>");
		}
	}
}
