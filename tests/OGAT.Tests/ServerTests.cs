using System;
using System.Collections.Generic;
using RENNOTIA.OGAT;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace OGAT.Tests
{
	/// <summary>The services, the accounts signed up on them, and a second player (its own process, signed in once)
	/// that joins each listen server the tests host.</summary>
	public class Players : IDisposable
	{
		public readonly Services svc = new Services();
		readonly Dictionary<string, string> _dataDirs = new Dictionary<string, string>();
		Peer _bob;

		/// <summary>A fresh world signed in as that account (signed up on first use; a premium account type is set
		/// through the services' admin call and read by the next login), on the News page.</summary>
		public Game signIn(string name, string accountType = "")
		{
			string data;
			if (!_dataDirs.TryGetValue(name, out data))
			{
				ServerTests.signIn(svc, name);
				data = Application.dataPath;
				_dataDirs[name] = data;
				if (accountType == string.Empty) return Game.instance;
				Assert.Equal("ok", svc.post("/_admin/setAccountType", "u", name, "at", accountType));
			}
			World.start(svc, dataDir: data);
			for (int i = 0; i < 20 && World.state() != "News"; i++)
			{
				if (World.state() == "ActivationReminder") World.click("I'll do it later");
				World.runUntil(() => World.state() == "News" || World.state() == "ActivationReminder" && GUIHost.Has("I'll do it later"), 500);
			}
			Assert.True(World.runUntil(() => World.state() == "News" && GameObject.Find("btn_singlePlayer") != null));
			Assert.Equal(accountType, NetworkGame.instance._userProfile.accountType);
			return Game.instance;
		}

		/// <summary>bob (signed in once) quick-joins the listen server this world hosts; returns his NetPlayer here.</summary>
		public NetPlayer joinBob(string serverName, out Peer bob)
		{
			if (_bob == null || _bob.exited)
			{
				_bob = new Peer(svc);
				Assert.True(_bob.signIn("bob"));
			}
			bob = _bob;
			Peer peer = _bob;
			// back from an earlier host's server: the error note is dismissed, the server list opened anew (it asks
			// the master server a second after it opens)
			World.runUntil(() => false, 20);
			if (peer.lastScreen.Contains("[button] OK")) peer.send("click OK");
			peer.send("ui btn_home");
			peer.send("ui btn_serverList");
			Assert.True(peer.waitUntil(() =>
			{
				World.runUntil(() => false, 10);
				if (peer.lastScreen.Contains("[button] OK")) peer.send("click OK");
				return peer.lastScreen.Contains(serverName) && peer.lastScreen.Contains("[button] Quick join");
			}, 30));
			peer.send("click Quick join");
			Assert.True(peer.waitUntil(() => { World.runUntil(() => false, 10); return peer.state == "Lobby"; }, 30), peer.lastScreen);
			NetPlayer np = null;
			Assert.True(World.runUntil(() => (np = NetPlayer.players.Find(p => p.profile.username == "bob")) != null, 2000));
			return np;
		}

		public void Dispose()
		{
			if (_bob != null) _bob.Dispose();
			svc.Dispose();
		}
	}

	[CollectionDefinition("players")]
	public class PlayersCollection : ICollectionFixture<Players> { }

	/// <summary>The match server (RENNOTIA.OGAT.Server): its routing and the match lifecycle, run from the start.</summary>
	[Collection("players")]
	public class ServerTests
	{
		readonly Players _players;
		public ServerTests(Players players) { _players = players; }

		/// <summary>Signs a new identity in through the sign-in form and the tutorial: ends on the News page.</summary>
		public static Game signIn(Services svc, string name)
		{
			Game game = World.start(svc);
			Assert.True(World.runUntil(() => World.state() == "Login" && GUIHost.Has("Log in")));
			GUIHost.Type("zdx_email", name + "@example.test");
			GUIHost.Type("zdx_nickname", name);
			GUIHost.Click("Log in");
			Assert.True(World.click("Register"));
			Assert.True(World.runUntil(() => World.state() != "Login"));
			for (int i = 0; i < 20 && World.state() != "News"; i++)
			{
				if (World.state() == "Instructions")
					World.click(GUIHost.Has("Let's start!") ? "Let's start!" : "Next");
				else if (World.state() == "ActivationReminder")
					World.click("I'll do it later");
				Engine.RunFrames(2);
			}
			Assert.True(World.runUntil(() => World.state() == "News" && GameObject.Find("btn_singlePlayer") != null));
			return game;
		}

		/// <summary>Single player from the News page: the training server, its lobby.</summary>
		public static void training()
		{
			GameObject sp = GameObject.Find("btn_singlePlayer");
			UIHost.Enter(sp);
			UIHost.Click(sp);
			Assert.True(World.runUntil(() => World.state() == "Lobby" && NetPlayer.myNetPlayer != null && NetPlayer.myNetPlayer.profile.uid != ""));
		}

		/// <summary>The lobby's "Start match!" (after the warmup), through the level load into the match.</summary>
		public static void startMatch()
		{
			Assert.True(World.click("Start match!", 1000));
			Assert.True(World.runUntil(() => World.state() == "InGame", 1000));
			Engine.RunFrames(2);
		}

		/// <summary>Frames as fast as they run (inside one process nothing waits on other threads).</summary>
		public static void frames(int n)
		{
			Engine.RunFrames(n);
		}

		/// <summary>Hosts a listen server from the server list's "Host a new game" (UPnP switched off in the settings).</summary>
		public static void hostGame(string serverName)
		{
			PlayerPrefs.SetInt("use_upnp", 0);
			GameObject sl = GameObject.Find("btn_serverList");
			UIHost.Enter(sl);
			UIHost.Click(sl);
			Assert.True(World.click("Host a new game"));
			Assert.True(World.runUntil(() => World.state() == "CreateServer" && GUIHost.Has("Host game")));
			GUIHost.Type("0", serverName);
			Assert.True(World.click("Host game"));
			Assert.True(World.runUntil(() => World.state() == "Lobby" && NetPlayer.myNetPlayer != null && NetPlayer.myNetPlayer.profile.uid != ""));
		}

		static Match match { get { return Game.instance.match; } }

		/// <summary>Walks bob (the peer) with held keys, one axis after the other, until this world sees him near the point.</summary>
		static void peerWalk(Peer bob, NetPlayer bobNP, Vector3 target, float within = 0.4f)
		{
			for (int axis = 0; axis < 2; axis++)
			{
				Func<float> delta = () => axis == 0 ? target.x - bobNP.actor.transform.position.x : target.z - bobNP.actor.transform.position.z;
				if (Math.Abs(delta()) < within) continue;
				bool positive = delta() > 0f;
				string key = axis == 0 ? (positive ? "D" : "A") : (positive ? "W" : "S");
				bob.send("hold " + key);
				Assert.True(World.runUntil(() => (positive ? delta() < within : delta() > -within) || World.state() != "InGame", 5000));
				bob.send("release " + key);
				World.runUntil(() => false, 20);
			}
		}

		[Fact]
		public void RoutingBetweenAClientAndTheServerThroughGameModeAndGuardsAndThieves()
		{
			_players.signIn("alice");
			hostGame("Alice room");
			NetPlayer me = NetPlayer.myNetPlayer;
			Peer bob;
			NetPlayer bobNP = _players.joinBob("Alice room", out bob);

			// the newcomer's profile reached the server and the others; the server put him in the smaller team
			Assert.True(World.runUntil(() => bobNP.team == 1, 500));
			Assert.Equal(0, me.team);
			Assert.True(bob.waitFor("alice", 10));

			// chat: bob's line reaches the server and everyone's match chat; the server's system line reaches bob
			bob.send("type GlobalChatTextField hello alice");
			bob.send("press Return");
			Assert.True(World.runUntil(() => GUIHost.Has("bob :  hello alice"), 500));
			Assert.True(bob.waitFor("bob :  hello alice", 10));
			Assert.True(World.click("Start match!", 1000));
			Assert.True(bob.waitFor("New match starting in 3 seconds...", 10));

			// the match starts on both: the thieves' target goes to the red team only, the server's own
			// client handler takes its own team's messages
			Assert.True(World.runUntil(() => World.state() == "InGame", 1000));
			Assert.True(bob.waitForState("InGame", 20));
			Assert.True(bob.waitFor("Steal the Golden statue", 10));
			Assert.True(World.runUntil(() => GUIHost.Has("Defend the precious object!"), 50));
			Assert.False(GUIHost.Has("Steal the Golden statue"));
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 1 && bobNP.actor.transform.position.z > 10f, 500));

			// bob steals the objective: his client's message runs Mode_GaT's S_handleMsg here, and its answer
			// runs the server's own client handler
			Mode_GaT gat = (Mode_GaT)Game.instance.gameMode;
			peerWalk(bob, bobNP, GameObject.Find("Objective").transform.position);
			Assert.True(bob.waitFor("Press [E] to use the Golden statue", 10));
			bob.send("press E");
			Assert.True(World.runUntil(() => gat.objectiveCarrier == bobNP, 500));
			Assert.Single(bobNP.stolenObjects);
			Assert.True(bob.waitFor("Win the match by reaching one escape point!", 10));

			// his escape, seen by the server's own exit point, ends the match for both
			peerWalk(bob, bobNP, GameObject.Find("ThiefExitPoint").transform.position);
			Assert.True(World.runUntil(() => World.state() == "Results", 500));
			Assert.False(Game.instance.match.blueTeamWin);
			Assert.True(bob.waitForState("Results", 10));
			Assert.True(bob.waitFor("Thieves team won!", 10));
		}

		/// <summary>Walks the host's player (W/A/S/D held as needed) until it stands within `within` of the point.</summary>
		public static void walkTo(Vector3 target, float within = 0.5f)
		{
			KeyCode[] keys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D };
			bool[] held = new bool[4];
			for (int frame = 0; frame < 3000; frame++)
			{
				Vector3 d = target - NetPlayer.myNetPlayer.actor.transform.position;
				d.y = 0f;
				if (d.magnitude < within || World.state() != "InGame") break;
				bool[] want = { d.z > within / 2f, d.z < -within / 2f, d.x < -within / 2f, d.x > within / 2f };
				for (int k = 0; k < 4; k++)
				{
					if (want[k] != held[k]) Input.SetHeld(keys[k], want[k]);
					held[k] = want[k];
				}
				Engine.RunFrame();
			}
			for (int k = 0; k < 4; k++)
				if (held[k]) Input.SetHeld(keys[k], false);
			Engine.RunFrames(2);
			if (World.state() != "InGame") return;
			Vector3 left = target - NetPlayer.myNetPlayer.actor.transform.position;
			left.y = 0f;
			Assert.True(left.magnitude < within + 0.5f, "did not reach " + target + ", at " + NetPlayer.myNetPlayer.actor.transform.position);
		}

		/// <summary>The host aims its weapon at the player (where this world sees him) and fires once.</summary>
		public static void shoot(NetPlayer target)
		{
			for (int i = 0; i < 20; i++)
			{
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(target.actor.transform.position));
				Engine.RunFrame();
			}
			Input.PressMouse(0);
			Engine.RunFrames(3);
		}

		[Fact]
		public void ShotsDamageWithDoubleDamageKillAndRespawnButSpareTeammates()
		{
			_players.signIn("alice");
			hostGame("Damage room");
			Game game = Game.instance;
			NetPlayer me = NetPlayer.myNetPlayer;
			Peer bob;
			NetPlayer bobNP = _players.joinBob("Damage room", out bob);
			Assert.True(World.runUntil(() => bobNP.team == 1, 500));
			Assert.False(match.opt_friendlyFire);
			Assert.True(match.opt_doubleDamage);
			startMatch();
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 1 && bobNP.actor.transform.position.z > 10f, 1000));
			Assert.True(bob.waitForState("InGame", 20));

			// a rifle shot (25, doubled): the server lowers bob's hp and tells everyone, bob included
			float rifle = me.weapon.settings.damage.val;
			walkTo(bobNP.actor.transform.position + new Vector3(0f, 0f, -6f));
			shoot(bobNP);
			Assert.Equal(100f - 2f * rifle, bobNP.hp);
			Assert.True(bob.waitFor("[label] " + (100f - 2f * rifle), 10));
			MatchPlayer mine = match.getPlayerByUID(me.profile.uid);
			Assert.Equal(1, mine.stat_nShots);
			Assert.Equal(1, mine.stat_nShotsOnTarget);
			Assert.Equal(2f * rifle, mine.stat_damageCaused);
			Assert.Equal(2f * rifle, match.getPlayerByUID(bobNP.profile.uid).stat_damageTaken);
			Assert.Equal(2f * rifle, me.score);

			// the second one kills: the kill and the death count, the killer sees it, bob waits to respawn
			World.runUntil(() => false, 10);
			shoot(bobNP);
			Assert.True(bobNP.hp <= 1f);
			Assert.Equal(1, me.kills);
			Assert.Equal(1, bobNP.deaths);
			Assert.Equal(1, mine.stat_kills);
			Assert.Equal(4f * rifle + 100f, me.score);
			Assert.True(GUIHost.Has("You killed bob"));
			Assert.InRange(bobNP.respawnCountdown, match.respawnTime_red.val - 0.5f, match.respawnTime_red.val);

			// when the wait is over the server tells bob's client, which asks to respawn
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 2, 3000));
			Assert.Equal(100f, bobNP.hp);
			Assert.True(bob.waitFor("[label] 100", 10));

			// the clock runs out (GaT: the guards win), the lobby comes back with the teams swapped
			game.countdown.val = 1f;
			Assert.True(World.runUntil(() => World.state() == "Results", 100));
			Assert.True(bob.waitForState("Results", 10));
			Assert.True(World.runUntil(() => World.state() == "Lobby", (Config.resultsTime + 1) * 50));
			Assert.True(bob.waitForState("Lobby", 10));
			Assert.Equal(1, me.team);
			Assert.Equal(0, bobNP.team);

			// teammates (friendly fire off): a shot at bob does him no harm
			Assert.True(World.click("Switch team"));
			Assert.True(World.runUntil(() => me.team == 0, 50));
			startMatch();
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 1 && bobNP.actor.transform.position.z < -10f, 1000));
			walkTo(bobNP.actor.transform.position + new Vector3(4f, 0f, 0f));
			shoot(bobNP);
			Assert.Equal(1, match.getPlayerByUID(me.profile.uid).stat_nShots);
			Assert.Equal(100f, bobNP.hp);
			Assert.Equal(0f, me.score);
		}

		[Fact]
		public void ALateJoinerWatchesThenJoinsAndHisLeavingEmptiesHisTeam()
		{
			_players.signIn("alice");
			hostGame("Late room");
			NetPlayer me = NetPlayer.myNetPlayer;
			startMatch();
			Mode_GaT gat = (Mode_GaT)Game.instance.gameMode;

			// bob comes in while the match runs: he loads its level and watches as a spectator
			Peer bob;
			NetPlayer bobNP = _players.joinBob("Late room", out bob);
			Assert.True(bob.waitForState("InGame", 20));
			Assert.True(World.runUntil(() => bobNP.spectator && bobNP.isLevelLoaded, 500));
			Assert.True(bob.waitFor("Spectator mode", 10));

			// he joins: the server puts him in the smaller team, his class chosen he spawns
			bob.send("click Join match");
			Assert.True(World.runUntil(() => !bobNP.spectator && bobNP.team == 1, 500));
			Assert.NotNull(match.getPlayerByUID(bobNP.profile.uid));
			Assert.True(bob.waitFor("[button] OK", 10));
			bob.send("click OK");
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 1, 500));
			Assert.True(bob.waitFor("Steal the Golden statue", 10));
			// his body came after the level: it takes his class's model at the spawn
			Assert.StartsWith("Model_Thief", bobNP.remotePlayer.playerSkinnedMesh.transform.parent.name);

			// he leaves: the thieves' team is empty, the match ends for the guards
			bob.send("press Escape");
			Assert.True(bob.waitFor("[button] Disconnect from server", 10));
			bob.send("click Disconnect from server");
			Assert.True(World.runUntil(() => World.state() == "Results", 500));
			Assert.True(match.blueTeamWin);
			Assert.Equal(1, Server.instance.numMatches);
			Assert.DoesNotContain(bobNP, NetPlayer.players);
		}

		[Fact]
		public void TrainingMatchRunsFromLobbyToResultsAndBackToTheLobby()
		{
			Services svc = _players.svc;
			{
				Game game = _players.signIn("alice");
				training();
				NetPlayer me = NetPlayer.myNetPlayer;
				Assert.NotNull(Server.instance);
				Assert.Equal(0, me.team);

				// the Lobby screen moves the host to the other team
				Assert.True(World.click("Switch team"));
				Assert.True(World.runUntil(() => me.team == 1, 10));

				startMatch();
				Assert.Equal(1, match.nRound);
				Assert.Equal(1, me.nRespawns.val);
				Assert.Equal(100f, me.hp);
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpawnPoint>(), sp => sp.playerType == SpawnPoint.PlayerType.THIEF && sp.index == me.spawnPointIndex.val);
				Assert.Single(match.players);

				// the clock runs out: Guards and Thieves gives the guards the win
				float before = game.countdown.val;
				frames(50);
				Assert.Equal(before - 1f, game.countdown.val, 2);
				// the last seconds (as the admin's /abort leaves them)
				game.countdown.val = 1f;
				frames(49);
				Assert.Equal("InGame", World.state());
				frames(2);
				Assert.Equal("Results", World.state());
				Assert.True(match.blueTeamWin);
				Assert.Equal(1, match.nWin_blue.val);
				Assert.Equal(1, Server.instance.numMatches);
				frames(1);
				Assert.True(GUIHost.Has("Guards team won!"));

				// endMatch runs once a match
				Server.endMatch(false);
				Assert.True(match.blueTeamWin);
				Assert.Equal(1, Server.instance.numMatches);

				// the results reach the web service (one GaT match played as a thief, lost)
				Assert.True(World.runUntil(() => svc.post("/api.game-site.example/api/profile", "u", "alice").Contains("<npt>1</npt>"), 200));

				// after the results the lobby, with the teams swapped (Auto team swap) and their wins with them
				Assert.True(World.runUntil(() => World.state() == "Lobby", (Config.resultsTime + 1) * 50));
				Assert.Equal(0, me.team);
				Assert.Equal(1, match.nWin_red.val);
				Assert.Equal(0, match.nWin_blue.val);
			}
		}
	}
}
