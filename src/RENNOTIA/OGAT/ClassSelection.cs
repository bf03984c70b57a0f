/*
 * Draws a centred class-selection window with Unity's immediate-mode GUI, letting the local player
 * pick a class from their team's class list and one of its skins, then optionally asking the
 * server to apply the choice and respawn. OnGUI rebuilds the layout on each GUI event:
 * _drawClasses renders the row of class buttons and writes selectedClassIndex, while the weapon,
 * skin, stats, gadget and extra panels read the class at that index. Tooltip strings on controls
 * act as ids, which _handleTooltips, run last, turns into floating info boxes. setUsableClass and
 * setHiddenClass filter the class row, and needClassReset asks the next _drawClasses pass to move
 * the selection to the first class that passes the filters.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{

    /// <summary>
    /// Enabling the component shows the window and its background panel; disabling it, as the OK
    /// button does, hides both.
    /// </summary>
    public class ClassSelection : MonoBehaviour
    {
        /// <summary>
        /// Index into the team's class array (blue or red, picked by NetPlayer.myNetPlayer.team),
        /// not into the drawn buttons; OnGUI indexes that array with it directly, so it must stay
        /// below the array's length.
        /// </summary>
        public int selectedClassIndex = 0;
        /// <summary>
        /// Index into the selected class's skins; OnGUI clamps it to the skin list on every pass,
        /// so a value left from a class with more skins is pulled back, e.g. 3 becomes 1 for a
        /// class with two skins.
        /// </summary>
        public int selectedSkinIndex = 0;
        /// <summary>
        /// When set, pressing OK sends the class choice to the server if it changed and asks for a
        /// respawn; OK clears it after one use.
        /// </summary>
        public bool spawnAtClose = false;

        public Texture tex_bigLock;
        /// <summary>
        /// Set when the selected class isn't allowed in the current mode, or when setUsableClass
        /// applies a restriction; the next _drawClasses pass consumes it by selecting the first
        /// class that passes all filters and resetting the skin to 0.
        /// </summary>
        bool needClassReset = false;

        public UnityEngine.UI.Image panel_screenBackground;

        /// <summary>
        /// When non-null, every other class is filtered out of the row.
        /// </summary>
        public PlayerClass restrictToClass = null;
        /// <summary>
        /// When non-null, this one class is left out of the row.
        /// </summary>
        public PlayerClass hiddenClass = null;

        /// <summary>
        /// Shared 96-pixel width for every gadget and extra slot box.
        /// </summary>
        GUILayoutOption gadgetWidth = GUILayout.Width(96);

        void OnEnable()
        {
            // Starts the selection at the class the local player already has.
            selectedClassIndex = NetPlayer.myNetPlayer.getClassIndex();
            // The full-screen background is shown only while this component is enabled.
            panel_screenBackground.gameObject.SetActive(true);
        }
        void OnDisable()
        {
            panel_screenBackground.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lays out the team's classes as buttons inside the caller's horizontal group. A class is
        /// drawn only if its modes list contains the current mode's short name and it passes
        /// restrictToClass and hiddenClass; clicking an enabled button writes its array index to
        /// selectedClassIndex. The row is then padded to eight slots.
        /// </summary>
        private void _drawClasses()
        {
            Game g = Game.instance;

            //Draw blue classes
            int drawnClasses = 0;
            // Team 0 draws from prefab_blueClasses; any other team value draws from
            // prefab_redClasses.
            if (NetPlayer.myNetPlayer.team == 0)
            {
                // The bound is at least 8, but the break below stops at the array's end, so n
                // walks exactly the array's indices and remains the array index even when classes
                // are skipped.
                for (int i = Mathf.Max(8, g.prefab_blueClasses.Length), n = 0; n < i; ++n)
                {
                    if (n >= g.prefab_blueClasses.Length)
                        break;
                    PlayerClass pc = g.prefab_blueClasses[n];
                    bool isValidForGameMode = false;
                    foreach (string gm in pc.modes)
                    {
                        if (g.gameMode.config.modeNameShort == gm)
                        {
                            isValidForGameMode = true;
                            break;
                        }
                    }
                    // A restriction filters out every class except the restricted one.
                    if (restrictToClass != null && restrictToClass != pc) //if we have a class restriction, don't touch your class!
                        isValidForGameMode = false;
                    if (hiddenClass != null && hiddenClass == pc) //this class is hidden!
                        isValidForGameMode = false;

                    if (isValidForGameMode)
                    {
                        // Counted before the account check, so locked classes also take one of the
                        // eight slots.
                        ++drawnClasses;
                        // The first class that passes the filters claims the pending reset;
                        // clearing the flag keeps later classes in the same pass from overwriting
                        // the choice.
                        if (needClassReset)
                        {
                            selectedClassIndex = n;
                            selectedSkinIndex = 0;
                            needClassReset = false;
                        }

                        // skins[0] is read just below for the icon, so a class without skins is
                        // logged and the editor is paused.
                        if (pc.skins.Length == 0)
                        {
                            Debug.LogError("Class has no skins!" + pc.className);
                            Debug.Break();
                        }

                        ClassModel skin = pc.skins[0];

                        // Classes the account can't use are shown locked and can't be selected.
                        if (!pc.isValidForAccount(NetPlayer.myNetPlayer))
                        {
                            // Locked classes whose required account is dev are not drawn at all.
                            if (pc.requiredAccount == "dev")
                                continue;

                            // The tooltip id premiumOnly makes _handleTooltips show the account
                            // notice while this box is hovered.
                            GUIContent gc = new GUIContent(pc.className, "premiumOnly");
                            GUILayout.Button(gc, "Class btn disabled");
                            Rect r = GUILayoutUtility.GetLastRect();
                            // Insets the icon 3 pixels on each side of the button, e.g. a 100-wide
                            // button gets a 94-wide icon.
                            r.x += 3f; r.y += 3f; r.width -= 6f; r.height -= 6f;
                            GUI.DrawTexture(r, skin.tex_icon);
                            // allWhiteTex drawn under a half-transparent black GUI.color darkens
                            // the icon; the lock then draws at 80% opacity, and GUI.color is
                            // restored afterwards so later controls aren't tinted.
                            GUI.color = new Color(0f, 0f, 0f, .5f);
                            GUI.DrawTexture(r, NetworkGame.instance.allWhiteTex);
                            GUI.color = new Color(1f, 1f, 1f, .8f);
                            // Centres the lock at its own size in the inset rect, e.g. a 94-wide
                            // rect and a 64-wide lock shift it 15 pixels right.
                            r.x += (r.width - tex_bigLock.width) / 2;
                            r.y += (r.height - tex_bigLock.height) / 2;
                            r.width = tex_bigLock.width;
                            r.height = tex_bigLock.height;
                            GUI.DrawTexture(r, tex_bigLock);
                            GUI.color = Color.white;
                            continue;
                        }

                        // The selected class uses the active style and its click is ignored, since
                        // it is already chosen.
                        if (n == selectedClassIndex)
                        {
                            UI.LayoutButton(pc.className, "Class btn active");
                            Rect r = GUILayoutUtility.GetLastRect();
                            r.x += 3f; r.y += 3f; r.width -= 6f; r.height -= 6f;
                            GUI.DrawTexture(r, skin.tex_icon);
                        }
                        else
                        {
                            // A click selects this class by its array index; the skin index is
                            // then clamped to the new class in the next OnGUI pass.
                            if (UI.LayoutButton(pc.className, "Class btn enabled"))
                                selectedClassIndex = n;
                            Rect r = GUILayoutUtility.GetLastRect();
                            r.x += 3f; r.y += 3f; r.width -= 6f; r.height -= 6f;
                            GUI.DrawTexture(r, skin.tex_icon);
                        }
                    }
                }
            }
            else //Draw red classes
            {
                // Same filtering, reset and selection as the blue branch, over the red class
                // array.
                for (int i = Mathf.Max(8, g.prefab_redClasses.Length), n = 0; n < i; ++n)
                {
                    if (n >= g.prefab_redClasses.Length)
                        break;
                    PlayerClass pc = g.prefab_redClasses[n];
                    bool isValidForGameMode = false;
                    foreach (string gm in pc.modes)
                    {
                        if (g.gameMode.config.modeNameShort == gm)
                        {
                            isValidForGameMode = true;
                            break;
                        }
                    }
                    if (restrictToClass != null && restrictToClass != pc) //if we have a class restriction, don't touch your class!
                        isValidForGameMode = false;
                    if (hiddenClass != null && hiddenClass == pc) //this class is hidden!
                        isValidForGameMode = false;

                    if (isValidForGameMode)
                    {
                        ++drawnClasses;
                        if (needClassReset)
                        {
                            selectedClassIndex = n;
                            selectedSkinIndex = 0;
                            needClassReset = false;
                        }

                        ClassModel skin = pc.skins[0];

                        // Locked red classes appear as a dimmed label, with no tooltip and no lock
                        // icon.
                        if (!pc.isValidForAccount(NetPlayer.myNetPlayer))
                        {
                            GUILayout.Label(pc.className, "Class btn disabled");
                            Rect r = GUILayoutUtility.GetLastRect();
                            r.x += 3f; r.y += 3f; r.width -= 6f; r.height -= 6f;
                            GUI.DrawTexture(r, skin.tex_icon);
                            GUI.color = new Color(0f, 0f, 0f, .5f);
                            GUI.DrawTexture(r, NetworkGame.instance.allWhiteTex);
                            GUI.color = Color.white;
                            continue;
                        }

                        if (n == selectedClassIndex)
                        {
                            UI.LayoutButton(pc.className, "Class btn active");
                            Rect r = GUILayoutUtility.GetLastRect();
                            r.x += 3f; r.y += 3f; r.width -= 6f; r.height -= 6f;
                            GUI.DrawTexture(r, skin.tex_icon);
                        }
                        else
                        {
                            if (UI.LayoutButton(pc.className, "Class btn enabled"))
                                selectedClassIndex = n;
                            Rect r = GUILayoutUtility.GetLastRect();
                            r.x += 3f; r.y += 3f; r.width -= 6f; r.height -= 6f;
                            GUI.DrawTexture(r, skin.tex_icon);
                        }
                    }
                }
            }

            // Pads the row with empty placeholder slots up to eight, e.g. 5 drawn classes add 3
            // placeholders; with eight or more nothing is added.
            for (int i = drawnClasses; i < 8; ++i)
                GUILayout.Label("", "Class btn unknown");
        }

        /// <summary>
        /// Runs for every GUI event, rebuilding the whole window each time, so the layout groups
        /// must open and close in the same order on every pass.
        /// </summary>
        public void OnGUI()
        {
            GUI.skin = Game.instance.guiSkin;

            PlayerClass selectedClass;
            // Reads the class at selectedClassIndex from the team array before _drawClasses runs
            // in this pass, so a click shows up in the panels from the next pass on.
            if (NetPlayer.myNetPlayer.team == 0)
                selectedClass = Game.instance.prefab_blueClasses[selectedClassIndex];
            else
                selectedClass = Game.instance.prefab_redClasses[selectedClassIndex];

            // Only the game mode is checked here; if the current class isn't allowed in it, the
            // flag makes the class row select the first allowed class.
            bool isValidForGameMode = false;
            foreach (string gm in selectedClass.modes)
            {
                if (Game.instance.gameMode.config.modeNameShort == gm)
                {
                    isValidForGameMode = true;
                    break;
                }
            }
            if (!isValidForGameMode)
            {
                needClassReset = true;
            }

            // Keeps the skin index inside the selected class's skins before any skin is read
            // below.
            selectedSkinIndex = Mathf.Clamp(selectedSkinIndex, 0, selectedClass.skins.Length - 1);

            // Fixed 960x640 window centred on screen, e.g. on 1920x1080 it starts at (480, 220).
            Rect r = new Rect(0f, 0f, 960f, 640f);
            r.x = (Screen.width - r.width) / 2f;
            r.y = (Screen.height - r.height) / 2f;
            GUILayout.BeginArea(r);
            GUILayout.BeginVertical("Panel");
            {
                GUILayout.Label("Choose your class - " + Game.instance.gameMode.config.modeName, "Panel header dark", GUILayout.Height(30));
                GUILayout.BeginVertical("Panel footer dark");
                {
                    GUILayout.FlexibleSpace();
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.FlexibleSpace();
                        GUILayout.Space(8);
                        _drawClasses();
                        GUILayout.Space(10);
                        GUILayout.FlexibleSpace();
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.Space(30);
                    GUILayout.BeginHorizontal(GUILayout.Height(200));
                    {
                        GUILayout.Space(6);

                        GUILayout.BeginVertical(GUILayout.Width(300));
                        {
                            // Tooltip ids wpn0 and wpn1 tie the boxes to the primary and secondary
                            // weapon in _handleTooltips.
                            drawWeaponInfo(selectedClass.weapon_primary, "wpn0");
                            GUILayout.Space(10);
                            // Without a secondary weapon, an empty box with no tooltip still fills
                            // the slot so the column keeps its height.
                            if (selectedClass.weapon_secondary != null)
                                drawWeaponInfo(selectedClass.weapon_secondary, "wpn1");
                            else
                                drawWeaponInfo(null, string.Empty);
                        }
                        GUILayout.EndVertical();

                        GUILayout.Space(10);

                        // Image
                        GUILayout.BeginVertical("ClassSel round border", GUILayout.ExpandHeight(true));
                        {
                            GUILayout.BeginHorizontal();

                            // The back arrow is disabled on the first skin; GUI.enabled is reset
                            // right after so only this button is affected.
                            if( selectedSkinIndex == 0)
                                GUI.enabled = false;
                            if (UI.LayoutButton("<", "button_small_font", GUILayout.Width(40)))
                                selectedSkinIndex--;
                            GUI.enabled = true;

                            GUILayout.Label("Skin: " + selectedClass.skins[selectedSkinIndex].name, "Skin Header");

                            // The forward arrow is disabled on the last skin or when the next
                            // skin's required account type isn't compatible with the player's, so
                            // stepping forward stops at the first skin the account can't use.
                            if (selectedSkinIndex >= selectedClass.skins.Length - 1)
                                GUI.enabled = false;
                            else
                            {
                                ClassModel nextModel = selectedClass.skins[selectedSkinIndex + 1];
                                if (!AccountTypes.isCompatible(NetPlayer.myNetPlayer.profile.accountType, nextModel.requiredAccount))
                                    GUI.enabled = false;
                            }

                            if (UI.LayoutButton(">", "button_small_font", GUILayout.Width(40)))
                                selectedSkinIndex++;
                            GUI.enabled = true;

                            GUILayout.EndHorizontal();

                            GUILayout.BeginHorizontal();
                            GUILayout.FlexibleSpace();

                            GUILayout.Label(selectedClass.skins[selectedSkinIndex].tex_icon_big,
                                            GUILayout.Width(254),
                                            GUILayout.Height(320));

                            GUILayout.FlexibleSpace();
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();
                        GUILayout.Space(10);

                        GUILayout.BeginVertical(GUILayout.Width(300));
                        {
                            GUILayout.BeginVertical("ClassSel round border");
                            GUILayout.BeginVertical("panel body");
                            // Rich-text colour tags highlight the values; speed is formatted with
                            // one decimal.
                            GUILayout.Label(string.Format("Codename: <color={0}>{1}</color>", "#d57801", selectedClass.className), "Class info");
                            GUILayout.Label(string.Format("Health points: <color={0}>{1}</color>", "#d57801", selectedClass.max_hp.val), "Class info");
                            GUILayout.Label(string.Format("Speed: <color={0}>{1:0.0}</color>", "#d57801", selectedClass.maxSpeed.val), "Class info");
                            GUILayout.EndVertical();
                            GUILayout.EndVertical();

                            GUILayout.Space(10);
                            // Gadget and extra panels share the right-hand column under the class
                            // stats.
                            _drawGadgets(selectedClass);

                            GUILayout.Space(10);
                            _drawExtra();

                        }
                        GUILayout.EndVertical();

                        GUILayout.Space(6);
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.FlexibleSpace();

                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.FlexibleSpace();

                        // OK closes the window by disabling this component, which also hides the
                        // background through OnDisable.
                        if (UI.LayoutButton("OK", "button", GUILayout.Width(100)))
                        {
                            this.enabled = false;
                            if (spawnAtClose)
                            {
                                spawnAtClose = false;
                                // Class and skin go to the server only if either differs from what
                                // the player already has; the respawn request is sent either way.
                                if (NetPlayer.myNetPlayer.getClassIndex() != selectedClassIndex || NetPlayer.myNetPlayer.getClassSkinIndex() != selectedSkinIndex)
                                    Server.setClassIndex(NetPlayer.myNetPlayer, selectedClassIndex, selectedSkinIndex);
                                Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_RespawnMe", string.Empty, string.Empty, string.Empty);
                            }
                        }

                        GUILayout.FlexibleSpace();
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.Space(5);
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndVertical();
            GUILayout.EndArea();

            // Runs after the whole window is laid out, so the tooltip panel draws on top and
            // GUI.tooltip holds the id of the hovered control.
            _handleTooltips(selectedClass);

        }

        /// <summary>
        /// Draws three gadget slots from the class's gadget fields. In each slot a consumable wins
        /// over a weapon when both are set, and a slot with neither shows the lock texture with no
        /// tooltip. Tooltip ids gadget0 to gadget2 map to the gadget1 to gadget3 fields in
        /// _handleTooltips.
        /// </summary>
        private void _drawGadgets(PlayerClass selectedClass)
        {
            GUILayout.BeginVertical("ClassSel round border", GUILayout.Height(120));
            GUILayout.BeginVertical("panel body");
            GUILayout.Label("Gadgets", "H1");
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (selectedClass.gadget1_cons == null && selectedClass.gadget1_wpn == null)
                GUILayout.Label(tex_bigLock, "Weapon box", gadgetWidth);
            else if (selectedClass.gadget1_cons != null)
            {
                GUIContent gc = new GUIContent(selectedClass.gadget1_cons.icon, "gadget0");
                GUILayout.Button(gc, "Weapon box", gadgetWidth);
            }
            else
            {
                GUIContent gc = new GUIContent(selectedClass.gadget1_wpn.icon, "gadget0");
                GUILayout.Button(gc, "Weapon box", gadgetWidth);
            }
            GUILayout.Space(10);
            if (selectedClass.gadget2_cons == null && selectedClass.gadget2_wpn == null)
                GUILayout.Label(tex_bigLock, "Weapon box", gadgetWidth);
            else if (selectedClass.gadget2_cons != null)
            {
                GUIContent gc = new GUIContent(selectedClass.gadget2_cons.icon, "gadget1");
                GUILayout.Button(gc, "Weapon box", gadgetWidth);
            }
            else
            {
                GUIContent gc = new GUIContent(selectedClass.gadget2_wpn.icon, "gadget1");
                GUILayout.Button(gc, "Weapon box", gadgetWidth);
            }
            GUILayout.Space(10);
            if (selectedClass.gadget3_cons == null && selectedClass.gadget3_wpn == null)
                GUILayout.Label(tex_bigLock, "Weapon box", gadgetWidth);
            else if (selectedClass.gadget3_cons != null)
            {
                GUIContent gc = new GUIContent(selectedClass.gadget3_cons.icon, "gadget2");
                GUILayout.Button(gc, "Weapon box", gadgetWidth);
            }
            else
            {
                GUIContent gc = new GUIContent(selectedClass.gadget3_wpn.icon, "gadget2");
                GUILayout.Button(gc, "Weapon box", gadgetWidth);
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Shows three locked slots with no tooltips, using the gadget panel's height and slot
        /// width.
        /// </summary>
        private void _drawExtra()
        {
            GUILayout.BeginVertical("ClassSel round border", GUILayout.Height(120));
            GUILayout.BeginVertical("panel body");
            GUILayout.Label("Extra", "H1");
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(tex_bigLock, "Weapon box", gadgetWidth);
            GUILayout.Space(10);
            GUILayout.Label(tex_bigLock, "Weapon box", gadgetWidth);
            GUILayout.Space(10);
            GUILayout.Label(tex_bigLock, "Weapon box", gadgetWidth);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Draws a 172-pixel-tall box whose tooltip is id, centres the weapon icon at its native
        /// size inside it, and writes the name in a 20-pixel strip 142 pixels below the box's top.
        /// A null weapon draws only the empty box.
        /// </summary>
        private void drawWeaponInfo(PlayerWeapon wpn, string id)
        {
            GUIContent gc = new GUIContent(string.Empty, id);
            GUILayout.Button(gc, "Weapon box", GUILayout.Height(172));

            Rect r = GUILayoutUtility.GetLastRect();
            if (wpn != null && wpn.icon != null)
            {
                Rect weaponRect = new Rect(r);
                weaponRect.width = wpn.icon.width;
                weaponRect.height = wpn.icon.height;
                // Centring example: a 300-wide box and a 128-wide icon place it 86 pixels in.
                weaponRect.x += (r.width - weaponRect.width) / 2;
                weaponRect.y += (r.height - weaponRect.height) / 2;
                GUI.DrawTexture(weaponRect, wpn.icon);
            }

            r.y += 142;
            r.height = 20;

            if (wpn != null)
                GUI.Label(r, wpn.name_en, "Weapon box name");
        }

        /// <summary>
        /// GUI.tooltip holds the id string of the hovered control; the id picks which weapon or
        /// gadget to describe, and each case draws a panel beside the cursor with one row per stat
        /// that applies.
        /// </summary>
        private void _handleTooltips(PlayerClass cls)
        {
            if (GUI.tooltip != string.Empty)
            {
                // The panels below flip y with Screen.height - mousePos.y, because
                // Input.mousePosition counts y from the bottom of the screen.
                Vector2 mousePos = GUIUtility.ScreenToGUIPoint(Input.mousePosition);

                PlayerWeapon inspectWpn = null;
                PlayerWeapon inspectGadget = null;
                ConsumableType inspectMag = null;

                if (GUI.tooltip == "wpn0")
                    inspectWpn = cls.weapon_primary;
                else if (GUI.tooltip == "wpn1")
                    inspectWpn = cls.weapon_secondary;
                else if (GUI.tooltip == "gadget0")
                {
                    inspectGadget = cls.gadget1_wpn;
                    inspectMag = cls.gadget1_cons;
                }
                else if (GUI.tooltip == "gadget1")
                {
                    inspectGadget = cls.gadget2_wpn;
                    inspectMag = cls.gadget2_cons;
                }
                else if (GUI.tooltip == "gadget2")
                {
                    inspectGadget = cls.gadget3_wpn;
                    inspectMag = cls.gadget3_cons;
                }
                else if (GUI.tooltip == "premiumOnly")
                {
                    // Each panel opens 10 pixels right of and 15 below the cursor and is pulled
                    // back to stay on screen, e.g. at x 1800 on a 1920-wide screen a 300-wide
                    // panel starts at 1620 instead of 1810.
                    Rect r = new Rect(mousePos.x + 10, Screen.height - mousePos.y + 15, 300, 50);
                    r.x = Mathf.Min(Screen.width - r.width, r.x);
                    r.y = Mathf.Min(Screen.height - r.height, r.y);
                    GUI.Label(r, string.Empty, "tooltip");
                    // Text rows start 10 in and 5 down, 16 high, each later row 20 lower.
                    r.x += 10; r.y += 5; r.height = 16; r.width -= 40;
                    GUI.Label(r, string.Format("This class is available for <color={0}>Early Access</color> accounts only.", "#d57801"), "Paragraph");
                    r.y += 20;
                    return;
                }
                else
                {
                    // An id with no case is logged, and no panel is drawn.
                    Debug.LogWarning("Unhandled tooltip id: " + GUI.tooltip);
                }

                if (inspectWpn != null)
                {
                    Rect r = new Rect(mousePos.x + 10, Screen.height - mousePos.y + 15, 220, 130);
                    r.x = Mathf.Min(Screen.width - r.width, r.x);
                    r.y = Mathf.Min(Screen.height - r.height, r.y);
                    GUI.Label(r, string.Empty, "tooltip");
                    r.x += 10; r.y += 5; r.height = 16; r.width -= 40;
                    GUI.Label(r, string.Format("Codename: <color={0}>{1}</color>", "#d57801", inspectWpn.name_en), "Paragraph");
                    r.y += 20;

                    // Shots per second from the minimum time between shots, e.g. 0.25 s gives 4.0;
                    // rifles label it rate of fire, other types attack rate, and shields show no
                    // rate.
                    float damageMultiplier = 1f / inspectWpn.minTimeBetweenShots.val;
                    if (inspectWpn.weaponType == PlayerWeapon.WeaponType.RIFLE)
                    {
                        GUI.Label(r, string.Format("Rate of fire: <color={0}>{1:0.0} per sec</color>", "#d57801", damageMultiplier), "Paragraph");
                        r.y += 20;
                    }
                    else if (inspectWpn.weaponType != PlayerWeapon.WeaponType.SHIELD)
                    {
                        GUI.Label(r, string.Format("Attack rate: <color={0}>{1:0.0} per sec</color>", "#d57801", damageMultiplier), "Paragraph");
                        r.y += 20;
                    }

                    // A reload row appears only for a reload time above zero.
                    if (inspectWpn.reloadTime.val > 0)
                    {
                        GUI.Label(r, string.Format("Reload speed: <color={0}>{1:0.0} s</color>", "#d57801", inspectWpn.reloadTime.val), "Paragraph");
                        r.y += 20;
                    }

                    // Positive damage is shown doubled as max damage and negative damage as a
                    // doubled heal, e.g. -15 shows Max heal 30; zero shows neither.
                    if (inspectWpn.damage.val > 0)
                    {
                        GUI.Label(r, string.Format("Max damage: <color={0}>{1}</color>", "#d57801", inspectWpn.damage.val * 2f), "Paragraph");
                        r.y += 20;
                    }
                    else if (inspectWpn.damage.val < 0)
                    {
                        GUI.Label(r, string.Format("Max heal: <color={0}>{1}</color>", "#d57801", -inspectWpn.damage.val * 2f), "Paragraph");
                        r.y += 20;
                    }
                    // Ammo appears only when the weapon has a magazine type holding at least one
                    // bullet.
                    if (inspectWpn.magazineType != null && inspectWpn.magazineType.maxNumBullets > 0)
                    {
                        GUI.Label(r, string.Format("Ammo: <color={0}>{1}</color>", "#d57801", inspectWpn.magazineType.maxNumBullets), "Paragraph");
                        r.y += 20;
                    }
                }

                // Gadgets get a smaller panel with no rate row; their damage and heal are shown
                // without doubling, and the magazine size is labelled as an amount.
                if (inspectGadget != null)
                {
                    Rect r = new Rect(mousePos.x + 10, Screen.height - mousePos.y + 15, 200, 90);
                    r.x = Mathf.Min(Screen.width - r.width, r.x);
                    r.y = Mathf.Min(Screen.height - r.height, r.y);
                    GUI.Label(r, string.Empty, "tooltip");
                    r.x += 10; r.y += 5; r.height = 16; r.width -= 40;
                    GUI.Label(r, string.Format("Codename: <color={0}>{1}</color>", "#d57801", inspectGadget.name_en), "Paragraph");
                    r.y += 20;

                    if (inspectGadget.reloadTime.val > 0)
                    {
                        GUI.Label(r, string.Format("Reload speed: <color={0}>{1:0.0} s</color>", "#d57801", inspectGadget.reloadTime.val), "Paragraph");
                        r.y += 20;
                    }

                    if (inspectGadget.damage.val > 0)
                    {
                        GUI.Label(r, string.Format("Max damage: <color={0}>{1}</color>", "#d57801", inspectGadget.damage.val), "Paragraph");
                        r.y += 20;
                    }
                    else if (inspectGadget.damage.val < 0)
                    {
                        GUI.Label(r, string.Format("Max heal: <color={0}>{1}</color>", "#d57801", -inspectGadget.damage.val), "Paragraph");
                        r.y += 20;
                    }

                    if (inspectGadget.magazineType != null && inspectGadget.magazineType.maxNumBullets > 0)
                    {
                        GUI.Label(r, string.Format("Amount: <color={0}>{1}</color>", "#d57801", inspectGadget.magazineType.maxNumBullets), "Paragraph");
                        r.y += 20;
                    }
                }

                if (inspectMag != null)
                {
                    Debug.LogError("NOT IMPLEMENTED YET");
                }
            }
        }

        /// <summary>
        /// Limits the row to cls and raises a reset, so the next _drawClasses pass selects cls, if
        /// it is allowed in the current mode, and sets the skin back to 0.
        /// </summary>
        public void setUsableClass(PlayerClass cls)
        {
            restrictToClass = cls;
            needClassReset = true;
        }

        /// <summary>
        /// Removes cls from the row; unlike setUsableClass it raises no reset, so the current
        /// selection is left as it is.
        /// </summary>
        public void setHiddenClass(PlayerClass cls)
        {
            hiddenClass = cls;
        }
    }
}
