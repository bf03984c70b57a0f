/*
 * Server-side trigger: a team 1 player entering it reports thiefEscape if carrying stolen objects,
 * and has its stolen list cleared either way.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class ThiefExitPoint : MonoBehaviour {
		private int _actorLayer = 0;

		private void Start() {
			_actorLayer = LayerMask.NameToLayer("actors");
		}
		
		private void OnTriggerEnter(Collider other) {
			if (!Network.isServer) { return; }
			
			if (other.gameObject.layer == _actorLayer) {
				// The NetPlayer is looked up on the parent of the actor collider's object.
				NetPlayer nP = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				if (nP != null && nP.team == 1) {
					if (nP.stolenObjects.Count > 0) {
						Server.sendGameMsgToServer(nP, "thiefEscape", string.Empty, string.Empty, string.Empty);
					}
					
					nP.stolenObjects.Clear();
				}
			}
		}
	}
}
