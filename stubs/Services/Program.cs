// Stand-in for the game's servers: web API, news feeds, analytics sink, chat server with its player-count page, master server; loopback only.
using System;
using System.IO;
using System.Threading;

namespace OGAT.Services
{
	public static class Program
	{
		public static int httpPort = 8090;
		public static int chatPort = 8091;
		public static int chatStatsPort = 8880;
		public static int masterPort = 23466;
		public static int servers = 1;
		public static string country = string.Empty;

		static readonly object _logLock = new object();

		const string usage = "usage: Services [--http PORT] [--chat PORT] [--chatstats PORT] [--master PORT] [--data FILE] [--servers N] [--country CC]";

		public static int Main(string[] args)
		{
			string dataFile = "services-data.json";
			for (int i = 0; i < args.Length; i++)
			{
				string v = i + 1 < args.Length ? args[i + 1] : null;
				if (v == null) { Console.Error.WriteLine(usage); return 2; }
				switch (args[i])
				{
					case "--http": httpPort = int.Parse(v); break;
					case "--chat": chatPort = int.Parse(v); break;
					case "--chatstats": chatStatsPort = int.Parse(v); break;
					case "--master": masterPort = int.Parse(v); break;
					case "--data": dataFile = v; break;
					case "--servers": servers = Math.Max(1, int.Parse(v)); break;
					case "--country": country = v; break;
					default: Console.Error.WriteLine(usage); return 2;
				}
				i++;
			}
			Store.Load(Path.GetFullPath(dataFile));
			WebApi.Start();
			ChatServer.Start();
			MasterList.Start();
			Log("data " + Path.GetFullPath(dataFile) + " (" + Store.data.accounts.Count + " accounts)");
			Log("http on 127.0.0.1:" + httpPort);
			Log("chat on 127.0.0.1:" + chatPort);
			Log("chatstats on 127.0.0.1:" + chatStatsPort);
			Log("master on 127.0.0.1:" + masterPort);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		public static void Log(string line)
		{
			lock (_logLock) Console.WriteLine("[services] " + line);
		}
	}
}
