/*
 * On the server only, the first Ball-tagged collider entering this trigger latches goalState and
 * reports a goal with goalID, and later entries are ignored.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class GoalTrigger : MonoBehaviour
	{
		public string goalID = "red";
		public bool goalState = false;
	
		void OnTriggerEnter(Collider other) {
			if (goalState) {
				return;
			}
			
			if (Network.isServer) {
				if (other.CompareTag("Ball")) {
					goalState = true;
					Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "goal", goalID, "", "");
				}
			}
		}
		void OnTriggerExit(Collider other) {
			if (goalState) {
				return;
			}
			
		}
	}
}
