/*
 * Defines a locked training mode with no kill tracking, time limit, auto-join or lives limit.
 * LoadConfig disables those features and gm_onInit sets respawn and spawn-protection times. No
 * server hooks are overridden. Every client message is logged as an error, and the GUI only shows
 * the local player's team, spectator state and respawn counts.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	//DEPRECATED - WIP 
	public class Mode_Training : RENNOTIA.OGATMOD.GameMode
	{
		//------------------------------------------------------
		public Mode_Training ()
		{
		}
		//----------------------------------
		public override void LoadConfig ()
	    {
	        config = new ModeConfig();
	        config.modeType 			 = Category.WIP;
	        config.requirePremium		 = false;
	        config.requireStandalone	 = false;
	        config.requireDedicated 	 = false;
	        // The locked flag, together with the WIP category, marks this mode as not ready for
	        // normal selection.
	        config.locked 				 = true;
	        config.hasKD 				 = false;
	        config.hasTimeLimit 		 = false;
	        config.hasAutoJoin 			 = false;
			config.hasMaxLives 				 = false;
			config.hasAutoswap 				 = false;
			config.blueRedRatio 		 = 0.5f;
			config.quitWhenTeamEmpty	 =true;
	        //Text (you can use \n for '\newline')
	        config.modeName 			 = "Training"; 
	        config.modeNameShort 		 = "TR";
			config.blueTeamLabel		 = "Blue";
			config.redTeamLabel			 = "Red";
	    }

	    public override void gm_onInit () {
			Match match			= game.match;
			match.respawnTime_blue.val	= 5.0f;
			match.respawnTime_red.val	= 5.0f;
			match.spawnKillProtectionTime_blue.val = 3.0f;
			match.spawnKillProtectionTime_red.val = 5.0f;
			
			match.matchLength.val		= 300.0f;//game lenght in seconds
	    }
		
		//=======================================================
		//Client side
		protected override void C_handleMsg (string msgType, string arg1, string arg2, string arg3)
		{
			// Unlike Mode_TDM, this does not call the base handler, so no message, including
			// "MatchStart", is acted on here.
			Debug.LogError("[TR] Unhandled msg: "+msgType);
		}
		
		
		//==============================================
		protected override void gm_GUI() {
			NetPlayer player = NetPlayer.myNetPlayer;
			// Nothing is drawn until a local NetPlayer exists, because every label below reads
			// from it.
			if (player==null) return;
			GUILayout.BeginVertical("box");
			GUILayout.Label("Max respawns: "+game.match.maxRespawns.val,"Mini label");
			GUILayout.Label("Team: "+player.team,"Mini label");
			GUILayout.Label("Is spectator: "+player.spectator ,"Mini label");
			GUILayout.Label("Num respawns: "+player.nRespawns.val ,"Mini label");
			GUILayout.EndVertical();
		}
	}
}
