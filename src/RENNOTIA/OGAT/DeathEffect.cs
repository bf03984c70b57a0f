/*
 * Timed explosive that counts down from maxTime when enabled, making sure its renderers are
 * visible and driving an optional light from a curve. When the countdown runs out it acts only
 * once. It turns off its colliders, spawns the explosion effect as a child, and plays a two-clip
 * sound. The owning peer then network-destroys the object after timeAfterExplosion. Trigger
 * callbacks only log when the local player's actor enters or leaves.
 */
using UnityEngine;
using System.Collections;

namespace RENNOTIA.OGAT
{
	public class DeathEffect : MonoBehaviour
	{
		private bool _exploded = false;
		
		[HideInInspector]
		public float countdown = 100;
		
		public float maxTime = 5f;
		public float timeAfterExplosion = 5f;
		
		[System.NonSerialized]
		public int weaponIndex = -1;
		
		private void OnEnable()
		{
			// countdown is reset on each enable, so its field initialiser matters only before the
			// first OnEnable.
			countdown = maxTime;
			_actorLayer = LayerMask.NameToLayer("actors");
			_showAllRenderers();
		}
		
		private void _showAllRenderers()
		{
			// The _visible flag skips the renderer search once all renderers have been switched
			// on.
			if (_visible)
				return;
			
			Renderer[] rendererArr = base.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rendererArr)
			{
				r.enabled = true;
			}
			
			_visible = true;
		}
		
		public PlayerWeapon.WeaponSound snd_explosion;
		public Transform explosionFX;
		
		public AnimationCurve lightCurve;
		public Light light;
		public AnimationCurve trailCurveAnim;
		
		void Update()
		{
			countdown -= Time.deltaTime;
			
			// Adjust light intensity:
			if (light != null)
				light.intensity = lightCurve.Evaluate(maxTime - countdown);
			
			// If it's not visible for any reason:
			if (!_visible)
			{
				Debug.Log("Devo rendere visibile");
				_showAllRenderers();
			}
			
			if (countdown <= 0 && !_exploded)
			{
				// Set first so the block below runs once, even though countdown keeps falling.
				_exploded = true;
				
				// Remove collider:
				Collider[] colArr = gameObject.GetComponents<Collider>();
				foreach (Collider col in colArr)
					col.enabled = false;
				
				colArr = gameObject.GetComponentsInChildren<Collider>();
				foreach (Collider col in colArr)
					col.enabled = false;
				
				transform.rotation = Quaternion.identity;
				
				// Spawn in detonation effect:
				if (explosionFX != null)
				{
					// Parenting at local zero places the effect on the explosive, and the effect
					// goes when the explosive is destroyed.
					Transform trans = Instantiate(explosionFX) as Transform;
					trans.parent = transform;
					trans.localPosition = Vector3.zero;
					
					trans.gameObject.SetActive(true);
				}
				
				//make a noise
				playSnd(snd_explosion, 1.0f);
				
				//wait around a bit so the noise doesn't get cut off:
				// and... well, let's just untrack the explosive and destroy it after a while:
				if (networkView.isMine)
					StartCoroutine(selfDestruct(timeAfterExplosion));
				
				return;
			}
		}
		
		/// <summary>
		/// Each clip gets a base value plus a uniform offset in ±random/2. For example, A_volume
		/// 0.8 with A_volumeRandom 0.2 gives 0.7 to 0.9. Clip A is scaled by ABMix and clip B by 1
		/// − ABMix.
		/// </summary>
		public void playSnd(PlayerWeapon.WeaponSound snd, float volume)
		{
			float mix = snd.ABMix;
			if (snd.clip_shotA != null)
			{
				float thevol = snd.A_volume + (Random.value * snd.A_volumeRandom - (snd.A_volumeRandom / 2.0f));
				float thepitch = snd.A_pitch + (Random.value * snd.A_pitchRandom - (snd.A_pitchRandom / 2.0f));
				AudioManager.instance.playOneShot(snd.clip_shotA, thevol * mix * volume, thepitch, transform.position);
			}
			if (snd.clip_shotB != null)
			{
				float thevol = snd.B_volume + (Random.value * snd.B_volumeRandom - (snd.B_volumeRandom / 2.0f));
				float thepitch = snd.B_pitch + (Random.value * snd.B_pitchRandom - (snd.B_pitchRandom / 2.0f));
				AudioManager.instance.playOneShot(snd.clip_shotB, thevol * (1.0f - mix)  * volume, thepitch, transform.position);
			}
		}
		
		private IEnumerator selfDestruct(float time)
		{
			yield return new WaitForSeconds(time);
			// Clears the view's buffered RPCs before destroying it over the network.
			Network.RemoveRPCs(networkView.viewID);
			Network.Destroy(gameObject);
		}
		
		int _actorLayer;
		bool _visible;
		
		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == _actorLayer)
			{
				// Expects the actor collider to sit under a parent that carries the NetPlayer.
				NetPlayer net = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				
				if (net != null && net == NetPlayer.myNetPlayer)
				{
					Debug.Log("Player in trigger");
				}
			}
		}
		
		private void OnTriggerExit(Collider other)
		{
			if (other.gameObject.layer == _actorLayer)
			{
				NetPlayer net = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				
				if (net != null && net == NetPlayer.myNetPlayer)
				{
					Debug.Log("Player esce dal trigger");
				}
			}
		}
	}
}
