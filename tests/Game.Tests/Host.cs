using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Game.Tests
{
	// Starts the game the way a player does: the host program (stubs/Player) with a save folder and a script of commands.
	public sealed class Host : IDisposable
	{
		/// <summary>
		/// Each Host has its own folder, so tests do not share saves. Only the files in it carry
		/// state from one Run to the next.
		/// </summary>
		public readonly string Save = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		public Host()
		{
			Directory.CreateDirectory(Save);
		}

		public string Run(params string[] commands)
		{
			var script = Path.Combine(Save, "script.txt");
			// The script is rewritten on every Run. Each Run starts a new player process.
			File.WriteAllLines(script, commands);
			var player = typeof(Player).Assembly.Location;
			var info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --save \"{1}\" \"{2}\"", player, Save, script)) {
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = Path.GetDirectoryName(player),
			};
			if (Culture != null) {
				// LC_ALL sets the player's culture only, not the culture of this test process.
				info.Environment["LC_ALL"] = Culture;
			}
			using (var process = Process.Start(info)) {
				// Standard error is read in the background while standard output is read, so
				// neither pipe can fill and block the player.
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Errors = error.Result;
				return output;
			}
		}

		public string Errors;

		// the device's language for the runs that follow (LC_ALL), or null for the machine's
		public string Culture;

		public void Write(string name, string text)
		{
			File.WriteAllText(Path.Combine(Save, name), text);
		}

		public string File_(string name)
		{
			var path = Path.Combine(Save, name);
			// A file the game has not written gives null.
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public void Dispose()
		{
			Directory.Delete(Save, true);
		}
	}

	// what the tests write and read: saves, scripts, dumps
	public static class Saves
	{
		// a saved hero as a new game leaves it (not the first run, so no help), with the given changes (values in JSON); no lastSalaryTime, so the weekly clock starts now
		public static string Hero(params string[] changes)
		{
			var hero = JsonNode.Parse("{\"lv\":0,\"exp\":0,\"position\":\"{1450,930}\",\"map\":\"010\",\"flip\":false,\"money\":1000,\"mana\":10,\"spellPower\":60,"
				+ "\"leadership\":50,\"attack\":1,\"defense\":1,\"salary\":100,\"tactic\":1,\"diplomacy\":1,\"maxSpellNum\":5,\"currentStage\":1,"
				+ "\"visistedSNS\":false,\"visistedRate\":false,\"resurrectScrollNum\":0,\"revolution\":0,\"startStory\":false,\"WORLD_STRIKE\":0,"
				+ "\"CURRENT_ENEMY_LEVEL\":1,\"FIRST_TIME_STATUS\":false,\"SAVE_VERSION\":\"1.0\",\"skills\":{\"Attack\":0,\"Defense\":0,\"Diplomacy\":0,"
				+ "\"Mana\":0,\"Economy\":0,\"Spell Power\":0,\"Tactic\":0},\"army\":[{\"type\":\"5\",\"num\":3},{\"type\":\"7\",\"num\":2}],"
				+ "\"arrangedItems\":[],\"equops\":[],\"arrangedSpells\":[],\"spells\":[],\"unlockedStages\":[],\"seed\":1646}");
			// Each change is split at its first '=', so a value may itself hold '='. A change
			// without '=' throws.
			foreach (var change in changes) {
				int eq = change.IndexOf('=');
				// The value is parsed as JSON, so strings need their quotes, as in
				// position="{650,1100}". A key not in the base is added.
				hero[change.Substring(0, eq)] = JsonNode.Parse(change.Substring(eq + 1));
			}
			return hero.ToJsonString();
		}

		// commands and lists of commands, in order
		public static string[] Script(params object[] parts)
		{
			// Any part that is neither a string nor a string[] throws InvalidCastException.
			return parts.SelectMany(p => p is string ? new[] { (string)p } : (string[])p).ToArray();
		}

		public static JsonElement Json(string text)
		{
			return JsonDocument.Parse(text).RootElement;
		}

		public static string Army(JsonElement hero)
		{
			// Each troop is written as "type:num", joined by commas, for example "5:3,7:2".
			return string.Join(",", hero.GetProperty("army").EnumerateArray().Select(m => m.GetProperty("type").GetString() + ":" + m.GetProperty("num").GetInt32()));
		}

		// the last dump in an output
		public static string Last(string output)
		{
			int i = output.LastIndexOf("CCScene ");
			// The result runs from the last "CCScene " to the end, so anything printed after that
			// dump stays in. An output without a dump gives "".
			return i < 0 ? "" : output.Substring(i);
		}
	}
}
