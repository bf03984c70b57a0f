/*
 * Shows the end-of-match screen as an immediate-mode GUI state. Entering hides the header panel
 * and the game mode object, turns off class selection, loads the "_empty" scene and logs an
 * analytics event. Leaving restores the header and clears the local player's xp and level gains.
 * Each frame, Update drains xpGain toward zero, and _drawLevelProgression reads that value, so the
 * "+ N XP" figure counts down while the bar, built from xp minus the remaining gain, fills up.
 * OnGUI draws the winner title, one roster per team through _drawTeam, the local player's progress
 * and statistics, and a countdown.
 */
using UnityEngine;
using RENNOTIA.Util;
using RENNOTIA;
using RENNOTIA.OGAT.State;

namespace RENNOTIA.OGAT.State
{
    public class Results : StateBase
    {

        // Inspector

        [Header("UI")]
        public Transform panel_header;

        // Gamestate essentials

        void OnDisable()
        {
            // Stops any coroutines still running on this component once it is disabled.
            StopAllCoroutines();
        }

        public override void OnEnterState(string prevStateName)
        {
            panel_header.gameObject.SetActive (false);
            game.gameMode.gameObject.SetActive(false);
            game.state_inGame.classSelection.enabled = false;
            // Replaces the loaded scene with the one named "_empty". The objects above are
            // switched off before the load.
            Application.LoadLevel("_empty");
            Analytics.NewEvent("NewPlayerStats", 1F, "7_MatchResults", true);
        }

        public override void OnExitState(string nextStateName)
        {
            panel_header.gameObject.SetActive (true);
            // With no local player there is no gain to reset, so this step is skipped.
            if (NetPlayer.myNetPlayer != null) {
                NetPlayer.myNetPlayer.profile.xpGain = 0F;
                NetPlayer.myNetPlayer.profile.lvlGain = 0F;
            }
        }

        void Update ()
        {
            // Drains the shown gain at 50 XP per second and clamps it at zero. For example, a gain
            // of 120 drops to 70 after one second and reaches 0 after 2.4 seconds.
            if (NetPlayer.myNetPlayer != null && NetPlayer.myNetPlayer.profile.xpGain > 0F)
            {
                float x = NetPlayer.myNetPlayer.profile.xpGain;
                x -= 50F * Time.deltaTime;
                NetPlayer.myNetPlayer.profile.xpGain = Mathf.Max(0F, x);
            }
        }


        void OnGUI()
        {
            // A dedicated server has no screen, so it draws nothing.
            if (Config.dedicated_server_active) return;

            GUI.skin = game.guiSkin;

            // beginWindow and endWindow must bracket all drawing so the GUILayout groups inside
            // stay balanced.
            NetworkGame.instance.beginWindow(false);
            _drawResultsMenu();
            NetworkGame.instance.endWindow();
        }

