using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIA.OGAT;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace OGAT.Tests
{
	/// <summary>
	/// Two peers over loopback: the test's own world and a second player process (Peer); the dedicated server from
	/// settings.ini.
	/// </summary>
	public class NetworkTests
	{
		// ---- the test's own world, driven as a user would ----

		static bool enabledButton(string caption)
		{
			return GUIHost.Controls.Exists(c => c.Enabled && c.Kind == "button" && c.Text == caption);
		}

		// sign-in form, username, tutorial: ends on the News page
		static void signIn(string nickname)
		{
			Assert.True(World.runUntil(() => World.state() == "Login" && GUIHost.Has("Log in")));
			GUIHost.Type("zdx_email", nickname + "@example.test");
			GUIHost.Type("zdx_nickname", nickname);
			GUIHost.Click("Log in");
			Assert.True(World.click("Register"));
			Assert.True(World.runUntil(() => World.state() != "Login"));
			while (World.state() == "Instructions")
			{
				Assert.True(World.runUntil(() => enabledButton("Next") || enabledButton("Let's start!") || World.state() != "Instructions"));
				if (World.state() == "Instructions") GUIHost.Click(enabledButton("Let's start!") ? "Let's start!" : "Next");
				Engine.RunFrames(2);
			}
			Assert.Equal("News", World.state());
		}

		// server list, "Host a new game", name (and password): ends in the lobby, hosting
		static void hostGame(string name, string password)
		{
			GameObject btn = GameObject.Find("btn_serverList");
			UIHost.Enter(btn);
			UIHost.Click(btn);
			Engine.RunFrames(10);
			UIHost.Exit(btn);
			Assert.True(World.click("Host a new game"));
			Assert.True(World.runUntil(() => GUIHost.Has("Server name")));
			GUIHost.Type("0", name);
			if (password != null)
			{
				Assert.True(World.click("Password protected"));
				Assert.True(World.runUntil(() => GUIHost.Controls.Exists(c => c.Kind == "field" && c.Index == 1)));
				GUIHost.Type("1", password);
			}
			Assert.True(World.click("Host game"));
			Assert.True(World.runUntil(() => World.state() == "Lobby" && Network.isServer && NetPlayer.myNetPlayer != null));
		}

		// frames as fast as they go, for the server's own time to run out (a match, the results)
		static bool runFast(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Engine.RunFrame();
			}
			return done();
		}

		static NetPlayer player(string username)
		{
			return NetPlayer.players.FirstOrDefault(p => p != null && p.profile.username == username);
		}

		// the lobby's player rows, from its two team lists (blue first): team of each row's name
		static List<KeyValuePair<string, int>> lobbyRows(string screen)
		{
			List<KeyValuePair<string, int>> rows = new List<KeyValuePair<string, int>>();
			string[] lines = screen.Split('\n');
			int headers = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				string l = lines[i];
				if (l == "[label] Name") headers++;
				else if (l.StartsWith("[label] Unbalanced") || l == "[label] Server settings") break;
				// a row: name, level badge, kills/deaths
				else if (headers > 0 && i + 2 < lines.Length && lines[i + 1].StartsWith("[label] [img]badge_small"))
					rows.Add(new KeyValuePair<string, int>(l.Substring("[label] ".Length), headers - 1));
			}
			return rows;
		}

		// the team whose list shows the name, -1 when none does
		static int lobbyTeam(string screen, string username)
		{
			foreach (KeyValuePair<string, int> r in lobbyRows(screen)) if (r.Key == username) return r.Value;
			return -1;
		}

		// the peer: sign in, server list, the host's line
		internal static void findHost(Peer peer, string nickname, string serverName)
		{
			Assert.True(peer.signIn(nickname), peer.lastScreen);
			peer.send("ui btn_serverList");
			Assert.True(peer.waitFor(serverName, 30), peer.lastScreen);
		}

		static void joinWithPassword(Peer peer, string password)
		{
			peer.send("click {Server list item}");
			Assert.True(peer.waitFor("[field:PasswordField]", 20), peer.lastScreen);
			peer.send("type PasswordField " + password);
			Assert.True(peer.waitFor("[button] OK", 20), peer.lastScreen);
			peer.send("click OK");
		}

		static bool inLobbyWith(Peer peer, params string[] names)
		{
			return peer.state == "Lobby" && names.All(n => lobbyTeam(peer.lastScreen, n) >= 0);
		}

		[Fact]
		public void TheSecondPlayerFindsTheHostIsRefusedAWrongPasswordJoinsAndSwitchesTeam()
		{
			using (Services svc = new Services())
			using (Peer bob = new Peer(svc))
			{
				World.start(svc);
				signIn("alice");
				hostGame("Alice room", "secret");
				findHost(bob, "bob", "Alice room");

				joinWithPassword(bob, "wrong");
				Assert.True(bob.waitFor("Wrong server password", 20), bob.lastScreen);
				Assert.Equal("ServerList", bob.state);
				Assert.Single(NetPlayer.players);
				bob.send("click OK");

				joinWithPassword(bob, "secret");
				Assert.True(bob.waitUntil(() => inLobbyWith(bob, "alice", "bob"), 20), bob.lastScreen);
				Assert.True(World.runUntil(() => player("bob") != null));
				int before = player("bob").team;
				Assert.Equal(before, lobbyTeam(bob.lastScreen, "bob"));
				Assert.NotEqual(player("alice").team, before);

				bob.send("click Switch team");
				Assert.True(bob.waitUntil(() => lobbyTeam(bob.lastScreen, "bob") == 1 - before, 20), bob.lastScreen);
				Assert.True(World.runUntil(() => player("bob").team == 1 - before));
				Assert.Equal(player("alice").team, player("bob").team);
				Assert.Equal(lobbyTeam(bob.lastScreen, "alice"), lobbyTeam(bob.lastScreen, "bob"));
			}
		}

		/// <summary>A host that is still listed but no longer there: the join fails with the game's error and the
		/// player is back on the server list.</summary>
		[Fact]
		public void JoiningAListedHostThatIsGoneFailsWithTheConnectionError()
		{
			using (Services svc = new Services())
			{
				// a registration whose game port nobody listens on (the master server's line protocol)
				using (System.Net.Sockets.TcpClient c = new System.Net.Sockets.TcpClient("127.0.0.1", svc.master))
				{
					StreamWriter w = new StreamWriter(c.GetStream());
					w.Write("REG\tOGAT_710\tGone room\tH|IT|7|2|GaT|GaT_map1|L|carol||S|A|\t" + Services.freePort() + "\t1\t8\t0\t0\t0\n");
					w.Flush();
					Assert.Equal("OK", new StreamReader(c.GetStream()).ReadLine());
				}
				World.start(svc);
				signIn("dave");
				GameObject btn = GameObject.Find("btn_serverList");
				UIHost.Enter(btn);
				UIHost.Click(btn);
				Assert.True(World.runUntil(() => GUIHost.Has("Gone room")));
				Assert.True(World.click("{Server list item}"));
				Assert.True(World.runUntil(() => GUIHost.Has("Error: ConnectionFailed")));
				Assert.Equal("ServerList", World.state());
				Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
			}
		}

		/// <summary>
		/// Instantiate and buffering: a joiner gets the objects made before it came (the Server object, the host's
		/// NetPlayer) and the host gets its NetPlayer; a kicked player's objects and buffered calls are dropped, so
		/// when it joins again nobody sees a ghost of it. Then the match: a spawn sent to that player alone moves its
		/// body there, and the position reaches the host through NetPlayer's state sync within the encoding's step.
		/// </summary>
		[Fact]
		public void AJoinerGetsWhatWasMadeBeforeAKickedPlayerLeavesNoGhostAndPositionsSyncWithinTheEncodingStep()
		{
			using (Services svc = new Services())
			using (Peer bob = new Peer(svc))
			{
				World.start(svc);
				signIn("alice");
				hostGame("Open room", null);
				findHost(bob, "bob", "Open room");
				bob.send("click {Server list item}");
				Assert.True(bob.waitUntil(() => inLobbyWith(bob, "alice", "bob"), 20), bob.lastScreen);
				Assert.True(World.runUntil(() => player("bob") != null));
				NetPlayer first = player("bob");
				Assert.False(first.networkView.isMine);
				Assert.Equal(Network.connections[0], first.networkView.owner);

				Assert.True(World.click("{Lobby kickBtn}"));
				Assert.True(bob.waitFor("You've been kicked from the game", 20), bob.lastScreen);
				Assert.Equal("ServerList", bob.state);
				Assert.True(World.runUntil(() => NetPlayer.players.Count == 1 && first == null));

				bob.send("click OK");
				bob.send("click {Server list item}");
				Assert.True(bob.waitUntil(() => inLobbyWith(bob, "alice", "bob"), 20), bob.lastScreen);
				Assert.True(World.runUntil(() => NetPlayer.players.Count == 2 && player("bob") != null));
				Assert.Equal(2, lobbyRows(bob.lastScreen).Count);
				Assert.Single(Network.connections);

				// the match
				Assert.True(World.click("Start match!"));
				Assert.True(World.runUntil(() => World.state() == "InGame", 20000));
				Assert.True(bob.waitForState("InGame", 30), bob.lastScreen);
				NetPlayer b = player("bob");
				Assert.True(World.runUntil(() => b.remotePlayer != null && b.spawnPointIndex.val >= 0));

				SpawnPoint target = UnityEngine.Object.FindObjectsOfType<SpawnPoint>()
					.First(sp => (int)sp.playerType == (b.team == 0 ? 0 : 1) && sp.index == (b.spawnPointIndex.val + 2) % 4);
				Vector3 to = target.transform.position;
				Server.instance.networkView.RPC("C_spawn", b.networkView.owner, b.networkView.viewID, target.index);
				float step = Config.mapSize / 32767f;
				Assert.True(bob.waitUntil(() => Mathf.Abs(b.lastNetPos_player.x - to.x) <= step && Mathf.Abs(b.lastNetPos_player.z - to.z) <= step, 10),
					"host sees bob at " + b.lastNetPos_player + ", spawn point " + to);
				Assert.True(World.runUntil(() => Vector3.Distance(b.remotePlayer.rigidbody.position, new Vector3(to.x, b.remotePlayer.rigidbody.position.y, to.z)) < 2f * step));
			}
		}

		// ---- the dedicated server ----

		static string dedicatedIni(Services svc, int port, string name, string admin, int minPlayers)
		{
			DateTime shutdown = DateTime.UtcNow.AddHours(3);
			return "dedicated_active=1\ndedicated_masterServer_ip=127.0.0.1\ndedicated_masterServer_port=" + svc.master + "\n"
				+ "dedicated_country=DE\ndedicated_name=" + name + "\ndedicated_password=\ndedicated_min_match_players=" + minPlayers + "\n"
				+ "dedicated_maxPlayers=6\ndedicated_port=" + port + "\ndedicated_gamemode=0\ndedicated_admin=" + admin + "\n"
				+ "dedicated_use_upnp=0\ndedicated_useRandomGamemode=0\ndedicated_useAutoJoin=1\ndedicated_premiumOnly=0\n"
				+ "dedicated_teamAutoSwap=1\ndedicated_shutdown_hour=" + shutdown.Hour + "\ndedicated_shutdown_min=" + shutdown.Minute + "\n";
		}

		// a data folder of its own one level down: ServerStats writes stats.txt beside it
		static string dedicatedDataDir()
		{
			return Path.Combine(Path.GetTempPath(), "ogat_ded_" + Guid.NewGuid().ToString("N"), "Data");
		}

		static string readShared(string path)
		{
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader r = new StreamReader(fs))
				return r.ReadToEnd();
		}

		[Fact]
		public void ADedicatedStartHostsAfterFiveSecondsRegistersAsDedicatedShowsItsInfoAndKeepsStats()
		{
			using (Services svc = new Services())
			{
				int port = Services.freePort();
				string data = dedicatedDataDir();
				World.start(svc, dedicatedIni(svc, port, "Night shift", "boss", 2), data);
				Assert.True(World.runUntil(() => Network.isServer));
				Assert.True(Time.time >= 5f);
				Assert.Equal("Lobby", World.state());
				Assert.Equal(port, Network.player.port);
				// no player of its own
				Assert.Empty(NetPlayer.players);

				HostData host = null;
				int frame = 0;
				Assert.True(World.runUntil(() =>
				{
					host = MasterServer.PollHostList().FirstOrDefault(h => h.port == port);
					if (host == null && frame++ % 50 == 0) MasterServer.RequestHostList("OGAT_710");
					return host != null;
				}));
				Assert.Equal("Night shift", host.gameName);
				string[] comment = host.comment.Split('|');
				Assert.Equal("D", comment[0]);
				Assert.Equal("DE", comment[1]);
				Assert.Equal("6", comment[2]);
				Assert.Equal("Dedicated", comment[7]);
				Assert.Equal(6, host.playerLimit);
				Assert.False(host.passwordProtected);

				Assert.True(GUIHost.Has("Name: Night shift"));
				Assert.True(GUIHost.Has("Server port: " + port));
				Assert.True(GUIHost.Has("Master server: 127.0.0.1:" + svc.master));
				Assert.True(GUIHost.Has("Is server: True - Is client: False"));

				string stats = Path.Combine(Path.GetDirectoryName(data), "stats.txt");
				Assert.True(World.runUntil(() => File.Exists(stats) && readShared(stats).Contains("Clients: 0 - Matches:  0")));
			}
		}

		/// <summary>
		/// A player joins the dedicated server from the server list; the admin named in settings.ini asks /info and
		/// starts the match with /start (one player is under dedicated_min_match_players); the match runs to its
		/// result and both go back to the lobby, teams swapped as dedicated_teamAutoSwap says.
		/// </summary>
		[Fact]
		public void APlayerJoinsTheDedicatedServerAndItsAdminStartsAMatchThatRunsToItsResult()
		{
			using (Services svc = new Services())
			using (Peer bob = new Peer(svc))
			{
				int port = Services.freePort();
				Game game = World.start(svc, dedicatedIni(svc, port, "Dedicated match", "bob", 2), dedicatedDataDir());
				Assert.True(World.runUntil(() => Network.isServer));
				findHost(bob, "bob", "Dedicated match");
				bob.send("click {Server list item}");
				Assert.True(bob.waitUntil(() => inLobbyWith(bob, "bob"), 20), bob.lastScreen);
				int team = lobbyTeam(bob.lastScreen, "bob");

				bob.send("click Match");
				bob.send("type GlobalChatTextField /info");
				bob.send("press Return");
				Assert.True(bob.waitFor("Restarting in: 0", 20), bob.lastScreen);
				Assert.Contains("[label] OGAT server r710.0", bob.lastScreen);
				Assert.Equal("Lobby", World.state());

				bob.send("type GlobalChatTextField /start");
				bob.send("press Return");
				Assert.True(bob.waitForState("InGame", 30), bob.lastScreen);
				Assert.True(World.runUntil(() => World.state() == "InGame"));

				// the match runs out its time on the server: the guards (blue) win
				Assert.True(runFast(() => World.state() == "Results", 20000));
				Assert.True(game.match.blueTeamWin);
				Assert.True(bob.waitForState("Results", 10), bob.lastScreen);
				Assert.True(runFast(() => World.state() == "Lobby", 2000));
				Assert.True(bob.waitUntil(() => inLobbyWith(bob, "bob"), 20), bob.lastScreen);
				Assert.Equal(1 - team, lobbyTeam(bob.lastScreen, "bob"));
				// the win is counted for the team that has the winners after the swap
				Assert.Equal(1, game.match.nWin_red.val);
				Assert.Contains("[label] 1\n[label] Thieves", bob.lastScreen);
			}
		}

		static string shutdownIni(DateTime at)
		{
			return "dedicated_active=0\ndedicated_masterServer_ip=127.0.0.1\ndedicated_masterServer_port=23466\ndedicated_country=IT\n"
				+ "dedicated_name=x\ndedicated_password=\ndedicated_min_match_players=2\ndedicated_maxPlayers=8\ndedicated_port=5790\n"
				+ "dedicated_gamemode=0\ndedicated_admin=boss\ndedicated_use_upnp=0\ndedicated_useRandomGamemode=0\ndedicated_useAutoJoin=0\n"
				+ "dedicated_premiumOnly=0\ndedicated_teamAutoSwap=0\ndedicated_shutdown_hour=" + at.Hour + "\ndedicated_shutdown_min=" + at.Minute + "\n";
		}

		/// <summary>
		/// The shutdown hour is a UTC hour (the date is built from UTC and ServerRestarter counts down to it in UTC):
		/// half an hour ago means tomorrow, in half an hour means today, west or east of Greenwich.
		/// </summary>
		[Fact]
		public void TheShutdownTimeIsTheNextOneInUtcWhateverTheServersTimeZone()
		{
			string tz = Environment.GetEnvironmentVariable("TZ");
			string dir = Path.Combine(Path.GetTempPath(), "ogat_tz_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				Environment.SetEnvironmentVariable("OGAT_DATA", dir);
				foreach (string zone in new[] { "America/New_York", "Asia/Tokyo" })
				{
					Environment.SetEnvironmentVariable("TZ", zone);
					TimeZoneInfo.ClearCachedData();
					Assert.NotEqual(TimeSpan.Zero, TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow));

					File.WriteAllText(Path.Combine(dir, "settings.ini"), shutdownIni(DateTime.UtcNow.AddMinutes(-30)));
					Config.loadIniSettings();
					TimeSpan left = Config.dedicated_shutdownDate - DateTime.UtcNow;
					Assert.InRange(left.TotalHours, 23.4, 23.6);

					File.WriteAllText(Path.Combine(dir, "settings.ini"), shutdownIni(DateTime.UtcNow.AddMinutes(30)));
					Config.loadIniSettings();
					left = Config.dedicated_shutdownDate - DateTime.UtcNow;
					Assert.InRange(left.TotalMinutes, 28.9, 30.1);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", tz);
				TimeZoneInfo.ClearCachedData();
				Environment.SetEnvironmentVariable("OGAT_DATA", null);
			}
		}

		/// <summary>ServerRestarter: each warning once as its threshold is passed, then the shutdown.</summary>
		[Fact]
		public void TheRestarterWarnsAsTheShutdownNearsAndThenQuits()
		{
			using (Services svc = new Services())
			{
				World.start(svc, dedicatedIni(svc, Services.freePort(), "Restarting", "boss", 2), dedicatedDataDir());
				List<string> said = new List<string>();
				Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("[SRV] System chat: WARNING")) said.Add(text.Substring(19)); };
				Assert.True(World.runUntil(() => Network.isServer));

				Config.dedicated_shutdownDate = DateTime.UtcNow.AddMinutes(4.5);
				Assert.True(World.runUntil(() => said.Count == 2));
				Engine.RunFrames(400);
				Assert.Equal(new[] { "WARNING: Server shutdown in 10 minutes", "WARNING: Server shutdown in 5 minutes" }, said);
				Assert.False(Application.quitRequested);

				Config.dedicated_shutdownDate = DateTime.UtcNow.AddSeconds(3);
				Assert.True(World.runUntil(() => Application.quitRequested));
				Assert.Equal(new[] { "4 minutes", "3 minutes", "2 minutes", "1 minute" }, said.Skip(2).Take(4).Select(s => s.Substring("WARNING: Server shutdown in ".Length)));
				Assert.Equal("WARNING: Server shutdown", said.Last());
			}
		}
	}
}
