/*
 * Persistent singleton that holds the client's user profile, chat and game references, switches
 * the mouse cursor according to the game state, and draws the shared IMGUI window frame, header
 * and error popup. Awake wires up the sibling UserProfile, GlobalChat and Game components and
 * restores the saved username. On a dedicated server it then disables itself. Callers open a page
 * with beginWindow, draw their content, then call endWindow, which closes the area and overlays
 * any top-bar tooltip. While showError has stored a message, OnGUI draws only the error panel
 * until OK clears it.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using Facebook;
using RENNOTIA.OGAT.State;
using RENNOTIA.OGAT.Platforms;

namespace RENNOTIA.OGAT
{
    public class NetworkGame : MonoBehaviour
    {
        public RENNOTIA.UniPatcher.VersionInfo versionInfoPrefab;
        public Texture2D allWhiteTex;
        public GUIStyle style_topbar;
        public GUIStyle style_hpTxt;
        public GUIStyle style_countdownTxt;
        public GUIStyle style_guardsPlayers;
        public GUIStyle style_thievesPlayers;
        public GUIStyle style_ready;
        public GUIStyle style_notready;
        public GUIStyle style_loadingMap;
        public GUIStyle style_instructions;
        public GUIStyle style_instructions_heading;
        public Texture2D cursorTexture;
        /// <summary>
        /// Checked in Update; setting it true quits the application on the next frame.
        /// </summary>
        public bool _mustQuit = false;
        Color whiteColor = Color.white;
        Game game;
        public UserProfile _userProfile;
        public GlobalChat _globalChat;

        /// <summary>
        /// Tooltip prefixes "MenuBtn:" and "ComingSoon:" choose how _handleTopbarTooltips renders
        /// the hover text.
        /// </summary>
        GUIContent profileBtnTxt = new GUIContent("Profile", "MenuBtn: My profile and statistics");
        GUIContent clanBtnTxt = new GUIContent("Clan", "ComingSoon: Clan");
        GUIContent friendsBtnTxt = new GUIContent("Friends", "ComingSoon: Friends");
        GUIContent mailBtnTxt = new GUIContent("Mail", "ComingSoon: Mail");
        GUIContent settingsBtnTxt = new GUIContent("Settings", "MenuBtn:Game settings");

        /// <summary>
        /// Non-empty while an error popup is pending; OnGUI tests its length to show the modal.
        /// </summary>
        string _errorMsg = string.Empty;

        //**************************
        //   INSTANCE SINGLETON  :)
        //**************************
        public static NetworkGame instance = null;

        // ------ Unity built-in functions
        void Awake()
        {
            instance = this;
            DontDestroyOnLoad(this);

            _userProfile = GetComponent<UserProfile>();

            // The username comes from PlayerPrefs key "username" and is empty if none was saved.
            _userProfile.username = PlayerPrefs.GetString("username", string.Empty);

            _globalChat = GetComponent<GlobalChat>();
            game = GetComponent<Game>();

            // Disabling inside Awake means Start, Update and OnGUI do not run, so a dedicated
            // server never starts the cursor coroutine or draws UI.
            if (Config.dedicated_server_active)
            {
                enabled = false;
                return;
            }

            // The frame cap applies only to clients, because servers return above.
            Application.targetFrameRate = 90;

        }

        void Start()
        {

            StartCoroutine(setCursor());
        }

        IEnumerator setCursor()
        {
            // After a 2 s delay the state is checked every 10 s, so the cursor can lag a state
            // change by up to 10 s.
            yield return new WaitForSeconds(2.0f);
            while (true)
            {
                useCustomCursor((game.currentState is InGame));

                yield return new WaitForSeconds(10.0f);
            }
        }

        public void useCustomCursor(bool active)
        {
            if (active)
            {
                // The hotspot places the click point 16 px right of and below the texture's
                // top-left corner; passing null restores the system cursor.
                Cursor.SetCursor(cursorTexture, new Vector2(16, 16), CursorMode.Auto);
            }
            else
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }

        void OnEnable()
        {
            // Re-registers the singleton when the component is disabled and enabled again.
            instance = this;
        }

        void OnDisable()
        {
            // Stops the cursor polling loop started in Start.
            StopAllCoroutines();
        }

        void Update()
        {
            if (_mustQuit)
            {
                Application.Quit();
                return;
            }
        }

        void OnDisconnectedFromServer(NetworkDisconnection info)
        {
            // Restores the default cursor at once on disconnect instead of waiting for the next
            // poll.
            useCustomCursor(false);
        }

        //---------- HELPERS
        public static bool _drawToggleBtn(Rect r, bool toggled, string text)
        {
            // The checkbox is a 24x24 square at the left edge of r.
            Rect checkboxRect = new Rect(r);
            checkboxRect.width = checkboxRect.height = 24;
            if (GUI.Button(checkboxRect, string.Empty, toggled ? "Toggle ON" : "Toggle OFF"))
                toggled = !toggled;

            // The label starts 26 px in and loses 29 px of width (24 + 5); with r.width 200 the
            // label is 171 wide. A click on either part flips the value, which the caller must
            // store, since only the return value carries it.
            r.x += 26;
            r.width -= checkboxRect.width + 5;
            if (GUI.Button(r, text, "Toggle text"))
                toggled = !toggled;

            return toggled;
        }

        //---------- DRAWERS
        void OnGUI()
        {

            // The skin is set on each pass, so every GUI call in this frame uses the game's skin.
            GUI.skin = Game.instance.guiSkin;

            // An error message blocks all other drawing from this handler until it is dismissed.
            if (_errorMsg.Length > 0)
            {
                _drawErrorMessage();
                return;
            }
        }

        void _handleTopbarTooltips()
        {
            if (GUI.tooltip != string.Empty)
            {
                // Input.mousePosition counts y from the bottom, so y is flipped below to match GUI
                // coordinates.
                Vector2 mousePos = GUIUtility.ScreenToGUIPoint(UnityEngine.Input.mousePosition);

                if (GUI.tooltip.StartsWith("ComingSoon:"))
                {
                    // Strips the 11-character prefix; "ComingSoon: Clan" becomes " Clan - coming
                    // soon...".
                    string msg = GUI.tooltip.Substring(11);
                    msg += " - coming soon...";

                    Rect r = new Rect(mousePos.x + 10, Screen.height - mousePos.y + 15, 150, 35);
                    // Clamping keeps the 150x35 tooltip box inside the right and bottom screen
                    // edges.
                    r.x = Mathf.Min(Screen.width - r.width, r.x);
                    r.y = Mathf.Min(Screen.height - r.height, r.y);

                    GUI.Label(r, msg, "tooltip");
                }
                else if (GUI.tooltip.StartsWith("MenuBtn:"))
                {
                    // Strips the 8-character "MenuBtn:" prefix and shows the rest unchanged.
                    string msg = GUI.tooltip.Substring(8);

                    Rect r = new Rect(mousePos.x + 10, Screen.height - mousePos.y + 15, 150, 35);
                    r.x = Mathf.Min(Screen.width - r.width, r.x);
                    r.y = Mathf.Min(Screen.height - r.height, r.y);

                    GUI.Label(r, msg, "tooltip");
                }
            }
        }

        //--------- MAIN:
        private void drawLevelBadge(int level)
        {
            GUILayout.Label(string.Empty, "XPBar quad");
            Rect r = GUILayoutUtility.GetLastRect();
            r.x += 2; r.width -= 4;
            r.y += 2; r.height -= 4;
            // level is 1-based, so level 1 uses levelBadges[0]. The badge takes the texture's own
            // width inside the 2 px inset of the bar quad.
            r.width = game.levelBadges[level - 1].width;
            Graphics.DrawTexture(r, game.levelBadges[level - 1]);
        }

        void _drawHeader()
        {
            // Header controls stay greyed out until master server info has arrived.
            GUI.enabled = game.haveMasterServerInfo;
            GUILayout.BeginHorizontal("Header");
            GUILayout.Space(5);
            GUILayout.BeginHorizontal();
            // A "guest" session gets the first avatar as a plain label and a "Welcome" greeting,
            // with no avatar selection, badge or XP bar.
            if (_userProfile.public_session_token == "guest")
            {
                GUILayout.Label(game.avatars[0].img, "avatarImg");
            }
            else if (UI.LayoutButton(game.avatars[_userProfile.avatarIndex].img, "avatarImg"))
            {
                game.useState("avatarSelection");
            }
            GUILayout.BeginVertical();
            if (_userProfile.public_session_token == "guest")
            {
                GUILayout.Label("Welcome, " + _userProfile.username, "Header welcome", GUILayout.Width(300));
            }
            else
            {
                GUILayout.Space(3);
                GUILayout.BeginHorizontal();
                if (_userProfile.accountType != string.Empty)
                {
                    // "dev" accounts show the developer badge; any other non-empty type shows the
                    // premium badge.
                    if (_userProfile.accountType == "dev")
                        GUILayout.Label(Game.instance.state_lobby.tex_developer, "Profile badge");
                    else
                        GUILayout.Label(Game.instance.state_lobby.tex_premium, "Profile badge");
                }
                GUILayout.Space(5);
                GUILayout.Label(_userProfile.username, "Header welcome", GUILayout.Width(300));
                GUILayout.EndHorizontal();
                UI.LayoutXPBar(_userProfile);
            }

            GUILayout.EndVertical();
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUI.enabled = true;
        }

        public void drawFooter()
        {
        }

        void _drawErrorMessage()
        {
            // Error popup uses the window frame without the header.
            beginWindow(false);

            GUILayoutOption[] layoutOptions = new GUILayoutOption[2];
            layoutOptions[0] = GUILayout.Width(300);
            layoutOptions[1] = GUILayout.Height(120);

            // Flexible spaces on every side centre the 300x120 panel in the window.
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical("Panel", layoutOptions);
            GUILayout.Label("Error", "Panel header dark", GUILayout.Height(30));
            GUILayout.Space(15);
            GUILayout.Label(_errorMsg, "Small heading");
            GUILayout.Space(20);
            GUILayout.FlexibleSpace();
            if (UI.LayoutButton("OK", "button"))
            {
                // Clearing the message dismisses the popup on the next GUI pass.
                _errorMsg = string.Empty;
            }
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();

            endWindow();
        }

        public void showError(string errorMsg)
        {
            Debug.Log("Show error: " + errorMsg);
            // Only stores the text; it is drawn by the next OnGUI.
            _errorMsg = errorMsg;
        }

        // No background is drawn in either case; News and Profile pass hideBackground: true.
        public void beginWindow(bool withHeader = true, bool hideBackground = false)
        {
            // The window is 960 wide and 720 high, or 640 high on screens under 720 tall, centred
            // on screen. On 1280x720, x = 160 and y = 0.
            float height = Screen.height >= 720 ? 720 : 640;
            Rect windowRect = new Rect(0, 0, 960, height);
            windowRect.x = (Screen.width - windowRect.width) / 2;
            windowRect.y = (Screen.height - windowRect.height) / 2;
            // Must be closed by endWindow, which ends this area.
            GUILayout.BeginArea(windowRect);
            if (withHeader)
            {
                _drawHeader();
            }
        }

        public void endWindow()
        {
            GUILayout.Space(5);
            GUILayout.EndArea();

            // Runs after EndArea, so tooltips are positioned in screen space over the whole
            // window.
            _handleTopbarTooltips();
        }


    }

}
