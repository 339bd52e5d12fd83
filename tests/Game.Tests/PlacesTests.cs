using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.Saves;

namespace Game.Tests
{
	// The places on the map of stage 1 (010), visited by walking the hero into them.
	// Places, from 010-tmx.txt: the hero starts at (1450,930) on the street y=930; each place is one move along it and one up or down.
	public class PlacesTests
	{
		// the hero walks 228 map pixels for each second of a drag (240 px/s less the frames before the stick takes)
		static string[] Walk(int dx, int dy)
		{
			var moves = new System.Collections.Generic.List<string>();
			if (dx != 0) {
				// Walk(0, 250) holds the stick for 250 / 228 = 1.096 s. The invariant culture
				// keeps a dot in the time whatever the host's culture. The horizontal move always
				// comes before the vertical one, which the routes below rely on.
				moves.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag 568 320 {0} 320 {1:0.000}", dx > 0 ? 968 : 168, System.Math.Abs(dx) / 228f));
			}
			if (dy != 0) {
				// A drag goes 300 px from the centre, to y 620 for up or y 20 for down; only its
				// length in time sets the distance walked.
				moves.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag 568 320 568 {0} {1:0.000}", dy > 0 ? 620 : 20, System.Math.Abs(dy) / 228f));
			}
			return moves.ToArray();
		}

		// a new game: the story's six pictures, then the four steps of the map's first help
		static readonly string[] NewGame = Script("wait 3", "tap btn-newgame.png", "wait 2",
			Enumerable.Repeat("tap 568 320", 6).ToArray(), "wait 3", Enumerable.Repeat("tap 568 320", 4).ToArray(), "wait 1");

		// runs the game on the script, which must go without a script error
		static string Play(Host host, params object[] parts)
		{
			var output = host.Run(Script(parts));
			Assert.DoesNotContain("[exception]", output);
			return output;
		}

		/// <summary>
		/// This waits 2 s after continue, not the 4 s used in MapTests.
		/// </summary>
		static readonly string[] Continue = { "wait 3", "tap btn-continue.png", "wait 2" };

		static float Y(JsonElement hero)
		{
			var p = hero.GetProperty("position").GetString().Trim('{', '}').Split(',');
			return float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture);
		}

		static int Number(string text, string pattern)
		{
			return int.Parse(Regex.Match(text, pattern).Groups[1].Value);
		}

		[Fact]
		public void WanderingEnemyJoinsFleesOrFightsOnLandOrSea()
		{
			using (var host = new Host()) {
				// the level 1 enemy at (650,1230): 8 peasants. With diplomacy 100 it rolls a talk; leadership 1000 takes them all
				host.Write("hero.txt", Hero("position=\"{650,930}\"", "diplomacy=100", "leadership=1000"));
				// The walk goes up 250 from y 930 to about 1180, just short of the enemy at 1230.
				var output = Play(host, Continue, Walk(0, 250), "wait 2", "dump", "tap ACCEPT", "wait 2", "quit");
				Assert.Contains("A team of peasants want to joint your army.", output);
				// The 8 peasants join the 3 the base save holds (5:3 at 680), giving 3 + 8 = 11.
				Assert.Equal("5:11,7:2", Army(Json(host.File_("hero.txt"))));
				Assert.True(Json(host.File_("010.txt")).GetProperty("enemies").GetProperty("12-6").GetProperty("beaten").GetBoolean());

				// leadership 50 holds the 8 but not 3 more of them: they flee, and letting them go is worth their hp
				host.Write("hero.txt", Hero("position=\"{650,930}\"", "diplomacy=100"));
				host.Write("010.txt", "{}");
				output = Play(host, Continue, Walk(0, 250), "wait 2", "dump", "tap Leave", "wait 2", "quit");
				Assert.Contains("Peasants fear your power and escaped.", output);
				// Letting 8 peasants of hp 6 go is worth 8 * 6 = 48 exp.
				Assert.Equal(8 * 6, Json(host.File_("hero.txt")).GetProperty("exp").GetInt32());

				// no talk (diplomacy 1): the enemy attacks and the land battle opens
				host.Write("hero.txt", Hero("position=\"{650,930}\""));
				host.Write("010.txt", "{}");
				output = Play(host, Continue, Walk(0, 250), "wait 3", "dump");
				Assert.Contains("BattleToEnemy", output);
				// The hero stops close to the enemy, above y 1100, when the battle opens.
				Assert.True(Y(Json(host.File_("hero.txt"))) > 1100);

				// by boat: the level 2 enemy in the sea at (1350,130) opens the sea battle
				host.Write("hero.txt", Hero("position=\"{650,635}\""));
				host.Write("010.txt", "{\"boats\":[{\"position\":\"{650,350}\",\"flipX\":false}]}");
				// The hero walks down to the boat at y 350, then sails right and down toward the
				// sea enemy at (1350,130).
				output = Play(host, Continue, Walk(0, -250), "wait 2", Walk(600, -150), "wait 4", "dump");
				Assert.Contains("BattleToSea", output);
			}
		}

