/*
 * Startup state that raises the window to at least 960×640, keeping full-screen mode, and switches
 * to the "login" state after 7.5 seconds. For example, 800×600 becomes 960×640.
 */
using UnityEngine;
using System.Collections;
using RENNOTIA.OGAT.State;

namespace RENNOTIA.OGAT.State {
	public class Logo : StateBase
	{
		public override void OnEnterState(string prevStateName) {
			Screen.SetResolution(Mathf.Max(960, Screen.width), Mathf.Max(640, Screen.height), Screen.fullScreen);
			StartCoroutine(ShowLogin());
		}
		public override void OnExitState(string nextStateName) {
		}
		
		private IEnumerator ShowLogin() {
			
			yield return new WaitForSeconds(7.5f);
			Game.instance.useState("login");
		}
	}
}
