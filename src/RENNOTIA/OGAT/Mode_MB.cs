/*
 * A team deathmatch mode. The server counts kills per team, mirrors the counts to clients with
 * "kills" messages, and ends the match when a team reaches max_kills. A timeout with tied counts
 * starts golden kill time instead. Player scores rise by damage dealt and by 100 per kill, turn
 * negative for friendly hits, and never drop below zero. Clients reset their match flags, copy the
 * counts and switch off the time limit through C_handleMsg.
 */
using System.Collections;
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class Mode_MB : RENNOTIA.OGATMOD.GameMode
    {
		[Header("___Custom___")]
		public int kills_blue;
		public int kills_red;
		/// <summary>
		/// Once set, further deaths are ignored; it is cleared only by the "MatchStart" handler.
		/// </summary>
		public bool matchEnded;
		public bool goldenKillActive;

		/// <summary>
		/// One kill wins unless this is changed.
		/// </summary>
		public int max_kills = 1;
		
		public override void LoadConfig()
		{
			config = new ModeConfig();
			
			config.modeType = Category.FUN;

			//Requirements
			config.requirePremium = true;
			config.requireStandalone = false;
			config.requireDedicated = false;

			config.locked = false;

			config.hasKD = true;
			config.hasTimeLimit = true;
			config.hasAutoJoin = true;
			config.hasMaxLives = true;
			config.hasAutoswap = true;

			config.blueRedRatio = 0.5f;
			config.quitWhenTeamEmpty = true;

			config.modeName = "Mad Ball";
			config.modeNameShort = "MB";
			config.blueTeamLabel = "Blue";
			config.redTeamLabel = "Red";

			//Description
			config.description = "In this gamemode the Red and Blue teams have to kill more members of the other team than that one to win.\n";
			config.description += "\nBlue Team Objective: Reach the target score(or the highest) within the time limit to win the game.\n";
			config.description += "\nRed Team Objective: Reach the target score(or the highest) within the time limit to win the game.";
		}

		public override void gm_onInit()
		{
			Match match = game.match;
			match.respawnTime_blue.val = 6.0f;
			match.respawnTime_red.val = 6.0f;
			match.spawnKillProtectionTime_blue.val = 3.0f;
			match.spawnKillProtectionTime_red.val = 5.0f;
			match.matchLength.val = 300;
		}

		/// <summary>
		/// Resets the counts, sets the objective text for teams 0 and 1, clears player scores and
		/// broadcasts the zeroed counts.
		/// </summary>
		public override void S_onMatchStart()
		{
			_log("Match start!");
			_sendGameMsgToAll("MatchStart", string.Empty, string.Empty, string.Empty);
			kills_blue = 0;
			kills_red = 0;


			string matchObjectiveText = string.Format("Reach {0} kills to win the match", max_kills);
			setMatchObjectiveMsg(0, "Mad Ball: " + matchObjectiveText);
			setMatchObjectiveSmallMsg(0, "        " + matchObjectiveText);
			setMatchObjectiveMsg(1, "Mad Ball: " + matchObjectiveText);
			setMatchObjectiveSmallMsg(1, "        " + matchObjectiveText);

			_cleanPlayerScore();

			_sendGameMsgToAll("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
		}

		public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
		{
			string matchObjectiveText = string.Format("Reach {0} kills to win the match", max_kills);
			setMatchObjectiveSmallMsg(0, "        " + matchObjectiveText);
			setMatchObjectiveSmallMsg(1, "        " + matchObjectiveText);
		}

		public override void S_onPlayerConnected(NetPlayer newPlayer)
		{
			// Only spectators get the current counts when they connect here.
			if (newPlayer.spectator)
			{
				_sendGameMsgToPlayer(
					newPlayer,
					"kills",
					kills_blue.ToString(),
					kills_red.ToString(), 
					string.Empty);
				return;
			}
		}

		public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage)
		{
			if (shooter.team == victim.team)
			{
				// Friendly hits subtract damage. A score of 30 after a 50-damage friendly hit
				// becomes max(0, -20) = 0.
				damage *= -1;
			}
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		}

		public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
		{
			if (matchEnded)
				return;

			if (victim.team == 0)
				kills_red++;
			else
				kills_blue++;

			float scoreModifier = 100;
			if (shooter.team == victim.team)
			{
				scoreModifier *= -1;
			}
			shooter.score = Mathf.Max(0, shooter.score + scoreModifier);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

			_sendGameMsgToAll("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
			_respawnPlayer(victim, shooter);

			//Victory conditions
			if( kills_red >= max_kills || (goldenKillActive && victim.team == 0) )
			{
				matchEnded = true;
				StartCoroutine(S_victory());
				_sendSysChatMsg(string.Format("The {0} is victorious!", config.redTeamLabel), true, true);
			}
			else if ( kills_blue >= max_kills || (goldenKillActive && victim.team == 1) )
			{
				matchEnded = true;
				StartCoroutine(S_victory());
				_sendSysChatMsg(string.Format("The {0} is victorious!", config.blueTeamLabel), true, true);
			}
		}

		/// <summary>
		/// Waits 5 seconds, then ends the match for the side with more kills, where true means
		/// blue. Equal counts are only logged.
		/// </summary>
		IEnumerator S_victory()
		{
			yield return new WaitForSeconds(5);
			Debug.Log("S_victory");
			if (kills_red > kills_blue)
			{
				endMatch(false);
				_addTeamScore(false);
			}
			else if (kills_blue > kills_red)
			{
				endMatch(true);
				_addTeamScore(true);
			}
			else
				Debug.LogError("WTF?");
		}

		public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage)
		{
			if (shooter.team == victim.team)
			{
				damage *= -1;
			}
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			return true;
		}

		public override void S_onPlayerDisconnected(NetPlayer leaver)
		{
			if(leaver.profile != null)
			{
				_log("Player disconnected: " + leaver.profile.username);
			}
			else
			{
				_log("Player disconnected: no profile");
			}
		}

		public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
		{
			_log("match timeout");
			// Higher kills win, and team score is added only if no kill victory has already ended
			// the match. On a tie, blueTeamWin is assigned to meet the out rule while isFinished
			// stays false, and golden kill time begins.
			isFinished = true;

			if (kills_red > kills_blue)
			{
				blueTeamWin = false;
				_sendSysChatMsg(string.Format("The {0} is victorious!", config.redTeamLabel), true, true);
				if (!matchEnded)
				{
					_addTeamScore(blueTeamWin);
				}
			}
			else if (kills_red < kills_blue)
			{
				_sendSysChatMsg(string.Format("The {0} is victorious!", config.blueTeamLabel), true, true);
				blueTeamWin = true;
				if (!matchEnded)
				{
					_addTeamScore(blueTeamWin);
				}
			}
			else
			{
				_sendSysChatMsg("Extra time: golden kill time! Next kill will end the match!", true, true);
				isFinished = false;
				blueTeamWin = true;
				goldenKillActive = true;

				_sendGameMsgToAll("goldenKill", string.Empty, string.Empty, string.Empty);

				//update the match label of the clients
				string matchObjectiveText = "Golden kill time! Next kill will end the match!";
				setMatchObjectiveMsg(0, matchObjectiveText, 3);
				setMatchObjectiveSmallMsg(0, "        " + matchObjectiveText);
				setMatchObjectiveMsg(1, matchObjectiveText, 3);
				setMatchObjectiveSmallMsg(1, "        " + matchObjectiveText);
			}

			Server.instance.broadcastPlayerKillsDeathsLevel();
		}

		protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
		{
			// The base handler sees every message before this mode's cases run.
			base.C_handleMsg(msgType, arg1, arg2, arg3);
			if (msgType == "MatchStart")
			{
				config.hasTimeLimit = true;
				matchEnded = false;
				goldenKillActive = false;
			}

			else if (msgType == "kills")
			{
				// The server keeps its own counts, so only clients overwrite theirs from the
				// message.
				if (!Network.isServer)
				{
					kills_blue = int.Parse(arg1);
					kills_red = int.Parse(arg2);
				}
			}
			else if (msgType == "goldenKill")
			{
				Debug.LogWarning("Golden kill time begin");
				// Pushes the countdown to 100000 and turns the time limit off, leaving the next
				// death to end the match.
				game.countdown.val = 100000;
				config.hasTimeLimit = false;
			}
		}

		protected override void gm_GUI()
		{
			_drawScore(kills_blue, kills_red);
		}
	}
}
