/*
 * Drives the local player's character: loading and recolouring its model, muzzle-flash and trail
 * visuals, the spotlight, reloading and attacks. doShot is the attack entry point. It checks
 * weapon type, ammo, and the reload and fire-rate timers, then aims with computeAttackDir and
 * rejects shots blocked by a close wall. Next it adds spread, spends a round, and then throws,
 * places, or raycasts and reports the nearest hit to Server while showing it locally. shotDir and
 * shotHitPos pass results between these steps, and lastReloadTime links doReload to doShot.
 */
using UnityEngine;
using RENNOTIA.Util;
using RENNOTIA.OGAT.State;

namespace RENNOTIA.OGAT {
	public class LocalPlayer : MonoBehaviour {
		/// <summary>
		/// Uniform scale applied to each model loaded by loadCharacterModel.
		/// </summary>
		public float model_scaling = 1.2f;
		public Light spotlight;
		public SphereCollider weaponCollider;
		public Light pointlight;
		public Material mat_guard;
		public Material mat_guard_outline;
		public Material mat_thief;
		public Material mat_thief_outline;
		public Light muzzleFlashLight;
		/// <summary>
		/// Seconds the flash and trail stay visible; showMuzzleFlash sets it to 0.05 and Update
		/// counts it down.
		/// </summary>
		public float muzzleTime = 0;
		/// <summary>
		/// Layers the pointer ray may hit when computeAttackDir picks an aim point.
		/// </summary>
		public LayerMask pointerLayerMask;

		/// <summary>
		/// Unit aim direction set by computeAttackDir, which doShot then shifts sideways for
		/// spread; the stab, throw and wall checks read it.
		/// </summary>
		public Vector3 shotDir = Vector3.zero;
		/// <summary>
		/// Nearest non-trigger hit point of the last shot or stab, or a point 30 units along
		/// shotDir when a shot hits nothing.
		/// </summary>
		public Vector3 shotHitPos = Vector3.zero;
		/// <summary>
		/// Realtime at which the last reload began; doShot refuses to fire until reloadTime has
		/// passed since then.
		/// </summary>
		[HideInInspector] public SafeFloat lastReloadTime = new SafeFloat(0);

		public LineRenderer bulletTrail;
		public Transform blood;
		public SkinnedMeshRenderer playerSkinnedMesh;
		public RuntimeAnimatorController animController;
		public PlayerInput playerInput;

		/// <summary>
		/// When false, Update leaves the muzzle light as it is, so only the trail changes.
		/// </summary>
		bool showMuzzle = true;
		/// <summary>
		/// Starts a 0.05-second flash, with the trail running from a muzzle point 1.5 up, 0.5
		/// forward and 0.2 right of the player to bulletHitPos.
		/// </summary>
		public void showMuzzleFlash(Vector3 bulletHitPos, bool useMuzzle) {
			showMuzzle = useMuzzle;
			muzzleTime = 0.05f;
			Vector3 muzzlePos = transform.position;
			muzzlePos.y += 1.5f;
			muzzlePos += transform.forward * 0.5f;
			muzzlePos += transform.right * 0.2f;
			bulletTrail.SetPosition(0, muzzlePos);
			bulletTrail.SetPosition(1, bulletHitPos);
		}
		
		/// <summary>
		/// Replaces every material slot whose main texture name contains "PALETTE", on all skinned
		/// meshes under the model root (the parent of playerSkinnedMesh); other slots are kept.
		/// </summary>
		public void useMaterialRecursive(Material mat) {
			Transform parent = this.playerSkinnedMesh.transform.parent;
			SkinnedMeshRenderer[] all = parent.GetComponentsInChildren<SkinnedMeshRenderer>();
			for(int i=0; i<all.Length; i++) {
				Material[] mats = all[i].materials;
				for(int j=0; j<mats.Length; j++) {
					if(mats[j].mainTexture != null && mats[j].mainTexture.name.Contains("PALETTE")) {
						mats[j] = mat;
					}
				}
				// Renderer.materials returns a copy, so the edited array has to be assigned back.
				all[i].materials = mats;
			}
		}
		
