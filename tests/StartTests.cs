using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void BootShowsTheNodeMapMenuWithItsNodes()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 6", "show");
			Assert.Contains("[NodeMapPanel]", output);
			Assert.Contains("node 01_01_first_light", output);
			Assert.DoesNotContain("Exception", output);
		}
	}
}
