using System.Collections;
using UnityEngine;
using System;
using RENNOTIA.OGAT.Platforms;

namespace RENNOTIA.OGAT.State
{
	/// <summary>
	/// Server list screen: shows the servers known to the master server, such as hostname, ping, map, status, etc.,
	/// and lets the player join one.
	/// </summary>
	
    public class ServerList : StateBase
    {
        // Color for Server List item texts.
		Color serverListItemTxt_normal;
        Color serverListItemTxt_inactive;
        Color serverListItemTxt_inactiveHover;
        Color serverListItemTxt_active;
        Color serverListItemTxt_activeHover;
		
		// Style for Server List Item.
        GUIStyle serverListItemText;
        GUIStyle style_itemTextCenter;
        GUIStyle style_listItem;
        GUIStyle _serverListItemPremium;

        // Display the NAT type of the server? Used for debugging.
        public bool showNatType = false;

		// Display the server's IP addresses. Used for debugging.
        public bool showIP = false;

        public GlobalChat _globalChat;

        public  RENNOTIA.UniPatcher.VersionInfo versionInfoPrefab;

        public Texture2D tex_dedicatedServer;
        public Texture2D tex_dedicatedGoldServer;
        public Texture2D tex_ping1Bar;
        public Texture2D tex_ping2Bar;
        public Texture2D tex_ping3Bar;
        public Texture2D tex_ping4Bar;
        public Texture2D tex_sandbox_tooltip;

        [Header("UI")]
        public Transform panel_header;

        // Tracks if we have a tooltip to display for the Sandbox mode toggle, which is controlled by a UI sprite that
        // is drawn outside the normal UI layout.
        bool _needSandboxTooltip = false;

        /// <summary>
        /// Controls the display of private servers in the UI.
        /// </summary>
        public bool showPrivateServers = true;

        /// <summary>
        /// Controls the display of full servers in the UI.
        /// </summary>
        public bool showFullServers = true;

        /// <summary>
        /// Filter string. Only shows servers whose host data gameName contains the text entered. This is a simple
        /// substring comparison, enabling a quick filter of matching servers.
        /// </summary>
        public string serverFilter = string.Empty;

        private bool showGeoInfo = false;

        private GUILayoutOption[] filterOpts = new GUILayoutOption[] { GUILayout.Width(120f), GUILayout.Height(26f) };
        private Vector2 serverlistScrollbar = Vector2.zero;

        public ServerListData serverList = new ServerListData();

        private GUIContent txt_showPrivateServers = new GUIContent("Private", "btn:Show private servers.");
        private GUIContent txt_showFullServers = new GUIContent("Full", "btn:Show full servers.");
        private GUILayoutOption[] nullOpt = new GUILayoutOption[0];

        void OnEnable()
        {
            // Get the associated resources.
            serverListItemText  = game.guiSkin.FindStyle("Server list item text");
            style_itemTextCenter = game.guiSkin.FindStyle("Server list item text center");
            style_listItem = game.guiSkin.FindStyle("Server list item");
            _serverListItemPremium = game.guiSkin.FindStyle("Server list item premium");

			// Text colors for the server list items.
            serverListItemTxt_normal = new Color32(220, 216, 205, 255);
            serverListItemTxt_inactive = new Color32(137, 130, 124, 255);
            serverListItemTxt_inactiveHover = new Color32(177, 170, 164, 255);
            serverListItemTxt_active = new Color32(30,  30,  30,  255);
            serverListItemTxt_activeHover = new Color32(30,  30,  30,  255);

            // Try and periodically find new servers on the master.
            StartCoroutine(refreshServerList());

            // A missing key defaults to 1, so the first run shows every server.
            showPrivateServers = PlayerPrefs.GetInt("opt_showPrivateServers", 1) == 1;
            showFullServers = PlayerPrefs.GetInt("opt_showFullServers", 1) == 1;

            // Periodically invite friends to join us.
            if (KongregateAPI.instance != null && KongregateAPI.instance.isKongregate)
            {
                // The invite fires once the play count passes the stored threshold, which then
                // moves 100 further on. The default 10 becomes 110 after the first invite.
                int npl = PlayerPrefs.GetInt("nextKongInvite", 10);
                Debug.Log("Next kong invite: " + npl);
                if (NetworkGame.instance._userProfile.nPlays > npl)
                {
                    PlayerPrefs.SetInt("nextKongInvite", npl + 100);
                    KongregateAPI.instance.ShowInviteFriends();
                }
            }
        }

