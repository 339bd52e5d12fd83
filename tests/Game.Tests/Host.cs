using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
	// Starts the game the way a player does: the host program (stubs/Player) with a save folder and a script of commands.
	public sealed class Host : IDisposable
	{
		public readonly string Save = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		public Host()
		{
			Directory.CreateDirectory(Save);
		}

		public string Run(params string[] commands)
		{
			var script = Path.Combine(Save, "script.txt");
			File.WriteAllLines(script, commands);
			var player = typeof(Player).Assembly.Location;
			var info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --save \"{1}\" \"{2}\"", player, Save, script)) {
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = Path.GetDirectoryName(player),
			};
			using (var process = Process.Start(info)) {
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Errors = error.Result;
				return output;
			}
		}

		public string Errors;

		public void Write(string name, string text)
		{
			File.WriteAllText(Path.Combine(Save, name), text);
		}

		public string File_(string name)
		{
			var path = Path.Combine(Save, name);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public void Dispose()
		{
			Directory.Delete(Save, true);
		}
	}
}
