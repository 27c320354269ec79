/*
 * Compiles scene documents into assemblies and checks the results. One test loads a compiled
 * sample into a runtime and checks its nodes, values and route. Others check that unresolved
 * types, unresolved paths, invalid identifiers, unsupported languages and C# errors come back as
 * CompileResult codes and output lines, or as a CompilerException when compiling from a file.
 * Further tests compile one document twice with a single Compiler, and check that interface
 * members, code, composite nodes and resources survive a write-and-read round trip. xUnit builds a
 * new instance for each test, so each test gets its own temporary directory, created in the
 * constructor and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Jalnetia.Core;
using Jalnetia.Core.Visuals;
using Jalnetia.Dom;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Dom
{
	[Collection("Runtime")]
	public class CompilerTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives each instance a unique folder name without hyphens.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "JalnetiaDomTests", Guid.NewGuid().ToString("N"));

		public CompilerTests()
		{
			Directory.CreateDirectory(m_dir);
		}

		public void Dispose()
		{
			// The recursive delete removes the written XML, resource and assembly files together
			// with the folder.
			Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// Reads the XML, writes the assembly as name.dll into the test folder, and passes that
		/// folder as the third argument; the resource tests write greeting.txt into the same
		/// folder.
		/// </summary>
		CompileResult Compile(string xml, string name)
		{
			return new Compiler().CompileFromDom(DomDocuments.Read(xml), Path.Combine(m_dir, name + ".dll"), m_dir);
		}

		[Fact]
		public void CompiledDocumentLoadsIntoTheRuntimeWithItsNodesValuesAndRoute()
		{
			string xmlFile = Path.Combine(m_dir, "Sample.xml");
			string assemblyFile = Path.Combine(m_dir, "Sample.dll");
			File.WriteAllText(xmlFile, DomDocuments.Sample);
			// CompileFromXmlFile writes the assembly directly and, unlike CompileFromDom, throws
			// on failure, as the error test shows.
			new Compiler().CompileFromXmlFile(xmlFile, assemblyFile);

			using (Runtime runtime = Runtime.Create())
			{
				runtime.Start();
				// The type name joins the head's Namespace element, 'Sample', with the application
				// name.
				runtime.ApplicationManager.LoadApplicationFrom(new Uri(assemblyFile), "Sample.SampleApplication");
				// The scene is read through the application's non-public InnerScene property.
				Scene scene = DomDocuments.SceneOf(runtime.ApplicationManager.Application);

				// Root children keep document order, and the Route element counts as a node among
				// them.
				Assert.Equal(new[] { "Camera", "Stage", "Target", "Route" }, scene.RootChildrenNodes.Select(n => n.Name));
				Assert.IsType<CameraNode>(scene.FindNodeById("camera"));
				Assert.Equal(new Vector3(1, 2, 3), ((TransformNode)scene.FindNodeByPath("Stage")).Transform.Translation);
				TextBlockNode source = (TextBlockNode)scene.FindNodeByPath("Stage/Source");
				TextBlockNode target = (TextBlockNode)scene.FindNodeById("target");
				Assert.False(target.Visible);
				// Target starts invisible; making Source visible raises its VisibilityChanged,
				// which the route carries to Target.Visible.
				source.Visible = true;
				Assert.True(target.Visible);
			}
		}

		[Fact]
		public void CompileErrorsComeBackInTheResultWithTheirLocations()
		{
			// The code block uses an undefined name, so the C# compiler reports CS0103, and the
			// output must hold a line carrying its "(line,column)" location.
			CompileResult result = Compile(DomDocuments.Head +
				"<Application name='Broken'><Interface/><Scene/><Code>public int Wrong() { return missing; }</Code></Application></Jalnetia>", "Broken");

			Assert.Equal(CompilerError.Undefined, result.ErrorCode);
			Assert.Contains(result.Output.Cast<string>(), line => System.Text.RegularExpressions.Regex.IsMatch(line, @"\(\d+,\d+\)\s*:\s*error CS0103"));
		}

		[Fact]
		public void DocumentsThatCannotCompileGiveTheirErrorCodes()
		{
			// {0} is the application name, also used as the assembly file name; {1} holds the
			// scene nodes; {2} holds elements after the scene, such as Code.
			string scene = "<Application name='{0}'><Interface/><Scene>{1}</Scene>{2}</Application></Jalnetia>";
			Func<string, string, string, CompileResult> compile =
				(name, nodes, code) => Compile(DomDocuments.Head + string.Format(scene, name, nodes, code), name);

			CompileResult unknownType = compile("UnknownType", "<Node type='Nothing'/>", "");
			Assert.Equal(CompilerError.UnresolvableTypes, unknownType.ErrorCode);
			Assert.Contains("Nothing", unknownType.Output[0]);
			CompileResult unknownPath = compile("UnknownPath", "<ReferenceValue target='#nowhere'/>", "");
			Assert.Equal(CompilerError.UnresolvablePaths, unknownPath.ErrorCode);
			Assert.Contains("#nowhere", unknownPath.Output[0]);
			// "class" is a C# keyword and cannot name the generated type.
			Assert.Equal(CompilerError.InvalidIdentifier, compile("class", "", "").ErrorCode);
			Assert.Equal(CompilerError.NotSupported, compile("Basic", "", "<Code language='vb'>Dim x</Code>").ErrorCode);

			string xmlFile = Path.Combine(m_dir, "Unknown.xml");
			File.WriteAllText(xmlFile, DomDocuments.Head + string.Format(scene, "Unknown", "<Node type='Nothing'/>", ""));
			// The same unresolved type, compiled from a file, comes back as an exception carrying
			// the error code instead of a result.
			CompilerException e = Assert.Throws<CompilerException>(() => new Compiler().CompileFromXmlFile(xmlFile, Path.Combine(m_dir, "Unknown.dll")));
			Assert.Equal(CompilerError.UnresolvableTypes, e.ErrorCode);
		}

		[Fact]
		public void OneCompilerCompilesADocumentWithAResourceTwice()
		{
			File.WriteAllText(Path.Combine(m_dir, "greeting.txt"), "Hello");
			string xml = DomDocuments.Head + "<TextResource name='Greeting' file='greeting.txt'/><Application name='Twice'><Interface/><Scene/></Application></Jalnetia>";
			Compiler compiler = new Compiler();

			// The same Compiler, given a document with a resource, must succeed again on a second
			// run into a different output file.
			Assert.Equal(CompilerError.NoError, compiler.CompileFromDom(DomDocuments.Read(xml), Path.Combine(m_dir, "First.dll"), m_dir).ErrorCode);
			Assert.Equal(CompilerError.NoError, compiler.CompileFromDom(DomDocuments.Read(xml), Path.Combine(m_dir, "Second.dll"), m_dir).ErrorCode);
		}

		[Fact]
		public void InterfaceMembersCodeCompositeNodesAndResourcesOfAWrittenDocumentCompileIntoTheApplication()
		{
			File.WriteAllText(Path.Combine(m_dir, "greeting.txt"), "Hello");
			Document doc = DomDocuments.Read(DomDocuments.Head +
				"<TextResource name='Greeting' file='greeting.txt'/>\n" +
				"<CompositeNode name='SpinnerNode'><Meta><Icon/></Meta><Interface/><Scene><Group name='Inner'/></Scene><Code>public int Turns = 2;</Code></CompositeNode>\n" +
				"<Application name='Counter'><Interface>\n" +
				"<Property name='Count' type='System.Int32' value='3'/><Property name='Speed' type='System.Double'/><Property name='Label' type='System.String'/>\n" +
				"<Method name='Twice' type='System.Int32' parameters='System.Int32 extra'><Code>return Count * 2 + extra</Code></Method>\n" +
				"<Event name='Changed'/>\n" +
				"</Interface><Scene><Node type='SpinnerNode' name='Spinner'/></Scene>\n" +
				"<Code>public Jalnetia.Core.Scene Scene { get { return InnerScene; } }</Code></Application></Jalnetia>");
			// The parsed document is written back to XML and read again before compiling, so
			// everything checked below must also survive the writer.
			MemoryStream written = new MemoryStream();
			Jalnetia.Dom.Xml.DomXmlWriter.Write(written, doc);
			string assemblyFile = Path.Combine(m_dir, "Counter.dll");

			CompileResult result = new Compiler().CompileFromDom(DomDocuments.Read(System.Text.Encoding.UTF8.GetString(written.ToArray())), assemblyFile, m_dir);

			Assert.Equal(CompilerError.NoError, result.ErrorCode);
			using (Runtime runtime = Runtime.Create())
			{
				runtime.Start();
				runtime.ApplicationManager.LoadApplicationFrom(new Uri(assemblyFile), "Sample.Counter");
				Application counter = runtime.ApplicationManager.Application;
				Type type = counter.GetType();
				Assert.Equal(3, type.GetProperty("Count").GetValue(counter));
				// Count declares the value 3, while Speed and Label declare none and read as their
				// type defaults, 0.0 and null.
				Assert.Equal(0.0, type.GetProperty("Speed").GetValue(counter));
				Assert.Null(type.GetProperty("Label").GetValue(counter));
				// Twice(1) evaluates Count * 2 + extra, which is 3 * 2 + 1 = 7.
				Assert.Equal(7, type.GetMethod("Twice").Invoke(counter, new object[] { 1 }));
				Assert.NotNull(type.GetEvent("Changed"));
				// The Interface section also yields an interface named "I" plus the application
				// name, in the same namespace.
				Assert.NotNull(type.GetInterface("Sample.ICounter"));
				Scene scene = (Scene)type.GetProperty("Scene").GetValue(counter);
				CompositeNode spinner = (CompositeNode)scene.FindNodeByPath("Spinner");
				// The composite's inner scene group becomes its InnerNode, and its Code block adds
				// the Turns field holding 2.
				Assert.Equal("Inner", Assert.IsType<GroupNode>(spinner.InnerNode).Name);
				Assert.Equal(2, spinner.GetType().GetField("Turns").GetValue(spinner));
				// The resource named Greeting compiles to the type Sample.GreetingResource, whose
				// Text is the content of greeting.txt.
				Assert.Equal("Hello", ((TextResource)Activator.CreateInstance(type.Assembly.GetType("Sample.GreetingResource"))).Text);
			}
		}
	}
}
