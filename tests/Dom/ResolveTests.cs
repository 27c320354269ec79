/*
 * Checks name resolution on read documents: node paths and ids resolved to node instances,
 * relative path generation, node types and properties matched against core node classes and the
 * document's own definitions, the writer's choice of a shorter relative path, and world matrices
 * built along a node path. Resolution replaces references in place, so later finds and target
 * lookups in a test see the resolved instances. Unresolved names are counted and listed in the
 * result objects instead of stopping the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalnetia.Core;
using Jalnetia.Core.Reflection;
using Jalnetia.Core.Visuals;
using Jalnetia.Dom;
using Jalnetia.Dom.Xml;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Dom
{
	public class ResolveTests
	{
		[Fact]
		public void NodePathsResolveToTheirNodesAndUnknownPathsAreReported()
		{
			SceneGraphInstance sg = DomDocuments.SceneOf(DomDocuments.Read(DomDocuments.Sample));
			NodeInstance source = sg.GetNodeInstanceById("source");
			// In the sample, Nodes lists Camera, Stage, Source, Target and Route in document
			// order, children included, so index 4 is the route.
			NodeInstance route = sg.Nodes[4];

			NodePathResolverResult result = NodePathResolver.ResolveAndReplacePathsToNodeInstance(sg);

			// The route's source and target are the only two paths, and both resolve.
			Assert.Equal(new[] { 2, 0 }, new[] { result.ResolvedPathsCount, result.UnresolvedPathsCount });
			Assert.Same(source, ((ReferenceInstance)route.GetSimpleValue("SourceNode")).TargetInstance);
			Assert.Same(sg.GetNodeInstanceById("target"), ((ReferenceInstance)route.GetSimpleValue("TargetNode")).TargetInstance);
			Assert.Same(source, sg.FindNodeByPath("/Stage/Source"));
			// Source has exactly one absolute path, and it renders back as "/Stage/Source".
			Assert.Equal("/Stage/Source", NodePathResolver.PathStringFromNodeInstancePath(sg.FindAllAbolutePathsToNode(source).Single()));

			route.AddSimpleValue("Extra", new ReferenceInstance("/Stage/Nobody"));
			result = NodePathResolver.ResolveAndReplacePathsToNodeInstance(sg);
			// On the second run only the newly added path is reported as unresolved; the ones
			// already replaced are not reported again.
			Assert.Equal(new[] { "/Stage/Nobody" }, result.UnresolvedPaths.Cast<string>());
			Assert.Throws<NodeNotFoundNodePathException>(() => sg.FindNodeByPath("/Stage/Nobody"));
		}

		[Fact]
		public void APathAboveTheRootIsReportedOnceAsUnresolved()
		{
			// From a reference inside A, "../.." climbs above the root, while "/A/X" resolves
			// normally.
			Document doc = DomDocuments.ReadScene("<Group name='A'><Group name='X'/><ReferenceValue type='scene' target='../..'/></Group><Group name='B'><ReferenceValue type='scene' target='/A/X'/></Group>");

			// ResolveAndReplace on the whole document resolves types and paths together and
			// returns both results.
			NodePathResolverResult result = doc.ResolveAndReplace(Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths).NodePathResolveResult;

			Assert.Equal(1, result.ResolvedPathsCount);
			Assert.Equal(new[] { "../.." }, result.UnresolvedPaths.Cast<string>());
		}

		[Fact]
		public void ARelativePathGoesAroundTheSourceAndNoneLeadsOnlyBelowIt()
		{
			SceneGraphInstance sg = DomDocuments.SceneOf(DomDocuments.ReadScene("<Group name='A'><Group name='B'/><Group name='D'/></Group><Group name='C'><ReferenceValue type='scene' target='/A/B'/></Group>"));
			NodePathResolver.ResolveAndReplacePathsToNodeInstance(sg);
			NodeInstance a = sg.FindNodeByPath("/A");

			// B is also reachable through C's reference, so the path from A climbs to the root and
			// comes down through C rather than pointing straight below A.
			Assert.Equal("..Root/C/B", NodePathGenerator.ComputeRelativePath(sg, a, sg.FindNodeByPath("/A/B")).ToString());
			// D is reachable only below A, and no such path is generated, so the call throws.
			Assert.Throws<NodePathException>(() => NodePathGenerator.ComputeRelativePath(sg, a, sg.FindNodeByPath("/A/D")));
		}

		[Fact]
		public void NodeTypesAndPropertiesResolveAgainstCoreNodesAndUnknownTypesAreReported()
		{
			Document doc = DomDocuments.ReadScene("<Node type='TextBlock' name='Text'/><Camera/><Group/><Node type='Nothing'/>");
			SceneGraphInstance sg = DomDocuments.SceneOf(doc);

			TypeResolveResults results = TypeResolver.ResolveAndReplaceTypes(doc, sg, Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);

			// TextBlock, Camera and Group resolve; "Nothing" is the one name left unresolved.
			Assert.Equal(3, results.ResolvedTypesCount);
			Assert.Equal(new[] { "Nothing" }, results.UnresolvedTypes.Cast<string>());
			Assert.Equal(new[] { typeof(TextBlockNode), typeof(CameraNode), typeof(GroupNode) }, sg.Nodes.Take(3).Select(n => n.TypeType));
			// A type name that matches the document's own application resolves to that definition
			// rather than to a class.
			Assert.True(new TypeResolver(doc).TryResolveType("A", out object definition));
			Assert.Same(doc.TypeDefinitions[0], definition);

			Assert.True(NodeReflection.TryGetNodeInstanceNodeType(sg.Nodes[0], out INodeType text));
			INodePropertyInfo visible = text.GetProperty("Visible");
			Assert.Equal(NodePropertyType.PropertySimple, visible.PropertyType);
			// The text node declared no Visible property, yet after resolution it reads true.
			Assert.Equal(true, sg.Nodes[0].GetSimpleValue("Visible"));
			Assert.Throws<PropertyNotFoundNodeException>(() => text.GetProperty("Bogus"));
			Assert.Equal(NodePropertyType.PropertyListReference,
				NodeReflection.GetNodeInstanceNodeType(doc, sg.Nodes[2], null, null).GetProperty("Children").PropertyType);
			Assert.False(NodeReflection.TryGetNodeInstanceNodeType(sg.Nodes[3], out INodeType none));
			// For the unresolved node, the Try form returns false, and the plain form throws even
			// when it is given references and search paths.
			Assert.Throws<InvalidOperationException>(() => NodeReflection.GetNodeInstanceNodeType(doc, sg.Nodes[3], Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths));
		}

		[Fact]
		public void WriterReferencesASharedNodeByItsShorterPathAndTheReaderResolvesItBack()
		{
			Document doc = DomDocuments.ReadScene("<Group name='A'><Group name='B'><Group name='X'/><Group name='Y'><ReferenceValue type='scene' target='/A/B/X'/></Group></Group></Group>");
			// Resolving first turns Y's absolute target into the X instance, which the writer then
			// expresses as a relative path.
			doc.ResolveAndReplace(Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);
			MemoryStream stream = new MemoryStream();
			DomXmlWriter.Write(stream, doc);
			string written = Encoding.UTF8.GetString(stream.ToArray());

			Assert.Contains("target=\"..B/X\"", written);
			Document again = DomDocuments.Read(written);
			ResolveAndReplaceResults results = again.ResolveAndReplace(Compiler.DefaultAssemblyReferences, Compiler.DefaultAssemblySearchPaths);
			Assert.Equal(1, results.NodePathResolveResult.ResolvedPathsCount);
			SceneGraphInstance sg = DomDocuments.SceneOf(again);
			// Nodes read back as A, B, X, Y, so Y's Children target must be the same X instance at
			// index 2.
			Assert.True(sg.Nodes[3].TryGetTargetInstanceOfProperty("Children", out NodeInstance shared));
			Assert.Same(sg.Nodes[2], shared);
		}

		[Fact]
		public void WorldMatrixMultipliesTheLocalTransformsAlongThePath()
		{
			Document doc = DomDocuments.ReadScene(
				"<Transform name='Move'><Property name='Transform'><TransformValue><Translation x='1' y='0' z='0'/></TransformValue></Property>" +
				"<Transform name='Grow'><Property name='Transform'><TransformValue><Scale x='2' y='2' z='2'/></TransformValue></Property>" +
				"<Group name='Leaf'/></Transform></Transform>");
			SceneGraphInstance sg = DomDocuments.SceneOf(doc);
			NodeInstance leaf = sg.Nodes[2];

			// Leaf lies below Move (translate by 1 on x) and Grow (scale by 2), and has exactly
			// one absolute path.
			Matrix4 world = Transformations.ComputeWorldMatrix(doc, sg, sg.FindAllAbolutePathsToNode(leaf).Single());

			Matrix4 move = new Transform(new Vector3(1, 0, 0), new Rotation(), new Vector3(1, 1, 1), new Rotation(), false).ToMatrix4();
			Matrix4 grow = new Transform(new Vector3(), new Rotation(), new Vector3(2, 2, 2), new Rotation(), false).ToMatrix4();
			// The world matrix is the parent's local matrix times the child's, outermost first:
			// move * grow.
			Assert.Equal(move * grow, world);
			// Leaf is a plain group without a Transform property, so it has no local matrix.
			Assert.False(Transformations.TryGetLocalMatrix(doc, leaf, out Matrix4 none));
		}
	}
}
