// Stand-in for the game's backend server (SelvaLin calls, LevelServer): answers the form posts the game sends to http://127.0.0.1:PORT/ and stores levels and votes (in memory and in FOLDER/levels.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace LevelServerStandIn
{
	// Usage: LevelServer [PORT (5055)] [FOLDER]. The page is the "P" header; fields come url-encoded or multipart.
	public static class Program
	{
		class Level
		{
			public string hash { get; set; }
			public string name { get; set; }
			public string data { get; set; }
			public string preview { get; set; }
			public string created { get; set; }
			public string device { get; set; }
			public Dictionary<string, int> votes { get; set; } = new Dictionary<string, int>();
		}

		static List<Level> levels = new List<Level>();
		static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		static readonly Random random = new Random();
		static string file, note;

		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
			if (args.Length > 1)
			{
				Directory.CreateDirectory(args[1]);
				file = Path.Combine(args[1], "levels.json");
				if (File.Exists(file)) levels = JsonSerializer.Deserialize<List<Level>>(File.ReadAllText(file));
			}
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("[LevelServer] listening on http://127.0.0.1:" + port + "/ with " + levels.Count + " levels");
			while (true)
			{
				var ctx = listener.GetContext();
				int status = 200;
				note = "";
				byte[] body;
				string contentType = "application/json";
				try
				{
					var path = ctx.Request.Url.AbsolutePath.Trim('/');
					if (ctx.Request.HttpMethod == "GET" && path.StartsWith("preview/"))
					{
						var level = Find(path.Substring(8));
						if (level == null || level.preview == null) { status = 404; body = new byte[0]; }
						else { body = Convert.FromBase64String(level.preview); contentType = "image/jpeg"; }
					}
					else
					{
						var reply = ctx.Request.HttpMethod == "POST" ? Answer(ctx.Request) : new Dictionary<string, object> { { "StatusCode", 200 }, { "message", "level server" } };
						status = (int)reply["StatusCode"];
						body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
					}
				}
				catch (Exception e)
				{
					status = 500;
					body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Dictionary<string, object> { { "StatusCode", 500 }, { "message", e.Message } }));
				}
				Console.WriteLine("[LevelServer] " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " P=" + ctx.Request.Headers["P"] + note + " -> " + status);
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = contentType;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
		}

		static Dictionary<string, object> Answer(HttpListenerRequest req)
		{
			var form = ReadForm(req);
			string page = req.Headers["P"] ?? "";
			string sid = req.Headers["SessionID"];
			string device;
			if (Field(form, "auth") == "true")
			{
				// did: base64 of the device's JSON ({"id":"did-..."}); without one the session is anonymous.
				device = "anonymous";
				var did = Field(form, "did");
				if (!string.IsNullOrEmpty(did))
					device = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(did))).RootElement.GetProperty("id").GetString();
				sid = NewId(24);
				sessions[sid] = device;
				note = " auth " + device;
			}
			else if (sid == null || !sessions.TryGetValue(sid, out device))
			{
				return Reply(401, "Unknown session");
			}
			else note = " session of " + device;
			var reply = Reply(200, "OK");
			reply["sid"] = sid;
			string baseUrl = "http://" + req.Url.Authority + "/";
			Level level;
			switch (page)
			{
				case "":
					if (form.ContainsKey("level"))
					{
						level = Find(Field(form, "level"));
						if (level == null) return Reply(404, "No such level");
						reply["type"] = 1;
						reply["hash"] = level.hash;
						reply["data"] = level.data;
						reply["image"] = level.preview == null ? "" : baseUrl + "preview/" + level.hash;
						reply["rating"] = Rating(level);
						reply["name"] = level.name;
						reply["created"] = level.created;
					}
					else
					{
						reply["token"] = NewId(16);
					}
					break;
				case "random":
					if (levels.Count == 0) return Reply(404, "No levels");
					reply["commands"] = new[] { Command("level", levels[random.Next(levels.Count)].hash) };
					break;
				case "vote":
					level = Find(Field(form, "levelID"));
					if (level == null) return Reply(404, "No such level");
					level.votes[device] = Field(form, "vote") == "1" ? 1 : 0;
					Save();
					reply["message"] = "Rating " + Rating(level) + "% of " + level.votes.Count;
					break;
				case "AddLevelData":
					if (string.IsNullOrEmpty(Field(form, "data"))) return Reply(400, "No level data");
					level = new Level { hash = NewId(15), name = Field(form, "name") ?? "", data = Field(form, "data"), device = device, created = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") };
					if (form.ContainsKey("preview")) level.preview = Convert.ToBase64String(form["preview"]);
					levels.Add(level);
					Save();
					reply["commands"] = new[] { Command("levelLink", baseUrl + level.hash) };
					break;
				case "list":
					reply["type"] = 2;
					reply["top"] = levels.OrderByDescending(Rating).Select(l => Card(l, baseUrl)).ToArray();
					reply["news"] = Enumerable.Reverse(levels).Select(l => Card(l, baseUrl)).ToArray();
					reply["user"] = levels.Where(l => l.device == device).Select(l => Card(l, baseUrl)).ToArray();
					break;
				default:
					return Reply(404, "Unknown page " + page);
			}
			return reply;
		}

		static Dictionary<string, object> Reply(int status, string message)
		{
			return new Dictionary<string, object> { { "StatusCode", status }, { "message", message } };
		}

		static Dictionary<string, string> Command(string key, string value)
		{
			return new Dictionary<string, string> { { "key", key }, { "value", value } };
		}

		static Dictionary<string, object> Card(Level l, string baseUrl)
		{
			return new Dictionary<string, object> { { "hash", l.hash }, { "name", l.name }, { "image", l.preview == null ? "" : baseUrl + "preview/" + l.hash },
				{ "rating", Rating(l) }, { "votes", l.votes.Count } };
		}

		// Percent of up votes.
		static int Rating(Level l)
		{
			return l.votes.Count == 0 ? 0 : 100 * l.votes.Values.Sum() / l.votes.Count;
		}

		static Level Find(string hash)
		{
			return levels.FirstOrDefault(l => l.hash == hash);
		}

		static string NewId(int length)
		{
			const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
			return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
		}

		static void Save()
		{
			if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(levels));
		}

		static string Field(Dictionary<string, byte[]> form, string name)
		{
			byte[] v;
			return form.TryGetValue(name, out v) ? Encoding.UTF8.GetString(v) : null;
		}

		// Fields of an application/x-www-form-urlencoded or multipart/form-data body, as WWWForm sends them.
		static Dictionary<string, byte[]> ReadForm(HttpListenerRequest req)
		{
			var form = new Dictionary<string, byte[]>();
			var ms = new MemoryStream();
			req.InputStream.CopyTo(ms);
			byte[] body = ms.ToArray();
			string type = req.ContentType ?? "";
			if (!type.StartsWith("multipart/form-data"))
			{
				foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					var kv = pair.Split('=', 2);
					form[Unescape(kv[0])] = Encoding.UTF8.GetBytes(kv.Length > 1 ? Unescape(kv[1]) : "");
				}
				return form;
			}
			string boundary = type.Substring(type.IndexOf("boundary=") + 9).Trim('"');
			byte[] delimiter = Encoding.UTF8.GetBytes("--" + boundary);
			int pos = IndexOf(body, delimiter, 0);
			while (pos >= 0)
			{
				int start = pos + delimiter.Length;
				if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
				int next = IndexOf(body, delimiter, start);
				if (next < 0) break;
				int headerEnd = IndexOf(body, Encoding.UTF8.GetBytes("\r\n\r\n"), start);
				string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
				int n = headers.IndexOf("name=\"") + 6;
				string name = headers.Substring(n, headers.IndexOf('"', n) - n);
				int valueStart = headerEnd + 4, valueEnd = next - 2;
				form[name] = body.Skip(valueStart).Take(valueEnd - valueStart).ToArray();
				pos = next;
			}
			return form;
		}

		static string Unescape(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		static int IndexOf(byte[] b, byte[] what, int from)
		{
			for (int i = from; i <= b.Length - what.Length; i++)
			{
				int j = 0;
				while (j < what.Length && b[i + j] == what[j]) j++;
				if (j == what.Length) return i;
			}
			return -1;
		}
	}
}
