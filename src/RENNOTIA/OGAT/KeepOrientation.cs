/*
 * Forces a fixed world rotation every physics step, overriding any parent rotation.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class KeepOrientation : MonoBehaviour {
		public Vector3 worldSpaceRotation = Vector3.zero;
		
		void FixedUpdate () {
			transform.eulerAngles = worldSpaceRotation;
		}
	}
}
