/*
 * Turns this object toward the local player's actor each frame, then forces its local pitch to -5
 * degrees.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class LookAtPlayer : MonoBehaviour {
		
		void Update () {
			if(NetPlayer.myNetPlayer == null) return;
			if(NetPlayer.myNetPlayer.actor == null) return;
			
			transform.LookAt(NetPlayer.myNetPlayer.actor.transform.position);
			Vector3 eu = transform.localEulerAngles;
			eu.x = -5;
			transform.localEulerAngles = eu;
		}
	}
}
