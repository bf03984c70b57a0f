/*
 * Shows the license text in a scrollable panel with a Quit button and a Next button that stays
 * disabled until the acceptance toggle is ticked. Accepting stores a "eula" flag in PlayerPrefs
 * and switches to the "login" state. The text is loaded once in OnEnable and redrawn on each OnGUI
 * pass, with two character images drawn over the bottom corners. OnEnterState and OnExitState hide
 * and restore page_bg around this state.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
    public class EULA : StateBase
    {
        [Header("UI")]
        public Transform page_bg;

        /// <summary>
        /// Kept across OnGUI calls so the scroll view keeps its position instead of jumping back to
        /// the top each frame.
        /// </summary>
        private Vector2 scrollPos = Vector2.zero;

        private string eulaText = string.Empty;

        /// <summary>
        /// Bound to the toggle and also fed to GUI.enabled, so it decides whether Next can be
        /// clicked.
        /// </summary>
        private bool eulaAccepted = false;

        public Texture2D tex_guardian;
        public Texture2D tex_juggernaut;

        public EULA() { }

        void OnEnable()
        {
            // load EULA contents
            TextAsset t = Resources.Load("EULA") as TextAsset;
            eulaText = t.text;
        }

        public override void OnEnterState(string prevStateName)
        {
            page_bg.gameObject.SetActive(false);
        }

        public override void OnExitState(string nextStateName)
        {
            page_bg.gameObject.SetActive(true);
        }

        void OnGUI()
        {
            GUI.skin = game.guiSkin;

            NetworkGame.instance.beginWindow(false);

            GUILayout.BeginHorizontal();
                GUILayout.Space(160);
                GUILayout.BeginVertical("Panel");

                    GUILayout.Label("End User License Agreement", "Panel header dark");

                    GUILayout.BeginVertical("Panel body");
                        scrollPos = GUILayout.BeginScrollView(scrollPos);

                        GUILayout.Label(eulaText, "EULA text");

                        GUILayout.EndScrollView();
                    GUILayout.EndVertical();

                    GUILayout.BeginHorizontal("Panel footer dark");
                        if (UI.LayoutButton("Quit", "Button", GUILayout.Width(100)))
                        {
                            NetworkGame.instance._mustQuit = true;
                        }

                        GUILayout.FlexibleSpace();

                        UI.LayoutToggle(ref eulaAccepted, "I accept the terms in the License Agreement");

                        GUILayout.Space(10);

                        // Disables only the Next button; setting it back to true right after keeps
                        // every control drawn later, in this or any other OnGUI call, enabled.
                        GUI.enabled = eulaAccepted;
                        if (UI.LayoutButton("Next", "Button", GUILayout.Width(100)))
                        {
                            onEULAAccepted();
                        }
                        GUI.enabled = true;
                    GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                GUILayout.Space(160);

            GUILayout.EndHorizontal();

            

            Rect r = new Rect(
                0,0,
                tex_juggernaut.width,tex_juggernaut.height);

            r.x -= 50;
            // Puts the image's bottom edge 10 below 640: a 300-high texture gets y = 640 - 300 +
            // 10 = 350, while x is pushed 50 left past the screen edge.
            r.y = (640-(float)tex_juggernaut.height);
            r.y += 10;

            _drawCharacter(r, tex_juggernaut);

            r = new Rect(
                0,0,
                tex_guardian.width,tex_guardian.height);

            // Right-aligns against 960 and then shifts 40 further right: a 200-wide texture gets x
            // = 960 - 200 + 40 = 800.
            r.x = (960-r.width);
            r.x += 40;
            r.y = (640-(float)tex_juggernaut.height);
            r.y += 10;

            _drawCharacter(r, tex_guardian);

            NetworkGame.instance.endWindow();
		}

        void onEULAAccepted()
        {
            PlayerPrefs.SetInt("eula", 1);
             
            game.useState("login");
        }

        void _drawCharacter(Rect r, Texture2D tex)
        {
            // A black copy at 25% opacity, offset 3 pixels right and down, is drawn first as a
            // shadow. The color is then reset to white and the rectangle moved back, so the real
            // image covers the shadow except along its lower right edge. Because r is a struct
            // passed by value, the caller's rectangle is unchanged.
            GUI.color = new Color(0,0,0,0.25f);
            r.x += 3;
            r.y += 3;
            GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);

            GUI.color = Color.white;
            r.x -= 3;
            r.y -= 3;
            GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);


        }

    }
}
