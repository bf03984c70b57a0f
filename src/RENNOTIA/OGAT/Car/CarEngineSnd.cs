/*
 * Drives two engine loops' pitch and volume from the car's speed while someone is inside, and
 * disables both otherwise.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class CarEngineSnd : MonoBehaviour {
		public Car car;
		public AudioSource snd1;
		public AudioSource snd2;

		[Range(0, 2)]
		public float volume = 0.5f;

		public float snd2VolCorrection = 0;

		private float maxSpeed = 100;

		void Update() {
			this.snd1.enabled = this.car.playerInside != null;
			this.snd2.enabled = this.car.playerInside != null;
			if (this.car.playerInside == null) return;

			// The speed ratio |kph| / 100 is clamped by Lerp: at the default volume, 50 kph gives
			// volume 0.25 and pitch 1.05. Below 20 kph the volume stays at 20% while pitch keeps
			// falling toward 0.3.
			float realVol = this.volume * Mathf.Clamp(Mathf.Lerp(0, 1, Mathf.Abs(this.car.kph) / this.maxSpeed), 0.2f, 1);

			this.snd1.pitch = 0.3f + Mathf.Lerp(0, 1.5f, Mathf.Abs(this.car.kph) / this.maxSpeed);
			this.snd1.volume = realVol;

			this.snd2.pitch = this.snd1.pitch;
			this.snd2.volume = realVol + this.snd2VolCorrection;
		}
	}
}
