// Stand-in for the game's web servers: accounts, profiles, match results, custom maps, news feeds, images, analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml;

namespace OGAT.Services
{
	public static class WebApi
	{
		class Req
		{
			public string method;
			public string host;
			public string path;
			public Dictionary<string, string> f = new Dictionary<string, string>();
			public byte[] body = new byte[0];
			public byte[] file;
			public bool form;
		}

		class Resp
		{
			public int status = 200;
			public string type = "text/plain; charset=utf-8";
			public byte[] bytes;

			public Resp(string text) { bytes = Encoding.UTF8.GetBytes(text); }
			public Resp(int status, string text) : this(text) { this.status = status; }
		}

		static HttpListener _listener;

		public static void Start()
		{
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + Program.httpPort + "/");
			_listener.Prefixes.Add("http://127.0.0.1:" + Program.chatStatsPort + "/");
			_listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					HttpListenerContext ctx = await _listener.GetContextAsync();
					_ = Task.Run(() => _serve(ctx));
				}
			});
		}

		static void _serve(HttpListenerContext ctx)
		{
			Req r = new Req();
			Resp resp;
			bool stats = ctx.Request.LocalEndPoint.Port == Program.chatStatsPort;
			try
			{
				r.method = ctx.Request.HttpMethod;
				using (MemoryStream ms = new MemoryStream())
				{
					ctx.Request.InputStream.CopyTo(ms);
					r.body = ms.ToArray();
				}
				_parseFields(r, ctx.Request.Url.Query, ctx.Request.ContentType);
				string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
				string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
				// The engine's rewrite keeps the game's host as the first segment; the services' own paths have none.
				if (seg.Length > 0 && seg[0] != "_admin" && seg[0] != "img")
				{
					r.host = seg[0];
					r.path = "/" + string.Join("/", seg, 1, seg.Length - 1);
				}
				else
				{
					r.host = string.Empty;
					r.path = "/" + string.Join("/", seg);
				}
				lock (Store.Lock)
				{
					resp = stats ? _chatStats() : _route(r);
				}
			}
			catch (Exception ex)
			{
				resp = new Resp(500, "error: " + ex.Message);
			}
			Program.Log((stats ? "chatstats " : "http ") + r.method + " " + ctx.Request.Url.AbsolutePath + _fieldNames(r) + " -> " + resp.status + " " + _summary(resp));
			try
			{
				ctx.Response.StatusCode = resp.status;
				ctx.Response.ContentType = resp.type;
				ctx.Response.ContentLength64 = resp.bytes.Length;
				ctx.Response.OutputStream.Write(resp.bytes, 0, resp.bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		static Resp _route(Req r)
		{
			switch (r.path)
			{
				case "/api/login": return _login(r);
				case "/api/register": return _register(r);
				case "/api/userCheck": return new Resp(_userCheck(_f(r, "u")));
				case "/api/resendActivation": return _resendActivation(r);
				case "/api/activateKey": return new Resp("e0");
				case "/api/setAvatar": return _setAvatar(r);
				case "/api/profile": return _publicProfile(r);
				case "/api/verify": return _verify(r);
				case "/api/mr": return _matchResults(r);
				case "/api/getMaps": return _getMaps(r);
				case "/api/createMap": return _createMap(r);
				case "/api/uploadMap": return _uploadMap(r);
				case "/api/news": return _newsXml();
				case "/api/getNews": return _newsCarousel();
				case "/":
					// The analytics sink is posted at the root of its host; a GET at a root is the chat server's
					// player-count page, which the game asks for at "<chat ip>:8880" without a scheme.
					if (r.method == "POST" && r.f.ContainsKey("json")) return _analytics(r);
					return _chatStats();
				case "/_admin/setAccountType": return _adminSetAccountType(r);
				case "/_admin/activate": return _adminActivate(r);
				case "/_admin/analytics": return _adminAnalytics();
			}
			if (r.path.StartsWith("/img/")) return _image(r.path.Substring(5));
			return new Resp(404, "unknown path " + r.path);
		}

		// ---------------------------------------------------------------- accounts

		// The game's own rule (Utils.isUsernameValid): 3 to 28 characters, ASCII letters, digits, space, '_', '-', '.'.
		static bool _validName(string u)
		{
			if (u == null || u.Length < 3 || u.Length > 28) return false;
			foreach (char c in u)
			{
				bool ok = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '_' || c == '-' || c == '.';
				if (!ok) return false;
			}
			return true;
		}

		static string _userCheck(string u)
		{
			if (!_validName(u)) return "err2";
			return Store.ByName(u) == null ? "ok" : "taken";
		}

		static Resp _loginReply(Account a)
		{
			Store.NewToken(a);
			Store.Save();
			Resp resp = new Resp(Store.ProfileXml(a, true));
			resp.type = "text/xml; charset=utf-8";
			return resp;
		}

		static Resp _login(Req r)
		{
			if (r.f.ContainsKey("zendevexPID"))
			{
				string pid = _f(r, "zendevexPID");
				if (pid == string.Empty) return new Resp("err");
				foreach (Account z in Store.data.accounts)
					if (z.zendevexPID == pid) return _loginReply(z);
				return new Resp("e0");
			}
			if (r.f.ContainsKey("kui"))
			{
				string kui = _f(r, "kui"), ku = _f(r, "ku");
				if (kui == string.Empty || kui == "0" || ku == string.Empty) return new Resp("err");
				foreach (Account k in Store.data.accounts)
					if (k.kongId == kui) return _loginReply(k);
				string name = (_validName(ku) && Store.ByName(ku) == null) ? ku : "kong_" + kui;
				if (Store.ByName(name) != null) return new Resp("err");
				Account n = Store.Create(name, string.Empty, Program.country);
				n.kongId = kui;
				n.platform = "kongregate";
				return _loginReply(n);
			}
			Account a = Store.ByName(_f(r, "u"));
			if (a == null || !Store.CheckPassword(a, _f(r, "p"))) return new Resp("err");
			return _loginReply(a);
		}

		static Resp _register(Req r)
		{
			string u = _f(r, "u");
			if (r.f.ContainsKey("zendevexPID"))
			{
				string pid = _f(r, "zendevexPID");
				if (pid == string.Empty) return new Resp("err");
				foreach (Account z in Store.data.accounts)
					if (z.zendevexPID == pid) return new Resp("err");
				if (!_validName(u)) return new Resp("err2");
				if (Store.ByName(u) != null) return new Resp("e0");
				Account za = Store.Create(u, _f(r, "zendevexEmail"), Program.country);
				za.zendevexPID = pid;
				za.zendevexEmail = _f(r, "zendevexEmail");
				za.platform = "zendevex";
				Store.Save();
				return new Resp("ok");
			}
			if (!r.f.ContainsKey("p")) return new Resp("err");
			if (!_validName(u)) return new Resp("err2");
			if (Store.ByName(u) != null) return new Resp("e0");
			if (_f(r, "p").Trim() == string.Empty) return new Resp("err");
			Account a = Store.Create(u, _f(r, "e"), Program.country);
			Store.SetPassword(a, _f(r, "p"));
			Store.Save();
			return new Resp("ok");
		}

		static Resp _resendActivation(Req r)
		{
			Account a = Store.ByToken(_f(r, "uid"), _f(r, "st"));
			if (a == null) return new Resp("err");
			a.activationMails.Add(DateTime.UtcNow.ToString("o"));
			Store.Save();
			return new Resp(a.active ? "active" : "ok");
		}

		static Resp _setAvatar(Req r)
		{
			Account a = Store.ByToken(_f(r, "uid"), _f(r, "st"));
			int ai;
			if (a == null || !int.TryParse(_f(r, "ai"), out ai) || ai < 0) return new Resp("err");
			a.avatar = ai;
			Store.Save();
			return new Resp("ok");
		}

		static Resp _publicProfile(Req r)
		{
			Account a = Store.ByName(_f(r, "u"));
			if (a == null) return new Resp(404, "err");
			Resp resp = new Resp(Store.ProfileXml(a, false));
			resp.type = "text/xml; charset=utf-8";
			return resp;
		}

		static Resp _verify(Req r)
		{
			Account a = Store.ByUid(_f(r, "uid"));
			if (a == null || a.token == string.Empty || Store.Sha1(a.token) != _f(r, "pst")) return new Resp("err");
			return new Resp("ok");
		}

		static Resp _adminSetAccountType(Req r)
		{
			Account a = Store.ByName(_f(r, "u"));
			if (a == null) return new Resp(404, "err");
			a.accountType = _f(r, "at");
			Store.Save();
			return new Resp("ok");
		}

		static Resp _adminActivate(Req r)
		{
			Account a = Store.ByName(_f(r, "u"));
			if (a == null) return new Resp(404, "err");
			a.active = true;
			Store.Save();
			return new Resp("ok");
		}

		// ---------------------------------------------------------------- match results

		// Mode short name -> blue plays, red plays, blue wins, red wins (team 0 is blue, 1 red).
		static readonly Dictionary<string, string[]> _modeCounters = _makeModeCounters();

		static Dictionary<string, string[]> _makeModeCounters()
		{
			Dictionary<string, string[]> d = new Dictionary<string, string[]>();
			d["GaT"] = new string[] { "npg", "npt", "nwg", "nwt" };
			d["ZR"] = new string[] { "nps", "npz", "nws", "nwz" };
			d["DE"] = new string[] { "np_ct", "np_tr", "nw_ct", "nw_tr" };
			string[,] groups = { { "TDM", "tdm" }, { "gTDM", "gtdm" }, { "MB", "mb" }, { "SOC", "soc" }, { "IG", "ig" }, { "VIP", "vip" }, { "CTF", "ctf" }, { "igCTF", "igctf" }, { "SL", "sl" } };
			for (int i = 0; i < groups.GetLength(0); i++)
			{
				string g = groups[i, 1];
				d[groups[i, 0]] = new string[] { "np_" + g + "_b", "np_" + g + "_r", "nw_" + g + "_b", "nw_" + g + "_r" };
			}
			return d;
		}

		// The document Match.getResultsXML builds: <r><h uid st/><mode name/><m srvName/><p uid pst sc t psc [leaver]>...</r>,
		// taken from any posted field that holds it, or the raw body.
		static Resp _matchResults(Req r)
		{
			string xml = null;
			foreach (KeyValuePair<string, string> kv in r.f)
				if (kv.Value.TrimStart().StartsWith("<")) xml = kv.Value;
			if (xml == null)
			{
				string b = Encoding.UTF8.GetString(r.body);
				if (b.TrimStart().StartsWith("<")) xml = b;
			}
			if (xml == null) return new Resp(400, "err");
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			try { doc.LoadXml(xml); }
			catch (XmlException) { return new Resp(400, "err"); }
			XmlElement modeE = doc.SelectSingleNode("/r/mode") as XmlElement;
			XmlElement metaE = doc.SelectSingleNode("/r/m") as XmlElement;
			string mode = modeE != null ? modeE.GetAttribute("name") : string.Empty;
			string[] counters;
			_modeCounters.TryGetValue(mode, out counters);
			foreach (XmlNode n in doc.SelectNodes("/r/p"))
			{
				XmlElement p = (XmlElement)n;
				Account a = Store.ByUid(p.GetAttribute("uid"));
				if (a == null || a.token == string.Empty || Store.Sha1(a.token) != p.GetAttribute("pst")) continue;
				int team, score;
				int.TryParse(p.GetAttribute("t"), out team);
				int.TryParse(p.GetAttribute("psc"), out score);
				bool win = p.GetAttribute("sc") == "1";
				bool leaver = p.GetAttribute("leaver") == "1";
				if (counters != null && (team == 0 || team == 1))
				{
					_add(a, counters[team], 1);
					if (win) _add(a, counters[2 + team], 1);
				}
				if (!leaver && score > 0) a.xp += score;
				MatchRecord m = new MatchRecord();
				m.time = DateTime.UtcNow.ToString("o");
				m.mode = mode;
				m.server = metaE != null ? metaE.GetAttribute("srvName") : string.Empty;
				m.team = team;
				m.win = win;
				m.score = score;
				m.leaver = leaver;
				a.matches.Add(m);
			}
			Store.Save();
			return new Resp("ok");
		}

		static void _add(Account a, string counter, int n)
		{
			int v;
			a.counters.TryGetValue(counter, out v);
			a.counters[counter] = v + n;
		}

		// ---------------------------------------------------------------- custom maps

		static JsonObject _mapJson(MapRecord m)
		{
			JsonObject o = new JsonObject();
			o["id"] = m.id;
			o["title"] = m.title;
			o["authorId"] = m.authorId;
			o["hash"] = m.hash;
			return o;
		}

		static readonly JsonSerializerOptions _jsonOut = new JsonSerializerOptions() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static Resp _json(JsonNode n, int status = 200)
		{
			Resp resp = new Resp(n.ToJsonString(_jsonOut));
			resp.status = status;
			resp.type = "application/json; charset=utf-8";
			return resp;
		}

		static Resp _getMaps(Req r)
		{
			if (Store.ByToken(_f(r, "uid"), _f(r, "tok")) == null) return new Resp(403, "err");
			JsonArray arr = new JsonArray();
			foreach (MapRecord m in Store.data.maps) arr.Add(_mapJson(m));
			JsonObject o = new JsonObject();
			o["maps"] = arr;
			return _json(o);
		}

		static Resp _createMap(Req r)
		{
			Account a = Store.ByToken(_f(r, "uid"), _f(r, "tok"));
			if (a == null) return new Resp(403, "err");
			MapRecord m = new MapRecord();
			m.id = (Store.data.nextMapId++).ToString();
			m.authorId = a.uid;
			m.title = _f(r, "title") != string.Empty ? _f(r, "title") : a.username + "'s map " + m.id;
			m.created = DateTime.UtcNow.ToString("o");
			Store.data.maps.Add(m);
			Store.Save();
			JsonObject o = new JsonObject();
			o["MapID"] = m.id;
			return _json(o);
		}

		// The map is named by "id" (or "mapId"/"mapUID"), else the author's newest; its data is the posted file or raw body.
		static Resp _uploadMap(Req r)
		{
			Account a = Store.ByToken(_f(r, "uid"), _f(r, "tok"));
			if (a == null) return new Resp(403, "err");
			string id = _f(r, "id");
			if (id == string.Empty) id = _f(r, "mapId");
			if (id == string.Empty) id = _f(r, "mapUID");
			MapRecord map = null;
			foreach (MapRecord m in Store.data.maps)
				if (m.authorId == a.uid && (id == string.Empty || m.id == id)) map = m;
			if (map == null) return new Resp(404, "err");
			byte[] bytes = r.file ?? (r.form ? new byte[0] : r.body);
			if (_f(r, "title") != string.Empty) map.title = _f(r, "title");
			if (bytes.Length > 0)
			{
				map.data = Convert.ToBase64String(bytes);
				map.hash = Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(bytes));
			}
			Store.Save();
			JsonObject o = new JsonObject();
			o["MapID"] = map.id;
			o["hash"] = map.hash;
			return _json(o);
		}

		// ---------------------------------------------------------------- news

		static JsonObject _content()
		{
			return (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "news.json")));
		}

		static string _s(JsonNode o, string key)
		{
			JsonNode v = o == null ? null : o[key];
			return v == null ? string.Empty : v.GetValue<string>();
		}

		static string _imgUrl(string name)
		{
			if (name == string.Empty || name.Contains("://")) return name;
			return "http://127.0.0.1:" + Program.httpPort + "/img/" + name;
		}

		static Resp _newsXml()
		{
			JsonObject c = _content();
			JsonNode h = c["highlight"];
			StringBuilder sb = new StringBuilder("<i>");
			for (int i = 1; i <= Program.servers; i++)
			{
				string id = Program.servers == 1 ? "Local" : "Local" + i;
				sb.Append("<server id=\"").Append(id).Append("\">")
					.Append("<cs ip=\"127.0.0.1\" p=\"").Append(Program.chatPort).Append("\"/>")
					.Append("<ms ip=\"127.0.0.1\" p=\"").Append(Program.masterPort).Append("\"/>")
					.Append("<fac ip=\"127.0.0.1\" p=\"").Append(Program.masterPort).Append("\"/>")
					.Append("</server>");
			}
			if (Program.country != string.Empty) sb.Append("<cn>").Append(SecurityElement.Escape(Program.country)).Append("</cn>");
			DateTime now = DateTime.UtcNow;
			sb.Append("<tm>").Append(now.Year).Append('|').Append(now.Month).Append('|').Append(now.Day).Append('|')
				.Append(now.Hour).Append('|').Append(now.Minute).Append('|').Append(now.Second).Append("</tm>");
			sb.Append("<highlight>");
			_xel(sb, "title", _s(h, "title"));
			_xel(sb, "imgURL", _imgUrl(_s(h, "img")));
			_xel(sb, "desc", _s(h, "desc"));
			_xel(sb, "linkURL", _s(h, "linkURL"));
			_xel(sb, "linkLeft", _s(h, "linkLeft"));
			_xel(sb, "imgLeft", _imgUrl(_s(h, "imgLeft")));
			_xel(sb, "imgCenter", _imgUrl(_s(h, "imgCenter")));
			sb.Append("</highlight></i>");
			Resp resp = new Resp(sb.ToString());
			resp.type = "text/xml; charset=utf-8";
			return resp;
		}

		static void _xel(StringBuilder sb, string name, string val)
		{
			sb.Append('<').Append(name).Append('>').Append(SecurityElement.Escape(val)).Append("</").Append(name).Append('>');
		}

		// {"newsData":[{"title","text","link","imgURL"}...],"banner":{"link","img"}} as NewsCarousel.LoadData reads it.
		static Resp _newsCarousel()
		{
			JsonObject c = _content();
			JsonArray list = new JsonArray();
			foreach (JsonNode n in (JsonArray)c["newsData"])
			{
				JsonObject o = new JsonObject();
				o["title"] = _s(n, "title");
				o["text"] = _s(n, "text");
				o["link"] = _s(n, "link");
				o["imgURL"] = _imgUrl(_s(n, "img"));
				list.Add(o);
			}
			JsonObject banner = new JsonObject();
			banner["link"] = _s(c["banner"], "link");
			banner["img"] = _imgUrl(_s(c["banner"], "img"));
			JsonObject root = new JsonObject();
			root["newsData"] = list;
			root["banner"] = banner;
			return _json(root);
		}

		// A small solid-colour PNG; the colour comes from the name.
		static Resp _image(string name)
		{
			uint h = 2166136261;
			foreach (char ch in name) h = (h ^ ch) * 16777619;
			byte[] rgb = { (byte)(h >> 16), (byte)(h >> 8), (byte)h };
			const int w = 64, hgt = 32;
			byte[] raw = new byte[hgt * (1 + w * 3)];
			for (int y = 0; y < hgt; y++)
				for (int x = 0; x < w; x++)
					for (int k = 0; k < 3; k++) raw[y * (1 + w * 3) + 1 + x * 3 + k] = rgb[k];
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] ihdr = new byte[13];
			_be(ihdr, 0, w);
			_be(ihdr, 4, hgt);
			ihdr[8] = 8;
			ihdr[9] = 2;
			_chunk(png, "IHDR", ihdr);
			_chunk(png, "IDAT", z.ToArray());
			_chunk(png, "IEND", new byte[0]);
			Resp resp = new Resp(string.Empty);
			resp.bytes = png.ToArray();
			resp.type = "image/png";
			return resp;
		}

		static void _be(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void _chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			_be(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			crc ^= 0xFFFFFFFF;
			byte[] c = new byte[4];
			_be(c, 0, (int)crc);
			s.Write(c, 0, 4);
		}

		// ---------------------------------------------------------------- analytics and chat stats

		// Form pid, game, json=[{"e":name,"v":float,"t":text}...]; answers the player id ("-1" gets a new one).
		static Resp _analytics(Req r)
		{
			JsonArray arr;
			try { arr = JsonNode.Parse(_f(r, "json")) as JsonArray; }
			catch (JsonException) { arr = null; }
			if (arr == null) return new Resp(400, "err");
			string pid = _f(r, "pid");
			if (pid == string.Empty || pid == "-1") pid = (Store.data.nextPid++).ToString();
			string now = DateTime.UtcNow.ToString("o");
			foreach (JsonNode n in arr)
			{
				if (!(n is JsonObject)) continue;
				AnalyticsEvent ev = new AnalyticsEvent();
				ev.pid = pid;
				ev.game = _f(r, "game");
				ev.time = now;
				ev.e = _text(n["e"]);
				double v;
				double.TryParse(_text(n["v"]), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
				ev.v = v;
				ev.t = _text(n["t"]);
				Store.data.analytics.Add(ev);
			}
			Store.Save();
			return new Resp(pid);
		}

		static string _text(JsonNode n)
		{
			if (n == null) return string.Empty;
			if (n.GetValueKind() == JsonValueKind.String) return n.GetValue<string>();
			return n.ToJsonString();
		}

		static Resp _adminAnalytics()
		{
			return _json(JsonSerializer.SerializeToNode(Store.data.analytics, new JsonSerializerOptions() { IncludeFields = true }));
		}

		// First line: players in the world chat now; then one "<players> <inGame>" line per sample, oldest first.
		static Resp _chatStats()
		{
			ChatServer.Sample();
			StringBuilder sb = new StringBuilder();
			int players, inGame;
			ChatServer.Counts(out players, out inGame);
			sb.Append(players).Append('\n');
			foreach (int[] s in ChatServer.History()) sb.Append(s[0]).Append(' ').Append(s[1]).Append('\n');
			return new Resp(sb.ToString());
		}

		// ---------------------------------------------------------------- request fields

		static string _f(Req r, string key)
		{
			string v;
			return r.f.TryGetValue(key, out v) ? v : string.Empty;
		}

		static void _parseFields(Req r, string query, string contentType)
		{
			_parseUrlEncoded(r.f, query.TrimStart('?'));
			string ct = contentType ?? string.Empty;
			if (ct.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
			{
				_parseUrlEncoded(r.f, Encoding.UTF8.GetString(r.body));
				r.form = true;
			}
			else if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
			{
				_parseMultipart(r, ct);
				r.form = true;
			}
		}

		static void _parseUrlEncoded(Dictionary<string, string> f, string s)
		{
			foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				string v = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
				f[k] = v;
			}
		}

		// Parts separated by "--boundary"; a part with a filename is the posted file, the others are fields.
		static void _parseMultipart(Req r, string ct)
		{
			int bi = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (bi < 0) return;
			string boundary = "--" + ct.Substring(bi + 9).Split(';')[0].Trim('"', ' ');
			string body = Encoding.Latin1.GetString(r.body);
			foreach (string part in body.Split(boundary))
			{
				int sep = part.IndexOf("\r\n\r\n");
				if (sep < 0) continue;
				string headers = part.Substring(0, sep);
				string value = part.Substring(sep + 4);
				if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
				int ni = headers.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
				if (ni < 0) continue;
				string name = headers.Substring(ni + 5).Split(';', '\r', '\n')[0].Trim('"', ' ');
				byte[] bytes = Encoding.Latin1.GetBytes(value);
				if (headers.IndexOf("filename=", StringComparison.OrdinalIgnoreCase) >= 0) r.file = bytes;
				else r.f[name] = Encoding.UTF8.GetString(bytes);
			}
		}

		// ---------------------------------------------------------------- log line

		static readonly HashSet<string> _secret = new HashSet<string>() { "p", "t", "st", "tok", "gat", "pst", "json" };

		static string _fieldNames(Req r)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in r.f)
			{
				sb.Append(sb.Length == 0 ? " [" : " ").Append(kv.Key);
				if (!_secret.Contains(kv.Key) && kv.Value.Length <= 40 && !kv.Value.StartsWith("<")) sb.Append('=').Append(kv.Value);
			}
			if (sb.Length > 0) sb.Append(']');
			return sb.ToString();
		}

		static string _summary(Resp resp)
		{
			if (!resp.type.StartsWith("text/plain")) return resp.type.Split(';')[0] + " " + resp.bytes.Length + " bytes";
			string s = Encoding.UTF8.GetString(resp.bytes).Replace("\n", "\\n");
			return s.Length > 60 ? s.Substring(0, 60) + "..." : s;
		}
	}
}
