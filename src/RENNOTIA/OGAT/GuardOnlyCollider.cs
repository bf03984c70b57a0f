/*
 * When an Actor touches this collider, sets the collision-ignore flag between it and every enabled
 * collider under the actor's NetPlayer from that player's class walkableWindow.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class GuardOnlyCollider : MonoBehaviour {
		
		void OnCollisionEnter(Collision coll) {
			Actor a = coll.gameObject.GetComponent<Actor>();
			
			if(a != null) {
				Collider[] colls = a.netPlayer.GetComponentsInChildren<Collider>();
				foreach(Collider c in colls) {
					if(c.enabled) Physics.IgnoreCollision(collider, c, a.netPlayer.playerClass.walkableWindow);
				}
			}
		}
	}
}
