using System;
using System.IO;
using Jalnetia.CommandLine;
using Jalnetia.Core;
using Jalnetia.Dom;
using log4net.Appender;
using log4net.Layout;

namespace Jalnetia.Player
{
	/// <summary>
	/// The program's start: compiles a scene document with the Dom compiler, loads its
	/// application into a runtime in this domain and runs it until Enter is pressed.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string document = null;
			foreach (Argument argument in ArgumentParser.ParseArguments(args))
			{
				if (argument.Name == null)
				{
					document = argument.Parameters;
				}
			}
			if (document == null)
			{
				Console.Error.WriteLine("Usage: JalnetiaPlayer <scene document>");
				return 2;
			}

			// The compiler prints its output, errors with their locations among it, before it throws.
			string assembly = Path.Combine(Path.GetTempPath(), "JalnetiaPlayer." + Guid.NewGuid().ToString("N") + ".dll");
			try
			{
				new Compiler().CompileFromXmlFile(document, assembly);
			}
			catch (Exception e) when (e is DomException || e is CompilerException || e is IOException || e is UnauthorizedAccessException)
			{
				Console.Error.WriteLine(document + ": " + e.Message);
				return 1;
			}

			// The setup's appender can't cross into a new domain, so the runtime is created in this one.
			RuntimeSetup setup = new RuntimeSetup();
			ConsoleAppender appender = new ConsoleAppender();
			appender.Layout = new PatternLayout("%date{HH:mm:ss} %-5level %logger - %message%newline");
			appender.ActivateOptions();
			setup.LogAppender = appender;
			Runtime runtime = Runtime.Create(setup);
			try
			{
				runtime.ApplicationManager.LoadApplicationFrom(new Uri(assembly));
				runtime.Start();
				Console.WriteLine("Running " + document + "; press Enter to stop.");
				Console.ReadLine();
				runtime.Stop();
			}
			finally
			{
				runtime.Dispose();
			}
			return 0;
		}
	}
}
