using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.Saves;

namespace Game.Tests
{
	// Battles, started by walking the hero of a saved game into an enemy of map 010 (land, sea) or into a boss city.
	// The battle is computed by the game from the two armies; the host's random numbers are seeded, so a fight always ends the same.
	public class BattleTests
	{
		// the land enemy of 010 (level 1, at (650,1230)): the hero stands below it and walks up
		static readonly string[] LandEnemy = { "position=\"{650,1100}\"" };
		// the boss city of 010 (boss 1, level 3, at (2850,970)): the hero walks east along the street
		static readonly string[] BossCity = { "position=\"{2700,930}\"" };
		static readonly string[] Continue = { "wait 3", "tap btn-continue.png", "wait 4" };
		static readonly string[] WalkUp = { "drag 568 320 568 420 0.5", "wait 4" };
		static readonly string[] WalkEast = { "drag 568 320 668 320 0.6", "wait 6" };

		// the centres of the visible movies of a class (the marks on free grids), left to right
		static List<float[]> Movies(string dump, string name)
		{
			// Coordinates are parsed with the invariant culture so that a decimal point reads the
			// same on any machine. OrderBy is stable, so marks with the same x keep their order in
			// the dump.
			return Regex.Matches(dump, "BBFlashMovie " + name + " @\\((-?[\\d.]+),(-?[\\d.]+)\\)")
				.Select(m => new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) })
				.OrderBy(p => p[0]).ToList();
		}

		// a unit of the battlefield: the centre of its body and the number shown on it (0 once it is dead)
		sealed class Unit
		{
			public float[] Body;
			public int Count;
		}

		// the units of a class, left to right (the hero's start on the left, the enemy's on the right)
		static List<Unit> Units(string dump, string name)
		{
			// A dump is an indented tree, two spaces per level. A unit is found by its node's
			// children, not by its own line.
			var units = new List<Unit>();
			var lines = dump.Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				if (!lines[i].TrimStart().StartsWith("CCNodeRGBA - ")) {
					continue;
				}
				// a unit is a node whose children are the class's movie (or its hit movie) and its number label
				int indent = lines[i].Length - lines[i].TrimStart().Length;
				Unit unit = null;
				int count = 0;
				// The scan ends at the first line indented no deeper than the node, which is where
				// the node's subtree ends.
				for (int j = i + 1; j < lines.Length && lines[j].Length - lines[j].TrimStart().Length > indent; j++) {
					// Only direct children count, so movies and labels deeper in the subtree are
					// ignored.
					if (lines[j].Length - lines[j].TrimStart().Length != indent + 2) {
						continue;
					}
					var body = Regex.Match(lines[j], "^\\s*BBFlashMovie " + name + "(?:_behit)? @\\((-?[\\d.]+),(-?[\\d.]+)\\)");
					var label = Regex.Match(lines[j], "^\\s*BitmapLabel .* text=\"(\\d+)\"");
					// The first matching movie sets the body, and later ones are ignored. A movie
					// line can never be read as the label, and the last label wins.
					if (body.Success && unit == null) {
						unit = new Unit { Body = new[] { float.Parse(body.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(body.Groups[2].Value, CultureInfo.InvariantCulture) } };
					}
					else if (label.Success) {
						count = int.Parse(label.Groups[1].Value);
					}
				}
				// A node without a movie of this class is not a unit. A unit without a number
				// label keeps Count 0.
				if (unit != null) {
					unit.Count = count;
					units.Add(unit);
				}
			}
			return units.OrderBy(u => u.Body[0]).ToList();
		}

		// the mana left: the last number of the spell bar
		static int Mana(string dump)
		{
			// A dump without "BattleUI " makes IndexOf give -1, and Substring throws. A bar with
			// no label makes Last throw.
			var bar = dump.Substring(dump.IndexOf("BattleUI "));
			return int.Parse(Regex.Matches(bar, "BitmapLabel .* text=\"(\\d+)\"").Last().Groups[1].Value);
		}

		static string Tap(float[] p)
		{
			// The invariant culture writes a decimal point whatever the machine's culture is.
			return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p[0], p[1]);
		}

		// the host program fed a batch of commands at a time, so that a tap can go where the last dump showed a unit
		sealed class Session : IDisposable
		{
			/// <summary>
			/// The player answers this unknown command with "[player] unknown command
			/// end-of-batch". That line marks the end of a batch's output and is not kept.
			/// </summary>
			const string Mark = "end-of-batch";
			readonly Process _process;
			readonly StringBuilder _all = new StringBuilder();

			public Session(Host host)
			{
				var player = typeof(Player).Assembly.Location;
				var info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --save \"{1}\"", player, host.Save)) {
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					WorkingDirectory = Path.GetDirectoryName(player),
				};
				_process = Process.Start(info);
				// Standard error is read and dropped so that a full pipe cannot block the player.
				_process.ErrorDataReceived += (s, e) => { };
				_process.BeginErrorReadLine();
			}

			// everything printed so far
			public string All { get { return _all.ToString(); } }

			public string Run(params string[] commands)
			{
				foreach (var command in commands) {
					_process.StandardInput.WriteLine(command);
				}
				_process.StandardInput.WriteLine(Mark);
				// Without the flush the player may never see the batch, and the read below would
				// wait for ever.
				_process.StandardInput.Flush();
				var output = new StringBuilder();
				string line;
				// The loop also ends when the player exits. The batch then returns whatever it
				// printed.
				while ((line = _process.StandardOutput.ReadLine()) != null && line != "[player] unknown command " + Mark) {
					output.AppendLine(line);
				}
				_all.Append(output);
				return output.ToString();
			}

			// runs `wait step` and a dump until the dump satisfies the condition (at most `seconds`); returns the last dump
			public string WaitFor(Func<string, bool> condition, float seconds, float step = 0.25f)
			{
				string dump = "";
				// Each round is one batch. For example, 10 seconds at 0.25 is 40 rounds at most.
				// If the condition never holds, the last dump is still returned, and the caller's
				// asserts decide.
				for (float t = 0; t < seconds; t += step) {
					// A batch without a dump gives "" to the condition.
					dump = Last(Run(string.Format(CultureInfo.InvariantCulture, "wait {0}", step), "dump"));
					if (condition(dump)) {
						break;
					}
				}
				return dump;
			}

			public void Dispose()
			{
				// Input is closed after quit. The rest of the output is read before waiting, so
				// All holds the last lines and a full pipe cannot stall the exit.
				_process.StandardInput.WriteLine("quit");
				_process.StandardInput.Close();
				_all.Append(_process.StandardOutput.ReadToEnd());
				_process.WaitForExit();
			}
		}

		[Fact]
		public void DeployTheArmyThenFight()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(LandEnemy));
				Session session;
				// The session is declared outside the using so that All can be checked after
				// Dispose has collected the final output.
				using (session = new Session(host)) {
					var dump = Last(session.Run(Script(Continue, WalkUp, "dump")));
					Assert.Contains("BattleToEnemy ", dump);
					Assert.Contains("BattlePrepare ", dump);
					Assert.Contains("BlocksBanner BottomBanner", dump);

					// the free grids are marked; the peasants are dragged onto one that has no unit
					var peasant = Units(dump, "nongmin").First().Body;
					var units = Units(dump, "nongmin").Concat(Units(dump, "gongjianshou")).ToList();
					// A unit standing on a grid has its body at the mark's x and at the mark's y
					// less 5. A mark without such a unit is free.
					var free = Movies(dump, "chuansongC").First(t => !units.Any(u => u.Body[0] == t[0] && u.Body[1] == t[1] - 5));
					// The drop is 20 below the mark's y, and the assert below expects the body at
					// the mark less 5, so the drop snaps to the grid.
					dump = Last(session.Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 0.5", peasant[0], peasant[1], free[0], free[1] - 20), "wait 1", "dump"));
					Assert.Equal(new[] { free[0], free[1] - 5 }, Units(dump, "nongmin").First().Body);

					// Fight takes the marks and the button away and the units go
					var output = session.Run("tap jingong", "wait 2", "dump");
					dump = Last(output);
					Assert.Contains("[audio] oneshot sounds/ui-battle-start", output);
					Assert.DoesNotContain("BattlePrepare ", dump);
					Assert.DoesNotContain("chuansongC", dump);
					Assert.NotEqual(free[0], Units(dump, "nongmin").First().Body[0]);
				}
				Assert.DoesNotContain("[exception]", session.All);
			}
		}

		[Fact]
		public void PlacementColumnsComeFromTactic()
		{
			foreach (var tactic in new[] { 1, 2 }) {
				using (var host = new Host()) {
					host.Write("hero.txt", Hero(LandEnemy.Concat(new[] { "tactic=" + tactic }).ToArray()));
					var output = host.Run(Script(Continue, WalkUp, "dump"));
					// Each column of marks has one x, so the number of distinct x values is the
					// number of columns.
					var columns = Movies(Last(output), "chuansongC").Select(p => p[0]).Distinct().Count();
					Assert.Equal(tactic, columns);
					Assert.DoesNotContain("[exception]", output);
				}
			}
		}

		[Fact]
		public void UnitsFightByThemselvesAndTapsMakeTheHeroAttack()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(LandEnemy));
				// Three taps 0.15 and 0.25 seconds apart make the combo. Of the two dumps, the
				// first is 2 seconds into the fight and the second is after 40 seconds.
				var output = host.Run(Script(Continue, WalkUp, "tap jingong", "wait 0.5",
					"tap 568 560", "wait 0.15", "tap 568 560", "wait 0.25", "tap 568 560", "wait 2", "dump", "wait 40", "dump"));
				// a combo of three strikes
				Assert.Contains("[audio] oneshot sounds/hero-atk1", output);
				Assert.Contains("[audio] oneshot sounds/hero-atk2", output);
				Assert.Contains("[audio] oneshot sounds/hero-atk3", output);
				// the peasants walked out of their column, the archers shot, both fought hand to hand, and the enemy is gone
				var first = output.Substring(0, output.LastIndexOf("CCScene "));
				Assert.True(Units(Last(first), "nongmin").First().Body[0] > 188);
				Assert.Contains("[audio] oneshot sounds/atk-bow", output);
				Assert.Contains("[audio] oneshot sounds/atk-slash", output);
				Assert.Contains("[audio] oneshot sounds/win", output);
				Assert.Contains("BattleWinDialog ", Last(output));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		// the city fight of ten trolls against boss 1 lasts about 20 seconds; its boss casts its own spells
		static readonly string[] Trolls = BossCity.Concat(new[] { "army=[{\"type\":\"6\",\"num\":10}]" }).ToArray();

		[Fact]
		public void CastSpellsOfEachKind()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(Trolls.Concat(new[] { "spells=[\"fireball\",\"shield\",\"resurrect\",\"teleport\"]", "mana=12" }).ToArray()));
				Session session;
				using (session = new Session(host)) {
					var dump = Last(session.Run(Script(Continue, WalkEast, "tap jingong", "wait 0.1", "dump")));
					// Mana spent below: fireball 3 (12 to 9), teleport 2 (to 7), shield 2 (to 5),
					// resurrect 5 (to 0).
					Assert.Equal(12, Mana(dump));

					// fireball: damage on the enemy's peasants (the hero's army is trolls)
					var peasants = Units(dump, "nongmin").Single();
					dump = Last(session.Run("tap fireball", Tap(peasants.Body), "wait 1.5", "dump"));
					Assert.True(Units(dump, "nongmin").Single().Count < peasants.Count);
					Assert.Equal(9, Mana(dump));

					// teleport, once the cool-down of 3 seconds is over (it runs while the battle does): the trolls, then a free grid; they land there
					dump = Last(session.Run("wait 1.5", "tap teleport", "dump"));
					var trolls = Units(dump, "jumo").Single();
					dump = Last(session.Run(Tap(trolls.Body), "dump"));
					var grids = Movies(dump, "chuansongC");
					var grid = grids.First();
					// choosing another spell takes the free grids away; then teleport and the trolls are chosen again
					dump = Last(session.Run("tap fireball", "dump"));
					// Only the marks shown for the trolls must go. Marks at other places may
					// remain.
					Assert.Empty(Movies(dump, "chuansongC").Where(m => grids.Any(g => g.SequenceEqual(m))));
					dump = Last(session.Run("tap teleport", Tap(trolls.Body), "dump"));
					Assert.Equal(grid, Movies(dump, "chuansongC").First());
					dump = Last(session.Run(Tap(grid), "wait 2", "dump"));
					// The landed trolls' body is 30 less in y than the grid's mark.
					Assert.Equal(new[] { grid[0], grid[1] - 30 }, Units(dump, "jumo").Single().Body);
					Assert.Equal(7, Mana(dump));

					// shield: a buff on the trolls
					dump = Last(session.Run("wait 2.5", "tap shield", "dump"));
					trolls = Units(dump, "jumo").Single();
					dump = Last(session.Run(Tap(trolls.Body), "wait 1.5", "dump"));
					Assert.Contains("Buff:mofadun", dump);
					Assert.Equal(5, Mana(dump));

					// resurrect: once the trolls have lost some, the fallen come back
					dump = session.WaitFor(d => Units(d, "jumo").Single().Count < 10, 10);
					trolls = Units(dump, "jumo").Single();
					dump = Last(session.Run("wait 1", "tap resurrect", Tap(trolls.Body), "wait 1.5", "dump"));
					Assert.True(Units(dump, "jumo").Single().Count > trolls.Count);
					Assert.Equal(0, Mana(dump));
					// the fireballs' shakes (the hero's and the boss's) have put the map back
					Assert.Matches(@"MapToCity Map @\(-?0,0\)", dump);
				}
				Assert.Contains("[audio] oneshot sounds/spell-fireballB", session.All);
				Assert.Contains("[audio] oneshot sounds/spell-teleportB", session.All);
				Assert.Contains("[audio] oneshot sounds/spell-shield", session.All);
				Assert.Contains("[audio] oneshot sounds/spell-resurrectB", session.All);
				Assert.DoesNotContain("[exception]", session.All);
			}
		}

		[Fact]
		public void SpellsAreRefusedOnAWrongTargetDuringTheCoolDownOrWithoutMana()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(Trolls.Concat(new[] { "spells=[\"resurrect\",\"lightning\",\"fireball\"]", "mana=7" }).ToArray()));
				Session session;
				using (session = new Session(host)) {
					var dump = Last(session.Run(Script(Continue, WalkEast, "tap jingong", "wait 0.1", "dump")));
					var trolls = Units(dump, "jumo").Single();
					var peasants = Units(dump, "nongmin").Single();

					// resurrect needs fallen creatures: on the whole troop nothing is cast, and a second tap on the spell gives it up
					dump = Last(session.Run("tap resurrect", Tap(trolls.Body), "dump"));
					Assert.Contains("BBFlashMovie xuanding", dump);
					Assert.Equal(7, Mana(dump));
					dump = Last(session.Run("tap resurrect", "dump"));
					Assert.DoesNotContain("BBFlashMovie xuanding", dump);

					// lightning is cast; for its cool-down of 4 seconds no spell can be chosen
					dump = Last(session.Run("tap lightning", Tap(peasants.Body), "wait 0.5", "tap fireball", "dump"));
					// Lightning costs 4, so 7 leaves 3.
					Assert.Equal(3, Mana(dump));
					Assert.DoesNotContain("BBFlashMovie xuanding", dump);

					// then a spell is chosen, unless it costs more mana than is left
					dump = Last(session.Run("wait 4", "tap resurrect", "dump"));
					Assert.DoesNotContain("BBFlashMovie xuanding", dump);
					dump = Last(session.Run("tap fireball", "dump"));
					Assert.Contains("BBFlashMovie xuanding", dump);
				}
				Assert.Contains("[audio] oneshot sounds/spell-lightningA", session.All);
				Assert.DoesNotContain("[exception]", session.All);
			}
		}

		[Fact]
		public void EscapeKeepsTheLossesAndCancelResumes()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(LandEnemy.Concat(new[] { "army=[{\"type\":\"5\",\"num\":8}]" }).ToArray()));
				Session session;
				using (session = new Session(host)) {
					// the pause dialog stops the battle
					var dump = Last(session.Run(Script(Continue, WalkUp, "tap jingong", "wait 1", "tap taopao", "dump")));
					Assert.Contains("BattlePauseDialog ", dump);
					var peasants = Units(dump, "nongmin").First();
					dump = Last(session.Run("wait 1", "dump"));
					// While paused the units do not move, so the body is unchanged after a second.
					Assert.Equal(peasants.Body, Units(dump, "nongmin").First().Body);

					// CANCEL: the battle goes on
					dump = Last(session.Run("tap CANCEL", "wait 1", "dump"));
					Assert.DoesNotContain("BattlePauseDialog ", dump);
					Assert.NotEqual(peasants.Body, Units(dump, "nongmin").First().Body);

					// ESCAPE after some losses: back on the map with what is left
					dump = session.WaitFor(d => Units(d, "nongmin").First().Count < 8, 10);
					int left = Units(dump, "nongmin").First().Count;
					Assert.True(left > 0);
					dump = Last(session.Run("tap taopao", "tap ESCAPE", "wait 4", "dump"));
					Assert.Contains("MapMain ", dump);
					// The save keeps only the survivors, with the type unchanged.
					Assert.Equal("5:" + left, Army(Json(host.File_("hero.txt"))));
					Assert.DoesNotContain("\"beaten\":true", host.File_("010.txt"));
				}
				Assert.DoesNotContain("[exception]", session.All);
			}
		}

		// the money of the win dialog (its first "+N")
		static int Gold(string dump)
		{
			// A dump without the win dialog makes IndexOf give -1, and Substring throws.
			return int.Parse(Regex.Match(dump.Substring(dump.IndexOf("BattleWinDialog ")), "text=\"\\+(\\d+)\"").Groups[1].Value);
		}

		[Fact]
		public void WinGivesExpAndGoldAndTheAdMore()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(LandEnemy));
				var output = host.Run(Script(Continue, WalkUp, "tap jingong", "wait 40", "dump", "tap watchTV", "wait 1", "dump", "tap DONE", "wait 4", "dump"));
				// Part 0 is the output before the first dump, so part n is the nth dump.
				var dumps = output.Split(new[] { "CCScene " }, StringSplitOptions.None);
				int gold = Gold(dumps[1]);
				// the ad stand-in shows an ad; it adds 30% to the gold
				Assert.Contains("[ad] shown", output);
				// The ad adds 30%. For example, 50 gold becomes 65.
				Assert.Equal((int)Math.Round(gold * 1.3), Gold(dumps[2]));
				// back on the map with the exp and the gold, the enemy beaten
				Assert.Contains("MapMain ", dumps[3]);
				var hero = Json(host.File_("hero.txt"));
				// Hero starts with 1000 money, so the save holds 1000 plus the gold after the ad.
				Assert.Equal(1000 + Gold(dumps[2]), hero.GetProperty("money").GetInt32());
				Assert.True(hero.GetProperty("exp").GetInt32() > 0);
				// This compares raw text, so the two flags must be saved next to each other in
				// this order.
				Assert.Contains("\"beaten\":true,\"adGoldFetched\":true", host.File_("010.txt"));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void ReplayFightsAgainAndTheAdIsOfferedOnce()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(LandEnemy));
				var output = host.Run(Script(Continue, WalkUp, "tap jingong", "wait 40", "dump", "tap watchTV", "wait 1", "tap REPLAY", "wait 3", "dump",
					"tap jingong", "wait 40", "dump"));
				var dumps = output.Split(new[] { "CCScene " }, StringSplitOptions.None);
				// The first win offers the ad. After a replay, the second win does not offer it
				// again.
				Assert.Contains("BBFlashMovie watchTV", dumps[1]);
				Assert.Contains("BattlePrepare ", dumps[2]);
				Assert.Contains("BattleWinDialog ", dumps[3]);
				Assert.DoesNotContain("BBFlashMovie watchTV", dumps[3]);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		// ten trolls and twenty archers take the city of boss 1
		static readonly string[] BossArmy = { "army=[{\"type\":\"6\",\"num\":10},{\"type\":\"7\",\"num\":20}]" };

		[Fact]
		public void TheBossCityFallsAndTheNextStageOpens()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(BossCity.Concat(BossArmy).ToArray()));
				// The dumps are taken on arrival, 3.2 seconds into the fight, after the ad, and
				// after the four NEXT taps.
				var output = host.Run(Script(Continue, WalkEast, "dump", "tap jingong", "wait 3.2", "dump", "wait 60", "tap watchTV", "wait 1", "tap DONE", "wait 5", "dump",
					"tap NEXT", "wait 0.5", "tap NEXT", "wait 0.5", "tap NEXT", "wait 0.5", "tap NEXT", "wait 5", "dump"));
				var dumps = output.Split(new[] { "CCScene " }, StringSplitOptions.None);
				// the city battle: two archer towers shoot (their arrows have no shooter), the boss casts
				Assert.Contains("BattleToCity ", dumps[1]);
				Assert.Equal(2, Regex.Matches(dumps[1], "BBFlashMovie jianta ").Count);
				Assert.Contains("Bullet Bullet @", dumps[2]);
				Assert.Contains("[audio] oneshot sounds/spell-fireballA", output);
				Assert.Contains("[audio] oneshot sounds/win", output);
				// the ad of a city gives a diamond, once
				Assert.Contains("[ad] shown", output);
				Assert.Contains("diamond 1", host.File_("store.txt"));
				// This is a raw text match, so the key order of boss1 in the save matters.
				Assert.Contains("\"boss1\":{\"hasEnemy\":false,\"diamondFetched\":true}", host.File_("010.txt"));
				// back on the map, the boss tells where the princess is, then the hero goes to stage 2
				Assert.Contains("NextStageDialog ", dumps[3]);
				Assert.Contains("MapMain ", dumps[4]);
				var hero = Json(host.File_("hero.txt"));
				Assert.Equal(2, hero.GetProperty("currentStage").GetInt32());
				Assert.Equal("020", hero.GetProperty("map").GetString());
				Assert.Equal(new[] { 2 }, hero.GetProperty("unlockedStages").EnumerateArray().Select(e => e.GetInt32()));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TheLastBossEndsTheStoryAndStartsNewGamePlus()
		{
			using (var host = new Host()) {
				// the boss city of 050 (boss 5, level 7) is east of the start (350,630)
				host.Write("hero.txt", Hero("position=\"{800,630}\"", "map=\"050\"", "currentStage=5", "unlockedStages=[2,3,4,5]",
					"army=[{\"type\":\"9\",\"num\":80},{\"type\":\"6\",\"num\":80}]"));
				// The four taps page through the story and lead to the home screen.
				var output = host.Run(Script(Continue, WalkEast, "tap jingong", "wait 90", "tap DONE", "wait 5", "dump",
					"tap 568 320", "wait 0.5", "tap 568 320", "wait 0.5", "tap 568 320", "wait 0.5", "tap 568 320", "wait 3", "dump"));
				var dumps = output.Split(new[] { "CCScene " }, StringSplitOptions.None);
				// the final level reaches the analytics tracker
				Assert.Contains("[analytics] event Level Finish 5 0", output);
				Assert.Contains("Story story", dumps[1]);
				// the home screen: CONTINUE in red for the next round
				Assert.Contains("Home ", dumps[2]);
				Assert.Contains("btn-continue.png @(568,288) 100x100 tint=255,0,0", dumps[2]);
				var hero = Json(host.File_("hero.txt"));
				Assert.Equal(1, hero.GetProperty("revolution").GetInt32());
				Assert.Equal(1, hero.GetProperty("currentStage").GetInt32());
				Assert.Empty(hero.GetProperty("unlockedStages").EnumerateArray());
				// The map save of 050 is deleted for the next round.
				Assert.Null(host.File_("050.txt"));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void LoseThenResurrectGoToTheShopAndRetreat()
		{
			using (var host = new Host()) {
				host.Write("hero.txt", Hero(LandEnemy.Concat(new[] { "army=[{\"type\":\"5\",\"num\":1}]", "resurrectScrollNum=1" }).ToArray()));
				// A single peasant loses within 30 seconds. The dumps that follow are: lost,
				// revived, lost again, the shop, back at the dialog, and the map.
				var output = host.Run(Script(Continue, WalkUp, "tap jingong", "wait 30", "dump",
					"tap RESURRECT", "wait 1", "dump", "wait 30", "dump",
					"tap RESURRECT", "wait 2", "dump", "tap EXIT", "wait 2", "dump",
					"tap RETREAT", "wait 4", "dump"));
				var dumps = output.Split(new[] { "CCScene " }, StringSplitOptions.None);
				// lost: a scroll revives the army and the battle goes on, until it is lost again
				Assert.Contains("BattleFailDialog ", dumps[1]);
				Assert.Contains("text=\"x1\"", dumps[1]);
				Assert.Contains("[audio] oneshot sounds/ui-resurrect", output);
				Assert.DoesNotContain("BattleFailDialog ", dumps[2]);
				// The revived army is the one that entered the battle, a single peasant.
				Assert.Equal(1, Units(dumps[2], "nongmin").First().Count);
				Assert.Contains("text=\"x0\"", dumps[3]);
				// no scroll left: the shop, and back to the dialog
				Assert.Contains("ShopScene ", dumps[4]);
				Assert.Contains("BattleFailDialog ", dumps[5]);
				// retreat: the stage starts again with the first army
				Assert.Contains("MapMain ", dumps[6]);
				var hero = Json(host.File_("hero.txt"));
				// The stage's start army and position are Hero's defaults, not what entered the
				// battle.
				Assert.Equal("5:3,7:2", Army(hero));
				Assert.Equal("{1450,930}", hero.GetProperty("position").GetString());
				Assert.Equal(0, hero.GetProperty("resurrectScrollNum").GetInt32());
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void SeaBattleIsFoughtFromABoat()
		{
			using (var host = new Host()) {
				// a boat moored on the coast below the hero; the water enemy (level 2) is down in the sea at (1350,130)
				host.Write("010.txt", "{\"boats\":[{\"position\":\"{1350,350}\",\"flipX\":false}]}");
				host.Write("hero.txt", Hero("position=\"{1350,470}\"", "army=[{\"type\":\"2\",\"num\":6},{\"type\":\"7\",\"num\":4}]"));
				// The first drag walks onto the boat and the second sails out to the enemy.
				var output = host.Run(Script(Continue, "drag 568 320 568 220 0.6", "wait 2", "drag 568 320 568 220 1.5", "wait 5", "dump",
					"tap jingong", "wait 60", "tap DONE", "wait 4"));
				Assert.Contains("[audio] oneshot sounds/boat", output);
				Assert.Contains("BattleToSea ", output);
				Assert.Contains("BlockLayerToSea ", output);
				Assert.Contains("[audio] oneshot sounds/win", output);
				Assert.Contains("\"1-13\":{\"beaten\":true", host.File_("010.txt"));
				Assert.DoesNotContain("[exception]", output);
			}
		}
	}
}