        void OnDisable()
        {
            // Kill off our server search.
            StopAllCoroutines();
        }

        // Draws onto the screen.
        // Called once a frame.
        void OnGUI()
        {
			// Assign GUI skin.
            GUI.skin = game.guiSkin;
			
			// Start the draw.
            NetworkGame.instance.beginWindow(true);

            GUILayout.BeginHorizontal();
				
				// Main Server List.
				GUILayout.BeginVertical();
					_drawServerList();
				GUILayout.EndVertical();

                GUILayout.Space(5.0f);

				// Global chat.
				_globalChat.draw();

			GUILayout.EndHorizontal();
				
			// End the draw.
            NetworkGame.instance.drawFooter();
            NetworkGame.instance.endWindow();

			// Draw tooltips.
            _handleTooltips();
            _globalChat.handleTooltips();

            // Draw tooltips drawn using sprites.
            if (_needSandboxTooltip)
                _drawSandboxTooltip();
        }

        /// <summary>
        /// Handle drawing any text tooltips being hovered over currently. Uses <see cref="UnityEngine.GUI.tooltip"/>.
        /// </summary>
        void _handleTooltips()
        {
            if (GUI.tooltip != string.Empty)
            {
                // Convert screen location to GUI location, largely to make up for resolution differences.
                Vector2 mousePos = GUIUtility.ScreenToGUIPoint(Input.mousePosition);

                // 'btn:' denotes text.
                if (GUI.tooltip.StartsWith("btn:"))
                {
                    // Specially designed tooltip window positioned near the mouse.
                    string s = GUI.tooltip.Substring(4);
                    // The mouse y is flipped to top-down GUI space. The box is then clamped so it
                    // stays fully on screen: on a 1024-wide screen x never exceeds 724.
                    Rect r = new Rect(mousePos.x + 10, Screen.height - mousePos.y + 15, 300, 60);
                    r.x = Mathf.Min(Screen.width - r.width, r.x);
                    r.y = Mathf.Min(Screen.height - r.height, r.y);
                    GUI.Label(r, s, "tooltip");
                }
            }
        }

        IEnumerator refreshServerList()
        {
            // A short delay before the first request; after that the list is requested every 10
            // seconds.
            yield return new WaitForSeconds(1.0f);
            while (true)
            {
                // The list is only refreshed while neither connected to nor hosting a game.
                if (!Network.isClient && !Network.isServer)
                {
                    MasterServer.ClearHostList();
                    // The game type string must match what hosts register under, or no servers
                    // come back.
                    MasterServer.RequestHostList("OGAT_710");
                }
                yield return new WaitForSeconds(10.0f);
            }
        }

        void OnMasterServerEvent(MasterServerEvent ev)
        {
            if (ev == MasterServerEvent.HostListReceived)
            {
                // startUpdate and endUpdate bracket the whole batch of hosts from one reply.
                serverList.startUpdate();
                HostData[] hosts = MasterServer.PollHostList();
                for (int i = 0; i < hosts.Length; i++)
                {
                    serverList.addServer(hosts[i]);
                }
                serverList.endUpdate();
                // Cleared after polling, so the next reply does not repeat these entries.
                MasterServer.ClearHostList();
            }
        }

        public override void OnEnterState(string prevStateName)
        {
            panel_header.gameObject.SetActive(true);

            // If no network setting has been chosen yet, this screen is left at once for the
            // selection screen.
            if (game.needNetSettingChoice)
                game.useState("masterServerSelection");
            Analytics.NewEvent("NewPlayerStats", 1f, "3_ServerList", true);
        }

        public override void OnExitState(string nextStateName)
        {
        }

        void _drawMasterServerList()
        {
            // With a single network setting there is nothing to pick, so no selector is drawn.
            if (game.netSettings.Count == 1)
                return;

            GUILayout.BeginHorizontal();

            for (int i = 0; i < game.netSettings.Count; ++i)
            {
                NetSettings ns = game.netSettings[i];
                if (UI.LayoutButton(ns.name,
                    ns.name == NetSettings.currentSettingsName ? "button_small_font_selected" : "button_small_font"))
                {
                    ns.UseSettings();
                }
            }

            GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();
        }
		
