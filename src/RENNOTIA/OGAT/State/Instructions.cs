/*
 * A multi-page new-player tutorial drawn with Unity's immediate-mode GUI. Entering the state hides
 * the global header, returns to page one, and sets the page count to five for guest sessions or
 * four otherwise, so only guests see the registration page. Leaving the state shows the header
 * again. Update counts a timer down each frame, and that timer gates the Next and final buttons.
 * OnGUI redraws the whole screen every call through _drawInstructions: it lays out the panel and
 * its navigation footer, then draws fixed-position speech bubbles and character images for the
 * current page. Finishing sets a preference flag and switches to the news state.
 */
using RENNOTIA.Util;
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
    /// <summary>
    /// Game state which displays game instructions.
    /// </summary>
    public class Instructions : StateBase {
        
        /// <summary>
        /// Textures showing controls.
        /// </summary>
        public Texture2D tex_guard, tex_thief, tex_wasd, tex_point, tex_shoot, tex_lightswitch, tex_flashlight;

        /// <summary>
        /// Player profile.
        /// </summary>
        public UserProfile _userProfile;

        /// <summary>
        /// Delay before next button can be activated.
        /// </summary>
        public float nextTimer = 0f;

        /// <summary>
        /// Delay before next is added before player can go next.
        /// </summary>
        private int pauseTime = 1;

        /// <summary>
        /// Page number
        /// </summary>
        private int nPage = 1;

        /// <summary>
        /// Final number of pages.
        /// </summary>
        private int nTotPages = 5;

        /// <summary>
        /// Global header panel
        /// </summary>
        [Header("UI")]
        public Transform panel_header;

        void OnEnable() {}

        
        /// <summary>
        /// Stops any coroutines running on this component when it is disabled.
        /// </summary>
        void OnDisable() {
			StopAllCoroutines();
        }


		public override void OnEnterState(string prevStateName) {
            // disable the global header canvas
            panel_header.gameObject.SetActive(false);

            // Arming the timer with pauseTime (one second) keeps the Next button disabled until a
            // second of frames has passed after entering the state.
            this.nextTimer = this.pauseTime;
            this.nPage = 1;

            // A "guest" session token marks an unregistered player. Guests get a fifth page with
            // the registration pitch, while registered players stop at page four.
            if (this._userProfile.session_token == "guest")
            {
                nTotPages = 5;
            }
            else
            {
                nTotPages = 4;
            }

            // analytics
            Analytics.NewEvent("NewPlayerStats", 1f, "1_TutStart", true);
		}


		/// <summary>
		/// Restores the header hidden in OnEnterState whatever the next state is, including
		/// register and news.
		/// </summary>
		public override void OnExitState(string nextStateName) {
            // enable back the global header canvas
            panel_header.gameObject.SetActive(true);
		}

		
		void Update() {
            // The timer has no floor, so it keeps going negative. Only its sign matters, through
            // the nextTimer < 0f checks in _drawInstructions. Example: after Next sets it to 1, it
            // takes about sixty frames at 60 fps before the button is enabled again.
            this.nextTimer -= Time.deltaTime;
		}

		void OnGUI() {
            // OnGUI can run more than once per frame for different GUI events, so the skin is set
            // on each call and the page is rebuilt from nPage every time.
            GUI.skin = game.guiSkin;

            // window
            NetworkGame.instance.beginWindow(false);
            // The layout calls in _drawInstructions must sit between beginWindow and endWindow so
            // they are laid out inside the shared window.
            this._drawInstructions();
            NetworkGame.instance.endWindow();
		}

        /// <summary>
        /// Draws the label twice. The first pass is offset 3 pixels right and down in translucent
        /// black as a drop shadow, and the second is drawn in white at the original position on
        /// top. Rect is a struct passed by value, so the caller's rect is never changed. GUI.color
        /// is left white afterwards.
        /// </summary>
        private void _drawVignette(Rect r, string text, string style)
        {
            // shadow
            GUI.color = new Color(0f,0f,0f, 0.4f);
            r.x += 3; r.y += 3;
            GUI.Label(r, text, style);

            // text
            GUI.color = Color.white;
            r.x -= 3; r.y -= 3;
            GUI.Label(r, text, style);
            
        }

        
        /// <summary>
        /// Works the same way as _drawVignette but for a texture, with a lighter shadow alpha of
        /// 0.25. GUI.color ends white, so later textures draw untinted.
        /// </summary>
        private void _drawCharacter(Rect r, Texture2D tex)
        {
            // shadow
            GUI.color = new Color(0f,0f,0f, 0.25f);
            r.x += 3; r.y += 3;
            GUI.DrawTexture(r, tex);

            // image
            GUI.color = Color.white;
            r.x -= 3; r.y -= 3;
            GUI.DrawTexture(r, tex);

        }

        /// <summary>
        /// Builds the layout part first: a row with 50-pixel side margins holds a column, and
        /// inside it the "Panel" box holds the page header, flexible space and footer buttons. Each
        /// Begin is closed by its matching End in reverse order, which GUILayout needs. The
        /// page-specific bubbles and images are drawn afterwards with absolute pixel Rects, so they
        /// paint over the panel.
        /// </summary>
        private void _drawInstructions()
        {
            GUILayout.Space(5f);
            // main horizontal layout
            GUILayout.BeginHorizontal();
            
            GUILayout.Space(50f);
            // central scrollbar with all the content
            GUILayout.BeginVertical();
            GUILayout.Space(20f);
            GUILayout.BeginVertical("Panel");
            // header
            GUILayout.Label(string.Format("New player's tutorial - Page {0} of {1}", nPage, nTotPages), "Panel header dark");
            GUILayout.FlexibleSpace();

            // footer
            GUILayout.BeginHorizontal("Panel footer dark");
            GUILayout.FlexibleSpace();
            // Previous has no timer gate and is hidden on page one, so nPage never drops below 1.
            if (nPage != 1) if (UI.LayoutButton("Previous", "button", GUILayout.Width(100f))) this.nPage--;
            // On the last page (5 for guests, 4 otherwise) the Next button is replaced by "Let's
            // start!".
            if (nPage == nTotPages)
            {
                // GUI.enabled affects only controls drawn after it, so it is set just before the
                // button and reset to true right after, keeping the other controls clickable.
                GUI.enabled = this.nextTimer < 0f;
                if (UI.LayoutButton("Let's start!", "button", GUILayout.Width(200f)))
                {
                    // The showedTutorial flag is written only here. Leaving through the
                    // registration button on page five does not set it.
                    PlayerPrefs.SetInt("showedTutorial", 1);
                    game.useState("news");
                }
                GUI.enabled = true;
            }
            else
            {
                GUI.enabled = this.nextTimer < 0f;
                if (UI.LayoutButton("Next", "button", GUILayout.Width(100f)))
                {
                    // Re-arming the timer on every Next makes each page wait one second before the
                    // next Next works.
                    this.nextTimer = pauseTime;
                    this.nPage++;
                }
                GUI.enabled = true;    
            }
            
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
            GUILayout.Space(20f);
            GUILayout.EndVertical();
            
            GUILayout.Space(50f);
            GUILayout.EndHorizontal();

            Rect r;

            // general images
            Rect gr = new Rect(0, 300, tex_guard.width, tex_guard.height);
            // The guard and thief images are drawn on every page at fixed positions, each at its
            // texture's own size.
            _drawCharacter(gr, tex_guard);

            Rect tr = new Rect(690, 160, tex_thief.width, tex_thief.height);
            _drawCharacter(tr, tex_thief);

            // vignettes
            if (nPage == 1) {

                // first vignette
                r = new Rect(550, 80, 290, 90);
                // Greets guests as "Guest" and everyone else by profile username. The orange name
                // tag is nested inside the dark gray base color tag.
                string text = string.Format(
                    "<color={0}>Hey <color={1}>{2}</color>!\nWelcome to \"Of Guards And Thieves\"!\nLet's take a look together at OGAT.</color>", 
                    "#323232",
                    "#d57801",
                    _userProfile.session_token == "guest" ? "Guest" : _userProfile.username);
                _drawVignette(r, text, "Tutorial vignette right");

                // second vignette
                r = new Rect(115, 150, 350, 210);
                string s = 
                    "Before starting to play, let me explain briefly the basics of this game.\n\n" + 
                    string.Format("<color={0}>OGAT</color> is a competitive multiplayer game which encourages furtive movements, strategies, and coordinated action teamplay.\n\n", "#d57801") + 
                    "Please, remember this when playing your first games.";

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s), "Tutorial vignette left");


                r = new Rect(650, 320, 200, 90);
                string s2 = "Now click on the \"next\" button to continue the tutorial.";
                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s2), "Tutorial vignette upright");

            }
            else if (nPage == 2)
            {

                // first vignette
                r = new Rect(540, 80, 315, 110);
                string text = string.Format("Let's take a look at the game's <color={0}>controls</color>.\n", "#d57801");
                text += "Controls are very simple but, trust me, you don't want to be caught unprepared in a battle!";

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", text), "Tutorial vignette right");

                // second vignette
                r = new Rect(110, 160, 340, 210);
                // The trailing newlines pad the text so the lower part of the bubble stays empty.
                // The WASD and pointer textures are then drawn into that area.
                string s = string.Format("To move your character use the <color={0}>WASD</color> keys, and move the pointer of your weapon using the mouse as a viewfinder.\n\n\n\n\n\n", "#d57801");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s), "Tutorial vignette left");

                // Images are placed relative to the bubble's rect. With r at (110,160), WASD lands
                // at (130,235) and the pointer at (330,265).
                Rect wasd = new Rect(r);
                wasd.width = tex_wasd.width;
                wasd.height = tex_wasd.height;
                wasd.x += 20; wasd.y += 75;
                GUI.DrawTexture(wasd, tex_wasd);

                Rect point = new Rect(r);
                point.width = tex_point.width;
                point.height = tex_point.height;
                point.x += 220; point.y += 105;
                GUI.DrawTexture(point, tex_point);

                // third one
                string reload = PlayerInput.instance.GetKeyString(InputKey.RELOAD);
                r = new Rect(530, 300, 320, 190);
                string s2 = string.Format("Aim at an opponent with your mouse and shoot by pressing the <color={0}>left mouse button</color>.\n", "#d57801");
                s2 += string.Format("When you finish all the rounds in the magazine, just <color={0}>press {1} to reload</color>.", "#d57801", reload);

                // Extra blank lines leave room in the bubble for the shoot image drawn below.
                s2 += "\n\n\n\n";

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s2), "Tutorial vignette upright");

                Rect shoot = new Rect(r);
                shoot.width = tex_shoot.width;
                shoot.height = tex_shoot.height;
                shoot.x += 50; shoot.y += 120;
                // With r at (530,300), the shoot image lands at (580,420).
                GUI.DrawTexture(shoot, tex_shoot);

            }
            else if (nPage == 3)
            {

                // first vignette
                r = new Rect(390, 80, 470, 100);
                string text = string.Format("We just learned how to move, what are the <color={0}>goals</color> in the game?\n", "#d57801");
                text += string.Format("As you've probably figured there are two competing teams, the <color={0}>guards</color> and the <color={1}>thieves</color>.", "#2663a4", "#cc3431");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", text), "Tutorial vignette right");

                // second vignette
                r = new Rect(120, 180, 380, 210);
                string s = string.Format("<color={0}>Guards</color> must defend the valuable objects from thieves. There are <color={1}>six objects</color> in each map to defend, but only one is the real target of thieves.\n", "#2663a4", "#d57801");
                s += "Guards don't know what the thief objective is so they have to defend every object and try to guess which one the thieves are looking for.\n";
                s += "\nThe guards win if they protect the target object from being stolen for the duration of the match.";

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s), "Tutorial vignette left");

                // third one
                r = new Rect(560, 300, 280, 190);
                string s2 = string.Format("<color={0}>Thieves</color> have to steal only one of the six objects. The real objective will be revealed at the beginning of the match.\n", "#cc3431");
                s2 += string.Format("\nSo, to win the thieves have to steal the right object and escape with it in one of the <color={0}>exit points</color>.", "#d57801");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s2), "Tutorial vignette upright");

            }
            else if (nPage == 4)
            {

                // first vignette
                r = new Rect(390, 80, 470, 70);
                string text = string.Format("<color={0}>Guards</color> and <color={1}>Thieves</color> have different characteristics, let's talk about them briefly.", "#2663a4", "#cc3431");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", text), "Tutorial vignette right");

                // second vignette
                r = new Rect(110, 150, 330, 215);
                string s = string.Format("<color={0}>Guards</color> cannot see in the dark, however they can view areas lit by artificial lights or their <color={1}>flashlight</color>.\n", "#2663a4", "#d57801");
                // The {0} placeholder is used twice, so both "E" and "lightswitch" get the same
                // orange color.
                s += string.Format("\nMake sure that the rooms remain well lit, you can turn on/off the lights by pressing the <color={0}>E</color> button in proximity of a <color={0}>lightswitch</color>.\n\n\n", "#d57801");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s), "Tutorial vignette left");

                Rect switchr = new Rect(r);
                switchr.width = tex_lightswitch.width;
                switchr.height = tex_lightswitch.height;
                switchr.x += 50; switchr.y += 155;
                // With r at (110,150), the light-switch image lands at (160,305), inside the
                // padding left by the trailing newlines.
                GUI.DrawTexture(switchr, tex_lightswitch);


                // flashlight part
                Rect thiefr = new Rect(100, 400, 300, 180);
                string s2 = string.Format("To turn on/off your <color={0}>flashlight</color> use the <color={0}>right mouse button</color>.\n", "#d57801");
                s2 += "Remember, even Thieves have a flashlight, try to not be fooled by their tricks!\n\n\n";

                _drawVignette(thiefr, string.Format("<color={0}>{1}</color>", "#323232", s2), "Tutorial vignette upleft");

                Rect flashlightr = new Rect(thiefr);
                flashlightr.width = tex_flashlight.width;
                flashlightr.height = tex_flashlight.height;
                flashlightr.x += 70; flashlightr.y += 125;
                // With thiefr at (100,400), the flashlight image lands at (170,525).
                GUI.DrawTexture(flashlightr, tex_flashlight);

                // third one
                r = new Rect(520, 280, 340, 230);
                string s3 = string.Format("<color={0}>Thieves</color> can see in the dark thanks to their night vision goggles.\n", "#cc3431");
                s3 += "They try to move silently and use the darkness to their advantage, turning off the lights, hiding in bushes, etc...\n";
                s3 += "\nAs a thief, try to not get noticed and avoid combat whenever possible. The guards are better equipped and more difficult to kill than you.";

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s3), "Tutorial vignette upright");

            }
            else if (nPage == 5)
            {

                // first vignette
                r = new Rect(400, 80, 375, 70);
                // Page five exists only for guest sessions, so the text can assume the player is
                // unregistered.
                string text = string.Format("Let's talk about you. As a not registered player your name will be <color={0}>Guest</color>.", "#d57801");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", text), "Tutorial vignette right");

                // second vignette
                r = new Rect(100, 170, 350, 140);
                string s = "Account registration is quick and painless, and will bring you these benefits:\n";
                s += string.Format("<color={0}>- unique username\n", "#d57801");
                s += "- personal profile and statistics\n";
                s += "- be part of a fresh and growing community</color>";

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s), "Tutorial vignette left");

                // registration button
                Rect upleft = new Rect(100, 400, 300, 180);
                string regStr = "It's free and will take less than a minute...\nWhat are you waiting for?!\n\n\n\n";
                _drawVignette(upleft, string.Format("<color={0}>{1}</color>", "#323232", regStr), "Tutorial vignette upleft");

                Rect regr = new Rect(upleft);
                regr.width = 269;
                regr.height = 68;
                regr.y += 100; regr.x += 18;
                // The button has an empty caption, so its appearance comes entirely from the
                // "Tutorial regbtn" style. It is drawn at (118,500), sized 269x68.
                if (GUI.Button(regr, string.Empty, "Tutorial regbtn"))
                {
                    // For guests the username is cleared before switching, so the profile no
                    // longer carries the guest name when the register state begins.
                    if (_userProfile.session_token == "guest")
                    {
                        _userProfile.username = string.Empty;
                    }
                    game.useState("register");
                }

                // third one
                r = new Rect(470, 270, 340, 235);
                string s2 = string.Format("OGAT is currently in <color={0}>open beta</color>, many features are still missing or being worked on, so it's the right time to have your say!\n", "#d57801");
                s2 += string.Format("\n<color={0}>Join the forums</color> and help us improve the game commenting, discussing and proposing your ideas with the community and the developers.\n\n\n", "#d57801");

                _drawVignette(r, string.Format("<color={0}>{1}</color>", "#323232", s2), "Tutorial vignette upright");

                // With r at (470,270), the forums button sits at (550,455), sized 170x50.
                Rect forumsr = new Rect(r);
                forumsr.height = 50;
                forumsr.y += 185; forumsr.width = 170;
                forumsr.x += 80;
                if (GUI.Button(forumsr, "Visit the forums"))
                {
                    // Logs an analytics event first, then opens the community page through
                    // Utils.OpenURL.
                    Analytics.NewEvent("btn", 0, "OpenForums");
                    Utils.OpenURL("http://www.studio.example/community");
                }
                
            }
        }
    }
}
