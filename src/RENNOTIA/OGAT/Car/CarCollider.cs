/*
 * Plays a car's hit sound on solid collisions, louder with impact speed.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class CarCollider : MonoBehaviour {
		public PlayerWeapon.WeaponSound snd_hit;
		private float _lastHitSndTime;

		const float maxVelocity = 12;

		void OnCollisionEnter(Collision coll) {
			if (coll.collider.isTrigger) return;
			// A real-time gap of 0.1 s is kept between hit sounds, so a burst of contacts sounds
			// once.
			if (Time.realtimeSinceStartup - this._lastHitSndTime < 0.1f) return;
			this._lastHitSndTime = Time.realtimeSinceStartup;

			// Lerp clamps, so per is impact speed over 12, capped at 1, and the volume is its
			// square: a speed of 6 gives 0.5 and volume 0.25.
			float per = Mathf.Lerp(0, 1, coll.relativeVelocity.magnitude / maxVelocity);
			per = Mathf.Clamp01(per);

			this.playSnd(this.snd_hit, per*per);
		}

		public void playSnd(PlayerWeapon.WeaponSound snd, float volume) {
			float volMix = snd.ABMix;

			// Either clip may be missing; A gets ABMix of the volume and B the rest.
			if (snd.clip_shotA != null) {
				float vol1 = snd.A_volume + (UnityEngine.Random.value*snd.A_volumeRandom - snd.A_volumeRandom/2);
				float pitch1 = snd.A_pitch + (UnityEngine.Random.value*snd.A_pitchRandom - snd.A_pitchRandom/2);
				AudioManager.instance.playOneShot(snd.clip_shotA, vol1*volMix*volume, pitch1, this.transform.position);
			}

			if (snd.clip_shotB != null) {
				float vol2 = snd.B_volume + (UnityEngine.Random.value*snd.B_volumeRandom - snd.B_volumeRandom/2);
				float pitch2 = snd.B_pitch + (UnityEngine.Random.value*snd.B_pitchRandom - snd.B_pitchRandom/2);
				AudioManager.instance.playOneShot(snd.clip_shotB, vol2*(1 - volMix)*volume, pitch2, this.transform.position);
			}
		}
	}
}
