// Stand-in for the game's world chat server (the GlobalChat line protocol over TCP) and its player-count history.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OGAT.Services
{
	public static class ChatServer
	{
		class Client
		{
			public TcpClient tcp;
			public NetworkStream stream;
			public readonly object sendLock = new object();
			public bool loggedIn;
			public bool inGame;
			public string name = string.Empty;
		}

		static readonly object _lock = new object();
		static readonly List<Client> _clients = new List<Client>();
		static readonly List<int[]> _history = new List<int[]>();
		const int maxHistory = 200;
		static Timer _sampler;

		public static void Start()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, Program.chatPort);
			listener.Start();
			_sampler = new Timer(_ => Sample(), null, 60000, 60000);
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient tcp = await listener.AcceptTcpClientAsync();
					Client c = new Client() { tcp = tcp, stream = tcp.GetStream() };
					lock (_lock) _clients.Add(c);
					_ = Task.Run(() => _run(c));
				}
			});
		}

		public static void Counts(out int players, out int inGame)
		{
			players = 0;
			inGame = 0;
			lock (_lock)
			{
				foreach (Client c in _clients)
				{
					if (!c.loggedIn) continue;
					players++;
					if (c.inGame) inGame++;
				}
			}
		}

		// One "<players> <inGame>" sample: every minute and on each request of the player-count page.
		public static void Sample()
		{
			int p, g;
			Counts(out p, out g);
			lock (_lock)
			{
				_history.Add(new int[] { p, g });
				if (_history.Count > maxHistory) _history.RemoveAt(0);
			}
		}

		public static List<int[]> History()
		{
			lock (_lock) return new List<int[]>(_history);
		}

		// The client sends each message followed by "\r\n\n"; every line is trimmed and blank lines are skipped.
		static void _run(Client c)
		{
			byte[] buf = new byte[8192];
			Decoder dec = Encoding.UTF8.GetDecoder();
			char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buf.Length)];
			StringBuilder pending = new StringBuilder();
			try
			{
				int n;
				while ((n = c.stream.Read(buf, 0, buf.Length)) > 0)
				{
					int nc = dec.GetChars(buf, 0, n, chars, 0);
					pending.Append(chars, 0, nc);
					string s = pending.ToString();
					int last = s.LastIndexOf('\n');
					if (last < 0) continue;
					pending.Clear().Append(s.Substring(last + 1));
					foreach (string raw in s.Substring(0, last).Split('\n'))
					{
						string line = raw.Trim();
						if (line == string.Empty) continue;
						if (!_handle(c, line)) return;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				_drop(c);
			}
		}

		static bool _handle(Client c, string line)
		{
			if (line.StartsWith("/login|"))
			{
				// /login|<username>|<session token>|<country>|<uid, empty for guests>
				string[] a = line.Split('|');
				string name = a.Length > 1 ? a[1] : string.Empty;
				string token = a.Length > 2 ? a[2] : string.Empty;
				string uid = a.Length > 4 ? a[4] : string.Empty;
				Program.Log("chat /login|" + name + "|***|" + (a.Length > 3 ? a[3] : string.Empty) + "|" + uid);
				if (uid != string.Empty)
				{
					Account acc;
					lock (Store.Lock) acc = Store.ByToken(uid, token);
					if (acc == null)
					{
						_send(c, "sys|msg|Chat login refused: unknown session");
						Program.Log("chat login refused for uid " + uid);
						return false;
					}
					name = acc.username;
				}
				else if (token != "guest" || !name.StartsWith("Guest_"))
				{
					_send(c, "sys|msg|Chat login refused: unknown session");
					Program.Log("chat login refused for " + name);
					return false;
				}
				c.name = name;
				c.loggedIn = true;
				int p, g;
				Counts(out p, out g);
				_send(c, "sys|welcome|" + p + "|" + g);
				_broadcastStats(c);
				return true;
			}
			Program.Log("chat " + (c.loggedIn ? c.name : "(not logged in)") + ": " + line);
			if (!c.loggedIn)
			{
				_send(c, "sys|msg|Please log in first");
				return true;
			}
			if (line == "/st|G" || line == "/st|I")
			{
				c.inGame = line == "/st|G";
				_broadcastStats(null);
			}
			else if (line == "/stats")
			{
				int p, g;
				Counts(out p, out g);
				_send(c, "sys|stats|" + p + "|" + g);
			}
			else if (line.StartsWith("say|"))
			{
				// say|<type>|<text> -> say|<type>|<name>|<text> to every player in the chat, the sender too.
				string[] a = line.Split('|', 3);
				if (a.Length < 3 || a[2].Trim() == string.Empty) return true;
				string relay = "say|" + a[1] + "|" + c.name + "|" + a[2].Trim();
				foreach (Client o in _loggedIn()) _send(o, relay);
			}
			else if (line.StartsWith("/"))
			{
				_send(c, "sys|msg|Unknown command: " + line.Split('|')[0]);
			}
			return true;
		}

		static List<Client> _loggedIn()
		{
			List<Client> l = new List<Client>();
			lock (_lock)
				foreach (Client c in _clients)
					if (c.loggedIn) l.Add(c);
			return l;
		}

		static void _broadcastStats(Client except)
		{
			int p, g;
			Counts(out p, out g);
			foreach (Client o in _loggedIn())
				if (o != except) _send(o, "sys|stats|" + p + "|" + g);
		}

		static void _send(Client c, string line)
		{
			byte[] b = Encoding.UTF8.GetBytes(line.Replace("\n", " ") + "\n");
			lock (c.sendLock)
			{
				try { c.stream.Write(b, 0, b.Length); }
				catch (Exception) { }
			}
		}

		static void _drop(Client c)
		{
			bool was;
			lock (_lock)
			{
				was = _clients.Remove(c);
			}
			try { c.tcp.Close(); }
			catch (Exception) { }
			if (was && c.loggedIn)
			{
				Program.Log("chat " + c.name + " left");
				_broadcastStats(null);
			}
		}
	}
}
