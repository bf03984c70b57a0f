using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIA.OGAT;
using RENNOTIA.OGATMOD;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace OGAT.Tests
{
	/// <summary>The services and two accounts signed up once for all the mode tests: an unpaid one and one whose
	/// account type the services' own admin call made premium.</summary>
	public sealed class ModeAccounts : IDisposable
	{
		public readonly Services svc = new Services();
		readonly Dictionary<string, string> _dataDirs = new Dictionary<string, string>();

		/// <summary>A fresh world signed in as that account (signed up on first use), on the News page.</summary>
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
			// the next start logs the same identity in again: the login reads the account type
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

		public void Dispose()
		{
			svc.Dispose();
		}
	}

	/// <summary>Each game mode plays a match through its own code: chosen in the lobby, started, its objective
	/// reached through the level's own triggers, its win decided and the results shown.</summary>
	public class ModeTests : IClassFixture<ModeAccounts>
	{
		readonly ModeAccounts _accounts;
		readonly ITestOutputHelper _out;
		public ModeTests(ModeAccounts accounts, ITestOutputHelper o) { _accounts = accounts; _out = o; }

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
			results(false);
			Input.SetHeld(KeyCode.E, false);
			Assert.True(brain == null || brain.model_empty.gameObject.activeSelf);
			Assert.Equal(1, game.match.nWin_red.val);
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