		/// <summary>
        /// Helper function that collects all servers that are not full, contain active players and do not require
        /// a password, then heads to the connect state to try them.
        /// </summary>
        public void quickJoin()
        {
            // The target list is rebuilt from scratch. Servers that are full, password protected
            // or empty are skipped. If none qualify, the connect state is still entered with an
            // empty list.
            ConnectToServer sconn = game.state_connectToServer;
            sconn.hostDataList.Clear();

            for (int i = 0; i < serverList.serverCount; ++i)
            {
                ServerInfo si = serverList.getServer(i);
                if (si.isFull)
                    continue;
                if (si.hostData.passwordProtected)
                    continue;
                if (si.hostData.connectedPlayers == 0)
                    continue;
                sconn.hostDataList.Add(si.hostData);
            }

            game.useState("connect");
        }

        void _drawServerList()
        {
            int nDisplayed = 0;

            // Any non-empty account type counts as premium.
            bool _isPremiumPlayer = NetworkGame.instance._userProfile.accountType.Length != 0;

            GUILayout.BeginVertical("Panel");

            GUILayout.BeginHorizontal("Panel header dark");
                if (NetworkGame.instance._userProfile.public_session_token == "guest")
				{
					// Guests can't host games.
                }
                else if (UI.LayoutButton("Host a new game", "button_small_font", GUILayout.Width(130.0f)))
                {
                    game.useState("createServer");
                }

                if (UI.LayoutButton("Quick join", "button_small_font", GUILayout.Width(80.0f)))
                {
                    Analytics.NewEvent("btn", 0f, "QuickJoin");
                    quickJoin();
                }

                GUILayout.FlexibleSpace();

                _drawMasterServerList();

                // The text field is assumed to take the control ID right after tbid. No control
                // may be created between these two calls, or the hotControl check below stops
                // matching.
                int tbid = GUIUtility.GetControlID(FocusType.Passive);
                GUI.SetNextControlName("FilterByName");
                serverFilter = GUILayout.TextField(serverFilter, filterOpts);

                // Clicking the filter field takes keyboard focus away from the chat input.
                if (GUIUtility.hotControl == tbid + 1)
                {
                    _globalChat._chatTextFieldHasFocus = false;
                }

                // Placeholder text is drawn over the field only while it is empty.
                if (serverFilter == string.Empty)
                {
                    Rect r = GUILayoutUtility.GetLastRect();
                    GUI.Label(r, "<i>Filter by name</i>", "TextField help");
                }

                GUILayout.Space(5f);

                // Show private servers.
                if (UI.LayoutToggle(ref showPrivateServers, txt_showPrivateServers))
                {
                    PlayerPrefs.SetInt("opt_showPrivateServers", showPrivateServers ? 1 : 0);
                }

                GUILayout.Space(5f);

                // Show full servers.
                if (UI.LayoutToggle(ref showFullServers, txt_showFullServers))
                {
                    PlayerPrefs.SetInt("opt_showFullServers", showFullServers ? 1 : 0);
                }
            GUILayout.EndHorizontal();

            // Server list with a vertical scrollbar.
            serverlistScrollbar = GUILayout.BeginScrollView(serverlistScrollbar, false, true);

            // Convert the Screen location (mouse on screen, usually) to a GUI location for easy drawing.
            Vector2 mousePos = GUIUtility.ScreenToGUIPoint(
                new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));

            bool noservers = true;

