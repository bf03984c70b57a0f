/*
 * Drives the pre-match lobby of a networked match: it draws both team rosters, the host's server
 * and match settings, and a game-mode and map picker, and it starts the match. Entering the state
 * resets chat and selections, seats former spectators on the smaller team and restarts a
 * five-second warmup. Update counts the warmup down and quits an idle host. OnGUI shows either the
 * lobby menu or the picker depending on showMapSelection, then paints tooltips last from
 * GUI.tooltip strings prefixed 'user:' or 'btn:' that the draw methods set. Setting changes are
 * made on the host, written to game.match and pushed to clients through Server calls, and the
 * _startMatch coroutine closes the server, waits, and moves to the loadMap state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RENNOTIA.Util;
using RENNOTIA.OGATMOD;

namespace RENNOTIA.OGAT.State
{
	/// <summary>
	/// OnEnterState and OnExitState bracket one lobby visit, while Update and OnGUI run every frame
	/// and every GUI event; all of them read and write the shared match settings in game.match.
	/// </summary>
	public class Lobby : StateBase
	{

		//
		// Subcomponents.
		//
		public GlobalChat _globalChat;

		/// <summary>
		/// Seconds left before the host may start a match. It is set to 5 on entering the lobby and
		/// clamped at 0 in Update, so the Start button's exact comparison with 0 can succeed.
		/// </summary>
		float warmupCountdown;
		/// <summary>
		/// When true, OnGUI draws the mode and map picker instead of the lobby menu. The Mode and
		/// Map buttons set it; the picker's OK button and OnEnterState clear it.
		/// </summary>
		bool showMapSelection;
		/// <summary>
		/// Cleared on each repaint by _handleTooltips and set again while the tooltip names a
		/// player; _drawTeam highlights that player's row.
		/// </summary>
		NetPlayer mouseOverPlayer = null; // player the mouse is over

		public ClassSelection classSelection;
		public Texture2D tex_premium;
		public Texture2D tex_developer;
		public Texture2D tex_lock;
		public Texture2D tex_randomMap;

		/// <summary>
		/// Starts on the competitive tab and keeps its value across lobby visits, because
		/// OnEnterState does not reset it.
		/// </summary>
		GameMode.Category gameModeType = GameMode.Category.COMPETITIVE; // filter in gamemode selector

		/// <summary>
		/// The tooltip strings carry a 'btn:' prefix, which _handleTooltips strips before showing
		/// the rest as a plain text box; '\n' splits the box into lines.
		/// </summary>
		GUIContent txt_friendlyFire = new GUIContent("Friendly fire", "btn:If on, players can damage their teammates.");
		GUIContent txt_autoTeamSwap = new GUIContent("Auto team swap", "btn:If on, teams are swapped at the end of every match.");
		GUIContent txt_unlockTeams = new GUIContent("Unlock teams", "btn:Teams are locked.\nOnly the admin can choose the teams.");
		GUIContent txt_lockTeams = new GUIContent("Lock teams", "btn:Teams are unlocked.\nEveryone can choose which team to use.");
		/// <summary>
		/// Empty text: the force-switch and kick buttons take their look from their GUI styles, and
		/// only the tooltip explains them.
		/// </summary>
		GUIContent txt_forceTeamSwitch = new GUIContent("", "btn:Move the player to the other team.");
		GUIContent txt_kickPlayer = new GUIContent("", "btn:Kick the player out of this match.");
		GUIContent txt_switchAll = new GUIContent("Swap teams", "btn:Swap teams.\nEveryone moves to the other team.");
		GUIContent txt_shuffleAll = new GUIContent("Shuffle all", "btn:Shuffle all players.\nThe number of players in each team is preserved.");
		GUIContent txt_autoBalance = new GUIContent("Auto balance", "btn:Teams are balanced using the win/loss ratio of every player.");
		GUIContent txt_serverClosed = new GUIContent("Closed", "btn:Server is closed.\nNew players can't enter this lobby.");
		GUIContent txt_serverOpen = new GUIContent("Open", "btn:Server is open to all.\nEveryone can enter this lobby.");
		GUIContent txt_spectateAutoJoin = new GUIContent("Spectator auto join", "btn:If on, will let spectators freely enter the match.\n");

		/// <summary>
		/// Set to 30 pixels and shared by the Lvl and Ping columns of both the header and the
		/// player rows, so those columns line up.
		/// </summary>
		GUILayoutOption width50 = GUILayout.Width(30f);
		
		Vector2 gameModeScroll = Vector2.zero;
		Vector2 mapScroll = Vector2.zero;
		
		/// <summary>
		/// False while _startMatch counts down. The command and settings panels assign it to
		/// GUI.enabled, which greys their buttons during that time.
		/// </summary>
		public bool canStart = true;
		
		private Vector2 gamemodeDescScrollPos = Vector2.zero;

		void OnEnable() {
            
            game.match.opt_doubleDamage = true;
        }

		/// <summary>
		/// On the host only, stores four match options in PlayerPrefs under their option names as 1
		/// or 0. It then stops this component's coroutines, which also cancels a pending
		/// _startMatch.
		/// </summary>
		void OnDisable() {
			if (Network.isServer) {
				PlayerPrefs.SetInt("opt_lockedTeams", game.match.opt_lockedTeams ? 1 : 0);
				PlayerPrefs.SetInt("opt_friendlyFire", game.match.opt_friendlyFire ? 1 : 0);
				PlayerPrefs.SetInt("opt_autoTeamSwap", game.match.opt_autoTeamSwap ? 1 : 0);
                PlayerPrefs.SetInt("opt_spectateAutoJoin", game.match.opt_spectateAutoJoin ? 1 : 0);
			}
			StopAllCoroutines();
		}

		/// <summary>
		/// Runs on every entry into the lobby, including a return from a finished match.
		/// prevStateName decides whether chat and selections are kept.
		/// </summary>
		public override void OnEnterState(string prevStateName)
		{
			game.needMasterServerRegistration = true;
			
			showMapSelection = false;
			
			canStart = true;

            _globalChat.mode = GlobalChat.Mode.MATCH_VIEW;

			// A return from the results screen keeps the chat history and the chosen mode and map.
			// Any other entry clears both chats and falls back to the first mode and map.
			// Dedicated servers skip this step, and OnGUI draws nothing for them either.
			if ( (prevStateName != game.state_results.name) && !Config.dedicated_server_active) {
                _globalChat.resetMatchChat();
				Chat matchChat = FindObjectOfType(typeof(Chat)) as Chat;
				matchChat.reset();
				
				// Reset gamemode / map
				game.match.selectedGameModeIndex = 0;
				game.match.selectedMapIndex = 0;
			}

            /* Move spectators onto the current teams */
            if (Network.isServer) {
                // Only non-spectators count toward the team sizes, and any team other than 0
                // counts as red.
                int n_blue = 0, n_red = 0;
                foreach (NetPlayer netPlayer in NetPlayer.players) {
                    if (netPlayer.spectator) {
                        continue;
                    }
                    if (netPlayer.team == 0) {
                        n_blue++;
                    }
                    else {
                        n_red++;
                    }
                }
                // Each spectator joins whichever side is smaller at that moment, with ties going
                // to blue (team 0), and the counts update as they go. Example: with 3 blue, 2 red
                // and two spectators, the first goes red (3 > 2), which makes 3 and 3, so the
                // second goes blue.
                foreach (NetPlayer netPlayer in NetPlayer.players) {
                    if (netPlayer.spectator) {
                        Debug.Log("Spectator join the game: " + netPlayer.profile.username);
                        if (n_blue > n_red) {
                            Server.setTeam(netPlayer, 1);
                            n_red++;
                        } else {
                            Server.setTeam(netPlayer, 0);
                            n_blue++;
                        }
                        // Gotta announce this to everyone, NetPlayer.spectator is not networked
                        Server.instance.networkView.RPC("C_setSpectator", RPCMode.All, netPlayer.networkView.viewID, false);

                    }
                }

            }

			// Disable crap
			game.gameMode.gameObject.SetActive(false);

			// Restarted on every entry, so the host must wait five seconds again after each match.
			warmupCountdown = 5f;
			
			// The local player may not exist yet. Custom maps are loaded for that player's profile
			// only when it does.
			if (NetPlayer.myNetPlayer != null) {
				CustomMaps.instance.UpdateMapList(NetPlayer.myNetPlayer.profile);
			}
			Analytics.NewEvent("NewPlayerStats", 1f, "4_Lobby", true);
		}
		
		public override void OnExitState(string nextStateName) {
			// network disconnect 
			if (nextStateName != "loadMap") {
				// Any exit except into map loading ends the session: the connection is dropped,
				// all networked players are destroyed and the empty scene is loaded. Chat leaves
				// match view in both cases.
				Debug.Log("[LobbyState.OnExitState] Network disconnect");
				Network.Disconnect();
                game.destroyAllNetPlayers();
				Application.LoadLevel("_empty");
			}
        
            _globalChat.mode = GlobalChat.Mode.CHAT_VIEW;
        }

		void Update() {
			
			// The countdown is clamped at zero. For example, 0.02 left minus a 0.03 frame gives 0
			// rather than -0.01, which the == 0 test in _drawPlayerCommands needs.
			warmupCountdown -= Time.deltaTime;
			warmupCountdown = Mathf.Max(0f, warmupCountdown);
			
			// Idle shutdown applies only to a host that has no incoming password and is not a
			// dedicated server. The shared countdown is only decreased here; once it drops below
			// zero the host quits the server and logs an error.
			if (Network.isServer && Network.incomingPassword == string.Empty) {
				if (!Config.dedicated_server_active) {
					game.autoQuitCountdown.val -= Time.deltaTime;
					if (game.autoQuitCountdown.val < 0f) {
						Debug.LogError("Idle server. Disconnecting...");
						game.quitServer();
					}
				}
			}
			
		}

		/// <summary>
		/// Draws nothing on a dedicated server. Otherwise the window holds two columns side by
		/// side: the lobby menu or the picker on the left, and the global chat on the right. While
		/// the picker is open, both columns get 5 pixels of padding at the bottom.
		/// </summary>
		void OnGUI() {
			
			if (Config.dedicated_server_active) {
				return;
			}
			
			GUI.skin = game.guiSkin;
			NetworkGame.instance.beginWindow(true);

			GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            if (showMapSelection) {
                _drawMapSelector();
                GUILayout.Space(5);
            } else {
                _drawLobbyMenu();
            }
            GUILayout.EndVertical();
            GUILayout.BeginVertical(); _globalChat.draw(); if (showMapSelection) GUILayout.Space(5); 
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();


			// Tooltips are drawn after the window closes, first the chat's and then the lobby's,
			// so they paint over the window contents.
			NetworkGame.instance.endWindow();
            _globalChat.handleTooltips();
			_handleTooltips();
		}

		/// <summary>
		/// Reads GUI.tooltip, which the earlier draw calls set for the hovered control, and acts on
		/// its prefix. 'user:' followed by a player uid draws a stats card; 'btn:' followed by text
		/// draws a plain text box.
		/// </summary>
		void _handleTooltips() {
			// The hovered player is cleared on each repaint and set again below, so the row
			// highlight goes away as soon as the mouse leaves a name. _drawTeam runs earlier in
			// OnGUI, so it sees the value from the previous pass.
			if (Event.current != null && Event.current.type == EventType.Repaint) {
				mouseOverPlayer = null;
			}
			if (GUI.tooltip != string.Empty) {
				// Input.mousePosition has its origin at the bottom left. The rects below therefore
				// use Screen.height - anchor.y to get a top-left GUI y, placed 10 pixels right and
				// 15 pixels down from the cursor.
				Vector2 anchor = GUIUtility.ScreenToGUIPoint(Input.mousePosition);

				if (GUI.tooltip.StartsWith("user:")) {
					// Strips the 5-character 'user:' prefix, leaving the uid that _drawTeam put
					// there.
					string uid = GUI.tooltip.Substring(5);
					NetPlayer netPlayer = NetPlayer.findNetPlayerByUID(uid);

					mouseOverPlayer = netPlayer;

					UserProfile profile = netPlayer.profile;

					// Guest profiles get no card at all.
					if (profile.public_session_token != "guest") {

						Rect tooltipRect = new Rect(anchor.x + 10, Screen.height - anchor.y + 15, 305, 130) ;
						// Keeps the 305-pixel card inside the right edge of the screen. Example:
						// with a screen width of 1280 and cursor x of 1200, x becomes 1210 and is
						// clamped to 975.
						tooltipRect.x = Mathf.Min(Screen.width - tooltipRect.width, tooltipRect.x);
						GUI.Label(tooltipRect, string.Empty, "tooltip");
						// The card's content is inset 5 pixels inside the tooltip background.
						tooltipRect.x += 5;
						tooltipRect.y += 5;

						GUI.Label(tooltipRect, game.avatars[profile.avatarIndex].img, "avatarImgSmall");
						// Moves to the right of the avatar and narrows to a 16-pixel row. The name
						// and the account type share this rect, and their styles align them left
						// and right.
						tooltipRect.x += 50;
						tooltipRect.height = 16;
						tooltipRect.width -= 80;						
						GUI.Label(tooltipRect, string.Format("<b>{0} ({1})</b>", profile.username, profile.level), "Mini label");
						GUI.Label(tooltipRect, profile.accountTypePretty, "Mini label right");
						// A non-empty accountType gets a badge: 'dev' draws the developer texture,
						// and any other value draws the premium texture.
						if (profile.accountType != string.Empty) {
							Rect starsRect = new Rect(tooltipRect);
							starsRect.width = 16;
							// Places the 16-pixel badge near the card's right edge. Starting from
							// card x + 55, it adds 305 - 16 - 60 = 229 and lands at card x + 284.
							starsRect.x += 305 - starsRect.width - 60;
							if (profile.accountType == "dev") {
								GUI.DrawTexture(starsRect, tex_developer, ScaleMode.StretchToFill, true);
							} else {
								GUI.DrawTexture(starsRect, tex_premium, ScaleMode.StretchToFill, true);
							}
						}

						tooltipRect.y += 25;


						// The stats shown depend on the current mode's short name. Each branch
						// sums the per-side counters into a total bar, and the two-sided branches
						// add one bar per side, spaced 25 and then 20 pixels apart.
						if (game.gameMode.config.modeNameShort == "GaT"){
							int numPlays = profile.nPlays_guard + profile.nPlays_thief;
							int numWins = profile.nWins_guard + profile.nWins_thief;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Guard victories: {0}/{1}", profile.nWins_guard,profile.nPlays_guard), profile.nWins_guard, profile.nPlays_guard, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Thief victories: {0}/{1}", profile.nWins_thief, profile.nPlays_thief), profile.nWins_thief, profile.nPlays_thief, true);
							
						} else if (game.gameMode.config.modeNameShort == "ZR"){
							int numPlays = profile.nPlays_survivor + profile.nPlays_zombie;
							int numWins = profile.nWins_survivor + profile.nWins_zombie;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Survivor victories: {0}/{1}", profile.nWins_survivor, profile.nPlays_survivor), profile.nWins_survivor, profile.nPlays_survivor, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Zombie victories: {0}/{1}", profile.nWins_zombie, profile.nPlays_zombie), profile.nWins_zombie, profile.nPlays_zombie, true);

						} else if (game.gameMode.config.modeNameShort == "DE"){
							int numPlays = profile.nPlays_counterTerr + profile.nPlays_terrorist;
							int numWins = profile.nWins_counterTerr + profile.nWins_terrorist;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("CounterTerror victories: {0}/{1}", profile.nWins_counterTerr, profile.nPlays_counterTerr), profile.nWins_counterTerr, profile.nPlays_counterTerr, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Terrorist victories: {0}/{1}", profile.nWins_terrorist, profile.nPlays_terrorist), profile.nWins_terrorist, profile.nPlays_terrorist, true);

							
						} else if (game.gameMode.config.modeNameShort == "TDM"){
							int numPlays = profile.nPlays_tdm_blue + profile.nPlays_tdm_red;
							int numWins = profile.nWins_tdm_blue + profile.nWins_tdm_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Guard victories: {0}/{1}", profile.nWins_tdm_blue, profile.nPlays_tdm_blue), profile.nWins_tdm_blue, profile.nPlays_tdm_blue, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Thieves victories: {0}/{1}", profile.nWins_tdm_red, profile.nPlays_tdm_red), profile.nWins_tdm_red, profile.nPlays_tdm_red, true);

							
						} else if (game.gameMode.config.modeNameShort == "gTDM"){
							int numPlays = profile.nPlays_gtdm_blue + profile.nPlays_gtdm_red;
							int numWins = profile.nWins_gtdm_blue + profile.nWins_gtdm_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Blue victories: {0}/{1}", profile.nWins_gtdm_blue, profile.nPlays_gtdm_blue), profile.nWins_gtdm_blue, profile.nPlays_gtdm_blue, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Red victories: {0}/{1}", profile.nWins_gtdm_red, profile.nPlays_gtdm_red), profile.nWins_gtdm_red, profile.nPlays_gtdm_red, true);

							
						} else if (game.gameMode.config.modeNameShort == "MB"){
							// For this mode and the others like it, only the total bar is drawn,
							// but y still advances by 25 and 20. The country line therefore lands
							// where it does in the two-sided branches.
							int numPlays = profile.nPlays_mb_blue + profile.nPlays_mb_red;
							int numWins = profile.nWins_mb_blue + profile.nWins_mb_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							tooltipRect.y += 20;
							
						} else if (game.gameMode.config.modeNameShort == "SOC"){
							int numPlays = profile.nPlays_soc_blue + profile.nPlays_soc_red;
							int numWins = profile.nWins_soc_blue + profile.nWins_soc_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							tooltipRect.y += 20;
							
						} else if (game.gameMode.config.modeNameShort == "IG"){
							int numPlays = profile.nPlays_ig_blue + profile.nPlays_ig_red;
							int numWins = profile.nWins_ig_blue + profile.nWins_ig_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							tooltipRect.y += 20;
							
						} else if (game.gameMode.config.modeNameShort == "VIP"){
							int numPlays = profile.nPlays_vip_blue + profile.nPlays_vip_red;
							int numWins = profile.nWins_vip_blue + profile.nWins_vip_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Guards victories: {0}/{1}", profile.nWins_vip_blue, profile.nPlays_vip_blue), profile.nWins_vip_blue, profile.nPlays_vip_blue, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Killers victories: {0}/{1}", profile.nWins_vip_red, profile.nPlays_vip_red), profile.nWins_vip_red, profile.nPlays_vip_red, true);
							
						} else if (game.gameMode.config.modeNameShort == "CTF"){
							int numPlays = profile.nPlays_ctf_blue + profile.nPlays_ctf_red;
							int numWins = profile.nWins_ctf_blue + profile.nWins_ctf_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Blue victories: {0}/{1}", profile.nWins_ctf_blue, profile.nPlays_ctf_blue), profile.nWins_ctf_blue, profile.nPlays_ctf_blue, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Red victories: {0}/{1}", profile.nWins_ctf_red, profile.nPlays_ctf_red), profile.nWins_ctf_red, profile.nPlays_ctf_red, true);
							
						} else if (game.gameMode.config.modeNameShort == "igCTF"){
							int numPlays = profile.nPlays_igctf_blue + profile.nPlays_igctf_red;
							int numWins = profile.nWins_igctf_blue + profile.nWins_igctf_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							tooltipRect.y += 20;
							
						} else if (game.gameMode.config.modeNameShort == "gCTF"){
							int numPlays = profile.nPlays_gctf_blue + profile.nPlays_gctf_red;
							int numWins = profile.nWins_gctf_blue + profile.nWins_gctf_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							tooltipRect.y += 20;
							
						} else if (game.gameMode.config.modeNameShort == "SL"){
							int numPlays = profile.nPlays_sl_blue + profile.nPlays_sl_red;
							int numWins = profile.nWins_sl_blue + profile.nWins_sl_red;
							UI.Progressbar(tooltipRect, string.Format("Total victories: {0}/{1}", numWins, numPlays), numWins, numPlays, true);

							tooltipRect.y += 25;
							UI.Progressbar(tooltipRect, string.Format("Guards victories: {0}/{1}", profile.nWins_sl_blue, profile.nPlays_sl_blue), profile.nWins_sl_blue, profile.nPlays_sl_blue, true);

							tooltipRect.y += 20;
							UI.Progressbar(tooltipRect, string.Format("Slender victories: {0}/{1}", profile.nWins_sl_red, profile.nPlays_sl_red), profile.nWins_sl_red, profile.nPlays_sl_red, true);
							
						}
						
						
						
						// If no branch matched the mode, y moves only 30 pixels from the name row,
						// so the country line sits higher.
						tooltipRect.y += 30;
						GUI.Label(tooltipRect, string.Format("From: {0}", profile.countryFull), "Mini label");
					}
				}
				else if (GUI.tooltip.StartsWith("btn:")) {
					// Strips the 4-character 'btn:' prefix.
					string str = GUI.tooltip.Substring(4);
					Rect tooltipRect = new Rect(anchor.x + 10, Screen.height - anchor.y + 15, 300, 60);
					tooltipRect.x = Mathf.Min(Screen.width - tooltipRect.width, tooltipRect.x);
					// Unlike the player card, this 300x60 box is clamped on both axes, so it stays
					// on screen near the bottom-right corner.
					tooltipRect.y = Mathf.Min(Screen.height - tooltipRect.height, tooltipRect.y);
					GUI.Label(tooltipRect, str, "tooltip");
				}
			}
		}

		/// <summary>
		/// Draws the server title, the score row, both team rosters, an XP warning when the teams
		/// are unbalanced, and then the settings panel and player commands side by side. Nothing is
		/// drawn until the local NetPlayer exists.
		/// </summary>
		void _drawLobbyMenu() {

			if (NetPlayer.myNetPlayer == null) {
				return;
			}

			GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            GUILayout.Space(5);
			_drawServerTitle();
            GUILayout.EndHorizontal();
			GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
				// Each score label's rect is reused to draw the team name from the mode config on
				// top of the same box.
				GUILayout.Label(game.match.nWin_blue.val.ToString(), "Lobby Blue score");
				GUI.Label(GUILayoutUtility.GetLastRect(), game.gameMode.config.blueTeamLabel, "Blue team label");
				
				GUILayout.Label(game.match.nWin_red.val.ToString(), "Lobby Red score");
				GUI.Label(GUILayoutUtility.GetLastRect(), game.gameMode.config.redTeamLabel, "Red team label");
            GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			// Team 0 is the blue panel on the left, and team 1 is the red panel on the right.
			_drawTeam(0);
			_drawTeam(1);
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndVertical();

            
			
			// unbalanced teams
			if (!isBalanced()) {
				// Every player sees this whenever isBalanced returns false, which includes the
				// cases where one team is empty or both teams have fewer than two players.
				GUILayout.Space(10);
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.Label("Unbalanced teams: this match will give you a reduced amount of XP", "paragraph");
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
			}
			
			GUILayout.FlexibleSpace();
			
			GUILayout.BeginHorizontal();
            GUILayout.BeginVertical("Panel");
			_drawServerSettings();
            GUILayout.EndVertical();
			GUILayout.Space(5);
			GUILayout.BeginVertical(GUILayout.Width(200));
			_drawPlayerCommands();
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			
			GUILayout.FlexibleSpace();
		}

		/// <summary>
		/// Every player gets the team-switch control; the host also gets the team-lock toggle and
		/// the Start button. Buttons are greyed while canStart is false, and GUI.enabled is reset
		/// to true at the end so later drawing is not greyed.
		/// </summary>
		void _drawPlayerCommands() { 
			GUILayout.Space(5);

			// team switch
			GUI.enabled = canStart;
			// With teams locked, non-hosts see a disabled placeholder instead of the Switch
			// button, and the host keeps the Switch button. The previous enabled state is restored
			// afterward.
			if (game.match.opt_lockedTeams && !Network.isServer) {
				bool oldGUIEnabled = GUI.enabled;
				GUI.enabled = false;
				UI.LayoutButton("Teams locked", "button_small_font");
				GUI.enabled = oldGUIEnabled;
			}
			else if (UI.LayoutButton("Switch team", "button_small_font")) {
				NetPlayer localNetPlayer = NetPlayer.myNetPlayer;
				int destinationTeam;
				// Team 0 goes to team 1, and any other team goes to team 0.
				if (NetPlayer.myNetPlayer.team == 0) {
					destinationTeam = 1;
				} else {
					destinationTeam = 0;
				}
				Server.setTeam(localNetPlayer, destinationTeam);
			}

			if (Network.isServer) {
				// lock teams
				if (game.match.opt_lockedTeams) {
					// The lock is flipped only on the host and then broadcast through
					// Server.do_sendMatchInfo.
					if (UI.LayoutButton(txt_unlockTeams, "button_small_font")) {
						game.match.opt_lockedTeams = false;
						Server.do_sendMatchInfo(null);
					}
				} else {
					if (UI.LayoutButton(txt_lockTeams, "button_small_font")) {
						game.match.opt_lockedTeams = true;
						Server.do_sendMatchInfo(null);
					}
				}
				GUILayout.FlexibleSpace();
				
				// start game!
				if (warmupCountdown == 0f) { 
					// Start runs _startMatch as a coroutine. The button appears only once the
					// warmup has reached exactly zero.
					if (UI.LayoutButton("Start match!", "StartMatch")) {
						StartCoroutine(_startMatch());
					}
				} else {
					GUI.enabled = false;
					// Shows the whole seconds left, truncated: 4.7 seconds displays as 4, and the
					// final second displays as 0.
					UI.LayoutButton(string.Format("Warmup time - {0}", (int)warmupCountdown), "StartMatch");
					GUI.enabled = true;
				}
				GUILayout.Space(5);
			}
			GUI.enabled = true;
		}

		/// <summary>
		/// Draws a 100-pixel label and a folder-style button on a row at least 270 pixels wide, and
		/// returns true on the frame the button is clicked.
		/// </summary>
		bool _drawFolderOpen(string prefix, string btnText) {
			bool clicked = false;
			GUILayout.BeginHorizontal(GUILayout.MinWidth(270));
			GUILayout.Space(5);
			GUILayout.Label(prefix, "Paragraph", GUILayout.Width(100));
			clicked = UI.LayoutButton(btnText, "Folder open");
			GUILayout.EndHorizontal();
			return clicked;
		}

		/// <summary>
		/// Everyone sees the settings panel, but it is enabled only on the host while canStart
		/// holds, so clients see the current settings read-only. Each change writes game.match and
		/// then calls Server.do_sendMatchInfo.
		/// </summary>
		void _drawServerSettings() {
			GUILayout.Label("Server settings", "Panel header dark", GUILayout.Height(30));
			GUILayout.BeginHorizontal();
			GUI.enabled = Network.isServer && canStart;

            GUILayout.BeginHorizontal();
            GUILayout.Space(5);
			GUILayout.BeginVertical(GUILayout.Height(150));
			GUILayout.Space(5);
			string gamemodeBtnStr = game.match.useRandomGamemode ? "Random game mode" : game.gameMode.config.modeName;
			if (_drawFolderOpen("Mode", gamemodeBtnStr)) {
				showMapSelection = true;
			}
			GUILayout.Space(5);

			string mapBtnStr;
			// The map button shows, in order of priority: "Random map", the custom map uid when
			// one is set, or the current map's English name.
			if (game.match.useRandomMap) {
				mapBtnStr = "Random map";
			} else if (game.match.customMapUID.Length != 0) {
				mapBtnStr = game.match.customMapUID;
			} else {
				mapBtnStr = game.currentMap.name_en;
			}
			if (_drawFolderOpen("Map", mapBtnStr)) {
				showMapSelection = true;
			}


			// Lives limit
			if (game.gameMode.config.hasMaxLives) {
				GUILayout.Space(5);
				// Shown only for modes with a lives limit. The selector offers 0 to 100, and match
				// info is sent only when the value actually changes.
				int newMaxLives = UI.LayoutIntSelector("Max lives", game.match.maxRespawns.val, 0, 100, "Infinite");
				if (newMaxLives != game.match.maxRespawns.val) {
					game.match.maxRespawns.val = newMaxLives;
					Server.do_sendMatchInfo(null);
				}
			}                   

			GUILayout.BeginHorizontal(GUILayout.Width(255));
			GUILayout.BeginVertical();
			
			// The toggle edits opt_friendlyFire through ref, and a true return triggers a
			// broadcast.
			if (UI.LayoutToggle(ref game.match.opt_friendlyFire, this.txt_friendlyFire)) {
				Server.do_sendMatchInfo(null);
			}

			if ( game.gameMode.config.hasAutoJoin ) {
				// Spectator auto-join and a lives limit do not go together. When the mode has
				// lives and maxRespawns is nonzero, an active auto-join is switched off and
				// broadcast, and its toggle is greyed. Example: setting Max lives to 3 above turns
				// auto-join off in the same pass.
				bool disableSpectatorJoin = game.gameMode.config.hasMaxLives && (game.match.maxRespawns.val != 0);
				if (disableSpectatorJoin && game.match.opt_spectateAutoJoin) {
					game.match.opt_spectateAutoJoin = false;
					Server.do_sendMatchInfo(null);
				}

				bool oldGUIEnabled = GUI.enabled;
				GUI.enabled = !disableSpectatorJoin && Network.isServer && canStart;
				if (UI.LayoutToggle(ref game.match.opt_spectateAutoJoin, this.txt_spectateAutoJoin)) {
					Server.do_sendMatchInfo(null);
				}
				// Restoring the panel's enabled state keeps the autoswap and mode-option toggles
				// below usable.
				GUI.enabled = oldGUIEnabled;
			}
			
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical();
			
			if (game.gameMode.config.hasAutoswap &&UI.LayoutToggle(ref game.match.opt_autoTeamSwap, this.txt_autoTeamSwap)) {
				Server.do_sendMatchInfo(null);
			}
			
			// Each option of the current mode gets a toggle bound to its value field.
			foreach (GameMode.Option opt in game.gameMode.options) {
				if (UI.LayoutToggle(ref opt.value, opt.name)) {
					Server.do_sendMatchInfo(null);
				}
			}
			
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
            GUILayout.EndHorizontal();



			// The team tools below are drawn only on the host and are greyed during the start
			// countdown.
			GUI.enabled = canStart;
			GUILayout.FlexibleSpace();

			GUILayout.BeginVertical();
			if (Network.isServer) {
				if (UI.LayoutButton(txt_autoBalance, "button_small_font", GUILayout.Width(120))) {
					Server.autoBalance();
				}
				if (UI.LayoutButton(txt_switchAll, "button_small_font", GUILayout.Width(120))) {
					// Change everyone's team.
					foreach (NetPlayer netPlayer in NetPlayer.players) {
						NetPlayer local_netPlayer = netPlayer;
						int destination_team;
						if (netPlayer.team == 0) {
							destination_team = 1;
						} else {
							destination_team = 0;
						}
						Server.setTeam(local_netPlayer, destination_team);
					}
					Server.instance.sendSystemChatMsg(string.Format("Admin swapped teams"), true, true);
					
					// Swap teams scores
					int tmpWinCount = game.match.nWin_blue.val;
					// The scores are swapped too, so each side's wins stay with the players who
					// earned them.
					game.match.nWin_blue.val = game.match.nWin_red.val;
					game.match.nWin_red.val = tmpWinCount;
					
					Server.do_sendMatchInfo(null);
				}
				if (UI.LayoutButton(txt_shuffleAll, "button_small_font", GUILayout.Width(120))) {
					_shuffleAll();
				}
				if (UI.LayoutButton("Reset scores", "button_small_font", GUILayout.Width(120))) {
					game.match.nWin_blue.val = 0;
					game.match.nWin_red.val = 0;
					
					Server.do_sendMatchInfo(null);
					
					Server.instance.sendSystemChatMsg(string.Format("Admin reset teams scores"), true, true);
				}
			}
			GUILayout.EndVertical();
			GUILayout.Space(5);
			
			GUILayout.EndHorizontal();
			GUI.enabled = true;
		}

		void _drawServerTitle() {
            GUILayout.BeginVertical("Panel");
			GUILayout.BeginHorizontal("Panel header dark", GUILayout.Height(30));
			
			string serverName_str = string.Format("Server: {0}", game.connectedServerName);
			GUILayout.Label(serverName_str, "Lobby server name");

			// The capacity shown is maxNumConnections + 1. For example, 7 allowed connections
			// displays as x/8.
			string playerCount = string.Format("{0}/{1}", NetPlayer.players.Count, game.match.maxNumConnections.val + 1);
			GUILayout.Label(playerCount, "Lobby server info");
			GUILayout.Space(5);
			if (Network.isServer) {
				// Network.maxConnections also serves as the open/closed flag. A value of 0 refuses
				// new players, and reopening restores the configured maxNumConnections.
				if (Network.maxConnections == 0) {
					// server is closed - draw open server button
					if (UI.LayoutButton(txt_serverClosed, "button_small_font", GUILayout.Width(60))) {
						Network.maxConnections = game.match.maxNumConnections.val;
					}
				} else {
					// server is open - draw close server button
					if (UI.LayoutButton(txt_serverOpen, "button_small_font", GUILayout.Width(60))) {
						Network.maxConnections = 0;
					}
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
		
		
		/// <summary>
		/// Draws two panels. The first is a tabbed game-mode list with the selected mode's
		/// description; the second is a map list with a preview of the chosen map. An OK button
		/// returns to the lobby menu. Selections are written to game.match and pushed to clients
		/// through Server calls.
		/// </summary>
		private void _drawMapSelector() {
			GUILayoutOption categoryWidth = GUILayout.Width(637);
            GUILayoutOption panelWidth_small     = GUILayout.Width(240);
			
			NetPlayer localNetPlayer = NetPlayer.myNetPlayer;
			// Any non-empty account type counts as premium here, 'dev' included.
			bool isPremium = (localNetPlayer.profile.accountType.Length > 0);
			
			GUILayout.BeginVertical("Panel", categoryWidth);
            GUILayout.Label("Game modes", "Panel header dark", GUILayout.Height(30));

            GUILayout.Space(10);

            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
            GUILayout.Space(10);

            GUILayout.BeginVertical(panelWidth_small);
            GUILayout.BeginHorizontal();
            if (UI.LayoutButton("Competitive", (this.gameModeType == GameMode.Category.COMPETITIVE) ? "button_tab_left_selected" : "button_tab_left")) {
                this.gameModeType = GameMode.Category.COMPETITIVE;
            }
            if (UI.LayoutButton("Fun", (this.gameModeType == GameMode.Category.FUN)           ? "button_tab_center_selected" : "button_tab_center")) {
                this.gameModeType = GameMode.Category.FUN;
            }
            if (UI.LayoutButton("W.I.P.", (this.gameModeType == GameMode.Category.WIP)         ? "button_tab_right_selected" :"button_tab_right")) {
                this.gameModeType = GameMode.Category.WIP;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(2);
            
            gameModeScroll = GUILayout.BeginScrollView(gameModeScroll, false, true);
			// Random mode also turns on random map and clears any custom map uid. It then marks
			// the server for re-registration and broadcasts the change.
			if (UI.LayoutButton("Random", game.match.useRandomGamemode ? "List item selected" : "List item")) {
				game.match.useRandomGamemode = true;
				game.match.useRandomMap = true;
				
				Server.instance.sendSystemChatMsg("Gamemode: Random", true, true);
				
				game.needMasterServerRegistration = true;
				Server.do_sendMatchInfo(null);

                game.match.customMapUID = string.Empty;
			}


			for (int i = 0; i < game.gameModes.Count; i++ ) {
                // GUI.enabled is reset at the start of each entry, so one disabled mode does not
                // grey the next.
                GUI.enabled = true;
                // Skip unavailable
                GameMode gm = game.gameModes[i];
                // Only modes in the selected tab are listed, and modes that require a dedicated
                // server never appear.
                if (gm.config.modeType != this.gameModeType) { continue; }
				
				
				// skip modes that require a dedicated server
				if (gm.config.requireDedicated) { continue; }
				
				// Premium-only modes (for non-premium players) and locked modes stay visible but
				// greyed.
				if (gm.config.requirePremium && !isPremium) {
					GUI.enabled = false;
				}
				if (gm.config.locked) {
					GUI.enabled = false;
				}
				

                // The selected highlight is hidden while random mode is on, even though
                // selectedGameModeIndex still holds a value.
                if (UI.LayoutButton(gm.config.modeName + " [" + gm.config.modeNameShort + "]", (i == game.match.selectedGameModeIndex && !game.match.useRandomGamemode) ? "List item selected" : "List item")) {
					Server.instance.sendSystemChatMsg(string.Format("Gamemode: " + gm.config.modeName), true, true);
                    // Picking a mode turns random off for both mode and map, jumps to the index
                    // from game.getFirstMapIndex and tells clients to use that map's level. Any
                    // custom map uid is cleared.
                    game.match.selectedGameModeIndex = i;
                    game.match.useRandomGamemode = false;
                    game.match.useRandomMap = false;
                    game.match.selectedMapIndex = game.getFirstMapIndex();
                    Server.do_useMap(game.mapList[game.match.selectedMapIndex].levelName);

                    game.match.customMapUID = string.Empty;
                }
				
				// The last button's rect carries an overlay: a half-transparent lock for locked
				// modes, otherwise a premium icon, nudged a few pixels in.
				Rect rect = GUILayoutUtility.GetLastRect();
				if (gm.config.locked) {
					rect.x += 5;
					rect.y += 5;
					GUI.color = new Color(1,1,1,0.5f);
					GUI.Label(rect, string.Empty, "Locked");
					GUI.color = Color.white;
				}
				else if (gm.config.requirePremium) {
					rect.x += 4;
					rect.y += 2;
					GUI.Label(rect, tex_premium);
				}
			}
			GUI.enabled = true;
            GUILayout.EndScrollView();

            GUILayout.Space(10);
			
			GUILayout.EndVertical();
			GUILayout.Space(5);


			// show current gamemode
			GameMode gamemode = game.gameModes[game.match.selectedGameModeIndex];

			// This panel always describes game.gameModes[selectedGameModeIndex], including while
			// random mode is active.
			GUILayout.BeginVertical();
			
			GUILayout.Label(gamemode.config.modeName, "H1");
			Rect durationRect = GUILayoutUtility.GetLastRect();
			GUI.Label(durationRect, gamemode.config.matchDurationStr, "H1 detail right");
			
			gamemodeDescScrollPos = GUILayout.BeginScrollView(gamemodeDescScrollPos);
			GUILayout.Label(gamemode.config.description, "Paragraph");
			GUILayout.EndScrollView();
			GUILayout.EndVertical();
			
			GUILayout.Space(10);
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			
			GUILayout.Space(2);
			
			GUILayout.BeginVertical("Panel", categoryWidth);
            GUILayout.Label("Maps", "Panel header dark", GUILayout.Height(30));
			
			GUILayout.Space(10);
                    
            GUILayout.BeginHorizontal(GUILayout.Height(220));
            GUILayout.Space(10);
			
			GUILayout.BeginVertical(panelWidth_small);
            mapScroll = GUILayout.BeginScrollView(mapScroll, false, true);
			// The mode whose short name is 'MAP' lists the local player's custom maps instead of
			// the built-in ones. Choosing one sets selectedMapIndex to -1 and identifies the
			// choice by its uid.
			if (game.gameMode.config.modeNameShort == "MAP") {
				for (int i=0; i<CustomMaps.instance.maps.Count; i++) {
					CustomMaps.CustomMapInfo info = CustomMaps.instance.maps[i];
					bool selected = game.match.customMapUID == info.UID;
					
					if (UI.LayoutButton(info.title, selected ? "List item selected" : "List item")) {
						game.match.selectedMapIndex = -1;
						game.match.customMapUID = info.UID;
						game.needMasterServerRegistration = true;
						Server.do_sendMatchInfo(null);
					}
				}
			}
			else {
				// Choosing a random map sets selectedMapIndex to -1, so no built-in entry shows as
				// selected.
				if (UI.LayoutButton("Random", game.match.useRandomMap ? "List item selected" : "List item")) {
					Server.instance.sendSystemChatMsg(string.Format("Map: Random"), true, true);
					game.match.useRandomMap = true;
					game.match.selectedMapIndex = -1;
					game.needMasterServerRegistration = true;
					Server.do_sendMatchInfo(null);
				}
				
				List<MapInfo> availableMaps = game.getAvailableMaps();
				// Maps are walked in mapList order, so i and selectedMapIndex are indexes into
				// mapList, not into the filtered list. Entries that are missing from
				// getAvailableMaps or marked locked are skipped.
				for (int i = 0; i < game.mapList.Count; i++) {
					MapInfo mapInfo = game.mapList[i];
					
					if (!availableMaps.Contains(mapInfo)) {
						continue;
					}
					
					if (mapInfo.locked) {
									continue;
					}
					
					GUI.enabled = !mapInfo.locked;
					// Premium-only maps stay listed but greyed for non-premium players.
					if (mapInfo.premiumOnly && !isPremium) {
						GUI.enabled = false;
					}
					
					// Name
					bool isMapSelected = (i == game.match.selectedMapIndex);
	                // Choosing a map announces it, turns random map off and tells clients which
	                // level to use through Server.do_useMap.
	                if (UI.LayoutButton(mapInfo.name_en, isMapSelected ? "List item selected" : "List item")) {
						Server.instance.sendSystemChatMsg(string.Format("Map: " + mapInfo.name_en), true, true);
						game.match.useRandomMap = false;
						game.match.selectedMapIndex = i;
						Server.do_useMap(mapInfo.levelName);
					}
					
					Rect rect = GUILayoutUtility.GetLastRect();
					if (mapInfo.locked) {
						rect.x += 5;
						rect.y += 5;
						GUI.color = new Color(1,1,1,0.5f);
						GUI.Label(rect, string.Empty, "Locked");
						GUI.color = Color.white;
					}
					else if (mapInfo.premiumOnly) {
						rect.x += 4;
						rect.y += 2;
						GUI.Label(rect, tex_premium);
					}
	            }
			}
			GUI.enabled = true;
			
			
            GUILayout.EndScrollView();
			
            GUILayout.Space(10);
            GUILayout.EndVertical();
			
			
			
			GUILayout.BeginHorizontal();
			GUILayout.Space(10);
			// The preview follows the same priority as the Map button: random map first, then a
			// custom map (which shows only a create button), then the current map's icon and
			// characteristics.
			if (game.match.useRandomMap) {
                GUILayout.Label(tex_randomMap, "Map Icon small");
				GUILayout.BeginVertical();
                GUILayout.Label("Random map", "H1");
				
				GUILayout.Label("Maps will be chosen randomly at the beginning of a match", "Paragraph");
				
				GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
			}
			else if (game.match.customMapUID.Length != 0) {
				if (UI.LayoutButton("Create new map", "button_small_font")) {
	                // Creates a new custom map under the local player's uid and session token.
	                CustomMaps.instance.CreateNewMap(NetPlayer.myNetPlayer.profile.uid, NetPlayer.myNetPlayer.profile.session_token);
	            }
			}
            else {
                MapInfo currMap = game.currentMap;
                GUILayout.Label(currMap.mapIcon, "Map Icon small");
                GUILayout.BeginVertical();
                GUILayout.Label(currMap.name_en, "H1");
                foreach (string str in currMap.characteristics) {
                    GUILayout.Label("- " + str, "Paragraph");
                }
                GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
            }
			
        
			
			
			GUILayout.EndHorizontal();
			
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			
			
			GUILayout.Space(2);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// OK only closes the picker, because each selection was applied at the moment it was
			// clicked.
			if (UI.LayoutButton("OK", "button_small_font", GUILayout.Width(100))) {
				showMapSelection = false;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Reassigns every player at random while keeping the team sizes. Up to 10 shuffles are
		/// tried, stopping at the first one that moves anyone.
		/// </summary>
		void _shuffleAll() {
			List<NetPlayer> netPlayers = new List<NetPlayer>();
			List<NetPlayer> redTeam = new List<NetPlayer>();
			List<NetPlayer> blueTeam = new List<NetPlayer>();
			
			// Count teammates
			foreach (NetPlayer player in NetPlayer.players) {
				// blueTeam and redTeam record who was on each side before shuffling, and the check
				// below compares against them.
				netPlayers.Add(player);
				if (player.team == 0) {
					blueTeam.Add(player);
				} else {
					redTeam.Add(player);
				}
			}
			
			// Shuffle teammates
			for (int i=0; i<10; i++) {
				netPlayers.Shuffle();
				for (int j=0; j<netPlayers.Count; j++) {
					NetPlayer player = netPlayers[j];
					// After each shuffle, the first blueTeam.Count players go to team 0 and the
					// rest to team 1. Example: with 2 blue and 3 red, indexes 0 and 1 go blue and
					// indexes 2 to 4 go red.
					Server.setTeam(player, j < blueTeam.Count ? 0 : 1);
				}
				
				// If any player changed team, we're done, stop the main loop
				bool unchanged = true;
				// An original blue player now on team 1, or an original red player now on team 0,
				// means the split changed.
				foreach (NetPlayer player in blueTeam) {
					if (player.team == 1) {
						unchanged = false;
						break;
					}
				}
				foreach (NetPlayer player in redTeam) {
					if (player.team == 0) {
						unchanged = false;
						break;
					}
				}
				
				if (!unchanged) {
					break;
				}
			}
			
			// The message is sent even if all 10 attempts left the teams unchanged.
			Server.instance.sendSystemChatMsg(string.Format("Admin shuffled all players"), true, true);
		}
		
		/// <summary>
		/// Draws one roster panel: a header row, then a row for each player whose team matches.
		/// Each row shows the account badge, name, level badge, kills/deaths and ping. On the host,
		/// every other player's row also gets a kick button and a force-switch button.
		/// </summary>
		private void _drawTeam(int team) {
			// Team 0 uses blue and any other team uses red for the player rows' text.
			Color32 teamColor = (team == 0) ? new Color32(49, 105, 156, 255) : new Color32(181, 051, 051, 255);
			GUI.color = new Color(1, 1, 1, 0.9f);
			GUILayout.BeginVertical((team == 0) ? "Lobby blue panel" : "Lobby red panel");

			// Greyish tint for the header labels.
			GUI.color = new Color32(152, 150, 138, 255);

			GUILayout.BeginHorizontal();
			GUILayout.Space(18);
			GUILayout.Label("Name", "Lobby player name", GUILayout.Width(145));
			GUILayout.Label("Lvl", "Lobby centered label", width50);
			GUILayout.Label("K/D", "Lobby centered label", GUILayout.Width(27));
			GUILayout.Space(3);
			GUILayout.Label("Ping", "Lobby centered label", width50);
			GUILayout.EndHorizontal();
			
			
			int count = 0;
			foreach (NetPlayer netPlayer in NetPlayer.players) {
				if (netPlayer.team != team) {
					continue;
				}
				count++;
				GUILayout.BeginHorizontal();
				
				
				// A zero-width label provides the row's rect. The hovered row gets a faint white
				// highlight and the local player's row a dark one; when a row is both, the hover
				// highlight is used.
				if (netPlayer == this.mouseOverPlayer) {
					GUI.color = new Color(1, 1, 1, 0.03f);
					GUILayout.Label(string.Empty, "Lobby player name", GUILayout.Width(0)); // -- fake label for rect solving purposes
					Rect rect = GUILayoutUtility.GetLastRect();
					GUI.Label(rect, "---", "Lobby my player");
				}
				else if (netPlayer.networkView.isMine) {
					GUI.color = new Color(0, 0, 0, 0.2f);
					GUILayout.Label(string.Empty, "Lobby player name", GUILayout.Width(0)); // -- fake label for rect solving purposes
					Rect rect = GUILayoutUtility.GetLastRect();
					GUI.Label(rect, "---", "Lobby my player");
				}
				else {
					GUILayout.Label(string.Empty, "Lobby player name", GUILayout.Width(0)); // -- fake label for rect solving purposes
				}

				// Rows are tinted with the team color, and the 17-pixel space leaves room for the
				// account badge.
				GUI.color = teamColor;
				GUILayout.Space(17);
				
				// Same badge rule as in the tooltip: 'dev' draws the developer texture, and any
				// other non-empty type draws the premium one, in white.
				if (netPlayer.profile.accountType != string.Empty) {
					Rect starsRect = GUILayoutUtility.GetLastRect();
					starsRect.width = 16;
					starsRect.height = 16;
					starsRect.y += 2;
					Color oldColor = GUI.color;
					GUI.color = Color.white;
					if (netPlayer.profile.accountType == "dev") {
						GUI.DrawTexture(starsRect, tex_developer, ScaleMode.StretchToFill, true);
					} else {
						GUI.DrawTexture(starsRect, tex_premium, ScaleMode.StretchToFill, true);
					}
					GUI.color = oldColor;
				}
				
				
				// A blank name falls back to the uid, and names longer than 18 characters are cut
				// to 18 to fit the 145-pixel column.
				string netPlayerName = netPlayer.profile.username.Trim();
				if (netPlayerName == string.Empty) {
					netPlayerName = netPlayer.profile.uid.ToString();
				}
				if (netPlayerName.Length > 18) {
					netPlayerName = netPlayerName.Substring(0, 18);
				}
				
				string displayStr = netPlayerName;
				
				// The local player's name is wrapped in a rich-text color tag.
				if (netPlayer.networkView.isMine) {
					displayStr = string.Format("<color={0}>{1}</color>", "#d57801", displayStr);
				}
				
				// The 'user:' plus uid tooltip is what _handleTooltips parses to show this
				// player's card and to set the row highlight.
				GUIContent displayContent = new GUIContent(displayStr, "user:"+netPlayer.profile.uid);
				GUILayout.Label(displayContent, "Lobby player name", GUILayout.Width(145));

				if (netPlayer.profile.public_session_token != "guest") {
					Color oldColor = GUI.color;
					GUI.color = Color.white;
					// Level n uses badge n-1, and Mathf.Max maps level 0 to the first badge.
					// Guests get an empty cell of the same width, which keeps the columns aligned.
					GUILayout.Label(game.levelBadges_small[Mathf.Max(0, netPlayer.profile.level-1)], "Lobby centered label", width50);
					GUI.color = oldColor;
				} else {
					GUILayout.Label(string.Empty, "Lobby centered label", width50);
				}
				
				
				string killsDeaths = string.Format("{0}/{1}", netPlayer.kills, netPlayer.deaths);
				GUILayout.Label(killsDeaths, "Lobby centered label", GUILayout.Width(30));
				
				// A ping of 0 or less shows as 0, and a ping above 350 is shown in red: 351 is
				// red, 350 is not.
				string pingToDisplay = (netPlayer.ping > 0) ? netPlayer.ping.ToString() : "0";
				if (netPlayer.ping > 350) {
					pingToDisplay = "<color=#ff0000>" + pingToDisplay + "</color>";
				}
				GUILayout.Label(pingToDisplay, "Lobby centered label", width50);

				
				// On the host, every other player gets a kick button. Clients instead see an Admin
				// tag on the row whose uid matches game.match.adminUID.
				if (Network.isServer && !netPlayer.networkView.isMine) {
					GUI.color = Color.white;
					if (UI.LayoutButton(txt_kickPlayer, "Lobby kickBtn")) {
						Server.kickPlayer(netPlayer);
					}
				}
				else if (netPlayer.profile.uid == game.match.adminUID) {
					GUILayout.Label("Admin", "Lobby centered label", GUILayout.Width(45));
				}
				
				// Force switch moves the player to the side opposite the panel they are in, and
				// the arrow style points toward the other panel.
				if (Network.isServer && !netPlayer.networkView.isMine) {
					GUI.color = Color.white;
					if (UI.LayoutButton(txt_forceTeamSwitch, team == 0 ? "Force switch right" : "Force switch left")) {
						NetPlayer local_netPlayer = netPlayer;
						int destination_team;
						if (team == 0) {
							destination_team = 1;
						} else {
							destination_team = 0;
						}
						Server.setTeam(local_netPlayer, destination_team);
						// The format string chooses its label by index: moving a player from team
						// 0 names the red label ({1}), otherwise the blue label ({2}). The
						// argument not named in the chosen format is ignored.
						Server.instance.sendSystemChatMsg(string.Format(team==0 ? "Admin moved {0} to {1}":"Admin moved {0} to {2}", local_netPlayer.profile.username, game.gameMode.config.redTeamLabel, game.gameMode.config.blueTeamLabel), true, true);
					}
				}
	
				GUILayout.EndHorizontal();
			}
			GUILayout.EndVertical();
			GUI.color = Color.white;
		}

		/// <summary>
		/// Coroutine started by the host's Start button. It resolves random picks, closes the
		/// server if it was open, announces the start and waits 3 seconds, switches to loadMap,
		/// then reopens the server and re-enables the controls.
		/// </summary>
		public IEnumerator _startMatch() {
			
			// choose random game mode and/or random map
			if (game.match.useRandomGamemode) {
				game.chooseRandomGameMode();
			}
			
			if (game.match.useRandomMap) {
				// useRandomGamemode is false only while chooseRandomMap runs and is restored right
				// after, so the lobby keeps its random-mode choice for later matches.
				bool old = game.match.useRandomGamemode;
				game.match.useRandomGamemode = false; 
				game.chooseRandomMap();
				game.match.useRandomGamemode = old; 
				// The quarter-second wait happens only when a random map was chosen.
				yield return new WaitForSeconds(0.25f);
			}
			
			// From this point the lobby controls are greyed for the countdown.
			canStart = false;
			// Only an open server is closed and later reopened, so a server the host closed by
			// hand stays closed.
			bool wasOpen = (Network.maxConnections != 0);
			if (wasOpen) {
				Network.maxConnections = 0; // lock
			}

			Server.instance.sendSystemChatMsg("New match starting in 3 seconds...", true, true);
			yield return new WaitForSeconds(3f);
			
			// 'loadMap' is the only next state for which OnExitState does not disconnect.
			game.useState("loadMap");
			
			#pragma warning disable 
			if (wasOpen) {
				// Reopens with the configured connection count from the match settings.
				Network.maxConnections = game.match.maxNumConnections.val;
			}
			
			canStart = true;
			#pragma warning restore 
		}
		
		/// <summary>
		/// Decides whether the XP warning is shown. Teams with an empty side, or with both sides
		/// under two players, count as unbalanced. Otherwise goal sizes come from the mode's
		/// blueRedRatio, and the teams pass when the summed distance from the goals is at most 1.
		/// </summary>
		public bool isBalanced() {
			float numUnit = 0;
			
			int red_n = Server.countTeammates(1);
			int blue_n = Server.countTeammates(0);
			if (blue_n == 0 || red_n == 0) {
				return false;
			}
			if (blue_n < 2 && red_n < 2) {
				return false;
			}
			
			float total = red_n + blue_n;
			float redRatio = game.gameMode.config.blueRedRatio;
			
			float goal_red  = total * redRatio;
			float goal_blue = total * (1f-redRatio);
		
			// numUnit adds the distance of red_n from goal_blue and of blue_n from goal_red.
			// Example with a ratio of 0.5: 3 blue and 2 red give goals of 2.5 each and 0.5 + 0.5 =
			// 1, which is balanced. 4 blue and 2 red give goals of 3 and 1 + 1 = 2, which is
			// unbalanced.
			numUnit = Mathf.Abs(red_n - goal_blue) + Mathf.Abs(blue_n - goal_red);
			
			if (numUnit > 1) {
				return false;
			}
			return true;
		}
		
		

	}
}
