/*
 * Defines the car's control inputs and tuning values, and the Car behaviour that turns them each
 * physics step into values on its four Tyre objects. These are drive torque and brake force split
 * 30/70 front to rear, a shared front steering angle, and anti-roll changes to suspension spring
 * force and length. Controls are written by CarInput, and the resulting kph is also read by the
 * camera and engine sound. Drag follows a speed curve, and gravity is applied only where the car
 * is driven locally or empty.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
  /// <summary>
  /// Per-step inputs: throttle and brakes 0–1, steering −1 to 1.
  /// </summary>
  [System.Serializable]
	public class CarControls {
		public float throttle;
		public float brakes;
		public float steering;
	}

  [System.Serializable]
	public class CarSettings {
		public float maxEngineTorque = 100; // maximum engine torque in Newton*Meters
		public float maxBrakeForce = 100; // maximum brake force in Newtons
		public float engineBrakeForce = 100; // engine break at 0 kph and 0 throttle, in Newtons

		/// <summary>
		/// Scales engineBrakeForce, evaluated at kph / 100.
		/// </summary>
		public AnimationCurve engineBrakeByVel;
	}

	public class Car : MonoBehaviour {
		public CarControls controls;
		public CarSettings settings;

		public Tyre FL_tyre;
		public Tyre FR_tyre;
		public Tyre RL_tyre;
		public Tyre RR_tyre;

		public Light[] lights;

		[HideInInspector]
		public Rigidbody rb;
		/// <summary>
		/// Signed forward speed in km/h, negative when reversing.
		/// </summary>
		public float kph;

		[Range(0, 1)]
		public float front_antiRoll = 0.2f;
		[Range(0, 1)]
		public float rear_antiRoll = 0.5f;
		[Range(0, 1)]
		public float fontRearSuspBalance = 0.5f;

		public SteeringBySpeed steeringBySpeed;
		public DragBySpeed dragBySpeed;

		public NetPlayer playerInside;
		public Transform playerEnterAnchor;
		public Transform playerExitAnchor;

		public Transform cameraAnchor;

		/// <summary>
		/// True when the local player drives or the car is empty; only then does this machine apply
		/// gravity to it.
		/// </summary>
		public bool isLocal;
		public float steering;

		void OnEnable() {
			// rb is cached here for FixedUpdate.
			this.rb = this.rigidbody;
			this.setLightsOn(false);
		}

		public void setLightsOn(bool on) {
			foreach (Light curLight in this.lights) {
				curLight.enabled = on;
			}
		}

		void FixedUpdate() {
			this.isLocal = this.playerInside == NetPlayer.myNetPlayer || this.playerInside == null;
			this.rb.useGravity = this.isLocal;

			// calculate KPH
			Vector3 loVel = transform.InverseTransformDirection(this.rb.velocity);
			// Local forward velocity in m/s times 3.6.
			this.kph = loVel.z * 3.6f;

			this.rb.drag = this.dragBySpeed.curve.Evaluate(Mathf.Abs(this.kph));

			// calculate torques
			float newTorque = this.settings.maxEngineTorque / 2 * this.controls.throttle;
			float newBrakeForce = this.settings.maxBrakeForce / 2 * this.controls.brakes;
			// Engine braking is added only when throttle is zero or less.
			if (this.controls.throttle <= 0) {
				newBrakeForce += this.settings.engineBrakeForce * this.settings.engineBrakeByVel.Evaluate(this.kph / 100) / 2;
			}

			// An empty car gets a fixed drag of 10, overriding the speed curve.
			if (this.playerInside == null) {
				this.rb.drag = 10;
			}

			// change steering
			Vector3 tyreEuler = this.FL_tyre.transform.localEulerAngles;
			// Reads the current front-wheel yaw, maps it to −180–180, and eases it toward
			// curve(kph) × input. Each step covers 0.2 of the gap when turning further the same
			// way and 0.3 when straightening or switching sides. Both front tyres get the same
			// angle.
			this.steering = tyreEuler.y;
			if (this.steering > 180) this.steering -= 360;

			if (this.steering > 0 && this.controls.steering > 0) {
				this.steering = Mathf.LerpAngle(this.steering, this.steeringBySpeed.curve.Evaluate(this.kph) * this.controls.steering, 0.2f);
			}
			else if (this.steering < 0 && this.controls.steering < 0) {
				this.steering = Mathf.LerpAngle(this.steering, this.steeringBySpeed.curve.Evaluate(this.kph) * this.controls.steering, 0.2f);
			}
			else {
				this.steering = Mathf.LerpAngle(this.steering, this.steeringBySpeed.curve.Evaluate(this.kph) * this.controls.steering, 0.3f);
			}

			tyreEuler.y = this.steering;
			this.FL_tyre.transform.localEulerAngles = tyreEuler;
			this.FR_tyre.transform.localEulerAngles = tyreEuler;

			// Torque distribution
			float ftorq = 0.3f;
			float rtorq = 1 - ftorq;

			// Torque was halved above so the per-tyre shares add back to the whole: 100 N·m at
			// full throttle gives 50, then 15 to each front tyre and 35 to each rear, 100 in
			// total. Brake force splits the same way.
			this.FL_tyre.torque = newTorque * ftorq;
			this.FR_tyre.torque = newTorque * ftorq;
			this.RL_tyre.torque = newTorque * rtorq;
			this.RR_tyre.torque = newTorque * rtorq;

			this.FL_tyre.brakeForce = newBrakeForce * ftorq;
			this.FR_tyre.brakeForce = newBrakeForce * ftorq;
			this.RL_tyre.brakeForce = newBrakeForce * rtorq;
			this.RR_tyre.brakeForce = newBrakeForce * rtorq;

			// front anti roll
			float forceFactor = this.front_antiRoll;

			// Compares each side's suspension length as a fraction of its maximum. With
			// front_antiRoll 0.2, flPerc 0.8, frPerc 0.6, a base spring of 1000 and balance 0.5,
			// FL gets a length reduction of 0.04 and FR 0; sDiffF is 200, so FL's spring becomes
			// 960 and FR's 1040.
			float flPerc = this.FL_tyre.suspCurLength / this.FL_tyre.settings.susp_maxLength;
			float frPerc = this.FR_tyre.suspCurLength / this.FR_tyre.settings.susp_maxLength;

			this.FL_tyre.suspLenghtReduction = Mathf.Max(0, (flPerc - frPerc) * forceFactor);
			this.FR_tyre.suspLenghtReduction = Mathf.Max(0, (frPerc - flPerc) * forceFactor);

			// A balance of 0.5 keeps both axles at the base spring force; 0.7 gives the front ×1.4
			// and the rear ×0.6.
			float frontMaxForce = this.FL_tyre.settings.suspSpringForce * (this.fontRearSuspBalance*2);

			float sDiffF = (flPerc - frPerc) * frontMaxForce;
			float maxSForceF = frontMaxForce;

			this.FL_tyre.suspSpringForce = Mathf.Max(0, maxSForceF - sDiffF * forceFactor);
			this.FR_tyre.suspSpringForce = Mathf.Max(0, maxSForceF + sDiffF * forceFactor);

			// rear anti roll
			forceFactor = this.rear_antiRoll;

			// The rear axle repeats the same steps with rear_antiRoll and the 1 − balance share.
			float rlPerc = this.RL_tyre.suspCurLength / this.RL_tyre.settings.susp_maxLength;
			float rrPerc = this.RR_tyre.suspCurLength / this.RR_tyre.settings.susp_maxLength;

			this.RL_tyre.suspLenghtReduction = Mathf.Max(0, (rlPerc - rrPerc) * forceFactor);
			this.RR_tyre.suspLenghtReduction = Mathf.Max(0, (rrPerc - rlPerc) * forceFactor);

			float rearMaxForce = this.RL_tyre.settings.suspSpringForce * ((1-this.fontRearSuspBalance)*2);

			float sDiffR = (rlPerc - rrPerc) * rearMaxForce;
			float maxSForceR = rearMaxForce;

			this.RL_tyre.suspSpringForce = Mathf.Max(0, maxSForceR - sDiffR * forceFactor);
			this.RR_tyre.suspSpringForce = Mathf.Max(0, maxSForceR + sDiffR * forceFactor);
		}
	}
}
