/*
 * Runs a VIP-escort game mode in which the server picks one blue player at random as the VIP, who
 * must reach an exit point while red tries to kill them. Server hooks choose the VIP, score hits
 * and kills, and turn VIP death, disconnection or escape into broadcast game messages. Every peer,
 * the server included, handles those messages in C_handleMsg, and only the server then waits five
 * seconds and ends the match in a coroutine. The shared vip field is set on the server when chosen
 * and on each client by "setVIP"; class selection and the on-screen arrows both read it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIA.OGAT
{
	public class Mode_VIP : RENNOTIA.OGATMOD.GameMode
	{
		//======================================================
		//Server data:
		[Header ("___Custom___")]
		public NetPlayer 	vip;
		/// <summary>
		/// Drawn at the screen edge toward an off-screen exit point or VIP; its width and height
		/// set the arrow's size.
		/// </summary>
		public Texture2D	texArrow;
		/// <summary>
		/// C_setVIP makes this class usable for the VIP and hidden for everyone else.
		/// </summary>
		public PlayerClass 	vip_class;
		/// <summary>
		/// Filled on each peer when "MatchStart" arrives, by scanning the scene for VIPExitPoint
		/// objects; _drawExitArrow walks it.
		/// </summary>
		VIPExitPoint[] exitPoints;
		
		//======================================================
		public Mode_VIP ()
		{
		}
		//----------------------------------
		public override void LoadConfig ()
	    {
	        config = new ModeConfig();
	        config.modeType 		= Category.COMPETITIVE;
	        config.requirePremium	= true;
	        config.requireStandalone= false;
	        config.requireDedicated = false;
	        config.locked 			= false;
	        config.hasKD 		    = true;
	        config.hasTimeLimit 	= true;
	        config.hasAutoJoin 		= true;
	        config.hasMaxLives 		= true;
			config.hasAutoswap 		= true;
			config.blueRedRatio 		 = 0.5f;
			config.quitWhenTeamEmpty	 =true;
	        //Text (can you use \n for '\newline')
	        config.modeName 		= "V.I.P. escort";
	        config.modeNameShort 	= "VIP";
			config.description		 ="In this mode, there are two teams (Guards and Killers). A VIP will spawn on the guards' side (assigned randomly).";
			config.description		+="\n\nThe objective of this game for guards is to help the VIP reach the escape point if you are a guard. However, if you are a killer, your objective is to kill the VIP and prevent him from reaching the escape point. ";
			config.description		+="\n\nThere is a time limit of 5 minutes which means that if the VIP did not die and did not reach the escape point within that time, killers win. As soon as the VIP dies or reaches the escape point, the game is automatically over. ";
			config.description		+="\n\nAs a guard, you have the task to clear the way so that the VIP can safely reach the escape point. Make use of all your weapons such as grenades and flares and make sure to reload often. As a killer, you do not need to kill all the guards. Your task is to kill the VIP. Only kill guards if necessary. It is a good idea to hide around the escape point however it is also predictable. Be smart.";
			config.blueTeamLabel		 = "Guards";
			config.redTeamLabel			 = "Killers";
	    }
		
		
	    public override void gm_onInit () {
			Match match				= game.match;
			// Blue waits longer to respawn (13 s against 10 s) but gets shorter spawn protection
			// (3 s against 5 s).
			match.respawnTime_blue.val	= 13.0f;
			match.respawnTime_red.val	= 10.0f;
			match.spawnKillProtectionTime_blue.val = 3.0f;
			match.spawnKillProtectionTime_red.val = 5.0f;
			// 300 seconds is the five-minute limit given in the description; when it runs out,
			// S_onMatchTimeout gives the round to red.
			match.matchLength.val		= 300.0f;
	    }

		public override void gm_onDestroy ()
		{
			base.gm_onDestroy();
			//Clean hidden classes
			ClassSelection classSelection = game.state_inGame.classSelection;
			// Clears the usable-class setting that C_setVIP may have set to vip_class.
			classSelection.setUsableClass(null);
		}
		//======================================
		//Server side
		public override void S_onMatchStart ()
		{
			_log("Match start!");
			_cleanPlayerScore();
			// Cleared before choosing, so a VIP from an earlier match is never carried over.
			vip = null;
			List<NetPlayer> players = _getBluePlayers();
			if (players.Count>0){
				// Random.Range with int arguments excludes the upper bound, so with 3 blue players
				// the index is 0, 1 or 2.
				vip = players[Random.Range(0,players.Count)];
				_log ("Scelgo il vip: "+vip.profile.username);
				_sendGameMsgToAll ("setVIP", vip.profile.uid, string.Empty, string.Empty);
			}else{
				Debug.LogWarning("No VIP");
				// An empty uid is still broadcast, so every client runs C_setVIP and re-evaluates
				// its VIP state.
				_sendGameMsgToAll ("setVIP",string.Empty, string.Empty, string.Empty);
			}
			// Must follow the VIP choice, because setMatchStartMessages adds the VIP's own message
			// only when vip is non-null.
			setMatchStartMessages();
			// Sent after "setVIP", so clients that receive the messages in order already know the
			// VIP when they set the isVIP property on MatchStart.
			_sendGameMsgToAll ("MatchStart", string.Empty, string.Empty, string.Empty);
		}
		
		void setMatchStartMessages ()
		{
			//Blue
			string info = "Help the V.I.P. to reach the extraction point alive";
			setMatchObjectiveMsg(0,info, 10);
			setMatchObjectiveSmallMsg(0,info,"");
			//VIP
			if (vip!=null){
				info = "You're the V.I.P.\nReach the extraction point alive!";
				setMatchObjectiveMsg(vip,info, 10);
				setMatchObjectiveSmallMsg(vip,info,"");
			}
			//Red
			info = "Kill the V.I.P. before it reach the extraction point";
			setMatchObjectiveMsg(1,info, 10);
			setMatchObjectiveSmallMsg(1,info,"");
		}
		
		public override void S_onPlayerJoinMatch (NetPlayer newPlayer)
		{
			_log("player join match");
			// The late joiner's client needs MatchStart to find exit points and set the isVIP
			// properties.
			_sendGameMsgToPlayer(newPlayer,"MatchStart",string.Empty, string.Empty, string.Empty);
			
			// A blue joiner becomes VIP only if none was chosen at match start, for example
			// because blue was empty then; after that, joiners never replace the VIP.
			if (vip==null && newPlayer.team==0){
				vip=newPlayer;
				_sendGameMsgToAll ("setVIP",vip.profile.uid, string.Empty, string.Empty);
				string vipInfo="You're the V.I.P.\nReach the extraction point alive!";
				setMatchObjectiveMsg(vip,vipInfo, 10);
				setMatchObjectiveSmallMsg(vip,vipInfo,"");
			}
			// The small objective messages for both teams are sent again on every join.
			string info = "Help the V.I.P. to reach the extraction point alive";
			setMatchObjectiveSmallMsg(0,info,"");
			info = "Kill the V.I.P. before it reach the extraction point";
			setMatchObjectiveSmallMsg(1,info,"");
		}
		
		public override void S_onPlayerConnected (NetPlayer newPlayer)
		{
			// Only spectators learn the VIP here; players get it from the start broadcast or on
			// joining the match.
			if (newPlayer.spectator){
				if (vip!=null){
					_sendGameMsgToPlayer (newPlayer,"setVIP",vip.profile.uid, string.Empty, string.Empty);
				}else{
					_sendGameMsgToPlayer (newPlayer,"setVIP",string.Empty, string.Empty, string.Empty);
				}
			}
		}
		
		public override void S_onShotPlayer (NetPlayer shooter, NetPlayer victim, float damage)
		{
			// Damage dealt is added to the score, and Mathf.Max keeps it from dropping below 0.
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll ("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		}

		public override void S_onPlayerDeath (NetPlayer shooter, NetPlayer victim)
		{
			// Carries killer and victim uids; the match is ended later, when the server handles
			// "vipKilled" in C_handleMsg.
			if (victim == vip){
				//victim is the vip
				_sendGameMsgToAll ("vipKilled",shooter.profile.uid,victim.profile.uid, string.Empty);
			}
			//Increase score
			float scoreInc=100;
			// Same-team kills, self-kills included, cost 100: a shooter at 50 goes to -50 and is
			// clamped to 0.
			if (shooter.team == victim.team){
				scoreInc *= -1;
			}
			shooter.score = Mathf.Max(0, shooter.score + scoreInc);
			_sendGameMsgToAll ("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			// The victim respawns even when it is the VIP, since the match ends only after the
			// five-second delay.
			_respawnPlayer(victim,shooter);
		}
		
		public override bool S_onStabPlayer (NetPlayer shooter, NetPlayer victim, float damage)
		{
			// Stab damage scores exactly like shot damage.
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll ("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			return true;
		}

		public override void S_onPlayerDisconnected (NetPlayer leaver)
		{
			if (leaver.profile != null) _log("Player disconnected: "+leaver.profile.username);
			else _log("Player disconnected: no profile");
			
			// A VIP leaving outside the in-game state does not end the match.
			if (leaver == vip && game.currentState== game.state_inGame){
				_sendGameMsgToAll ("vipDisconnected",string.Empty, string.Empty, string.Empty);
			}
		}
		
		public override void S_onMatchTimeout (out bool blueTeamWin, out bool isFinished)
		{
			_log("match timeout");
			blueTeamWin = false;
			isFinished=true;
			// Timeout always counts as a red win and finishes the match.
			game.match.nWin_red.val++;
			Server.instance.broadcastPlayerKillsDeathsLevel();
			_sendSysChatMsg("The V.I.P. failed to escape!",true,true);
		}

		public override void S_handleMsg (NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
		{
			// The server relays an escape report to every peer; other message types are ignored
			// here.
			if (msgType=="vipEscaped")
			{
				_sendGameMsgToAll ("vipEscaped", string.Empty,string.Empty, string.Empty);
			}
		}
		
		//================================================
		void C_setVIP (string arg1)//Client callback
		{
			vip = NetPlayer.findNetPlayerByUID(arg1);
			// Flags exactly the player matching vip with isVIP 1 and everyone else with 0.
			foreach(NetPlayer player in NetPlayer.players)
				player.setProperty("isVIP",(player==vip)?1:0);

			ClassSelection classSelection = game.state_inGame.classSelection;
			// The VIP may use only vip_class; everyone else has vip_class hidden and no
			// usable-class limit.
			if (NetPlayer.myNetPlayer==vip){
				classSelection.setUsableClass(vip_class);
				classSelection.setHiddenClass(null);
			}
			else {
				classSelection.setUsableClass(null);
				classSelection.setHiddenClass(vip_class);
			}
		}
		//=======================================================
		//Client side
		protected override void C_handleMsg (string msgType, string arg1, string arg2, string arg3)
		{
			if (msgType == "MatchStart"){
				// Turned back on at every match start, because "vipKilled" and "vipDisconnected"
				// turn it off.
				config.hasTimeLimit = true;
				exitPoints = FindObjectsOfType(typeof(VIPExitPoint)) as VIPExitPoint[];
				
				foreach(NetPlayer player in NetPlayer.players)
					player.setProperty("isVIP",(player==vip)?1:0);
				
			}else if (msgType == "setVIP"){
				C_setVIP(arg1);
				
			}else if (msgType == "vipKilled"){
				// The time limit stays off on this peer for the rest of the match.
				config.hasTimeLimit = false;
				setMatchObjectiveMsg(0,"The V.I.P. is dead!",5.0f);
				setMatchObjectiveMsg(1,"The V.I.P. is dead!",5.0f);
				//Server ends the game
				if (Network.isServer)
				{
					// Only the server announces the kill and starts the end coroutine, so the
					// match is ended once.
					NetPlayer killer 	= NetPlayer.findNetPlayerByUID(arg1);
					NetPlayer victim	= NetPlayer.findNetPlayerByUID(arg2);
					_sendSysChatMsg(string.Format("{0} killed the V.I.P. {1}",killer.profile.username,victim.profile.username),true,true);
					StartCoroutine(S_onVIPDeath());
				}
				
			}else if (msgType == "vipDisconnected"){
				config.hasTimeLimit = false;
				_log("Il vip si e' disconnesso. I killer vincono il match");
				if (Network.isServer)
				{
					// Unlike "vipKilled", these objective messages are set only on the server.
					setMatchObjectiveMsg(0,"The V.I.P. disconnected",5.0f);
					setMatchObjectiveMsg(1,"The V.I.P. disconnected",5.0f);
					_sendSysChatMsg("V.I.P. player disconnected",true,true);
					StartCoroutine(S_onVIPDeath());
				}
				
			}else if (msgType == "vipEscaped"){
				_log("Il VIP e' scappato");
				setMatchObjectiveMsg(0,"The V.I.P. escaped!",5.0f);
				setMatchObjectiveMsg(1,"The V.I.P. escaped!",5.0f);
				if (Network.isServer)
				{
					_sendSysChatMsg("The V.I.P. escaped!",true,true);
					// Escape ends the match as a blue win.
					StartCoroutine(S_onVIPEscaped());
				}
			}else{
				Debug.LogError("[VIP] Unknown msgtype: "+msgType);
			}
		}

		//====================================
		IEnumerator S_onVIPDeath ()
		{
			// The five-second pause leaves the end messages on screen; then red scores and
			// endMatch(false) closes the match.
			yield return new WaitForSeconds(5);
			_addTeamScore(false);
			endMatch(false);
		}
		IEnumerator S_onVIPEscaped ()
		{
			// Same delay as S_onVIPDeath, but blue scores and the result is passed as true.
			yield return new WaitForSeconds(5);
			_addTeamScore(true);
			endMatch(true);
		}
		
		//==============================================
		protected override void gm_GUI() {
			// In Unity's immediate-mode GUI a lower depth is drawn on top, so the arrows cover
			// other GUI.
			GUI.depth = -100;
			// The VIP sees arrows to the exits, other blue players see an arrow to the VIP, and
			// red sees none.
			if (NetPlayer.myNetPlayer==vip)
			{
				_drawExitArrow();	
			}
			else if(NetPlayer.myNetPlayer!=null && NetPlayer.myNetPlayer.team==0){//blue player
				_drawVIPArrow();
			}
		}
		
		//----------------------------------
		void _drawExitArrow()
		{
			// No arrows outside the in-game state or while class selection is open.
			if(game.currentState!=game.state_inGame) return;
			if (game.state_inGame.classSelection.enabled) return;
			
			for(int i=0;i<exitPoints.Length;i++){
				Vector3 pos = exitPoints[i].transform.position;
				// The height is set to 0 before projecting, so the target's ground position is
				// used.
				pos.y=0;
				Vector3  npos = Camera.main.WorldToScreenPoint(pos);
				Rect guiPos = new Rect(0,0,0,0);
				guiPos.x = npos.x;
				// Screen coordinates start at the bottom-left and GUI coordinates at the top-left,
				// so y is flipped.
				guiPos.y = Screen.height-npos.y;
				// An arrow is drawn only when the target projects outside the screen.
				if (guiPos.x< 0 || 
					guiPos.x > Screen.width ||
					guiPos.y < 0 || 
					guiPos.y > Screen.height)
				{
					//Out of screen
					guiPos.x-= texArrow.width /2;
					guiPos.y-= texArrow.width /2;
					guiPos.width	= texArrow.width;
					guiPos.height 	= texArrow.height;
					// Angle in degrees from the screen centre to the target: a target level with
					// the centre on the right gives 0, one straight below gives 90.
					float rotation = Mathf.Atan2(guiPos.center.y - Screen.height /2, guiPos.center.x - Screen.width /2) * (180/Mathf.PI);
					
					// Pins the arrow inside the screen with a 5-pixel margin, 25 pixels at the
					// top.
					guiPos.x = Mathf.Clamp(guiPos.x, 5, Screen.width  -5 - guiPos.width);
					guiPos.y = Mathf.Clamp(guiPos.y, 25, Screen.height -5 - guiPos.height);
					//rotate matrix
					Matrix4x4 matOld = GUI.matrix;
					
					// Rotates the GUI around the arrow's own centre; GUI.matrix is restored right
					// after drawing so later GUI is drawn unrotated.
					GUIUtility.RotateAroundPivot(rotation, guiPos.center);
					
					GUI.DrawTexture(guiPos, texArrow);
					
					GUI.matrix = matOld;
				}
			}
		}
		//----------------------------------
		void _drawVIPArrow()
		{
			if(game.currentState!=game.state_inGame) return;
			if (game.state_inGame.classSelection.enabled) return;
			if (vip==null) return;
			
			// Same projection and edge placement as _drawExitArrow, for the single target at the
			// VIP actor's position.
			Vector3 pos = vip.actor.transform.position;
			pos.y=0;
			Vector3  npos = Camera.main.WorldToScreenPoint(pos);
			Rect guiPos = new Rect(0,0,0,0);
			guiPos.x = npos.x;
			guiPos.y = Screen.height-npos.y;
			if (guiPos.x< 0 || 
				guiPos.x > Screen.width ||
				guiPos.y < 0 || 
				guiPos.y > Screen.height)
			{
				//Out of screen
				guiPos.x-= texArrow.width /2;
				guiPos.y-= texArrow.width /2;
				guiPos.width	= texArrow.width;
				guiPos.height 	= texArrow.height;
				float rotation = Mathf.Atan2(guiPos.center.y - Screen.height /2, guiPos.center.x - Screen.width /2) * (180/Mathf.PI);
				
				guiPos.x = Mathf.Clamp(guiPos.x, 5, Screen.width  -5 - guiPos.width);
				guiPos.y = Mathf.Clamp(guiPos.y, 25, Screen.height -5 - guiPos.height);
				//rotate matrix
				Matrix4x4 matOld = GUI.matrix;
				
				GUIUtility.RotateAroundPivot(rotation, guiPos.center);
				
				GUI.DrawTexture(guiPos, texArrow);
				
				GUI.matrix = matOld;
			}
		}
	}
}
