/*
 * Drives two skid sounds, one for tarmac and one for any other ground, from how much grip the
 * grounded wheels on each surface have lost. Both sources are disabled while no player is in the
 * car. Update runs both handlers every frame, and each keeps its own smoothed volume between
 * frames.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car
{
	public class CarSkidSnd : MonoBehaviour {

		public Car car;
		float oldTarmacVol = 0;
		float oldGravelVol = 0;

		public AudioSource skid_tarmac;
		public AudioSource skid_gravel;

		[Range(0,2)]
		public float volumeTarmac = 0.5f;
		[Range(0,2)]
		public float volumeGravel = 0.25f;

		void Update () {
			skid_gravel.enabled = car.playerInside;
			skid_tarmac.enabled = car.playerInside;

			if (!car.playerInside)
				return;

			handleTarmacSkid();
			handleGravelSkid();
		}

		/// <summary>
		/// Only grounded wheels on tarmac count; gravel is handled separately, so one wheel never
		/// feeds both sounds.
		/// </summary>
		void handleTarmacSkid()
		{
			float vol      = 0;

			// skid tarmac
			if(car.FL_tyre.touchingGround && car.FL_tyre.onTarmac) vol += 1 - car.FL_tyre.grip;
			if(car.FR_tyre.touchingGround && car.FR_tyre.onTarmac) vol += 1 - car.FR_tyre.grip;
			if(car.RL_tyre.touchingGround && car.RL_tyre.onTarmac) vol += 1 - car.RL_tyre.grip;
			if(car.RR_tyre.touchingGround && car.RR_tyre.onTarmac) vol += 1 - car.RR_tyre.grip;
			// Averages over all four wheels, so a single wheel at grip 0.2 gives 0.8 / 4 = 0.2.
			vol /= 4;
			vol = Mathf.Lerp(oldTarmacVol, volumeTarmac * vol, 0.2f);
			oldTarmacVol = vol;
			skid_tarmac.pitch = 1;
			// Squaring the smoothed value keeps light skids quiet: 0.2 plays at 0.04, while 1
			// stays 1.
			skid_tarmac.volume = vol * vol;
		}

		void handleGravelSkid()
		{
			float vol      = 0;

			// skid gravel
			if(car.FL_tyre.touchingGround && !car.FL_tyre.onTarmac) vol += 1 - car.FL_tyre.grip;
			if(car.FR_tyre.touchingGround && !car.FR_tyre.onTarmac) vol += 1 - car.FR_tyre.grip;
			if(car.RL_tyre.touchingGround && !car.RL_tyre.onTarmac) vol += 1 - car.RL_tyre.grip;
			if(car.RR_tyre.touchingGround && !car.RR_tyre.onTarmac) vol += 1 - car.RR_tyre.grip;
			vol /= 4;
			vol = Mathf.Lerp(oldGravelVol, volumeGravel * vol, 0.2f);
			oldGravelVol = vol;
			skid_gravel.pitch = 1;
			skid_gravel.volume = vol*vol;

		}
	}
}
