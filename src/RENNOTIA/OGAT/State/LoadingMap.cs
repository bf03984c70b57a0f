/*
 * Game state shown while players load the match map. On entry it clears each player's loaded flag.
 * On the server only, it then tells all peers by RPC to load either an empty editor level, for a
 * custom map, or the current map's level. OnGUI shows the map name and icon plus a progress or
 * waiting message for the local player. After 30 seconds the server also lists players still
 * loading and offers a forced start. Leaving for any state other than InGame disconnects and loads
 * an empty level.
 */
using RENNOTIA.Util;
using UnityEngine;


namespace RENNOTIA.OGAT.State
{
    public class LoadingMap : StateBase {
        private float startTime;

		void OnDisable() {
			StopAllCoroutines();
		}

		public override void OnEnterState(string prevStateName) {
			// realtimeSinceStartup ignores time scale, so the 30-second threshold in OnGUI counts
			// real seconds.
			startTime = Time.realtimeSinceStartup;
			
			// Flags are cleared before the load request so that flags left over from an earlier
			// map cannot count as loaded.
			foreach (NetPlayer np in NetPlayer.players) {
				np.isLevelLoaded = false;
			}
			
			if(Network.isServer) {
                // A non-empty customMapUID selects a custom map. All peers load the
                // MapEditor_empty level instead of a level name taken from the map info.
                if (game.match.customMapUID.Length > 0)
                {
                    Server.instance.networkView.RPC("C_loadLevel", RPCMode.All, "MapEditor_empty");
                }
                else
                {
                    // this will bring a Loading screen for all clients, blocking them till the
                    // load has finished
                    Server.instance.networkView.RPC("C_loadLevel", RPCMode.All,
                        game.currentMap.levelName);
                }
			}

            // analytics
            Analytics.NewEvent("NewPlayerStats", 1f, "5_LoadMap", true);
		}


		public override void OnExitState(string nextStateName) {
			if(nextStateName != "InGame") {
				Debug.Log("[LoadingMapState.OnExitState] forcing disconnection, not going to InGame State.");
				Network.Disconnect();
				game.destroyAllNetPlayers();
				Application.LoadLevel("_empty");
			}
		}
		void Update() {}

		void OnGUI() {
			if(Config.dedicated_server_active) 
				return;
			
			GUI.skin = game.guiSkin;
			
			GUILayoutOption[] guio_map_name_sizes = {
				GUILayout.Width(450f),
				GUILayout.Height(450f)
			};
			
			NetworkGame.instance.beginWindow(true);
			
			MapInfo mi = game.currentMap;
			
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            GUILayout.BeginVertical("Panel");
            if (game.match.customMapUID.Length > 0)
            {
                GUILayout.Label(game.match.customMapUID, "Panel header dark");
                GUILayout.Label(game.tex_white, "Panel footer dark", guio_map_name_sizes);
            }
            else
            {
                GUILayout.Label(mi.name_en, "Panel header dark");
                GUILayout.Label(mi.mapIcon, "Panel footer dark", guio_map_name_sizes);
            }
            GUILayout.EndVertical();

			// server view
			float loadTime = Time.realtimeSinceStartup - startTime;
			// The waiting list and the forced-start button appear only on the server, and only
			// once loading has taken over 30 seconds.
			if(Network.isServer && loadTime > 30f) {
				GUILayout.Space(10f);
				GUILayout.BeginVertical();
				GUILayout.Label("Still waiting for: ", "Paragraph");
				foreach(NetPlayer np in NetPlayer.players) {
					if(!np.isLevelLoaded) {
						GUILayout.Label(" -   "+np.profile.username, "Paragraph");
					}
				}
				
				GUILayout.Space(30);
				if(UI.LayoutButton("Kick unresponsive players and start match", "button_small_font")) {
					Server.instance.forceMatchStart();
				}
				
				GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
			}
			
			GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
			
			if(!NetPlayer.myNetPlayer.isLevelLoaded) {
				// Progress shows 100 when there is no loading operation. Otherwise the 0–1 value
				// is scaled and rounded, so 0.456 shows as 46.
				int progress = 100;
				if(Server.instance.loadingProgress != null) {
					progress = Mathf.RoundToInt(Server.instance.loadingProgress.progress * 100f);
				} 
				
				GUILayout.Label(string.Format("Loading map... {0}%", progress), "InGame msg");
			}
			else {
				GUILayout.Label("Waiting for other players...", "InGame msg");
			}
			
			GUILayout.FlexibleSpace();
			
			NetworkGame.instance.endWindow();
		}

		
	}
}
