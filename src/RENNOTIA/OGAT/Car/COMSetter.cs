/*
 * Sets the rigidbody's centre of mass from comPos once, then disables itself.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class COMSetter : MonoBehaviour {
		public Transform comPos;

		void FixedUpdate() {
			this.rigidbody.centerOfMass = this.comPos.localPosition;

			this.enabled = false;
		}
	}
}
