// Stand-in for the game's servers: the account, custom-map and analytics records, kept in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Text.Json;

namespace OGAT.Services
{
	public class MatchRecord
	{
		public string time;
		public string mode;
		public string server;
		public int team;
		public bool win;
		public int score;
		public bool leaver;
	}

	public class Account
	{
		public string uid;
		public string username;
		public string email = string.Empty;
		public string salt = string.Empty;
		public string passHash = string.Empty;
		public string token = string.Empty;
		public bool active;
		public string accountType = string.Empty;
		public int avatar;
		public string created;
		public string country = string.Empty;
		public string platform = "standalone";
		public string zendevexPID = string.Empty;
		public string zendevexEmail = string.Empty;
		public string kongId = string.Empty;
		public int xp;
		public int rating;
		public string clan = string.Empty;
		public Dictionary<string, int> counters = new Dictionary<string, int>();
		public List<string> activationMails = new List<string>();
		public List<MatchRecord> matches = new List<MatchRecord>();
	}

	public class MapRecord
	{
		public string id;
		public string title;
		public string authorId;
		public string hash = string.Empty;
		public string data = string.Empty;
		public string created;
	}

	public class AnalyticsEvent
	{
		public string pid;
		public string game;
		public string time;
		public string e;
		public double v;
		public string t;
	}

	public class Data
	{
		public int nextUid = 1;
		public int nextMapId = 1;
		public int nextPid = 1;
		public List<Account> accounts = new List<Account>();
		public List<MapRecord> maps = new List<MapRecord>();
		public List<AnalyticsEvent> analytics = new List<AnalyticsEvent>();
	}

	public static class Store
	{
		public static readonly object Lock = new object();
		public static Data data = new Data();
		static string _path;

		static readonly JsonSerializerOptions _json = new JsonSerializerOptions() { IncludeFields = true, WriteIndented = true };

		// The per-player win/play counters of the profile XML, in its element names.
		public static readonly string[] CounterNames = _counterNames();

		static string[] _counterNames()
		{
			List<string> l = new List<string>() { "npg", "npt", "nwg", "nwt", "nps", "npz", "nws", "nwz", "np_ct", "np_tr", "nw_ct", "nw_tr" };
			foreach (string m in new string[] { "tdm", "mb", "soc", "ig", "vip", "ctf", "igctf", "sl", "gtdm" })
			{
				l.Add("np_" + m + "_b");
				l.Add("np_" + m + "_r");
				l.Add("nw_" + m + "_b");
				l.Add("nw_" + m + "_r");
			}
			return l.ToArray();
		}

		public static void Load(string path)
		{
			_path = path;
			if (File.Exists(path))
				data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), _json) ?? new Data();
		}

		// Called with Lock held, after every change.
		public static void Save()
		{
			string tmp = _path + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(data, _json));
			File.Move(tmp, _path, true);
		}

		public static Account ByName(string username)
		{
			if (string.IsNullOrEmpty(username)) return null;
			foreach (Account a in data.accounts)
				if (string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase)) return a;
			return null;
		}

		public static Account ByUid(string uid)
		{
			if (string.IsNullOrEmpty(uid)) return null;
			foreach (Account a in data.accounts)
				if (a.uid == uid) return a;
			return null;
		}

		public static Account ByToken(string uid, string token)
		{
			Account a = ByUid(uid);
			if (a == null || string.IsNullOrEmpty(token) || a.token != token) return null;
			return a;
		}

		public static Account Create(string username, string email, string country)
		{
			Account a = new Account();
			a.uid = (data.nextUid++).ToString();
			a.username = username;
			a.email = email ?? string.Empty;
			a.country = country ?? string.Empty;
			a.created = DateTime.UtcNow.ToString("yyyy-MM-dd");
			foreach (string c in CounterNames) a.counters[c] = 0;
			data.accounts.Add(a);
			return a;
		}

		public static void SetPassword(Account a, string password)
		{
			a.salt = RandomNumberGenerator.GetHexString(16, true);
			a.passHash = _hash(password, a.salt);
		}

		public static bool CheckPassword(Account a, string password)
		{
			if (string.IsNullOrEmpty(a.passHash) || string.IsNullOrEmpty(password)) return false;
			return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(_hash(password, a.salt)), Encoding.ASCII.GetBytes(a.passHash));
		}

		static string _hash(string password, string salt)
		{
			return Convert.ToHexStringLower(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32));
		}

		public static string NewToken(Account a)
		{
			a.token = RandomNumberGenerator.GetHexString(32, true);
			return a.token;
		}

		// The game's public session token: lower-case hex SHA-1 of the token's UTF-8 bytes (Utils.CreateSha1Hash).
		public static string Sha1(string s)
		{
			return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(s ?? string.Empty)));
		}

		// The profile XML that UserProfile.loadFromWebAppXML reads. own: the player's own login reply (token, email,
		// serial, activation state); otherwise the public form another player sees.
		public static string ProfileXml(Account a, bool own)
		{
			StringBuilder sb = new StringBuilder("<p>");
			if (own) _el(sb, "t", a.token);
			_el(sb, "u", a.username);
			_el(sb, "uid", a.uid);
			_el(sb, "xp", a.xp.ToString());
			foreach (string c in CounterNames)
			{
				int n;
				a.counters.TryGetValue(c, out n);
				_el(sb, c, n.ToString());
			}
			_el(sb, "clan", a.clan);
			_el(sb, "rt", a.rating.ToString());
			_el(sb, "cc", a.country);
			_el(sb, "cd", a.created);
			_el(sb, "at", a.accountType);
			_el(sb, "ap", a.platform);
			_el(sb, "ai", a.avatar.ToString());
			if (own)
			{
				_el(sb, "email", a.email);
				_el(sb, "serial", string.Empty);
				if (!a.active) sb.Append("<notActive/>");
			}
			sb.Append("</p>");
			return sb.ToString();
		}

		static void _el(StringBuilder sb, string name, string val)
		{
			sb.Append('<').Append(name).Append('>').Append(SecurityElement.Escape(val ?? string.Empty)).Append("</").Append(name).Append('>');
		}
	}
}
