// Stand-in for FullSerializer (fsData, fsJsonParser, fsJsonPrinter, fsResult): parsed JSON held as a Newtonsoft.Json token, and the outcome of a call.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer {
	public sealed class fsData {
		internal readonly JToken token;

		internal fsData(JToken token) {
			this.token = token;
		}
	}

	public static class fsJsonParser {
		/// <summary>Throws on malformed JSON. Strings stay strings (no date parsing).</summary>
		public static fsData Parse(string input) {
			using (var reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None }) {
				return new fsData(JToken.ReadFrom(reader));
			}
		}
	}

	public static class fsJsonPrinter {
		public static string PrettyJson(fsData data) {
			return data.token.ToString(Formatting.Indented);
		}
	}

	public struct fsResult {
		private string _error;

		public static readonly fsResult Success = new fsResult();

		public static fsResult Fail(string error) {
			return new fsResult { _error = error };
		}

		public bool Succeeded { get { return _error == null; } }
		public string FormattedMessages { get { return _error ?? string.Empty; } }

		/// <summary>Throws on failure; this stand-in reports no warnings, only failures.</summary>
		public fsResult AssertSuccessWithoutWarnings() {
			if (_error != null) throw new Exception(_error);
			return this;
		}
	}
}
