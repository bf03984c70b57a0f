using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using RENNOTIA.OGAT;
using UnityEngine;

namespace OGAT.Tests
{
	/// <summary>The stand-in services (stubs/Services) as a process of their own on free loopback ports.</summary>
	public sealed class Services : IDisposable
	{
		public int http, chat, chatStats, master;
		public string url { get { return "http://127.0.0.1:" + http; } }
		Process _proc;
		static readonly HttpClient _client = new HttpClient();

		public Services(params string[] extra)
		{
			// a free port may be taken again before the services bind it: then they start over on others
			string why = null;
			for (int attempt = 0; attempt < 3; attempt++)
			{
				why = start(extra);
				if (why == null) return;
				Dispose();
			}
			throw new Exception("the services did not start: " + why);
		}

		string start(string[] extra)
		{
			http = freePort(); chat = freePort(); chatStats = freePort(); master = freePort();
			string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Services/bin/Debug/net10.0/Services.dll"));
			string data = Path.Combine(Path.GetTempPath(), "ogat_svc_" + Guid.NewGuid().ToString("N") + ".json");
			ProcessStartInfo psi = new ProcessStartInfo("dotnet");
			foreach (string a in new[] { dll, "--http", http.ToString(), "--chat", chat.ToString(), "--chatstats", chatStats.ToString(), "--master", master.ToString(), "--data", data })
				psi.ArgumentList.Add(a);
			foreach (string a in extra) psi.ArgumentList.Add(a);
			psi.WorkingDirectory = Path.GetDirectoryName(dll);
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			_proc = Process.Start(psi);
			string errors = "";
			_proc.ErrorDataReceived += (s, e) => { if (e.Data != null) errors += e.Data + "\n"; };
			_proc.BeginErrorReadLine();
			ManualResetEventSlim up = new ManualResetEventSlim();
			_proc.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("[services] master on ")) up.Set(); };
			_proc.BeginOutputReadLine();
			for (int i = 0; i < 300 && !up.IsSet; i++)
				if (up.Wait(100) || _proc.HasExited) break;
			return up.IsSet ? null : (_proc.HasExited ? "exited: " : "no answer in 30 s: ") + errors;
		}

		public string post(string path, params string[] kv)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			for (int i = 0; i + 1 < kv.Length; i += 2) form[kv[i]] = kv[i + 1];
			return _client.PostAsync(url + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
		}

		public string get(string path)
		{
			return _client.GetStringAsync(url + path).Result;
		}

		public void Dispose()
		{
			try { _proc.Kill(true); } catch { }
		}

		public static int freePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int p = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}
	}

	/// <summary>A fresh world built by the start's Scene, as the program builds it.</summary>
	public static class World
	{
		/// <summary>dataDir: the data folder (and so the PlayerPrefs) of an earlier start, for a second start.</summary>
		public static Game start(Services services = null, string settingsIni = null, string dataDir = null)
		{
			Engine.Reset();
			Config.dedicated_server_active = false;
			Config.serverPort = Services.freePort();
			NetPlayer.players.Clear();
			// the item types' lookups keep what Resources held in the last world (PlayerWeapon._allPlayerWeapon, ...)
			foreach (Type t in new[] { typeof(PlayerWeapon), typeof(MagazineType), typeof(ConsumableType), typeof(ResourceType) })
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
					if (f.FieldType == t.MakeArrayType()) f.SetValue(null, null);
			string data = dataDir ?? Path.Combine(Path.GetTempPath(), "ogat_data_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(data, "maps"));
			if (settingsIni != null) File.WriteAllText(Path.Combine(data, "settings.ini"), settingsIni);
			Environment.SetEnvironmentVariable("OGAT_DATA", data);
			Environment.SetEnvironmentVariable("OGAT_PREFS", null);
			Environment.SetEnvironmentVariable("OGAT_SERVICES", services == null ? null : services.url);
			// no test asks the machine's real gateway: without a router stand-in, UPnP asks a closed loopback port
			if (Environment.GetEnvironmentVariable("OGAT_GATEWAY") == null)
				Environment.SetEnvironmentVariable("OGAT_GATEWAY", "127.0.0.1:" + Services.freePort());
			return OGATPlayer.Scene.Build();
		}

		/// <summary>Runs frames until the condition holds; false when it did not within maxFrames.
		/// Web replies and network messages arrive on other threads, so each frame also gives them a moment.</summary>
		public static bool runUntil(Func<bool> done, int maxFrames = 5000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Engine.RunFrame();
				Thread.Sleep(1);
			}
			return done();
		}

		/// <summary>Waits for an enabled button or toggle with this caption, then clicks it (taken in the next frame).</summary>
		public static bool click(string caption, int maxFrames = 5000)
		{
			if (!runUntil(() => GUIHost.Controls.Exists(c => c.Enabled && c.Text == caption), maxFrames)) return false;
			return GUIHost.Click(caption);
		}

		public static string state()
		{
			return Game.instance.currentState == null ? null : Game.instance.currentState.gameObject.name;
		}
	}
}
