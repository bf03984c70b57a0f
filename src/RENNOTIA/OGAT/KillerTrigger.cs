/*
 * Trigger volume that reacts to colliders on the "actors" layer. When the local player enters, the
 * server gets a "_carHit" game message for the local player; a remote player entering is only
 * logged.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class KillerTrigger : MonoBehaviour
	{
		public int _actorLayer = 0;

		void OnEnable() {
			_actorLayer = LayerMask.NameToLayer("actors");
		}

		void OnTriggerEnter(Collider other) {
			if(other.gameObject.layer==_actorLayer) {
			
				Debug.Log("Killer Trigger enter");
				
				LocalPlayer local = other.gameObject.GetComponent<LocalPlayer>();
				if(local != null) {
					Debug.Log("Local player");
					Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_carHit", string.Empty, string.Empty, string.Empty);
					return;
				}
				
				RemotePlayer remote = other.gameObject.GetComponent<RemotePlayer>();
				if(remote!=null) {
					Debug.Log("Remote player");
				}
			}
		}

	}
}
