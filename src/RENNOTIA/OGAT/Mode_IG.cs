/*
 * Runs a team deathmatch: each death counts toward the team opposing the victim, and the first
 * team to reach max_kills is declared winner and closed out five seconds later. The server holds
 * kills_blue, kills_red and matchEnded and broadcasts "kills" so that client copies follow. At
 * timeout the leader wins; a tie starts golden kill time, where the next death decides the match
 * and clients drop their time limit.
 */
using System.Collections;
using System.Collections.Generic;
using RENNOTIA;
using RENNOTIA.OGATMOD;
using UnityEngine;
namespace RENNOTIA.OGAT
{
	public class Mode_IG : GameMode
	{
		
		[Header("___Custom___")]
		public int kills_blue;
		public int kills_red;
		/// <summary>
		/// With the default of 1, the first counted kill wins the match.
		/// </summary>
		public int max_kills = 1;
		
		/// <summary>
		/// Set once a winner is declared; S_onPlayerDeath then ignores deaths and the timeout adds
		/// no second team score. The "MatchStart" handler clears it.
		/// </summary>
		public bool matchEnded;
		
		/// <summary>
		/// Set when time runs out on a tie; while set, any counted death decides the match.
		/// </summary>
		public bool goldenKillActive;

		public Mode_IG()
		{
			
		}

		public override void LoadConfig()	
		{
			config = new ModeConfig();
			config.modeType = Category.COMPETITIVE;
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
			config.modeName = "Instagib";
			config.modeNameShort = "IG";
			config.description = "In this gamemode the Red and Blue teams have to kill more members of the other team than the other one to win.\n";
			config.description += "\nBlue Team Objective: Reach the target score(or the highest) within the time limit to win the game.\n";
			config.description += "\nRed Team Objective: Reach the target score(or the highest) within the time limit to win the game.";
			config.blueTeamLabel = "Blue";
			config.redTeamLabel = "Red";
		}

		public override void gm_onInit()
		{
			Match match = game.match;
			// Six-second respawns, one second of spawn protection, and 300 s of match time.
			match.respawnTime_blue.val = 6;
			match.respawnTime_red.val = 6;
			match.spawnKillProtectionTime_blue.val = 1;
			match.spawnKillProtectionTime_red.val = 1;
			match.matchLength.val = 300;
		}
		
		public override void S_onMatchStart() {
			_log("Match start!");
			// Clients that handle this message reset matchEnded and goldenKillActive and restore
			// the time limit.
			_sendGameMsgToAll("MatchStart", string.Empty, string.Empty, string.Empty);

			kills_blue = 0;
			kills_red = 0;

			string scoreobj = string.Format("Reach {0} kills to win the match", max_kills);
			setMatchObjectiveMsg(NetPlayer.team_blue, "Team deathmatch: " + scoreobj, 10);
			setMatchObjectiveSmallMsg(NetPlayer.team_blue, "        " + scoreobj, string.Empty);
			setMatchObjectiveMsg(NetPlayer.team_red, "Team deathmatch: " + scoreobj, 10);
			setMatchObjectiveSmallMsg(NetPlayer.team_red, "        " + scoreobj, string.Empty);

			_cleanPlayerScore();
			_sendGameMsgToAll("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
		}

		public override void S_onPlayerJoinMatch (NetPlayer newPlayer)
		{
			string scoreobj = string.Format("Reach {0} kills to win the match", max_kills);
			setMatchObjectiveSmallMsg(NetPlayer.team_blue, "        " + scoreobj, string.Empty);
			setMatchObjectiveSmallMsg(NetPlayer.team_red, "        " + scoreobj, string.Empty);
		}
		
		public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage) {
			if (shooter.team == victim.team) damage *= -1;
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		}

