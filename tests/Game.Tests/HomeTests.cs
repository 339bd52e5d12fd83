/*
 * Tests for the launch, home menu, story and saves, driven through Host. Host runs the game
 * process on a script of commands and returns what it printed. Assertions search that text and the
 * JSON files (hero.txt, setting.txt) left in the host's save folder. Each test keeps one Host, so
 * a later Run in the same test reads what an earlier one saved. NewGame and StoryToMap are command
 * lists that MapTests also combines through Script.
 */
using System.Linq;
using System.Text.Json;
using Xunit;
using static Game.Tests.Saves;

namespace Game.Tests
{
	// The start, the home screen, the story and the saves.
	public class HomeTests
	{
		/// <summary>
		/// The first wait outlasts the logo; the launch test sees the menu after 3 s.
		/// </summary>
		public static readonly string[] NewGame = { "wait 3", "tap btn-newgame.png", "wait 2" };

		/// <summary>
		/// Gives one centre tap and a half-second wait per page, then 3 s for the map to open. For
		/// example, StoryToMap(2) gives tap, wait 0.5, tap, wait 0.5, wait 3.
		/// </summary>
		public static string[] StoryToMap(int pages)
		{
			return Enumerable.Repeat(new[] { "tap 568 320", "wait 0.5" }, pages).SelectMany(c => c).Concat(new[] { "wait 3" }).ToArray();
		}

