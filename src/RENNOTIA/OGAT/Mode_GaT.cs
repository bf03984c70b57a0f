/*
 * Runs a guards-versus-thieves match: at match start the server picks one random thief objective
 * and tells only the red team its name, then tracks which red player carries it. Server handlers
 * score shots, stabs and kills, and reset a dead or departing thief's stolen objects. They also
 * act on the client messages "stolenObj" and "thiefEscape". Red wins only when a player escapes
 * holding the objective, and a timeout gives the win to the guards. Each server decision goes out
 * as a game message that C_handleMsg applies on clients, keeping objectiveCarrier, thiefObjective
 * and each player's stolenObjects in step.
 */
using System;
using System.Collections.Generic;
using RENNOTIA;
using RENNOTIA.OGATMOD;
using UnityEngine;
namespace RENNOTIA.OGAT
{
	public class Mode_GaT : GameMode
	{
		[Header("___Custom___")]
		public NetPlayer				objectiveCarrier;
		public Texture2D				texArrow;
		public Texture2D				texCircular;

		/// <summary>
		/// Declared target: on the server it is picked in S_onMatchStart, on clients it is resolved
		/// by name in C_setThiefTarget. SerializeField lets Unity serialize it although it is
		/// private.
		/// </summary>
		[SerializeField]
		InteractiveObjectTarget			thiefObjective;

		/// <summary>
		/// Accumulated rotation in degrees for the circular marker; it grows by 15 per second of
		/// drawn frames and is never wrapped.
		/// </summary>
		float							circleAngle;

		public Mode_GaT()
		{
			
		}

		public override void LoadConfig()
		{
			config = new ModeConfig();
			
			config.modeType = Category.COMPETITIVE;
			config.requirePremium = false;
			config.requireStandalone = false;
			config.requireDedicated = false;
			config.locked = false;

			config.hasKD = true;
			config.hasTimeLimit = true;
			config.hasAutoJoin = true;
			config.hasMaxLives = false;
			config.hasAutoswap = true;
			config.blueRedRatio = 0.5f;
			config.quitWhenTeamEmpty = true;

			config.modeName = "Guards and Thieves";
			config.modeNameShort = "GaT";
			config.description = "In the \"Guard and Thieves\" mode the two teams will compete in the roles of cops and robbers, in a competitive challenge.\n";
            config.description += "\nGuards need to protect the map from Thieves. If you keep the precious object safe for 5 minutes you win the game.\n";
            config.description += "* Guards don't know the true Thieves' target\n";
            config.description += "\nThieves need to steal the declared object (see the top left portion of your screen). Once you grab the right object you have to return alive to one of your exit points to win the game.";

			config.matchDurationStr = "Match duration: 5 minutes";

			config.blueTeamLabel = "Guards";
			config.redTeamLabel = "Thieves";
		}

		public override void gm_onInit()
		{
			Match match = game.match;
			// All times are in seconds; 300 s is the five minutes promised in the description, and
			// thieves get 5 s of spawn protection against the guards' 3 s.
			match.respawnTime_blue.val = 10f;
			match.respawnTime_red.val = 10f;
			match.spawnKillProtectionTime_blue.val = 3f;
			match.spawnKillProtectionTime_red.val = 5f;
			match.matchLength.val = 300f;
			match.maxRespawns.val = 0;
		}

		/// <summary>
		/// Targets are identified by param1, not by GameObject name; this yields an empty string
		/// until an objective is known, e.g. on a client before "setThiefTarget" arrives.
		/// </summary>
		string thiefObjectiveName {
			get {
				return thiefObjective != null ? thiefObjective.param1 : string.Empty;
			}
		}


