/*
 * Shared tyre tuning. Tyre reads the grip curves keyed by slip angle and speed, the suspension
 * length, stiffness and damper, and the side friction limit; its spring multiplier comes from its
 * own field.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car
{
	public class TyreSettings : MonoBehaviour {

		// side friction
		public AnimationCurve sideGripBySlipAngle;
		public AnimationCurve gripBySpeed;

		// suspension
		public float susp_maxLength = 0.5f; 
		public float suspStiffness  = 0.2f;
		public float suspDamper     = 1f;
		public float suspSpringForce = 40000f;

		// side friction
		public float sideFrictionMaxForce = 100000f;


	}
}