		/// <summary>
		/// Swaps the character model. The previous model root is destroyed, the prefab is placed
		/// under this transform at zero local offset and model_scaling, its Animator gets
		/// animController without root motion, and a RagdollSetup is added.
		/// </summary>
		public void loadCharacterModel(Transform charModelPrefab) {
			if(playerSkinnedMesh != null) {
				Destroy(playerSkinnedMesh.transform.parent.gameObject);
				playerSkinnedMesh = null;
			}
			
			Transform newChar = Instantiate(charModelPrefab, Vector3.zero, Quaternion.identity) as Transform;
			newChar.parent = this.transform;
			newChar.localPosition = Vector3.zero;
			newChar.localRotation = Quaternion.identity;
			newChar.localScale = new Vector3(model_scaling,model_scaling,model_scaling);
			
			// The first skinned mesh found is the anchor that useMaterialRecursive and the next
			// swap use to reach the model root.
			playerSkinnedMesh = newChar.GetComponentInChildren<SkinnedMeshRenderer>();
			if(playerSkinnedMesh == null) Debug.LogError("Error loading skinned mesh");
			Animator anim = newChar.GetComponent<Animator>();
			anim.applyRootMotion = false;
			anim.runtimeAnimatorController = animController;
			
			SkinnedMeshRenderer[] allMeshesUnderChar = newChar.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(SkinnedMeshRenderer smr in allMeshesUnderChar) {
				smr.updateWhenOffscreen = true;
				// Meshes whose names start with "_" or "WPN_" are disabled.
				if(smr.name.StartsWith("_")) smr.enabled = false;
				if(smr.name.StartsWith("WPN_")) smr.enabled = false;
			}
			
			newChar.gameObject.AddComponent<RagdollSetup>();
		}

		/// <summary>
		/// Depth-first search returning the first transform, root included, whose name matches, or
		/// null.
		/// </summary>
		Transform findRecursive(Transform root, string transformName) {
			if(root.name == transformName) return root;
			foreach(Transform child in root) {
				Transform t = findRecursive(child, transformName);
				if(t != null) return t;
			}
			return null;
		}
		
		/// <summary>
		/// The flash light and trail stay on while muzzleTime is positive, about three frames at 60
		/// fps for 0.05 s.
		/// </summary>
		void Update () {
			if(showMuzzle)
				muzzleFlashLight.enabled = (muzzleTime > 0f);
			
			bulletTrail.enabled = (muzzleTime > 0.0f);
			if(muzzleTime > 0f) muzzleTime -= Time.deltaTime;
		}
		
		/// <summary>
		/// Re-aims with gun offsets, which replaces any spread doShot added, then launches through
		/// GranadeManager and plays the knife animation and the weapon's gunshot sound.
		/// </summary>
		private void throwObject() {
			computeAttackDir(true);
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;
			Weapon myWeapon = myNetPlayer.weapon;
			myNetPlayer.GetComponentInChildren<GranadeManager>().launch( NetPlayer.myNetPlayer, shotDir, myWeapon.settings );
			
			myNetPlayer.actor.doKnifeAttack();
			
			ActorSFX sfx = myNetPlayer.GetComponentInChildren<ActorSFX>();
			sfx.playGunshot(myWeapon.settings);

		}

