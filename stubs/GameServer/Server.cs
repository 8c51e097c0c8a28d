// Stands in for the game's web server, API server and CDN: one plain HttpListener on 127.0.0.1 that answers
// the version check, the API (ms_if.php) and its receipt check (iab.php), the file loader and game_resources of the
// CDN, and the web pages the client opens, in the formats the client parses. It is a stand-in, not a rebuilt server.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;
using jp_co_norterix_data;

namespace GameServer
{
	public class Server
	{
		// The API path segment the version check hands out (ConstData.SetServerVersion).
		public const string SvrVersion = "100";
		// The newest client version the server knows (ConstData.AppVersion).
		public const int Version = 18030801;
		// The key the client XORs API bodies with (SvrConnect.encode_key).
		static readonly byte[] XorKey = Encoding.UTF8.GetBytes("ENCODE_KEY_PLACEHOLDER");

		readonly HttpListener listener = new HttpListener();
		readonly Api api;
		readonly Cdn cdn;
		Thread thread;

		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
		// Where each request is logged (one line each); null keeps quiet.
		public TextWriter Log { get; set; }

		// port: 0 takes a free port.
		// dataDir: the folder holding game_resources/ (master CSVs under game_resources/csv), or game_resources/ itself.
		// stateFile: the users' state, read at start and written after each change; beside it server-cdn/ keeps
		// the CDN's encrypted files from one start to the next.
		public Server(int port, string dataDir, string stateFile)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			string resources = Directory.Exists(Path.Combine(dataDir, "csv")) ? dataDir : Path.Combine(dataDir, "game_resources");
			cdn = new Cdn(resources, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(stateFile)), "server-cdn"));
			api = new Api(Path.Combine(resources, "csv"), stateFile);
			listener.Prefixes.Add(Url);
		}

		public Server Start()
		{
			DaysPassed = 0;
			listener.Start();
			thread = new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext c;
					try { c = listener.GetContext(); } catch { return; }
					Task.Run(() => Handle(c));
				}
			}) { IsBackground = true };
			thread.Start();
			return this;
		}

		public void Stop()
		{
			if (listener.IsListening) listener.Stop();
			listener.Close();
		}

		// ---- settings (environment variables, read at each request so tests can flip them) ----

		internal static string Setting(string name)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) || v == "0" || v.Equals("false", StringComparison.OrdinalIgnoreCase) ? null : v;
		}
		static bool Flag(string v) { return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase); }

		// VELTERO_SERVER_MAINTENANCE: on ("1") or the maintenance text itself ('|' breaks lines).
		internal static string Maintenance()
		{
			string v = Setting("VELTERO_SERVER_MAINTENANCE");
			return v == null ? null : Flag(v) ? "ただいまメンテナンス中です|しばらくお待ちください" : v;
		}

		// VELTERO_SERVER_DAY_CHANGE: the server clock runs this many days ahead ("1"/"true": one); set to an
		// operation ("Gift/GiftList"), it runs one day ahead from that operation's call on.
		internal static int DaysPassed;
		internal static DateTime Now()
		{
			string v = Setting("VELTERO_SERVER_DAY_CHANGE");
			int days = v == null ? 0 : v.Contains('/') ? DaysPassed : int.TryParse(v, out int d) ? d : 1;
			return DateTime.UtcNow.AddDays(days);
		}
		internal static long UnixNow() { return new DateTimeOffset(Now()).ToUnixTimeSeconds(); }
		// The server's time is Japan time (the client's Date adds nothing to it).
		internal static string Time(DateTime utc) { return utc.AddHours(9).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture); }
		internal static string Today() { return Time(Now()).Substring(0, 10); }

		// ---- routing ----

		void Handle(HttpListenerContext c)
		{
			int status = 200;
			byte[] reply = null;
			string type = "application/octet-stream";
			string path = string.Join("/", c.Request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries));
			string[] seg = path.Split('/', 3);	// <svrver>/<what>/<rest> under the API and download hosts
			string what = seg.Length == 3 ? seg[1] + "/" + (seg[1] == "game_resources" ? "" : seg[2]) : "";
			try
			{
				MemoryStream body = new MemoryStream();
				c.Request.InputStream.CopyTo(body);
				if (path == "c/ver_android.php") reply = Encoding.UTF8.GetBytes(Json.Write(VersionCheck(c.Request.QueryString["ver"])));
				else if (what == "if/ms_if.php") reply = Xor(Encoding.UTF8.GetBytes(Json.Write(CallApi(Encoding.UTF8.GetString(Xor(body.ToArray()))))));
				else if (what == "if/iab.php") reply = Encoding.UTF8.GetBytes(Json.Write(Receipt(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body.ToArray())))));
				else if (what == "cgi-bin/file_loader.php") reply = cdn.Loader(c.Request.QueryString);
				else if (what == "game_resources/") reply = cdn.File(seg[2]);
				else if ((reply = Page(path, c.Request.QueryString["code"])) != null) type = "text/html; charset=utf-8";
				if (reply == null) status = 404;
			}
			catch (Exception e)
			{
				status = 500;
				Write("error " + path + ": " + e);
			}
			try
			{
				c.Response.StatusCode = status;
				c.Response.ContentType = type;
				if (reply != null) c.Response.OutputStream.Write(reply, 0, reply.Length);
				c.Response.Close();
			}
			catch (Exception) { }
			if (what != "if/ms_if.php") Write(c.Request.HttpMethod + " /" + path + " " + status);
		}

		void Write(string line)
		{
			TextWriter log = Log;
			if (log != null) lock (log) log.WriteLine("[server] " + line);
		}

		static byte[] Xor(byte[] data)
		{
			for (int i = 0; i < data.Length; i++) data[i] ^= XorKey[i % XorKey.Length];
			return data;
		}

		// c/ver_android.php: result, version, versioninfo, svrver and server_time. The client continues when
		// version <= its own and shows its version-up dialog with versioninfo otherwise. Maintenance is
		// answered by the API, whose mainte_info the client shows.
		JsonObject VersionCheck(string clientVersion)
		{
			string newer = Setting("VELTERO_SERVER_NEWER_VERSION");
			int.TryParse(clientVersion, out int ver);
			return new JsonObject { ["result"] = 0, ["version"] = newer != null ? Math.Max(ver, Version) + 1 : Version,
				["versioninfo"] = newer != null ? "新しいバージョンがあります|ストアから更新してください" : "", ["svrver"] = SvrVersion, ["server_time"] = Time(Now()) };
		}

		JsonObject CallApi(string text)
		{
			// A request is plain JSON, its strings escaped (JSON2Serializer); it is read as the client reads a reply (Json:
			// a double quote in a string comes in as a single one).
			JSON2Object req = JSON2Parser.parseObject(Regex.Unescape(Json.Write(JsonNode.Parse(text)))) ?? new JSON2Object();
			JsonObject reply;
			lock (api)
			{
				try { reply = api.Call(req); }
				catch (Exception e)
				{
					Write("error in " + req.getString("ope") + ": " + e);
					reply = new JsonObject { ["result"] = Api.Refused };
				}
			}
			Write("API " + req.getString("ope") + " -> result " + reply["result"]);
			return reply;
		}

		// <svrver>/if/iab.php: the receipt check IAPManager posts a purchase to (a form of uid, receipt and sign), answered
		// in plain JSON (IAPManager.Verify).
		JsonObject Receipt(System.Collections.Specialized.NameValueCollection form)
		{
			JsonObject reply;
			lock (api)
			{
				try { reply = api.Receipt(form["uid"], form["receipt"], form["sign"]); }
				catch (Exception e)
				{
					Write("error in the receipt check: " + e);
					reply = new JsonObject { ["result"] = Api.Refused };
				}
			}
			Write("receipt -> result " + reply["result"]);
			return reply;
		}

		// The web pages the client opens (WebURL, under the web host): each a plain HTML page.
		static readonly Dictionary<string, string> Pages = new Dictionary<string, string>
		{
			["app/info_top.php"] = "お知らせ", ["kiyaku.html"] = "利用規約", ["privacypolicy.html"] = "プライバシーポリシー",
			["shikin.html"] = "資金決済法に基づく表示", ["tokusyohou.html"] = "特定商取引法に基づく表示", ["credit.html"] = "クレジット",
			["help.html"] = "ヘルプ", ["faq.html"] = "よくある質問", ["if/lmr_market.php"] = "ストア", ["inquiry/index.php"] = "お問い合わせ",
		};

		static byte[] Page(string path, string code)
		{
			if (!Pages.TryGetValue(path, out string title)) return null;
			string text = path == "inquiry/index.php" ? "ユーザーコード: " + WebUtility.HtmlEncode(code ?? "") : "このページはゲームサーバーの代役が出しています。";
			return Encoding.UTF8.GetBytes("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + title
				+ "</title></head>\n<body><h1>" + title + "</h1>\n<p>" + text + "</p></body></html>\n");
		}
	}

	// Writes replies in the form the client reads: it runs Regex.Unescape over the whole text and then its
	// JSON2 lexer, which knows no escapes. So a backslash is doubled (Unescape halves it), a double quote
	// cannot be carried and becomes a single one, and flags are written as numbers.
	public static class Json
	{
		public static string Write(JsonNode node)
		{
			StringBuilder b = new StringBuilder();
			Write(b, node);
			return b.ToString();
		}

		static void Write(StringBuilder b, JsonNode node)
		{
			if (node is JsonObject o)
			{
				b.Append('{');
				foreach (KeyValuePair<string, JsonNode> kv in o)
				{
					b.Append(b[b.Length - 1] == '{' ? "\"" : ",\"").Append(kv.Key).Append("\":");
					Write(b, kv.Value);
				}
				b.Append('}');
			}
			else if (node is JsonArray a)
			{
				b.Append('[');
				for (int i = 0; i < a.Count; i++)
				{
					if (i > 0) b.Append(',');
					Write(b, a[i]);
				}
				b.Append(']');
			}
			else if (node == null) b.Append('0');
			else if (node.AsValue().TryGetValue(out string s)) b.Append('"').Append(s.Replace("\\", "\\\\").Replace('"', '\'')).Append('"');
			else if (node.AsValue().TryGetValue(out bool f)) b.Append(f ? '1' : '0');
			else b.Append(node.ToJsonString());
		}
	}
}
