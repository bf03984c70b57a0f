/*
 * Drives how a player looks. It toggles a spotlight with a click sound, shows a muzzle flash and
 * bullet trail for a short time after a shot, and loads a character model with its animator and
 * ragdoll. It also moves the weapon collider when the player is dead and swaps palette-textured
 * materials. Update counts muzzleTime down to hide the flash and trail again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIA.OGAT {
	public class RemotePlayer : MonoBehaviour {
		public Light spotlight;
		public SphereCollider weaponCollider;
		public Light pointlight;

		public Material mat_guard;
		public Material mat_thief;
		public Material mat_guard_outline;
		public Material mat_thief_outline;

		public RuntimeAnimatorController animController;

		public SkinnedMeshRenderer playerSkinnedMesh;

		public float model_scaling = 1.2f;

		public bool spotlightEnabled {
			set { 
				// The setter returns early when the state is unchanged, so the click sound plays
				// only on a real switch.
				if(value == spotlight.gameObject.activeSelf) return;
				spotlight.gameObject.SetActive(value);
				pointlight.enabled = value;
				ActorSFX sndMgr = GetComponent<ActorSFX>();
				sndMgr.playSnd(sndMgr.sfx_click, sndMgr.audioSFXSettings.player_click);

			}
			get { return spotlight.gameObject.activeSelf; }
		}

		public Light muzzleFlashLight;
		public float muzzleTime = 0.0f;
		bool showMuzzle = true;
		IEnumerator _destroyAll() {
			yield return new WaitForSeconds(2.0f);
			Destroy(gameObject);
		}

		public void showMuzzleFlash(Vector3 bulletHitPos, bool useMuzzle) {
			showMuzzle = useMuzzle;
			// At 60 fps, a muzzleTime of 0.05 s keeps the flash visible for about three frames.
			// The trail starts 1.5 units up, 0.5 forward and 0.2 right of the player.
			muzzleTime = 0.05f;
			var muzzlePos = transform.position;
			muzzlePos.y += 1.5f;
			muzzlePos += transform.forward * 0.5f;
			muzzlePos += transform.right * 0.2f;
			bulletTrail.SetPosition(0, muzzlePos);
			bulletTrail.SetPosition(1, bulletHitPos);
		}

		public LineRenderer bulletTrail;

		public Transform blood;
		void Update() {
			// When useMuzzle was false the light is left as it is, but the trail still shows.
			if(showMuzzle) muzzleFlashLight.enabled = muzzleTime > 0.0f;
			bulletTrail.enabled = muzzleTime > 0.0f;
			if(muzzleTime > 0.0f) muzzleTime -= Time.deltaTime;
		}

		public void loadCharacterModel(Transform model) {
			if(playerSkinnedMesh != null) {
				// The previous model is removed by destroying the parent of its skinned mesh.
				Destroy(playerSkinnedMesh.transform.parent.gameObject);
				playerSkinnedMesh = null;
			}

			var chr = Instantiate(model, Vector3.zero, Quaternion.identity) as Transform;
			chr.parent = transform;
			chr.localPosition = Vector3.zero;
			chr.localRotation = Quaternion.identity;
			// The model is attached at the player's origin and scaled uniformly. A model_scaling
			// of 1.2 gives a scale of (1.2,1.2,1.2).
			chr.localScale = new Vector3(model_scaling,model_scaling,model_scaling);
			playerSkinnedMesh = chr.GetComponentInChildren<SkinnedMeshRenderer>();
			if(playerSkinnedMesh == null) {
				Debug.LogError("Error loading skinned mesh");
			}
			var anim = chr.GetComponent<Animator>();
			anim.applyRootMotion = false;
			anim.runtimeAnimatorController = animController;

			var skins = chr.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(var skin in skins) {
				skin.updateWhenOffscreen = true;

				// Meshes whose names start with "_" or "WPN_" are hidden. All meshes keep updating
				// while off screen.
				if(skin.name.StartsWith("_")) {
					skin.enabled = false;
				}
				if(skin.name.StartsWith("WPN_")) {
					skin.enabled = false;
				}
			}

			// The added RagdollSetup builds its ragdoll from RagdollTemplate the first time it is
			// enabled or disabled.
			chr.gameObject.AddComponent<RagdollSetup>();
		}

		public void setCollidersPosition(bool dead) {

			if(dead) {
				// A dead player's weapon collider is moved 5 units down. It returns to the center
				// when the player is alive.
				weaponCollider.center = new Vector3(0,-5,0);
			}
			else {
				weaponCollider.center = new Vector3(0,0,0);
			}
		}

		/// <summary>
		/// Only materials whose main texture name contains "PALETTE" are replaced. The array is
		/// written back because Renderer.materials returns a copy.
		/// </summary>
		public void useMaterialRecursive(Material mat) {
			if(playerSkinnedMesh == null) {
				return;
			}

			var t = playerSkinnedMesh.transform.parent;
			var skins = t.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(var skin in skins) {
				var mats = skin.materials;
				for(int i=0; i<mats.Length; i++) {
					var curMat = mats[i];
					if(curMat.mainTexture != null && curMat.mainTexture.name.Contains("PALETTE")) {
						mats[i] = mat;
					}
				}
				skin.materials = mats;
			}
		}
	}




}