		/// <summary>
		/// Melee attack shared by the knife and zombie weapons, rate-limited by minTimeBetweenShots
		/// through the weapon's lastShotTime.
		/// </summary>
		private void useKnife() {
			float timeSinceLastShot = Time.realtimeSinceStartup - NetPlayer.myNetPlayer.weapon.lastShotTime.val;
			if(timeSinceLastShot < NetPlayer.myNetPlayer.weapon.settings.minTimeBetweenShots.val) return;
			
			// The cooldown is stamped before aiming, so a stab without a pointer hit still uses up
			// the interval.
			NetPlayer.myNetPlayer.weapon.lastShotTime.val = Time.realtimeSinceStartup;
			if(computeAttackDir(false)) {
				// A 1.8-unit ray from 1.1 above the body along shotDir, tested against all layers,
				// finds what the stab reaches.
				Vector3 rayStartPos = rigidbody.position + new Vector3(0,1.1f,0);
				RaycastHit[] hits = Physics.RaycastAll(rayStartPos, shotDir, 1.8f);
				RemotePlayer victim = null;
				ZombieObjective zObj = null;
				BreakableObject bObj = null;
				float nearestHit = float.PositiveInfinity;
				int actorLayer = LayerMask.NameToLayer("actors");
				int shieldLayer = LayerMask.NameToLayer("Shield");
				bool doHitShield = false;
				foreach(RaycastHit hit in hits) {
				
					if(hit.transform == this.transform) continue;
					if(hit.collider.isTrigger) continue;
					
					// Each nearer hit clears the earlier candidates, so only the nearest target
					// counts; a shield hit sets doHitShield and skips the target checks.
					if(hit.distance < nearestHit) {
						nearestHit = hit.distance;
						shotHitPos = hit.point;
						victim = null;
						zObj = null;
						bObj = null;
						
						if(hit.collider.gameObject.layer == shieldLayer) {
							doHitShield = true;
							continue;
						}
						
						if(hit.transform.gameObject.layer == actorLayer) {
							victim = hit.transform.GetComponent<RemotePlayer>();
						}
						if(hit.transform.CompareTag("ZombieObjective")) {
							// Zombie objectives and breakable objects carry their component on the
							// parent of the tagged collider.
							zObj = hit.transform.parent.GetComponent<ZombieObjective>();
						}
						if(hit.transform.CompareTag("BreakableObject")) {
							bObj = hit.transform.parent.GetComponent<BreakableObject>();
						}
						continue;
					}
					
				}
				
				// Results are taken in priority order: shield, player, zombie objective, breakable
				// object, then plain environment.
				if(doHitShield) {
					Server.stabEnv(NetPlayer.myNetPlayer, shotDir);
					return;
				}
					
				if(victim != null) {
					// The RemotePlayer's parent holds the networkView whose viewID identifies the
					// victim's NetPlayer.
					NetworkViewID victimID = victim.transform.parent.networkView.viewID;
					NetPlayer victimNetPlayer = NetPlayer.findNetPlayer(victimID);
					Server.stabPlayer(NetPlayer.myNetPlayer, victimNetPlayer, shotHitPos);
				} else if(zObj != null) {
					Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "zObjAtk", zObj.UID, string.Empty, string.Empty);
				} else if(bObj != null) {
					// Sends the UID plus shotDir x and z to one decimal, e.g. "UID|0.7|-0.7".
					string data = string.Format("{0}|{1:0.0}|{2:0.0}", bObj.UID, shotDir.x, shotDir.z);
					Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_breakObjStab", data, string.Empty, string.Empty);
					NetPlayer.myNetPlayer.showPlayerStab(NetPlayer.myNetPlayer, null, shotDir);
				} else {
					Server.stabEnv(NetPlayer.myNetPlayer, shotDir);
				}
			}
		}

