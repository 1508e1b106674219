/*
 * Boots from a fresh save and checks that the splash gives way to the node map with its nodes and
 * no exception.
 */
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void BootShowsTheNodeMapMenuWithItsNodes()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 6", "show", "wait 4", "show");
			// done is the text from the last show onward.
			var done = output.Substring(output.LastIndexOf("> show"));
			// The splash plays first, then slides away.
			Assert.Contains("[SplashPanel]", output.Substring(0, output.LastIndexOf("> show")));
			Assert.DoesNotContain("[SplashPanel]", done);
			Assert.Contains("[NodeMapPanel]", done);
			Assert.Contains("node 01_01_first_light", done);
			Assert.DoesNotContain("Exception", output);
		}
	}
}