		public override void S_onMatchStart() {
			_log("Match start!");

			_cleanPlayerScore();

			//decido l'obiettivo per i ladri
			List<InteractiveObjectTarget> objTargets = _getThiefTargets();
			objectiveCarrier = null;
			// Range with ints excludes the upper bound, so the index runs from 0 to Count-1; this
			// needs at least one target, since with none index 0 is out of range.
			thiefObjective = objTargets[UnityEngine.Random.Range(0, objTargets.Count)];
			// Only red players learn the target name; blue players are shown "?" instead.
			_sendGameMsgToTeam(NetPlayer.team_red, "setThiefTarget", thiefObjectiveName, string.Empty, string.Empty);

			string missionblu = "The thieves are going to steal something precious, defend the map!";
			setMatchObjectiveMsg(NetPlayer.team_blue, missionblu, 10);
			setMatchObjectiveSmallMsg(NetPlayer.team_blue, "Defend the precious object!", "?");

			string missionred = string.Format("Match objective: steal the <color={0}>{1}</color> and escape", objColor, thiefObjectiveName);
			setMatchObjectiveMsg(NetPlayer.team_red, missionred, 10);
			missionred = string.Format("Steal the <color={0}>{1}</color>", objColor, thiefObjectiveName);
			setMatchObjectiveSmallMsg(NetPlayer.team_red, missionred, thiefObjectiveName);

			// No player uid matches "NONE", so every client sets hasThiefTarget to 0 for all
			// players and clears its local carrier.
			_sendGameMsgToAll("setCarrier", "NONE", string.Empty, string.Empty);
		}

		public override void S_onPlayerJoinMatch (NetPlayer newPlayer)
		{
			// Resent to whole teams on every join so the newcomer also gets the small objective
			// text.
			setMatchObjectiveSmallMsg(NetPlayer.team_blue, "Defend the precious object!", "?");
			string missionred = string.Format("Steal the <color={0}>{1}</color>", objColor, thiefObjectiveName);
			setMatchObjectiveSmallMsg(NetPlayer.team_red, missionred, thiefObjectiveName);
		}

		