		/// <summary>
		/// Aims at the point where the pointer ray hits within 200 units on pointerLayerMask; with
		/// no hit it returns false and leaves shotDir unchanged. For guns the start is offset 0.4
		/// forward and 0.2 right. Gun aims closer than 0.5 units, or with a dot below 0.3 against
		/// the facing (more than about 72.5 degrees off), return false after shotDir is already
		/// updated.
		/// </summary>
		public bool computeAttackDir(bool isGun) {
			if(playerInput == null) {
				// playerInput is looked up under Game.instance when it is not assigned.
				playerInput = Game.instance.GetComponentInChildren<PlayerInput>();
			}
			Ray ray = playerInput._pointerRay;
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, 200, pointerLayerMask)) {
				Vector3 endBulletPos = hit.point;
				Vector3 startBulletPos = rigidbody.position;
				if(isGun) {
					startBulletPos += transform.forward * 0.4f;
					startBulletPos += transform.right * 0.2f;
				}
				shotDir = (endBulletPos - startBulletPos).normalized;
				if(isGun) {
					float d = Vector3.Distance(endBulletPos, startBulletPos);
					if(d < 0.5f) {
						return false;
					}
					float dot = Vector3.Dot(shotDir, transform.forward);
					if(dot < 0.3f) return false;
				}
				return true;
			}
			return false;
			
		}
		
		/// <summary>
		/// Casts 1 unit back along -shotDir from a point 1.5 up and 0.8 ahead of the player. The
		/// nearest non-trigger collider found counts as a blocking wall unless it is tagged
		/// "Player".
		/// </summary>
		private bool hasHitWall() {
			Vector3 rayPos = rigidbody.position;
			rayPos.y += 1.5f;
			rayPos += transform.forward * 0.8f;
			
			Debug.DrawRay(rayPos, -shotDir*1, Color.cyan, 2f);
			RaycastHit[] hits = Physics.RaycastAll(rayPos, -shotDir, 1f);
			
			Transform hitTransform = null;
			float nearestHit = float.PositiveInfinity;
			foreach(RaycastHit rh in hits) {
				if(rh.collider.isTrigger) continue;
				if(rh.distance < nearestHit) {
					nearestHit = rh.distance;
					hitTransform = rh.collider.transform;
				}
			}
			
			if(hitTransform == null) return false;
			
			return !hitTransform.CompareTag("Player");
		}

		public void doShot() {
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;

			if(myNetPlayer.actor.stopAndFaceTarget.x > -999) return;
			
			// The gates run in order: shield weapons refuse, melee types stab, and empty magazines
			// click. After that the reload timer, fire-rate timer, aim and wall checks must all
			// pass before ammo is spent.
			if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.SHIELD) {
				AudioManager.playInvalidAction();
				return;
			}
			
			if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.KNIFE) {
				useKnife();
				return;
			}
			
			if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.ZOMBIE) {
				useKnife();
				return;
			}
			
			if(myNetPlayer.weapon.bulletsLeft.val <= 0) {
				// The empty sound plays locally and through Server, unless the weapon's settings
				// turn it off or the weapon is throwable.
				if(myNetPlayer.weapon.settings.showOutOfBulletsMsg && myNetPlayer.weapon.settings.weaponType != PlayerWeapon.WeaponType.THROWABLE) {
					ActorSFX sfx = GetComponent<ActorSFX>();
					sfx.playNoBullets(true);
					Server.noBulletsSnd();
				}
				return;
			}
			
			
			float timeSinceLastReload = Time.realtimeSinceStartup - lastReloadTime.val;
			if(timeSinceLastReload < myNetPlayer.weapon.settings.reloadTime.val) return; //still reloading!
			
			float timeSinceLastShot = Time.realtimeSinceStartup - myNetPlayer.weapon.lastShotTime.val;
			if(timeSinceLastShot < myNetPlayer.weapon.settings.minTimeBetweenShots.val) return;

			if(!computeAttackDir(true)) return;


			bool wallBlockShot = hasHitWall();
			if(wallBlockShot) return;

			// Spread moves shotDir along its horizontal perpendicular by a random factor in [-0.5,
			// 0.5] times aimErrorCurve at aimError/maxAimError. For example, a factor of 0.4 and a
			// curve value of 0.2 shift it by 0.08; shotDir is not renormalized.
			Vector3 rnd = Vector3.Cross(Vector3.up, shotDir);
			shotDir += rnd * (Random.value - 0.5f) * myNetPlayer.weapon.settings.aimErrorCurve.Evaluate(myNetPlayer.aimError.val / Config.maxAimError.val);
			// Each shot raises aimError by aimErrorWarmUp, clamped between aimErrorMin and
			// maxAimError.
			myNetPlayer.aimError.val += myNetPlayer.weapon.settings.aimErrorWarmUp.val;
			myNetPlayer.aimError.val = Mathf.Clamp(myNetPlayer.aimError.val, myNetPlayer.weapon.settings.aimErrorMin.val, Config.maxAimError.val);

			myNetPlayer.weapon.lastShotTime.val = Time.realtimeSinceStartup;
			// Ammo and the cooldown are spent before dispatch, so throwables and placeables also
			// use up a round.
			myNetPlayer.weapon.bulletsLeft.val--;

			if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.THROWABLE) {
				throwObject();
				return;
			}else  if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.PLACEABLE) {
				// Placeable weapons only ask the server to place the item with "_place".
				Server.sendGameMsgToServer(myNetPlayer, "_place", string.Empty, string.Empty, string.Empty);
				return;
			}
			
			int actorLayer = LayerMask.NameToLayer("actors");
			int shieldLayer = LayerMask.NameToLayer("Shield");
			// The bullet ray starts 1.5 up, 0.2 forward and 0.2 right, and reaches 50 units
			// against all layers.
			Vector3 rayPos = rigidbody.position;
			rayPos.y += 1.5f;
			rayPos += transform.forward * 0.2f;
			rayPos += transform.right * 0.2f;
			RaycastHit[] hits = Physics.RaycastAll(rayPos, shotDir, 50f);
			Debug.DrawRay(rayPos, shotDir * 200, Color.cyan, 3f);
			
			RemotePlayer victim = null;
			BreakableObject bObj = null;
			float nearestHit = float.PositiveInfinity;
			bool didHitShield = false;
			foreach(RaycastHit hit in hits) {
				
				if(hit.transform == this.transform) continue;
				if(hit.collider.isTrigger) continue;
				
				// Uses the same nearest-hit selection as useKnife, without zombie objectives.
				if(hit.distance < nearestHit) {
					nearestHit = hit.distance;
					shotHitPos = hit.point;
					victim = null;
					bObj = null;
					
					if(hit.collider.gameObject.layer == shieldLayer) {
						didHitShield = true;
						continue;
					}
					
					if(hit.transform.gameObject.layer == actorLayer) {
						victim = hit.transform.GetComponent<RemotePlayer>();
					}
					if(hit.transform.CompareTag("BreakableObject")) {
						bObj = hit.transform.parent.GetComponent<BreakableObject>();
					}
					continue;
				}
				
			}
			
			// When nothing is hit, the trail ends 30 units along shotDir from the body.
			if(nearestHit == float.PositiveInfinity) {
				shotHitPos = this.rigidbody.position + shotDir*30f;
			}
			
			if(didHitShield) {
				Server.shotEnv(myNetPlayer, shotHitPos);
				myNetPlayer.showEnvShot(shotHitPos);
				return;
			}
			
			if(victim != null) {
				NetworkViewID victimID = victim.transform.parent.networkView.viewID;
				NetPlayer victimNetPlayer = NetPlayer.findNetPlayer(victimID);
				Server.shotPlayer(myNetPlayer, victimNetPlayer, shotHitPos);
				// Server receives the shot, and the local show call displays it at once.
				myNetPlayer.showPlayerShot(myNetPlayer, victimNetPlayer, shotHitPos);
			} else if(bObj != null) {
				// A breakable hit sends the UID and the hit's x and z to two decimals.
				string data = string.Format("{0}|{1:0.00}|{2:0.00}", bObj.UID, shotHitPos.x, shotHitPos.z);
				Server.sendGameMsgToServer(myNetPlayer, "_breakObjShot", data, string.Empty, string.Empty);
				myNetPlayer.showEnvShot(shotHitPos);
			} else {
				Server.shotEnv(myNetPlayer, shotHitPos);
				myNetPlayer.showEnvShot(shotHitPos);
			}
		}

		public void doSpotlight() {
			this.spotlightEnabled = !this.spotlightEnabled;
		}
		
		/// <summary>
		/// The stored value is the spotlight GameObject's active state, and setting the same value
		/// does nothing. Otherwise the point light follows, a click plays, and the server is told
		/// only when this player owns the parent's networkView.
		/// </summary>
		public bool spotlightEnabled {
			get {
				return spotlight.gameObject.activeSelf;
			}
			set {
				if(value == spotlight.gameObject.activeSelf) return;
				spotlight.gameObject.SetActive(value);
				this.pointlight.enabled = value;
				ActorSFX sfx = GetComponent<ActorSFX>();
				sfx.playSnd(sfx.sfx_click, sfx.audioSFXSettings.player_click);
				if(this.transform.parent.networkView.isMine) Server.setLightOn(NetPlayer.myNetPlayer, value);
			}
		}

		/// <summary>
		/// Starts a reload unless the weapon is melee, the magazine is full, no magazines remain or
		/// a reload is under way. It then plays the sound, stamps lastReloadTime and sends "reload"
		/// with the profile uid.
		/// </summary>
		public void doReload() {
			NetPlayer myNetPlayer = NetPlayer.myNetPlayer;
			if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.KNIFE) return;
			if(myNetPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.ZOMBIE) return;
			if(myNetPlayer.weapon.bulletsLeft.val == myNetPlayer.weapon.settings.magazineType.maxNumBullets) return;
			if(myNetPlayer.magazinesLeftForCurrentWeapon <= 0) return;
			
			float timeSinceLastReload = Time.realtimeSinceStartup - lastReloadTime.val;
			if(timeSinceLastReload < myNetPlayer.weapon.settings.reloadTime.val) {
				Debug.LogError("I'm still reloading!");
				return;
			}
			
			ActorSFX sfx = GetComponent<ActorSFX>();
			sfx.playReload(myNetPlayer.weapon.settings, true);
			
			lastReloadTime.val = Time.realtimeSinceStartup;
			
			Server.sendGameMsgToServer(myNetPlayer, "reload", myNetPlayer.profile.uid, string.Empty, string.Empty);
		}
		
		/// <summary>
		/// Moves the weapon collider's centre 5 units down when dead and back to the origin when
		/// alive.
		/// </summary>
		public void setCollidersPosition(bool dead) {
			if(dead) {
				weaponCollider.center = new Vector3(0,-5,0);
			} else {
				weaponCollider.center = new Vector3(0,0,0);
			}
		}
		
		
	}
}