			// Draw a button for every known server in the game list.
            for (int i = 0; i < serverList.serverCount; ++i)
            {
                // Get info about this server.
                ServerInfo si = serverList.getServer(i);

                // See if it matches our filter.
                if (serverFilter != string.Empty
                    && !si.hostData.gameName.ToLower().Contains(serverFilter.ToLower())
                    && !si.adminName.ToLower().Contains(serverFilter.ToLower())
                   )
                {
                    continue;
                }

                // See if we should display this server before actually displaying it.
                string[] split = (si.hostData.comment ?? string.Empty).Split(new char[] { '|' });
                string s = string.Empty;

                // Skip servers whose comment does not carry all the expected fields.
                if (split.Length < 7)
                {
                    continue;
                }

                // Number of player slots on server used for display.
                int nPlayerSlots;
                if (!int.TryParse(split[2], out nPlayerSlots))
                {
                    continue;
                }
                // A non-dedicated server shows one more slot than advertised, so "8" is displayed
                // as 9.
                if (!si.isDedicated)
                    ++nPlayerSlots;

                // Map name on the server.
                string mapName = split[5];

                // Game mode on the server.
                string gameModeName = split[4];

                // Whether the server is running a game.
                bool inGame = split[6] == "G";

                // Skip this server if it is password protected and we are not showing private servers.
                if (si.hostData.passwordProtected && !showPrivateServers)
                {
                    continue;
                }

                // Skip this server if it is full and we are not showing full servers.
                if (!showFullServers && si.isFull)
                {
                    continue;
                }

                noservers = false;

                // Full servers are drawn disabled; this is reset to true after each row.
                GUI.enabled = !si.isFull;

                // Abbreviates the host name to 37 characters.
                string hostName = si.hostData.gameName.Trim();
                // Names longer than 37 characters are cut to the first 37.
                if (hostName.Length > 37)
                    hostName = hostName.Substring(0, 37);

                // Display the server's NAT type (for debugging) instead of the flag.
                int natTypeValue;
                // The debug overrides below each replace the whole name, so when several are on
                // the IP display wins, then geo info, then the NAT type.
                if (showNatType && int.TryParse(split[3], out natTypeValue))
                {
                    ConnectionTesterStatus natType = (ConnectionTesterStatus) natTypeValue;
                    switch (natType)
                    {
                        case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
                            hostName = "Port restricted";
                            break;
                        case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
                            hostName = "Symmetric";
                            break;
                        case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
                            hostName = "Address restricted cone";
                            break;
                        case ConnectionTesterStatus.NATpunchthroughFullCone:
                            hostName = "Full cone";
                            break;
                        case ConnectionTesterStatus.PublicIPIsConnectable:
                            hostName = "Public ip";
                            break;
                        case ConnectionTesterStatus.PublicIPPortBlocked:
                            hostName = "Public ip, port blocked";
                            break;
                        default:
                            hostName = natType.ToString();
                            break;
                    }
                }

                if (showGeoInfo)
                {
                    hostName = si.distance.ToString("f1");
                    if (si.standaloneContentOnly)
                        hostName += " (standalone only)";
                    if (si.premiumOnly)
                        hostName += " (premium)";
                }

                // Display the server's IP address.
                if (showIP)
                {
                    hostName = si.isStandalone ? "Standalone - " : "Webplayer - ";
                    hostName += si.hostData.ip[0];
                    if (si.hostData.ip.Length > 1)
                        hostName += " " + si.hostData.ip[1];
                }

				// By default.
                bool guiClicked = false;

                // fake full for servers with standalone content while player is on the web player.
                // fake full for premium only servers, while the player isn't premium.
                bool standaloneOnly = si.standaloneContentOnly && Application.isWebPlayer;
                // Servers the player cannot enter are drawn disabled and labelled "Full" even when
                // they have room.
                if (standaloneOnly || (si.premiumOnly && !_isPremiumPlayer))
                {
                    GUI.enabled = false;
                    drawServerButton(mousePos, string.Format("{0} {1}", hostName, s), "Full",
                        si.isDedicated, si.hostData.passwordProtected, si.hostData.connectedPlayers,
                        nPlayerSlots, si.country, gameModeName, mapName, inGame,
                        si.adminName, si.accountType, si.ping, si.premiumOnly, ref guiClicked);
                    ++nDisplayed;

                    // guiClicked is passed as the mouseOver argument, so here it means the row is
                    // hovered. That raises the sprite tooltip for this frame.
                    if (guiClicked)
                        _needSandboxTooltip = true;
                }
                else if (si.isFull)
                {
                    drawServerButton(mousePos, string.Format("{0} {1}", hostName, s), "Full",
                        si.isDedicated, si.hostData.passwordProtected, si.hostData.connectedPlayers,
                        nPlayerSlots, si.country, gameModeName, mapName, inGame,
                        si.adminName, si.accountType, si.ping, si.premiumOnly, ref guiClicked);
                    ++nDisplayed;
                }
                else
                {
                    if (drawServerButton(mousePos, string.Format("{0} {1}", hostName, s), "Open",
                        si.isDedicated, si.hostData.passwordProtected, si.hostData.connectedPlayers,
                        nPlayerSlots, si.country, gameModeName, mapName, inGame,
                        si.adminName, si.accountType, si.ping, si.premiumOnly, ref guiClicked))
                    {
						// Store the server we are connecting to and head to the connect state.
                        game.state_connectToServer.hostDataList.Clear();
                        game.state_connectToServer.hostDataList.Add(si.hostData);
                        game.useState("connect");
                    }

                    ++nDisplayed;
                }

				// Revert back the change made on GUI.enabled above.
                GUI.enabled = true;
            }

