using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIA.OGAT;
using RENNOTIA.OGATMOD;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace OGAT.Tests
{
	/// <summary>Each game mode plays a match through its own code: chosen in the lobby, started, its objective
	/// reached through the level's own triggers, its win decided and the results shown.</summary>
	[Collection("players")]
	public class ModeTests
	{
		readonly Players _accounts;
		public ModeTests(Players accounts) { _accounts = accounts; }

		static Game game { get { return Game.instance; } }
		static NetPlayer me { get { return NetPlayer.myNetPlayer; } }

		/// <summary>Single player's lobby with that mode chosen from the lobby's mode list (tab, "Name [SHORT]").</summary>
		void lobby(string account, string accountType, string tab, string modeButton)
		{
			_accounts.signIn(account, accountType);
			ServerTests.training();
			if (modeButton == null) return;
			Assert.True(World.click(game.gameMode.config.modeName));
			Assert.True(World.click(tab));
			Assert.True(World.click(modeButton));
			Assert.True(World.runUntil(() => modeButton.EndsWith("[" + game.gameMode.config.modeNameShort + "]"), 10));
			Assert.True(World.click("OK"));
		}

		/// <summary>The host's own team, switched in the lobby when it is not the one wanted.</summary>
		static void team(int wanted)
		{
			if (me.team != wanted) Assert.True(World.click("Switch team"));
			Assert.True(World.runUntil(() => me.team == wanted, 10));
		}

		/// <summary>Points the mouse at a place on the floor (the camera follows the player, so this holds for the coming frame).</summary>
		static void aim(Vector3 target)
		{
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(target));
		}

		/// <summary>The ACTION key (E) pressed once.</summary>
		static void action()
		{
			Input.Press(KeyCode.E);
			Engine.RunFrames(3);
		}

		static void results(bool blueWins)
		{
			Assert.True(World.runUntil(() => World.state() == "Results", 1000));
			Assert.Equal(blueWins, game.match.blueTeamWin);
			Assert.Equal(1, Server.instance.numMatches);
		}

		static Vector3 pos(string objectName)
		{
			GameObject go = GameObject.Find(objectName);
			Assert.NotNull(go);
			return go.transform.position;
		}

		// ---- the free modes, from the start as an unpaid account ----

		[Fact]
		public void GaT_TheThiefStealsTheTargetAndEscapes()
		{
			lobby("fred", "", null, null);
			Assert.Equal("GaT", game.gameMode.config.modeNameShort);
			team(1);
			ServerTests.startMatch();
			Mode_GaT gat = (Mode_GaT)game.gameMode;
			Assert.True(GUIHost.Has("Steal the Golden statue"));

			// the thief uses the objective: it is stolen, and the thief carries the target
			ServerTests.walkTo(pos("Objective"));
			Assert.True(GUIHost.Has("Press [E] to use the Golden statue"));
			action();
			Assert.Single(me.stolenObjects);
			Assert.Equal(me, gat.objectiveCarrier);
			Assert.Equal(1f, me.getProperty("hasThiefTarget", 0f));

			// back to the thieves' exit point: the thieves win at once
			ServerTests.walkTo(pos("ThiefExitPoint"));
			results(false);
			Assert.Equal(1, game.match.nWin_red.val);
		}

		[Fact]
		public void ZR_ZombiesBreakTheDomeAndEatTheBrain()
		{
			lobby("fred", "", "Fun", "Zombie Rush [ZR]");
			team(1);
			ServerTests.startMatch();
			ZombieObjective brain = UnityEngine.Object.FindObjectOfType<ZombieObjective>();
			Assert.True(brain.gameObject.activeSelf);

			// the zombie stabs the dome until its glass breaks
			ServerTests.walkTo(brain.transform.position + new Vector3(0f, 0f, 1.5f), 0.3f);
			for (int i = 0; i < 40 && brain.hp > 0f; i++)
			{
				aim(brain.transform.position);
				Input.PressMouse(0);
				Engine.RunFrames(30);
			}
			Assert.True(brain.hp <= 0f);
			Assert.True(brain.model_broken.gameObject.activeSelf);

			// then holds E at the brain: 15 s of eating, and the zombies win
			Assert.True(brain.localPlayerNear);
			Input.SetHeld(KeyCode.E, true);
			Engine.RunFrames(5);
			Assert.Equal(me, brain._eater);
			Assert.True(World.runUntil(() => brain.model_empty.gameObject.activeSelf, (int)(brain.maxCountdown * 50) + 50));
			Input.SetHeld(KeyCode.E, false);
			Assert.Equal("InGame", World.state());
			results(false);
			Assert.Equal(1, game.match.nWin_red.val);
		}

		/// <summary>The premium host's listen server with the mode chosen in its lobby, bob joined (in the red team).</summary>
		NetPlayer withBob(string room, string tab, string modeButton, out Peer bob)
		{
			_accounts.signIn("paula", premium);
			ServerTests.hostGame(room);
			Assert.True(World.click(game.gameMode.config.modeName));
			Assert.True(World.click(tab));
			Assert.True(World.click(modeButton));
			Assert.True(World.runUntil(() => modeButton.EndsWith("[" + game.gameMode.config.modeNameShort + "]"), 10));
			Assert.True(World.click("OK"));
			// the host's options are kept from his last lobby (a Faceless match turns the team swap off)
			Engine.RunFrames(2);
			if (GUIHost.Controls.Exists(c => c.Text == "Auto team swap" && c.Style == "Toggle OFF")) Assert.True(World.click("Auto team swap"));
			NetPlayer bobNP = _accounts.joinBob(room, out bob);
			Assert.True(World.runUntil(() => bobNP.team == 1, 500));
			ServerTests.startMatch();
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 1 && bobNP.actor.transform.position.z > 10f, 1000));
			return bobNP;
		}

		/// <summary>The host walks up to bob and shoots until he is dead (the rifle, doubled: two shots).</summary>
		static void kill(NetPlayer bobNP)
		{
			ServerTests.walkTo(bobNP.actor.transform.position + new Vector3(0f, 0f, -6f));
			for (int i = 0; i < 6 && bobNP.hp > 1f; i++)
			{
				ServerTests.shoot(bobNP);
				Engine.RunFrames(10);
			}
			Assert.True(bobNP.hp <= 1f);
		}

		/// <summary>TDM rules: a death counts for the other team; max_kills (1) wins after 5 s.</summary>
		void killRace(string room, string tab, string modeButton)
		{
			Peer bob;
			NetPlayer bobNP = withBob(room, tab, modeButton, out bob);
			Assert.True(bob.waitFor("Reach 1 kills to win the match", 10));
			kill(bobNP);
			results(true);
			Assert.Equal(1, game.match.nWin_blue.val);
			Assert.True(bob.waitForState("Results", 10));
		}

		[Fact]
		public void TDM_AKillReachesTheKillTarget()
		{
			killRace("Room TDM", "Competitive", "Team deathmatch [TDM]");
			Assert.Equal(1, ((Mode_TDM)game.gameMode).kills_blue);
		}

		[Fact]
		public void MB_AKillReachesTheKillTarget()
		{
			killRace("Room MB", "Fun", "Mad Ball [MB]");
			Assert.Equal(1, ((Mode_MB)game.gameMode).kills_blue);
		}

		[Fact]
		public void IG_AKillReachesTheKillTarget()
		{
			// started from the lobby, both teams spawn as the class the mode offers: the instagib rifle kills at a shot
			Peer bob;
			NetPlayer bobNP = withBob("Room IG", "Competitive", "Instagib [IG]", out bob);
			Assert.Equal("Instagib rifle", me.weapon.settings.name_en);
			Assert.Equal("Instagib rifle", bobNP.weapon.settings.name_en);
			Assert.True(bob.waitFor("Reach 1 kills to win the match", 10));
			ServerTests.walkTo(bobNP.actor.transform.position + new Vector3(0f, 0f, -6f));
			ServerTests.shoot(bobNP);
			Assert.True(World.runUntil(() => bobNP.hp <= 1f, 50));
			results(true);
		}

		[Fact]
		public void gTDM_ATieAtTheEndOfTheClockGoesToAGoldenKillAndAfterTheSwapEachSpawnsInAClassHisAccountMayTakeWithNoDeathMessageLeft()
		{
			Peer bob;
			NetPlayer bobNP = withBob("Room gTDM", "Competitive", "Guards - Team deathmatch [gTDM]", out bob);
			Assert.Equal("Guard", bobNP.playerClass.className);
			Mode_TDM tdm = (Mode_TDM)game.gameMode;

			// the clock runs out at 0-0: golden kill, no more time limit
			game.countdown.val = 1f;
			Engine.RunFrames(60);
			Assert.Equal("InGame", World.state());
			Assert.True(tdm.goldenKillActive);
			Assert.False(tdm.config.hasTimeLimit);
			Assert.True(game.countdown.val > 1000f);

			kill(bobNP);
			results(true);
			Assert.Equal(1, tdm.kills_blue);

			// the teams swapped, the unpaid bob keeps his class index: the blue class there is the supporters' sniper
			Assert.True(World.runUntil(() => World.state() == "Lobby" && bobNP.team == 0 && bobNP.nRespawns.val == 0, (Config.resultsTime + 1) * 50));
			ServerTests.startMatch();
			Assert.True(World.runUntil(() => bobNP.nRespawns.val == 1, 1000));
			Assert.Equal("Guard", bobNP.playerClass.className);
			Assert.Equal(100f, bobNP.hp);
			// killed by the kill that ended match 1, bob has no death message in match 2, and a key does not respawn him
			Assert.True(bob.waitForState("InGame", 10));
			Assert.DoesNotContain("Respawn in", bob.lastScreen);
			bob.send("press Space");
			Assert.False(World.runUntil(() => bobNP.nRespawns.val > 1, 100));
		}

		// ---- modes the lobby does not offer: a dedicated server (settings.ini's dedicated_gamemode) runs them ----

		/// <summary>A dedicated server in this world running that mode; with no player needed (dedicated_min_match_players
		/// 0) it starts its match at once.</summary>
		Game dedicated(int mode)
		{
			// a data folder one level down: ServerStats writes beside it
			World.start(_accounts.svc, dedicatedIni(mode), Path.Combine(Path.GetTempPath(), "ogat_ded_" + Guid.NewGuid().ToString("N"), "Data"));
			Assert.True(World.runUntil(() => World.state() == "InGame", 2000));
			Assert.Equal(mode, game.match.selectedGameModeIndex);
			return game;
		}

		string dedicatedIni(int mode)
		{
			DateTime shutdown = DateTime.UtcNow.AddHours(3);
			return "dedicated_active=1\ndedicated_masterServer_ip=127.0.0.1\ndedicated_masterServer_port=" + _accounts.svc.master + "\n"
				+ "dedicated_country=IT\ndedicated_name=Mode " + mode + " server\ndedicated_password=\ndedicated_min_match_players=0\n"
				+ "dedicated_maxPlayers=6\ndedicated_port=" + Services.freePort() + "\ndedicated_gamemode=" + mode + "\ndedicated_admin=bob\n"
				+ "dedicated_use_upnp=0\ndedicated_useRandomGamemode=0\ndedicated_useAutoJoin=1\ndedicated_premiumOnly=0\n"
				+ "dedicated_teamAutoSwap=1\ndedicated_shutdown_hour=" + shutdown.Hour + "\ndedicated_shutdown_min=" + shutdown.Minute + "\n";
		}

		/// <summary>A placeholder mode: nothing to do but wait; the guards win when the clock runs out.</summary>
		void guardsHoldOut(int mode, string shortName)
		{
			dedicated(mode);
			Assert.Equal(shortName, game.gameMode.config.modeNameShort);
			Assert.True(game.gameMode.config.locked);
			Assert.Equal(300f, game.match.matchLength.val);
			// the last seconds of the clock (as the admin's /abort leaves them)
			game.countdown.val = 1f;
			results(true);
			Assert.Equal(1, game.match.nWin_blue.val);
			Assert.True(World.runUntil(() => World.state() == "Lobby", (Config.resultsTime + 1) * 50));
		}

		[Fact]
		public void RES_TheGuardsHoldOutToTheEndOfTheClock()
		{
			guardsHoldOut(4, "RES");
		}

		[Fact]
		public void MC_TheGuardsHoldOutToTheEndOfTheClock()
		{
			guardsHoldOut(7, "MC");
		}

		[Fact]
		public void TR_TrainingRunsWithoutAClockAndSingleplayerSwitchesToGuardsAndThieves()
		{
			// the single player button opens the training server in Training, then picks Guards and Thieves
			_accounts.signIn("fred");
			ServerTests.training();
			Assert.True(game.isTrainingServer);
			Assert.Equal(0, Network.maxConnections);
			Assert.Equal("GaT", game.gameMode.config.modeNameShort);

			// Training itself plays where a dedicated server is told to run it: no clock ends it
			dedicated(9);
			Assert.Equal("TR", game.gameMode.config.modeNameShort);
			Assert.False(game.gameMode.config.hasTimeLimit);
			float before = game.countdown.val;
			Engine.RunFrames(500);
			Assert.Equal("InGame", World.state());
			Assert.Equal(before, game.countdown.val);
		}

		/// <summary>This world (signed in) joins the running match of the dedicated server of that mode from the server list
		/// (filtered by its name): a spectator, who may join.</summary>
		static void joinModes(Peer server, int mode)
		{
			Assert.True(server.waitForState("InGame", 60));
			GameObject sl = GameObject.Find("btn_serverList");
			UIHost.Enter(sl);
			UIHost.Click(sl);
			Assert.True(World.runUntil(() => GUIHost.Has("Filter by name"), 500));
			GUIHost.Type("FilterByName", "Mode " + mode + " server");
			Assert.True(World.runUntil(() => GUIHost.Screen().Contains("[label] Mode " + mode + " server"), 3000));
			Assert.True(World.click("{Server list item}"));
			Assert.True(World.click("Join match", 3000));
			Assert.True(World.runUntil(() => GUIHost.Screen().Contains("Choose your class"), 500));
		}

		/// <summary>A new player process, signed in, in the running match of that mode's server: "Join match", at the class choice.</summary>
		Peer peerJoinsModes(string name, int mode)
		{
			Peer p = new Peer(_accounts.svc);
			Assert.True(p.signIn(name));
			p.send("ui btn_serverList");
			p.send("type FilterByName Mode " + mode + " server");
			Assert.True(p.waitFor("[label] Mode " + mode + " server", 30));
			p.send("click {Server list item}");
			Assert.True(p.waitFor("[button] Join match", 60), p.lastScreen);
			p.send("click Join match");
			Assert.True(p.waitFor("Choose your class", 20), p.lastScreen);
			return p;
		}

		[Fact]
		public void MAP_TilesPlacedAndDeletedByAnEditorReachEveryone()
		{
			// the map editor's dedicated server, its match on at once; eddie edits, this world (alice) comes in later
			using (Peer server = new Peer(_accounts.svc, dedicatedIni(8), dedicated: true))
			{
				_accounts.signIn("alice");
				using (Peer eddie = peerJoinsModes("eddie", 8))
				{
					// the editor's class only: the build tool and a pistol
					Assert.Contains("[button] Builder\n[button] {Weapon box}\n[label] Build tool\n[button] {Weapon box}\n[label] Pistol", eddie.lastScreen);
					eddie.send("click OK");

					// Build, the Misc layer, its second tile; two tiles placed
					eddie.send("click Build");
					Assert.True(eddie.waitFor("[label] Layers", 20), eddie.lastScreen);
					eddie.send("click Misc");
					eddie.send("click {tile}");
					foreach (string command in new[] { "mouse 300 300", "press Mouse0", "mouse 400 300", "press Mouse0" }) eddie.send(command);

					// alice joins the running match: the server sends her the map as it stands
					joinModes(server, 8);
					Assert.True(World.click("OK"));
					MapLayer misc = GameObject.Find("Layer MISC").GetComponent<MapLayer>();
					Func<int> tiles = () => { int n = 0; for (int i = 0; i < 10000; i++) if (misc.getTile(i / 100, i % 100).prefabIndex == 1) n++; return n; };
					Assert.True(eddie.waitUntil(() => tiles() == 2, 40));

					// a tile placed and deleted after she came
					foreach (string command in new[] { "mouse 500 300", "press Mouse0" }) eddie.send(command);
					Assert.True(eddie.waitUntil(() => tiles() == 3, 20));
					eddie.send("press Mouse1");
					Assert.True(eddie.waitUntil(() => tiles() == 2, 20));

					// alice builds: a click over the tool panel places nothing, a click on the map places the tile at the ghost
					Assert.True(World.click("Build"));
					Assert.True(World.click("Misc", 50));
					Assert.True(World.click("{tile}", 50));
					Mode_MAP map = (Mode_MAP)game.gameMode;
					Input.SetMousePosition(new Vector3(1150f, 300f, 0f));
					Engine.RunFrames(3);
					Vector3 panelCell = map.ghost.position + new Vector3(50f, 0f, 50f);
					Input.PressMouse(0);
					Engine.RunFrames(3);
					Input.SetMousePosition(new Vector3(640f, 200f, 0f));
					Engine.RunFrames(3);
					Input.PressMouse(0);
					Assert.True(eddie.waitUntil(() => tiles() == 3, 20));
					Assert.Equal(-1, misc.getTile((int)panelCell.x, (int)panelCell.z).prefabIndex);
					Vector3 ghost = map.ghost.position;
					Vector3 placed = misc.getTile((int)ghost.x + 50, (int)ghost.z + 50).tile.position;
					Assert.Equal(new Vector2(ghost.x, ghost.z), new Vector2(placed.x, placed.z));
				}

				// alice leaves the server
				List<string> exceptions = new List<string>();
				Application.logMessageReceived += (c, st, t) => { if (t == LogType.Exception) exceptions.Add(c); };
				Input.Press(KeyCode.Escape);
				Assert.True(World.click("Disconnect from server"));
				Assert.True(World.runUntil(() => World.state() == "ServerList", 500));
				Engine.RunFrames(5);
				Assert.Empty(exceptions);
			}
		}

		[Fact]
		public void IG_EachTeamIsOfferedItsInstagibClassWhoseRifleKillsAtAShot()
		{
			using (Peer server = new Peer(_accounts.svc, dedicatedIni(11), dedicated: true))
			{
				_accounts.signIn("alice");
				joinModes(server, 11);
				Assert.True(World.runUntil(() => GUIHost.Screen().Contains("Codename: Instagib guard"), 50));
				Assert.Contains("[button] Instagib guard\n[button] {Weapon box}\n[label] Instagib rifle", GUIHost.Screen());
				Assert.DoesNotContain("[button] Guard\n", GUIHost.Screen());
				Assert.True(World.click("OK"));
				using (Peer ivan = peerJoinsModes("ivan", 11))
				{
					Assert.True(ivan.waitFor("Codename: Instagib thief", 10));
					Assert.Contains("[button] Instagib thief\n[button] {Weapon box}\n[label] Instagib rifle", ivan.lastScreen);
					Assert.DoesNotContain("[button] Thief\n", ivan.lastScreen);
					ivan.send("click OK");
					NetPlayer ivanNP = null;
					Assert.True(ivan.waitUntil(() => (ivanNP = NetPlayer.players.Find(p => p.profile.username == "ivan")) != null && ivanNP.hp > 1f && me.hp > 1f, 20));
					Assert.Equal("Instagib rifle", me.weapon.settings.name_en);

					// one shot, one kill
					ServerTests.walkTo(ivanNP.actor.transform.position + new Vector3(0f, 0f, -6f));
					ServerTests.shoot(ivanNP);
					Assert.True(ivan.waitUntil(() => ivanNP.hp <= 1f, 10));
				}
			}
		}

		[Fact]
		public void RP_TheRolePlaySandboxRunsItsDayWithoutAnEnd()
		{
			dedicated(12);
			Assert.Equal("RP", game.gameMode.config.modeNameShort);
			Assert.False(game.gameMode.config.hasTimeLimit);
			// the day starts at 06:00 and runs ten times faster than the match
			Mode_RP rp = (Mode_RP)game.gameMode;
			Assert.InRange(rp._seconds, 21600f, 21700f);
			Engine.RunFrames(500);
			Assert.InRange(rp._seconds, 21600f + 90f, 21600f + 200f);
			Assert.Equal("InGame", World.state());
			Assert.Equal(0, Server.instance.numMatches);
		}

		[Fact]
		public void sbTDM_ATieAtTheEndOfTheSandboxClockGoesToAGoldenKill()
		{
			dedicated(18);
			Mode_sbTDM sb = (Mode_sbTDM)game.gameMode;
			Assert.Equal(1800f, game.match.matchLength.val);
			game.countdown.val = 1f;
			Engine.RunFrames(60);
			Assert.Equal("InGame", World.state());
			Assert.True(sb.goldenKillActive);
			Assert.False(sb.config.hasTimeLimit);
		}

		// ---- premium modes: the account type set through the services' admin call, then a new login ----

		const string premium = "OGAT_supporter";

		[Fact]
		public void PremiumModesStayLockedForAnUnpaidAccount()
		{
			lobby("fred", "", null, null);
			Assert.True(World.click(game.gameMode.config.modeName));
			Assert.True(World.click("Competitive"));
			Engine.RunFrames(2);
			Assert.False(GUIHost.Controls.Exists(c => c.Enabled && c.Text == "V.I.P. escort [VIP]"));
			Assert.True(GUIHost.Controls.Exists(c => !c.Enabled && c.Text == "V.I.P. escort [VIP]"));
			Assert.False(GUIHost.Click("V.I.P. escort [VIP]"));
			Engine.RunFrames(2);
			Assert.Equal("GaT", game.gameMode.config.modeNameShort);
		}

		[Fact]
		public void VIP_TheVIPReachesTheExtractionPoint()
		{
			lobby("paula", premium, "Competitive", "V.I.P. escort [VIP]");
			team(0);
			ServerTests.startMatch();
			Mode_VIP vip = (Mode_VIP)game.gameMode;
			Assert.Equal(me, vip.vip);
			Assert.Equal(1f, me.getProperty("isVIP", 0f));
			Assert.True(GUIHost.Has("You're the V.I.P. Reach the extraction point alive!") || GUIHost.Has("You're the V.I.P.\nReach the extraction point alive!"));

			ServerTests.walkTo(pos("VIPExitPoint"));
			Engine.RunFrames(2);
			Assert.Equal("InGame", World.state());
			results(true);
			Assert.Equal(1, game.match.nWin_blue.val);
		}

		[Fact]
		public void DE_TheBombIsPlantedAndExplodes()
		{
			lobby("paula", premium, "Competitive", "Bomb defusal [DE]");
			team(1);
			ServerTests.startMatch();
			Mode_DE de = (Mode_DE)game.gameMode;
			Assert.True(me.hasBomb);
			BombArea area = UnityEngine.Object.FindObjectOfType<BombArea>();

			// the carrier holds E in the target area: the server lets the plant begin, 6 s later it is planted
			ServerTests.walkTo(area.transform.position);
			Assert.True(area.localPlayerInTrigger);
			Input.SetHeld(KeyCode.E, true);
			Engine.RunFrames(5);
			Assert.True(area.plantingBomb);
			Assert.True(World.runUntil(() => area.planted, (int)(Config.maxPlantTime.val * 50) + 50));
			Input.SetHeld(KeyCode.E, false);
			Engine.RunFrames(2);
			Assert.True(area.bomb.activated);
			Assert.False(me.hasBomb);
			Assert.False(de.config.hasTimeLimit);

			// 30 s later it explodes (the carrier, still beside it, dies) and the terrorists win
			Assert.True(World.runUntil(() => !area.bomb.activated, (int)(Config.explosionTime.val * 50) + 50));
			Assert.True(me.hp <= 1f);
			Assert.Equal(1, me.deaths);
			results(false);
			Assert.Equal(1, game.match.nWin_red.val);
		}

		/// <summary>Blue takes the red flag and brings it to the blue capture point; at the end of the clock the captures decide.</summary>
		void captureTheFlag(string modeButton)
		{
			lobby("paula", premium, "Competitive", modeButton);
			team(0);
			ServerTests.startMatch();
			Mode_CTF ctf = (Mode_CTF)game.gameMode;
			Assert.True(ctf.config.hasTimeLimit);

			ServerTests.walkTo(ctf.redFlag.transform.position);
			Assert.Equal(me, ctf.redFlagCarrier);
			Assert.False(ctf.redFlag.gameObject.activeSelf);
			Assert.Equal(100f, me.score);

			ServerTests.walkTo(ctf.capturePoint_blue.transform.position);
			Assert.Equal(1, ctf.score_blue);
			Assert.Null(ctf.redFlagCarrier);
			Assert.True(ctf.redFlag.gameObject.activeSelf);

			// the last seconds of the clock (as the admin's /abort leaves them)
			game.countdown.val = 1f;
			results(true);
			Assert.Equal(1, game.match.nWin_blue.val);
		}

		[Fact]
		public void CTF_TheEnemyFlagBroughtHomeWinsTheMatch()
		{
			captureTheFlag("Capture the flag [CTF]");
		}

		[Fact]
		public void igCTF_TheEnemyFlagBroughtHomeWinsTheMatch()
		{
			captureTheFlag("Capture the flag (instagib) [igCTF]");
		}

		[Fact]
		public void gCTF_TheEnemyFlagBroughtHomeWinsTheMatch()
		{
			captureTheFlag("Capture the flag (Guards only) [gCTF]");
		}

		[Fact]
		public void SL_AHumanCollectsFourNotes()
		{
			lobby("paula", premium, "Fun", "Faceless [SL]");
			team(0);
			ServerTests.startMatch();
			Assert.Equal(1, game.match.maxRespawns.val);

			// each human sees the eight notes chosen for them; four taken win the match
			List<SlenderSheet> notes = new List<SlenderSheet>(UnityEngine.Object.FindObjectsOfType<SlenderSheet>());
			Assert.Equal(8, notes.Count);
			notes.Sort((a, b) => a.UID.CompareTo(b.UID));
			for (int i = 0; i < 4; i++)
			{
				ServerTests.walkTo(notes[i].transform.position);
				Assert.True(GUIHost.Has("Press E to take the note"));
				action();
				Assert.False(notes[i].gameObject.activeSelf);
			}
			Assert.Equal(4f, me.getProperty("sheets", 0f));
			results(true);
			Assert.Equal(1, game.match.nWin_blue.val);
		}

		/// <summary>The car driven with a held key (W on, S back in reverse) until done.</summary>
		static void drive(KeyCode key, Func<bool> done)
		{
			Input.SetHeld(key, true);
			Assert.True(World.runUntil(done, 2000));
			Input.SetHeld(key, false);
		}

		[Fact]
		public void SL_TheFacelessHurtsWhoTorchesOrNearsHimAndHidesWhenUnlit()
		{
			Peer bob;
			NetPlayer bobNP = withBob("Room SL", "Fun", "Faceless [SL]", out bob);
			Assert.True(bob.waitForState("InGame", 20));
			Vector3 faceless = bobNP.actor.transform.position;
			float full = me.hp;

			// 8 m south of him his presence does not reach, but the human's torch (on since the spawn) on him hurts and
			// keeps him from hiding
			ServerTests.walkTo(faceless + new Vector3(0f, 0f, -8f));
			aim(faceless);
			Assert.True(bob.waitUntil(() => me.hp < full - 5f, 10));
			bob.send("press Mouse1");
			Assert.False(World.runUntil(() => bobNP.useInvisibleMat, 100));

			// the torch off (right click): his right click turns him invisible to the others, and so he hurts nobody
			Input.PressMouse(1);
			Assert.True(World.runUntil(() => !me.localPlayer.spotlightEnabled, 10));
			bob.send("press Mouse1");
			Assert.True(bob.waitUntil(() => bobNP.useInvisibleMat, 10));
			float hp = me.hp;
			ServerTests.walkTo(faceless + new Vector3(0f, 0f, -1.5f));
			Assert.Equal(hp, me.hp);

			// visible again, close by: the human dies of it
			bob.send("press Mouse1");
			Assert.True(bob.waitUntil(() => !bobNP.useInvisibleMat && me.deaths == 1, 20));
			Assert.Equal(1, bobNP.kills);
		}

		[Fact]
		public void RAC_LapsDrivenThroughTheCheckpointsInOrderAreTimedAndCounted()
		{
			lobby("paula", premium, "Fun", "Racing [RAC]");
			ServerTests.startMatch();
			Assert.True(World.runUntil(() => GUIHost.Has("Race!"), 50));
			Assert.Equal(900f, game.match.matchLength.val);

			// E at the door of the nearest car on the grid gets the player in
			RENNOTIA.OGAT.Car.Car car = null;
			foreach (RENNOTIA.OGAT.Car.Car c in UnityEngine.Object.FindObjectsOfType<RENNOTIA.OGAT.Car.Car>())
				if (car == null || Vector3.Distance(c.transform.position, me.actor.transform.position) < Vector3.Distance(car.transform.position, me.actor.transform.position)) car = c;
			ServerTests.walkTo(car.transform.position);
			action();
			Assert.True(World.runUntil(() => me.car == car, 50));
			RacingCheckpoint start = GameObject.Find("Checkpoint start").GetComponent<RacingCheckpoint>();
			Func<bool> behindStart = () => car.transform.position.z < pos("Checkpoint start").z - 3f;
			Action lap = () =>
			{
				drive(KeyCode.W, () => car.transform.position.z > pos("Checkpoint turn").z + 3f);
				drive(KeyCode.S, behindStart);
			};

			// out to the middle and back over the start line, the turn skipped: nothing counts
			drive(KeyCode.W, () => car.transform.position.z > pos("Checkpoint middle").z + 3f);
			drive(KeyCode.S, behindStart);
			Assert.Equal(0f, me.getProperty("nLaps", 0f));
			Assert.Equal(-1f, me.getProperty("LapTime", -1f));

			// a lap through the turn: the server's best time, in the Last lap and on the board
			lap();
			Assert.Equal(1f, me.getProperty("nLaps", 0f));
			float first = start.lapTime;
			Assert.Equal(first, me.getProperty("LapTime", -1f));
			Engine.RunFrames(60);
			LapTimes board = UnityEngine.Object.FindObjectOfType<LapTimes>();
			Assert.Equal(string.Format("{0:00.000} Last lap", first), board.text_lastLap.text);
			Assert.Contains(string.Format("{0:00.000} paula", first), board.text_time[0].text);

			// the second lap counts too, and (timed from the first) is the new best
			lap();
			Assert.Equal(2f, me.getProperty("nLaps", 0f));
			Assert.True(start.lapTime < first);
			Assert.Equal(start.lapTime, me.getProperty("LapTime", -1f));

			// the last seconds of the clock (as the admin's /abort leaves them): the race ends (red is named winner)
			game.countdown.val = 1f;
			results(false);
		}

		[Fact]
		public void SOC_AKickIntoTheRedGoalScoresForBlueAndWinsAtTheEnd()
		{
			lobby("fred", "", "Fun", "Soccer [SOC]");
			team(0);
			ServerTests.startMatch();
			Mode_SOC soc = (Mode_SOC)game.gameMode;
			Assert.True(World.runUntil(() => UnityEngine.Object.FindObjectOfType<SoccerBall>() != null, 100));
			SoccerBall ball = UnityEngine.Object.FindObjectOfType<SoccerBall>();
			Engine.RunFrames(5);

			// up to the ball from the south, facing the red goal, and a kick
			Vector3 goal = pos("Goal red");
			aim(goal);
			ServerTests.walkTo(ball.transform.position + new Vector3(0f, 0f, -1.2f), 0.3f);
			for (int i = 0; i < 20 && soc.lastKicker == null; i++)
			{
				aim(goal);
				Input.PressMouse(0);
				Engine.RunFrames(30);
			}
			Assert.Equal(me, soc.lastKicker);
			Assert.True(World.runUntil(() => soc.score_blue == 1, 300));
			Assert.Equal(0, soc.score_red);
			Assert.Equal(100f, me.score);

			// the last seconds of the clock (as the admin's /abort leaves them): blue leads and wins
			game.countdown.val = 1f;
			results(true);
			Assert.Equal(1, game.match.nWin_blue.val);
		}
	}
}
