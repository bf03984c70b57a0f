/*
 * On entering the state, asks each NetSettings entry for its server info, passing this state
 * along. OnGUI draws one button per entry, and choosing one applies its settings, clears
 * needNetSettingChoice and moves to "serverList".
 */
using RENNOTIA.OGAT.State;
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	public class MasterServerSelection : StateBase
	{
		public MasterServerSelection()
			: base("MasterServerSelection")
		{
		}

		public override void OnEnterState(string prevStateName)
		{
			foreach(NetSettings ns in game.netSettings) {
				ns.askServerInfo(this);
			}
		}

		public override void OnExitState(string nextStateName)
		{
		}

		void OnGUI()
		{
			GUI.skin = game.guiSkin;
			NetworkGame.instance.beginWindow(false);

			GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Choose your server", (GUIStyle)"H1");
			GUILayout.Space(10);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(20);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();

			for(int k = 0; k < game.netSettings.Count; k++) {
				NetSettings curr = game.netSettings[k];
				if(UI.LayoutButton(curr.name, "MasterServerBtn")) {
					curr.UseSettings();
					game.needNetSettingChoice = false;
					game.useState("serverList");
				}
				// -1 means no player count has been received yet. Once one arrives, the count is
				// drawn over the button's rect.
				if(curr.numPlayers != -1) {
					Rect rt = GUILayoutUtility.GetLastRect();
					GUI.Label(rt, string.Format("{0} players", curr.numPlayers), (GUIStyle)"MasterServerInfo");
				}
			}

			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(40);
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			NetworkGame.instance.endWindow();
		}
	}
}
