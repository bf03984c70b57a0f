/*
 * Tries to join the servers in hostDataList in order, asking for a password when a host needs one
 * and showing a countdown while it waits. The entry coroutine takes hosts one at a time and polls
 * every 0.25 seconds while the password panel is open. It then calls Network.Connect and, if there
 * is no immediate error, waits 10 seconds before trying the next host. Unity's network callbacks
 * decide the outcome: OnConnectedToServer moves to "lobby", and OnFailedToConnect reports the
 * error and may return to "serverList". Leaving for any state other than "lobby" disconnects and
 * loads the "_empty" scene.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	public class ConnectToServer : StateBase
	{
		/// <summary>
		/// Hosts still to try; the coroutine removes each one from the front as it tries it.
		/// </summary>
		public List<HostData> hostDataList = new List<HostData>();
		public string serverPassword = string.Empty;
		/// <summary>
		/// Seconds left on the countdown: the coroutine resets it to 10 for each host, Update
		/// lowers it, and _drawCountdown reads it.
		/// </summary>
		public float connectingTimeout = 100f;
		
		public HostData currentHostData;
		
		/// <summary>
		/// True while the password panel is shown. The coroutine waits on it, Update pauses the
		/// countdown while it holds, and the OK button clears it.
		/// </summary>
		bool askForServerPassword;
		bool autoJoin;
		bool connecting;
				
		private void OnEnable()
		{
			// autoJoin is true when the list holds zero hosts or more than one, and false for
			// exactly one. It decides whether failures are shown to the player and whether the
			// next-server button appears.
			if(hostDataList.Count != 1)
				autoJoin = true;
			else autoJoin = false;
		}
		
		private void OnDisable()
		{
			askForServerPassword = false;
			StopAllCoroutines();
		}
		
		public override void OnEnterState(string prevStateName)
		{
			StartCoroutine(OnEnterStateCoro());
		}

		System.Collections.IEnumerator OnEnterStateCoro()
		{
			connectingTimeout = 10;
			while( hostDataList.Count > 0 )
			{
				connecting = true;
				currentHostData = hostDataList[0];
				
				hostDataList.RemoveAt(0);
				
				Debug.Log("[ConnectState.TryConnectionToServer] " + currentHostData.gameName);
				
				serverPassword = string.Empty;
				
				connectingTimeout = 10;
				askForServerPassword = currentHostData.passwordProtected;
				
				// Waits in 0.25-second steps until the OK button in _drawAskPassword clears the
				// flag, so serverPassword holds what the player typed.
				while (askForServerPassword)
				{
					yield return new WaitForSeconds(0.25f);
				}
				
				NetworkConnectionError err = Network.Connect(currentHostData, serverPassword);

				// NoError only means the attempt started; the result arrives later through
				// OnConnectedToServer or OnFailedToConnect. The 10-second wait gives it that time
				// before the next host is tried.
				if(err == NetworkConnectionError.NoError)
				{
					game.connectedServerName = currentHostData.gameName;
					yield return new WaitForSeconds(10);
				}
				else if (err !=NetworkConnectionError.NoError)
				{
					Debug.LogError("[ConnectState.TryConnectionToServer] Err: " + err);
				}
			}

		}
		
		private void OnFailedToConnect(NetworkConnectionError error)
		{
			// Ignored when this instance is itself the server.
			if (Network.isServer) return;

			// A wrong password returns to the server list whatever autoJoin is.
			if(error == NetworkConnectionError.InvalidPassword)
			{
				NetworkGame.instance.showError("Wrong server password");
				game.useState("serverList");
				return;
			}

			// In auto-join mode the failure is only logged and the coroutine goes on to its next
			// host. Otherwise the error is shown, logged to analytics, and the state returns to
			// the server list.
			if (autoJoin)
			{
				Debug.LogWarning("Autojoin Error: " + error.ToString());
			}
			else
			{
				Debug.LogWarning("[ConnectState] OnFailedToConnect: " + error.ToString());
				NetworkGame.instance.showError("Error: " + error.ToString());
				_failToConnect();

				game.useState("serverList");
			}
		}
		
		public override void OnExitState(string nextStateName)
		{
			// "lobby" keeps the connection open; any other next state tears down the connection
			// and the net players.
			if (nextStateName != "lobby")
			{
				Debug.Log("[ConnectState.OnExitState] Network disconnect");
				
				Network.Disconnect();
				game.destroyAllNetPlayers();

				Application.LoadLevel("_empty");
			}
		}
		
		void Update()
		{
			// The countdown runs only while no local NetPlayer exists and no password is being
			// asked for.
			if(NetPlayer.myNetPlayer == null && !askForServerPassword)
			{
				connectingTimeout -= Time.deltaTime;
			}
		}
		
		void OnGUI()
		{
			GUI.skin = game.guiSkin;
			
			NetworkGame.instance.beginWindow(true);
			
			if(askForServerPassword)
			{
				_drawAskPassword();
			}
			else
			{
				_drawCountdown();
			}
			
			NetworkGame.instance.endWindow();
		}
		
		void OnConnectedToServer()
		{
			_lobbyConnectOk();
			
			game.useState("lobby");
		}
		
		void _drawCountdown()
		{
			bool exit = false;

			GUILayout.BeginVertical("Panel");

			GUILayout.FlexibleSpace();
			// The countdown has three phases: the waiting message with rounded seconds down to 1,
			// the no-response message below 1, and a return to the server list below -5. For
			// example, at 0.4 the no-response message shows, and at -5.2 exit is set.
			if (connectingTimeout < -5f)
			{
				exit = true;
			}
			else if (connectingTimeout < 1f)
			{
				GUILayout.Label("No response from the server. Try another", "InGame msg");
				// _noResponse logs only while connecting is true, and the next line clears it.
				// This branch runs on every GUI event, but the analytics event fires once per
				// attempt.
				_noResponse();
				connecting = false;

				if (!autoJoin)
				{
					GUILayout.Space(20f);
					GUILayout.BeginHorizontal();

					GUILayout.FlexibleSpace();
					if (UI.LayoutButton("Connect to the next free server", "button"))
					{
						game.useState("serverList");
						game.state_serverList.quickJoin();
					}
					GUILayout.FlexibleSpace();

					GUILayout.EndHorizontal();
				}
			}
			else
			{
				GUILayout.Label(string.Format("Waiting for server connection ({0:0})", connectingTimeout), "InGame msg");
			}

			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			
			// The state change comes after EndVertical, so the layout groups stay balanced for
			// this pass.
			if (exit)
			{
				game.useState("serverList");
			}

		}
		
		void _drawAskPassword()
		{
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			GUILayoutOption itemsWidth = GUILayout.Width(250);
			GUILayout.BeginVertical("Panel",itemsWidth);

			GUILayout.Label("This server is private.", "Panel header dark");
				
			GUILayout.Space(20f);
			GUILayout.BeginHorizontal();
			GUILayout.Space(20);

			GUILayout.BeginVertical();
			GUILayout.Label("Please enter the password.", "Paragraph");
			
			GUI.SetNextControlName("PasswordField");
			serverPassword = GUILayout.TextField(serverPassword, "Text Field Centered", itemsWidth);
			
			// Focus is forced onto the field on every GUI event, so keyboard input stays in it.
			GUI.FocusControl("PasswordField");
			
			if (serverPassword.Length == 0)
			{
				Rect lastRect = GUILayoutUtility.GetLastRect();
				GUI.Label(lastRect, "Insert the server password here", "TextField help");
			}
			
			// OK is disabled while the password is empty, so the prompt cannot be dismissed blank.
			GUI.enabled = (serverPassword.Length != 0);
			
			GUILayout.Space(10);
			
			if (UI.LayoutButton("OK", "button", itemsWidth))
			{
				askForServerPassword = false;
			}
			
			GUI.enabled = true;
			
			GUILayout.EndVertical();
			
			GUILayout.Space(15f);
			GUILayout.EndHorizontal();
			GUILayout.Space(20f);
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();

			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
		}

		void _noResponse()
		{
			if (!connecting)
				return;
			
			Analytics.NewEvent("LobbyConnect", 0f, "NoResponse");
		}
		
		void _failToConnect()
		{
			Analytics.NewEvent("LobbyConnect", 0f, "FailToConnect");
		}

		void _lobbyConnectOk()
		{			
			Analytics.NewEvent("LobbyConnect", 0f, "OK");
		}
			
	}
}
