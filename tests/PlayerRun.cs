using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Game.Tests
{
	// Runs the start (player/) in its own process with typed commands, as a player would, and returns what it printed.
	public static class PlayerRun
	{
		public static string Run(string saveDir, params string[] commands)
		{
			return RunWith(null, saveDir, commands);
		}

		// The same with environment variables set for the start (e.g. SELVALIN_SERVER, FIREBASE_DEEP_LINK).
		public static string RunWith(System.Collections.Generic.IDictionary<string, string> env, string saveDir, params string[] commands)
		{
			return RunFrom(AppContext.BaseDirectory, env, saveDir, commands);
		}

		// The same from another folder holding the start's binaries and Resources (e.g. a copy with other data files).
		public static string RunFrom(string dir, System.Collections.Generic.IDictionary<string, string> env, string saveDir, params string[] commands)
		{
			var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(dir, "Player.dll") + "\" \"" + saveDir + "\"")
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
				UseShellExecute = false, WorkingDirectory = dir,
			};
			if (env != null) foreach (var e in env) psi.Environment[e.Key] = e.Value;
			using (var p = Process.Start(psi))
			{
				var err = p.StandardError.ReadToEndAsync();
				p.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
				p.StandardInput.Close();
				var output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output + err.Result;
			}
		}

		// What each `show` printed, in order.
		public static string[] Screens(string output)
		{
			return output.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
		}

		// Taps the cells one by one, apart enough not to count as double taps, each given time for the camera to follow the selection.
		public static IEnumerable<string> Cells(params string[] cells)
		{
			return cells.SelectMany(c => new[] { "cell " + c, "wait 0.3" });
		}

		// Plays the level from its node and wins it at once with the cheat button, back to the menu.
		public static IEnumerable<string> Win(string level)
		{
			return new[] { "click Node_" + level, "wait 1", "click Start", "wait 1", "click BtnCheat", "wait 1", "click Menu", "wait 3" };
		}

		public static string NewSaveDir()
		{
			var dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
