// Stand-in for the Unity engine (UnityEngine.WWW, WWWForm, UnityEngine.Networking.UnityWebRequest): real HTTP through HttpClient, loopback hosts only (others fail at once).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// The request runs to its end in the constructor, so a yielded WWW is done on the next frame and runs repeat.
	public class WWW : CustomYieldInstruction
	{
		readonly HttpReply reply;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			// The request finishes here and blocks the caller, unlike Unity's WWW, which downloads
			// in the background and keeps isDone false until the answer arrives.
			reply = HttpReply.Send(url, postData, headers);
		}

		public bool isDone { get { return true; } }
		public override bool keepWaiting { get { return false; } }
		public string text { get { return Encoding.UTF8.GetString(reply.body); } }

		// Null on success; "<code> <reason>" for an HTTP error, the failure's message when no answer came.
		public string error
		{
			get
			{
				if (reply.networkError != null) return reply.networkError;
				return reply.status >= 400 ? reply.status + " " + reply.reason : null;
			}
		}

		// A blank texture of the image's size (PNG or JPEG header), 8x8 when the bytes are no image.
		public Texture2D texture
		{
			get
			{
				int w, h;
				if (!HttpReply.ImageSize(reply.body, out w, out h)) w = h = 8;
				return new Texture2D(w, h, TextureFormat.RGB24, false);
			}
		}
	}

	public class WWWForm
	{
		const string boundary = "UnityStandInFormBoundary7d3f2a9c";
		readonly List<string> names = new List<string>();
		readonly List<byte[]> values = new List<byte[]>();
		readonly List<string> fileNames = new List<string>();
		bool multipart;

		public void AddField(string fieldName, string value)
		{
			names.Add(fieldName);
			values.Add(Encoding.UTF8.GetBytes(value ?? ""));
			fileNames.Add(null);
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			names.Add(fieldName);
			values.Add(contents);
			fileNames.Add(fieldName + ".dat");
			multipart = true;
		}

		// A new dictionary on each read, holding the Content-Type of data.
		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		// Url-encoded fields, or multipart/form-data once binary data is added.
		public byte[] data
		{
			get
			{
				MemoryStream s = new MemoryStream();
				for (int i = 0; i < names.Count; i++) {
					if (!multipart) {
						Write(s, (i > 0 ? "&" : "") + Uri.EscapeDataString(names[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(values[i])));
						continue;
					}
					Write(s, "--" + boundary + "\r\n");
					if (fileNames[i] == null) {
						Write(s, "Content-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"" + names[i] + "\"\r\n\r\n");
					} else {
						Write(s, "Content-Type: application/octet-stream\r\nContent-disposition: form-data; name=\"" + names[i] + "\"; filename=\"" + fileNames[i] + "\"\r\n\r\n");
					}
					s.Write(values[i], 0, values[i].Length);
					Write(s, "\r\n");
				}
				if (multipart) Write(s, "--" + boundary + "--\r\n");
				return s.ToArray();
			}
		}

		static void Write(MemoryStream s, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}

	// One finished HTTP exchange, shared by WWW and UnityWebRequest.
	class HttpReply
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public int status;
		public string reason;
		public byte[] body = new byte[0];
		public string networkError;

		public static HttpReply Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpReply r = new HttpReply();
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https")) {
				r.networkError = "Malformed URL";
				return r;
			}
			IPAddress ip;
			// Any host other than loopback fails without any request being sent, where Unity would
			// contact the host.
			if (!uri.IsLoopback && !(IPAddress.TryParse(uri.Host, out ip) && IPAddress.IsLoopback(ip))) {
				r.networkError = "Cannot resolve destination host";
				return r;
			}
			HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null) {
				foreach (KeyValuePair<string, string> h in headers) {
					if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
						if (req.Content != null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
					} else {
						req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			try {
				using (HttpResponseMessage res = client.Send(req)) {
					r.status = (int)res.StatusCode;
					r.reason = res.ReasonPhrase;
					MemoryStream s = new MemoryStream();
					res.Content.ReadAsStream().CopyTo(s);
					r.body = s.ToArray();
				}
			} catch (Exception e) {
				r.networkError = e is TaskCanceledException ? "Request timeout" : e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			return r;
		}

		public static bool ImageSize(byte[] b, out int w, out int h)
		{
			w = h = 0;
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') {
				w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
				return true;
			}
			if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return false;
			int i = 2;
			while (i + 9 < b.Length && b[i] == 0xFF) {
				int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
				if (marker >= 0xC0 && marker <= 0xC3) {
					h = (b[i + 5] << 8) | b[i + 6];
					w = (b[i + 7] << 8) | b[i + 8];
					return true;
				}
				i += 2 + len;
			}
			return false;
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] bytes = new byte[0];

		public string text { get { return Encoding.UTF8.GetString(bytes); } }
	}

	// Unity's derives from AsyncOperation; here a yield instruction that is done at once (Send finishes the request).
	public class UnityWebRequestAsyncOperation : CustomYieldInstruction
	{
		public UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

		public UnityWebRequest webRequest { get; private set; }
		public bool isDone { get { return true; } }
		public override bool keepWaiting { get { return false; } }
	}

	public class UnityWebRequest
	{
		readonly string url;

		public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler(); }

		public DownloadHandler downloadHandler { get; private set; }
		public string error { get; private set; }

		// True when no answer came (HTTP error codes are answers).
		public bool isError { get; private set; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

		public UnityWebRequestAsyncOperation Send()
		{
			// This blocks until the exchange ends, whereas Unity's UnityWebRequest.Send starts the
			// request and returns at once.
			HttpReply r = HttpReply.Send(url, null, null);
			isError = r.networkError != null;
			error = isError ? r.networkError : r.status >= 400 ? r.status + " " + r.reason : null;
			downloadHandler.bytes = r.body;
			return new UnityWebRequestAsyncOperation(this);
		}
	}
}
