// Stand-in for the engine's MasterServer client (host registration and host lists) and HostData.
//
// Line protocol spoken with the master server at MasterServer.ipAddress:port (TCP, UTF-8, one request per connection;
// the client sends one line, reads the reply lines, then closes). Fields are separated by TAB; inside a field the
// characters backslash, TAB, LF and CR are written as \\ \t \n \r. Booleans are 0/1.
//   REG\t<gameType>\t<gameName>\t<comment>\t<gamePort>\t<connectedPlayers>\t<playerLimit>\t<passwordProtected>\t<useNat>\t<guid>\n
//       -> OK\n            (registers or refreshes the host; its address is the connection's remote address)
//   UNREG\t<gamePort>\n
//       -> OK\n            (drops the host registered from this address with that game port)
//   LIST\t<gameType>\n
//       -> HOST\t<gameName>\t<comment>\t<ip>\t<port>\t<connectedPlayers>\t<playerLimit>\t<passwordProtected>\t<useNat>\t<guid>\n  (zero or more)
//          END\n
//   Any failure may be answered with ERR\t<text>\n.
// A registered host re-sends REG every MasterServer.updateRate seconds of game time while the server runs (the
// game sets 5); the master server may drop a host it has not heard from for three times that long (say 3 minutes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum MasterServerEvent
	{
		RegistrationFailedGameName = 0,
		RegistrationFailedGameType = 1,
		RegistrationFailedNoServer = 2,
		RegistrationSucceeded = 3,
		HostListReceived = 4
	}

	public sealed class HostData
	{
		public bool useNat;
		public string gameType = string.Empty;
		public string gameName = string.Empty;
		public int connectedPlayers;
		public int playerLimit;
		public string[] ip = new string[0];
		public int port;
		public bool passwordProtected;
		public string comment = string.Empty;
		public string guid = string.Empty;
	}

	public sealed class MasterServer
	{
		public static string ipAddress = "127.0.0.1";
		public static int port = 23466;
		public static int updateRate = 60;
		public static bool dedicatedServer;

		static readonly object _lock = new object();
		static List<HostData> _hosts = new List<HostData>();
		static bool _registered;
		static bool _wantRegistered;
		static string _regType, _regName, _regComment;
		static float _nextUpdate;
		static int _regPort;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.FrameStart += _frame;
			Engine.ResetHooks += _reset;
		}

		static void _reset()
		{
			// the world that hosted is gone, and its host with it
			if ((_registered || _wantRegistered) && _regPort != 0) Request(ipAddress, port, "UNREG\t" + _regPort + "\n");
			_regPort = 0;
			lock (_lock) _hosts = new List<HostData>();
			_registered = false;
			_wantRegistered = false;
			_regType = _regName = _regComment = null;
			_nextUpdate = 0f;
			ipAddress = "127.0.0.1";
			port = 23466;
			updateRate = 60;
			dedicatedServer = false;
		}

		static void _frame()
		{
			if (!_wantRegistered) return;
			if (!Network.isServer) { _wantRegistered = false; _registered = false; return; }
			if (Time.time >= _nextUpdate) _sendRegistration();
		}

		public static void RegisterHost(string gameTypeName, string gameName) { RegisterHost(gameTypeName, gameName, string.Empty); }

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			if (!Network.isServer)
			{
				Debug.LogError("It's not possible to register a host until it is running.");
				return;
			}
			_regType = gameTypeName ?? string.Empty;
			_regName = gameName ?? string.Empty;
			_regComment = comment ?? string.Empty;
			_wantRegistered = true;
			_sendRegistration();
		}

		static void _sendRegistration()
		{
			_regPort = NetCore.listenPort;
			int rate = updateRate <= 0 ? 10 : updateRate;
			_nextUpdate = Time.time + rate;
			string line = "REG\t" + Esc(_regType) + "\t" + Esc(_regName) + "\t" + Esc(_regComment) + "\t" + NetCore.listenPort + "\t"
				+ (NetCore.Connections().Length + (dedicatedServer ? 0 : 1)) + "\t" + (NetCore.maxConnections + (dedicatedServer ? 0 : 1)) + "\t"
				+ (string.IsNullOrEmpty(Network.incomingPassword) ? "0" : "1") + "\t0\t" + Esc(Network.player.guid) + "\n";
			string host = ipAddress;
			int p = port;
			Task.Run(() =>
			{
				List<string> reply = Request(host, p, line);
				NetCore.Post(() =>
				{
					if (reply == null) { _registered = false; NetCore.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed); return; }
					if (reply.Count > 0 && reply[0] == "OK")
					{
						if (!_registered && _wantRegistered)
						{
							_registered = true;
							NetCore.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
						}
					}
					else NetCore.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer);
				});
			});
		}

		public static void UnregisterHost()
		{
			if (!_wantRegistered && !_registered) return;
			_wantRegistered = false;
			_registered = false;
			string line = "UNREG\t" + NetCore.listenPort + "\n";
			string host = ipAddress;
			int p = port;
			Task.Run(() => Request(host, p, line));
		}

		public static void RequestHostList(string gameTypeName)
		{
			string line = "LIST\t" + Esc(gameTypeName ?? string.Empty) + "\n";
			string host = ipAddress;
			int p = port;
			Task.Run(() =>
			{
				List<string> reply = Request(host, p, line);
				NetCore.Post(() =>
				{
					if (reply == null) { NetCore.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed); return; }
					List<HostData> list = new List<HostData>();
					foreach (string l in reply)
					{
						string[] f = l.Split('\t');
						if (f.Length < 10 || f[0] != "HOST") continue;
						HostData h = new HostData();
						h.gameType = gameTypeName ?? string.Empty;
						h.gameName = Unesc(f[1]);
						h.comment = Unesc(f[2]);
						h.ip = new string[] { Unesc(f[3]) };
						int.TryParse(f[4], out h.port);
						int.TryParse(f[5], out h.connectedPlayers);
						int.TryParse(f[6], out h.playerLimit);
						h.passwordProtected = f[7] == "1";
						h.useNat = f[8] == "1";
						h.guid = Unesc(f[9]);
						list.Add(h);
					}
					lock (_lock) _hosts = list;
					NetCore.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived);
				});
			});
		}

		public static HostData[] PollHostList()
		{
			lock (_lock) return _hosts.ToArray();
		}

		public static void ClearHostList()
		{
			lock (_lock) _hosts = new List<HostData>();
		}

		// One request: send a line, read reply lines until END/OK/ERR or the peer closes. Null when the server can't be reached.
		static List<string> Request(string host, int p, string line)
		{
			try
			{
				using (TcpClient c = new TcpClient())
				{
					if (!c.ConnectAsync(host, p).Wait(5000)) return null;
					c.ReceiveTimeout = 5000;
					NetworkStream s = c.GetStream();
					byte[] b = Encoding.UTF8.GetBytes(line);
					s.Write(b, 0, b.Length);
					StreamReader r = new StreamReader(s, Encoding.UTF8);
					List<string> lines = new List<string>();
					string l;
					while ((l = r.ReadLine()) != null)
					{
						lines.Add(l);
						if (l == "END" || l == "OK" || l.StartsWith("ERR")) break;
					}
					return lines;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		static string Esc(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unesc(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
