// Languages: the menu's language list and switch, the defaults' languageOverride, and LocalizationHelper's editor tools.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SollaVik;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LanguageTests
	{
		[Fact]
		public void LanguageListShowsTheManifestsLanguagesAndPickingOneChangesTheTexts()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 6", "show", "click Settings/Open", "wait 1", "click Language", "wait 1", "show",
				"click Swedish", "wait 1", "show");
			// Text before the first "> show" is skipped, so s[0], s[1] and s[2] are the menu, the
			// language list and the menu after choosing Swedish.
			var s = output.Split("> show").Skip(1).ToArray();
			Assert.Contains("lockedInfoText: 0 of 10 stars", s[0]);
			Assert.Contains("[LanguagePanel]", s[1]);
			Assert.Contains("(English: English)", s[1]);
			Assert.Contains("(Swedish: Svenska)", s[1]);
			Assert.Contains("[MenuPanel]", s[2]);
			Assert.Contains("lockedInfoText: 0 av 10 stjärnor", s[2]);
		}

		// A copy of the start whose defaults set languageOverride: Swedish texts, and no language button in the menu.
		[Fact]
		public void LanguageOverrideInTheDefaultsIsObeyed()
		{
			var bin = PlayerRun.NewSaveDir();
			// The player, its libraries and its Resources are copied into a fresh folder, so
			// editing defaults.json there leaves the shared build untouched. NewSaveDir is used
			// here only to get an empty folder.
			foreach (var f in new[] { "Player.dll", "Player.deps.json", "Player.runtimeconfig.json", "Game.dll", "Stubs.dll", "Newtonsoft.Json.dll" })
				File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(bin, f));
			foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), "*", SearchOption.AllDirectories))
			{
				var to = Path.Combine(bin, Path.GetRelativePath(AppContext.BaseDirectory, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			var defaults = Path.Combine(bin, "Resources", "Data", "defaults.json");
			// The replacement needs this exact text in defaults.json. Without it the file stays
			// unchanged and the Swedish assertions fail.
			File.WriteAllText(defaults, File.ReadAllText(defaults).Replace("\"languageOverride\": \"Unknown\"", "\"languageOverride\": \"Swedish\""));

			var output = PlayerRun.RunFrom(bin, null, PlayerRun.NewSaveDir(), "wait 6", "click Settings/Open", "wait 1", "show");
			Assert.Contains("lockedInfoText: 0 av 10 stjärnor", output);
			Assert.Contains("(Achievements)", output);
			Assert.DoesNotContain("(Language)", output);
		}

		// The editor tools work in <working directory>/Assets/Resources/Localization, fixed on first use: a copy of the
		// shipped files there.
		[Fact]
		public void HelperValidatesListsOrphanIdsAndReadsAndWritesTheFiles()
		{
			var cwd = Directory.GetCurrentDirectory();
			// The static constructor is forced to run while a temporary folder is the working
			// directory, then the directory is restored. .NET runs a class constructor at most
			// once, so if LocalizationHelper was already used in this process, localizationDir
			// keeps its earlier value.
			Directory.SetCurrentDirectory(PlayerRun.NewSaveDir());
			RuntimeHelpers.RunClassConstructor(typeof(LocalizationHelper).TypeHandle);
			Directory.SetCurrentDirectory(cwd);
			var dir = LocalizationHelper.localizationDir;
			Directory.CreateDirectory(dir);
			foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Localization")))
				File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);

			Assert.True(LocalizationHelper.Validate());
			var manifest = LocalizationHelper.ReadManifest();
			var swedish = LocalizationHelper.GetLocals(manifest.GetDefinition(SystemLanguage.Swedish));
			Assert.Equal("Starta", swedish.localized[1012]);
			LocalizationHelper.WriteLocals(swedish.Add(9999, "Bara på svenska"), "sv.json");
			// Once ID 9999 exists only in sv.json, validation fails, and that ID is reported as an
			// orphan against all languages together.
			Assert.False(LocalizationHelper.Validate());
			Assert.Equal(new[] { 9999 }, LocalizationHelper.GetOrphanIDs(LocalizationHelper.GetLocals(manifest.GetDefinitions())));

			var german = new LanguageDefinition().SetLanguage(SystemLanguage.German).SetName("Deutsch").SetFile("de.json");
			LocalizationHelper.WriteManifest(new LocalizationManifest(manifest.GetDefinitions().Append(german).ToArray()));
			Assert.Equal("Deutsch", LocalizationHelper.ReadManifest().GetDefinition(SystemLanguage.German).name);
			// The manifest lists de.json but no such file was written, so GetLocals for German
			// returns null.
			Assert.Null(LocalizationHelper.GetLocals(german));
		}
	}

	// Loc is a static facade: with the other tests that use the engine's statics.
	[Collection("Game")]
	public class LocTests
	{
		// The text's own subscribers, the no-op it starts with included.
		static int Subscribers(Localization loc, int id)
		{
			// Reflection reads Localization's private cache and the entry's private onChange
			// delegate. GetInvocationList counts each attached handler, the initial no-op
			// included.
			var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			var cache = (LocalizationCache)typeof(Localization).GetField("cache", flags).GetValue(loc);
			return ((Delegate)typeof(LocalEntry).GetField("onChange", flags).GetValue(cache.entries[id])).GetInvocationList().Length;
		}

		[Fact]
		public void SynchronousGetReturnsTheTextAndLeavesNoCallbackBehind()
		{
			var previous = Loc.instance;
			var loc = new Localization().Load(SystemLanguage.English);
			// The shared Loc instance is swapped in and restored before the asserts, so a failed
			// assert cannot leave it replaced.
			Loc.SetInstance(loc);
			var texts = Enumerable.Range(0, 3).Select(i => Loc.Get(1012)).ToArray();
			Loc.SetInstance(previous);
			Assert.Equal(new[] { "Start", "Start", "Start" }, texts);
			// A count of 1, only the starting no-op, shows that none of the three synchronous Get
			// calls left a handler on text 1012.
			Assert.Equal(1, Subscribers(loc, 1012));
		}
	}
}
