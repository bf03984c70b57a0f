/*
 * Defines the shared base for game-mode components. On the server it routes chat commands and
 * string game messages from clients, and it resolves the base actions: respawns, weapon changes,
 * damage to breakable objects, reloads, throws and grenade explosions. The results go out to
 * clients, and on each client C_handleMsg_base applies them to players, objects and UI.
 * S_onChatCmd_base, S_handleMsgBase and C_handleMsg_base each hand any type they don't match to
 * the virtual S_onChatCmd, S_handleMsg or C_handleMsg hook. Concrete modes supply LoadConfig,
 * gm_onInit and gm_GUI. All paths share the game field, its match and the static NetPlayer.players
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using RENNOTIA.OGAT;
using RENNOTIA.Util;

namespace RENNOTIA.OGATMOD{
	/// <summary>
	/// Nearly every handler reaches game.match, game.countdown or game.state_inGame, so game must
	/// be assigned before any message arrives. config must be assigned before _log or the /info
	/// command runs.
	/// </summary>
	public abstract class GameMode : MonoBehaviour {
		
		public Game game;
		/// <summary>
		/// Team enum values cast to int so modes can compare them directly with NetPlayer.team,
		/// which this code treats as an int.
		/// </summary>
		protected const int TEAM_BLUE = (int)Team.TEAM.BLUE, TEAM_RED = (int)Team.TEAM.RED;
		protected const string COLOR_BLUE = Config.color_blue_team, COLOR_RED = Config.color_red_team, objColor = Config.color_orangeText;
		
		/// <summary>
		/// Serializable lets Unity save the options list with the component and show it in the
		/// Inspector.
		/// </summary>
		[System.Serializable]
		public class Option{
			public string id; // id should be the full name (eg. OGATMOD.GameMode_QIX:assists) because is used to send info to the server
			public string name;
			public bool value;
		};
				
		public enum Category {
			COMPETITIVE,
			FUN,
			WIP
		};
		
		/// <summary>
		/// Within this file only modeName (shown by /info) and modeNameShort (the _log prefix) are
		/// read. ModeConfig has no [Serializable], so Unity will not serialize the config field,
		/// and it has to be built in code.
		/// </summary>
		public class ModeConfig{
			public Category modeType;
			
			public bool requirePremium = false;
			public bool requireStandalone = false;
			public bool requireDedicated = false;
			public bool locked = false;
			
			public bool hasKD = true;
			public bool hasTimeLimit = true;
			public bool hasAutoJoin = true;
			public bool hasMaxLives = true;
			public bool hasAutoswap = true;
			public float blueRedRatio = 0.5f;
			public bool quitWhenTeamEmpty = true;
			
			
			
			/// <summary>
			/// These defaults are what /info and _log print when a mode leaves the names unset.
			/// </summary>
			public string modeName = "Unnamed game mode";
			public string modeNameShort = "XXX";
			public string description = string.Empty;
			
			// ex. "matchDurationStr = 1 Life per player\nLast man standing wins\n"
			public string matchDurationStr = string.Empty;
			
			
			public string blueTeamLabel = "Blue";
			public string redTeamLabel = "Red";
		};
		
		[Header("___Game mode___")]
		public ModeConfig config;
		/// <summary>
		/// Used as the objective icon when a small objective message names the icon "?".
		/// </summary>
		public Texture2D tex_question;
		/// <summary>
		/// Layers hit by the line-of-sight ray from a grenade to each player; a collider on a layer
		/// outside this mask cannot shield a player from the blast.
		/// </summary>
		public LayerMask grenadeLayerMask;
		public abstract void LoadConfig();
		
		public List<Option> options = new List<Option>();
		
		// Event called by the Game Object
		public abstract void gm_onInit();
		public virtual void gm_onDestroy() {}
		protected virtual void gm_onPlayerSpawn(NetPlayer np) {}
		
		protected abstract void gm_GUI();
		
		// Event called by the Server Game Object	
		public virtual void S_onMatchStart() {}
		public virtual void S_onShotEnv(NetPlayer shooter) {}
		public virtual void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage) {}
		public virtual void S_onStabEnv(NetPlayer shooter) {}
		public virtual bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage) { return true; }
		public virtual void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim) {}
		public virtual void S_onPlayerJoinMatch(NetPlayer newPlayer) {}
		public virtual void S_onPlayerConnected(NetPlayer newPlayer) {}
		public virtual void S_onPlayerDisconnected(NetPlayer leaver) {}
		/// <summary>
		/// Default behaviour: when time runs out the match is finished and blue is reported as the
		/// winner.
		/// </summary>
		public virtual void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished) { blueTeamWin = true; isFinished = true; }
		public virtual void S_onChatCmd(NetPlayer caller, string cmd) {}
		
		// return true if the message can be processed
		// return false to prevent the Match from processing the message (eg bomb round handles this)
		public virtual bool S_onChatMsg(NetPlayer caller, string cmd) { return false; }
		
		/// <summary>
		/// Receives every message type that S_handleMsgBase does not match, with the three
		/// arguments unchanged.
		/// </summary>
		public virtual void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3) {}
		
		// Event called by the client Game Object
		protected virtual void C_handleMsg(string msgType, string arg1, string arg2, string arg3) {}
		
		// Called to notify a player connection by the GameMode or by the Base
		public void S_onPlayerConnectedBase(NetPlayer newPlayer) {
			// A joining spectator has missed earlier weapon broadcasts, so it is sent one _wpnCur
			// per other player: UID, short item ID and rounds loaded. This is the same format
			// S_handleMsgBase sends on a weapon change.
			if (newPlayer.spectator) {
				foreach (NetPlayer existingPlayer in NetPlayer.players) {
					// The try is per player, so one entry that throws only logs its error and the
					// loop goes on to the next player.
					try {
						if (existingPlayer == newPlayer) {
							continue;
						}
						if (existingPlayer == null) {
							continue;
						}
						if (newPlayer == null) {
							continue;
						}
						if (existingPlayer.weapon == null) {
							continue;
						}
						_sendGameMsgToPlayer(newPlayer, "_wpnCur"
											, existingPlayer.profile.uid
											, getItemID(existingPlayer.weapon.settings.name, true)
											, existingPlayer.weapon.bulletsLeft.val.ToString());
					}
					catch (System.Exception e) {
						Debug.LogError(e.ToString());
						Debug.LogError(e.StackTrace);
					}
				}
			}
			// The mode hook runs for every connecting player, spectator or not, after the weapon
			// sync.
			S_onPlayerConnected(newPlayer);
		}
		
		// Called to notify a chat cmd by the GameMode or by the Base
		// All base commands should start with: /
		public void S_onChatCmd_base(NetPlayer caller, string cmd) {
			Debug.Log("Chat: " + cmd);
			
			// Admin rights exist only on a dedicated server, for the configured admin username or
			// the match's adminUID. On any other server every admin command falls through.
			bool callerIsAdmin = Config.dedicated_server_active
								&& (caller.profile.username == Config.dedicated_admin
								|| game.match.adminUID == caller.profile.uid);
									
			// An admin command from a non-admin does not stop here; it falls to the final else and
			// reaches the mode's S_onChatCmd.
			if (cmd == "/info") {
				_sendServerInfo(caller);
			}
			else if (cmd == "/suicide" && callerIsAdmin) {
				Server.suicide(caller);
			}
			else if (cmd == "/abort" && callerIsAdmin) {
				_sendSysChatMsg("Admin aborted the match", true, true);
				// The match is not ended in this method; only the countdown is cut to 1.
				game.countdown.val = 1f;
			}
			else if (cmd.StartsWith("/setmap ") && callerIsAdmin) {
				// For "/setmap harbor" parts is ["/setmap","harbor"], so mapName is "harbor".
				// Anything after a second space is ignored, and a doubled space gives an empty
				// mapName.
				string[] parts = cmd.Split(' ');
				string mapName = parts[1];
				Server.do_useMap(mapName);
			}
			else if (cmd == "/start" && callerIsAdmin) {
				// startDedicatedMatch is a coroutine, so it is started on the game component and
				// runs over several frames.
				game.StartCoroutine(Server.instance.startDedicatedMatch());
			}
			else {
				S_onChatCmd(caller, cmd);
			}
		}
		
		
		
		// Called to handle message by the GameMode or by the Base
		public void S_handleMsgBase(NetPlayer caller, string msgType, string arg1, string arg2, string arg3) {
			// Respawn order: clear the old spawn index, record the class on the MatchPlayer, pick
			// a free spawn point for the team, tell every peer to spawn the player there, then
			// call the mode hook.
			if (msgType == "_RespawnMe") {
				// remove the last spawn position (we'll need a new one)
				caller.spawnPointIndex.val = -1;
				
				// Records the class index the player is respawning with on their MatchPlayer
				// entry.
				game.match.getPlayerByUID(caller.profile.uid).addClass(caller.getClassIndex());
				
				// Team 0 maps to spawn type 0; any other team value maps to type 1.
				int newSpawnIndex = Server.instance._getFreeSpawnPointIndex((SpawnPoint.PlayerType)(caller.team == 0 ? 0 : 1));
				if (caller == null) {
					return;
				}
				// RPCMode.All runs C_spawn on every peer, server included, with the chosen index
				// so they all agree on where the player appears.
				Server.instance.networkView.RPC("C_spawn", RPCMode.All, caller.networkView.viewID, newSpawnIndex);
				
				gm_onPlayerSpawn(caller);
			}
			else if (msgType == "_Taunt") {
				// Rebroadcast to everyone. The client handler skips the taunt for the player whose
				// own view sent it.
				_sendGameMsgToAll("_Taunt", caller.profile.uid, string.Empty, string.Empty);
			}
			else if (msgType == "_QuickChat") {
				// Only the caller's team receives it; arg1 is the chat text and arrives on clients
				// as arg2.
				_sendGameMsgToTeam(caller.team, "_QuickChat", caller.profile.uid, arg1, string.Empty);
			}
			else if (msgType == "_wpnCh") {
				// arg1 is the slot index, and int.Parse throws on anything that is not a number.
				// The index is stored even when the slot is empty.
				int newWeaponIndex = int.Parse(arg1);
				Weapon toBeEquipped = caller.getWeaponByIndex(newWeaponIndex);
				
				caller.weaponIndex = newWeaponIndex;
				if (toBeEquipped != null) {
					_sendGameMsgToAll("_wpnCur", caller.profile.uid, 
											getItemID(toBeEquipped.settings.name, true),
											toBeEquipped.bulletsLeft.val.ToString());
				}
				else {
					
					// An empty slot is broadcast with an empty item ID and "0" rounds, so the
					// client's int.Parse(arg3) still succeeds.
					_sendGameMsgToAll("_wpnCur", caller.profile.uid, string.Empty, string.Empty+0);
				}
			}
			else if (msgType == "_breakObjBomb") {
				// arg1 is the object UID and arg2 the damage already computed by
				// _throwBombFragment. The server does not write bo.HP here; it only broadcasts the
				// result. Example: HP 50, damage 20 → "30".
				BreakableObject bo = BreakableObject.findByUID(arg1);
				int damageBonus = int.Parse(arg2);
				
				int newHP = bo.HP - damageBonus;
				_sendGameMsgToAll("_breakObjBomb", arg1, newHP.ToString(), string.Empty);
			}	
			else if (msgType == "_breakObjStab") {
				// arg1 is "objectUID|x|z". Damage comes from the caller's current weapon at the
				// current distance, doubled when opt_doubleDamage is on. A weapon with zero damage
				// leaves HP unchanged, but the message is still broadcast so clients play the
				// stab.
				NetPlayer shooter = caller;
				
				string[] parts = arg1.Split('|');
				BreakableObject bo = BreakableObject.findByUID(parts[0]);
				
				float newHP = bo.HP;			
				if (shooter.weapon.settings.damage.val > 0f) {
					float distance = Vector3.Distance(shooter.actor.transform.position, bo.transform.position);
					
					float realDamage = shooter.getWeaponDamage(distance);
					if (game.match.opt_doubleDamage) {
						realDamage *= 2f;
					}
					
					newHP = bo.HP - realDamage;
					
				}
				
				// The (int) cast truncates: HP 40 minus 15.3 gives 24.7 and is sent as "24". arg1
				// is passed on whole so clients can read the hit position.
				_sendGameMsgToAll(msgType, caller.profile.uid, arg1, (int)newHP+"");
			}	
			else if (msgType == "_breakObjShot") {
				// Damage is worked out the same way as for a stab; only the effect clients play
				// differs.
				NetPlayer shooter = caller;
				
				string[] parts = arg1.Split('|');
				BreakableObject bo = BreakableObject.findByUID(parts[0]);
				
				float newHP = bo.HP;
				if (shooter.weapon.settings.damage.val > 0f) {
					float distance = Vector3.Distance(shooter.actor.transform.position, bo.transform.position);
					
					float realDamage = shooter.getWeaponDamage(distance); 
					
					if (game.match.opt_doubleDamage) {
						realDamage *= 2f;
					}
					newHP = bo.HP - realDamage;
				}
				
				_sendGameMsgToAll(msgType, caller.profile.uid, arg1, (int)newHP+"");
			}	
			else if (msgType == "_throw") {
				// received from caller, so not caller, send to all else no-one will get it
				if (!caller.networkView.isMine) {
					// The server's own copy of the ammo count is lowered only when the caller's
					// view is not owned by the server.
					caller.weapon.bulletsLeft.val--;
				}
				// arg1 (the slot index) reaches clients as arg2, where it is parsed as the weapon
				// index.
				_sendGameMsgToAll(msgType, caller.profile.uid, arg1, arg2);
				
				
				// Slot indices 2 to 4 are the gadget slots, so subtracting 2 gives
				// gadget_wpn[0..2]; for example slot 3 empties gadget_wpn[1]. The inventory is
				// then resent so the client drops the item too.
				if (caller.weapon.bulletsLeft.val <= 0) {
					int knifeWeaponIndex = int.Parse(arg1) - 2;
					caller.equip.gadget_wpn[knifeWeaponIndex] = null;
					S_sendInventory(caller);
				}
			}
			else if (msgType == "_grenadeExplosion") {
				// arg1 is the slot index and arg2 the bomb position as "x|y|z".
				_handleGrenadeExplosion(caller, arg1, arg2);
			}
			else if (msgType == "_carHit") {
				_sendGameMsgToAll("_carHit", caller.profile.uid, string.Empty, string.Empty);
			}
			else if (msgType == "_joinMatch") {
				_handleJoinMatch(caller);
			}
			else if (msgType == "_throwHit") {
				S_handleThrowHit(caller, arg1, arg2);
			}
			else if (msgType == "_place") {

				Debug.Log("MI dicono di piazzare un oggetto");
				// Only placeable weapons spawn anything. Network.Instantiate in group 0 creates
				// the object at the caller's position on every peer.
				if(caller.weapon.settings.weaponType == PlayerWeapon.WeaponType.PLACEABLE){

					Transform instance = Network.Instantiate(caller.weapon.settings.instanceObj,caller.actor.transform.position,Quaternion.identity,0) as Transform;

					// AllBuffered also delivers setID to peers that connect later. The ID is this
					// process's instance ID for the object.
					instance.networkView.RPC("setID",RPCMode.AllBuffered,instance.GetInstanceID().ToString());

				}

			}
			else if(msgType == "reload"){
				S_HandleReload(caller, msgType, arg1, arg2,arg3);
			}

			else {
				S_handleMsg(caller, msgType, arg1, arg2, arg3);
			}
		}

		/// <summary>
		/// The player reloading is looked up from arg1, not taken from caller. The fullest backpack
		/// magazine of the weapon's magazine type replaces the loaded rounds, and the rounds left
		/// in the weapon go back to the backpack as a new magazine. Example: 7 rounds left and
		/// magazines of 10, 30 and 30 → the weapon gets 30 from the first 30-round magazine, and
		/// the backpack holds 10, 30 and 7.
		/// </summary>
		private void S_HandleReload(NetPlayer caller, string msgType, string arg1, string arg2, string arg3){
			NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
			int currMaxBullets=0;
			string currMag = np.weapon.settings.magazineType.name;
			Magazine bestMag = null; 
			for(int i=0; i<np.backpack.magazines.Count; i++){
				// Strict > with a start of 0 means empty magazines are never picked and ties keep
				// the earliest one.
				if(np.backpack.magazines[i].settings.name == currMag &&
				   np.backpack.magazines[i].numBullets.val>currMaxBullets){
					bestMag = np.backpack.magazines[i];
					currMaxBullets = bestMag.numBullets.val;
				}
			}

			// With no matching non-empty magazine nothing happens and nothing is sent.
			if(bestMag!=null && bestMag.settings != null){

				Magazine oldMag = new Magazine(np.weapon.settings.magazineType);
				oldMag.numBullets.val = np.weapon.bulletsLeft.val;


				np.weapon.bulletsLeft.val = bestMag.numBullets.val;
				np.backpack.magazines.Remove(bestMag);
				np.backpack.magazines.Add(oldMag);
				// Clients play the reload effect, then the resent inventory brings their equipment
				// and backpack in line.
				_sendGameMsgToAll("showReload",np.profile.uid, string.Empty, string.Empty);
				game.gameMode.S_sendInventory(np);


			}


			
		}
		
		// the damage is the one of the caller's own thrown object here, not the one his message names
		private void S_handleThrowHit(NetPlayer caller, string victimUID, string damageStr) {
			// Takes the first scene object found that is owned by the caller and damages on touch,
			// and sends half of its onHitDamage. Example: 40 → "20". With no such object nothing
			// is sent. The victim's HP is lowered by the _throwHit client handler.
			foreach (Granade thrown in FindObjectsOfType<Granade>()) {
				if (thrown.owner == caller && thrown.damageOnTouch) {
					_sendGameMsgToAll("_throwHit", caller.profile.uid, victimUID, (thrown.onHitDamage/2f).ToString());
					return;
				}
			}
		}
		
		/// <summary>
		/// Players are placed to keep team sizes even: non-spectators are counted, team 0 as blue
		/// and any other value as red. Then the player is unflagged as spectator, added to the
		/// match, and the level and countdown are sent to that connection only.
		/// </summary>
		public void _handleJoinMatch(NetPlayer newPlayer) {
			
			Debug.Log("JOINING MATCH: " + newPlayer.profile.username);
			
			// count the current team sizes
			int blueTeamSize = 0;
			int redTeamSize = 0;
			foreach (NetPlayer np in NetPlayer.players) {
				if (np.spectator) {
					continue;
				}
				if (np.team == 0) {
					blueTeamSize++;
				}
				else {
					redTeamSize++;
				}
			}
			
			// select team
			if (blueTeamSize > redTeamSize) {
				Server.instance.networkView.RPC("C_setTeam", RPCMode.All, newPlayer.networkView.viewID, 1);
			}
			else {
				Server.instance.networkView.RPC("C_setTeam", RPCMode.All, newPlayer.networkView.viewID, 0);
			}
			
			Server.instance.networkView.RPC("C_setSpectator", RPCMode.All, newPlayer.networkView.viewID, false);
			
			// The MatchPlayer carries the identity and session token the match keeps for this
			// player, and its team is copied from newPlayer.team.
			MatchPlayer matchPlayer = new MatchPlayer();
			
			matchPlayer.uid = newPlayer.profile.uid;
			matchPlayer.username = newPlayer.profile.username;
			matchPlayer.public_session_token = newPlayer.profile.public_session_token;
			matchPlayer.team = newPlayer.team;
			
			game.match.addPlayer(matchPlayer);
			
			Server.instance.networkView.RPC("C_startLevel", newPlayer.networkView.owner);
			
			Server.instance.networkView.RPC("C_setCountdown", newPlayer.networkView.owner, game.countdown.val); // The timer needs to start at the same time on all the clients

			// The mode hook runs last, once the player is in the match and the level start is on
			// its way.
			S_onPlayerJoinMatch(newPlayer);
		}
		
		/// <summary>
		/// Casts one 10 m fragment ray. Every collider tagged BreakableObject along it, not only
		/// the first, gets damage scaled by the weapon's distance curve. The damage is sent to the
		/// server as _breakObjBomb from the local NetPlayer.
		/// </summary>
		private void _throwBombFragment(Ray ray, RENNOTIA.OGAT.NetPlayer caller, int weaponIndex) {
		
			Weapon bomb = null;
			// Slot indices 0 to 4 map to primary, secondary and the three gadget weapons; any
			// other index leaves bomb null.
			if (weaponIndex == 0) {
				bomb = caller.equip.weapon_primary;
			}
			if (weaponIndex == 1) {
				bomb = caller.equip.weapon_secondary;
			}
			if (weaponIndex == 2) {
				bomb = caller.equip.gadget_wpn[0];
			}
			if (weaponIndex == 3) {
				bomb = caller.equip.gadget_wpn[1];
			}
			if (weaponIndex == 4) {
				bomb = caller.equip.gadget_wpn[2];
			}
		
			float bombDamage = bomb.settings.damage.val;
		
			Debug.DrawRay(ray.origin, ray.direction, Color.cyan, 15f);
			RaycastHit[] hitInfos = Physics.RaycastAll(ray, 10f);
			foreach (RaycastHit hitInfo in hitInfos) {
				Debug.DrawRay(ray.origin, ray.direction, Color.red, 15f);
				
			
				if (hitInfo.collider.CompareTag("BreakableObject")) {
					// The curve is read at the hit distance and clamped to 0..1. Example: damage
					// 100 and curve value 0.5 at 4 m → 50, sent as an integer.
					float bombDistanceFactor = Mathf.Clamp01(bomb.settings.damageByDistance.Evaluate(hitInfo.distance));
					float finalDamage = bombDamage * bombDistanceFactor;
					// The tagged collider sits on a child object; the BreakableObject component is
					// looked up on its parent.
					BreakableObject bo = hitInfo.collider.transform.parent.GetComponent<BreakableObject>();
				
					Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_breakObjBomb", bo.UID, ((int)finalDamage).ToString(), string.Empty);
				}
			
			}
			
		}
		
		/// <summary>
		/// Resolves a grenade on the server. Nine fragment rays hit breakable objects; then each
		/// living, non-spectating player who can be seen from the blast takes distance-scaled
		/// damage, and stats, HP and deaths follow.
		/// </summary>
		private void _handleGrenadeExplosion(NetPlayer caller, string arg1, string arg2) {
			int weaponIndex = int.Parse(arg1);
			
			PlayerWeapon weapon = null;
			if (weaponIndex == 0) {
				weapon = caller.equip.weapon_primary.settings;
			}
			if (weaponIndex == 1) {
				weapon = caller.equip.weapon_secondary.settings;
			}
			if (weaponIndex == 2) {
				weapon = caller.equip.gadget_wpn[0].settings;
			}
			if (weaponIndex == 3) {
				weapon = caller.equip.gadget_wpn[1].settings;
			}
			if (weaponIndex == 4) {
				weapon = caller.equip.gadget_wpn[2].settings;
			}
			
			
			float bombDamage = weapon.damage.val;
			
			string[] parts = arg2.Split('|');
			// float.Parse throws unless arg2 has three numeric parts split by '|'.
			Vector3 bombPosition = new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
			Vector3 explosionCenter = bombPosition + new Vector3(0f, 1f, 0f);
			// The zero direction is a placeholder; every cast below sets its own direction first.
			Ray ray = new Ray(explosionCenter, Vector3.zero); // SPHERE of 10m
			
			// cast the fragments
			ray.direction = new Vector3(0f, 0f, 1f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(1f, 0f, 1f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(1f, 0f, 0f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(1f, 0f, -1f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(0f, 0f, -1f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(-1f, 0f, -1f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(-1f, 0f, 0f);
			_throwBombFragment(ray, caller, weaponIndex);
			ray.direction = new Vector3(-1f, 0f, 1f);
			_throwBombFragment(ray, caller, weaponIndex);
			
			// The ninth ray starts 0.5 m below the bomb and points straight up.
			ray.origin = bombPosition + new Vector3(0f, -0.5f, 0f);
			ray.direction = new Vector3(0f, 1f, 0f);
			_throwBombFragment(ray, caller, weaponIndex);
			
			int actorLayer = LayerMask.NameToLayer("actors");
			
			foreach (NetPlayer np in NetPlayer.players) {
				if (np.spectator) {
					continue;
				}

				// Players at 1 HP or less count as dead, the same threshold that triggers death
				// below.
				if (np.hp <= 1f) {
					continue;
				}
				// Aiming at a point 1 m above the actor's origin, which the existing note takes as
				// the body centre, rather than at the feet.
				Vector3 actorPos = np.actor.transform.position + new Vector3(0f, 1f, 0f); // center of the body
				Vector3 rayDir = actorPos - explosionCenter;
				RaycastHit[] hitInfos = Physics.RaycastAll(explosionCenter, rayDir.normalized, 15f, (int)grenadeLayerMask);
				
				RaycastHit closestActorHit = new RaycastHit();
				closestActorHit.distance = float.PositiveInfinity;
				foreach (RaycastHit hitInfo in hitInfos) {
					// Trigger colliders never block the blast.
					if (hitInfo.collider.isTrigger) {
						continue;
					}
					
					// Other players' actors are ignored, so standing behind someone does not
					// protect a player.
					if (hitInfo.collider.gameObject.layer == actorLayer
						&& hitInfo.collider.GetComponent<Actor>().netPlayer != np) {
						
						continue;
					}
					// RaycastAll does not return hits in distance order, so the nearest remaining
					// hit is tracked by hand. If a wall is nearer than the target's actor, the
					// wall is the closest hit and the target takes no damage.
					if (hitInfo.distance < closestActorHit.distance) {
						closestActorHit = hitInfo;
					}
					
					// for debug only
					Debug.DrawLine(explosionCenter, hitInfo.point, Color.blue, 10f);
				}
				
				// Targets farther than 15 m produce no hit at all and take no damage.
				if (closestActorHit.collider != null && closestActorHit.collider.gameObject.layer == actorLayer) {
					
					Actor targetActor = closestActorHit.collider.GetComponent<RENNOTIA.OGAT.Actor>();
					if (targetActor.netPlayer == np) {
						// Example: weapon damage 80 and curve value 0.75 at 3 m → 60 damage.
						float bombDistanceFactor = Mathf.Clamp01(weapon.damageByDistance.Evaluate(closestActorHit.distance));
						float finalDamage = bombDamage * bombDistanceFactor;
						
						MatchPlayer targetMatchPlayer = game.match.getPlayerByUID(np.profile.uid);
						MatchPlayer killerMatchPlayer = game.match.getPlayerByUID(caller.profile.uid);
						
						// A grenade that hurts its own thrower adds the same amount to both of
						// that player's stats.
						killerMatchPlayer.stat_damageCaused += finalDamage;
						targetMatchPlayer.stat_damageTaken += finalDamage;
						
						if (finalDamage > 0f) {
							_sendGameMsgToPlayer(np, "_pain", "1", string.Empty, string.Empty); // notify that it's time to feel some pain
							
							// the server knows the truth
							np.hp = Mathf.Clamp(np.hp - finalDamage, 0f, np.maxHP);
							
							// update the players
							Server.instance.networkView.RPC("C_newHP", RPCMode.All, np.networkView.viewID, np.hp);
							
							if (np.hp <= 1f) {
								Server.death(caller, np);
							}
						}
					}
				}
			}
			
		}
		
		
		
		
		
		
		// Called to handle a message by the GameMode or by the Base
		public void C_handleMsg_base(string msgType, string arg1, string arg2, string arg3) {
			// Sets the local player's pain to the number sent; the grenade code sends "1".
			if (msgType == "_pain") {
				NetPlayer.myNetPlayer.pain = float.Parse(arg1);
			}
			else if (msgType == "_SetMatchObjMsg") {
				// arg1 is the coloured objective text and arg2 the duration in seconds; an empty
				// arg2 falls back to 10, the same default the team overload of
				// setMatchObjectiveMsg uses.
				string objText_color = arg1;
				float duration = 10f;
				if (arg2 != string.Empty) {
					duration = float.Parse(arg2);
				}
				MatchObjectiveUI mobjUI = game.state_inGame.GetComponent<MatchObjectiveUI>();
				mobjUI.setObjectiveText(objText_color, duration);
			}
			else if (msgType == "_SetMatchObjSmallMsg") {
				string text = arg1;
				string iconName = arg2;
				MatchObjectiveUI mobjUI = game.state_inGame.GetComponent<MatchObjectiveUI>();
				mobjUI.setSmallObjText(text);
				mobjUI.icon = null;
				
				// The icon comes from thief-objective targets whose param1 equals iconName, and
				// the last match wins. "?" then overrides it with tex_question. With no match the
				// icon stays null.
				List<InteractiveObjectTarget> targets = _getThiefTargets();
				foreach (InteractiveObjectTarget iot in targets) {
					if (iot.param1 == iconName) {
						mobjUI.icon = iot.icon;
					}
				}
				
				if (iconName == "?") {
					mobjUI.icon = tex_question;
				}
			}
			else if (msgType == "_ShowRespawnInfo") {
				// arg1 is the killer's UID and arg2 the respawn countdown in seconds. The killer's
				// account label is shown only when the account type is not empty.
				NetPlayer killer = NetPlayer.findNetPlayerByUID(arg1);
				float respawnCountdown = float.Parse(arg2);

				NetPlayer.myNetPlayer.respawnCountdown = respawnCountdown;
				
				RespawnUI respawnUI = (FindObjectOfType(typeof(RespawnUI)) as RespawnUI);
				if (killer.profile.accountType != string.Empty) {
					respawnUI.showRespawnMessage(killer.profile.username, killer.profile.accountTypePretty, killer.profile.avatarIndex);
				}
				else {
					respawnUI.showRespawnMessage(killer.profile.username, string.Empty, killer.profile.avatarIndex);
				}
			}
			else if (msgType == "_CanRespawn") {
				RespawnUI respawnUI = (FindObjectOfType(typeof(RespawnUI)) as RespawnUI);
				// While class selection is open the player is only marked as allowed to respawn.
				// Otherwise the selected class and skin are applied and _RespawnMe is sent, which
				// S_handleMsgBase answers.
				if (game.state_inGame.classSelection.enabled) {
					// Probable cause: the player is dead but he is still choosing the class (do NOT respawn)
					respawnUI.canRespawn = true;
				}
				else {
					respawnUI.enabled = false;
					
					// before respawning we need to set the class (previously done in the class selection screen)
					Server.setClassIndex(NetPlayer.myNetPlayer, game.state_inGame.classSelection.selectedClassIndex, game.state_inGame.classSelection.selectedSkinIndex);
					
					// end of class setting
					_sendGameMsgToServer(NetPlayer.myNetPlayer, "_RespawnMe", string.Empty, string.Empty, string.Empty);
				}
			}
			else if (msgType == "_Taunt") {
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				// The sender's own NetPlayer is skipped; the taunt is shown for other players
				// only.
				if (np.networkView.isMine) {
					return;
				}
				np.showTaunt();
			}
			else if (msgType == "_QuickChat") {
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				np.setTeamChatMsg(arg2, true);
			}
			else if (msgType == "_wpnCh") {
				// S_handleMsgBase never sends _wpnCh; weapon changes arrive as _wpnCur.
				Debug.LogError("[DEPRECATED] WPN INDEX CHANGE: " + arg2);
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				if (np != null && !np.networkView.isMine) {
					np.setCurrentWeaponIndex(int.Parse(arg2));
				}
			}
			else if (msgType == "_wpnCur") {
				// arg2 is the short item ID and arg3 the rounds loaded. The local player's own
				// weapon is not overwritten, but magazines available are refreshed for any player
				// found.
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				if (np != null) {
					if (!np.networkView.isMine) {
						np.setCurrentWeapon(arg2, int.Parse(arg3));
					}
					np.updateMagazinesAvailable();
				}
			}
			
			else if (msgType == "_breakObjBomb") {
				BreakableObject bo = BreakableObject.findByUID(arg1);
				int newHP = int.Parse(arg2);
				
				bo.HP = newHP;
				
				// An object at 1 HP or less counts as broken.
				if (bo.HP <= 1) {
					bo.showBroken();
				}
			}
			
			else if (msgType == "_breakObjStab") {
				// arg2 is "objectUID|x|z" and arg3 the new HP. Only peers that do not own the
				// shooter's view replay the stab, at (x, 0, z).
				NetPlayer shooter = NetPlayer.findNetPlayerByUID(arg1);
				
				string[] parts = arg2.Split('|');
				BreakableObject bo = BreakableObject.findByUID(parts[0]);
				
				if (!shooter.networkView.isMine) {
					Vector3 shotPosition = new Vector3(float.Parse(parts[1]), 0f, float.Parse(parts[2]));
					shooter.showPlayerStab(shooter, null, shotPosition);
				}
				
				
				bo.HP = int.Parse(arg3);
				if (bo.HP <= 1) {
					bo.showBroken();
				}
				
				
			}
			
			else if (msgType == "_breakObjShot") {
				// Same layout as _breakObjStab, but the environment shot effect is played.
				NetPlayer shooter = NetPlayer.findNetPlayerByUID(arg1);
				
				string[] parts = arg2.Split('|');
				BreakableObject bo = BreakableObject.findByUID(parts[0]);
				
				if (!shooter.networkView.isMine) {
					Vector3 shotPosition = new Vector3(float.Parse(parts[1]), 0f, float.Parse(parts[2]));
					shooter.showEnvShot(shotPosition);
				}
				
				bo.HP = int.Parse(arg3);
				if (bo.HP <= 1) {
					bo.showBroken();
				}
			}
			
			else if (msgType == "_brokenObj") {
				// Breaks the object outright, with no HP value.
				BreakableObject bo = BreakableObject.findByUID(arg1);
				bo.showBroken();
			}
			
			
			else if (msgType == "_setSpectator") {
				// _respawnPlayer sends this when a player has run out of respawns. If it is the
				// local player, the camera switches to following the first player.
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				
				np.spectator = true;
				
				if (np.networkView.isMine) {
					PlayerCamera.instance.spectator_selectFirstPlayer();
				}
			}
			
			else if (msgType == "_playerScore") {
				
				if (!Network.isServer) { // Only clients store the received score
					
					NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
					np.score = float.Parse(arg2);
					
				}

				// The match's player list is re-sorted on every peer, server included, after each
				// score update.
				game.match.players.Sort();	
			
			}
			else if (msgType == "_throw")
			{
				
				int weaponIndex = int.Parse(arg2);
				
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				
				// The thrower's own view is skipped; other players see the knife attack and hear
				// the current weapon's sound.
				if (np.networkView.isMine) {
					return;
				}
				
				np.actor.doKnifeAttack();
				
				ActorSFX sfx = np.GetComponentInChildren<ActorSFX>();

				sfx.playGunshot(np.weapon.settings);
				
				
			}
			else if (msgType == "_carHit") {
				NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
				
				// HP was just set to 0, so the death branch always runs, with the player recorded
				// as their own killer.
				np.hp = 0;
				Server.instance.networkView.RPC("C_newHP", RPCMode.All, np.networkView.viewID, np.hp);
				if(np.hp <= 1f) {
					Server.death(np, np);
				}
				
			}
			else if (msgType == "_throwHit")
			{
				// Every receiver lowers the victim's HP by the sent damage, but only the server
				// broadcasts the result and triggers death at 1 HP or less.
				NetPlayer attacker = NetPlayer.findNetPlayerByUID(arg1);
				NetPlayer victim = NetPlayer.findNetPlayerByUID(arg2);
				float damage = float.Parse(arg3);
				
				victim.hp -= damage;
				
				if (Network.isServer) {
					Server.instance.networkView.RPC("C_newHP", RPCMode.All, victim.networkView.viewID, victim.hp);

					if(victim.hp <= 1f) {
						Server.death(attacker, victim);
					}
				}
			}
			else if(msgType == "showReload")
			{
				NetPlayer caller = NetPlayer.findNetPlayerByUID(arg1);

				caller.showReload();
				
			}
			else if (msgType == "pInfo") {
				// arg1 is "uid|shots|shotsOnTarget|kills|deaths|damageCaused|damageTaken", read in
				// that order by pos. The damage fields are parsed as int, so "55.5" throws.
				// Example: "u1|10|4|2|1|55|30".
				string[] parts = arg1.Split('|');
				Match match = game.match;
				int pos = 0;
				
				string uid = parts[pos++];
				
				MatchPlayer mp = match.getPlayerByUID(uid);
				if (mp == null) {
					Debug.LogError("can't find UID in MatchPlayers: " + uid);
					return;
				}
				mp.stat_nShots = int.Parse(parts[pos++]);
				mp.stat_nShotsOnTarget = int.Parse(parts[pos++]);
				
				mp.stat_kills = int.Parse(parts[pos++]);
				mp.stat_deaths = int.Parse(parts[pos++]);
				
				mp.stat_damageCaused = int.Parse(parts[pos++]);
				mp.stat_damageTaken = int.Parse(parts[pos++]);
			}
			else if (msgType == "inv") {
				// arg2 is a payload built by S_sendInventory: "equip" loads the equipment string
				// and "bag" the backpack string.
				if (arg1 == "equip") {
					NetPlayer.myNetPlayer.equip.load(arg2);
				}
				if (arg1 == "bag") {
					NetPlayer.myNetPlayer.backpack.load(arg2);
				}
				NetPlayer.myNetPlayer.updateMagazinesAvailable();
			}
			else {
				C_handleMsg(msgType, arg1, arg2, arg3);
			}
		}
		
		
		
		
		/// <summary>
		/// A team value of -1 sends to every client; _sendGameMsgToTeam passes a real team index
		/// instead.
		/// </summary>
		protected void _sendGameMsgToAll(string msgType, string arg1, string arg2, string arg3) {
			Server.sendGameMsgToClients(-1, msgType, arg1, arg2, arg3);
		}
		protected void _sendGameMsgToTeam(int team, string msgType, string arg1, string arg2, string arg3) {
			Server.sendGameMsgToClients(team, msgType, arg1, arg2, arg3);
		}
		protected void _sendGameMsgToPlayer(NetPlayer player, string msgType, string arg1, string arg2, string arg3) {
			Server.sendGameMsgToPlayer(player, msgType, arg1, arg2, arg3);
		}
		protected void _sendGameMsgToServer(NetPlayer caller, string msgType, string arg1, string arg2, string arg3) {
			Server.sendGameMsgToServer(caller, msgType, arg1, arg2, arg3);
		}
		
		protected void _log(string text) {
			Debug.Log(config.modeNameShort + " " + text);
		}
		
		/// <summary>
		/// Spectators are ignored. A maxRespawns of 0 means no limit; otherwise, with a limit of 3
		/// and nRespawns already 3, the player becomes a spectator for everyone. This method does
		/// not increment nRespawns.
		/// </summary>
		protected void _respawnPlayer(NetPlayer deadPlayer, NetPlayer killer) {
			if (deadPlayer.team == (int)Team.TEAM.SPECTATOR) {
				return;
			}
			Match match = game.match;

			if (match.maxRespawns.val != 0 && deadPlayer.nRespawns.val >= match.maxRespawns.val) {
				// That's it for this player! (player still connected but cannot respawn anymore)
				_sendGameMsgToAll("_setSpectator", deadPlayer.profile.uid, string.Empty, string.Empty);
			}
			else {
				// teams have 2 different respawn times
				if (deadPlayer.team == (int)Team.TEAM.BLUE) {
					// Blue uses blue's respawn time; any other team gets red's.
					deadPlayer.respawnCountdown = game.match.respawnTime_blue.val;
				} else {
					deadPlayer.respawnCountdown = game.match.respawnTime_red.val;
				}
				
				_sendGameMsgToPlayer(deadPlayer, "_ShowRespawnInfo", killer.profile.uid, deadPlayer.respawnCountdown.ToString(), string.Empty);
			}
		}
		
		protected void _sendSysChatMsg(string message, bool toBlueTeam, bool toRedTeam) {
			Server.instance.sendSystemChatMsg(message, toRedTeam, toBlueTeam);
		}
		protected void _sendSysChatMsg(string message, NetPlayer targetPlayer) {
			// The local player's line goes straight into the chat; any other player gets it
			// through a C_sysMsg RPC to their own connection.
			if (NetPlayer.myNetPlayer == targetPlayer) {
				game.GetComponent<Chat>().addLine(
									-1,
									string.Empty,
									message,
									false);
			} else {
				Server.instance.networkView.RPC("C_sysMsg",
									targetPlayer.networkView.owner,
									message);
			}
		}
		
		/// <summary>
		/// Only a team match is checked, so dead players are included and spectators are left out.
		/// </summary>
		protected List<NetPlayer> _getBluePlayers() {
			List<NetPlayer> result = new List<NetPlayer>();
			foreach (NetPlayer np in NetPlayer.players) {
				if (np.team == (int)Team.TEAM.BLUE) {
					result.Add(np);
				}
			}
			return result;
		}
		
		protected List<NetPlayer> _getRedPlayers() {
			List<NetPlayer> result = new List<NetPlayer>();
			foreach (NetPlayer np in NetPlayer.players) {
				if (np.team == (int)Team.TEAM.RED) {
					result.Add(np);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Searches the whole scene on every call; the client's small-objective handler calls it
		/// once per message.
		/// </summary>
		protected List<InteractiveObjectTarget> _getThiefTargets() {
			List<InteractiveObjectTarget> result = new List<InteractiveObjectTarget>();
			
			InteractiveObjectTarget[] targets = FindObjectsOfType(typeof(InteractiveObjectTarget)) as InteractiveObjectTarget[];
			foreach (InteractiveObjectTarget IOT in targets) {
				if (IOT.action == InteractiveObjectTarget.Action.THIEF_OBJECTIVE) {
					result.Add(IOT);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Throws when no area has the UID instead of returning null, so callers must catch it or
		/// pass a UID that exists.
		/// </summary>
		protected BombArea _findBombArea(string areaUID) {
			BombArea[] bombAreas = FindObjectsOfType(typeof(BombArea)) as BombArea[];
			foreach (BombArea ba in bombAreas) {
				if (ba.UID == areaUID) {
					return ba;
				}
			}
			
			throw new System.Exception("BombArea not found with ID: " + areaUID);
		}
		
		protected void endMatch(bool blueTeamWin) {
			Server.endMatch(blueTeamWin);
		}
		
		/// <summary>
		/// Adds one win to the scoring team, then rebroadcasts kills, deaths and level.
		/// </summary>
		protected void _addTeamScore(bool blueTeamScored) {
			if (blueTeamScored) {
				game.match.nWin_blue.val++;
			} else {
				game.match.nWin_red.val++;
			}
			Server.instance.broadcastPlayerKillsDeathsLevel();
		}
		
		
		
		protected void setMatchObjectiveMsg(NetPlayer player, string msg_color, float duration) {
			_sendGameMsgToPlayer(player, "_SetMatchObjMsg", msg_color, duration.ToString(), string.Empty);
		}
		/// <summary>
		/// Defaults to a 10 s display. The player overload has no default and always sends the
		/// duration given.
		/// </summary>
		protected void setMatchObjectiveMsg(int team, string msg_color, float duration = 10f) {
			_sendGameMsgToTeam(team, "_SetMatchObjMsg", msg_color, duration.ToString(), string.Empty);
		}
		protected void setMatchObjectiveSmallMsg(NetPlayer player, string msg_color, string iconName) {
			_sendGameMsgToPlayer(player, "_SetMatchObjSmallMsg", msg_color, iconName, string.Empty);
		}
		protected void setMatchObjectiveSmallMsg(int team, string msg_color, string iconName = "") {
			_sendGameMsgToTeam(team, "_SetMatchObjSmallMsg", msg_color, iconName, string.Empty);
		}
		
		/// <summary>
		/// Zeroes every score on the server and sends each zero to all clients, which store it and
		/// re-sort.
		/// </summary>
		protected void _cleanPlayerScore() {
			foreach (NetPlayer np in NetPlayer.players) {
				np.score = 0;
				_sendGameMsgToAll("_playerScore", np.profile.uid, np.score.ToString(), string.Empty);
			}
		}
		
		
		/// <summary>
		/// The label strings are cached because OnGUI can run several times per frame. They are
		/// rebuilt only when a score changes.
		/// </summary>
		private string score_blue_color = string.Empty;
		private string score_blue_black = string.Empty;
		private string score_red_color = string.Empty;
		private string score_red_black = string.Empty;
		
		/// <summary>
		/// -1000 differs from any real score, so the first call always builds the strings.
		/// </summary>
		private int score_blue_last = -1000;
		private int score_red_last = -1000;
		
		
		protected void _drawScore(int scoreBlue, int scoreRed) {
			if (score_blue_last != scoreBlue || score_red_last != scoreRed) {
				// Scores 3 and 5 give a coloured "3 -" and a coloured "5". The uncoloured copies
				// are drawn first as a black shadow.
				score_blue_color = string.Format("<color={0}>{1}</color> -", "#2663a4", scoreBlue);
				score_blue_black = Utils.getUncoloredString(score_blue_color);
				score_red_color = string.Format("<color={0}>{1}</color>", "#cc3431", scoreRed);
				score_red_black = Utils.getUncoloredString(score_red_color);
				
				score_blue_last = scoreBlue;
				score_red_last = scoreRed;
			}
			
			
			
			// A fixed 90×26 box near the top-left corner, drawn at 75% opacity as the background.
			Rect rect = new Rect(5f, 5f, 90f, 26f);
			
			GUI.color = new Color(1f, 1f, 1f, 0.75f);
			GUI.Label(rect, string.Empty, "Time left bg");
			GUI.color = Color.white;
			
			Rect rect1 = rect;
			rect1.x -= 5f;
			Rect rect2 = rect;
			rect2.x += 12f;
			
			// A black pass 2 px down and right, then a white pass at the original spot, gives the
			// text a drop shadow. The blue part sits 5 px left of the box and the red part 12 px
			// right.
			rect1.x += 2f;
			rect1.y += 2f;
			GUI.color = Color.black;
			GUI.Label(rect1, score_blue_black, "Time left min");
			rect2.x += 2f;
			rect2.y += 2f;
			GUI.Label(rect2, score_red_black, "Time left secs");
			
			rect1.x -= 2f;
			rect1.y -= 2f;
			GUI.color = Color.white;
			GUI.Label(rect1, score_blue_color, "Time left min");
			rect2.x -= 2f;
			rect2.y -= 2f;
			GUI.Label(rect2, score_red_color, "Time left secs");
		}
		
		
		
		private void _sendServerInfo(NetPlayer caller) {
			_sendSysChatMsg(string.Format("OGAT server r{0}.{1}",
												NetworkGame.instance.versionInfoPrefab.revisionNumber,
												NetworkGame.instance.versionInfoPrefab.micro),
												caller);
			
			_sendSysChatMsg(string.Format("OS: {0}",
												SystemInfo.operatingSystem),
												caller);
			
			_sendSysChatMsg(string.Format("Num matches: {0}",
												Server.instance.numMatches),
												caller);
			
			_sendSysChatMsg(string.Format("Server time (UTC): {0}",
												System.DateTime.UtcNow.ToString()),
												caller);
			
			// Example: 3725 s → hours 1, minutes 62 % 60 = 2, seconds 5, shown as "01:02:05".
			// Hours do not wrap, so 30 hours shows as "30".
			float uptimeSeconds = Time.realtimeSinceStartup - Server.instance.startTime;
			int hours = (int)(uptimeSeconds / 3600f);
			int minutes = (int)(uptimeSeconds / 60f) % 60;
			int seconds = (int)uptimeSeconds % 60;
			_sendSysChatMsg(string.Format("Uptime: {0:00}:{1:00}:{2:00}",
												hours,
												minutes,
												seconds),
												caller);
			
			if (Config.dedicated_server_active) {
				// Only the Hours, Minutes and Seconds of the span are shown, so whole days drop
				// out. After the shutdown time has passed, the parts are negative.
				System.TimeSpan delta = Config.dedicated_shutdownDate.Subtract(System.DateTime.UtcNow);
				_sendSysChatMsg(string.Format("Restarting in: {0:00}:{1:00}:{2:00}",
													delta.Hours,
													delta.Minutes,
													delta.Seconds),
													caller);
			}
			
			
			
			_sendSysChatMsg(string.Format("Gamemode: {0} - Map: {1}",
												config.modeName,
												Application.loadedLevelName),
												caller);
			
			
			// A collection runs first, and GetTotalMemory(true) collects again, so the figure
			// leaves out garbage that is already unreachable.
			System.GC.Collect();
			_sendSysChatMsg(string.Format("[STATS] Mem: {0} KiB",
												System.GC.GetTotalMemory(true)/1000L),
												caller);
			
			// Counts the active objects of every kind found in the scene.
			long n = FindObjectsOfType(typeof(Object)).Length;
			_sendSysChatMsg(string.Format("[STATS] Objects: {0}", n), caller);
			
			_sendSysChatMsg("State: " + game.currentState.ToString(), caller);
		}
		
		
		/// <summary>
		/// Reduces an item name to a short ID. Known prefixes and suffixes are removed (anywhere in
		/// the name, since Replace is used), the text is cut at the first space and the rest is
		/// parsed as an integer. With withCategory a letter is put in front. Example: "WPN_12" →
		/// "12" → "W12"; "WPN_5_PL" → "WP5"; "RES_7_MAG" → "M7", because _MAG replaces any earlier
		/// letter.
		/// </summary>
		public static string getItemID(string fullname, bool withCategory) {
			// for testing purpose (the Character Customizer)
			if (fullname.Contains("template")) {
				return fullname;
			}
			
			string shortName = fullname;
			try {
				shortName = shortName.Replace("WPN_", string.Empty);
				shortName = shortName.Replace("CONS_", string.Empty);
				shortName = shortName.Replace("FOOD_", string.Empty);
				shortName = shortName.Replace("RES_", string.Empty);
				shortName = shortName.Replace("_MAG", string.Empty);
				shortName = shortName.Replace("_PL", string.Empty);
				shortName = shortName.Replace("PL_", string.Empty);
				if (shortName.IndexOf(" ") != -1) {
					shortName = shortName.Substring(0, shortName.IndexOf(" "));
				}
				
				
				int shortNameIndex = int.Parse(shortName); // fail here to return an ID for testing purpose
				
				shortName = string.Empty;
				if (withCategory) {
					if (fullname.StartsWith("WPN_")) {
						shortName = "W";
					}
					if (fullname.StartsWith("CONS_")) {
						shortName = "C";
					}
					if (fullname.StartsWith("FOOD_")) {
						shortName = "F";
					}
					if (fullname.StartsWith("RES_")) {
						shortName = "R";
					}
					if (fullname.Contains("_MAG")) {
						shortName = "M";
					}
					if (fullname.Contains("_PL")) {
						shortName += "P";
					}
					if (fullname.Contains("PL_")) {
						shortName += "P";
					}
				}
				shortName += shortNameIndex;
				
			} catch (System.Exception ex) {
				Debug.LogError(ex);
				Debug.LogWarning("Fullname: " + fullname);
				Debug.LogWarning("SHORTNAME: '" + shortName + "'\t " + fullname);
				Debug.LogWarning(ex.StackTrace);
			}
			return shortName;
		}
		
		/// <summary>
		/// The equipment string is "primary,rounds|secondary,rounds|slot0|slot1|slot2|", and an
		/// empty slot leaves nothing between its pipes. A slot holding both a consumable and a
		/// weapon puts the two IDs together with no separator. Example: "W3,30|W7,12|C2|W9,1||".
		/// </summary>
		public void S_sendInventory(NetPlayer np) {
			InventoryBag backpack = np.backpack;
			
			string eq = string.Empty;
			if (np.equip.weapon_primary != null && np.equip.weapon_primary.settings != null) {
				eq += getItemID(np.equip.weapon_primary.settings.name, true) + "," + np.equip.weapon_primary.bulletsLeft.val;
			}
			eq += "|";
			if (np.equip.weapon_secondary != null && np.equip.weapon_secondary.settings != null) {
				eq += getItemID(np.equip.weapon_secondary.settings.name, true) + "," + np.equip.weapon_secondary.bulletsLeft.val;
			}
			eq += "|";
			for (int i = 0; i < 3; i++) {
				if (np.equip.gadget_cons[i] != null && np.equip.gadget_cons[i].settings != null) {
					eq += getItemID(np.equip.gadget_cons[i].settings.name, true);
				}
				if (np.equip.gadget_wpn[i] != null && np.equip.gadget_wpn[i].settings != null) {
					eq += getItemID(np.equip.gadget_wpn[i].settings.name, true) + "," + np.equip.gadget_wpn[i].bulletsLeft.val;
				}
				eq += "|";
			}
			
			_sendGameMsgToPlayer(np, "inv", "equip", eq, string.Empty);
			
			// The backpack goes in a second message, in the format its own save produces, and the
			// client loads it with backpack.load.
			string bag = backpack.save();
			_sendGameMsgToPlayer(np, "inv", "bag", bag, string.Empty);
		}
		
		
		/// <summary>
		/// Unity calls this during GUI events. It draws nothing on a dedicated server, outside the
		/// in-game state or in no-HUD mode. A depth of 100 puts it behind GUI drawn with a lower
		/// depth.
		/// </summary>
		private void OnGUI() {
			if (Config.dedicated_server_active) {
				return;
			}
			
			if (game.currentState != game.state_inGame) {
				return;
			}
			if (game.noHUDMode) {
				return;
			}
			
			// initialize GUI
			GUI.depth = 100;
			GUI.skin = game.guiSkin;
			
			gm_GUI();
		}
		
		public virtual void OnEnableInGameGUI() {
			
		}
		
		public virtual void OnDisableInGameGUI() {
			
		}
	}
}