		[Fact]
		public void LaunchShowsTheLogoThenTheHomeMenu()
		{
			using (var host = new Host()) {
				var output = host.Run("wait 0.5", "dump", "wait 3", "dump");
				// Text before the first dump lands in element 0, so dumps[1] is the first dump and
				// dumps[2] the second.
				var dumps = output.Split("CCScene scene");
				Assert.Contains("images/logo.png", dumps[1]);
				Assert.Contains("btn-newgame.png", dumps[2]);
				Assert.Contains("music-on.png", dumps[2]);
				// The save folder is fresh, so there is nothing to continue yet.
				Assert.DoesNotContain("btn-continue.png", dumps[2]);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void NewGameGoesToTheStoryAndSavesTheStartingArmy()
		{
			using (var host = new Host()) {
				var output = host.Run(Script(NewGame, "dump"));
				Assert.Contains("manhua1", output);
				var army = Json(host.File_("hero.txt")).GetProperty("army");
				// Expects type 5 with 3 troops, then type 7 with 2, in that order.
				Assert.Equal("5:3,7:2", string.Join(",", army.EnumerateArray().Select(m => m.GetProperty("type").GetString() + ":" + m.GetProperty("num").GetInt32())));

				// read back: the army bar of the map shows the two troops
				output = host.Run("wait 3", "tap btn-continue.png", "wait 4", "dump");
				// (.|\n) lets the match cross lines, since . stops at a newline; the label showing
				// 3 must come before the one showing 2.
				Assert.Matches("tou01 (.|\n)*BitmapLabel - .* text=\"3\"\n(.|\n)*BitmapLabel - .* text=\"2\"\n", output);
			}
		}

		[Fact]
		public void NewGameOverASaveAsksFirst()
		{
			using (var host = new Host()) {
				host.Run(NewGame);
				// Money 7 marks the old save, so the test can see whether it was overwritten. The
				// Replace only works while the save holds exactly "money":1000.
				host.Write("hero.txt", host.File_("hero.txt").Replace("\"money\":1000", "\"money\":7"));

				// NO must leave the save alone and the menu still offering continue.
				var output = host.Run("wait 3", "tap btn-newgame.png", "wait 1", "dump", "tap NO", "wait 1", "dump");
				Assert.Contains("Are you sure you want to start a new game?", output);
				Assert.Contains("\"money\":7", host.File_("hero.txt"));
				Assert.Contains("btn-continue.png", output.Split("CCScene scene")[2]);

				output = host.Run("wait 3", "tap btn-newgame.png", "wait 1", "tap YES", "wait 2", "dump");
				Assert.Contains("manhua1", output);
				Assert.Contains("\"money\":1000", host.File_("hero.txt"));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void ContinueReturnsToTheSavedMapAndPosition()
		{
			using (var host = new Host()) {
				host.Run(NewGame);
				// just below the chest of map 010, which is at (1450,1275)
				host.Write("hero.txt", host.File_("hero.txt").Replace("\"position\":\"{0,0}\"", "\"position\":\"{1450,1100}\""));

				var output = host.Run("wait 3", "tap btn-continue.png", "wait 3", "dump");
				Assert.Contains("MapMain", output);
				Assert.Contains("[audio] play musics/forest", output);
				// The hero is drawn at the screen centre (568,320), and the chest is 175 above the
				// hero at (1450,1100), so it shows at 320+175 = 495.
				Assert.Contains("BBFlashMovie baoxiang @(568,495)", output);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void ContinueAfterTheEndingShowsTheStoryFirst()
		{
			using (var host = new Host()) {
				host.Run(NewGame);
				host.Write("hero.txt", host.File_("hero.txt").Replace("\"startStory\":false", "\"startStory\":true"));

				var output = host.Run("wait 3", "tap btn-continue.png", "wait 2", "dump");
				Assert.Contains("manhua1", output);
				Assert.DoesNotContain("MapMain", output);
			}
		}

		[Fact]
		public void StoryStepsThroughItsPicturesThenOpensTheWorldMap()
		{
			using (var host = new Host()) {
				// After one tap the story shows frame 1 of 6; StoryToMap(5) taps the remaining
				// pages and the map opens with its tutorial.
				var output = host.Run(Script(NewGame, "tap 568 320", "wait 0.5", "dump", StoryToMap(5), "dump"));
				var dumps = output.Split("CCScene scene");
				Assert.Contains("manhua1 @(568,320) 100x100 frame=1/6", dumps[1]);
				Assert.Contains("MapMain", dumps[2]);
				Assert.Contains("HelpLayerStepByStep", dumps[2]);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void SoundToggleIsKeptInTheSettings()
		{
			using (var host = new Host()) {
				var output = host.Run("wait 3", "tap music-on.png", "wait 0.5", "dump");
				Assert.Contains("[audio] stop musics/home", output);
				Assert.Contains("music-off.png", output);
				Assert.Equal(JsonValueKind.False, Json(host.File_("setting.txt")).GetProperty("SOUND").ValueKind);

				// This run starts with sound off, so the only play logged is the one the tap
				// starts.
				output = host.Run("wait 3", "dump", "tap music-off.png", "wait 0.5");
				Assert.DoesNotContain("music-on.png", output.Split("CCScene scene")[1]);
				Assert.Equal(1, output.Split("[audio] play").Length - 1);
				Assert.Contains("[audio] play musics/home", output);
				Assert.Equal(JsonValueKind.True, Json(host.File_("setting.txt")).GetProperty("SOUND").ValueKind);
			}
		}

		[Fact]
		public void TheGameIsSavedWhenTheAppQuitsAndReadBackAtTheNextStart()
		{
			using (var host = new Host()) {
				// StoryToMap(6) ends the story and StoryToMap(4) taps through the tutorial. The
				// one-second left drag then moves the hero before quit saves.
				host.Run(Script(NewGame, StoryToMap(6), StoryToMap(4), "drag 568 320 468 320 1", "wait 1", "quit"));
				var hero = Json(host.File_("hero.txt"));
				Assert.Equal("010", hero.GetProperty("map").GetString());
				var position = hero.GetProperty("position").GetString();
				// A new game saves {0,0}, so any other value shows the walk was saved.
				Assert.NotEqual("{0,0}", position);
				Assert.NotNull(host.File_("010.txt"));

				// Continuing and quitting without moving must save the same position back.
				host.Run("wait 3", "tap btn-continue.png", "wait 3", "quit");
				Assert.Equal(position, Json(host.File_("hero.txt")).GetProperty("position").GetString());
			}
		}
	}
}
