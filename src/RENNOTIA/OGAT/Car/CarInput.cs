/*
 * Maps W, S, A and D to the car's controls while a player is inside, and draws a debug readout of
 * speed and tyre values.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class CarInput : MonoBehaviour {
		public Car car;

		void Update() {
			if (!this.car.playerInside) return;

			// Throttle and brakes are 0 or 1; steering is 1 for D, −1 for A, and 0 when both or
			// neither are held.
			this.car.controls.throttle = Input.GetKey(KeyCode.W) ? 1 : 0;
			this.car.controls.brakes = Input.GetKey(KeyCode.S) ? 1 : 0;
			this.car.controls.steering = Input.GetKey(KeyCode.D) ? 1 : 0;
			this.car.controls.steering += Input.GetKey(KeyCode.A) ? -1 : 0;
		}

		void OnGUI() {
			// The readout is drawn on every GUI pass, even with no player inside.
			GUILayout.Label("KPH: " + this.car.kph);

			GUILayout.Label("FL: " + this.car.FL_tyre.realTorque);
			GUILayout.Label("FR: " + this.car.FR_tyre.realTorque);
			GUILayout.Label("RL - torque: " + this.car.RL_tyre.realTorque.ToString("F2") + " - slip angle: " + this.car.RL_tyre.slipAngle.ToString("F2") + " - grip: " + this.car.RL_tyre.grip.ToString("F2"));
			GUILayout.Label("RR - torque: " + this.car.RR_tyre.realTorque.ToString("F2") + " - slip angle: " + this.car.RR_tyre.slipAngle.ToString("F2") + " - grip: " + this.car.RR_tyre.grip.ToString("F2"));
		}
	}
}