		public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage) {
			// Hurting a teammate subtracts the damage and the score never drops below zero: score
			// 30 with a 50-damage team hit gives max(0, -20) = 0.
			if (shooter.team == victim.team) damage *= -1;
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		}
		public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage) {
			// Same scoring as shots; this handler always returns true.
			if (shooter.team == victim.team) damage *= -1;
			shooter.score = Mathf.Max(0, shooter.score + damage);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			return true;
		}

		public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim) {
			
			//assegno i punti
			float deathPoints = 100f;
			if (shooter.team == victim.team) deathPoints *= -1;
			shooter.score = Mathf.Max(0, shooter.score + deathPoints);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			
			// Only thieves hold stolen objects, so only red deaths drop loot and can clear the
			// carrier.
			if (victim.team == NetPlayer.team_red) {
				//se lascia cadere tutto
				if (victim.stolenObjects.Count > 0) {
					_sendSysChatMsg(string.Format("<color={0}>{1}</color> loses all stolen objects", 
					                              COLOR_RED, victim.profile.username), true, true);
				}
				
				//se era il carrier resetto lo stato
				if (victim == objectiveCarrier) {
					_sendGameMsgToTeam(NetPlayer.team_red, "setCarrier", "NONE", string.Empty, string.Empty);
					objectiveCarrier = null;
				}
				
				//resetto gli oggetti
				List<InteractiveObjectTarget> objList = new List<InteractiveObjectTarget>(victim.stolenObjects);
				foreach (InteractiveObjectTarget obj in objList) {
					// The reset is keyed by GameObject name, unlike the other messages, which use
					// param1; C_resetThiefTarget matches on name as well.
					_sendGameMsgToAll("resetThiefTarget", obj.name, string.Empty, string.Empty);
				}
				
				victim.stolenObjects.Clear();
				
				string missionred = string.Format("Steal the <color={0}>{1}</color>", objColor, thiefObjectiveName);
				// Red gets the plain steal objective back, replacing any escape or carrier text
				// set in the "stolenObj" handler.
				setMatchObjectiveSmallMsg(NetPlayer.team_red, missionred, thiefObjectiveName);
				
			}
			
			// Both teams respawn, and only after the loot and carrier bookkeeping is done.
			_respawnPlayer(victim, shooter);
		}



		public override void S_onPlayerConnected(NetPlayer newPlayer)
		{
			// Spectators get the stolen flag of every target (keyed by param1), the carrier if
			// any, and then the target name; other joiners get nothing here.
			if (newPlayer.spectator) {
				_log("Mando stato allo spettatore");
				List<InteractiveObjectTarget> objTargets = _getThiefTargets();
				foreach (InteractiveObjectTarget obj in objTargets) {
					_sendGameMsgToPlayer(newPlayer, "setThiefTargetStolen", obj.param1, obj.isStolen() ? "1" : "0", string.Empty);
				}
				if (objectiveCarrier != null) {
					_sendGameMsgToPlayer(newPlayer, "setCarrier", objectiveCarrier.profile.uid, string.Empty, string.Empty);
				}
				_sendGameMsgToPlayer(newPlayer, "setThiefTarget", thiefObjectiveName, string.Empty, string.Empty);
			}
		}

		public override void S_onPlayerDisconnected(NetPlayer leaver)
		{
			if (leaver.profile != null) {
				_log("Player disconnected: "+leaver.profile.username);
			} else {
				_log("Player disconnected: no profile");
			}
			
			// Same loot reset as a red death, but without score changes or respawn.
			if (leaver.team == NetPlayer.team_red) {
				List<InteractiveObjectTarget> objList = new List<InteractiveObjectTarget>(leaver.stolenObjects);
				foreach (InteractiveObjectTarget obj in objList) {
					Debug.Log("Resetting state of stolen object: " + obj.name);
					_sendGameMsgToAll("resetThiefTarget", obj.name, string.Empty, string.Empty);
				}
				if (leaver.stolenObjects.Count > 0) {
					_sendSysChatMsg(string.Format("<color={0}>{1}</color> loses all stolen objects", 
					                              COLOR_RED, leaver.profile.username), true, true);
				}
				
				leaver.stolenObjects.Clear();
			}
		}

		public override void S_onMatchTimeout (out bool blueTeamWin, out bool isFinished)
		{
			// The match only reaches the time limit if no thief escaped with the objective, so
			// guards win here.
			blueTeamWin = true;
			isFinished = true;
			
			_addTeamScore(true);
			_sendSysChatMsg("The guards defended the map with success!", true, true);
			_sendSysChatMsg(string.Format("The thieves failed to steal \"{0}\"", thiefObjectiveName), true, true);
		}

		public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
		{
			_log("Msg from client: "+msgType);

			if (msgType == "stolenObj") {
				S_onStolenObject(caller, arg1);
			} else if (msgType == "thiefEscape") {
				S_thiefEscape(caller);
			} else {
				Debug.LogError("[GaT] Unhandled msg: "+msgType);
				Debug.Log("msg type: "+msgType);
				Debug.Log("arg1: "+arg1);
				Debug.Log("arg2: "+arg2);
				Debug.Log("arg3: "+arg3);
			}
		}

		/// <summary>
		/// Runs when a client reports a theft; the object must be a known target and the thief must
		/// have more than 1 hp, otherwise the report is only logged.
		/// </summary>
		void S_onStolenObject(NetPlayer thief, string objectName) {
			_log("On Stolen object");

			if (thief.hp <= 1f) {
				Debug.LogError("Cannot steal if dead! "+thief.profile.username);
				return;
			}

			bool knownObject = false;
			foreach (InteractiveObjectTarget obj in _getThiefTargets()) {
				if (obj.param1 == objectName) {
					knownObject = true;
					break;
				}
			}
			if (!knownObject) {
				Debug.LogError("Unknown stolen object from "+thief.profile.username);
				return;
			}

			_sendSysChatMsg(string.Format("<color={0}>{1}</color> stole {2}", 
			                              COLOR_RED, thief.profile.username, objectName), false, true);
			_sendSysChatMsg(string.Format("A thief stole something"), true, false);
			
			// This method never adds to stolenObjects itself; the "stolenObj" handler in
			// C_handleMsg fills that list, and S_thiefEscape later reads it.
			_sendGameMsgToAll("stolenObj", thief.profile.uid, objectName, string.Empty);

			// Only the declared objective makes the thief the carrier; the decoys are just
			// announced, and the carrier notice goes to red only.
			if (objectName == thiefObjectiveName) {
				objectiveCarrier = thief;
				_sendGameMsgToTeam(NetPlayer.team_red, "setCarrier", thief.profile.uid, string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// An escape without the objective is ignored; with it, red gets the team score and
		/// endMatch(false) ends the match, false meaning blue did not win as with _addTeamScore.
		/// </summary>
		void S_thiefEscape(NetPlayer thief) {
			_log("Thief escape");

			bool escapedWithTheObjective = false;
			foreach (InteractiveObjectTarget obj in thief.stolenObjects) {
				if (obj.param1 == thiefObjectiveName) {
					escapedWithTheObjective = true;
					break;
				}
			}
			
			if (!escapedWithTheObjective) {
				return;
			}

			_addTeamScore(false);
			_sendSysChatMsg(string.Format("<color={0}>{1}</color> escaped with the {2}", 
			                              COLOR_RED, thief.profile.username, thiefObjectiveName), true, true);

			//end of match
			endMatch(false);
		}

		protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
		{
			if (msgType == "setCarrier") {
				_log("SET CARRIER! "+arg1);
				// A real uid does not set objectiveCarrier here, since the "stolenObj" handler
				// does that; only "NONE" clears it.
				if (arg1 == "NONE") {
					objectiveCarrier = null;
				}
				foreach (NetPlayer pl in NetPlayer.players) {
					// The flag is 1 only for the player whose uid equals arg1, so at most one
					// player is marked as carrier per uid.
					pl.setProperty("hasThiefTarget", pl.profile.uid == arg1 ? 1 : 0);
				}
			} else if (msgType == "stolenObj") {
				string playerUID = arg1;
				string objName = arg2;
				NetPlayer player = NetPlayer.findNetPlayerByUID(playerUID);

				List<InteractiveObjectTarget> objList = _getThiefTargets();

				bool objectFound = false;
				foreach (InteractiveObjectTarget obj in objList) {
					if (obj.param1 == objName) {
						// Only the first target with a matching param1 is added, because the break
						// leaves the loop.
						player.stolenObjects.Add(obj);
						objectFound = true;

						if (obj.param1 == thiefObjectiveName) {
							objectiveCarrier = player;

							// The text changes only for local red players: the carrier is told to
							// reach an escape point, and teammates are told who to help.
							if (NetPlayer.myNetPlayer != null) {
								if (NetPlayer.myNetPlayer.team == NetPlayer.team_red)
								{
									if (player == NetPlayer.myNetPlayer) {
										MatchObjectiveUI objUI = FindObjectOfType(typeof(MatchObjectiveUI)) as MatchObjectiveUI;
										objUI.setSmallObjText(string.Format("<color={0}>Win the match by reaching one escape point!</color>", objColor));
									} else {
										MatchObjectiveUI objUI = FindObjectOfType(typeof(MatchObjectiveUI)) as MatchObjectiveUI;
										objUI.setSmallObjText(string.Format("{0} stole the {1}.\nHelp him escape!", player.profile.username, thiefObjectiveName));
									}
								}
							}
						}
						break;
					}
				}
				if (!objectFound) {
					Debug.LogError("Non ho trovato l'oggetto! WTF?!");
				}
			} else if (msgType == "setThiefTarget") {
				C_setThiefTarget(arg1);
			} else if (msgType == "setThiefTargetStolen") {
				string theftTarget = arg1;
				// Any value other than "1" counts as not stolen and resets the object.
				bool isStolen = arg2 == "1";
				List<InteractiveObjectTarget> objList = _getThiefTargets();
				foreach (InteractiveObjectTarget obj in objList) {
					if (obj.param1 == theftTarget) {
						if (isStolen) {
							obj.setStolen();
						} else {
							obj.reset();
						}
						break;
					}
				}
			} else if (msgType == "resetThiefTarget") {
				C_resetThiefTarget(arg1);
			} else {
				Debug.LogError("Unhandled message: "+msgType);
				Debug.Log("msg type: "+msgType);
				Debug.Log("arg1: "+arg1);
				Debug.Log("arg2: "+arg2);
				Debug.Log("arg3: "+arg3);
			}
		}

		/// <summary>
		/// Starts from null, so a name that matches no target leaves thiefObjective null.
		/// </summary>
		void C_setThiefTarget(string targetName) {
			thiefObjective = null;
			List<InteractiveObjectTarget> objList = _getThiefTargets();
			foreach (InteractiveObjectTarget obj in objList) {
				if (obj.param1 == targetName) {
					thiefObjective = obj;
					break;
				}
			}
		}
		void C_resetThiefTarget(string targetName) {
			// Searches every InteractiveObjectTarget in the scene, so each object sharing the name
			// is reset; only the local player's stolen list is trimmed.
			InteractiveObjectTarget[] objects = FindObjectsOfType(typeof(InteractiveObjectTarget)) as InteractiveObjectTarget[];
			foreach (InteractiveObjectTarget obj in objects) {
				if (obj.name == targetName) {
					obj.reset();
					if (NetPlayer.myNetPlayer != null) {
						NetPlayer.myNetPlayer.stolenObjects.Remove(obj);
					}
				}
			}
		}

		protected override void gm_GUI()
		{
			// Nothing is drawn during class selection; a depth of -100 places this GUI above
			// controls with higher depth.
			if (game.state_inGame.classSelection.enabled) return;

			GUI.depth = -100;
			
			if (game.showThiefObjectiveArrow) {
				drawThiefArrow();
			}
		}

		void drawThiefArrow()
		{
			// Only non-dedicated red clients see the marker, and only while nobody carries the
			// objective.
			if (Config.dedicated_server_active) return;
			if (objectiveCarrier != null) return;
			if (NetPlayer.myNetPlayer.team != NetPlayer.team_red) return;
			
			Vector3 p = thiefObjective.transform.position;
			// Projects a point at ground height below the objective rather than the object's own
			// height.
			p.y = 0f;
			
			Vector3 screenPos = Camera.main.WorldToScreenPoint(p);
            Rect r = new Rect(0, 0, 0, 0);
            r.x = (float)screenPos.x;
            // Screen coordinates start at the bottom left while GUI coordinates start at the top
            // left, hence the flip.
            r.y = (float)Screen.height - (float)screenPos.y;
			
			// An off-screen target gets an arrow pinned to the screen edge and rotated toward the
			// target. The angle is taken before clamping, so it points the true way: a target far
			// to the right at mid-height gives atan2(0, positive) = 0 degrees.
			if (r.x < 0 || r.x > Screen.width || r.y < 0 || r.y > Screen.height)
			{
				r.x -= texArrow.width / 2;
				r.y -= texArrow.width / 2;
				r.width = texArrow.width;
				r.height = texArrow.height;
				float angle = Mathf.Atan2(r.center.y - Screen.height /2, r.center.x - Screen.width /2) * 180 / Mathf.PI;
				r.x = Mathf.Clamp(r.x, 5, Screen.width - 5 - r.width);
				// Leaves a 25-pixel top margin and 5 pixels on the other sides.
				r.y = Mathf.Clamp(r.y, 25, Screen.height - 5 - r.height);
				// Restores the matrix so the rotation does not leak into later GUI drawing.
				Matrix4x4 backup = GUI.matrix;
				GUIUtility.RotateAroundPivot(angle, r.center);
				GUI.DrawTexture(r, texArrow);
				GUI.matrix = backup;
			}
			else
			{
				// An on-screen target gets a circular marker centred on it, spinning at 15 degrees
				// per second.
				r.x -= texCircular.width / 2;
				r.y -= texCircular.width / 2;
				r.width = texCircular.width;
				r.height = texCircular.height;
				circleAngle += 15f * Time.deltaTime;
				Matrix4x4 backup = GUI.matrix;
				GUIUtility.RotateAroundPivot(circleAngle, r.center);
				GUI.DrawTexture(r, texCircular);
				GUI.matrix = backup;
			}
		}
	}
}