			// Revert back the change made on GUI.enabled above.
            GUI.enabled = true;

            if (noservers)
            {
                GUILayout.Label("No servers found", "Small heading");
            }

            GUILayout.EndScrollView();

            // Hack to deal with GUI elements not getting cleared.
            for (int i = nDisplayed; i < 500; ++i)
                GUIUtility.GetControlID(FocusType.Passive);

            GUILayout.BeginHorizontal("Panel footer dark");

                GUILayout.FlexibleSpace();

                GUILayout.Label("Players online", "ServerList info", new GUILayoutOption[0]);

                string numberColorString = string.Empty;

                // A count of -1 means the chat has no player count yet, so no number is shown.
                if (_globalChat.numPlayersInChat != -1)
                {
                    GUILayout.Label(string.Format("<color={0}>{1}{2}</color>", "#d57801", numberColorString, _globalChat.numPlayersInChat), "ServerList info number", new GUILayoutOption[0]);
                }

                GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
        }

        private void _drawSandboxTooltip()
        {
            int width = tex_sandbox_tooltip.width;
            int height = tex_sandbox_tooltip.height;
            // Convert the Screen location (mouse on screen, usually) to a GUI location for easy drawing.
            Vector2 mousePos = GUIUtility.ScreenToGUIPoint(
                new Vector2(Input.mousePosition.x, Input.mousePosition.y));

            // The mouse y is flipped here rather than before conversion, the opposite of
            // _drawServerList.
            Rect position = new Rect(mousePos.x + 10, Screen.height - mousePos.y, (float)width, (float)height);

            GUI.Label(position, string.Empty, "tooltip");
            GUI.DrawTexture(position, tex_sandbox_tooltip, ScaleMode.StretchToFill, true);

            // Cleared after each draw, so the tooltip only shows on frames where a blocked row was
            // hovered.
            _needSandboxTooltip = false;
        }

