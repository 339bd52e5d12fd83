using Xunit;

namespace Game.Tests
{
	public class HomeTests
	{
		[Fact]
		public void LaunchShowsTheLogoThenTheHomeMenu()
		{
			using (var host = new Host()) {
				var output = host.Run("wait 0.5", "dump", "wait 3", "dump");
				Assert.Contains("images/logo.png", output);
				Assert.Contains("btn-newgame.png", output);
			}
		}
	}
}
