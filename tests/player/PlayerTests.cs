using System;
using System.IO;
using Jalnetia.Core;
using Jalnetia.Player;
using Xunit;

namespace Jalnetia.Tests.Player
{
	[Collection("Runtime")]
	public class PlayerTests
	{
		/// <summary>
		/// Runs the player's Main in the output folder (where the sample is copied and the
		/// compiler may write) with the given input, and returns its exit code and output.
		/// </summary>
		private static int Run(string input, out string output, params string[] args)
		{
			TextReader oldIn = Console.In;
			TextWriter oldOut = Console.Out, oldError = Console.Error;
			string oldDirectory = Environment.CurrentDirectory;
			StringWriter writer = new StringWriter();
			try
			{
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
				Console.SetIn(new StringReader(input));
				Console.SetOut(writer);
				Console.SetError(writer);
				return Program.Main(args);
			}
			finally
			{
				Console.SetIn(oldIn);
				Console.SetOut(oldOut);
				Console.SetError(oldError);
				Environment.CurrentDirectory = oldDirectory;
				output = writer.ToString();
			}
		}

		[Fact]
		public void RunsTheSampleUntilEnterThenDisposesTheRuntime()
		{
			string output;
			Assert.Equal(0, Run("\n", out output, "sample.xml"));
			Assert.Contains("Running sample.xml", output);
			Assert.Null(Runtime.Instance);
		}

		[Fact]
		public void ReportsAMissingDocumentOrAMissingArgumentWithANonZeroExitCode()
		{
			string output;
			Assert.Equal(1, Run("", out output, "missing.xml"));
			Assert.Contains("missing.xml", output);
			Assert.Equal(2, Run("", out output));
			Assert.Null(Runtime.Instance);
		}
	}
}
