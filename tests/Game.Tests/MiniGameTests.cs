using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.Saves;

namespace Game.Tests
{
	// The defender mini-game (from the friendly city of 010), the shop (from a lost battle), analytics (the final level's event: BattleTests.TheLastBossEndsTheStoryAndStartsNewGamePlus).
	public class MiniGameTests
	{
		static string Run(Host host, string hero, IEnumerable<string> script)
		{
			// The save is written straight into the save folder before the run, and every run here
			// fails on any script exception.
			System.IO.File.WriteAllText(System.IO.Path.Combine(host.Save, "hero.txt"), hero);
			var output = host.Run(script.ToArray());
			Assert.DoesNotContain("[exception]", output);
			return output;
		}

		static int Count(string text, string part)
		{
			return Regex.Matches(text, Regex.Escape(part)).Count;
		}

		// the part of the output from the last dump that shows the node
		static string LastDump(string output, string node)
		{
			int at = output.LastIndexOf(node);
			Assert.True(at >= 0, node + " not shown");
			// Searching back from the node finds the start of the dump that holds it.
			return output.Substring(output.LastIndexOf("CCScene", at));
		}

		// on 010 the friendly city is straight down from the street at x=650; its DEFEND button, then the help overlay
		static readonly string[] IntoTheMiniGame = {
			"wait 3", "tap btn-continue.png", "wait 4", "drag 568 320 568 220 1.5", "wait 3",
			"tap DEFEND", "wait 3", "tap 568 320", "wait 1" };

		const string AtTheCity = "position=\"{650,930}\"";

		// a charged shot in each lane of the sweep (U up, D down), tapping any spell icon a dead monster drops
		static IEnumerable<string> Sweep(string moves)
		{
			// Each letter makes five commands: a 0.2 s swipe to change lane, a pause, a 1.2 s hold
			// at the centre for the charged shot, another pause, then a tap on minskill. "DDUUUUU"
			// gives 35 commands.
			return moves.SelectMany(move => new[] { "drag 568 320 568 " + (move == 'U' ? "420" : "220") + " 0.2", "wait 0.4", "drag 568 320 568 320 1.2", "wait 0.6", "tap minskill" });
		}

		// the output from the n-th dump (from 1) up to the next
		static string Dump(string output, int n)
		{
			// The lookahead keeps the marker at the start of each piece. Piece 0 is the text
			// before the first dump, so n counts from 1.
			var dumps = Regex.Split(output, "(?=CCScene - )");
			return dumps[n];
		}

		// the end dialog's labels: time, killed, gold
		static int Gold(string output)
		{
			// Only labels after the last DEFWinDialog count, and the third of them is the gold.
			var labels = Regex.Matches(output.Substring(output.LastIndexOf("DEFWinDialog")), "CCLabelTTF - @\\([^)]*\\) \\S+ text=\"([^\"]*)\"");
			return int.Parse(labels[2].Groups[1].Value);
		}

