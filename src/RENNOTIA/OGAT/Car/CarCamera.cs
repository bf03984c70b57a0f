/*
 * Moves the camera rig toward the car's centre-of-mass point plus offset, with offset.y taken from
 * distanceBySpeed at the car's absolute kph. The height eases with a 0.5 s smooth time while that
 * speed exceeds the current offset.y, and with 1.5 s otherwise.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class CarCamera : MonoBehaviour {
		private Vector3 curVel = Vector3.zero;
		public Vector3 offset = Vector3.zero;

		public Car target;
		public COMSetter comSetter;

		public AnimationCurve distanceBySpeed;

		private float offsetYVel;

		void FixedUpdate() {
			float distY = Mathf.Abs(this.target.kph);
			if (distY > this.offset.y) {
				this.offset.y = Mathf.SmoothDamp(this.offset.y, this.distanceBySpeed.Evaluate(distY), ref this.offsetYVel, 0.5f);
			}
			else {
				this.offset.y = Mathf.SmoothDamp(this.offset.y, this.distanceBySpeed.Evaluate(distY), ref this.offsetYVel, 1.5f);
			}

			Vector3 targetOrigin = Vector3.SmoothDamp(transform.position, this.comSetter.comPos.position + this.offset, ref this.curVel, 0.1f);
			transform.position = targetOrigin;
		}
	}
}