		[Fact]
		public void EnemyCityOpensTheSiegeWithItsBossAndOnceFreedItsFortOpens()
		{
			using (var host = new Host()) {
				// the boss city at (2850,970), boss 1: the siege battle opens with the boss and its three spells
				host.Write("hero.txt", Hero("position=\"{2650,930}\""));
				// 2650 + 200 reaches the city at x 2850.
				var output = Play(host, Continue, Walk(200, 0), "wait 3", "dump");
				Assert.Contains("BattleToCity", output);
				Assert.Contains("[audio] play musics/battle-boss", output);
				Assert.Contains("BBFlashMovie sk03", output);

				// the fort at (2200,1470) belongs to that city (id boss1): closed, it stops the hero below it
				host.Write("hero.txt", Hero("position=\"{2200,930}\""));
				host.Write("010.txt", "{}");
				// Walking up 700 from y 930 would reach 1630, past the fort at 1470, so a stop
				// below 1450 shows the fort is closed.
				output = Play(host, Continue, Walk(0, 700), "wait 1", "dump");
				Assert.Contains("BBFlashMovie yaosai @(572,355) 100x100 frame=0/2", output);
				Assert.True(Y(Json(host.File_("hero.txt"))) < 1450);

				// a win saves the city as BattleToCity.gobackMapForWin leaves it (hasEnemy false): the fort is open and the hero walks through
				host.Write("hero.txt", Hero("position=\"{2200,930}\""));
				host.Write("010.txt", "{\"cities\":{\"boss1\":{\"hasEnemy\":false,\"diamondFetched\":false}}}");
				output = Play(host, Continue, Walk(0, 700), "wait 1", "dump");
				// This takes the rest of the yaosai line: frame 1 is open and frame 0 is closed.
				Assert.Contains("frame=1/2", output.Split("BBFlashMovie yaosai")[1].Split('\n')[0]);
				Assert.True(Y(Json(host.File_("hero.txt"))) > 1550);
			}
		}

