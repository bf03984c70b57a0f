/*
 * Runs a team deathmatch in which each death adds a kill to the team opposite the victim, and the
 * first team to reach max_kills wins. The server methods update kill counts and player scores and
 * broadcast them as game messages such as "kills", "_playerScore" and "goldenKill". C_handleMsg
 * applies those messages on each client. A tie at timeout starts golden-kill extra time, where the
 * next death ends the match. matchEnded stops further kills from counting once a win is declared,
 * and the S_victory coroutine closes the match five seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIA.OGAT
{
	public class Mode_TDM : RENNOTIA.OGATMOD.GameMode
	{
		//======================================================
		//Server data:
		[Header ("___Custom___")]
		public int 		kills_blue;
		/// <summary>
		/// The server holds both kill counts, and clients copy them from the "kills" message.
		/// </summary>
		public int 		kills_red;
		/// <summary>
		/// A team wins as soon as its kill count reaches this value, so the default of 1 ends the
		/// match on the first kill.
		/// </summary>
		public int 		max_kills=1;
		/// <summary>
		/// Set on the server when a victory is declared. It is cleared, together with
		/// goldenKillActive, only when a "MatchStart" message is handled.
		/// </summary>
		public bool 	matchEnded;
		public bool 	goldenKillActive;
		
		//======================================================
		public Mode_TDM ()
		{
		}
		//----------------------------------
		public override void LoadConfig ()
	    {
	        config = new ModeConfig();
	        config.modeType 			 = Category.COMPETITIVE;
	        config.requirePremium		 = true;
	        config.requireStandalone	 = false;
	        config.requireDedicated 	 = false;
	        config.locked 				 = false;
	        config.hasKD 				 = true;
	        config.hasTimeLimit 		 = true;
	        config.hasAutoJoin 			 = true;
	        config.hasMaxLives 			 = true;
			config.hasAutoswap 			 = true;
			config.blueRedRatio 		 = 0.5f;
			config.quitWhenTeamEmpty	 =true;
	        //Text (you can use \n for '\newline')
	        config.modeName 			 = "Team deathmatch"; 
	        config.modeNameShort 		 = "TDM";
			config.blueTeamLabel		 = "Blue";
			config.redTeamLabel			 = "Red";
			config.description 			 ="In this gamemode the Red and Blue teams have to kill more members of the other team than the other one to win."; 
			config.description 			+="\n";
			config.description 			+="\nBlue Team Objective: Reach the target score(or the highest) within the time limit to win the game.";
			config.description 			+="\n";
			config.description 			+="\nRed Team Objective: Reach the target score(or the highest) within the time limit to win the game.";
		}

	    public override void gm_onInit () {
			Match match			= game.match;
			match.respawnTime_blue.val	= 6.0f;
			match.respawnTime_red.val	= 6.0f;
			match.spawnKillProtectionTime_blue.val = 3.0f;
			// Red gets two more seconds of spawn protection than blue.
			match.spawnKillProtectionTime_red.val = 5.0f;
			// The match lasts 300 seconds, after which S_onMatchTimeout decides the winner or
			// starts golden-kill time.
			match.matchLength.val		= 300.0f;
	    }
		//======================================
		//Server side
		public override void S_onMatchStart ()
		{
			_log("Match start!");
			_sendGameMsgToAll ("MatchStart", string.Empty, string.Empty, string.Empty);
			
			kills_blue=0;
			kills_red=0;
			string info = string.Format("Reach {0} kills to win the match",max_kills);
			setMatchObjectiveMsg(0,"Team deathmatch: "+info, 10);
			setMatchObjectiveSmallMsg(0,"        "+info,"");
			setMatchObjectiveMsg(1,"Team deathmatch: "+info, 10);
			setMatchObjectiveSmallMsg(1,"        "+info,"");
			
			// Player scores are cleared before the zeroed kill counts are broadcast, so clients
			// start the match from an empty scoreboard.
			_cleanPlayerScore();
			_sendGameMsgToAll ("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
		}
		public override void S_onPlayerJoinMatch (NetPlayer newPlayer)
		{
			string info = string.Format("Reach {0} kills to win the match",max_kills);
			// Only the small objective messages are refreshed for a joining player. The large
			// 10-second banner is not shown again.
			setMatchObjectiveSmallMsg(0,"        "+info,"");
			setMatchObjectiveSmallMsg(1,"        "+info,"");
		}

		public override void S_onShotEnv (NetPlayer shooter)
		{
		}
		
		public override void S_onShotPlayer (NetPlayer shooter, NetPlayer victim, float damage)
		{
			// Damage to a teammate counts against the shooter. For example, with a score of 30, 50
			// friendly damage gives max(0, -20) = 0.
			if (shooter.team == victim.team)
			{
				damage *= -1;
			}
			
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll ("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		}

		public override void S_onPlayerConnected (NetPlayer newPlayer)
		{
			// Spectators who connect mid-match receive the start message and the current kill
			// counts so their display catches up.
			if (newPlayer.spectator){
				_sendGameMsgToPlayer(newPlayer,"MatchStart",string.Empty, string.Empty, string.Empty);
				_sendGameMsgToPlayer (newPlayer, "kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
			}
		}

		public override void S_onPlayerDeath (NetPlayer shooter, NetPlayer victim)
		{
			// Ignores deaths after a win has been declared, so the counts frozen for S_victory
			// stay the same.
			if (matchEnded) return;
			
			//Add kills
			if (victim.team == 0)
				kills_red++;
			else
				kills_blue++;
			
			//Increase score
			float scoreInc=100;
			// Kills are credited by the victim's team, so killing a teammate still adds a kill to
			// the other team. It also costs the shooter 100 score, clamped at 0.
			if (shooter.team == victim.team){
				scoreInc *= -1;
			}
			shooter.score = Mathf.Max(0, shooter.score + scoreInc);
			_sendGameMsgToAll ("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			
			//Show kills_blue / kills-red
			_sendGameMsgToAll ("kills", kills_blue.ToString(), kills_red.ToString(), string.Empty);
			
			//Respawn
			_respawnPlayer(victim,shooter);
			
			//MATCH VICTORY CHECK
			if (kills_red >= max_kills || (goldenKillActive && victim.team==0))//red
			{
				matchEnded=true;
				StartCoroutine (S_victory ());
				_sendSysChatMsg(string.Format("The {0} is victorious!",config.redTeamLabel),true,true);
			}
			else if (kills_blue >= max_kills || (goldenKillActive && victim.team==1))//blue
			{
				matchEnded=true;
				StartCoroutine (S_victory ());
				_sendSysChatMsg(string.Format("The {0} is victorious!",config.blueTeamLabel),true,true);
			}
		}

		IEnumerator S_victory ()
		{
			// The five-second delay comes before the winner is read from the final kill counts.
			yield return new WaitForSeconds(5);
			Debug.Log ("S_victory");
			if (kills_red > kills_blue){
				endMatch(false);
				_addTeamScore(false);
			}
			else if (kills_blue > kills_red){
				endMatch(true);
				_addTeamScore(true);
			}
			else{
				// Reached only if the counts are equal after the delay.
				Debug.LogError ("WTF?");
			}
		}
		
		public override void S_onStabEnv (NetPlayer shooter)
		{
			//Do nothing
		}

		public override bool S_onStabPlayer (NetPlayer shooter, NetPlayer victim, float damage)
		{
			if (shooter.team == victim.team)
			{
				damage *= -1;
			}
			
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll ("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			// Returning true reports that the stab was handled, after applying the same
			// friendly-fire score rule as shots.
			return true;
		}

		public override void S_onPlayerDisconnected (NetPlayer leaver)
		{
			if (leaver.profile != null) _log("Player disconnected: "+leaver.profile.username);
			else _log("Player disconnected: no profile");
		}

		public override void S_onMatchTimeout (out bool blueTeamWin, out bool isFinished)
		{
			_log("match timeout");
			isFinished=true;
			if (kills_red > kills_blue){
				blueTeamWin = false;
				_sendSysChatMsg(string.Format("The {0} team is victorious!",config.redTeamLabel),true,true);
				// When a kill victory has already set matchEnded, S_victory adds the team score,
				// so it is skipped here to avoid adding it twice.
				if (!matchEnded){
					_addTeamScore(blueTeamWin);
				}
			}
			else if (kills_red < kills_blue){
				_sendSysChatMsg(string.Format("The {0} team is victorious!",config.blueTeamLabel),true,true);
				blueTeamWin = true;
				if (!matchEnded){
					_addTeamScore(blueTeamWin);
				}
			}
			else {
				//Golden kill Extra time
				_sendSysChatMsg("Extra time: golden kill time! Next kill will end the match!",true,true);
				// An out parameter must be assigned on every path. With isFinished false, the
				// match continues into extra time.
				isFinished=false;
				blueTeamWin = true;
				goldenKillActive=true;
				
				_sendGameMsgToAll ("goldenKill", string.Empty, string.Empty, string.Empty);
				string info = "Golden kill time! Next kill will end the match!";
				setMatchObjectiveMsg(0,info, 3);
				setMatchObjectiveSmallMsg(0,"        "+info,"");
				setMatchObjectiveMsg(1,info, 3);
				setMatchObjectiveSmallMsg(1,"        "+info,"");
			}
			RENNOTIA.OGAT.Server.instance.broadcastPlayerKillsDeathsLevel();
		}
		//=======================================================
		//Client side
		protected override void C_handleMsg (string msgType, string arg1, string arg2, string arg3)
		{
			base.C_handleMsg(msgType, arg1,arg2, arg3);
			if (msgType == "MatchStart"){
				config.hasTimeLimit = true;
				matchEnded				= false;
				goldenKillActive		= false;
			} else if (msgType == "kills"){
				// The host already holds the counts it sent, so only remote clients parse them.
				// int.Parse throws if an argument is not numeric.
				if (!Network.isServer)
				{
					kills_blue	= int.Parse(arg1);
					kills_red	= int.Parse(arg2);
				}
			} else if (msgType == "goldenKill"){
				Debug.LogWarning("Golden kill time begin");
				// A very large countdown combined with hasTimeLimit = false keeps golden-kill time
				// from timing out on the client.
				game.countdown.val = 100000;
				config.hasTimeLimit = false;
			}
		}
		
		
		//==============================================
		protected override void gm_GUI() {
			_drawScore(kills_blue,kills_red);	
		}
	}
}
