using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace OGAT.Tests
{
	/// <summary>
	/// A second player: the start (player.dll, copied beside the tests) as a process of its own, driven through its
	/// stdin and read from its stdout, for tests with two peers (the test's own world is the other one).
	///
	///   using (Peer bob = new Peer(svc))                           // or new Peer(svc, settingsIni: "...", dedicated: true)
	///   {
	///       bob.signIn("bob");                                      // sign-in form, username, tutorial: ends on the News page
	///       bob.send("ui btn_serverList");                          // any command of player/Program.cs; waits for its screen
	///       Assert.True(bob.waitFor("Alice room", 20));            // until the screen shows it; the test's world runs meanwhile
	///       bob.send("click {Server list item}");
	///       Assert.True(bob.waitForState("Lobby", 20));
	///       string screen = bob.lastScreen;                         // the last state line + screen block printed
	///   }                                                           // Dispose kills the process
	///
	/// Each peer has its own data folder (dataDir; settings.ini is written there when given) and so its own
	/// PlayerPrefs and sign-in identity. Everything the process printed, logs included, is in output.
	/// Host games in the test's own world (World.start gives it a free port), not in a peer: a non-dedicated
	/// peer would host on the game's fixed port 5780. A dedicated peer hosts on settings.ini's dedicated_port.
	/// </summary>
	public sealed class Peer : IDisposable
	{
		public readonly string dataDir;
		readonly Process _proc;
		readonly object _lock = new object();
		readonly StringBuilder _output = new StringBuilder();
		StringBuilder _block;
		string _lastScreen = string.Empty;
		int _blocks, _notes;

		public Peer(Services services, string settingsIni = null, bool dedicated = false)
		{
			// one level down: a dedicated server writes stats.txt beside its data folder
			dataDir = Path.Combine(Path.GetTempPath(), "ogat_peer_" + Guid.NewGuid().ToString("N"), "Data");
			Directory.CreateDirectory(dataDir);
			if (settingsIni != null) File.WriteAllText(Path.Combine(dataDir, "settings.ini"), settingsIni);
			ProcessStartInfo psi = new ProcessStartInfo("dotnet");
			psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "player.dll"));
			if (dedicated) psi.ArgumentList.Add("--dedicated");
			psi.WorkingDirectory = dataDir;
			psi.Environment["OGAT_DATA"] = dataDir;
			psi.Environment.Remove("OGAT_PREFS");
			if (services != null) psi.Environment["OGAT_SERVICES"] = services.url;
			else psi.Environment.Remove("OGAT_SERVICES");
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			_proc = Process.Start(psi);
			_proc.OutputDataReceived += (s, e) => { if (e.Data != null) _line(e.Data); };
			_proc.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lock) _output.AppendLine(e.Data); };
			_proc.BeginOutputReadLine();
			_proc.BeginErrorReadLine();
			// the first screen is printed after the start's first frames
			_waitBlocks(0, 30);
		}

		/// <summary>The last state line and screen block the peer printed.</summary>
		public string lastScreen { get { lock (_lock) return _lastScreen; } }

		/// <summary>The state named in the last block ("Login", "Lobby", ...).</summary>
		public string state
		{
			get
			{
				string s = lastScreen;
				const string head = "=== state: ";
				if (!s.StartsWith(head)) return null;
				int end = s.IndexOf(" ===", head.Length);
				return end < 0 ? null : s.Substring(head.Length, end - head.Length);
			}
		}

		/// <summary>Everything the peer printed so far (logs, screens, notes).</summary>
		public string output { get { lock (_lock) return _output.ToString(); } }

		public bool exited { get { return _proc.HasExited; } }

		/// <summary>Sends one command line and waits (up to 15 s) for the screen it prints, or for the note it prints
		/// when it did nothing. False when neither came.</summary>
		public bool send(string command)
		{
			int blocks, notes;
			lock (_lock) { blocks = _blocks; notes = _notes; }
			_proc.StandardInput.WriteLine(command);
			_proc.StandardInput.Flush();
			DateTime end = DateTime.UtcNow.AddSeconds(15);
			while (DateTime.UtcNow < end && !_proc.HasExited)
			{
				lock (_lock) if (_blocks > blocks || _notes > notes) return true;
				Thread.Sleep(10);
			}
			return false;
		}

		/// <summary>Until the screen holds the text; false after that many seconds. While it waits, the test's own world
		/// runs too (Engine.RunFrame at the engine's pace), so it answers the peer.</summary>
		public bool waitFor(string text, int seconds)
		{
			return waitUntil(() => lastScreen.Contains(text), seconds);
		}

		public bool waitForState(string stateName, int seconds)
		{
			return waitUntil(() => state == stateName, seconds);
		}

		/// <summary>Until the condition holds (checked on each new screen); false after that many seconds. The test's own
		/// world runs meanwhile, as in waitFor.</summary>
		public bool waitUntil(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (true)
			{
				if (done()) return true;
				if (DateTime.UtcNow >= end || _proc.HasExited) return false;
				for (int i = 0; i < 5; i++)
				{
					Engine.RunFrame();
					Thread.Sleep(20);
				}
				send("screen");
			}
		}

		/// <summary>Signs a new identity in (nickname@example.test) with that username and goes through the tutorial:
		/// true once on the News page. The 7.5 s splash is cut short by the call the Logo state makes at its end.</summary>
		public bool signIn(string nickname)
		{
			if (!waitUntil(() => state == "Logo" || state == "Login", 30)) return false;
			if (state == "Logo") send("send Game useState login");
			if (!waitFor("[button] Log in", 30)) return false;
			send("type zdx_email " + nickname + "@example.test");
			send("type zdx_nickname " + nickname);
			send("click Log in");
			if (!waitUntil(() => lastScreen.Contains("[button] Register") || (state != "Login" && state != null), 30)) return false;
			if (state == "Login") send("click Register");
			for (int page = 0; page < 10 && waitUntil(() => state != "Login", 30) && state == "Instructions"; page++)
			{
				if (!waitUntil(() => lastScreen.Contains("[button] Next") || lastScreen.Contains("[button] Let's start!"), 30)) return false;
				send(lastScreen.Contains("[button] Let's start!") ? "click Let's start!" : "click Next");
			}
			if (state == "ActivationReminder") send("click I'll do it later");
			return waitForState("News", 30);
		}

		public void Dispose()
		{
			try { _proc.Kill(true); } catch (Exception) { }
			_proc.Dispose();
		}

		void _line(string line)
		{
			lock (_lock)
			{
				_output.AppendLine(line);
				if (line.StartsWith("=== state: "))
				{
					_block = new StringBuilder();
					_block.AppendLine(line);
				}
				else if (_block != null)
				{
					if (line == "===")
					{
						_lastScreen = _block.ToString();
						_block = null;
						_blocks++;
					}
					else _block.AppendLine(line);
				}
				else if (line.StartsWith("(")) _notes++;
			}
		}

		void _waitBlocks(int count, int seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end && !_proc.HasExited)
			{
				lock (_lock) if (_blocks > count) return;
				Thread.Sleep(10);
			}
		}
	}
}
