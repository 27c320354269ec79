/*
 * Checks that ParseArguments names a switch by the text between its /, - or -- prefix and its
 * first colon, and leaves bare arguments nameless.
 */
using Jalnetia.CommandLine;
using Xunit;

namespace Jalnetia.Tests.Base
{
	public class CommandLineTests
	{
		[Fact]
		public void ParsesNamedSwitchesAndBareArguments()
		{
			var args = ArgumentParser.ParseArguments(new[] { "/out:a:b", "-v", "--scene:x.vis", "file.txt" });
			Assert.Equal(new[] { "out", "v", "scene", null }, args.ConvertAll(a => a.Name));
			Assert.Equal(new[] { "a:b", "", "x.vis", "file.txt" }, args.ConvertAll(a => a.Parameters));
		}
	}
}