        bool drawServerButton(Vector2 mousePos, string text, string status, bool isDedicated,
            bool needPassword, int nPlayer, int maxPlayers, string country, string gameMode,
            string mapName, bool inGame, string adminName, string accType, Ping ping,
            bool isPremiumOnly, ref bool mouseOver)
        {
            // An empty button serves as the row background and click target. Every column below is
            // drawn as a label inside its rect.
            bool guiClicked = UI.LayoutButton(string.Empty, style_listItem, nullOpt);

            Rect r = GUILayoutUtility.GetLastRect();
            // Hover is tested against the row rect by hand, so it also works for disabled rows.
            mouseOver = r.Contains(mousePos);

            // Locker.
            r.x += 2.0f;
            r.y += 5.0f;

            if (needPassword)
            {
                GUI.color = new Color(1f, 1f, 1f, 0.5f);

                GUI.Label(r, string.Empty, needPassword ? "Locked" : string.Empty);

                GUI.color = Color.white;
            }

            // Only the lock icon uses the 5-pixel drop; the text columns go back to the row top.
            r.y -= 5.0f;

            if (mouseOver)
            {
                if (GUI.enabled)
                {
                    GUI.color = Input.GetMouseButton(0) ? serverListItemTxt_active : serverListItemTxt_activeHover;
                }
                else
                {
                    GUI.color = serverListItemTxt_inactiveHover;
                }
            }
            else
            {
                GUI.color = GUI.enabled ? serverListItemTxt_normal : serverListItemTxt_inactive;
            }

            // Each column advances x by its width plus a 1-pixel gap: 220 then 221, 30 then 31,
            // and so on.
            r.x += 15.0f;
            r.width = 220.0f;
            GUI.Label(r, text, serverListItemText);

            // Player count.
            r.x += 221.0f;
            r.width = 30.0f;
            GUI.Label(r, string.Format("{0}/{1}", nPlayer, maxPlayers), style_itemTextCenter);

            // Game mode.
            r.x += 31.0f;
            r.width = 35.0f;
            GUI.Label(r, gameMode, style_itemTextCenter);

            r.x += 36.0f;

            // Map name, display full length name from map info array, random being a special case since it has no
            // map info entry.
            string mapDisplayName = string.Empty;
            // "RND" has no map list entry. A map name not found in the list shows as blank.
            if (mapName == "RND")
            {
                mapDisplayName = "Random";
            }
            else
            {
                foreach (var map in game.mapList)
                {
                    if (map.levelName == mapName)
                    {
                        mapDisplayName = map.name_en;
                        break;
                    }
                }
            }

            r.width = 110.0f;
            GUI.Label(r, mapDisplayName, style_itemTextCenter);

            // Server state.
            r.x += 111.0f;
            r.width = 50.0f;
            GUI.Label(r, inGame ? "In game" : "In lobby", style_itemTextCenter);
            r.x += 51.0f;

            // Show ping instead of the admin/user name if needed. Only showing this in debug mode, which is
            // controlled by the public property at the top of this file.
            if (showNatType && ping != null && ping.isDone)
            {
                adminName = "ping: " + ping.time;
            }

            // Host name.
            if (isDedicated)
            {
                // Accommodate premium icon sizing.
                r.width = 122.0f;
                GUI.Label(r, adminName, _serverListItemPremium);

                // Dedicated server icon, gold for premium only servers.
                r.width = 16.0f;
                r.x += 1.0f;
                r.y += 2.0f;

                if (isPremiumOnly)
                    GUI.Label(r, tex_dedicatedGoldServer);
                else
                    GUI.Label(r, tex_dedicatedServer);
                    
                // Restores the icon offset so the columns that follow stay aligned.
                r.x -= 1.0f;
                r.y -= 2.0f;
            }
            else if (accType != string.Empty)
            {
                // Accommodate premium icon sizing.
                r.width = 122.0f;
                GUI.Label(r, adminName, _serverListItemPremium);

                // Premium icon.
                r.width = 16.0f;
				r.x += 1.0f;
                r.y += 2.0f;

                if (accType == "dev")
                    GUI.Label(r, game.state_lobby.tex_developer);
                else
                    GUI.Label(r, game.state_lobby.tex_premium);

                r.x -= 1.0f;
				r.y -= 2.0f;
            }
            else
            {
                r.width = 122.0f;
                GUI.Label(r, adminName, serverListItemText);
            }

            // Ping bars at all times.
            r.x += 123.0f;

            // A ping of -1, or one not yet finished, shows no bars. Under 50 ms shows four bars,
            // under 100 three, under 200 two, otherwise one.
            if (ping != null && ping.isDone && ping.time != -1)
            {
                Texture2D texPing = tex_ping1Bar;
                if (ping.time < 50)
                    texPing = tex_ping4Bar;
                else if (ping.time < 100)
                    texPing = tex_ping3Bar;
                else if (ping.time < 200)
                    texPing = tex_ping2Bar;
                else
                    texPing = tex_ping1Bar;
                // The bars sit 4 pixels to the left of the country column, 6 pixels down; both
                // offsets are undone after drawing.
                r.x -= tex_ping1Bar.width + 4;
                r.y += 6.0f;
                r.width = tex_ping1Bar.width;
                r.height = tex_ping1Bar.height;
                GUI.DrawTexture(r, texPing, ScaleMode.StretchToFill, true);
                r.x += tex_ping1Bar.width + 4;
                r.y -= 6.0f;
            }

            // Host country display.
            r.width = 25.0f;
            GUI.Label(r, country, style_itemTextCenter);

            r.x += 26.0f;

            // Return if this button was clicked.
            GUI.color = Color.white;

            return guiClicked;
        }
    }
}