        void _drawTeam(int team)
        {
            GUILayoutOption narrow = GUILayout.Width(35F);

            // Team 0 is drawn in blue and any other team in red.
            Color32 colTeam = team == 0 ? new Color32(49,105,156, 255) : new Color32(181,51,51, 255);

            GUI.color = Color.white;
            GUILayout.BeginVertical();

            if (team == 0)
            {
                // The score label's rect is reused through GetLastRect, so the team label is drawn
                // on top of the score.
                GUILayout.Label(game.match.nWin_blue.val + "", "Results blue score");
                GUI.Label(GUILayoutUtility.GetLastRect(), game.gameMode.config.blueTeamLabel, "Blue team label");
            }
            else
            {
                GUILayout.Label(game.match.nWin_red.val + "", "Results red score");
                GUI.Label(GUILayoutUtility.GetLastRect(), game.gameMode.config.redTeamLabel, "Red team label");
            }

            GUILayout.BeginVertical(team == 0 ? "Results blue panel" : "Results red panel", GUILayout.Height(130));

            GUILayout.BeginHorizontal();
            GUILayout.Space(10F);
            GUILayout.Label("Name", "Lobby player name", GUILayout.Width(130F));
            GUILayout.Label("Class", "Lobby centered label", GUILayout.Width(100F));
            GUILayout.Label("Score", "Lobby centered label", GUILayout.Width(50F));
            GUILayout.Label("Lvl", "Lobby centered label", narrow);

            // The K/D header is shown under the same hasKD check as the row cells, so the columns
            // stay aligned.
            if (game.gameMode.config.hasKD)
            {
                GUILayout.Label("K/D", "Lobby centered label", GUILayout.Width(48));
            }

            GUILayout.Space(2F);
            GUILayout.Label("Hit %", "Lobby centered label", narrow);
            GUILayout.EndHorizontal();

            // Walks every match player and keeps only those on this team. The uid lookup tells
            // online players (with a NetPlayer) apart from disconnected ones.
            foreach (MatchPlayer mp in game.match.players)
            {
                if (mp.team != team)
                    continue;

                NetPlayer np = NetPlayer.findNetPlayerByUID(mp.uid);

                GUILayout.BeginHorizontal();
                GUILayout.Space(10F);

                if (np != null) // player is online
                {
                    // A zero-width label reserves a rect for each row. For the local player, that
                    // rect gets the "Results my player" highlight under a translucent black tint.
                    // Other rows get the same empty label so all rows keep the same layout.
                    if (np.networkView.isMine)
                    {
                        GUI.color = new Color(0F,0F,0F,0.2F);
                        GUILayout.Label(string.Empty, "Lobby player name", GUILayout.Width(0F));
                        Rect r_mp = GUILayoutUtility.GetLastRect();
                        GUI.Label(r_mp, string.Empty, "Results my player");
                    }
                    else
                    {
                        GUILayout.Label(string.Empty, "Lobby player name", GUILayout.Width(0F));
                    }

                    // Any non-empty account type gets a badge: "dev" shows the developer texture
                    // and every other value shows the premium one.
                    if (np.profile.accountType != string.Empty)
                    {
                        GUI.color = Color.white;
                        if (np.profile.accountType == "dev")
                        {
                            GUILayout.Label(game.state_lobby.tex_developer, "Lobby player badge");
                        }
                        else
                        {
                            GUILayout.Label(game.state_lobby.tex_premium, "Lobby player badge");
                        }
                    }

                    GUI.color = colTeam;
                    // The local player's name is drawn orange instead of the team colour, when a
                    // local player exists.
                    if (NetPlayer.myNetPlayer != null && mp.uid == NetPlayer.myNetPlayer.profile.uid)
                        GUI.color = new Color32(192,112,1,255);

                    // Names are trimmed and cut to 18 characters; a 21-character name keeps only
                    // its first 18.
                    string playerName = np.profile.username.Trim();

                    if (playerName.Length > 18)
                    {
                        playerName = playerName.Substring(0, 18);
                    }

                    // The tooltip carries "user:" plus the uid, tying the label to that player.
                    GUIContent content = new GUIContent(playerName, "user:" + np.profile.uid);

                    // The name column narrows from 129 to 112 when a badge was drawn, so the row
                    // width matches unbadged rows.
                    var nameLblOpt = GUILayout.Width(np.profile.accountType != string.Empty ? 112 : 129);

                    GUILayout.Label(content, "Lobby player name", nameLblOpt);

                    string _class = "-";

                    if (np.playerClass != null)
                        _class = np.playerClass.className;

                    GUILayout.Label(string.Format("{0}", _class), "Lobby centered label", GUILayout.Width(100F));
                    GUILayout.Label(((int)np.score).ToString(), "Lobby centered label", GUILayout.Width(50));
                    
                    // Guests get "-" in the level column. Everyone else gets levelBadges_small at
                    // level - 1, so level must be at least 1.
                    if (np.profile.public_session_token == "guest")
                    {
                        GUILayout.Label("-", "Lobby centered label", narrow);
                    }
                    else
                    {
                        // White is applied only for the badge, and the team colour is restored
                        // afterwards for the cells that follow.
                        Color originalColor = GUI.color;
                        GUI.color = Color.white;
                        GUILayout.Label(game.levelBadges_small[np.profile.level - 1], "Lobby centered label", narrow);
                        GUI.color = originalColor;
                    }

                    if (game.gameMode.config.hasKD)
                    {
                        GUILayout.Label(string.Format("{0}/{1}", np.kills, np.deaths), "Lobby centered label", GUILayout.Width(50));
                    }

                    // Hit percentage is rounded and is 0 when no shots were fired. For example, 7
                    // hits out of 20 shots gives 35.
                    int precision = 0;
                    if (mp.stat_nShots != 0)
                        precision = Mathf.RoundToInt((float)mp.stat_nShotsOnTarget/(float)mp.stat_nShots*100F);

                    GUILayout.Label(string.Format("{0}", precision), "Lobby centered label", narrow);
                }
                else // player is offline (match abandoned or crashed)
                {
                    // An offline player shows only the stored username and "Disconnected"; no
                    // other columns are drawn.
                    GUI.color = colTeam;
                    GUILayout.Label(mp.username, "Lobby player name", GUILayout.Width(100F));
                    GUILayout.Label("Disconnected", "Lobby centered label");
                }

                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
            GUILayout.EndVertical();
            // Resets the tint so colours from the last row don't leak into later drawing.
            GUI.color = Color.white;
        }

        void _drawResultsMenu()
        {
            Match m = game.match;

            GUILayout.BeginHorizontal();
            GUILayout.Space(10F);

            GUILayout.BeginVertical();
            GUILayout.Space(10F);

            GUILayout.BeginHorizontal(GUILayout.Height(30F));
            GUILayout.FlexibleSpace();

            GUILayout.BeginVertical("Panel");
            GUILayout.Label(string.Empty, "Results title");
            Rect r = GUILayoutUtility.GetLastRect();
            // The title colour and text follow blueTeamWin. When it is false, the red team's label
            // is shown as the winner.
            GUI.color = m.blueTeamWin ? new Color32(49,105,156, 255) : new Color32(181,51,51, 255);
            if (m.blueTeamWin)
            {
                GUI.Label(r, game.gameMode.config.blueTeamLabel + " team won!", "Results title text");
            }
            else
            {
                GUI.Label(r, game.gameMode.config.redTeamLabel + " team won!", "Results title text");
            }

            GUI.color = Color.white;
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(10F);

            GUILayout.BeginHorizontal();
            _drawTeam(0);
            _drawTeam(1);
            GUILayout.EndHorizontal();

            GUI.color = Color.white;

            // Level progress
            GUILayout.Space(10F);
            GUILayout.BeginHorizontal(); 
            GUILayout.FlexibleSpace();
            // The level panel is drawn only for a local player who is not a guest. It shares this
            // horizontal row with the statistics panel.
            if (NetPlayer.myNetPlayer != null && NetPlayer.myNetPlayer.profile.public_session_token != "guest")
                _drawLevelProgression();

            // Individual player stats
            MatchPlayer mp_me = null;
            // Finds the local player's MatchPlayer by uid. The statistics panel is drawn only if
            // one is found.
            foreach (MatchPlayer it in m.players)
            {
                if (NetPlayer.myNetPlayer != null && it.uid == NetPlayer.myNetPlayer.profile.uid)
                {
                    mp_me = it;
                    break;
                }
            }

            // Individual statistics
            if (mp_me != null)
            {
                GUILayout.BeginVertical("Panel", GUILayout.Width(180F));
                GUILayout.Label("My statistics", "Panel header dark");

                GUILayout.BeginVertical("Panel body");
                GUILayout.Label(string.Format("Shots fired (total): <color={0}>{1}</color>", "#d57801", mp_me.stat_nShots), "Paragraph");
                GUILayout.Label(string.Format("Shots fired (on enemy): <color={0}>{1}</color>", "#d57801", mp_me.stat_nShotsOnTarget), "Paragraph");

                int precision = 0;
                if (mp_me.stat_nShots != 0)
                    precision = Mathf.RoundToInt((float)mp_me.stat_nShotsOnTarget/(float)mp_me.stat_nShots*100F);

                GUILayout.Label(string.Format("Precision: <color={0}>{1}%</color>", "#d57801", precision), "Paragraph");
                GUILayout.Label(string.Format("Kills: <color={0}>{1}</color>", "#d57801", mp_me.stat_kills), "Paragraph");
                GUILayout.Label(string.Format("Deaths: <color={0}>{1}</color>", "#d57801", mp_me.stat_deaths), "Paragraph");
                GUILayout.Label(string.Format("Damage taken: <color={0}>{1}</color>", "#d57801", (int)mp_me.stat_damageTaken), "Paragraph");
                GUILayout.Label(string.Format("Damage caused: <color={0}>{1}</color>", "#d57801", (int)mp_me.stat_damageCaused), "Paragraph");

                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
                GUILayout.EndVertical();
            }


            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

            GUILayout.Space(10F);
            GUILayout.EndHorizontal();

            Rect r_timer = new Rect(0F,5F, 200F, 100F);
            // Right-aligns the 200-wide rect to a 960-wide window and then shifts it 25 to the
            // right, giving x = 785.
            r_timer.x = 960F - r_timer.width;
            r_timer.x += 25F;
            // Adds 15 to the countdown, truncates and adds one. For example, a countdown of -6.5
            // gives (int)8.5 + 1 = 9.
            int timer = (int)(15F + game.countdown.val) + 1;
            GUI.Label(r_timer, timer.ToString(), "Time left min");
        }

        void drawLevelBadge(int level)
        {
            // Reserves an "XPBar quad" slot and insets it by 2 on every side. The width is then
            // replaced by the badge texture's width, and the badge is drawn from levelBadges at
            // level - 1.
            GUILayout.Label(string.Empty, "XPBar quad");
            Rect r = GUILayoutUtility.GetLastRect();
            r.x += 2F;
            r.width -= 4F;
            r.y += 2F;
            r.height -= 4F;
            r.width = game.levelBadges[level - 1].width;
            Graphics.DrawTexture(r, game.levelBadges[level - 1]);
        }

        void _drawLevelProgression()
        {
            NetPlayer np = NetPlayer.myNetPlayer;

            // Starts from the XP before the still-draining gain, so the bar animates upward as
            // Update lowers xpGain.
            int oldXP = (int)(np.profile.xp - np.profile.xpGain);
            int oldXP_Level = LevelsProgression.getLevelByXP(oldXP);
            int delta = LevelsProgression.getMinXPForLevel(oldXP_Level+1) - LevelsProgression.getMinXPForLevel(oldXP_Level);
            // Fraction of the way through the old level. For example, if levels 4 and 5 start at
            // 1000 and 1500 and oldXP is 1200, delta is 500 and the progress is 0.4.
            float progressToNextLevel = (float)(oldXP - LevelsProgression.getMinXPForLevel(oldXP_Level)) / (float)delta;

            float xpLeftNextLevel = LevelsProgression.getXPLeftForNextLevel(oldXP_Level, oldXP);


            GUILayout.BeginVertical("panel", GUILayout.Width(500));

            GUILayout.Label("Level progression", "Panel header dark");

            GUILayout.BeginHorizontal("panel body");

            // The left badge uses the profile's current level, while the right badge uses the
            // level after the one reached by oldXP.
            drawLevelBadge(np.profile.level);
            GUILayout.Space(10F);

            GUILayout.BeginVertical();
            GUILayout.Label(string.Empty, "XPBar BG");
            Rect r = GUILayoutUtility.GetLastRect();
            int w = (int)r.width;
            // The bar label is narrowed to the progress fraction. The full width is restored
            // afterwards for the remaining-XP text.
            r.width = w * progressToNextLevel;
            GUI.Label(r, oldXP.ToString(), "XPBar oldXP");
            r.width = w;

            // At level 30, which the label below treats as the cap, the remaining XP and the
            // next-level badge are not shown.
            if (np.profile.level != 30)
                GUI.Label(r, xpLeftNextLevel.ToString(), "XPBar right text");

            GUILayout.Space(10F);

            GUILayout.BeginHorizontal();
            if (NetPlayer.myNetPlayer.profile.xpGain > 0F)
                GUILayout.Label("+ " + (int)NetPlayer.myNetPlayer.profile.xpGain + " XP", "H1");
            GUILayout.FlexibleSpace();
            // Any non-zero lvlGain shows "LEVEL UP!"; lvlGain is cleared on exit.
            if (NetPlayer.myNetPlayer.profile.lvlGain != 0)
                GUILayout.Label("LEVEL UP!", "H1");

            if (np.profile.level == 30)
                GUILayout.Label("Level Cap reached", "H1");

            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.Space(10F);


            if (np.profile.level == 30)
            {
                // At the cap, a 60-wide space stands in for the right badge so the layout stays
                // centred.
                GUILayout.Space(60F); // same width as badge on the right, for centering purposes
            }
            else
            {
                drawLevelBadge(oldXP_Level + 1);
            }

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }
    }
}
