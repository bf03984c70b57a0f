/*
 * A trigger volume that works only on the server: when the actor of the current VIP mode's vip
 * player enters it, it sends one "vipEscaped" game message.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class VIPExitPoint : MonoBehaviour {
		private int _actorLayer;
		private bool triggered = false;

		void Start () {
			_actorLayer = LayerMask.NameToLayer("actors");
		}

		void OnTriggerEnter(Collider other) {
			if(!Network.isServer)
				return;

			if(other.gameObject.layer == _actorLayer) {
				NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				if(player != null) {
					Mode_VIP mode = Game.instance.gameMode as Mode_VIP;
					// triggered latches after the first match, so later entries by the VIP send
					// nothing more.
					if(mode.vip == player && !triggered) {
						triggered = true;
						Server.sendGameMsgToServer(player,"vipEscaped",string.Empty,string.Empty,string.Empty);
					}
				}
			}
		}
	}
}