		public override void S_onPlayerConnected(NetPlayer newPlayer)
		{
			if (newPlayer.spectator) {
				//reinvio le kill
				_sendGameMsgToPlayer(newPlayer, "kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
			}
		}

		public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim) {
			if (matchEnded) {
				return;
			}
			
			//conto le kill
			if (victim.team == NetPlayer.team_blue) {
				kills_red ++;
			} else {
				kills_blue ++;
			}
			
			//assegno i punti
			float deathPoints = 100f;
			if (shooter.team == victim.team) deathPoints *= -1;
			shooter.score = Mathf.Max(0, shooter.score + deathPoints);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			_sendGameMsgToAll("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);

			// Respawn happens before the win check, so the last victim respawns too.
			_respawnPlayer(victim, shooter);
			
			// Only one counter rises per death, so at most one branch can newly fire; in golden
			// kill time a blue victim gives red the win.
			if (kills_red >= max_kills || (goldenKillActive && victim.team == NetPlayer.team_blue)) {
				string victoryMsg = string.Format("The <color={0}>{1}</color> is victorious! {2} - {3}", COLOR_RED, config.redTeamLabel, kills_blue, kills_red);

				matchEnded = true;
				// The match ends only after a five-second delay, and matchEnded blocks further
				// counting meanwhile.
				StartCoroutine(S_victory());

				_sendSysChatMsg(victoryMsg, true,true);
				setMatchObjectiveMsg(NetPlayer.team_blue, victoryMsg, 5);
				setMatchObjectiveMsg(NetPlayer.team_red, victoryMsg, 5);
			} else if (kills_blue >= max_kills || (goldenKillActive && victim.team == NetPlayer.team_red)) {
				string victoryMsg = string.Format("The <color={0}>{1}</color> is victorious! {2} - {3}", COLOR_BLUE, config.blueTeamLabel, kills_blue, kills_red);

				matchEnded = true;
				StartCoroutine(S_victory());

				_sendSysChatMsg(victoryMsg, true,true);
				setMatchObjectiveMsg(NetPlayer.team_blue, victoryMsg, 5);
				setMatchObjectiveMsg(NetPlayer.team_red, victoryMsg, 5);
			}
		}

		/// <summary>
		/// Picks the winner by comparing the counts after the wait; equal counts end nothing and
		/// only log an error.
		/// </summary>
		IEnumerator S_victory() {
			yield return new WaitForSeconds(5);
			if (kills_red > kills_blue) {
				endMatch(false);
				_addTeamScore(false);
			} else if (kills_blue > kills_red) {
				endMatch(true);
				_addTeamScore(true);
			} else {
				Debug.LogError("WTF?");
			}
		}


		public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage) {
			if (shooter.team == victim.team) damage *= -1;
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			return true;
		}
		
		public override void S_onPlayerDisconnected(NetPlayer leaver)
		{
			if (leaver.profile != null) {
				_log("Player disconnected: "+leaver.profile.username);
			} else {
				_log("Player disconnected: no profile");
			}
		}

		public override void S_onMatchTimeout (out bool blueTeamWin, out bool isFinished)
		{
			_log("match timeout");
			// Leaders win outright; _addTeamScore is skipped if a kill win was already declared,
			// so the team score is not added twice.
			isFinished = true;

			if (kills_red > kills_blue) {
				blueTeamWin = false;
				_sendSysChatMsg(string.Format("The {0} is victorious!", config.redTeamLabel), true, true);
				if (!matchEnded) _addTeamScore(blueTeamWin);
			} else if (kills_red < kills_blue) {
				_sendSysChatMsg(string.Format("The {0} is victorious!", config.blueTeamLabel), true, true);
				blueTeamWin = true;
				if (!matchEnded) _addTeamScore(blueTeamWin);
			} else {
				//pareggio!
				_sendSysChatMsg("Extra time: golden kill time! Next kill will end the match!", true, true);
				// On a tie the match continues; blueTeamWin is set only because an out parameter
				// must be assigned.
				isFinished = false;
				blueTeamWin = true;
				goldenKillActive = true;
				_sendGameMsgToAll("goldenKill", string.Empty, string.Empty, string.Empty);
				string goldenkillobj = "Golden kill time! Next kill will end the match!";
				setMatchObjectiveMsg(NetPlayer.team_blue, goldenkillobj, 3);
				setMatchObjectiveSmallMsg(NetPlayer.team_blue, "        " + goldenkillobj, string.Empty);
				setMatchObjectiveMsg(NetPlayer.team_red, goldenkillobj, 3);
				setMatchObjectiveSmallMsg(NetPlayer.team_red, "        " + goldenkillobj, string.Empty);
			}
			// Runs in every branch, including the golden kill one.
			Server.instance.broadcastPlayerKillsDeathsLevel();
		}
		
		protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
		{
			// Base handling runs first, then the mode-specific messages.
			base.C_handleMsg(msgType, arg1, arg2, arg3);
			if (msgType == "MatchStart") {
				config.hasTimeLimit = true;
				matchEnded = false;
				goldenKillActive = false;
			} else if (msgType == "kills") {
				// The server keeps its own counts; clients parse them, and int.Parse throws on
				// text that is not a number.
				if (!Network.isServer) {
					kills_blue = int.Parse(arg1);
					kills_red = int.Parse(arg2);
				}
			} else if (msgType == "goldenKill") {
				Debug.LogWarning("Golden kill time begin");
				// Pushes the countdown far out and disables the time limit so the clock cannot
				// expire again during golden kill time.
				game.countdown.val = 100000;
				config.hasTimeLimit = false;
			}
		}

		protected override void gm_GUI()
        {
			// A depth of 100 puts the score behind GUI with lower depth, such as the GaT marker at
			// -100.
			GUI.depth = 100;
			_drawScore(kills_blue, kills_red);
        }


	}
}
