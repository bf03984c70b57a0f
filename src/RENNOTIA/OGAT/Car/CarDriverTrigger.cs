/*
 * Shows an on-screen prompt while the local player's actor is inside this trigger. On the action
 * key, it sends the server an EnterCar message naming the car after a 0.1 s delay. Only an actor
 * whose parent NetPlayer equals myNetPlayer toggles showActionMsg, so other players never see or
 * trigger it.
 */
using System.Collections;
using RENNOTIA.Util;
using UnityEngine;

namespace RENNOTIA.OGAT.Car {
	public class CarDriverTrigger : MonoBehaviour {
		public Car car;

		public bool showActionMsg;

		void OnTriggerEnter(Collider other) {
			int layerActors = LayerMask.NameToLayer("actors");
			if (other.gameObject.layer == layerActors) {
				// The actor collider's parent must carry the NetPlayer.
				NetPlayer tmpOther = other.gameObject.transform.parent.GetComponent<NetPlayer>();

				if (tmpOther == NetPlayer.myNetPlayer) {
					this.showActionMsg = true;
				}
			}
		}

		void OnTriggerExit(Collider other) {
			int layerActors = LayerMask.NameToLayer("actors");
			if (other.gameObject.layer == layerActors) {
				NetPlayer tmpOther = other.gameObject.transform.parent.GetComponent<NetPlayer>();
				if (tmpOther == NetPlayer.myNetPlayer) {
					this.showActionMsg = false;
				}
			}
		}

		private IEnumerator EnterCar() {
			yield return new WaitForSeconds(0.1f);

			Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "EnterCar", this.car.name, string.Empty, string.Empty);
		}

		void Update() {
			if (!this.showActionMsg) return;

			if (PlayerInput.instance.GetKeyDown(InputKey.ACTION)) {
				// Ignored while already driving; the message goes out from EnterCar after its
				// wait.
				if (NetPlayer.myNetPlayer.car == null) {
					base.StartCoroutine(this.EnterCar());
				}
			}
		}

		void OnGUI() {
			if (!this.showActionMsg) return;

			GUI.skin = Game.instance.guiSkin;
			// The prompt hides once anyone is inside the car.
			if (this.showActionMsg && !this.car.playerInside) {
				string strActionKey = PlayerInput.instance.GetKeyString(InputKey.ACTION);

				this._drawMsg(string.Format("Press <color={0}>[{1}]</color> to enter", "#d57801", strActionKey));
			}
		}

		private void _drawMsg(string msg) {
			Rect tmpRect = new Rect(0, 0, Screen.width, 50);

			tmpRect.x = (Screen.width - tmpRect.width) / 2;
			tmpRect.y = 50;

			// Draws an uncoloured black copy 2 pixels down and right as a shadow, then the
			// coloured text on top.
			GUI.color = Color.black;
			tmpRect.x += 2;
			tmpRect.y += 2;
			GUI.Label(tmpRect, Utils.getUncoloredString(msg), "InGame msg");

			GUI.color = Color.white;
			tmpRect.x -= 2;
			tmpRect.y -= 2;
			GUI.Label(tmpRect, msg, "InGame msg");
		}
	}
}
