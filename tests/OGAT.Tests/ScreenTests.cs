/*
 * Drives the game's menu screens end to end, one test per flow, each test starting the game
 * against a fresh local Services instance that is disposed when the test ends. The helpers form a
 * chain: signIn starts the game and registers a new email and username; toNews also dismisses the
 * activation reminder; host goes from the news page through the server list into a hosted lobby.
 * Frames advance only through World.runUntil and Engine.RunFrames, so every wait is counted in
 * frames and fails with the visible screen dumped. Some tests add extra processes (Router, Peer)
 * or a raw TCP chat client (ChatPeer). Some tests restart the game with World.start and the same
 * data directory to check what was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using RENNOTIA.OGAT;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace OGAT.Tests
{
	/// <summary>The menu screens run from the start against the stand-in services.</summary>
	public class ScreenTests
	{
		/// <summary>The router stand-in (stubs/Router) as a process of its own on free loopback ports.</summary>
		sealed class Router : IDisposable
		{
			/// <summary>
			/// ssdp has no initializer and is set in the constructor from a bound UDP socket; http
			/// comes from Services.freePort.
			/// </summary>
			public readonly int ssdp, http = Services.freePort();
			/// <summary>
			/// The router process, started in the constructor and killed with its child processes
			/// in Dispose.
			/// </summary>
			readonly Process _proc;
			/// <summary>
			/// One static client shared by all instances, used only for the mappings query.
			/// </summary>
			static readonly HttpClient _client = new HttpClient();

			public Router()
			{
				// Binding port 0 makes the OS choose a free UDP port; the socket is closed at once
				// so the router can bind that same port.
				using (UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) ssdp = ((IPEndPoint)u.Client.LocalEndPoint).Port;
				// Goes five directories up from the test output folder to the repository root,
				// then down to the router's Debug build.
				string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Router/bin/Debug/net10.0/Router.dll"));
				ProcessStartInfo psi = new ProcessStartInfo("dotnet");
				// ArgumentList passes each value as its own argument, so the path needs no quoting
				// even if it has spaces.
				foreach (string a in new[] { dll, "--ssdp", ssdp.ToString(), "--http", http.ToString() }) psi.ArgumentList.Add(a);
				psi.RedirectStandardOutput = true;
				psi.RedirectStandardError = true;
				_proc = Process.Start(psi);
				// The error stream is redirected, so it is read asynchronously and discarded;
				// nothing waits on its content.
				_proc.ErrorDataReceived += (s, e) => { };
				_proc.BeginErrorReadLine();
				ManualResetEventSlim up = new ManualResetEventSlim();
				// The constructor blocks until the router prints the line that starts with
				// "[router] SSDP on". Output before that line is ignored.
				_proc.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("[router] SSDP on")) up.Set(); };
				_proc.BeginOutputReadLine();
				// Fails the test after 30 seconds rather than letting later steps talk to a router
				// that is not listening.
				if (!up.Wait(30000)) throw new Exception("the router did not start");
				// The game reads OGAT_GATEWAY to find its gateway, so setting it here sends the
				// game's port-mapping requests to this router's SSDP port.
				Environment.SetEnvironmentVariable("OGAT_GATEWAY", "127.0.0.1:" + ssdp);
			}

			/// <summary>
			/// Returns the router's /mappings page as plain text; callers only search it for a port
			/// number.
			/// </summary>
			public string mappings()
			{
				// .Result blocks the test thread until the HTTP reply arrives; the game is not
				// advanced while it waits.
				return _client.GetStringAsync("http://127.0.0.1:" + http + "/mappings").Result;
			}

			public void Dispose()
			{
				// Clears the variable first, so later tests in this process stop using this
				// router's port.
				Environment.SetEnvironmentVariable("OGAT_GATEWAY", null);
				// Kill(true) also ends child processes. A process that has already exited throws,
				// and that exception is ignored.
				try { _proc.Kill(true); } catch { }
			}
		}

		// ---- the way in: a new identity signs in and chooses its username ----

		static void signIn(Services svc, string name, bool tutorialSeen = true)
		{
			// Also sets the showedTutorial pref to 1 unless tutorialSeen is false. The state after
			// Login is then Instructions when the tutorial has not been seen, otherwise
			// ActivationReminder.
			World.start(svc);
			if (tutorialSeen) PlayerPrefs.SetInt("showedTutorial", 1);
			// Waits for both the Login state and its "Log in" button, because the state can change
			// before the button is drawn.
			until(() => World.state() == "Login" && GUIHost.Has("Log in"));
			GUIHost.Type("zdx_email", name + "@example.test");
			GUIHost.Type("zdx_nickname", name);
			GUIHost.Click("Log in");
			// A new email leads to the profile-creation form, whose "Register" button creates the
			// account with the typed username.
			click("Register");
			// Only waits to leave Login. Callers assert which screen came next.
			until(() => World.state() != "Login");
		}

		// signed in and past the activation reminder
		static void toNews(Services svc, string name)
		{
			signIn(svc, name);
			Assert.Equal("ActivationReminder", World.state());
			click("I'll do it later");
			until(() => World.state() == "News");
		}

		// the signed-in account made a supporter and signed in again, as its type is read at sign-in
		static void toNewsAsSupporter(Services svc, string name)
		{
			// The admin endpoint changes the stored account type. The client reads the type only
			// at sign-in, so the game is restarted to pick it up.
			svc.post("/_admin/setAccountType", "u", name, "at", "OGAT_supporter");
			// Passes the current data directory so the restart keeps the saved prefs and sign-in;
			// the account is not registered again.
			World.start(svc, dataDir: Application.dataPath);
			until(() => World.state() == "ActivationReminder");
			click("I'll do it later");
			until(() => World.state() == "News");
		}

		// runs frames until the condition holds; fails with the screen shown when it does not
		static void until(Func<bool> done, int maxFrames = 5000)
		{
			// With the default 5000 frames, a condition that never holds fails with the current
			// state and a dump of every drawn control.
			Assert.True(World.runUntil(done, maxFrames), "state " + World.state() + "\n" + GUIHost.Screen());
		}

		static void click(string caption)
		{
			// World.click returns false when no drawn control has that caption; the message lists
			// what was drawn.
			Assert.True(World.click(caption), "no \"" + caption + "\" on " + World.state() + "\n" + GUIHost.Screen());
		}

		// a toggle drawn by UI.LayoutToggle: its switch's style tells whether it is on
		static bool toggled(string text)
		{
			// Controls are listed in draw order and the switch is drawn just before its text. The
			// index must be above 0, because the style of the control at i - 1 is read.
			int i = GUIHost.Controls.FindIndex(c => c.Text == text && c.Style == "Toggle text");
			Assert.True(i > 0, "no toggle \"" + text + "\"");
			return GUIHost.Controls[i - 1].Style == "Toggle ON";
		}

		/// <summary>
		/// The signed-in profile of the running game, read fresh on each access so it follows
		/// restarts.
		/// </summary>
		static UserProfile me { get { return NetworkGame.instance._userProfile; } }

		// a uGUI button of the scene: the pointer comes over it, clicks and moves away
		static void ui(string name)
		{
			// Finds the scene object by name; any other object with the same name would be
			// ambiguous.
			GameObject go = GameObject.Find(name);
			Assert.NotNull(go);
			// The pointer enters before the click and leaves after ten frames, so the button's
			// hover state starts and ends as a real pointer would make it, and its handler gets
			// frames to run.
			UIHost.Enter(go);
			UIHost.Click(go);
			Engine.RunFrames(10);
			UIHost.Exit(go);
			Engine.RunFrames(10);
		}

		static GUIHost.Control control(string text)
		{
			// Returns the first drawn control with exactly that text, or null; callers that read
			// .Enabled expect it to be drawn.
			return GUIHost.Controls.Find(c => c.Text == text);
		}

		static JsonArray analytics(Services svc)
		{
			// The analytics sink's events as a JSON array; each entry has at least the e (event),
			// t (tag) and pid fields read here.
			return (JsonArray)JsonNode.Parse(svc.get("/_admin/analytics"));
		}

		static bool hasEvent(Services svc, string e, string t)
		{
			// Fetches and parses the whole list on each call, so this is an HTTP round trip.
			return analytics(svc).Any(n => (string)n["e"] == e && (string)n["t"] == t);
		}

		// runs frames until the condition holds, asking it only every `every` frames (for conditions that ask the services)
		static bool runUntilSlow(Func<bool> done, int every = 25, int maxFrames = 3000)
		{
			// With the defaults, the condition is checked at most 120 times (3000 / 25), 25 frames
			// apart, plus one final check. This keeps HTTP queries far fewer than one per frame.
			for (int i = 0; i < maxFrames; i += every)
			{
				if (done()) return true;
				// A condition that is always false makes runUntil just run `every` frames.
				World.runUntil(() => false, every);
			}
			return done();
		}

		// ---- first login, tutorial, news, analytics ----

		[Fact]
		public void FirstLoginRunsTheTutorialThenTheNewsPageFillsFromTheFeeds()
		{
			using (Services svc = new Services())
			{
				// tutorialSeen false leaves showedTutorial unset, so the first login must show
				// Instructions.
				signIn(svc, "tessa", tutorialSeen: false);
				Assert.Equal("Instructions", World.state());
				// The tutorial opens on page 1; each Next must show the page label "Page n of 4"
				// for n = 2, 3, 4 before the next click.
				for (int page = 2; page <= 4; page++)
				{
					click("Next");
					until(() => GUIHost.Has("Page " + page + " of 4"));
				}
				click("Let's start!");
				until(() => World.state() == "News");
				// Finishing the tutorial must store the flag that signIn otherwise sets itself.
				Assert.Equal(1, PlayerPrefs.GetInt("showedTutorial", 0));
				// the page's window draws the header with the player
				until(() => GUIHost.Has("tessa") && GUIHost.Has("Level 1 - 0/400"));

				// the highlight of the network feed and the carousel of the news feed
				XmlDocument feed = new XmlDocument();
				// The XML news feed fills the highlight, whose title must equal
				// Game.instance.newsData.newsHilightTitle.
				feed.LoadXml(svc.get("/gamenews.example/api/news"));
				Assert.Equal(feed.SelectSingleNode("/i/highlight/title").InnerText, Game.instance.newsData.newsHilightTitle);
				JsonArray carousel = (JsonArray)JsonNode.Parse(svc.get("/news.game.example/api/getNews"))["newsData"];
				// Waits for the first carousel title to appear in any uGUI Text before checking
				// the rest.
				until(() => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == (string)carousel[0]["title"]));
				// Only enabled texts on active objects count, so a title built but hidden does not
				// pass.
				string[] shown = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
				foreach (JsonNode n in carousel) Assert.Contains((string)n["title"], shown);

				// the analytics events of the way here reach the sink
				Assert.True(runUntilSlow(() => hasEvent(svc, "NewPlayerStats", "2_News")));
				Assert.True(hasEvent(svc, "NewPlayerStats", "1_TutStart"));
				// The first event's pid must match the analyticsPID the game saved; -1 is returned
				// only when the pref is missing, and the test then fails.
				Assert.Equal(analytics(svc)[0]["pid"].ToString(), PlayerPrefs.GetString("analyticsPID", "-1"));
			}
		}

		[Fact]
		public void AnUnactivatedAccountIsRemindedUntilActivated()
		{
			using (Services svc = new Services())
			{
				List<string> log = new List<string>();
				signIn(svc, "rita");
				// Keeps the data directory of this run for the restart after activation.
				string data = Application.dataPath;
				Assert.Equal("ActivationReminder", World.state());
				until(() => GUIHost.Has("rita@example.test"));
				// Records only the condition text of each log message; the wait below looks for a
				// message that is exactly "ok".
				Application.logMessageReceived += (c, s, t) => log.Add(c);
				click("Re-send me the activation email!");
				until(() => GUIHost.Has("A new activation request has been sent"));
				// the services took the resend for this account and session
				until(() => log.Contains("ok"));
				click("Continue");
				until(() => World.state() == "News");

				// Marks the account activated on the services side; the client sees this only
				// after signing in again.
				svc.post("/_admin/activate", "u", "rita");
				World.start(svc, dataDir: data);
				// An activated account skips the reminder and goes straight to News, and
				// needActivation stays false.
				until(() => World.state() == "News");
				Assert.False(Game.instance.needActivation);
			}
		}

		// ---- pages a scene button enters ----

		[Fact]
		public void EulaAcceptanceIsSavedAndLeadsToLogin()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "emil");
				// The EULA page is entered from a scene button, not from the news page's GUI.
				ui("btn_eula");
				until(() => World.state() == "EULA" && GUIHost.Has("I accept the terms"));
				// Next stays disabled until the acceptance toggle is clicked.
				Assert.False(control("Next").Enabled);
				click("I accept the terms in the License Agreement");
				click("Next");
				// Accepting leads back to Login, with the eula pref set to 1.
				until(() => World.state() == "Login");
				Assert.Equal(1, PlayerPrefs.GetInt("eula", 0));
			}
		}

		[Fact]
		public void CreditsOpenFromTheNewsPageAndTheHeaderGoesHome()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "carl");
				ui("btn_credits");
				until(() => World.state() == "Credits" && GUIHost.Has("Handcrafted by"));
				ui("btn_home");
				until(() => World.state() == "News");
			}
		}

		[Fact]
		public void SerialKeyIsRefusedAndTheAccountStaysUnpaid()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "kim");
				string data = Application.dataPath;
				// The serial-key page has no scene button here, so the state is entered directly
				// by name.
				Game.instance.useState("serialKey");
				until(() => World.state() == "SerialKey" && GUIHost.Has("Please enter your activation key"));
				// {ActivateSerialBtn} is the button's caption key. It stays disabled until a key
				// is typed.
				Assert.False(control("{ActivateSerialBtn}").Enabled);
				GUIHost.Type("serial", "abcd-efgh ijkl-mnop");
				click("{ActivateSerialBtn}");
				// The services refuse the key, so the error shows and the state stays SerialKey.
				until(() => GUIHost.Has("Error: invalid serial key"));
				Assert.Equal("SerialKey", World.state());
				// An unpaid account's type is the empty string, both now and after the restart
				// below.
				Assert.Equal(string.Empty, me.accountType);
				// the form comes back after the message
				until(() => GUIHost.Has("Please enter your serial key") && control("{ActivateSerialBtn}").Enabled);

				World.start(svc, dataDir: data);
				until(() => World.state() == "ActivationReminder");
				Assert.Equal(string.Empty, me.accountType);
			}
		}

		// ---- usernames: the game's rule on both forms ----

		[Fact]
		public void ProfileCreationShowsWhyAUsernameCannotBeTaken()
		{
			using (Services svc = new Services())
			{
				signIn(svc, "olga");
				// Starts a second sign-in with a new email but the username "olga", which the
				// first account already holds.
				World.start(svc);
				until(() => World.state() == "Login" && GUIHost.Has("Log in"));
				GUIHost.Type("zdx_email", "other@example.test");
				GUIHost.Type("zdx_nickname", "olga");
				GUIHost.Click("Log in");
				until(() => GUIHost.Has("Username already taken"));
				// Register stays disabled while the typed name is refused.
				Assert.False(control("Register").Enabled);

				// Form fields are addressed by index; field "0" is the username on both the
				// profile and register forms.
				GUIHost.Type("0", "ol");
				until(() => GUIHost.Has("Username is too short"));
				// The '#' is refused, while "olga 2" below is accepted, so a space is allowed in a
				// username.
				GUIHost.Type("0", "olga#2");
				until(() => GUIHost.Has("Error: invalid characters"));
				Assert.False(control("Register").Enabled);

				GUIHost.Type("0", "olga 2");
				click("Register");
				until(() => World.state() == "Instructions");
				// The account gets exactly the typed name, space included.
				Assert.Equal("olga 2", me.username);
			}
		}

		[Fact]
		public void RegisterScreenSignsInWithTheNewPasswordNotTheRememberedOne()
		{
			using (Services svc = new Services())
			{
				World.start(svc);
				// an earlier account's remembered password
				PlayerPrefs.SetString("up", "old-password");
				until(() => World.state() == "Login");
				// Registration has no button on Login here, so the state is entered directly by
				// name.
				Game.instance.useState("register");
				until(() => GUIHost.Has("Confirm password"));

				// Fields 0 to 3 are username, password, confirmation and email, in that order.
				GUIHost.Type("0", "new player!");
				until(() => GUIHost.Has("Error: invalid characters"));
				GUIHost.Type("0", "newplayer");
				GUIHost.Type("1", "s3cret-pass");
				GUIHost.Type("2", "s3cret-pass");
				GUIHost.Type("3", "new@example.test");
				click("Register");
				until(() => World.state() == "Instructions");
				Assert.Equal("newplayer", me.username);
				Assert.NotEqual(string.Empty, me.session_token);
				// After registering, the remembered password is the one just typed, not
				// "old-password".
				Assert.Equal("s3cret-pass", PlayerPrefs.GetString("up", ""));
			}
		}

		// ---- server list, hosting, lobby ----

		static void toServerList()
		{
			ui("btn_serverList");
			until(() => World.state() == "ServerList" && GUIHost.Has("Quick join"));
		}

		static void host(string name, string password = null, string maxPlayers = null)
		{
			// Skips navigation when already on CreateServer, and then also leaves use_upnp as it
			// is; the router test relies on this.
			if (World.state() != "CreateServer")
			{
				// no router here: the game would ask the machine's real gateway
				PlayerPrefs.SetInt("use_upnp", 0);
				toServerList();
				click("Host a new game");
			}
			until(() => World.state() == "CreateServer" && GUIHost.Has("Server name"));
			GUIHost.Type("0", name);
			// A password adds field "1"; Host game stays disabled until it is filled.
			if (password != null)
			{
				click("Password protected");
				until(() => GUIHost.Has("Insert the server password here"));
				Assert.False(control("Host game").Enabled);
				GUIHost.Type("1", password);
			}
			// maxPlayers is the caption of a player-count button, such as "6".
			if (maxPlayers != null) click(maxPlayers);
			click("Host game");
			// Hosting is done only when the Lobby shows, the local NetPlayer exists and "Start
			// match!" is drawn.
			until(() => World.state() == "Lobby" && NetPlayer.myNetPlayer != null && GUIHost.Has("Start match!"));
		}

		static HostData[] hostList()
		{
			HostData[] hosts = null;
			// Clears the cached list so the poll below cannot return hosts from an earlier
			// request.
			MasterServer.ClearHostList();
			MasterServer.RequestHostList("OGAT_710");
			// Polls for up to 500 frames; it can return an empty array if nothing registered in
			// that time.
			World.runUntil(() => (hosts = MasterServer.PollHostList()).Length > 0, 500);
			return hosts;
		}

		[Fact]
		public void CreateServerOpensTheRouterPortAndHostsAListedPrivateGame()
		{
			using (Services svc = new Services())
			using (Router router = new Router())
			{
				toNews(svc, "hank");
				toServerList();
				click("Host a new game");
				// With the router running and use_upnp not switched off, opening CreateServer maps
				// the port through the router, and the mapping must list Config.serverPort.
				until(() => GUIHost.Has("uPnP: On"));
				Assert.Contains(Config.serverPort.ToString(), router.mappings());

				// Called while already on CreateServer, so host skips navigation. The name has a
				// doubled space and a trailing pipe; the asserts below expect both gone in the
				// pref, the header and the listed name.
				host("Hank's  room|", "secret", "6");
				Assert.True(Network.isServer);
				Assert.Equal("secret", Network.incomingPassword);
				// Picking 6 players gives 5 as maxNumConnections, one fewer than the chosen count.
				Assert.Equal(5, Game.instance.match.maxNumConnections.val);
				Assert.Equal("Hank's room", PlayerPrefs.GetString("serverName", ""));
				Assert.True(GUIHost.Has("Server: Hank's room"));

				HostData[] hosts = hostList();
				HostData h = Assert.Single(hosts);
				Assert.Equal("Hank's room", h.gameName);
				Assert.True(h.passwordProtected);
				// The comment is pipe-separated into 12 fields. Here field 0 is H, 2 is the
				// connection limit, 4 the mode, 6 is L and 7 the host's username; the list test
				// below uses field 1 as the country.
				string[] comment = h.comment.Split('|');
				Assert.Equal(12, comment.Length);
				Assert.Equal("H", comment[0]);
				Assert.Equal("5", comment[2]);
				Assert.Equal("GaT", comment[4]);
				Assert.Equal("L", comment[6]);
				Assert.Equal("hank", comment[7]);
			}
		}

		[Fact]
		public void LobbyDisablesPremiumModesAndMapsForAnUnpaidAccountOnly()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "una");
				host("Una's room");
				// "Guards and Thieves" is the current mode's caption, and clicking it opens the
				// mode and map choice.
				click("Guards and Thieves");
				until(() => GUIHost.Has("Game modes"));
				Assert.True(control("Guards and Thieves [GaT]").Enabled);
				// For a free account only TDM and map 2 are disabled; after becoming a supporter
				// both are enabled.
				Assert.False(control("Team deathmatch [TDM]").Enabled);
				Assert.True(control("GaT map 1").Enabled);
				Assert.False(control("GaT map 2").Enabled);
				// Restarts the game, so hosting starts over from the news page.
				toNewsAsSupporter(svc, "una");
				host("Una's room");
				click("Guards and Thieves");
				until(() => GUIHost.Has("Game modes"));
				Assert.True(control("Team deathmatch [TDM]").Enabled);
				Assert.True(control("GaT map 2").Enabled);
				click("GaT map 2");
				// Picking map 2 must load the level named GaT_map2.
				until(() => Game.instance.currentMap != null && Game.instance.currentMap.levelName == "GaT_map2");
			}
		}

		[Fact]
		public void LobbyHostSwitchesTeamClosesTheServerAndStartsTheMatch()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "lola");
				host("Lola's room");
				NetPlayer mine = NetPlayer.myNetPlayer;
				int team = mine.team;
				click("Switch team");
				until(() => mine.team != team);

				click("Open");
				until(() => GUIHost.Has("Closed"));
				// Closing sets Network.maxConnections to 0, so no one else can join.
				Assert.Equal(0, Network.maxConnections);

				// The toggle's effect is checked against the starting value, whichever it was.
				bool ff = Game.instance.match.opt_friendlyFire;
				click("Friendly fire");
				until(() => Game.instance.match.opt_friendlyFire != ff);

				click("Start match!");
				// The match passes through LoadingMap before InGame.
				until(() => World.state() == "LoadingMap");
				until(() => World.state() == "InGame");
			}
		}

		[Fact]
		public void InGameMenuSetsGammaBrightnessAndVolumeAndClosesTheServer()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "ivan");
				host("Ivan's room");
				click("Start match!");
				// Also waits for the player's actor, so the in-game menu opens on a spawned
				// player.
				until(() => World.state() == "InGame" && NetPlayer.myNetPlayer.actor != null);
				Input.Press(KeyCode.Escape);
				until(() => GUIHost.Has("Game options"));
				// gamma, brightness and volume are the menu's three sliders, in that order
				GUIHost.Slide(0, 0.9f);
				GUIHost.Slide(1, 0.08f);
				GUIHost.Slide(2, 30f);
				// The labels shown are 0.10, 1.08 and 1.00, not the values slid to. Volume slid to
				// 30 is kept as 20 in both the pref and the audio gain.
				until(() => GUIHost.Has("0.10") && GUIHost.Has("1.08") && GUIHost.Has("1.00"));
				Assert.Equal(0.9f, PlayerPrefs.GetFloat("gamma", 1f), 3);
				Assert.Equal(0.08f, PlayerPrefs.GetFloat("brightness", 0f), 3);
				Assert.Equal(20f, PlayerPrefs.GetFloat("volume", 0f), 3);
				Assert.Equal(20f, AudioManager.instance.audioSettings.globalGain, 3);

				click("Back to game");
				until(() => !GUIHost.Has("Game options"));
				Input.Press(KeyCode.Escape);
				click("Close server");
				until(() => World.state() == "News");
				Assert.False(Network.isServer);
				// Gives a possible "Lost server connection." dialog 20 frames to appear, then
				// dismisses it so it cannot cover the server list.
				World.runUntil(() => false, 20);
				if (GUIHost.Has("Lost server connection."))
				{
					click("OK");
					until(() => !GUIHost.Has("Lost server connection."));
				}

				// the next match starts with the saved values
				host("Ivan's room");
				click("Start match!");
				until(() => World.state() == "InGame" && NetPlayer.myNetPlayer.actor != null);
				Input.Press(KeyCode.Escape);
				until(() => GUIHost.Has("Game options"));
				// The second match's menu must start its sliders at the saved gamma, brightness
				// and volume.
				Assert.Equal(new[] { "0.9", "0.08", "20" }, GUIHost.Controls.Where(c => c.Kind == "slider").Select(c => c.Value).ToArray());
			}
		}

		[Fact]
		public void QuickJoinWithNoOpenServerGivesUpAfterTheConnectTimeout()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "quinn");
				// Runs the flow twice to check that a second quick join also times out and returns
				// to the list.
				for (int visit = 0; visit < 2; visit++)
				{
					toServerList();
					click("Quick join");
					until(() => World.state() == "ConnectToServer" && GUIHost.Has("Waiting for server connection"));
					// The countdown starts at 10; the 600-frame wait lets it run down before the
					// timeout message must show.
					Assert.True(GUIHost.Has("Waiting for server connection (10)"));
					until(() => GUIHost.Has("No response from the server"), 600);
					until(() => World.state() == "ServerList", 400);
				}
			}
		}

		[Fact]
		public void MasterServerSelectionOffersEveryServerOfTheFeed()
		{
			// "--servers 2" makes the feed list two servers, Local1 and Local2, so the server
			// button opens a choice first.
			using (Services svc = new Services("--servers", "2"))
			{
				toNews(svc, "mona");
				ui("btn_serverList");
				until(() => World.state() == "MasterServerSelection" && GUIHost.Has("Choose your server"));
				// the player counts come from the chat server's count page
				until(() => Game.instance.netSettings[1].numPlayers >= 0);
				// The label must show the same count that was read into netSettings[1].
				until(() => GUIHost.Has(Game.instance.netSettings[1].numPlayers + " players"));
				click("Local2");
				until(() => World.state() == "ServerList" && GUIHost.Has("Quick join"));
				Assert.Equal("Local2", NetSettings.currentSettingsName);
				// The chosen entry sets MasterServer.port to the local master server.
				Assert.Equal(svc.master, MasterServer.port);
				// Once chosen, no choice is needed again.
				Assert.False(Game.instance.needNetSettingChoice);
				// the list offers both again to switch
				click("Local1");
				until(() => NetSettings.currentSettingsName == "Local1");
			}
		}

		// a host as the master server lists it (the line protocol of stubs/UnityEngine/MasterServer.cs)
		static void registerHost(Services svc, string name, string comment, int port, int players = 1, int limit = 8, bool password = false)
		{
			using (TcpClient tcp = new TcpClient("127.0.0.1", svc.master))
			{
				// One tab-separated REG line: game type, name, comment, port, players, limit,
				// password flag, then two more fields fixed here, ended by a newline.
				byte[] line = Encoding.UTF8.GetBytes(string.Join("\t", "REG", "OGAT_710", name, comment, port.ToString(), players.ToString(), limit.ToString(), password ? "1" : "0", "0", "g" + port) + "\n");
				tcp.GetStream().Write(line, 0, line.Length);
				// The master server replies with one line, which must be OK.
				Assert.Equal("OK", new StreamReader(tcp.GetStream()).ReadLine());
			}
		}

		static string[] rowNames(params string[] names)
		{
			// Keeps only labels whose trimmed text is one of the names, in draw order, so the
			// result is the list's row order.
			return GUIHost.Controls.Where(c => c.Kind == "label" && names.Contains(c.Text.Trim())).Select(c => c.Text.Trim()).ToArray();
		}

		[Fact]
		public void ServerListSortsByDistanceAndFiltersByNameAndToggles()
		{
			using (Services svc = new Services("--country", "IT"))
			{
				toNews(svc, "sam");
				Assert.Equal("IT", Game.instance.myCountry);
				// Field 1 of each comment is the country; "Nowhere" uses XX. Vienna is
				// password-protected and is the only one with G in field 6. Rome home is full at 8
				// of 8, and Rome official is a D record.
				registerHost(svc, "Tokyo", "H|JP|7|0|GaT|GaT_map1|L|taro||S|A|", 1001);
				registerHost(svc, "Nowhere", "H|XX|7|0|GaT|GaT_map1|L|nemo||S|A|", 1002);
				registerHost(svc, "Vienna", "H|AT|7|0|GaT|GaT_map1|G|anna||S|A|", 1003, password: true);
				registerHost(svc, "Rome home", "H|IT|7|0|GaT|GaT_map1|L|rita||S|A|", 1004, players: 8);
				registerHost(svc, "Rome official", "D|IT|8|0|GaT|GaT_map1|L|Dedicated||S|A|", 1005);
				registerHost(svc, "Boston", "H|US|7|0|GaT|GaT_map1|L|bob||S|A|", 1006);
				toServerList();
				string[] all = { "Tokyo", "Nowhere", "Vienna", "Rome home", "Rome official", "Boston" };
				until(() => rowNames(all).Length == 6);
				// With the player in IT, the expected order is both IT rows, then AT, US, JP, and
				// the XX row last.
				Assert.Equal(new[] { "Rome official", "Rome home", "Vienna", "Boston", "Tokyo", "Nowhere" }, rowNames(all));
				Assert.True(GUIHost.Has("In game"));

				// the filter matches the name or the admin
				GUIHost.Type("FilterByName", "RO");
				// The filter ignores case and checks the admin in field 7 as well: "RO" matches
				// both Rome names and Tokyo through its admin "taro".
				until(() => rowNames(all).SequenceEqual(new[] { "Rome official", "Rome home", "Tokyo" }));
				GUIHost.Type("FilterByName", "");

				// Hiding private servers removes Vienna and saves the choice as 0.
				click("Private");
				until(() => rowNames(all).Length == 5 && !rowNames(all).Contains("Vienna"));
				Assert.Equal(0, PlayerPrefs.GetInt("opt_showPrivateServers", 1));
				// Hiding full servers then removes Rome home, leaving 4 rows.
				click("Full");
				until(() => rowNames(all).Length == 4 && !rowNames(all).Contains("Rome home"));
				Assert.Equal(0, PlayerPrefs.GetInt("opt_showFullServers", 1));
			}
		}

		// ---- profile, avatar, settings, stats ----

		[Fact]
		public void ProfileShowsTheAccountAndTheResultsStoredForIt()
		{
			using (Services svc = new Services("--country", "IT"))
			{
				toNews(svc, "pia");
				string data = Application.dataPath;
				// two matches of GaT played as a guard, one won, stored by the services against the player
				for (int win = 0; win < 2; win++)
					svc.post("/webapp.example/api/mr", "r", "<r><mode name=\"GaT\"/><m srvName=\"x\"/><p uid=\"" + me.uid + "\" pst=\"" + me.public_session_token
						+ "\" sc=\"" + win + "\" t=\"0\" psc=\"150\"/></r>");
				// Restarts so the profile is read again with the stored results.
				World.start(svc, dataDir: data);
				until(() => World.state() == "ActivationReminder");
				click("I'll do it later");
				until(() => World.state() == "News");
				ui("btn_profile");
				until(() => World.state() == "Profile" && GUIHost.Has("Username: pia"));
				Assert.True(GUIHost.Has("Account type: Free"));
				Assert.True(GUIHost.Has("Email: pia@example.test"));
				Assert.True(GUIHost.Has("Activated: False"));
				Assert.True(GUIHost.Has("Country: Italy"));
				// Two results of 150 points each give 300 of the 400 points for level 1.
				Assert.True(GUIHost.Has("Level 1 - 300/400"));
				List<string> texts = GUIHost.Controls.Select(c => c.Text).ToList();
				int guard = texts.IndexOf("Guard victories: 1/2");
				Assert.True(guard >= 0);
				// The percentage is the control right after its victories label: 1 of 2 is 50%.
				// With 0 of 0 the label reads 0%.
				Assert.Equal("50%", texts[guard + 1]);
				int thief = texts.IndexOf("Thief victories: 0/0");
				Assert.Equal("0%", texts[thief + 1]);
			}
		}

		[Fact]
		public void AvatarChoiceIsSavedToTheServicesAndKeptWhenSavedAgain()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "ava");
				string data = Application.dataPath;
				// The header's avatar image is a button with the caption "[img]avatar0" and opens
				// the avatar choice.
				click("[img]avatar0");
				until(() => World.state() == "AvatarSelection" && GUIHost.Has("Select your avatar image"));
				// avatars for supporters only are not buttons for a free account
				Assert.Contains(GUIHost.Controls, c => c.Kind == "label" && c.Text == "[img]avatar4");
				// avatar4 is drawn as a label, not a button, for a free account.
				Assert.DoesNotContain(GUIHost.Controls, c => c.Kind == "button" && c.Text == "[img]avatar4");
				click("[img]avatar2");
				click("Save your changes");
				until(() => World.state() == "News");
				Assert.Equal(2, me.avatarIndex);

				// the next start shows it, and saving again without a click keeps it
				World.start(svc, dataDir: data);
				until(() => World.state() == "ActivationReminder");
				Assert.Equal(2, me.avatarIndex);
				click("I'll do it later");
				until(() => World.state() == "News" && GUIHost.Has("[img]avatar2"));
				click("[img]avatar2");
				until(() => World.state() == "AvatarSelection" && GUIHost.Has("Select your avatar image"));
				// The last control with that caption is the one in the grid. Its ON style shows
				// the saved choice is preselected, so saving without a click keeps 2.
				Assert.Equal("AvatarSelectionBtnON", GUIHost.Controls.FindLast(c => c.Text == "[img]avatar2").Style);
				click("Save your changes");
				until(() => World.state() == "News");
				Assert.Equal(2, me.avatarIndex);
				World.start(svc, dataDir: data);
				until(() => World.state() == "ActivationReminder");
				Assert.Equal(2, me.avatarIndex);
			}
		}

		[Fact]
		public void SettingsRebindAKeyThatPlayerInputUsesAndSaveTheToggles()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "seth");
				string data = Application.dataPath;
				ui("btn_settings");
				until(() => World.state() == "Settings" && GUIHost.Has("Input configuration"));
				List<string> texts = GUIHost.Controls.Select(c => c.Text).ToList();
				// Each key name is drawn right after its action's label; Up starts as W.
				Assert.Equal("W", texts[texts.IndexOf("Up") + 1]);
				// the first Change is the Up row
				click("Change");
				until(() => GUIHost.Has("Press new key"));
				// The key pressed while "Press new key" is shown becomes the new binding.
				Input.Press(KeyCode.UpArrow);
				until(() => !GUIHost.Has("Press new key"));
				texts = GUIHost.Controls.Select(c => c.Text).ToList();
				Assert.Equal("UpArrow", texts[texts.IndexOf("Up") + 1]);

				Assert.True(toggled("Show grass"));
				// Both toggles are clicked before the wait. Grass goes from on to off; the chat
				// beep pref must match whatever useChatBeep became.
				click("Show grass");
				click("Use chat beep");
				until(() => !toggled("Show grass"));
				Assert.Equal(0, PlayerPrefs.GetInt("ShowGrass", 1));
				Assert.Equal(Game.instance.useChatBeep ? 1 : 0, PlayerPrefs.GetInt("opt_chatBeep", -1));

				// the next start moves forward with the new key
				World.start(svc, dataDir: data);
				until(() => World.state() == "ActivationReminder");
				// After the restart the forward key read by PlayerInput is the key saved from the
				// Up row.
				Assert.Equal((int)KeyCode.UpArrow, PlayerInput.instance.settings.keys[(int)InputKey.FORWARD]);
				Input.SetHeld(KeyCode.UpArrow, true);
				// One frame with UpArrow held lets PlayerInput read the key before GetKey is
				// checked.
				Engine.RunFrame();
				Assert.True(PlayerInput.instance.GetKey(InputKey.FORWARD));
				Input.SetHeld(KeyCode.UpArrow, false);
				click("I'll do it later");
				until(() => World.state() == "News");
				ui("btn_settings");
				until(() => World.state() == "Settings" && GUIHost.Has("UpArrow"));
				Assert.False(toggled("Show grass"));
				click("Restore default settings");
				until(() => !GUIHost.Has("UpArrow"));
				// Restoring the defaults saves W again under key_ plus the UP value.
				Assert.Equal((int)KeyCode.W, PlayerPrefs.GetInt("key_" + (int)InputKey.UP, 0));
			}
		}

		[Fact]
		public void StatsGraphShowsTheChatServersCountsFromTheChatCommand()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "stan");
				toServerList();
				// The player's own chat connection is counted as 1 before the command is typed.
				until(() => Game.instance._globalChat.numPlayersInChat == 1);
				// The /graph chat command opens the Stats page instead of sending a line.
				GUIHost.Type("GlobalChatTextField", "/graph");
				until(() => GUIHost.Has("/graph"));
				Input.Press(KeyCode.Return);
				until(() => World.state() == "Stats");
				NetSettings set = Game.instance.netSettings[0];
				// Clearing the history makes the count from "update" the only source of the checks
				// below.
				set.playersHistory.Clear();
				click("update");
				until(() => set.playersHistory.Count > 0);
				Assert.Equal(1, set.numPlayers);
				Assert.Equal(1, set.playersHistory[set.playersHistory.Count - 1]);

				// the pointer over the first bar shows its count
				float barHeight = set.playersHistory[0] / 200f * 400f;
				// The graph is taken as 864 wide and centred, with bars ending at y = 550. The
				// point is 1 pixel into the first bar and halfway up it, for one player y = 549.
				float x = (Screen.width - 864) / 2 + 1, y = 550 - barHeight / 2;
				// GUI y grows downward and the mouse position grows upward, so y is flipped with
				// Screen.height.
				Input.SetMousePosition(new Vector3(x, Screen.height - y, 0));
				until(() => GUIHost.Controls.Any(c => c.Kind == "label" && c.Text == set.playersHistory[0].ToString()));
			}
		}

		// ---- world chat ----

		// a second player in the world chat: an account of its own, signed in over the chat protocol
		sealed class ChatPeer : IDisposable
		{
			readonly TcpClient _tcp;
			readonly StreamReader _in;
			/// <summary>
			/// Every line received, trimmed. It is filled by the reader thread, so has() reads it
			/// under the same lock.
			/// </summary>
			public readonly List<string> lines = new List<string>();

			public ChatPeer(Services svc, string name)
			{
				// Registers bob on the services and signs in to get the token and uid the chat
				// login needs.
				Assert.Equal("ok", svc.post("/game.example/api/register", "u", name, "p", "pw-" + name, "e", name + "@example.test"));
				XmlDocument profile = new XmlDocument();
				profile.LoadXml(svc.post("/webapp.example/api/login", "u", name, "p", "pw-" + name));
				_tcp = new TcpClient("127.0.0.1", svc.chat);
				_in = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
				// Chat login line: name, token, an empty field, then uid, separated by pipes.
				send("/login|" + name + "|" + profile.SelectSingleNode("/p/t").InnerText + "||" + profile.SelectSingleNode("/p/uid").InnerText);
				// A background thread reads until the socket closes. It ends quietly when Dispose
				// closes the connection during a read.
				new Thread(() =>
				{
					try
					{
						string l;
						while ((l = _in.ReadLine()) != null) lock (lines) lines.Add(l.Trim());
					}
					catch (Exception) { }
				}) { IsBackground = true }.Start();
			}

			public void send(string line)
			{
				// Every line sent ends with the terminator used here, "\r\n\n".
				byte[] b = Encoding.UTF8.GetBytes(line + "\r\n\n");
				_tcp.GetStream().Write(b, 0, b.Length);
			}

			public bool has(string line)
			{
				lock (lines) return lines.Contains(line);
			}

			public void Dispose()
			{
				// Closing the client also ends the reader thread's ReadLine.
				_tcp.Close();
			}
		}

		[Fact]
		public void WorldChatLinesReachTheOtherPlayerAndANameOpensItsProfile()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "gina");
				toServerList();
				using (ChatPeer bob = new ChatPeer(svc, "bob"))
				{
					// Waits for the server's welcome line to bob before the count of 2 is checked.
					until(() => bob.lines.Any(l => l.StartsWith("sys|welcome|")));
					until(() => Game.instance._globalChat.numPlayersInChat == 2 && GUIHost.Has("Players online"));
					GUIHost.Type("GlobalChatTextField", "hi bob");
					until(() => GUIHost.Has("hi bob"));
					Input.Press(KeyCode.Return);
					// The game sends only the text; the line bob gets carries the sender's name.
					until(() => bob.has("say|0|gina|hi bob"));
					until(() => GUIHost.Has("gina :  hi bob"));

					// bob sends without a name, and the game's line shows "bob :  hello gina" with
					// two spaces.
					bob.send("say|0|hello gina");
					until(() => GUIHost.Controls.Any(c => c.Kind == "button" && c.Text == "bob :  hello gina"));
					// A chat line from another player is a button that opens that player's
					// profile.
					click("bob :  hello gina");
					until(() => GUIHost.Has("<< Back to chatroom") && GUIHost.Controls.Exists(c => c.Text == "bob"));
					Assert.True(GUIHost.Has("Total victories: 0/0"));
					click("<< Back to chatroom");
					until(() => GUIHost.Has("bob :  hello gina"));
				}
			}
		}

		[Fact]
		public void ACustomMapChosenInTheLobbyIsListedAndANewOneIsCreated()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "mapa");
				toNewsAsSupporter(svc, "mapa");
				// Creates map 1 for the account directly, so the lobby's map list has an entry.
				Assert.Contains("MapID", svc.get("/game-service.example/api/createMap?uid=" + me.uid + "&tok=" + me.session_token));
				List<string> exceptions = new List<string>();
				// Only exceptions are collected, under a lock.
				Application.logMessageReceived += (c, st, t) => { if (t == LogType.Exception) lock (exceptions) exceptions.Add(c); };

				// the custom-map mode is a work in progress the scene keeps locked; opened here
				RENNOTIA.OGATMOD.GameMode mapMode = Game.instance.gameModes.Find(m => m.config.modeNameShort == "MAP");
				// Unlocks the MAP mode so the lobby offers it; otherwise it is never enabled.
				mapMode.config.locked = false;
				host("Mapa's room");
				click("Guards and Thieves");
				until(() => GUIHost.Has("Game modes"));
				click("W.I.P.");
				// The [MAP] entry's full caption is not fixed here, so it is found by its ending
				// and clicked once enabled.
				until(() => GUIHost.Controls.Exists(c => c.Text.EndsWith("[MAP]") && c.Enabled));
				click(GUIHost.Controls.Find(c => c.Text.EndsWith("[MAP]")).Text);
				until(() => GUIHost.Has("mapa's map 1"));
				click("mapa's map 1");
				until(() => Game.instance.match.customMapUID == "1");

				// the master server's record names the custom map
				until(() => hostList().Any(h => h.comment.Split('|')[5] == "map:1"), 20);
				Assert.Empty(exceptions);

				click("Create new map");
				FieldInfo newMapId = typeof(CustomMaps).GetField("newMapId", BindingFlags.NonPublic | BindingFlags.Instance);
				// Also stops at the first exception, so an error fails at once instead of after
				// 5000 frames.
				until(() => (string)newMapId.GetValue(CustomMaps.instance) == "2" || exceptions.Count > 0);
				Assert.Empty(exceptions);

				// signed in on another machine since, a new map is refused
				bool refused = false;
				Application.logMessageReceived += (c, st, t) => { if (c == "Errors: 403 Forbidden") refused = true; };
				// Signing in again with the same zendevex PID stands for another machine, after
				// which this session's token is refused.
				svc.post("/webapp.example/api/login", "zendevexPID", ZENDEVEX.Zendevex.User.Current.Pid);
				click("Create new map");
				until(() => refused);
				// Five more frames let any exception from the refusal be logged before the check.
				Engine.RunFrames(5);
				Assert.Empty(exceptions);
			}
		}

		[Fact]
		public void ACustomMapListTheServerRefusesIsLoggedAndTheLobbyGoesOnWithoutAnError()
		{
			using (Services svc = new Services())
			{
				toNews(svc, "mapb");
				toNewsAsSupporter(svc, "mapb");
				List<string> log = new List<string>();
				// Keeps only errors and exceptions, so the refusal must be the only such message.
				Application.logMessageReceived += (c, st, t) => { if (t != LogType.Log && t != LogType.Warning) lock (log) log.Add(c); };

				// the same account signs in on another machine: this session's token is refused from now on
				svc.post("/webapp.example/api/login", "zendevexPID", ZENDEVEX.Zendevex.User.Current.Pid);
				host("Mapb's room");
				// Hosting makes the lobby ask for the map list, which the services now refuse.
				until(() => log.Contains("[GetMapList] Errors: 403 Forbidden"));
				Engine.RunFrames(10);
				// Exactly one line is expected, with no exception after it.
				Assert.Equal(new[] { "[GetMapList] Errors: 403 Forbidden" }, log);
			}
		}

		/// <summary>
		/// Builds the dedicated server's settings; minPlayers 1 starts its match as soon as one
		/// player joins.
		/// </summary>
		static string dedicatedIni(Services svc, string name, string country, string password, int port, int minPlayers)
		{
			return "dedicated_active=1\ndedicated_masterServer_ip=127.0.0.1\ndedicated_masterServer_port=" + svc.master + "\n"
				+ "dedicated_country=" + country + "\ndedicated_name=" + name + "\ndedicated_password=" + password + "\n"
				+ "dedicated_min_match_players=" + minPlayers + "\ndedicated_maxPlayers=8\ndedicated_port=" + port + "\ndedicated_gamemode=0\n"
				+ "dedicated_admin=\ndedicated_use_upnp=0\ndedicated_useRandomGamemode=0\ndedicated_useAutoJoin=0\n"
				+ "dedicated_premiumOnly=0\ndedicated_teamAutoSwap=0\ndedicated_shutdown_hour=4\ndedicated_shutdown_min=0\n";
		}

		[Fact]
		public void APrivateServerOfTheListAsksForItsPasswordAndRefusesAWrongOne()
		{
			// a dedicated server that starts its match as soon as one player is in
			using (Services svc = new Services())
			using (Peer server = new Peer(svc, dedicatedIni(svc, "Peer room", "AT", "letmein", Services.freePort(), 1), dedicated: true))
			{
				toNews(svc, "paul");
				toServerList();
				until(() => GUIHost.Has("Peer room"));
				Assert.True(GUIHost.Has("AT"));
				// "{Server list item}" is the caption key of the list's row button.
				click("{Server list item}");
				until(() => World.state() == "ConnectToServer" && GUIHost.Has("This server is private."));
				// OK stays disabled until a password is typed.
				Assert.False(control("OK").Enabled);
				GUIHost.Type("PasswordField", "wrong");
				click("OK");
				// A wrong password returns to the list with a message and leaves no client
				// connection.
				until(() => World.state() == "ServerList" && GUIHost.Has("Wrong server password"));
				Assert.False(Network.isClient);
				click("OK");

				// The message must be dismissed and the row shown again before the second try.
				until(() => GUIHost.Has("Peer room") && !GUIHost.Has("Wrong server password"));
				click("{Server list item}");
				until(() => GUIHost.Has("This server is private."));
				GUIHost.Type("PasswordField", "letmein");
				click("OK");
				until(() => World.state() == "Lobby" && GUIHost.Has("Server: Peer room"));
				Assert.True(Network.isClient);
				Assert.Equal("Peer room", Game.instance.connectedServerName);

				// in the match, the menu's disconnect leaves for the server list
				Assert.True(server.waitUntil(() => World.state() == "InGame" && NetPlayer.myNetPlayer.actor != null, 30));
				Input.Press(KeyCode.Escape);
				click("Disconnect from server");
				until(() => World.state() == "ServerList");
				Assert.False(Network.isClient);
			}
		}

		[Fact]
		public void APlayerJoinsFromTheServerListAndTheHostKicksHim()
		{
			using (Services svc = new Services())
			using (Peer bob = new Peer(svc))
			{
				toNews(svc, "kate");
				host("Kate's room");
				// The second game is driven with text commands that mirror the ui and click
				// helpers.
				Assert.True(bob.signIn("bob"));
				bob.send("ui btn_serverList");
				Assert.True(bob.waitFor("Kate's room", 30));
				bob.send("click {Server list item}");
				Assert.True(bob.waitForState("Lobby", 30));
				// The kick button is drawn only after bob shows in the lobby.
				until(() => GUIHost.Controls.Exists(c => c.Text == "bob") && control("{Lobby kickBtn}") != null);
				click("{Lobby kickBtn}");
				Assert.True(bob.waitFor("You've been kicked from the game", 30));
				// The kicked player is sent back to the server list.
				Assert.Equal("ServerList", bob.state);
				until(() => !GUIHost.Controls.Exists(c => c.Text == "bob"));
			}
		}
}
}
