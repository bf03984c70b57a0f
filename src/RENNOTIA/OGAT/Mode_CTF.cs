/*
 * Runs a two-team capture-the-flag mode on top of GameMode. Server-side S_ hooks check player
 * actions (flag grabs, deaths, disconnects, base entry, timeout) and broadcast short string
 * messages with _sendGameMsgToAll. Each peer applies those messages in C_handleMsg, which holds
 * the flag, carrier and score state; the Network.isServer checks there keep chat output to one
 * copy. "MatchStart" has to be handled first because it finds the flag and base objects that every
 * later message uses. A drawn score at timeout starts golden-flag time, in which the next capture
 * ends the match after a short delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RENNOTIA;
using RENNOTIA.OGATMOD;

namespace RENNOTIA.OGAT {
	/// <summary>
	/// Team 0 is blue and team 1 is red throughout. Each team can only carry the other team's flag.
	/// </summary>
	public class Mode_CTF : GameMode {
		
		#region Properties

		/// <summary>
		/// These are filled on each "MatchStart" by scanning the scene for CTF_Flag and CTF_Base
		/// components and matching their owner_team.
		/// </summary>
		[Header("Map objects (auto)")]
		public CTF_Flag blueFlag;
		public CTF_Flag redFlag;
		public CTF_Base capturePoint_blue;
		public CTF_Base capturePoint_red;

		[Header("CTF State")]
		public int score_blue = 0;
		public int score_red = 0;
		/// <summary>
		/// goldenGoalActive makes the next capture end the match. matchEnded stops later captures
		/// from scoring, and stops the timeout from adding a team score a second time.
		/// </summary>
		public bool goldenGoalActive = false;
		public bool matchEnded = false;
		/// <summary>
		/// True from a "dropFlag" until the next "_takeFlag" or "resetFlag" for that flag. In
		/// _drawFlagsState it takes priority over the carried icon.
		/// </summary>
		public bool blueFlagDropped = false;
		public bool redFlagDropped = false;
		/// <summary>
		/// These are drop counters used by resetFlagDelayed to ignore stale waits. Example: blue
		/// flag dropped at t=0 (count 1), picked up, dropped again at t=10 (count 2). At t=15 the
		/// first wait sees 1 ≠ 2 and does nothing, and the second wait resets the flag at t=25.
		/// </summary>
		private int blueFlagDropCount = 0;
		private int redFlagDropCount = 0;

		/// <summary>
		/// These are the backing fields for the carrier properties. Writing them directly skips the
		/// carried model and icon handling in the setters.
		/// </summary>
		public NetPlayer _blueFlagCarrier;
		public NetPlayer _redFlagCarrier;
		
		[Header("Prefabs")]
		public Transform carriedRedFlagPrefab;
		public Transform carriedBlueFlagPrefab;
		/// <summary>
		/// These hold the live carried-flag instances made from the prefabs above. They are null
		/// while nobody carries the flag.
		/// </summary>
		public Transform carriedRedFlag;
		public Transform carriedBlueFlag;

		[Header("2D Icons")]
		public Texture2D ico_blue_carry;
		public Texture2D ico_blue_dropped;
		public Texture2D ico_blue_safe;
		public Texture2D ico_red_carry;
		public Texture2D ico_red_dropped;
		public Texture2D ico_red_safe;
		/// <summary>
		/// texArrow is drawn by _drawArrow. The two carrier textures become the icon of whoever
		/// holds the matching flag.
		/// </summary>
		public Texture2D texArrow;
		public Texture2D texBlueFlagCarrier;
		public Texture2D texRedFlagCarrier;
		
		[Header("Sounds")]
		public AudioClip snd_flag_stolen;
		public AudioClip snd_flag_dropped;
		public AudioClip snd_flag_score;
		public AudioClip snd_flag_reset;
		/// <summary>
		/// Each volume is passed to AudioManager.playOneShot together with its clip.
		/// </summary>
		[Range(0,1)] public float vol_flag_stolen = 0.5f;
		[Range(0,1)] public float vol_flag_dropped = 0.5f;
		[Range(0,1)] public float vol_flag_score = 0.5f;
		[Range(0,1)] public float vol_flag_reset = 0.5f;
		
		/// <summary>
		/// Assigning the current carrier again returns at once, so no second model is made. Setting
		/// null destroys the carried model. The previous carrier's icon is cleared, and a new
		/// carrier gets the icon and a fresh model parented to its actor at local zero position and
		/// rotation.
		/// </summary>
		public NetPlayer blueFlagCarrier {
			get{ return _blueFlagCarrier; }
			set{ 
                if (_blueFlagCarrier == value) return;
				if (value == null && carriedBlueFlag != null) {
					Destroy(carriedBlueFlag.gameObject);
                    carriedBlueFlag = null;
				}
                if (_blueFlagCarrier != null) {
                    _blueFlagCarrier.icon = null;
                }
				_blueFlagCarrier = value;
				if (_blueFlagCarrier != null) {
					_blueFlagCarrier.icon = texBlueFlagCarrier;
					carriedBlueFlag = Instantiate(carriedBlueFlagPrefab) as Transform;
					carriedBlueFlag.parent = _blueFlagCarrier.actor.transform;
					carriedBlueFlag.localPosition = Vector3.zero;
					carriedBlueFlag.localRotation = Quaternion.identity;
				}
			}
		}

		/// <summary>
		/// Works like blueFlagCarrier, for the red flag and its own model, icon and prefab.
		/// </summary>
		public NetPlayer redFlagCarrier {
			get{ return _redFlagCarrier; }
			set{ 
                if (_redFlagCarrier == value) return;
                if (value == null && carriedRedFlag != null) {
					Destroy(carriedRedFlag.gameObject);
                    carriedRedFlag = null;
				}
				if (_redFlagCarrier != null) {
                    _redFlagCarrier.icon = null;
                }
				_redFlagCarrier = value;
				if (_redFlagCarrier != null) {
					_redFlagCarrier.icon = texRedFlagCarrier;
					carriedRedFlag = Instantiate(carriedRedFlagPrefab) as Transform;
					carriedRedFlag.parent = _redFlagCarrier.actor.transform;
					carriedRedFlag.localPosition = Vector3.zero;
					carriedRedFlag.localRotation = Quaternion.identity;
				}
			}
		}
		
		#endregion

		#region GameMode setup
		
		/// <summary>
		/// hasTimeLimit starts false here. The client's "MatchStart" handler turns it on, and
		/// "goldenFlag" turns it off again.
		/// </summary>
		public override void LoadConfig() {
			config = new ModeConfig();
			config.modeType = GameMode.Category.COMPETITIVE;
			config.requirePremium = true;
			config.requireStandalone = false;
			config.requireDedicated = false;
			config.locked = false;
			config.hasKD = true;
			config.hasTimeLimit = false;
			config.hasAutoJoin = true;
			config.hasMaxLives = true;
		
			config.hasAutoswap = true;
			config.blueRedRatio = 0.5f;
			config.quitWhenTeamEmpty = true;
			
			config.modeName = "Capture the flag";
			config.modeNameShort = "CTF";
			config.description = "In this mode, there are two teams (Blue and Red). " +
				"At the start of this gamemode, there will be 4 special \"bases\" that will be spawned onto the map. "+
				"Your home flag location, your capture point, the enemy's flag location and finally the enemy's capture point.";
			config.description += "\n\nThe objective in this mode is to bring the enemy's flag to your capture point while being able to defend your own flag from getting into the enemy's capture point. "+
				"Learn the four \"bases\" locations for every map before playing! In this mode, knowledge of the map is essential. Knowing where the enemy is located and being able to quickly "+
				"move past him via shortcuts can be the difference between winning and losing. It is a good idea to organize your teams into groups such as an attacking group and a defending group.";

			config.blueTeamLabel = "Blue team";
			config.redTeamLabel = "Red team";
		}

		/// <summary>
		/// Clearing through the setters destroys any carried models and resets icons. Stopping
		/// coroutines cancels pending flag resets and a pending S_victory.
		/// </summary>
		void OnDisable() {
			blueFlagCarrier = null;
			redFlagCarrier = null;
			StopAllCoroutines();
		}
		
		/// <summary>
		/// Sets the match defaults: 10 respawn time for both teams, spawn protection 3 for blue and
		/// 5 for red, and match length 300.
		/// </summary>
		public override void gm_onInit () {
			Match m = game.match;
			m.respawnTime_blue.val = 10;
			m.respawnTime_red.val = 10;
			m.spawnKillProtectionTime_blue.val = 3;
			m.spawnKillProtectionTime_red.val = 5;
			m.matchLength.val = 300;
		}
		
		#endregion _________________________________________

		#region GameMode Control
		
		/// <summary>
		/// "MatchStart" is sent before "score" so that clients have reset their state and found the
		/// flags before any later message arrives.
		/// </summary>
		public override void S_onMatchStart () {
			_log("Match start!");
			
			_sendGameMsgToAll("MatchStart", string.Empty, string.Empty, string.Empty);
			
			string msg = "Steal the opponents flag and take it to the capture point!";
			setMatchObjectiveMsg(0,msg,10);
			setMatchObjectiveSmallMsg(0,string.Empty,string.Empty);
			setMatchObjectiveMsg(1,msg,10);
			setMatchObjectiveSmallMsg(1,string.Empty,string.Empty);
			
			_cleanPlayerScore();
			_sendGameMsgToAll("score", score_blue.ToString(), score_red.ToString(), string.Empty);
		}
		
		/// <summary>
		/// Both teams' small objective lines are blanked whenever someone joins.
		/// </summary>
		public override void S_onPlayerJoinMatch (NetPlayer newPlayer) {
			setMatchObjectiveSmallMsg(0,string.Empty,string.Empty);
			setMatchObjectiveSmallMsg(1,string.Empty,string.Empty);
		}
		
		public override void S_onShotEnv (NetPlayer shooter) {
			
		}
		
		/// <summary>
		/// Damage adds to the shooter's score, and friendly fire subtracts it, never going below
		/// zero. Example: score 50 with a team hit of 80 gives max(0, -30) = 0.
		/// </summary>
		public override void S_onShotPlayer (NetPlayer shooter, NetPlayer victim, float damage) {
			// reduce shooter's score if victim is in his team
			if (shooter.team == victim.team)
				damage *= -1;
			shooter.score = Mathf.Max(0, shooter.score+damage);
				
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		} 
		
		/// <summary>
		/// Only spectators get this replay: match start, current scores and a "_takeFlag" for each
		/// current carrier. This brings their local flag state in line with everyone else's.
		/// </summary>
		public override void S_onPlayerConnected (NetPlayer newPlayer) {
			if (newPlayer.spectator) {
				_sendGameMsgToPlayer(newPlayer, "MatchStart",string.Empty,string.Empty, string.Empty);
				_sendGameMsgToPlayer(newPlayer, "score", score_blue.ToString(), score_red.ToString(), string.Empty);
				if (blueFlagCarrier != null)
					_sendGameMsgToPlayer(newPlayer, "_takeFlag", blueFlagCarrier.profile.uid, blueFlag.UID, string.Empty);
				if (redFlagCarrier != null)
					_sendGameMsgToPlayer(newPlayer, "_takeFlag", redFlagCarrier.profile.uid, redFlag.UID, string.Empty);
			}
		}
		
		/// <summary>
		/// If the victim was carrying a flag, the flag drops where the victim's actor is and its
		/// 15-second reset starts. The kill is then scored, followed by the respawn.
		/// </summary>
		public override void S_onPlayerDeath (NetPlayer shooter, NetPlayer victim) {
			// Check if victim was carying a flag
			if (victim == blueFlagCarrier) {
				_sendGameMsgToAll("dropFlag", victim.profile.uid, blueFlag.UID, string.Empty);
				StartCoroutine(resetFlagDelayed(blueFlag));
			} else if (victim == redFlagCarrier) {
				_sendGameMsgToAll("dropFlag", victim.profile.uid, redFlag.UID, string.Empty);
				StartCoroutine(resetFlagDelayed(redFlag));
			}
			
			// Score
			float delta = 100;
			if (shooter.team == victim.team)
				delta *= -1;
			shooter.score = Mathf.Max(0, shooter.score+delta);
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
				
			// Respawn player
			_respawnPlayer(victim, shooter);
		}
		
		/// <summary>
		/// Runs on the server after a drop. The "resetFlag" it sends makes every peer move that
		/// flag back to its start position.
		/// </summary>
		IEnumerator resetFlagDelayed(CTF_Flag flag) {
			// Pre-increment, so this wait's token equals the counter value right after its own
			// drop.
			int drop = (flag == blueFlag) ? ++blueFlagDropCount : ++redFlagDropCount;
			yield return new WaitForSeconds(15);
			// The carrier may have changed during the wait; a flag that was picked up again is not
			// reset out from under its new carrier.
			// A later drop of the same flag starts its own wait, so only the latest one resets it.
			if (flag == blueFlag && blueFlagCarrier == null && drop == blueFlagDropCount) { // Double check
				_sendGameMsgToAll("resetFlag", flag.UID, string.Empty, string.Empty);
			} else if (flag == redFlag && redFlagCarrier == null && drop == redFlagDropCount) { // Double check
				_sendGameMsgToAll("resetFlag", flag.UID, string.Empty, string.Empty);
			}
		}
		
		public override void S_onStabEnv (NetPlayer shooter) {
			
		}
		
		/// <summary>
		/// Scores the same way as S_onShotPlayer: stab damage is added, friendly stabs subtract,
		/// and the result is floored at zero.
		/// </summary>
		public override bool S_onStabPlayer (NetPlayer shooter, NetPlayer victim, float damage) {
			// reduce shooter's score if victim is in his team
			if (shooter.team == victim.team)
				damage *= -1;
			shooter.score = Mathf.Max(0, shooter.score+damage);
			
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			return true;
		}
		
		/// <summary>
		/// A leaving carrier drops the flag the same way as a death does, but no kill score is
		/// given.
		/// </summary>
		public override void S_onPlayerDisconnected (NetPlayer leaver) {
			if (leaver.profile != null)
				_log("Player disconnected: "+leaver.profile.username);
			else
				_log("Player disconnected: no profile");
			
			// Check if player carrying a flag
			if (leaver == blueFlagCarrier) {
				_sendGameMsgToAll("dropFlag", leaver.profile.uid, blueFlag.UID, string.Empty);
				StartCoroutine(resetFlagDelayed(blueFlag));
			} else if (leaver == redFlagCarrier) {
				_sendGameMsgToAll("dropFlag", leaver.profile.uid, redFlag.UID, string.Empty);
				StartCoroutine(resetFlagDelayed(redFlag));
			}
		}
		
		#endregion

		#region Client->Server->Client Communication
		
		/// <summary>
		/// The base handler runs first, then the mode's own messages. Arguments are carrier or
		/// scorer uids, flag UIDs or score strings, depending on the message.
		/// </summary>
		protected override void C_handleMsg (string msgType, string arg1, string arg2, string arg3) {
			base.C_handleMsg(msgType, arg1, arg2, arg3);
			
			// Carriers are cleared through the setters, so leftover carried models are destroyed
			// before a new match.
			if (msgType == "MatchStart") { // This MUST be called before any other
				config.hasTimeLimit = true;
				matchEnded = false;
				goldenGoalActive = false;
				score_blue = 0;
				score_red = 0;
				blueFlagCarrier = null;
				redFlagCarrier = null;
				blueFlagDropped = false;
                redFlagDropped = false;
				
				// Get Flags
				CTF_Flag[] flags = FindObjectsOfType(typeof(CTF_Flag)) as CTF_Flag[];
				if (flags.Length == 0)
					Debug.LogError("No CTF flags found!");
				blueFlag = null;
				redFlag = null;
				// If several flags share an owner_team, the last one found is the one used.
				foreach (CTF_Flag flag in flags) {
					if (flag.owner_team == CTF_Flag.Team.BLUE)
						blueFlag = flag;
					if (flag.owner_team == CTF_Flag.Team.RED)
						redFlag = flag;
				}
				
				// Get Bases
				CTF_Base[] bases = FindObjectsOfType(typeof(CTF_Base)) as CTF_Base[];
				if (bases.Length == 0)
					Debug.LogError("No CTF Bases found!");
				capturePoint_blue = null;
				capturePoint_red = null;
				// Base matching works like the flag loop: the last base found for each team wins.
				foreach (CTF_Base b in bases) {
					if (b.owner_team == CTF_Base.Team.BLUE)
						capturePoint_blue = b;
					if (b.owner_team == CTF_Base.Team.RED)
						capturePoint_red = b;
				}
				
			} else if (msgType == "goldenFlag") { // After a draw the golden flag becomes active
				// Turns the time limit off and pushes the countdown far out, so the match goes on
				// until a golden capture ends it.
				game.countdown.val = 100000;
				config.hasTimeLimit = false;
				goldenGoalActive = true;
			} else if (msgType == "_takeFlag") {
				// arg1 is the carrier's uid and arg2 is the flag's UID. The world flag is hidden
				// while its carried model rides on the player.
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				if (blueFlag.UID == arg2) {
					blueFlag.gameObject.SetActive(false);
					blueFlagCarrier = np;
					blueFlagDropped = false;
				} else if (redFlag.UID == arg2) {
					redFlag.gameObject.SetActive(false);
					redFlagCarrier = np;
					redFlagDropped = false;
				}
				AudioManager.instance.playOneShot(snd_flag_stolen, vol_flag_stolen, 1, np.actor.transform.position);
			} else if (msgType == "dropFlag") {
				// arg1 is the dropper's uid and arg2 is the dropped flag's UID. The world flag is
				// moved to the dropper's actor and shown again.
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				CTF_Flag flag = null;
				if (arg2 == blueFlag.UID) {
					flag = blueFlag;
				} else if (arg2 == redFlag.UID) {
					flag = redFlag;	
				}
				if (flag.owner_team == CTF_Flag.Team.BLUE) {
					blueFlagDropped = true;
					blueFlagCarrier = null;
					blueFlag.transform.position = np.actor.transform.position;
					blueFlag.gameObject.SetActive(true);
				} else {
					redFlagDropped = true;
					redFlagCarrier = null;
					redFlag.transform.position = np.actor.transform.position;
					redFlag.gameObject.SetActive(true);
				}
				// A team 0 (blue) player can only hold the red flag, because S_handleMsg enforces
				// this. That is why the dropper's team alone picks the message text.
				if (Network.isServer) {
					if (np.team == 0) {
						_sendSysChatMsg(String.Format("<color={0}>{1}</color> dropped the <color={2}>red flag</color>", "#2663a4", np.profile.username, "#cc3431"), true, true);
					} else {
						_sendSysChatMsg(String.Format("<color={0}>{1}</color> dropped the <color={2}>blue flag</color>", "#cc3431",  np.profile.username, "#2663a4"), true, true);
					}
				}
				AudioManager.instance.playOneShot(snd_flag_dropped, vol_flag_dropped, 1, np.actor.transform.position);
			} else if (msgType == "resetFlag") {
				// arg1 is the flag UID. The blue and red checks are independent ifs, so only the
				// flag that matches is reset.
				if (arg1 == blueFlag.UID) {
					blueFlag.resetToStartPos();
					blueFlag.gameObject.SetActive(true);
					blueFlagDropped = false;
					AudioManager.instance.playOneShot(snd_flag_reset, vol_flag_reset, 1, blueFlag.startPosition);
					if (Network.isServer) {
						_sendSysChatMsg(String.Format("<color={0}>Blue flag</color> respawned in the base", "#2663a4"), true, true);
					}
				}
				if (arg1 == redFlag.UID) {
					redFlag.resetToStartPos();
					redFlag.gameObject.SetActive(true);
					redFlagDropped = false;
					AudioManager.instance.playOneShot(snd_flag_reset, vol_flag_reset, 1, redFlag.startPosition);
					if (Network.isServer) {
						_sendSysChatMsg(String.Format("<color={0}>Red flag</color> respawned in the base", "#cc3431"), true, true);
					}
				}
			} else if (msgType == "scored") {
				// arg1 is the scorer's uid; arg2 and arg3 are the blue and red scores.
				// S_playerEnterBase has already sent "resetFlag" for the captured flag, so here
				// only the carrier and its model are cleared.
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				if (!Network.isServer) { // Host client already has scores, no need to resend
					score_blue = Int32.Parse(arg2);
					score_red = Int32.Parse(arg3);
				}
				
				// A blue scorer delivered the red flag, so the red carrier is cleared, and the
				// other way round for red.
				if (np.team == 0) {
					redFlagCarrier = null;
					if (Network.isServer)
						_sendSysChatMsg(String.Format("<color={0}>{1}</color> captured the <color={2}>red flag</color>. {3}-{4}", "#2663a4", np.profile.username,  "#cc3431", score_blue, score_red), true, true);
				} else {
					blueFlagCarrier = null;
					if (Network.isServer)
						_sendSysChatMsg(String.Format("<color={0}>{1}</color> captured the <color={2}>blue flag</color>. {3}-{4}", "#cc3431", np.profile.username, "#2663a4", score_blue, score_red), true, true);
				}
				
				AudioManager.instance.playOneShot(snd_flag_score, vol_flag_score, 1, np.actor.transform.position);
				
			} else if (msgType == "score") {
				// arg1 and arg2 are the blue and red scores.
				if (!Network.isServer) { // Host client already has scores, no need to resend
					score_blue = Int32.Parse(arg1);
					score_red = Int32.Parse(arg2);
				}
			}
		}
		/// <summary>
		/// Announces the win of np's team to both teams and in chat, adds the team score, then
		/// waits 3 seconds before ending the match for that side.
		/// </summary>
		private IEnumerator S_matchEnd(NetPlayer np) {
			
			string msg;
			if (np.team == 0) {
				msg = String.Format("<color={0}>{1}</color> win the match!","#2663a4", config.blueTeamLabel);
			} else {
				msg = String.Format("<color={0}>{1}</color> win the match!","#cc3431", config.redTeamLabel);
			}
			setMatchObjectiveMsg(0, msg, 5);
			setMatchObjectiveMsg(1, msg, 5);
			_sendSysChatMsg(msg, true, true);
			
			// Blue and Red victory
			if (np.team == 0) {
				_addTeamScore(true);
				yield return new WaitForSeconds(3); // Time for gui messages
				endMatch(true);
			} else {
				_addTeamScore(false);
				yield return new WaitForSeconds(3);
				endMatch(false);
			}

		}

		/// <summary>
		/// Only "_takeFlag" is handled here; every other message goes to the base class. A grab is
		/// accepted only when the caller is alive (hp of at least 1), arg1 names the enemy flag,
		/// and that flag has no carrier. Then it is broadcast, announced, and worth 100 points.
		/// </summary>
		public override void S_handleMsg (NetPlayer caller, string msgType, string arg1, string arg2, string arg3) {
			if (msgType == "_takeFlag") {
				if (caller.hp < 1) {
					Debug.LogWarning("Player was dead. Take flag not possible");
					return;
				}
				// Team 0 (blue) may only take the red flag, and any other team only the blue one.
				CTF_Flag enemyFlag = (caller.team == 0) ? redFlag : blueFlag;
				if (enemyFlag == null || enemyFlag.UID != arg1) {
					Debug.LogWarning("Player can only take the opponent team's flag");
					return;
				}
				if (blueFlag.UID == arg1 && blueFlagCarrier != null) {
					Debug.LogWarning("There's already a blueFlagCarrier");
					return;
				}
				if (redFlag.UID == arg1 && redFlagCarrier != null) {
					Debug.LogWarning("There's already a redFlagCarrier");
					return;
				}
				
				_sendGameMsgToAll("_takeFlag", caller.profile.uid, arg1, string.Empty);
				if (caller.team == 0) {
					_sendSysChatMsg(String.Format("<color={0}>{1}</color> grabbed the <color={2}>red flag</color>", "#2663a4", caller.profile.username, "#cc3431"), true, true);
				} else {
					_sendSysChatMsg(String.Format("<color={0}>{1}</color> grabbed the <color={2}>blue flag</color>", "#cc3431", caller.profile.username, "#2663a4"), true, true);
				}
				
				// Score
				caller.score = Mathf.Max(0, caller.score+100);
				_sendGameMsgToAll("_playerScore", caller.profile.uid, caller.score.ToString(), string.Empty);
			} else {
				base.S_handleMsg(caller, msgType, arg1, arg2, arg3);
			}
		}

		protected override void gm_GUI () {
			// In Unity's immediate GUI a lower depth draws on top, so -100 keeps this overlay
			// above GUI drawn with a higher depth.
			GUI.depth = -100;
			_drawScore(score_blue, score_red);
			_drawFlagsState();
			_drawArrow();
		}
		
		#endregion ______________________________________________________________________________________

		#region CTF mode specific
		
		/// <summary>
		/// Sends the captured flag home first, then increments the scorer's team and broadcasts
		/// "scored" with both totals. Once matchEnded is set, further entries are ignored.
		/// </summary>
		public void S_playerEnterBase(NetPlayer np) {
			if (matchEnded) return;
			if (np.team == 0) {
				_sendGameMsgToAll("resetFlag", redFlag.UID, string.Empty, string.Empty);
				score_blue += 1;
			} else {
				_sendGameMsgToAll("resetFlag", blueFlag.UID, string.Empty, string.Empty);
				score_red += 1;
			}
			
			_sendGameMsgToAll("scored", np.profile.uid, score_blue.ToString(), score_red.ToString());
			
			// Victory condition
			if (goldenGoalActive && np.team == 0) {
				matchEnded = true;
				StartCoroutine(S_victory());
				string msg = String.Format("The {0} is victorious! {1}-{2}",config.blueTeamLabel, score_blue, score_red);
				setMatchObjectiveMsg(0, msg, 5);
				setMatchObjectiveMsg(1, msg, 5);
				_sendSysChatMsg(msg, true, true);
			} else if (goldenGoalActive && np.team == 1) {
				matchEnded = true;
				StartCoroutine(S_victory());
				string msg = String.Format("The {0} is victorious! {1}-{2}",config.redTeamLabel, score_blue, score_red);
				setMatchObjectiveMsg(0, msg, 5);
				setMatchObjectiveMsg(1, msg, 5);
				_sendSysChatMsg(msg, true, true);
			}
	
		}
		
		/// <summary>
		/// The target is the enemy flag, or its carrier if someone holds it. When the local player
		/// is that carrier, the target is the own team's capture point. The arrow is drawn only
		/// when the target projects off screen.
		/// </summary>
		private void _drawArrow() {
			Vector3 target;
			if (NetPlayer.myNetPlayer.team == 0) {
				if (redFlagCarrier == NetPlayer.myNetPlayer) {
					target = capturePoint_blue.transform.position;
				} else if (redFlagCarrier != null) {
					target = redFlagCarrier.actor.transform.position;
				} else {
					target = redFlag.transform.position;	
				}
			} else {
				if (blueFlagCarrier == NetPlayer.myNetPlayer) {
					target = capturePoint_red.transform.position;
				} else if (blueFlagCarrier != null) {
					target = blueFlagCarrier.actor.transform.position;
				} else {
					target = blueFlag.transform.position;
				}
			}
			// Flattening to height zero points the arrow at the target's ground position rather
			// than its height.
			target.y = 0;

			Vector3 targetV3 = Camera.main.WorldToScreenPoint(target);
			Rect ArrowRect = new Rect(0,0,0,0);
			ArrowRect.x = targetV3.x;
			// WorldToScreenPoint measures y from the bottom, while GUI rects measure it from the
			// top, so y is flipped.
			ArrowRect.y = Screen.height-targetV3.y;
			// A target inside the screen rectangle draws nothing.
			if(ArrowRect.x < 0 || ArrowRect.x > Screen.width || ArrowRect.y < 0 || ArrowRect.y > Screen.height) {
				// Arrow is off screen
				ArrowRect.x -= texArrow.width/2;
				ArrowRect.y -= texArrow.width/2; 
				ArrowRect.width = texArrow.width;
				ArrowRect.height = texArrow.height; 
							
				// Set on-screen bounds
				float angle = Mathf.Atan2(ArrowRect.center.y-(Screen.height/2), ArrowRect.center.x-(Screen.width/2)) * Mathf.Rad2Deg; 
				// The clamp keeps the arrow inside a 5-pixel margin, with 25 pixels at the top.
				ArrowRect.x = Mathf.Clamp(ArrowRect.x, 5, Screen.width-5-ArrowRect.width); 
				ArrowRect.y = Mathf.Clamp(ArrowRect.y, 25,Screen.height-5-ArrowRect.height); 
						
				//Save matrix and rotate
				Matrix4x4 _matrixBackup = GUI.matrix; 
				GUIUtility.RotateAroundPivot(angle,ArrowRect.center);
						
				// Draw arrow and return matrix
				GUI.DrawTexture(ArrowRect, texArrow); 
				// Restoring the matrix keeps the rotation from affecting GUI drawn afterwards.
				GUI.matrix = _matrixBackup;
			}
		}
		
		/// <summary>
		/// The higher score wins and finishes the match. The team score is added only if a
		/// golden-flag win has not already ended it. On a draw the match is not finished and
		/// golden-flag time starts.
		/// </summary>
		public override void S_onMatchTimeout (out bool blueTeamWin, out bool isFinished) {
			_log("match timeout");
			
			isFinished = true;
			if (score_red > score_blue) {
				// Red win
				blueTeamWin = false;
				_sendSysChatMsg(String.Format("The {0} is victorious!",config.redTeamLabel), true, true);
				if(!matchEnded)
					_addTeamScore(blueTeamWin);
			} else if (score_red < score_blue) {
				// blue win
				_sendSysChatMsg(String.Format("The {0} is victorious!",config.blueTeamLabel), true, true);
				blueTeamWin = true;
				if(!matchEnded)
					_addTeamScore(blueTeamWin);
			} else {
				// Draw
				_sendSysChatMsg("Extra time: golden flag time! Next score will end the match!", true, true);
				isFinished = false;
				// An out parameter must be assigned on every path. With isFinished false, this
				// value decides nothing.
				blueTeamWin = true;
				goldenGoalActive = true; // Needed by victory cause next score might not be from the main scoring function
				_sendGameMsgToAll("goldenFlag", string.Empty, string.Empty, string.Empty);
				string message = "Golden flag time! Next score will end the match!";
				
				setMatchObjectiveMsg(0,message,3);
				setMatchObjectiveSmallMsg(0,"        "+message,string.Empty);	
				setMatchObjectiveMsg(1,message,3);
				setMatchObjectiveSmallMsg(1,"        "+message,string.Empty);
			}
			// Runs for all three outcomes, including a draw.
			Server.instance.broadcastPlayerKillsDeathsLevel();
		}
		
		/// <summary>
		/// Waits 5 seconds so the victory messages can show, then ends the match for the leading
		/// team and adds its team score. StopAllCoroutines also cancels any pending flag reset.
		/// </summary>
		private IEnumerator S_victory() {
			yield return new WaitForSeconds(5);
			Debug.Log("S_victory");
			if (score_red > score_blue) {
				endMatch(false);
				_addTeamScore(false);
			} else if (score_blue > score_red) {
				endMatch(true);
				_addTeamScore(true);
			} else {
				Debug.LogError("WTF?");
			}
			StopAllCoroutines();
		}
		
		/// <summary>
		/// Each flag's icon defaults to safe, becomes carried when there is a carrier, and becomes
		/// dropped when the dropped flag is set. Both icons are 48×48 at y=35; blue sits at x=5 and
		/// red at 5+48+10 = 63.
		/// </summary>
		private void _drawFlagsState() {
			// Blue - Red, like in scoreboard
			GUI.color = new Color(1,1,1,.95f);
			
			// Blue flag status
			Rect position = new Rect(0,0,48,48);
			position.x=5;
			position.y=35;
			Texture2D tex = ico_blue_safe;
			if (blueFlagCarrier != null)
				tex = ico_blue_carry;
			if (blueFlagDropped)
				tex = ico_blue_dropped;
			GUI.DrawTexture(position, tex);
			
			// Red flag status
			tex = ico_red_safe;
			if (redFlagCarrier != null)
				tex = ico_red_carry;
			if (redFlagDropped)
				tex = ico_red_dropped;
			position.x += position.width+10;
			GUI.DrawTexture(position, tex);
			
			// Resetting the tint keeps later GUI from drawing at 95% alpha.
			GUI.color = Color.white;
		}
		#endregion
	}
}
