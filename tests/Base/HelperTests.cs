/*
 * Exercises the base helpers one at a time: the background job queue, priority events, type
 * resolution over assembly search paths, string splitting, the TypeReference converter, XML
 * building and reading, path joining and crash dumps. Job adapts any Action to IJob so the queue
 * can run test code. Resolver builds a TypeResolver that searches a missing directory before the
 * one holding the Jalnetia assembly, under two using namespaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Jalnetia.Dag;
using Jalnetia.IO;
using Jalnetia.Reflection;
using Xunit;

namespace Jalnetia.Tests.Base
{
	public class HelperTests
	{
		class Job : IJob
		{
			readonly Action run;
			public Job(Action run) { this.run = run; }
			public void Execute() { run(); }
		}

		[Fact]
		public void BackgroundJobQueueRunsJobsInOrder()
		{
			var done = new List<int>();
			var last = new ManualResetEvent(false);
			using (var queue = new BackgroundJobQueue())
			{
				for (int i = 1; i <= 3; i++)
				{
					// A copy for each pass, because the for loop has a single variable, which may
					// already be 4 by the time a job runs.
					int n = i;
					queue.AddJob(new Job(() => done.Add(n)));
				}
				queue.AddJob(new Job(() => last.Set()));
				// The last job signals only after the three queued before it have run, and the
				// wait gives it five seconds.
				Assert.True(last.WaitOne(5000));
			}
			Assert.Equal(new[] { 1, 2, 3 }, done);
		}

		[Fact]
		public void PriorityEventCallsHandlersByPriorityUntilRemoved()
		{
			var calls = new List<string>();
			EventHandler low = (s, e) => calls.Add("low"), high = (s, e) => calls.Add("high"), normal = (s, e) => calls.Add("normal");
			var handler = new PriorityEventHandler();
			var pe = new PriorityEvent(handler);
			pe += new PriorityEventHandler(low, EventPriority.Low);
			pe += new PriorityEventHandler(high, EventPriority.High);
			// A plain delegate carries no priority, and the expected calls place it between High
			// and Low.
			pe += (Delegate)normal;

			handler.Invoke(this, EventArgs.Empty);
			pe -= (Delegate)high;
			handler.Invoke(this, EventArgs.Empty);
			// The first call runs high, normal, low; once high is removed, the second runs normal,
			// low.
			Assert.Equal(new[] { "high", "normal", "low", "normal", "low" }, calls);
		}

		static TypeResolver Resolver(string reference)
		{
			// CodeBase is a URI, so LocalPath turns it into a file path before its directory is
			// taken.
			string dir = Path.GetDirectoryName(new Uri(typeof(DagEdit).Assembly.CodeBase).LocalPath);
			return new TypeResolver(TypeResolver.AsmLoadContext.Execution, new[] { reference }, new[] { "/no/such/dir", dir }, new[] { "Jalnetia.Merging", "Jalnetia.Dag" });
		}

		[Fact]
		public void TypeResolverFindsTypeUnderUsingNamespaces()
		{
			Assert.Equal(typeof(DagEdit).FullName, Resolver("Jalnetia.dll").Resolve("DagEdit").FullName);
		}

		[Fact]
		public void TypeResolverReportsUnknownTypeAndMissingAssembly()
		{
			TypeResolveException e = Assert.Throws<TypeResolveException>(() => Resolver("Jalnetia.dll").Resolve("NoSuchType"));
			Assert.Equal("NoSuchType", e.Type);
			Assert.Equal(new[] { "Jalnetia.Merging", "Jalnetia.Dag" }, e.Using);
			// When the assembly cannot be found, TryResolve returns null instead of throwing.
			Assert.Null(Resolver("Missing.dll").TryResolve("DagEdit"));
		}

		[Fact]
		public void StringHelperSplitsListsAndTypeReferences()
		{
			// Only top-level braced groups come back, each whole with its nested braces; the
			// escaped \{ opens no group, and the escaped \} does not close one.
			Assert.Equal(new[] { "{1,{2}}", "{3\\}}" }, StringHelper.Split("{1,{2}}, \\{x {3\\}}", '{', '}'));
			// The escaped comma does not split, and its backslash stays in the item.
			Assert.Equal(new[] { "a\\,b", "c" }, StringHelper.Split("a\\,b,c", ","));
			// SplitLast cuts at the last separator only.
			Assert.Equal(new[] { "a,b", "c" }, StringHelper.SplitLast("a,b,c", ","));

			TypeConverter converter = TypeDescriptor.GetConverter(typeof(TypeReference));
			// The converter splits at the first comma, with the type name before it and the
			// assembly name and version after it, and writes the same string back.
			var tr = (TypeReference)converter.ConvertFrom("A.B, Asm, Version=1.0.0.0");
			Assert.Equal("A.B", tr.TypeName);
			Assert.Equal("Asm, Version=1.0.0.0", tr.AssemblyName);
			Assert.Equal("A.B, Asm, Version=1.0.0.0", converter.ConvertTo(tr, typeof(string)));
		}

		[Fact]
		public void XmlHelperBuildsAndReadsDocuments()
		{
			var doc = XmlHelper.CreateDocument("scene");
			var node = XmlHelper.GetCreateElement(doc.DocumentElement, "node", "name", "a");
			// A second call finds the element by its name attribute instead of adding another one.
			Assert.Same(node, XmlHelper.GetCreateElement(doc.DocumentElement, "node", "name", "a"));
			XmlHelper.SetAttributeValue(node, "name", "b");
			XmlHelper.CopyAttribute(node, doc.DocumentElement, "name");
			XmlHelper.SetElementValue(node, "text");

			Assert.Equal("b", XmlHelper.GetAttributeValue(doc.DocumentElement, "name"));
			Assert.Same(node, XmlHelper.GetNode(doc, "/scene/node[@name='b']"));
			Assert.Contains("<node name=\"b\">text</node>", XmlHelper.WriteToString(doc));
			Assert.Equal(Path.Combine(Path.Combine("a", "b"), "c"), PathUtils.Combine("a", "b", "c"));
		}

		[Fact]
		public void DumpCrashWritesMessageAndExceptionAndNeverThrows()
		{
			string path = Path.GetTempFileName();
			Utils.DumpCrash("crash here", new InvalidOperationException("boom"), path, false);
			string text = File.ReadAllText(path);
			File.Delete(path);
			Assert.StartsWith("crash here", text);
			Assert.Contains("boom", text);

			// A path beneath a file cannot be written, and the call must still return without
			// throwing.
			Utils.DumpCrash("m", new Exception(), Path.Combine(path, "no", "dir.txt"), false);
		}
	}
}
