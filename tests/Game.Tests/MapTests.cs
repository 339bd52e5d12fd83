/*
 * Tests for the world map. Each one builds a hero save from Saves.Hero, edits it, writes it and
 * continues from the home menu, so the map opens at the saved position. Taps, drags and dumps
 * follow, then assertions on the output and on hero.txt and 010.txt. At composes position edits
 * for Continue; walk turns a direction into a drag, and position reads the saved spot back. The
 * hero is drawn at the screen centre (568,320), and screen y grows upward. A map point dx,dy from
 * the hero therefore appears at (568+dx, 320+dy).
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static Game.Tests.Saves;

namespace Game.Tests
{
	// The world map and its screens.
	public class MapTests
	{
		// a saved hero, changed, and continued: the map opens at the hero's position
		public static string Continue(Host host, Action<JsonObject> edit, params string[] commands)
		{
			// Hero() with no changes gives the default save; AsObject allows setting fields by
			// name.
			var hero = JsonNode.Parse(Hero()).AsObject();
			// The edit runs before the game starts, so it may also write other files, such as
			// 010.txt.
			edit(hero);
			host.Write("hero.txt", hero.ToJsonString());
			// Script flattens the fixed opening and the caller's commands into one list.
			return host.Run(Script("wait 3", "tap btn-continue.png", "wait 4", commands));
		}

		public static Action<JsonObject> At(float x, float y, Action<JsonObject> more = null)
		{
			return hero => {
				// The doubled braces produce literal braces; At(450, 930) gives "{450,930}".
				hero["position"] = string.Format("{{{0},{1}}}", x, y);
				if (more != null) {
					more(hero);
				}
			};
		}

		/// <summary>
		/// The file must exist, since File_ returns null for a missing one.
		/// </summary>
		public static JsonNode Saved(Host host, string file)
		{
			return JsonNode.Parse(host.File_(file));
		}

		/// <summary>
		/// Each row gives the stage, the map, the expected music and the expected layer names
		/// separated by |; map 011 is the cave of stage 1.
		/// </summary>
		[Theory]
		[InlineData(1, "010", "forest", "SeaLayer Sea|WaveLayer Wave")]
		[InlineData(2, "020", "ice", "SeaLayer Sea|SnowLayer")]
		[InlineData(3, "030", "desert", "SeaLayer Sea|WaveLayer Wave")]
		[InlineData(4, "040", "sky", "CloudLayer Cloud|CloudCLayer Wave")]
		[InlineData(5, "050", "fire", "FireLayer Fire|FireWaveLayer Wave|FireGreyLayer")]
		[InlineData(1, "011", "cave", "FireLayer Fire|CaveWaveLayer Wave")]
		public void EachThemeOpensItsWorldMap(int stage, string map, string theme, string layers)
		{
			using (var host = new Host()) {
				var output = Continue(host, hero => { hero["currentStage"] = stage; hero["map"] = map; }, "dump");
				Assert.Contains("[audio] play musics/" + theme, output);
				foreach (var layer in layers.Split('|')) {
					Assert.Contains(layer, Last(output));
				}
				Assert.Contains("CCNodeRGBA Hero @(", Last(output));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		/// <summary>
		/// Drags 100 px from the centre and holds for the given time; any direction other than up,
		/// down or left goes right. Up is 420 because screen y grows upward.
		/// </summary>
		static string walk(string direction, float seconds)
		{
			var to = direction == "up" ? "568 420" : direction == "down" ? "568 220" : direction == "left" ? "468 320" : "668 320";
			return string.Format("drag 568 320 {0} {1}", to, seconds);
		}

		static float[] position(Host host)
		{
			// Strips the braces from "{x,y}" and splits at the comma; the invariant culture keeps
			// the parse independent of the machine's language.
			var p = Saved(host, "hero.txt")["position"].GetValue<string>().Trim('{', '}').Split(',');
			return new[] { float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture) };
		}

		[Fact]
		public void TheHeroWalksOnLandAndIsStoppedByTreesWaterAndAClosedFort()
		{
			using (var host = new Host()) {
				// from the street of map 010: up into the north-west tree wall (row 5, y 1400-1500)
				Continue(host, At(450, 930), walk("up", 4), "quit");
				var p = position(host);
				Assert.InRange(p[1], 1200, 1399);

				// down to the sea (rows 16-19, y below 400)
				Continue(host, At(850, 930), walk("down", 4), "quit");
				Assert.InRange(position(host)[1], 400, 600);

				// up into the fort's passage, closed while its city boss1 holds enemies
				Continue(host, At(2200, 930), walk("up", 4), "quit");
				Assert.InRange(position(host)[1], 1300, 1500);
				// Marks boss1 as cleared; the next run reads this map save, and the same walk then
				// gets through.
				host.Write("010.txt", "{\"cities\":{\"boss1\":{\"hasEnemy\":false,\"diamondFetched\":false}}}");
				host.Run("wait 3", "tap btn-continue.png", "wait 4", walk("up", 4), "quit");
				Assert.InRange(position(host)[1], 1600, 2000);
			}
		}

		[Fact]
		public void TheHeroBoardsABoatAndLeavesItOnTheShore()
		{
			using (var host = new Host()) {
				// The edit writes a boat 120 below the hero (350 against 470), so a one-second
				// walk down reaches it. Boarding puts SHIP under the hero node and takes the boat
				// out of the map save.
				var output = Continue(host, At(850, 470, hero => host.Write("010.txt", "{\"boats\":[{\"position\":\"{850,350}\",\"flipX\":false}]}")), walk("down", 1), "wait 1", "dump", "quit");
				Assert.Contains("CCNodeRGBA Hero @(568,320) 0x0\n            BBFlashMovie SHIP", Last(output));
				Assert.Equal("[]", Saved(host, "010.txt")["boats"].ToJsonString());
				Assert.InRange(position(host)[1], 300, 400);

				// Walking back up onto land shows the hero on foot again and leaves one boat in
				// the map save.
				output = host.Run("wait 3", "tap btn-continue.png", "wait 4", walk("up", 1.5f), "wait 1", "dump", "quit");
				Assert.Contains("BBFlashMovie zhujie", Last(output));
				Assert.InRange(position(host)[1], 400, 600);
				Assert.Single(Saved(host, "010.txt")["boats"].AsArray());
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TappingAnEnemyOrABesiegedCityShowsItsArmy()
		{
			using (var host = new Host()) {
				// the land enemy of 010 is at (650,1230), 230 px above the hero
				var output = Continue(host, At(650, 1000), "tap 568 550", "wait 1", "dump");
				Assert.Contains("BBFlashMovie dfxingxib", Last(output));
				Assert.Contains("BBFlashMovie touxiang", Last(output));

				// the boss city of 010, held by the enemy; near the map's east edge it is drawn at (986,360)
				output = Continue(host, At(2600, 930), "tap zhucheng", "wait 1", "dump");
				// The trailing space keeps this from matching dfxingxib, the movie shown for the
				// land enemy.
				Assert.Contains("BBFlashMovie dfxingxi ", Last(output));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TheHeroBarShowsTheHerosStatistics()
		{
			using (var host = new Host()) {
				// Only the second dump, after tapping the leadership bar, shows the description;
				// the first must not.
				var output = Continue(host, At(650, 1000, hero => hero["leadership"] = 77), "tap toulan", "wait 1", "dump", "tap shuxinglan", "wait 1", "dump");
				Assert.DoesNotContain("per level", output.Split("CCScene scene")[1]);
				var dump = Last(output);
				Assert.Contains("text=\"LEADERSHIP\"", dump);
				Assert.Contains("text=\"77\"", dump);
				Assert.Contains("text=\"Adds 10% damage to your army per level.\"", dump);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void AUnitsCardShowsItAndItCanBeDismissedUnlessItIsTheLast()
		{
			using (var host = new Host()) {
				// Dismissing the type 5 troop leaves only type 7 in the save.
				var output = Continue(host, At(650, 1000), "tap tou01", "wait 1", "dump", "tap DISMISS", "wait 1", "tap YES", "wait 1", "quit");
				Assert.Contains("text=\"HP: 6\"", output);
				Assert.Equal("[{\"type\":\"7\",\"num\":2}]", Saved(host, "hero.txt")["army"].ToJsonString());

				// With one troop left, DISMISS is tinted red and tapping it leaves the army
				// unchanged.
				output = host.Run("wait 3", "tap btn-continue.png", "wait 4", "tap tou01", "wait 1", "dump", "tap DISMISS", "wait 1", "quit");
				Assert.Contains("text=\"DISMISS\" tint=255,0,0", Last(output));
				Assert.Equal("[{\"type\":\"7\",\"num\":2}]", Saved(host, "hero.txt")["army"].ToJsonString());
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TheBackpackShowsScrollsAndEquipment()
		{
			using (var host = new Host()) {
				var output = Continue(host, At(650, 1000, hero => {
					hero["resurrectScrollNum"] = 2;
					hero["equops"] = new JsonArray("toukui");
				}), "tap beibao", "wait 1", "tap ge02", "wait 1", "dump");
				var dump = Last(output);
				Assert.Contains("BBFlashMovie beibao", dump);
				// The count of 2 comes from resurrectScrollNum and shows beside ge01; tapping ge02
				// shows the helmet's name.
				Assert.Matches("ge01 .*\n +BitmapLabel .* text=\"2\"", dump);
				Assert.Contains("text=\"Iron Helmet\"", dump);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TheSpellBookShowsTheSpellsLearnedAndTheirCost()
		{
			using (var host = new Host()) {
				var output = Continue(host, At(650, 1000, hero => hero["spells"] = new JsonArray("fireball")), "tap shu", "wait 1", "tap fa01", "wait 1", "dump");
				var dump = Last(output);
				Assert.Contains("text=\"Fireball\"", dump);
				Assert.Contains("text=\"mana:3\"", dump);
				// five slots by default, the rest locked
				Assert.Contains("fa05 @(658,475) 60x60 frame=0/2", dump);
				Assert.Contains("fa06 @(748,475) 60x60 frame=1/2", dump);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void ThePortalTakesTheHeroToAnUnlockedStage()
		{
			using (var host = new Host()) {
				// Only stage 2 is unlocked: tapping world03 must not travel, and world02 opens the
				// ice map.
				var output = Continue(host, At(650, 1000, hero => hero["unlockedStages"] = new JsonArray(2)), "tap lushi", "wait 1", "tap world03", "wait 1", "tap world02", "wait 4", "quit");
				Assert.Contains("[audio] play musics/ice", output);
				Assert.DoesNotContain("musics/desert", output);
				var hero = Saved(host, "hero.txt");
				Assert.Equal(2, hero["currentStage"].GetValue<int>());
				Assert.Equal("020", hero["map"].GetValue<string>());
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void LevellingUpOffersTwoSkillsAndRaisesTheOneChosen()
		{
			using (var host = new Host()) {
				// Exp 60 is enough for one level. The message counts levels from 1, while the
				// save, starting at lv 0, stores 1.
				var output = Continue(host, At(650, 1000, hero => hero["exp"] = 60), "dump", "tap shuxing01", "wait 1", "quit");
				Assert.Contains("text=\"You reached level 2.\"", output);
				var hero = Saved(host, "hero.txt");
				Assert.Equal(1, hero["lv"].GetValue<int>());
				Assert.Equal(1, hero["skills"].AsObject().Sum(s => s.Value.GetValue<int>()));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TheTutorialTakesFourTapsAndThePauseMenuShowsTheHints()
		{
			using (var host = new Host()) {
				// The first dump, after the story, and the second, after three more taps, still
				// show the tutorial; the fourth tap removes it. The last dump is the pause menu.
				var output = host.Run(Script(HomeTests.NewGame, HomeTests.StoryToMap(6), "dump", HomeTests.StoryToMap(3), "dump", "tap 568 320", "wait 1", "dump", "tap shezhi", "wait 1", "dump"));
				var dumps = output.Split("CCScene scene");
				Assert.Contains("HelpLayerStepByStep", dumps[1]);
				Assert.Contains("HelpLayerStepByStep", dumps[2]);
				Assert.DoesNotContain("HelpLayerStepByStep", dumps[3]);
				Assert.Contains("text=\"Clock of the week \\nYou get money every week.\"", dumps[4]);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void EachWeekPaysTheSalaryAndRefillsTheCamps()
		{
			using (var host = new Host()) {
				var output = Continue(host, At(650, 1000, hero => {
					// The old lastSalaryTime makes a week due at once. Camp 12-10 starts with one
					// monster so that a refill shows as a higher count.
					hero["lastSalaryTime"] = "1/1/2020 00:00:00";
					host.Write("010.txt", "{\"camps\":{\"12-10\":{\"monster\":\"5\",\"count\":1}}}");
				}), "dump", "tap okok", "wait 1", "quit");
				Assert.Contains("text=\"Astrologers proclaim week of the\"", output);
				Assert.Contains("[audio] oneshot sounds/newday", output);
				// Starting money 1000 plus the salary of 100 from the Hero save.
				Assert.Equal(1100, Saved(host, "hero.txt")["money"].GetValue<int>());
				Assert.True(Saved(host, "010.txt")["camps"]["12-10"]["count"].GetValue<int>() > 1);
				Assert.DoesNotContain("[exception]", output);

				// the same save continued on a device set to another language (Thai, with its own calendar): the week just paid is not paid again
				var paid = Saved(host, "hero.txt")["lastSalaryTime"].GetValue<string>();
				// Culture applies to every later Run of this host.
				host.Culture = "th_TH.UTF-8";
				output = host.Run(Script("wait 3", "tap btn-continue.png", "wait 4", "dump", "quit"));
				Assert.DoesNotContain("Astrologers proclaim", output);
				Assert.Equal(1100, Saved(host, "hero.txt")["money"].GetValue<int>());
				Assert.Equal(paid, Saved(host, "hero.txt")["lastSalaryTime"].GetValue<string>());
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void AWeekMayBringAWorldStrikeThatBesiegesAFriendlyCity()
		{
			using (var host = new Host()) {
				// the strike is rolled among the unlocked stages; with the host's seeded random numbers it falls on stage 2 here
				var output = Continue(host, hero => {
					hero["currentStage"] = 2;
					hero["map"] = "020";
					hero["unlockedStages"] = new JsonArray(2);
					hero["lastSalaryTime"] = "1/1/2020 00:00:00";
				}, "dump", "tap okok", "wait 1", "quit");
				Assert.Contains("text=\"HELP! FROZEN LANDS IS UNDER ATTACK!\"", output);
				// WORLD_STRIKE holds the stage number that was struck.
				Assert.Equal(2, Saved(host, "hero.txt")["WORLD_STRIKE"].GetValue<int>());

				// a strike on the hero's stage puts its friendly city under siege: its quest mark shows, and a tap shows the army
				output = Continue(host, At(650, 900, hero => hero["WORLD_STRIKE"] = 1), "dump", "tap zhucheng", "wait 1", "dump");
				// The first dump, before any tap, must show the quest mark under the city.
				Assert.Matches("zhucheng .*\n +BBFlashMovie misson", output.Split("CCScene scene")[1]);
				Assert.Contains("BBFlashMovie dfxingxi ", Last(output));
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void TheClockOpensTheMinimapExceptInACave()
		{
			using (var host = new Host()) {
				// Exit must return from the minimap to the world map.
				var output = Continue(host, At(650, 1000), "tap zhouqi", "wait 3", "dump", "tap exit", "wait 3", "dump");
				var dumps = output.Split("CCScene scene");
				Assert.Contains("MiniMapScene", dumps[1]);
				Assert.Contains("head_zhujue", dumps[1]);
				Assert.Contains("MapMain", dumps[2]);

				// Map 011 is a cave, so the clock shows a message instead of the minimap.
				output = Continue(host, hero => hero["map"] = "011", "tap zhouqi", "wait 1", "dump");
				Assert.Contains("You try to open the map, but you can't see anything in the dark dungeon.", Last(output));
				Assert.DoesNotContain("MiniMapScene", output);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		[Fact]
		public void ThePauseMenuTogglesTheSoundAndQuitsHomeAfterSaving()
		{
			using (var host = new Host()) {
				// The short walk left changes the position, so the quit must save it along with
				// the sound setting.
				var output = Continue(host, At(650, 1000), walk("left", 0.5f), "tap shezhi", "wait 1", "tap shengyin", "wait 0.5", "tap tuichu", "wait 3", "dump");
				Assert.Contains("[audio] stop musics/forest", output);
				Assert.Contains("Home", Last(output));
				Assert.Equal("{\"SOUND\":false}", host.File_("setting.txt"));
				// The hero started at x 650, so a value below 640 shows the walk was saved.
				Assert.True(position(host)[0] < 640);
				Assert.NotNull(host.File_("010.txt"));
				Assert.DoesNotContain("[exception]", output);
			}
		}
	}
}
