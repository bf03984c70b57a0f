/*
 * Runs a zombies-versus-survivors mode in which the server picks one random ZombieObjective at
 * match start and broadcasts its index, so each client keeps only that object active. Hits and
 * kills change the shooter's score, up against enemies and down against teammates, never below
 * zero. Zombies break the objective's glass through "zObjAtk" requests, which the server turns
 * into broadcast hit and destroy messages that clients apply. Once the glass is down, a validated
 * "brainEaten" report gives red the win after five seconds; a timeout gives blue the win.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class Mode_ZR : RENNOTIA.OGATMOD.GameMode
	{
		[HeaderAttribute("___Custom___")]
		public Texture2D texArrow;
		/// <summary>
		/// Index into zObjList of this match's objective, chosen by the server and copied to
		/// clients from "zObjIndex".
		/// </summary>
		private int selectedObject;
		/// <summary>
		/// Filled on the server in S_onMatchStart and on clients when "zObjIndex" arrives; the
		/// methods that index it need one of these to have run first.
		/// </summary>
		private ZombieObjective[] zObjList;

		public Mode_ZR()
		{
		}
		public override void LoadConfig()
		{
			config = new RENNOTIA.OGATMOD.GameMode.ModeConfig();
			config.modeType = RENNOTIA.OGATMOD.GameMode.Category.FUN;
			config.requirePremium = false;
			config.requireStandalone = false;
			config.requireDedicated = false;
			config.locked = false;
			config.hasKD = true;
			config.hasTimeLimit = true;
			config.hasAutoJoin = true;
			config.hasMaxLives = false;
			config.hasAutoswap = true;
			config.blueRedRatio = 0.60f;
			config.quitWhenTeamEmpty = true;
			config.modeName = "Zombie Rush";
			config.modeNameShort = "ZR";
			config.description =   "Survivors need to protect the Big Brain from the Zombies. If you keep the brain safe for the length of the match you win the game.\n\n";
			config.description += "Zombies need to eat the Big Brain, work with your team and organize the perfect swarm! To eat the brain you must first destroy the protective dome of glass.";
			config.description += "\n\n";
			config.description += "* Attack (left mouse button) to destroy the dome of glass.\n";
			config.description += "* Hold E button to eat the Brain (it's going to take some time, try to protect your teammates while they eat).\n";
			config.matchDurationStr = "Match duration: 5 minutes";
            config.blueTeamLabel = "Survivors";
            config.redTeamLabel = "Zombies";
		}
		/// <summary>
		/// Zombies (red) respawn faster than survivors (5 against 15) and get longer spawn
		/// protection (5 against 3); matchLength becomes 5 * 60 = 300.
		/// </summary>
		public override void gm_onInit()
		{
			Match match = game.match;
			match.respawnTime_blue.val = 15f;
			match.respawnTime_red.val = 5f;
			match.spawnKillProtectionTime_blue.val = 3f;
			match.spawnKillProtectionTime_red.val = 5f;
			match.matchLength.val = 5f * 60;
			match.maxRespawns.val = 0;
		}
		public override void S_onMatchStart()
		{
			_log("Match start!");
			_cleanPlayerScore();

			// Random.Range with int arguments excludes the upper bound, so with 3 objectives the
			// index is 0, 1 or 2.
			zObjList = UnityEngine.Object.FindObjectsOfType(typeof(ZombieObjective)) as ZombieObjective[];
			selectedObject = UnityEngine.Random.Range(0, zObjList.Length);
			_sendGameMsgToAll("zObjIndex", selectedObject.ToString(), string.Empty, string.Empty);
			string msg = string.Format("Defend the {0}", zObjList[selectedObject].objectName);
			this.setMatchObjectiveMsg(0, msg, 10f);
			this.setMatchObjectiveSmallMsg(0, msg, "?");

            string brainMsg = string.Format("Eat the <color={0}>Big Brain</color>", "#d57801");
            this.setMatchObjectiveMsg(1, brainMsg, 10f);
            this.setMatchObjectiveSmallMsg(1, brainMsg, "?");
		}
		

        public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
        {
            string msg = string.Format("Defend the {0}", zObjList[selectedObject].objectName);
            this.setMatchObjectiveSmallMsg(0, msg, "?");

            string brainMsg = string.Format("Eat the <color={0}>Big Brain</color>", "#d57801");
            this.setMatchObjectiveSmallMsg(1, brainMsg, "?");
        }

		/// <summary>
		/// A kill gives +100 against an enemy and -100 against a teammate, floored at zero; for
		/// example, a shooter at 60 who kills a teammate drops to max(0, -40) = 0.
		/// </summary>
		public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
		{
			float scoreVariation = 100f;

			if (shooter.team == victim.team) {
				scoreVariation *= -1f;
			}

			shooter.score = Mathf.Max(0f, (shooter.score + scoreVariation));
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

			_respawnPlayer(victim, shooter);
		}
		/// <summary>
		/// Returning false refuses the stab outright when a zombie stabs a zombie; other same-team
		/// stabs go through but subtract the damage from the shooter's score.
		/// </summary>
		public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage)
		{
			// No TK between zombies on stab
			_log("stab player");
			if (shooter.team == (int)Team.TEAM.RED && victim.team == (int)Team.TEAM.RED) {
				Debug.LogError("Devo evitare il teamkill tra zombie");
				return false;
			}

			if (shooter.team == victim.team) {
				damage *= -1f;
			}

			shooter.score = Mathf.Max(0f, (shooter.score + damage));
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
			return true;
		}

		public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage)
		{
			if (shooter.team == victim.team) {
				damage *= -1f;
			}

			shooter.score = Mathf.Max(0f, (shooter.score + damage));
			_sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
		}
		public override void S_onPlayerConnected(NetPlayer player)
		{
			_sendGameMsgToPlayer(player, "zObjIndex", selectedObject.ToString(), string.Empty, string.Empty);
		}

		public override void S_onPlayerDisconnected(NetPlayer leaver)
		{
            if (leaver.profile != null)
            {
                _log("Player disconnected: " + leaver.profile.username);
            }
            else
            {
                _log("Player disconnected: no profile");
            }
		}

		/// <summary>
		/// Time running out means the brain survived, so this sets blue as the winner in every case
		/// and adds one to blue's win count.
		/// </summary>
		public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
		{
			_log("match timeout");
			blueTeamWin = true;
			isFinished = true;
			game.match.nWin_blue.val++;
            Server.instance.broadcastPlayerKillsDeathsLevel();

            _sendSysChatMsg("The survivors defended the map with success!", true, true);
		}

		public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
		{
			if (msgType == "zObjAtk") {
				ZombieObjective zObj = ZombieObjective.findByUID(arg1);

				// Check if object already destroyed
				if (zObj.hp < 0) {
					return;
				}

				// Each attack removes a fixed 10 hp, and the result is sent with two decimals; for
				// example, hp 25 goes out as "15.00".
				float dmg = 10f;

                // When this hit takes hp to 0 or below (10 - 10 = 0), the destroy message goes out
                // before the hit message.
                if (zObj.hp - dmg <= 0)
                {
                    _sendGameMsgToAll("zObjDestroy", zObj.UID, string.Empty, string.Empty);
                }

				_sendGameMsgToAll("zObjAtk", caller.profile.uid, 
				                  arg1,
				                  (zObj.hp - dmg).ToString("f2"));
			}
			else if (msgType == "startEating") {
				_sendGameMsgToAll("startEating", caller.profile.uid, arg1, string.Empty);
			} 
			else if (msgType == "stopEating") {
				_sendGameMsgToAll("stopEating", arg1, string.Empty, string.Empty);
			}
			else if (msgType == "brainEaten") {
				// Player ate brain - zombies win
				ZombieObjective zObj = ZombieObjective.findByUID(arg1);

				// Only a zombie can eat the brain of this match's objective, once its dome is broken
				if (caller.team != (int)Team.TEAM.RED || zObj == null || zObjList == null
				    || zObj != zObjList[selectedObject] || zObj.hp > 0) {
					return;
				}

				_sendGameMsgToAll("brainEaten", caller.profile.uid, arg1, string.Empty);

                StartCoroutine(showZombieVictory(caller.profile.username));
			}
			else {
				Debug.LogError("Unhandled server message: " + msgType);
			}
		}

        /// <summary>
        /// Shows the eater's name in chat and in both objective slots, waits 5 seconds of scaled
        /// game time, then credits red (false) and ends the match as a red win.
        /// </summary>
        private System.Collections.IEnumerator showZombieVictory(string eaterName)
        {
            string msg = string.Format("<color={0}>{1}</color> ate the Big Brain. Zombies won!", "#cc3431", eaterName);
            _sendSysChatMsg(msg, true, true);

            setMatchObjectiveMsg(0, msg, 5f);
            setMatchObjectiveMsg(1, msg, 5f);

            yield return new WaitForSeconds(5f);

            _addTeamScore(false);
            endMatch(false);
        }

		protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
		{
			if (msgType == "zObjIndex") {
				// Clients search the scene themselves, so the server's index selects the right
				// object only if this search returns the objectives in the same order.
				zObjList = UnityEngine.Object.FindObjectsOfType(typeof(ZombieObjective)) as ZombieObjective[];
				selectedObject = int.Parse(arg1);

				for (int i = 0; i < zObjList.Length; i++) {
					zObjList[i].gameObject.SetActive(i == selectedObject);
				}
			}
			else if (msgType == "zObjAtk") {
				NetPlayer atker = NetPlayer.findNetPlayerByUID(arg1);
				ZombieObjective zObj = ZombieObjective.findByUID(arg2);
				zObj.hp = float.Parse(arg3);
				zObj.playGlassHit();

				atker.showZombieAtk(atker, null, zObj.transform.position);
            }
            else if (msgType == "zObjDestroy")
            {
                ZombieObjective zObj = ZombieObjective.findByUID(arg1);
                // Destruction sets hp to exactly 0, which passes the server's brainEaten check
                // because that check rejects only hp > 0.
                zObj.hp = 0;

                zObj.breakGlass();
            }
			else if (msgType == "startEating") {
				NetPlayer eater = NetPlayer.findNetPlayerByUID(arg1);
				ZombieObjective zObj = ZombieObjective.findByUID(arg2);

                zObj.startCountdown(eater);
			}
			else if (msgType == "stopEating") {
				ZombieObjective zObj = ZombieObjective.findByUID(arg1);
                zObj.stopCountdown();
			} 
            else if (msgType == "brainEaten")
            {
                // arg1 holds the eater's uid, arg2 the objective's uid
                ZombieObjective zObj = ZombieObjective.findByUID(arg2);
                zObj.brainEaten();
            }
			else {
				Debug.LogError("Unhandled client message: " + msgType);
				Debug.Log("MsgType: " + msgType);
				Debug.Log("Arg1: " + arg1);
				Debug.Log("Arg2: " + arg2);
				Debug.Log("Arg3: " + arg3);
			}
		}

		/// <summary>
		/// A lower GUI.depth draws on top of other OnGUI layers; only survivors (blue) get the
		/// arrow toward the objective.
		/// </summary>
		protected override void gm_GUI()
		{
			GUI.depth = -100;
			if (NetPlayer.myNetPlayer.team == (int)Team.TEAM.BLUE) {
				_drawBrainArrow();
			}
		}

		private void _drawBrainArrow()
		{
			if (game.currentState != game.state_inGame) {
				return;
			}

			Vector3 object2D = zObjList[selectedObject].transform.position;
			Vector3 object2Dpos = Camera.main.WorldToScreenPoint(object2D);

			Rect rect = new Rect(0f, 0f, 0f, 0f);

			rect.x = object2Dpos.x;
			// WorldToScreenPoint measures y from the bottom of the screen and GUI measures it from
			// the top, hence the flip.
			rect.y = Screen.height - object2Dpos.y;

			if (rect.x >= 0 && rect.x <= Screen.width && rect.y >= 0 && rect.y <= Screen.height) {
				return;
			}

			rect.x -= texArrow.width / 2;
			rect.y -= texArrow.width / 2;

			rect.width = texArrow.width;
			rect.height = texArrow.height;

			// The angle in degrees runs from the screen centre to the unclamped arrow centre, so
			// the arrow points at the real position; for example, on a 1920x1080 screen a square
			// arrow for a target at (2400, 540) gives atan2(0, 1440) = 0, pointing right.
			float angle = (Mathf.Atan2(rect.center.y - Screen.height / 2, rect.center.x - Screen.width / 2)) * 180 / Mathf.PI; 
			rect.x = Mathf.Clamp(rect.x, 5f, Screen.width - 5 - rect.width);
			rect.y = Mathf.Clamp(rect.y, 25f, Screen.height - 5 - rect.height);

			// Saving and restoring GUI.matrix confines the rotation to this one texture.
			Matrix4x4 matrix = GUI.matrix;

			GUIUtility.RotateAroundPivot(angle, rect.center);

			GUI.DrawTexture(rect, texArrow);

			GUI.matrix = matrix;
		}
	}
}
