/*
 * Sets the road-noise loop for an occupied car: each grounded wheel off tarmac adds a quarter of
 * full loudness, scaled by speed and smoothed per physics step, while pitch rises with speed.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car
{
	public class CarRoadSnd : MonoBehaviour {

		public Car car;
		float oldVol = 0;

		[Range(0,1)]
		public float volume = 0.5f;

		void FixedUpdate() {

			audio.enabled = (bool)car.playerInside;
			if (!car.playerInside)
				return;

			float vol = 0;

			vol += (car.FL_tyre.touchingGround && !car.FL_tyre.onTarmac) ? 0.25f : 0;
			vol += (car.FR_tyre.touchingGround && !car.FR_tyre.onTarmac) ? 0.25f : 0;
			vol += (car.RL_tyre.touchingGround && !car.RL_tyre.onTarmac) ? 0.25f : 0;
			vol += (car.RR_tyre.touchingGround && !car.RR_tyre.onTarmac) ? 0.25f : 0;
			// Speed factor reaches 1 at 100 kph and stays there, since Lerp clamps; at 50 kph with
			// four wheels on gravel, the target is 1 × 0.5 = 0.5.
			vol *= Mathf.Lerp(0, 1, Mathf.Abs(car.kph)/100f);
			// Moves only 10% toward the target each step, so loudness fades in and out.
			vol = Mathf.Lerp(oldVol, vol, 0.1f);
			oldVol = vol;
			audio.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Abs(car.kph) / 50);
			audio.volume = vol * volume;

		}
	}
}