		[Fact]
		public void FriendlyCitySellsABoatForItsPriceAndOpensTheDefenderGame()
		{
			using (var host = new Host()) {
				// the friendly city at (650,670), boat 300
				var output = Play(host, NewGame, Walk(-800, -300), "wait 3", "dump", "tap BUY BOAT", "wait 2", "dump", "tap EXIT", "wait 3", "dump");
				var screens = output.Split("CCScene scene");
				Assert.Contains("CityScene", screens[1]);
				Assert.Contains("text=\"$300\"", screens[1]);
				Assert.Contains("BOAT READY", screens[2]);
				Assert.Contains("text=\"700\"", screens[2]);
				Assert.Contains("MapMain", screens[3]);
				Assert.Contains("BBFlashMovie SHIP", screens[3]);
				Assert.Equal(700, Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
				Assert.Equal("{650,350}", Json(host.File_("010.txt")).GetProperty("boats")[0].GetProperty("position").GetString());

				// short of gold: no boat; DEFEND opens the mini-game
				host.Write("hero.txt", Hero("position=\"{650,930}\"", "money=100"));
				host.Write("010.txt", "{}");
				// 100 gold is below the boat's 300, so money and boats stay unchanged.
				output = Play(host, Continue, Walk(0, -300), "wait 3", "tap BUY BOAT", "wait 0.5", "dump", "wait 2", "tap DEFEND", "wait 3", "dump", "quit");
				Assert.Contains("NOT ENOUGH GOLD", output);
				Assert.Contains("DEFMain", output);
				Assert.Equal(100, Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
				Assert.Equal(0, Json(host.File_("010.txt")).GetProperty("boats").GetArrayLength());
			}
		}

		[Fact]
		public void VillageAsksToKillTheEnemyNearAndPaysAfterTheKill()
		{
			using (var host = new Host()) {
				// the village at (2000,635); the level 1 enemy at (1750,630) is in its window
				var output = Play(host, NewGame, Walk(550, -300), "wait 3", "dump", "tap renwu", "wait 1", "dump");
				var screens = output.Split("CCScene scene");
				Assert.Contains("VillageScene", screens[1]);
				Assert.Contains("BBFlashMovie renwu @(120,240) 100x100 frame=0/2", screens[1]);
				Assert.Contains("The evil peasants are attacking our village. Please find them and kill all.", screens[2]);
				Assert.Contains("REWARD:$100", screens[2]);

				// the kill, saved as BattleToEnemy.gobackMapForWin leaves it: the enemy beaten, a reward in the village
				host.Write("hero.txt", Hero("position=\"{2000,930}\""));
				// Paying the reward empties rewardMonsterIds, and 1000 + 100 gives 1100.
				host.Write("010.txt", "{\"enemies\":{\"6-17\":{\"beaten\":true,\"adGoldFetched\":false}},\"villages\":{\"6-19\":{\"rewardMonsterIds\":[{\"level\":1,\"monsterId\":\"5\"}]}}}");
				output = Play(host, Continue, Walk(0, -300), "wait 3", "dump", "tap renwu", "wait 1", "tap btn", "wait 1", "dump", "tap EXIT", "wait 3", "dump");
				screens = output.Split("CCScene scene");
				Assert.Contains("BBFlashMovie renwu @(120,240) 100x100 frame=1/2", screens[1]);
				Assert.Contains("text=\"1100\"", screens[2]);
				Assert.DoesNotContain("renwu", screens[2]);
				Assert.Contains("MapMain", screens[3]);
				Assert.Equal(1100, Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
				Assert.Equal(0, Json(host.File_("010.txt")).GetProperty("villages").GetProperty("6-19").GetProperty("rewardMonsterIds").GetArrayLength());
			}
		}

		[Fact]
		public void CampSellsOneTenOrAHundredAndRefusesWhatMoneyStockOrLeadershipCannotCover()
		{
			using (var host = new Host()) {
				// the level 1 camp at (1100,1270) sells peasants (hp 6, 10 gold, 368 of them); leadership 50 holds 8 peasants
				host.Write("hero.txt", Hero("position=\"{1100,930}\""));
				// One peasant costs 10 gold, so money is 990 and the army 5:4. With leadership 50
				// holding 8 peasants, 4 + 10 is too many, so buy10 and buy100 show frame 1.
				var output = Play(host, Continue, Walk(0, 330), "wait 2", "dump", "tap buy", "wait 1", "tap buy10", "wait 1", "tap buy100", "wait 1", "dump", "quit");
				var screens = output.Split("CCScene scene");
				Assert.Contains("buy @(493,535) 60x60 frame=0/2", screens[1]);
				Assert.Contains("buy10 @(583,535) 60x60 frame=1/2", screens[1]);
				Assert.Contains("buy100 @(673,535) 60x60 frame=1/2", screens[1]);
				Assert.Contains("text=\"367/368\"", screens[2]);
				var hero = Json(host.File_("hero.txt"));
				Assert.Equal(990, hero.GetProperty("money").GetInt32());
				Assert.Equal("5:4,7:2", Army(hero));
				Assert.Equal(367, Json(host.File_("010.txt")).GetProperty("camps").GetProperty("12-10").GetProperty("count").GetInt32());

				// leadership 10000: ten are refused for money (5 gold), then all for stock (none left)
				foreach (var camp in new[] { "{\"monster\":\"5\",\"count\":368}", "{\"monster\":\"5\",\"count\":0}" }) {
					bool poor = camp.Contains("368");
					host.Write("hero.txt", Hero("position=\"{1100,930}\"", "leadership=10000", poor ? "money=5" : "money=100000"));
					host.Write("010.txt", "{\"camps\":{\"12-10\":" + camp + "}}");
					output = Play(host, Continue, Walk(0, 330), "wait 2", "dump", "tap buy", "wait 1", "quit");
					Assert.Contains("buy @(493,535) 60x60 frame=1/2", output);
					Assert.Equal("5:3,7:2", Army(Json(host.File_("hero.txt"))));
					Assert.Equal(poor ? 5 : 100000, Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
				}

				// home from the pause menu, then a new game in the same run: the fresh map's camp still shows and sells its monster
				host.Write("hero.txt", Hero());
				// The new game resets 010, so the camp is back at its full 368. The walk of -350
				// and 330 reaches (1100,1260), next to the camp.
				output = Play(host, Continue, "tap shezhi", "wait 1", "tap tuichu", "wait 3", "tap btn-newgame.png", "wait 1", "tap YES", NewGame.Skip(2).ToArray(),
					Walk(-350, 0), Walk(0, 330), "wait 2", "dump", "quit");
				Assert.Contains("buy @(493,535) 60x60", Last(output));
				Assert.Equal(368, Json(host.File_("010.txt")).GetProperty("camps").GetProperty("12-10").GetProperty("count").GetInt32());
			}
		}

		[Fact]
		public void ChestGivesGoldOrLeadershipAndAWindmillRaisesTheSalaryOnce()
		{
			using (var host = new Host()) {
				// the chest at (1450,1275), straight up from the start
				var output = Play(host, NewGame, Walk(0, 345), "wait 1", "dump", "tap cunqian", "wait 1", "quit");
				// The gold is read from the chest's message, so the check holds whatever amount
				// was rolled.
				int gold = Number(output, "You can sell it for (\\d+) gold");
				Assert.Equal(1000 + gold, Json(host.File_("hero.txt")).GetProperty("money").GetInt32());
				Assert.True(Json(host.File_("010.txt")).GetProperty("chests").GetProperty("12-14").GetProperty("visited").GetBoolean());

				host.Write("hero.txt", Hero());
				host.Write("010.txt", "{}");
				output = Play(host, Continue, Walk(0, 345), "wait 1", "dump", "tap yanhui", "wait 1", "quit");
				int leadership = Number(output, "increase your leadership by (\\d+)\\.");
				Assert.Equal(50 + leadership, Json(host.File_("hero.txt")).GetProperty("leadership").GetInt32());

				// with the seed 6 the same chest is a windmill (Chest.cs: GetSeed % 8 == 5): +20 salary, and only once
				host.Write("hero.txt", Hero("seed=6"));
				host.Write("010.txt", "{}");
				output = Play(host, Continue, Walk(0, 345), "wait 1", "dump", "tap cunqian", "wait 1", Walk(0, -200), Walk(0, 200), "wait 1", "dump", "tap ok", "wait 1", "quit");
				Assert.Contains("You found a windmill and your revenue was increased by 20.", output);
				Assert.Contains("You have already visited the windmill.", output);
				Assert.Equal(120, Json(host.File_("hero.txt")).GetProperty("salary").GetInt32());
			}
		}

		[Fact]
		public void ScrollWitchHutAndItemAreTaken()
		{
			using (var host = new Host()) {
				// the scroll at (1450,650), the witch hut at (1750,1250), an item at (2333,635)
				host.Write("hero.txt", Hero());
				// The legs go from (1450,930) to the scroll at y 630, back to the street, then to
				// the witch hut at about (1750,1260), and on to the item at about (2333,630).
				var output = Play(host, Continue, Walk(0, -300), "wait 1", "dump", "tap ok", "wait 1",
					Walk(0, 300), Walk(300, 330), "wait 1", "dump", "tap ok", "wait 1",
					Walk(0, -330), Walk(583, -300), "wait 1", "dump", "tap ok", "wait 1", "quit");
				Assert.Contains("RESURRECTION SCROLL", output);
				Assert.Matches("teaching you [A-Z]+ for her own inscrutable purposes", output);
				var item = Regex.Match(output, "BBFlashMovie (\\w+) @\\(568,320\\) 120x120").Groups[1].Value;
				Assert.Contains(item, new[] { "toukui", "dadizhifu" });
				var hero = Json(host.File_("hero.txt"));
				Assert.Equal(1, hero.GetProperty("resurrectScrollNum").GetInt32());
				Assert.Equal(1, hero.GetProperty("spells").GetArrayLength());
				// The witch must not teach a boss spell.
				Assert.DoesNotContain("boss-", hero.GetProperty("spells")[0].GetString());
				Assert.Equal(item, hero.GetProperty("equops")[0].GetString());
				var map = Json(host.File_("010.txt"));
				Assert.True(map.GetProperty("scrolls").GetProperty("6-14").GetProperty("visited").GetBoolean());
				Assert.True(map.GetProperty("magicTowers").GetProperty("12-17").GetProperty("visited").GetBoolean());
				Assert.True(map.GetProperty("items").GetProperty("item2").GetProperty("visited").GetBoolean());

				// no free slot in the spell book: the witch says why, and teaches nothing
				host.Write("hero.txt", Hero("position=\"{1750,930}\"", "maxSpellNum=0"));
				host.Write("010.txt", "{}");
				output = Play(host, Continue, Walk(0, 330), "wait 1", "dump", "tap ok", "wait 1", "quit");
				Assert.Contains("your Spell Book has not enough slots", output);
				Assert.Equal(0, Json(host.File_("hero.txt")).GetProperty("spells").GetArrayLength());
			}
		}

		[Fact]
		public void ElfGateOpensOnlyToTheAxeFoundOnTheMap()
		{
			using (var host = new Host()) {
				// from a new game: the elf gate at (250,1440) refuses; the two random items (2333,635) and (2533,1135) give a helmet and the axe; then it opens
				var output = Play(host, NewGame, Walk(-1150, 500), "wait 2", "dump", "tap ok", "wait 1",
					Walk(0, -450), Walk(2033, -300), "wait 1", "tap ok", "wait 1",
					Walk(0, 280), Walk(200, 250), "wait 1", "tap ok", "wait 1",
					Walk(0, -200), Walk(-2233, 500), "wait 1", "dump", "tap ok", "wait 2", Walk(0, 400), "wait 1", "quit");
				var screens = output.Split("CCScene scene");
				Assert.Contains("The ancient guards prevent you from entering unless you have a [ANCIENT AXE].", screens[1]);
				Assert.Contains("you cut down the ancient guard tree with [ANCIENT AXE]", screens[2]);
				var hero = Json(host.File_("hero.txt"));
				Assert.Contains("dadizhifu", hero.GetProperty("equops").EnumerateArray().Select(e => e.GetString()));
				// A y past 1600 means the hero went through the gate at y 1440.
				Assert.True(Y(hero) > 1600);
				Assert.True(Json(host.File_("010.txt")).GetProperty("elfGates").GetProperty("14-2").GetProperty("visited").GetBoolean());
			}
		}

		[Fact]
		public void GateAndTrapdoorLeadToTheUndergroundMapAtTheirPos()
		{
			using (var host = new Host()) {
				// the gate at (150,950) goes down to 011 at 4,7 (450,630); there its gate goes up to 010 at 3,10 (350,930)
				var output = Play(host, NewGame, Walk(-1320, 0), "wait 4", "dump", "quit");
				Assert.Contains("CaveWaveLayer", output);
				var hero = Json(host.File_("hero.txt"));
				Assert.Equal("011", hero.GetProperty("map").GetString());
				Assert.Equal("{450,630}", hero.GetProperty("position").GetString());

				output = Play(host, Continue, Walk(-200, 0), "wait 4", "dump", "quit");
				Assert.Contains("[audio] play musics/forest", output);
				hero = Json(host.File_("hero.txt"));
				Assert.Equal("010", hero.GetProperty("map").GetString());
				Assert.Equal("{350,930}", hero.GetProperty("position").GetString());

				// the hidden trapdoor at (1050,650) drops the hero into 011 at 13,8 (1350,530), and stays found
				host.Write("hero.txt", Hero());
				host.Write("010.txt", "{}");
				// The walk of -400 and -300 reaches (1050,630), on the trapdoor at (1050,650).
				output = Play(host, Continue, Walk(-400, -300), "wait 4", "dump", "quit");
				Assert.Contains("CaveWaveLayer", output);
				hero = Json(host.File_("hero.txt"));
				Assert.Equal("011", hero.GetProperty("map").GetString());
				Assert.Equal("{1350,530}", hero.GetProperty("position").GetString());
				Assert.True(Json(host.File_("010.txt")).GetProperty("traps").GetProperty("6-10").GetProperty("visited").GetBoolean());
			}
		}
	}
}
