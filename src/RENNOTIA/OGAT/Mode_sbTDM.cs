/*
 * Counts kills per team on the server and, when a team reaches max_kills or the first kill of
 * golden kill time happens, starts a delayed victory coroutine. The counts go out in "kills"
 * messages that clients copy, and "MatchStart" resets the client flags. At timeout the higher
 * count wins; a tie keeps the match running in golden kill mode, where the next kill decides it.
 * matchEnded stops later deaths and the timeout from scoring a match that is already won.
 */
using System.Collections;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class Mode_sbTDM : RENNOTIA.OGAT.Mode_RP_Base
	{
		[HideInInspector]
		public int kills_blue;
		[HideInInspector]
		public int kills_red;
		/// <summary>
		/// Set once a victory is triggered; after that, deaths stop counting and a timeout no
		/// longer adds team score.
		/// </summary>
		public bool matchEnded;
		/// <summary>
		/// Kills a team needs to win; public so a scene can change the default of 20.
		/// </summary>
		public int max_kills = 20;
		/// <summary>
		/// True after a tied timeout; the next kill then ends the match whatever the totals.
		/// </summary>
		public bool goldenKillActive;

		public Mode_sbTDM()
		{
		}
		public override void LoadConfig()
		{
			this.config = new RENNOTIA.OGATMOD.GameMode.ModeConfig();
			this.config.modeType = RENNOTIA.OGATMOD.GameMode.Category.WIP;
			this.config.requirePremium = true;
			this.config.requireStandalone = true;
			this.config.requireDedicated = true;
			this.config.locked = false;
			this.config.hasKD = true;
			this.config.hasTimeLimit = true;
			this.config.hasAutoJoin = true;
			this.config.hasMaxLives = true;
			this.config.hasAutoswap = true;
			this.config.blueRedRatio = 0.5f;
			this.config.quitWhenTeamEmpty = true;
			this.config.modeName = "Sandbox Team deathmatch";
			this.config.modeNameShort = "sbTDM";
			this.config.description = "In this gamemode the Red and Blue teams have to kill more members of the other team than the other one to win.\n";
			this.config.description += "\nBlue Team Objective: Reach the target score(or the highest) within the time limit to win the game.\n";
			this.config.description += "\nRed Team Objective: Reach the target score(or the highest) within the time limit to win the game.";
			this.config.blueTeamLabel = "Blue";
			this.config.redTeamLabel = "Red";
		}

		public override void gm_onInit()
		{
			base.gm_onInit();
			// Overrides the base match length with 30 * 60 = 1800.
			this.game.match.matchLength.val = 30 * 60;
		}

		public override void S_onMatchStart()
		{
			base.S_onMatchStart();

			_sendGameMsgToAll("MatchStart", string.Empty, string.Empty, string.Empty);
			kills_blue = 0;
			kills_red = 0;

			_sendGameMsgToAll("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);

			string msg = "Kill more enemies than the other team to win the match";
			this.setMatchObjectiveMsg(0, "Team deathmatch: " + msg, 10f);
			this.setMatchObjectiveSmallMsg(0, "        " + msg, string.Empty);

			this.setMatchObjectiveMsg(1, "Team deathmatch: " + msg, 10f);
			this.setMatchObjectiveSmallMsg(1, "        " + msg, string.Empty);
		}

		public override void S_onPlayerConnected(NetPlayer newPlayer)
		{
			// Only spectators receive the match state here.
			if (newPlayer.spectator) {
				_sendGameMsgToPlayer(newPlayer, "MatchStart", string.Empty, string.Empty, string.Empty);
				_sendGameMsgToPlayer(newPlayer, "kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
			}
		}

		public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
		{
			base.S_onPlayerJoinMatch(newPlayer);

			string msg = "Kill more enemies than the other team to win the match";

			this.setMatchObjectiveSmallMsg(newPlayer, "        " + msg, string.Empty);
		}

		/// <summary>
		/// Base death handling runs before the matchEnded check, so it still happens after a
		/// victory.
		/// </summary>
		public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
		{
			base.S_onPlayerDeath(shooter, victim);
            if (matchEnded)
            {
                return;
            }

			// Any victim not on blue counts as a blue kill, and team kills credit the other team;
			// for example, a blue player killing a blue teammate adds to kills_red.
			if (victim.team == (int)Team.TEAM.BLUE) {
				kills_red++;
			}
			else {
				kills_blue++;
			}

			_sendGameMsgToAll("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);

			// Red is checked first; during golden kill, a blue victim ends the match for red. For
			// example, after a 12-12 tie a red death makes it 13-12 for blue.
			if (kills_red >= max_kills || (goldenKillActive && victim.team == (int)Team.TEAM.BLUE)) {
				matchEnded = true;
				StartCoroutine(S_victory());
				_sendSysChatMsg(string.Format("The {0} team is victorious!", this.config.redTeamLabel), true, true);
			}
			else if (kills_blue >= max_kills || (goldenKillActive && victim.team == (int)Team.TEAM.RED)) {
				matchEnded = true;
				StartCoroutine(S_victory());
				_sendSysChatMsg(string.Format("The {0} team is victorious!", this.config.blueTeamLabel), true, true);
			}
		}

		protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
		{
			base.C_handleMsg(msgType, arg1, arg2, arg3);

			if (msgType == "MatchStart") {
				this.config.hasTimeLimit = true;
				matchEnded = false;
                goldenKillActive = false;
			}
			else if (msgType == "kills") {
				// The server already holds the real counts, so only clients overwrite theirs.
				if (!Network.isServer) {
					kills_blue = int.Parse(arg1);
					kills_red = int.Parse(arg2);
				}
			}
            else if (msgType == "goldenKill")
            {
                Debug.LogWarning("Golden kill time begin");
                // Pushes the countdown far out and turns off the time limit, so golden kill has no
                // clock.
                this.game.countdown.val = 100000;
                config.hasTimeLimit = false;
            }
		}

		protected override void gm_GUI()
		{
			base.gm_GUI();

			this._drawScore(kills_blue, kills_red);
		}

		private IEnumerator S_victory()
		{
			yield return new WaitForSeconds(5f);
			Debug.Log("S_victory");

			if (kills_red > kills_blue) {
				this.endMatch(false);
				this._addTeamScore(false);
			}
			else if (kills_blue > kills_red) {
				this.endMatch(true);
				this._addTeamScore(true);
			}
			else {
				Debug.LogError("WTF?");
			}
		}

		/// <summary>
		/// The leader wins at timeout; team score is added only when matchEnded is false, because
		/// S_victory adds it too.
		/// </summary>
		public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
		{
			_log("match timeout");
			isFinished = true;

			if (kills_red > kills_blue) {
				blueTeamWin = false;
				_sendSysChatMsg(string.Format("The {0} team is victorious!", this.config.redTeamLabel), true, true);
				if (!matchEnded) {
					_addTeamScore(blueTeamWin);
				}
			}
			else if (kills_red < kills_blue) {
				_sendSysChatMsg(string.Format("The {0} team is victorious!", this.config.blueTeamLabel), true, true);
				blueTeamWin = true;
				if (!matchEnded) {
					_addTeamScore(blueTeamWin);
				}
			}
			else {
				_sendSysChatMsg("Extra time: golden kill time! Next kill will end the match!", true, true);
				// A tie leaves the match unfinished; blueTeamWin is assigned only because an out
				// parameter must be set on every path.
				isFinished = false;
                blueTeamWin = true;
                goldenKillActive = true;
				_sendGameMsgToAll("goldenKill", string.Empty, string.Empty, string.Empty);

				string msg = "Golden kill time! Next kill will end the match!";
				this.setMatchObjectiveMsg(0, msg, 3f);
				this.setMatchObjectiveSmallMsg(0, "        " + msg, string.Empty);

				this.setMatchObjectiveMsg(1, msg, 3f);
				this.setMatchObjectiveSmallMsg(1, "        " + msg, string.Empty);
			}

            Server.instance.broadcastPlayerKillsDeathsLevel();
		}
	}
}
