/*
 * Runs the game end to end against a level server process and checks three things: the player's
 * printed output, the server's log, and the files in the server's folder. LevelServerProcess is an
 * xUnit class fixture, so one server process serves every test in CommunityTests and is killed
 * when they finish. Tests put levels on the server with Seed, which posts a bundled level file the
 * way the game would. They then drive the player with scripted commands through Run or
 * PlayerRun.RunWith, passing the server address in the SELVALIN_SERVER environment variable.
 * Levels pile up on the shared server across tests, so each test works only with the hash it
 * seeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
	// The level server stand-in (stubs/LevelServer) on a free port, with its own folder.
	public class LevelServerProcess : IDisposable
	{
		/// <summary>
		/// Url ends with a slash, and Seed strips exactly this prefix from a level link to get the
		/// hash.
		/// </summary>
		public readonly string Url, Folder;
		readonly Process process;
		readonly StringBuilder log = new StringBuilder();
		static readonly HttpClient http = new HttpClient();

		public LevelServerProcess()
		{
			// Binding to port 0 lets the OS choose a free port. The listener is stopped straight
			// away so the server process can bind that same port.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			Folder = PlayerRun.NewSaveDir();
			var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "LevelServer.dll") + "\" " + port + " \"" + Folder + "\"")
				{ RedirectStandardOutput = true, UseShellExecute = false };
			process = Process.Start(psi);
			// Output lines arrive on a thread-pool thread. Both the append here and the Log getter
			// lock the same StringBuilder.
			process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			// This polls for up to 100 × 100 ms = 10 s until the server prints "listening". If
			// that line never appears, the constructor still returns, and the first request may
			// fail.
			for (int i = 0; i < 100 && !Log.Contains("listening"); i++) Thread.Sleep(100);
		}

		public string Log { get { lock (log) return log.ToString(); } }

		public string Run(params string[] commands)
		{
			// Each run gets a new save folder, so nothing saved by one run reaches the next. Only
			// the server's stored levels are shared between runs.
			return PlayerRun.RunWith(new Dictionary<string, string> { { "SELVALIN_SERVER", Url } }, PlayerRun.NewSaveDir(), commands);
		}

		// A call as the game makes it (signing in on the way); the reply's JSON.
		public JObject Post(string page, params string[] fields)
		{
			var form = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("auth", "true") };
			// Fields are read as name, value pairs. An odd count throws an
			// IndexOutOfRangeException at fields[i + 1].
			for (int i = 0; i < fields.Length; i += 2) form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
			var req = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new FormUrlEncodedContent(form) };
			// The page name travels in the P header, not the body. The server's log shows it as
			// "P=<page>", which the first test matches on.
			req.Headers.Add("P", page);
			// The call blocks on .Result. A reply that is not JSON makes JObject.Parse throw,
			// which fails the calling test.
			return JObject.Parse(http.Send(req).Content.ReadAsStringAsync().Result);
		}

		// Stores a bundled level under this name, with one more piece at the head of its stage if given and its residents'
		// opinions off on request; its hash.
		public string Seed(string name, string piece = null, bool showOpinions = true)
		{
			var data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "01_01_first_light.json"));
			// The piece is inserted by text replacement, so it needs the exact spacing "\"stage\":
			// [" in the bundled file. If that text is absent, the level is stored without the
			// piece and no error is raised.
			if (piece != null) data = data.Replace("\"stage\": [", "\"stage\": [" + piece + ",");
			if (!showOpinions) data = data.Replace("\"showOpinions\": true", "\"showOpinions\": false");
			var link = (string)Post("AddLevelData", "data", data, "name", name)["commands"][0]["value"];
			return link.Substring(Url.Length);
		}

		public void Dispose()
		{
			process.Kill();
			process.Dispose();
		}
	}

	/// <summary>
	/// The fixture is built once for the whole class, so the server start cost and its stored
	/// levels are shared by every test below.
	/// </summary>
	public class CommunityTests : IClassFixture<LevelServerProcess>
	{
		readonly LevelServerProcess server;

		public CommunityTests(LevelServerProcess server) { this.server = server; }

		[Fact]
		public void AuthenticatesAtStartAndKeepsTheSession()
		{
			server.Run("wait 6", "click Community", "wait 2");
			// These patterns are matched against the server's log. They check that the game's
			// sign-in went through and that the later list call reused that session.
			Assert.Matches("P= auth did-\\S+ -> 200", server.Log);
			Assert.Matches("P=list session of did-\\S+ -> 200", server.Log);
		}

		[Fact]
		public void UploadFromGameOverStoresTheLevelAndShowsItsLink()
		{
			var output = server.Run("wait 6", "click EditorBtn", "wait 2", "click ModalWindow/OK", "click EditorPlay", "wait 3",
				"click Start", "wait 1", "click BtnCheat", "wait 3", "click UploadButton", "wait 1", "show");
			// The server URL contains dots and colons, so it is regex-escaped. The hash is the run
			// of word characters after it on the LevelLink line.
			var hash = System.Text.RegularExpressions.Regex.Match(output, "LevelLink: " + Regex(server.Url) + "(\\w+)").Groups[1].Value;
			Assert.NotEqual("", hash);
			// The upload shows up in the server folder's levels.json under the hash read from the
			// screen and the player name LocalPlayer.
			Assert.Contains("\"hash\":\"" + hash + "\",\"name\":\"LocalPlayer\"", File.ReadAllText(Path.Combine(server.Folder, "levels.json")));
		}

		[Fact]
		public void ListsStoredLevelsPlaysOneFromItsCardAndSharesIt()
		{
			var hash = server.Seed("Card maker");
			// The card's buttons are addressed by the level hash, for example "<hash>/Link",
			// "<hash>/Share" and "<hash>/Play".
			var output = server.Run("wait 6", "click Community", "wait 2", "show", "click " + hash + "/Link", "alert OK",
				"click " + hash + "/Share", "click " + hash + "/Play", "wait 3", "show");
			Assert.Contains("ByLine: Av: Card maker", output);
			Assert.Contains("[UniPasteBoard] copied " + server.Url + hash, output);
			Assert.Contains("EXTRA_TEXT, I made this level for Balance - The future is electric: " + server.Url + hash, output);
			Assert.Contains("levelName: Community level", output);
		}

		[Fact]
		public void DeepLinkStartsTheLevelByItsHash()
		{
			var hash = server.Seed("Linked");
			var output = PlayerRun.RunWith(new Dictionary<string, string> { { "SELVALIN_SERVER", server.Url }, { "FIREBASE_DEEP_LINK", server.Url + hash } },
				PlayerRun.NewSaveDir(), "wait 6", "show");
			Assert.Contains("Trying to start level from hash: " + hash, output);
			Assert.Contains("levelName: Community level", output);
		}

		[Fact]
		public void ALinkedLevelWithAPieceThatHasNoPoolHereLoadsWithoutIt()
		{
			var hash = server.Seed("Bird", "{\"$type\": \"Zalvivo.Data.DecorDefinition\", \"_type\": \"DECOR, SMALL, BIRD\", \"_coord\": {\"x\": 18, \"y\": 15}}");
			var output = PlayerRun.RunWith(new Dictionary<string, string> { { "SELVALIN_SERVER", server.Url }, { "FIREBASE_DEEP_LINK", server.Url + hash } },
				PlayerRun.NewSaveDir(), "wait 6", "show");
			Assert.Contains("could not find a pool for SMALL, DECOR, BIRD", output);
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("levelName: Community level", output);
		}

		[Fact]
		public void VoteAfterPlayingChangesTheRating()
		{
			var hash = server.Seed("Voted");
			server.Run("wait 6", "click Community", "wait 2", "click " + hash + "/Play", "wait 3", "click Start", "wait 1",
				"click BtnCheat", "wait 3", "click VoteUp", "wait 1");
			// "top" is the list reply's array of cards. After a single up vote, the test expects a
			// rating of 100 and a vote count of 1.
			var card = server.Post("list")["top"].First(l => (string)l["hash"] == hash);
			Assert.Equal(100, (int)card["rating"]);
			Assert.Equal(1, (int)card["votes"]);
		}

		[Fact]
		public void ALevelWithoutOpinionsLeavesTheNextLevelsResidentsTheirIdleTime()
		{
			var hash = server.Seed("Quiet", showOpinions: false);
			var output = server.Run("wait 6", "click Community", "wait 2", "click " + hash + "/Play", "wait 3", "click Start", "wait 3",
				"click PauseButton", "click Menu", "wait 3", "click Node_01_01_first_light", "wait 1", "click Start", "wait 1.5", "show", "wait 1");
			// Only the last Start counts, which is the bundled level's. play[0] covers the 1.5 s
			// before show, and play[1] covers the 1 s after it.
			var play = output.Substring(output.LastIndexOf("> click Start")).Split("> show");
			// A resident speaks after 2 s without input, not sooner.
			Assert.DoesNotContain("Popup/Open", play[0]);
			Assert.Contains("Popup/Open on Consumer_Large", play[1]);
		}

		[Fact]
		public void RandomLevelLoadsAStoredOne()
		{
			server.Seed("Random");
			var output = server.Run("wait 6", "click Community", "wait 2", "click Random", "wait 3", "show");
			Assert.Contains("Trying to start level from hash: ", output);
			Assert.Contains("levelName: Community level", output);
		}

		[Fact]
		public void ServerDownGivesAlertsAndNoCrash()
		{
			// This test relies on nothing answering at this address, so every server call fails to
			// connect.
			var output = PlayerRun.RunWith(new Dictionary<string, string> { { "SELVALIN_SERVER", "http://127.0.0.1:9/" } }, PlayerRun.NewSaveDir(),
				"wait 6", "click EditorBtn", "wait 2", "click ModalWindow/OK", "click EditorPlay", "wait 3", "click Start", "wait 1",
				"click BtnCheat", "wait 3", "click UploadButton", "wait 2", "alert OK", "click Menu", "wait 2",
				"click Community", "wait 2", "click Random", "wait 2", "show");
			Assert.Contains("Alert: No internet - Could not connect to the internet [Retry] [OK]", output);
			// One tap on Community asks once: one alert.
			Assert.Single(output.Split('\n'), l => l.StartsWith("Alert: No connection - Could not get the community levels"));
			Assert.Contains("[CommunityPanel]", output);
			Assert.DoesNotContain("Exception", output);
		}

		// A server that answers every call with an HTML error page: the calls fail and the next ones still go out.
		[Fact]
		public void ErrorPageInsteadOfJsonGivesAnAlertAndLaterCallsStillGoOut()
		{
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			// The background thread answers every request with status 502 and an HTML body.
			// GetContext throws HttpListenerException after listener.Stop, which ends the loop.
			// IsBackground keeps the thread from holding the test process open.
			new Thread(() => {
				try {
					while (true) {
						var c = listener.GetContext();
						c.Response.StatusCode = 502;
						var body = Encoding.UTF8.GetBytes("<html><body>Bad Gateway</body></html>");
						c.Response.OutputStream.Write(body, 0, body.Length);
						c.Response.Close();
					}
				} catch (HttpListenerException) { }
			}) { IsBackground = true }.Start();
			var output = PlayerRun.RunWith(new Dictionary<string, string> { { "SELVALIN_SERVER", url } }, PlayerRun.NewSaveDir(),
				"wait 6", "click Community", "wait 2", "alert OK", "click Random", "wait 2");
			listener.Stop();
			Assert.Contains("Alert: No connection - Could not get the community levels", output);
			// Only output after "> click Random" is searched, so the parse failure has to come
			// from the later call, not the first one.
			Assert.Contains("SelvaLin: Failed to parse server response", output.Substring(output.IndexOf("> click Random")));
		}

		/// <summary>
		/// This helper is named Regex, which is why the class refers to
		/// System.Text.RegularExpressions.Regex by its full name.
		/// </summary>
		static string Regex(string s) { return System.Text.RegularExpressions.Regex.Escape(s); }
	}
}
