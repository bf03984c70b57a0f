/*
 * Shows the host-a-game form and starts a server with the chosen name, optional password and
 * player cap. When enabled, it creates a UPnP helper and starts openFirewall, and OnGUI shows only
 * a wait message while that runs. The form writes the name to game.serverNameTxt and PlayerPrefs
 * and keeps the password only while the private toggle is on. It stores the cap in
 * game.match.maxNumConnections as one less than the player count shown. The Host game button calls
 * game.Server_start and resets the Chat component on _netGame.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	public class CreateServer : StateBase
	{
		public NetworkGame _netGame;
		
		public bool createPrivateServer;
		public string privateServerPwd = string.Empty;

		RENNOTIA.UPnP.UPnPTool _upnpHelper;
		/// <summary>
		/// True from the start of openFirewall until it finishes; OnGUI draws only the wait message
		/// during that time.
		/// </summary>
		bool openingFirewall;
		
		private void OnEnable()
		{
			_upnpHelper = new RENNOTIA.UPnP.UPnPTool();
			StartCoroutine(openFirewall());
		}
		
		private void OnDisable()
		{
			StopAllCoroutines();
		}
		
		public override void OnEnterState(string prevStateName)
		{
			// Each entry resets the cap to 7 connections, shown as 8 players.
			game.match.maxNumConnections.val=7;
		}
		
		public override void OnExitState(string nextStateName)
		{
		}

		void OnGUI()
		{
			GUI.skin = game.guiSkin;
			
			_netGame.beginWindow(true);
			
			if(openingFirewall)
			{
				GUILayout.FlexibleSpace();
				GUILayout.Label("Please wait...", "InGame msg");
				GUILayout.FlexibleSpace();
				// endWindow must still run on this early return so the window begun above is
				// closed.
				_netGame.endWindow();
				return;
			}
			
				GUILayout.FlexibleSpace();
			
				GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
				GUILayout.BeginHorizontal("Panel",GUILayout.Width(300));
					GUILayout.Space(20);
					
					GUILayout.BeginVertical();
			
						GUILayout.Space(20);

						GUILayout.Label("Server name", "Small heading");
				
						// The typed text is cleaned on every GUI event: leading spaces are
						// trimmed, each pair of spaces becomes one, "|" is removed and the result
						// is cut to 37 characters. For example, "  My  |Server" becomes "My
						// Server". A single pass turns three spaces into two, but the stored text
						// is cleaned again on the next event.
						string s = GUILayout.TextField(game.serverNameTxt, "Text Field Centered", GUILayout.ExpandWidth(true));
						
							s = s.TrimStart();
							s = s.Replace("  ", " ");
							
							s = s.Replace("|", string.Empty);
							
							if(s.Length>37)
								s=s.Substring(0,37);
							
						// PlayerPrefs is written only when the cleaned text differs from the
						// stored name, not on every frame.
						if(s != game.serverNameTxt)
						{
							game.serverNameTxt = s;
							PlayerPrefs.SetString("serverName", game.serverNameTxt);
						}
					
						if (game.serverNameTxt == string.Empty)
						{
							Rect lastRect = GUILayoutUtility.GetLastRect();
							GUI.Label(lastRect, "<i>Insert the server name here</i>", "TextField help");
						}
	
						GUILayout.Space(10);
					
						UI.LayoutToggle(ref createPrivateServer, "Password protected");

						if (createPrivateServer)
						{
							privateServerPwd = GUILayout.TextField(privateServerPwd, "Text Field Centered", GUILayout.ExpandWidth(true));

							if (privateServerPwd == string.Empty)
							{
								Rect lastRect = GUILayoutUtility.GetLastRect();
                                GUI.Label(lastRect, "<i>Insert the server password here</i>", "TextField help");
							}
						}
						else
						{
							// Turning the toggle off clears the password, so a public server gets
							// an empty one.
							privateServerPwd = string.Empty;
						}

						GUILayout.Space(20);
					
						// maxNumConnections excludes the host, so one is added for display: a
						// value of 7 shows "Max players: 8".
						GUILayout.Label("Max players: " + (game.match.maxNumConnections.val + 1), "Small heading");
					
						GUILayout.Space(5);
			
						GUILayout.BeginHorizontal();
						int btnW = 50;
						// Each button stores its player count minus one and uses the selected
						// style when that value is current.
						if (UI.LayoutButton("4", game.match.maxNumConnections.val == 3 ? "button_small_font_selected" : "button_small_font", GUILayout.Width(btnW)))
						{
							game.match.maxNumConnections.val = 3;
						}
						
						if (UI.LayoutButton("6", game.match.maxNumConnections.val == 5 ? "button_small_font_selected" : "button_small_font", GUILayout.Width(btnW)))
						{
							game.match.maxNumConnections.val = 5;
						}
						
						if (UI.LayoutButton("8", game.match.maxNumConnections.val == 7 ? "button_small_font_selected" : "button_small_font", GUILayout.Width(btnW)))
						{
							game.match.maxNumConnections.val = 7;
						}
						
						if (UI.LayoutButton("10", game.match.maxNumConnections.val == 9 ? "button_small_font_selected" : "button_small_font", GUILayout.Width(btnW)))
						{
							game.match.maxNumConnections.val = 9;
						}
						
						if (UI.LayoutButton("12", game.match.maxNumConnections.val == 11 ? "button_small_font_selected" : "button_small_font", GUILayout.Width(btnW)))
						{
							game.match.maxNumConnections.val = 11;
						}
						GUILayout.EndHorizontal();
						
						
						GUILayout.Space(30);
						GUILayout.Label("Router: " + _upnpHelper.routerName, "Paragraph");

						if(!_upnpHelper.upnpSuccess)
						{
							GUI.color = Color.red;
						}

						GUILayout.Label(_upnpHelper.upnpSuccess? "uPnP: On": "uPnP: Off", "Paragraph");

						GUI.color = Color.white;
						GUILayout.Label("Server port: " + Config.serverPort, "Paragraph");
							
						if(createPrivateServer && privateServerPwd== string.Empty)
						{
							GUI.enabled = false;
						}

						GUILayout.Space(30);
						
						GUILayout.BeginHorizontal();
							GUILayout.FlexibleSpace();
			
							// This assignment overrides the earlier disable, so the password check
							// is repeated below. The host button is enabled only for a non-empty
							// name and, on a private server, a non-empty password.
							GUI.enabled = (game.serverNameTxt.Length != 0);

							if(createPrivateServer && privateServerPwd == string.Empty)
							{
								GUI.enabled = false;
							}
							
							if ( UI.LayoutButton("Host game", "button"))
							{
								game.Server_start(game.serverNameTxt, privateServerPwd, false);
								_netGame.GetComponent<Chat>().reset();
							}
							
							// Restored so the controls that follow are not left disabled.
							GUI.enabled = true;
							GUILayout.FlexibleSpace();
						GUILayout.EndHorizontal();

						GUILayout.Space(20);
					
					GUILayout.EndVertical();
				GUILayout.Space(20);
			
				GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
				
			GUILayout.FlexibleSpace();

			NetworkGame.instance.endWindow();
		}

		System.Collections.IEnumerator openFirewall()
		{
			openingFirewall = true;
			// Yielding one frame lets OnGUI show the wait message before the port opening runs
			// synchronously in the next frame.
			yield return null;

			// The "use_upnp" preference defaults to 1, so UPnP is tried unless the preference
			// holds another value.
			bool useUPnP = PlayerPrefs.GetInt("use_upnp", 1) == 1;
			if(useUPnP) _upnpHelper.OpenFirewallPort(Config.serverPort);
			
			openingFirewall = false;
		}
	}
}
