/*
 * Shows a "You killed ..." banner for five seconds after showMessage, and hides it early when the
 * game leaves the in-game state. OnGUI draws it only while this component is enabled and class
 * selection is closed.
 */
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
	public class KillerUI : MonoBehaviour {
		private string _victimName  = string.Empty;
		public float countdown = 5f;
		
		public void showMessage(string victimName) {
			_victimName = victimName;
			countdown = 5f;
			enabled = true;
		}
		
		void Update() {
			if(Game.instance.currentState != Game.instance.state_inGame) enabled = false;
			
			countdown -= Time.deltaTime;
			if(countdown <= 0) enabled = false;
		}
		
		void OnGUI() {
			if(Game.instance.state_inGame.classSelection.enabled) return;
			
			GUI.skin = Game.instance.guiSkin;
			// The width follows the main camera's viewport fraction of the screen, and the label
			// is centred vertically, then raised 250 pixels.
			Rect msgRect = new Rect(0, 0, Screen.width * Camera.main.rect.width, 50);
			msgRect.y = (Screen.height-msgRect.height)/2;
			msgRect.y -= 250;
			
			string killStr = string.Format("You killed <color={0}>{1}</color>", "#d57801", _victimName);
			
			// A black copy without colour tags, offset by 2 pixels, forms a drop shadow under the
			// white text.
			GUI.color = Color.black;
			msgRect.x += 2;
			msgRect.y += 2;
			GUI.Label(msgRect, killStr.getUncoloredString(), "InGame msg");
			
			msgRect.x -= 2;
			msgRect.y -= 2;
			GUI.color = Color.white;
			GUI.Label(msgRect, killStr, "InGame msg");
			
		}
	}
}