		[Fact]
		public void DefenderFromAFriendlyCityIsPlayedUntilTheLivesAreLostAndPaysGoldBackInTheCity()
		{
			var script = new List<string>(IntoTheMiniGame);
			// swipe up to lane 3, tap to attack, hold for a charged shot
			script.AddRange(new[] { "drag 568 320 568 420 0.2", "wait 0.5", "dump", "tap 568 320", "wait 1", "drag 568 320 568 320 1.2", "wait 0.1", "dump" });
			// pause, sound off and on, tap beside the dialog to go on
			script.AddRange(new[] { "tap shuoming", "wait 0.5", "dump", "tap shengyin", "wait 0.2", "tap shengyin", "wait 0.2", "tap 568 100", "wait 0.5" });
			// This copy is taken before any sweep, so the second run replays the same opening.
			var opening = new List<string>(script);
			// sweep the lanes with charged shots, tapping any spell icon a dead monster drops; look once the first spell, an ice storm, has gone off
			script.AddRange(Sweep("DDUUUUU"));
			script.Add("dump");
			script.AddRange(Sweep("DDDDUUUUDDDDUUUUDDDDUUUU"));
			script.AddRange(new[] { "wait 30", "dump", "tap DONE", "wait 4", "dump" });
			using (var host = new Host()) {
				var output = Run(host, Hero(AtTheCity), script);

				// a blast's reach is centred on it: the ghost a little behind one in its lane is frozen too
				Assert.Contains("[audio] oneshot sounds/spell-iceballB", Dump(output, 3));
				Assert.Matches(@"BBFlashMovie youling(_behit)? @\(\d+,395\)[^\n]*(\n\s+CCSprite[^\n]*)*\n\s+BBFlashMovie binbaoB", Dump(output, 4));

				Assert.Contains("BBFlashMovie zhujie @(100,395)", output);
				Assert.Contains("[audio] oneshot sounds/hero-atk1", output);
				Assert.Contains("[audio] oneshot sounds/hero-poweratk", output);
				Assert.Contains("DEFHeroBullet", output);
				Assert.Contains("BBFlashMovie shengyin", output);
				// sound off and on in the pause holds the music and goes on with it, without starting it over
				Assert.Contains("[audio] pause musics/battle-city\n[audio] resume musics/battle-city", output);
				Assert.Equal(1, Count(output, "[audio] play musics/battle-city"));
				Assert.Contains("\"SOUND\":true", host.File_("setting.txt"));
				Assert.Contains("[audio] oneshot sounds/spell-fireballA", output);
				Assert.Contains("[audio] oneshot sounds/spell-iceballA", output);

				// the third monster through ends the game once: one end dialog, one analytics event
				Assert.Contains("[audio] oneshot sounds/fail", output);
				Assert.Equal(1, Count(output, "[analytics] event MINIGAME FINISHED"));
				Assert.Equal(1, Count(LastDump(output, "DEFWinDialog"), "DEFWinDialog"));
				// No xin is left in the dialog because all lives were lost; the exit test expects
				// three.
				Assert.DoesNotContain("BBFlashMovie xin", LastDump(output, "DEFWinDialog"));
				// the spells' overlapping shakes have all come back
				Assert.Matches(@"DEFMap - @\(-?0,0\)", LastDump(output, "DEFWinDialog"));
				int gold = Gold(output);
				Assert.True(gold > 0);

				Assert.Contains("CityScene", LastDump(output, "CityScene"));
				// The base save starts with 1000 gold, so the reward is added to that.
				Assert.Equal(1000 + gold, Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
			}

			// the same start, another sweep: the first spell is a fireball; the next waits its interval (4 s after the first), so the monsters it kills drop no icon
			opening.AddRange(Sweep("DDDUDUUU"));
			opening.Add("dump");
			using (var host = new Host()) {
				var output = Run(host, Hero(AtTheCity), opening);

				Assert.Contains("[audio] oneshot sounds/spell-fireballB", Dump(output, 3));
				// The fireball's kills drop no icon, so none may show in the last dump.
				Assert.DoesNotContain("BBFlashMovie minskill", Last(output));
			}
		}

		[Fact]
		public void DefenderExitFromThePauseEndsTheGameWithTheLivesLeft()
		{
			var script = new List<string>(IntoTheMiniGame);
			script.AddRange(new[] { "wait 10", "tap shuoming", "wait 0.5", "tap tuichu", "wait 2", "dump", "tap DONE", "wait 4", "dump" });
			using (var host = new Host()) {
				var output = Run(host, Hero(AtTheCity), script);

				Assert.Contains("[audio] oneshot sounds/win", output);
				Assert.DoesNotContain("[audio] oneshot sounds/fail", output);
				Assert.Equal(1, Count(output, "[analytics] event MINIGAME FINISHED"));
				// Exiting before any monster gets through keeps all three lives.
				Assert.Equal(3, Count(LastDump(output, "DEFWinDialog"), "BBFlashMovie xin"));
				Assert.Contains("CityScene", LastDump(output, "CityScene"));
				Assert.Equal(1000 + Gold(output), Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
			}
		}

		// on 010 the land enemy is straight up from the street at x=650: one peasant against it loses the battle
		static readonly string[] IntoTheShop = {
			"wait 3", "tap btn-continue.png", "wait 4", "drag 568 320 568 420 1.5", "wait 2",
			"tap jingong", "wait 30", "tap RESURRECT", "wait 3", "dump" };

		const string WeakArmyAtTheEnemy = "army=[{\"type\":\"5\",\"num\":1}]";

		[Fact]
		public void ShopFromALostBattleCancelsAPackSellsAScrollForDiamondsAndGoesBack()
		{
			var script = new List<string>(IntoTheShop);
			// the 10 diamonds pack, then a scroll, then exit
			script.AddRange(new[] { "tap 227 320", "wait 0.5", "dump", "tap BUY SCROLL", "wait 0.5", "dump", "tap EXIT", "wait 3", "dump" });
			using (var host = new Host()) {
				// store.txt holds the diamonds. 30 minus one scroll leaves the 20 asserted, so a
				// scroll costs 10.
				System.IO.File.WriteAllText(System.IO.Path.Combine(host.Save, "store.txt"), "diamond 30\n");
				var output = Run(host, Hero(AtTheCity, WeakArmyAtTheEnemy), script);

				Assert.Contains("text=\"500 DIAMONDS $39.99\"", output);
				Assert.Contains("[store] purchase cancelled diamonds_10", output);
				Assert.Contains("text=\"PURCHASE CANCELLED\"", output);
				Assert.Contains("text=\"SCROLLS: 1\"", output);
				Assert.Contains("text=\"DIAMONDS: 20\"", output);
				Assert.Equal("diamond 20", host.File_("store.txt").Trim());
				Assert.Equal(1, Json(host.File_("hero.txt")).GetProperty("resurrectScrollNum").GetInt32());

				// The cancelled pack spends nothing, and after EXIT the fail dialog is back with
				// one scroll (x1).
				var back = LastDump(output, "BattleFailDialog");
				Assert.DoesNotContain("ShopScene", back);
				Assert.Contains("text=\"x1\"", back);
			}
		}

		[Fact]
		public void ShopRefusesAScrollWithoutEnoughDiamonds()
		{
			var script = new List<string>(IntoTheShop);
			script.AddRange(new[] { "tap BUY SCROLL", "wait 0.5", "dump" });
			using (var host = new Host()) {
				// 9 diamonds is one short of a scroll's 10, so nothing is spent and no scroll is
				// added.
				System.IO.File.WriteAllText(System.IO.Path.Combine(host.Save, "store.txt"), "diamond 9\n");
				var output = Run(host, Hero(AtTheCity, WeakArmyAtTheEnemy), script);

				var shop = LastDump(output, "ShopScene");
				Assert.Contains("text=\"NOT ENOUGH DIAMONDS\"", shop);
				Assert.Contains("text=\"SCROLLS: 0\"", shop);
				Assert.Contains("text=\"DIAMONDS: 9\"", shop);
				Assert.Equal("diamond 9", host.File_("store.txt").Trim());
				Assert.Equal(0, Json(host.File_("hero.txt")).GetProperty("resurrectScrollNum").GetInt32());
			}
		}
	}
}
