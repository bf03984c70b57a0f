// Stand-in for the game's master server: the host list behind the engine stand-in's MasterServer (line protocol in stubs/UnityEngine/MasterServer.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace OGAT.Services
{
	public static class MasterList
	{
		// Fields are kept as they came on the wire (TAB-free, escaped), so they go back out unchanged.
		class Host
		{
			public string type, name, comment, ip, port, players, limit, password, nat, guid;
			public DateTime seen;
		}

		const double timeoutSeconds = 30;
		static readonly object _lock = new object();
		static readonly Dictionary<string, Host> _hosts = new Dictionary<string, Host>();

		public static void Start()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, Program.masterPort);
			listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient tcp = await listener.AcceptTcpClientAsync();
					_ = Task.Run(() => _serve(tcp));
				}
			});
		}

		// One request per connection: one line in, the reply lines out, then close.
		static void _serve(TcpClient tcp)
		{
			using (tcp)
			{
				try
				{
					tcp.ReceiveTimeout = 5000;
					NetworkStream s = tcp.GetStream();
					string line = new StreamReader(s, Encoding.UTF8).ReadLine();
					if (line == null) return;
					string ip = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.MapToIPv4().ToString();
					string reply = _handle(line.TrimEnd('\r'), ip);
					byte[] b = Encoding.UTF8.GetBytes(reply);
					s.Write(b, 0, b.Length);
				}
				catch (Exception)
				{
				}
			}
		}

		static string _handle(string line, string ip)
		{
			string[] f = line.Split('\t');
			lock (_lock)
			{
				_expire();
				if (f[0] == "REG" && f.Length >= 10)
				{
					Host h = new Host()
					{
						type = f[1], name = f[2], comment = f[3], ip = ip, port = f[4], players = f[5], limit = f[6],
						password = f[7], nat = f[8], guid = f[9], seen = DateTime.UtcNow
					};
					int port;
					if (!int.TryParse(h.port, out port)) return _log(line, "ERR\tbad port\n");
					bool known = _hosts.ContainsKey(ip + ":" + port);
					_hosts[ip + ":" + port] = h;
					Program.Log("master REG " + h.type + " \"" + h.name + "\" " + ip + ":" + port + " players " + h.players + "/" + h.limit + (known ? " (refresh)" : " (new)") + " -> OK");
					return "OK\n";
				}
				if (f[0] == "UNREG" && f.Length >= 2)
				{
					bool removed = _hosts.Remove(ip + ":" + f[1]);
					return _log(line, removed ? "OK\n" : "ERR\tnot registered\n");
				}
				if (f[0] == "LIST" && f.Length >= 2)
				{
					StringBuilder sb = new StringBuilder();
					int n = 0;
					foreach (Host h in _hosts.Values)
					{
						if (h.type != f[1]) continue;
						sb.Append("HOST\t").Append(h.name).Append('\t').Append(h.comment).Append('\t').Append(h.ip).Append('\t').Append(h.port)
							.Append('\t').Append(h.players).Append('\t').Append(h.limit).Append('\t').Append(h.password).Append('\t').Append(h.nat)
							.Append('\t').Append(h.guid).Append('\n');
						n++;
					}
					Program.Log("master LIST " + f[1] + " -> " + n + " hosts");
					return sb.Append("END\n").ToString();
				}
				return _log(line, "ERR\tunknown request\n");
			}
		}

		static string _log(string line, string reply)
		{
			Program.Log("master " + line.Split('\t')[0] + " -> " + reply.TrimEnd('\n').Replace('\t', ' '));
			return reply;
		}

		// Hosts not refreshed for timeoutSeconds are dropped.
		static void _expire()
		{
			List<string> old = new List<string>();
			foreach (KeyValuePair<string, Host> kv in _hosts)
				if ((DateTime.UtcNow - kv.Value.seen).TotalSeconds > timeoutSeconds) old.Add(kv.Key);
			foreach (string k in old)
			{
				Program.Log("master host " + k + " expired");
				_hosts.Remove(k);
			}
		}
	}
}
