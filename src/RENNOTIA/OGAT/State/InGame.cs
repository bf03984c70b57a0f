/*
 * In-match client screen state: on entry it shows the game mode's in-game GUI and hides the menu
 * background panels, and on exit it reverses both. Each frame, Update reads the keyboard and mouse
 * for the options menu, the middle-button quick-chat wheel and class reselection, and compares two
 * clocks against the entry timestamps. OnGUI then draws either the HUD (countdown, ammo, weapon
 * cooldowns, health bar, spectator prompt, held-key scoreboard) or the game options panel,
 * depending on showInGameMenu. Gamma, brightness and volume are read from PlayerPrefs in OnEnable
 * and saved back whenever a slider changes. Update sends the quick-chat entry that OnGUI last
 * marked as selected.
 */
using UnityEngine;
using System.Collections.Generic;
using RENNOTIA;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT.State
{
	public class InGame : StateBase
	{
		/// <summary>
		/// Drawn at the end of every OnGUI pass, including while class selection hides the rest of
		/// the HUD.
		/// </summary>
		public Watermark _watermark;
		/// <summary>
		/// Stretched and tinted to draw the health bar fill.
		/// </summary>
		public Texture2D allWhiteTex;
		/// <summary>
		/// Toggled by Escape in Update; picks between the HUD branch and the options panel branch
		/// of _drawInGameHUD.
		/// </summary>
		public bool showInGameMenu;
		/// <summary>
		/// Mirrors whether the middle mouse button is held; only spectators leave it unchanged.
		/// </summary>
		public bool showQuickChat;
		private float brightness = 0f;
		private float volume = 0f;
		public ClassSelection classSelection;
		/// <summary>
		/// Reload prompt built in OnEnable with the bound reload key in a color tag; the _nocol
		/// twin has the tags stripped and is used for one of the two label passes.
		/// </summary>
		private string msg_col = string.Empty;
		private string msg_nocol = string.Empty;
		private string msg_outOfBullets_col = string.Empty;
		private string msg_outOfBullets_nocol = string.Empty;
		/// <summary>
		/// Wall-clock and realtimeSinceStartup values are captured together in OnEnterState so
		/// Update can compare how far each has advanced.
		/// </summary>
		public System.DateTime startTime;
		public float startTimeRT;

		[Header("UI")]
		public Transform panel_screenBG;
		public Transform panel_menuBG;
		public Transform panel_header;
		public MenuHeader menuHeader;

		private float gamma = 1f;
		/// <summary>
		/// Wheel entries in order; index i is placed at i * (360 / Count) degrees clockwise from
		/// the top of the wheel.
		/// </summary>
		public List<string> quickChatTexts = new List<string>();
		/// <summary>
		/// Set during OnGUI by _drawQuickChat and read in Update on middle-button release; -1 means
		/// the cursor is in no sector.
		/// </summary>
		private int quickChatMsgSelected = -1;

		/// <summary>
		/// Cached countdown strings; the -1 sentinels force the first repaint to format both
		/// values. The spectator message also reads these strings.
		/// </summary>
		private string lastMinStr = string.Empty;
		private string lastSecStr = string.Empty;
		private int lastMin = -1;
		private int lastSec = -1;

		/// <summary>
		/// White at 60% alpha, so the cooldown fill beneath each cooldown icon shows through it.
		/// </summary>
		private Color cooldownIconColor = new Color(1f, 1f, 1f, 0.6f);

		void OnEnable()
		{
			// Apply saved display settings as shader globals right away, so they hold before the
			// options menu is ever opened.
			gamma = PlayerPrefs.GetFloat("gamma", 1f);
			Shader.SetGlobalFloat("SG_GammaCorrection", gamma);
			brightness = PlayerPrefs.GetFloat("brightness", 0.05f);
			Shader.SetGlobalFloat("SG_Brightness", brightness);
			// Only the slider's starting value is loaded here; AudioManager's gain is set only
			// when the volume slider moves.
			volume = PlayerPrefs.GetFloat("volume", 15f);
			
			// The prompt shows whatever key is bound to reload when this component is enabled.
			string key_reload = PlayerInput.instance.GetKeyString(InputKey.RELOAD);
			msg_col = string.Format("Press <color=#d57801>[{0}]</color> to reload", key_reload);
			msg_nocol = Utils.getUncoloredString(msg_col);

			msg_outOfBullets_col = "Out of bullets";
			msg_outOfBullets_nocol = Utils.getUncoloredString(msg_outOfBullets_col);

			// Cleared first so enabling the component again does not append a second copy of the
			// eight entries.
			quickChatTexts.Clear();
			quickChatTexts.Add("Move!");
			quickChatTexts.Add("Follow me!");
			quickChatTexts.Add("Go right!");
			quickChatTexts.Add("Cover me!");
			quickChatTexts.Add("Stay back!");
			quickChatTexts.Add("Regroup!");
			quickChatTexts.Add("Go left!");
			quickChatTexts.Add("MEDIC!");
		}

		void OnDisable()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Besides the GUI toggles, records both start clocks used by the time comparison in
		/// Update.
		/// </summary>
		public override void OnEnterState(string prevStateName)
		{
			game.gameMode.gameObject.SetActive(true);
			startTime = System.DateTime.Now;
			startTimeRT = Time.realtimeSinceStartup;
			game.gameMode.OnEnableInGameGUI();

			panel_screenBG.gameObject.SetActive(false);
			panel_menuBG.gameObject.SetActive(false);
			panel_header.gameObject.SetActive(false);

			Analytics.NewEvent("NewPlayerStats", 1f, "6_MatchStart", true); 
		}

		public override void OnExitState(string nextStateName)
		{
			game.gameMode.OnDisableInGameGUI();

			panel_screenBG.gameObject.SetActive(true);
			panel_menuBG.gameObject.SetActive(true);
			panel_header.gameObject.SetActive(true);
		}

		void Update()
		{
			// A dedicated server draws no HUD and has no local player, so all input handling is
			// skipped.
			if (Config.dedicated_server_active)
				return;

			// a is whole wall-clock seconds since entry and b is realtime seconds since entry.
			// Truncating a lets them differ by up to one second normally; if realtime gets more
			// than 5 s ahead of the wall clock (say b = 70 while a = 64), NetworkGame is told to
			// quit.
			float a = (int)(System.DateTime.Now - startTime).TotalSeconds;
			float b = Time.realtimeSinceStartup - startTimeRT;
			float c = b - a;
			if (c > 5f)
				NetworkGame.instance._mustQuit = true;

			if (!NetPlayer.myNetPlayer.spectator)
			{
				// Checked before showQuickChat is refreshed, so releasing the button sends
				// whatever sector the previous OnGUI pass highlighted.
				if (Input.GetMouseButtonUp(2) && quickChatMsgSelected != -1)
					Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_QuickChat", quickChatTexts[quickChatMsgSelected], string.Empty, string.Empty);

				showQuickChat = Input.GetMouseButton(2);
			}

			if (Input.GetKeyDown(KeyCode.Escape))
				showInGameMenu = !showInGameMenu;

			// Class reselection opens only for a non-spectator with at most 1 HP.
			if (!NetPlayer.myNetPlayer.spectator && Input.GetKeyDown(KeyCode.C) && NetPlayer.myNetPlayer.hp <= 1f)
				classSelection.enabled = true;
		}

		private void OnGUI()
		{
			// noHUDMode suppresses everything, the watermark included.
			if (game.noHUDMode)
				return;
			
			if (Config.dedicated_server_active)
				return;

			GUI.skin = game.guiSkin;

			// While class selection is open, the HUD and the quick-chat wheel are hidden.
			if (!classSelection.enabled)
			{
				this._drawInGameHUD();

				if (this.showQuickChat)
					this._drawQuickChat();
			}

			this._watermark.drawGUI();
		}

		/// <summary>
		/// Draws one wheel entry 100 px from center at angle degrees clockwise from up;
		/// 0.0174532924 is pi/180, turning degrees into radians. The x offset uses sin and the y
		/// offset uses cos, subtracted because GUI y grows downward. Right-side labels begin at the
		/// offset point and grow rightward; left-side ones end at it. Angles 0 and 180 are centered
		/// horizontally.
		/// </summary>
		private void _drawQuickChatBtn(Vector2 center, float angle, string text, bool selected)
		{
			float num = Mathf.Sin(0.0174532924f * angle) * 100f;
			float num2 = Mathf.Cos(0.0174532924f * angle) * 100f;
			Rect rect = new Rect(0f, center.y - num2 - 20f, 400f, 40f);
			string styleName = string.Empty;
			if (angle == 0f)
			{
				styleName = "QuickChatBtnUp";
				rect.x = center.x - rect.width / 2f;
			}
			else if (angle < 180f)
			{
				styleName = "QuickChatBtnRight";
				rect.x = center.x + num;
			}
			else if (angle == 180f)
			{
				styleName = "QuickChatBtnUp";
				rect.x = center.x - rect.width / 2f;
			}
			else if (angle > 180f)
			{
				rect.x = center.x - rect.width + num;
				styleName = "QuickChatBtnLeft";
			}
			// A black copy is drawn 1 px down-right first, then the real label on top, giving a
			// drop shadow.
			rect.x += 1f;
			rect.y += 1f;
			GUI.Label(rect, string.Format("<color=#000000>{1}</color>", "#d57801", text), styleName);
			rect.x -= 1f;
			rect.y -= 1f;
			if (selected)
				GUI.Label(rect, string.Format("<color={0}>{1}</color>", "#d57801", text), styleName);
			else
				GUI.Label(rect, text, styleName);
		}

		/// <summary>
		/// Finds which sector the cursor points into and draws every entry, highlighting that one.
		/// Input.mousePosition has y measured from the bottom, so a cursor above center makes
		/// center - mouse point down and gives angle 0, which matches the top button. Cursors left
		/// of center are negated and wrapped, so angles run 0 to 360 clockwise.
		/// </summary>
		private void _drawQuickChat()
		{
			Vector2 center = new Vector2((float)(Screen.width / 2), (float)(Screen.height / 2));
			Vector2 vector2 = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			Vector2 to = -Vector2.up;
			float num = Vector2.Angle(to, (center - vector2).normalized);
			if (vector2.x < center.x)
				num *= -1f;
			if (num < 0f)
				num += 360f;
			// Distance from center; within 70 px no sector is selected, leaving a dead zone in the
			// middle.
			float magnitude = (center - vector2).magnitude;
			int count = this.quickChatTexts.Count;
			this.quickChatMsgSelected = -1;
			float num2 = 0f;
			for (int i = 0; i < count; i++)
			{
				// With 8 entries, 180/count is integer 22 and 360/count is 45, so entry i covers
				// the open interval 45*i - 22 to 45*i + 22 degrees. A cursor at 50 degrees falls
				// in entry 1 (23 to 67).
				float num3 = num2 - (float)(180 / count);
				float num4 = num2 + (float)(180 / count);
				// Entry 0 straddles zero; for cursor angles above 180 its window moves to 338 to
				// 382, so a cursor at 350 degrees still selects it.
				if (num3 < 0f && num4 > 0f && num > 180f)
				{
					num3 += 360f;
					num4 += 360f;
				}
				if (num > num3 && num < num4 && magnitude > 70f)
				{
					this._drawQuickChatBtn(center, num2, this.quickChatTexts[i], true);
					this.quickChatMsgSelected = i;
				}
				else
				{
					this._drawQuickChatBtn(center, num2, this.quickChatTexts[i], false);
				}
				num2 += (float)(360 / count);
			}
		}

		/// <summary>
		/// Applies and saves a gamma change at once, only when the value actually moved.
		/// </summary>
		private void drawGammaSlider()
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Gamma", "Paragraph", GUILayout.Width(75f));
			GUILayout.Space(10f);
			// The left end is 1.15 and the right end 0.85, so dragging right lowers gamma; the
			// label shows 1 - gamma, from -0.15 to +0.15, with 1.0 shown as 0.00.
			float num = GUILayout.HorizontalSlider(this.gamma, 1.15f, 0.85f, GUILayout.Width(150f));
			if (this.gamma != num)
			{
				this.gamma = num;
				Shader.SetGlobalFloat("SG_GammaCorrection", this.gamma);
				PlayerPrefs.SetFloat("gamma", this.gamma);
			}
			GUILayout.Label(string.Format("{0:0.00}", 1f - this.gamma), "Paragraph", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		private void drawOptionsToggles()
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space(32f);
			// The objective-arrow toggle appears only in the mode whose short name is GaT; its new
			// value is saved as 1 or 0.
			if (game.gameMode.config.modeNameShort == "GaT")
			{
				if (UI.LayoutToggle(ref game.showThiefObjectiveArrow, "Show thief objective arrow"))
					PlayerPrefs.SetInt("opt_showThiefArrow", game.showThiefObjectiveArrow ? 1 : 0);
			}
			GUILayout.EndHorizontal();
		}

		private void drawBrightnessSlider()
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Brightness", "Paragraph", GUILayout.Width(75f));
			GUILayout.Space(10f);
			// Range 0 to 0.1; the label adds 1, so the range appears as 1.00 to 1.10.
			float num = GUILayout.HorizontalSlider(this.brightness, 0f, 0.1f, GUILayout.Width(150f));
			if (this.brightness != num)
			{
				this.brightness = num;
				Shader.SetGlobalFloat("SG_Brightness", this.brightness);
				PlayerPrefs.SetFloat("brightness", this.brightness);
			}
			GUILayout.Label(string.Format("{0:0.00}", this.brightness + 1f), "Paragraph", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		private void _drawVolumeSlider()
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Audio volume", "Paragraph", GUILayout.Width(75f));
			GUILayout.Space(10f);
			// Gain runs 0 to 20 and is shown as a 0 to 1 fraction; the default 15 reads as 0.75.
			float num = GUILayout.HorizontalSlider(this.volume, 0f, 20f, GUILayout.Width(150f));
			if (this.volume != num)
			{
				this.volume = num;
				PlayerPrefs.SetFloat("volume", this.volume);
				AudioManager.instance.audioSettings.globalGain = this.volume;
			}
			GUILayout.Label(string.Format("{0:0.00}", this.volume / 20f), "Paragraph", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Two exclusive branches: with the menu closed it draws HUD widgets over the match; with
		/// it open it draws only the centered options panel.
		/// </summary>
		private void _drawInGameHUD()
		{
			if (!this.showInGameMenu)
			{
				if (game.gameMode.config.hasTimeLimit)
				{
					// Also refreshes lastMinStr and lastSecStr, which the spectator message below
					// reads.
					this._drawCountdown();
				}
				if (NetPlayer.myNetPlayer.spectator && !game.noHUDMode)
				{
					string s;
					if (game.gameMode.config.hasTimeLimit)
						s = string.Format("Spectator mode - {0}{1} left\n\nPress [ESC] for game options", this.lastMinStr, this.lastSecStr);
					else
						s = "Spectator mode\n\nPress [ESC] for game options";

					// Widths are centered on the full screen here, while most other HUD elements
					// use Camera.main.rect.width so they stay inside the main camera's viewport;
					// for example, 1920 px with a viewport width of 0.75 gives 1440 px.
					Rect rect = new Rect(0f, 0f, 500f, 50f);
					rect.x = ((float)Screen.width - rect.width) / 2f;
					rect.y = 50f;
					rect.y = (float)(Screen.height - 200);
					// Black copy 2 px down-right, then white copy in place: the shadow pattern
					// used throughout the HUD.
					GUI.color = Color.black;
					rect.x += 2f;
					rect.y += 2f;
					GUI.Label(rect, s, "InGame msg");
					GUI.color = Color.white;
					rect.x -= 2f;
					rect.y -= 2f;
					GUI.Label(rect, s, "InGame msg");

					// Join is offered when the match allows spectator auto-join, the mode supports
					// it, and the player either has no respawns used or has not used exactly the
					// maximum.
					if (game.match.opt_spectateAutoJoin && game.gameMode.config.hasAutoJoin && (NetPlayer.myNetPlayer.nRespawns.val != game.match.maxRespawns.val || NetPlayer.myNetPlayer.nRespawns.val == 0))
					{
						rect.y -= 100f;
						rect.width = 300f;
						rect.x = ((float)Screen.width - rect.width) / 2f;
						if (GUI.Button(rect, "Join match"))
						{
							NetPlayer.myNetPlayer.setClassIndex(NetPlayer.myNetPlayer.getClassIndex(), -1);
							Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_joinMatch", string.Empty, string.Empty, string.Empty);
							// the class is chosen next; its OK asks for the spawn
							classSelection.spawnAtClose = true;
							classSelection.enabled = true;
						}
					}
				}
				NetPlayer netPlayer = NetPlayer.myNetPlayer;
				// Ammo, weapon name and cooldowns need a live, armed, non-spectator player.
				if (!netPlayer.spectator && netPlayer.hp > 0f && netPlayer.weapon != null)
				{
					int bulletsLeft = netPlayer.weapon.bulletsLeft.val;
					int magazinesLeftForCurrentWeapon = netPlayer.magazinesLeftForCurrentWeapon;
					// This setting is checked against weapon types, and an error is logged for
					// each type listed here.
					if (netPlayer.weapon.settings.showOutOfBulletsMsg)
					{
						if (netPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.KNIFE || netPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.ZOMBIE || netPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.BUILDTOOLS || netPlayer.weapon.settings.weaponType == PlayerWeapon.WeaponType.SHIELD)
						{
							Debug.LogError("showOutOfBulletsMsg must be off! " + netPlayer.weapon.settings.name);
						}
						// Both counts empty shows the out-of-bullets notice; an empty magazine
						// with spares left shows the reload prompt instead.
						if (magazinesLeftForCurrentWeapon <= 0 && bulletsLeft <= 0)
						{
							Rect rect2 = new Rect(0f, 0f, 300f, 50f);
							rect2.x = ((float)Screen.width * Camera.main.rect.width - rect2.width) / 2f;
							rect2.y = (float)(Screen.height - 150);
							GUI.color = Color.black;
							rect2.x += 2f;
							rect2.y += 2f;
							GUI.Label(rect2, this.msg_outOfBullets_col, "InGame msg");
							GUI.color = Color.white;
							rect2.x -= 2f;
							rect2.y -= 2f;
							GUI.Label(rect2, this.msg_outOfBullets_nocol, "InGame msg");
						}
						else if (bulletsLeft <= 0)
						{
							Rect rect3 = new Rect(0f, 0f, 300f, 50f);
							rect3.x = ((float)Screen.width * Camera.main.rect.width - rect3.width) / 2f;
							rect3.y = (float)(Screen.height - 150);
							GUI.color = Color.black;
							rect3.x += 2f;
							rect3.y += 2f;
							GUI.Label(rect3, this.msg_nocol, "InGame msg");
							GUI.color = Color.white;
							rect3.x -= 2f;
							rect3.y -= 2f;
							GUI.Label(rect3, this.msg_col, "InGame msg");
						}
					}
					Rect rect4 = new Rect(0f, 0f, 100f, 26f);
					rect4.x = (float)Screen.width * Camera.main.rect.width - rect4.width - 5f;
					rect4.y = (float)Screen.height - rect4.height - 40f;
					GUI.color = new Color(1f, 1f, 1f, 0.75f);
					GUI.Label(rect4, string.Empty, "Time left bg");
					GUI.color = Color.white;
					int num2 = NetPlayer.myNetPlayer.weapon.bulletsLeft.val;
					string text = num2.ToString();
					string text2 = magazinesLeftForCurrentWeapon.ToString();
					// A negative bullet count hides both the magazine and the spare-magazine
					// numbers.
					if (num2 < 0)
					{
						text = string.Empty;
						text2 = string.Empty;
					}
					rect4.x += 2f;
					rect4.y += 2f;
					GUI.color = Color.black;
					GUI.Label(rect4, text, "Shots left");
					GUI.Label(rect4, text2, "Shots total left");
					rect4.x -= 2f;
					rect4.y -= 2f;
					GUI.color = Color.white;
					GUI.Label(rect4, text, "Shots left");
					GUI.Label(rect4, text2, "Shots total left");
					Rect rect5 = new Rect(0f, 0f, 100f, 26f);
					rect5.x = (float)Screen.width * Camera.main.rect.width - rect5.width;
					rect5.y = (float)(Screen.height - 95);
					rect5.x += 2f;
					rect5.y += 2f;
					GUI.color = Color.black;
					GUI.Label(rect5, netPlayer.weapon.settings.name_en, "Weapon name");
					rect5.x -= 2f;
					rect5.y -= 2f;
					GUI.color = Color.white;
					GUI.Label(rect5, netPlayer.weapon.settings.name_en, "Weapon name");
					this._drawCooldowns();
				}
				if (!NetPlayer.myNetPlayer.spectator)
				{
					Rect rect6 = new Rect(0f, 0f, 200f, 26f);
					rect6.x = (float)Screen.width * Camera.main.rect.width - rect6.width - 5f;
					rect6.y = (float)Screen.height - rect6.height - 5f;
					// Inner rect inset 1 px from the 200 x 26 background; position keeps this
					// inset for the "+" icon and HP text.
					Rect rect7 = new Rect(rect6.x + 1f, rect6.y + 1f, rect6.width - 2f, 24f);
					Rect position = rect7;
					GUI.color = new Color(1f, 1f, 1f, 0.75f);
					GUI.Label(rect6, string.Empty, "HP bg");
					GUI.color = Color.white;
					GUI.color = new Color(0.3f, 0.3f, 0.3f, 0.9f);
					rect7.x += 1f;
					rect7.y += 1f;
					rect7.height -= 2f;
					// The fill shrinks by another 2 px and scales with hp/maxHP; 50 of 100 HP
					// gives (198 - 2) * 0.5 = 98 px.
					rect7.width = (rect7.width - 2f) * (NetPlayer.myNetPlayer.hp / NetPlayer.myNetPlayer.maxHP);
					GUI.DrawTexture(rect7, this.allWhiteTex, ScaleMode.StretchToFill);
					GUI.color = Color.white;
					GUI.color = Color.black;
					position.x += 2f;
					position.y += 2f;
					GUI.Label(position, "+", "HP plus");
					GUI.color = Color.white;
					position.x -= 2f;
					position.y -= 2f;
					GUI.Label(position, "+", "HP plus");
					string text3 = Mathf.RoundToInt(NetPlayer.myNetPlayer.hp).ToString();
					GUI.color = Color.black;
					position.x += 2f;
					position.y += 2f;
					GUI.Label(position, text3, "HP txt");
					GUI.color = Color.white;
					position.x -= 2f;
					position.y -= 2f;
					GUI.Label(position, text3, "HP txt");
				}
				// Scoreboard shows only while its bound key is held.
				if (PlayerInput.instance.GetKey(InputKey.SCOREBOARD))
				{
					this._drawMatchStats();
				}
			}
			else
			{
				Rect rect8 = new Rect(0f, 0f, 350f, 330f);
				rect8.x = ((float)Screen.width * Camera.main.rect.width - rect8.width) / 2f;
				rect8.y = ((float)Screen.height - rect8.height) / 2f;
				GUILayout.BeginArea(rect8);
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical("Panel", new GUILayoutOption[]
				{
					GUILayout.ExpandHeight(true)
				});
				GUILayout.Label("Game options", "Panel header dark", new GUILayoutOption[0]);
				GUILayout.BeginVertical("Panel body", new GUILayoutOption[0]);
				GUILayout.Space(10f);
				this.drawGammaSlider();
				GUILayout.Space(5f);
				this.drawBrightnessSlider();
				GUILayout.Space(10f);
				this._drawVolumeSlider();
				GUILayout.Space(10f);
				this.drawOptionsToggles();
				GUILayout.BeginHorizontal(new GUILayoutOption[0]);
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical(new GUILayoutOption[0]);
				// The host can only close the server; clients disconnect and switch back to the
				// standard cursor. Both close the menu.
				if (Network.isServer)
				{
					GUILayout.Space(20f);
					if (UI.LayoutButton("Close server", "button", new GUILayoutOption[]
					{
						GUILayout.Width(220f)
					}))
					{
						game.quitServer();
						this.showInGameMenu = false;
					}
				}
				else
				{
					GUILayout.Space(10f);
					if (UI.LayoutButton("Disconnect from server", "button", new GUILayoutOption[]
					{
						GUILayout.Width(220f)
					}))
					{
						game.leaveServer();
						NetworkGame.instance.useCustomCursor(false);
						this.showInGameMenu = false;
					}
				}
				// Flips the header's fullscreen button and then calls its click handler, so this
				// path and the header button handle fullscreen the same way.
				if (UI.LayoutButton("Toggle fullscreen", "button", new GUILayoutOption[0]))
				{
					if (this.menuHeader.btn_fullscreen.toggled)
						this.menuHeader.btn_fullscreen.DeactivateToggle();
					else
						this.menuHeader.btn_fullscreen.ActivateToggle();

					this.menuHeader.OnFullscreenBtnClicked(this.menuHeader.btn_fullscreen);
				}
				GUILayout.EndVertical();
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginHorizontal(new GUILayoutOption[0]);
				GUILayout.FlexibleSpace();
				if (UI.LayoutButton("Back to game", "button", new GUILayoutOption[]
				{
					GUILayout.Width(220f)
				}))
				{
					this.showInGameMenu = false;
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.Space(10f);
				GUILayout.EndVertical();
				GUILayout.EndVertical();
				GUILayout.EndArea();
			}
		}

		/// <summary>
		/// Runs only during Repaint events, so the cached strings change at most once per frame.
		/// Minutes and seconds are formatted only when they change; a countdown of 125.7 gives 2
		/// and 5, shown as "02:" and "05".
		/// </summary>
		private void _drawCountdown()
		{
			if (Event.current.type != EventType.Repaint)
				return;

			int minBase = (int)(game.countdown.val / 60f);
			int secBase = (int)(game.countdown.val % 60f);
			Rect position = new Rect((float)Screen.width * Camera.main.rect.width - 80f, 5f, 75f, 26f);
			GUI.color = new Color(1f, 1f, 1f, 0.75f);
			GUI.Label(position, string.Empty, "Time left bg");
			GUI.color = Color.white;
			if (minBase != this.lastMin)
			{
				this.lastMinStr = string.Format("{0:00}:", minBase);
				this.lastMin = minBase;
			}
			if (secBase != this.lastSec)
			{
				this.lastSecStr = string.Format("{0:00}", secBase);
				this.lastSec = secBase;
			}
			position.x += 2f;
			position.y += 2f;
			GUI.color = Color.black;
			GUI.Label(position, this.lastMinStr, "Time left min");
			GUI.Label(position, this.lastSecStr, "Time left secs");
			position.x -= 2f;
			position.y -= 2f;
			GUI.color = Color.white;
			GUI.Label(position, this.lastMinStr, "Time left min");
			GUI.Label(position, this.lastSecStr, "Time left secs");
		}

		/// <summary>
		/// Team 0 is drawn as blue with blue's win count and label; any other value is drawn as
		/// red. Each match player on the team gets one row: a placeholder "Disconnected" row when
		/// no NetPlayer has that uid, a short "Spectator" row, or the full row.
		/// </summary>
		private void _drawTeam(int team)
		{
			GUILayoutOption guilayoutOption = GUILayout.Width(35f);
			Color32 color = (team == 0) ? new Color32(49, 105, 156, byte.MaxValue) : new Color32(181, 51, 51, byte.MaxValue);
			GUILayout.BeginVertical(new GUILayoutOption[0]);
			if (team == 0)
			{
				GUILayout.Label(game.match.nWin_blue.val.ToString(), "InGame blue score", new GUILayoutOption[0]);
				GUI.Label(GUILayoutUtility.GetLastRect(), game.gameMode.config.blueTeamLabel, "Blue team label");
			}
			else
			{
				GUILayout.Label(game.match.nWin_red.val.ToString(), "InGame red score", new GUILayoutOption[0]);
				GUI.Label(GUILayoutUtility.GetLastRect(), game.gameMode.config.redTeamLabel, "Red team label");
			}
			GUILayout.BeginVertical((team == 0) ? "InGame blue panel" : "InGame red panel", new GUILayoutOption[0]);
			GUI.color = new Color32(152, 150, 138, 230);
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space(28f);
			GUILayout.Label("Name", "Lobby player name", new GUILayoutOption[]
			{
				GUILayout.Width(96f)
			});
			GUILayout.Label("Class", "Lobby centered label", new GUILayoutOption[]
			{
				GUILayout.Width(80f)
			});
			GUILayout.Label("Score", "Lobby centered label", new GUILayoutOption[]
			{
				GUILayout.Width(50f)
			});
			GUILayout.Label("K/D", "Lobby centered label", new GUILayoutOption[]
			{
				GUILayout.Width(47f)
			});
			GUILayout.Space(3f);
			GUILayout.Label("Lvl", "Lobby centered label", new GUILayoutOption[]
			{
				guilayoutOption
			});
			GUILayout.Label("Ping", "Lobby centered label", new GUILayoutOption[]
			{
				guilayoutOption
			});
			GUILayout.EndHorizontal();
			foreach (MatchPlayer matchPlayer in game.match.players)
			{
				if (matchPlayer.team != team)
					continue;

				GUILayout.BeginHorizontal(new GUILayoutOption[0]);
				NetPlayer netPlayer = NetPlayer.findNetPlayerByUID(matchPlayer.uid);
				if (netPlayer != null)
				{
					if (netPlayer.spectator)
					{
						GUILayout.Label(string.Empty, "Lobby player name", new GUILayoutOption[]
						{
							GUILayout.Width(10f)
						});
						GUI.color = color;
						GUILayout.Label(matchPlayer.username, "Lobby player name", new GUILayoutOption[]
						{
							GUILayout.Width(100f)
						});
						GUILayout.Label("Spectator", "Lobby centered label", new GUILayoutOption[0]);
					}
					else
					{
						bool flag = netPlayer.hp > 0f;
						// Dead players' rows are drawn with GUI.enabled off and marked "D";
						// GUI.enabled is restored at the row's end.
						GUI.enabled = flag;

						string text;
						// The local player's row gets a "---" marker and orange text; others use
						// the team color.
						if (netPlayer.GetComponent<NetworkView>().isMine)
						{
							GUI.color = new Color(0f, 0f, 0f, 0.3f);
							GUILayout.Label(string.Empty, "Lobby player name", new GUILayoutOption[]
							{
								GUILayout.Width(0f)
							});
							Rect lastRect = GUILayoutUtility.GetLastRect();
							GUI.Label(lastRect, "---", "InGame my player");
							GUI.color = new Color32(198, 112, 1, byte.MaxValue);
						}
						else
						{
							GUILayout.Label(string.Empty, "Lobby player name", new GUILayoutOption[]
							{
								GUILayout.Width(0f)
							});
							GUI.color = color;
						}
						GUILayout.Label((!flag) ? "D" : string.Empty, "Lobby player name", new GUILayoutOption[]
						{
							GUILayout.Width(10f)
						});
						// Any non-empty account type shows a badge: "dev" gets the developer
						// texture and every other value the premium one. Otherwise a 17 px space
						// keeps the columns aligned.
						if (netPlayer.profile.accountType != string.Empty)
						{
							Color color2 = GUI.color;
							GUI.color = Color.white;
							if (netPlayer.profile.accountType == "dev")
							{
								GUILayout.Label(game.state_lobby.tex_developer, "Lobby player badge", new GUILayoutOption[0]);
							}
							else
							{
								GUILayout.Label(game.state_lobby.tex_premium, "Lobby player badge", new GUILayoutOption[0]);
							}
							GUI.color = color2;
						}
						else
						{
							GUILayout.Space(17f);
						}
						// A blank name falls back to the uid; names are cut to 18 characters. The
						// tooltip carries "user:" followed by the uid.
						string text2 = netPlayer.profile.username.Trim();
						if (text2 == string.Empty)
						{
							text2 = netPlayer.profile.uid.ToString();
						}
						if (text2.Length > 18)
						{
							text2 = text2.Substring(0, 18);
						}
						GUIContent content = new GUIContent(text2, "user:" + netPlayer.profile.uid);
						GUILayout.Label(content, "Lobby player name", new GUILayoutOption[]
						{
							GUILayout.Width(95f)
						});
						GUILayout.Label(string.Format("{0}", netPlayer.playerClass.className), "Lobby centered label", new GUILayoutOption[]
						{
							GUILayout.Width(80f)
						});
						GUILayout.Label(((int)netPlayer.score).ToString(), "Lobby centered label", new GUILayoutOption[]
						{
							GUILayout.Width(50f)
						});
						GUILayout.Label(string.Format("{0}/{1}", netPlayer.kills, netPlayer.deaths), "Lobby centered label", new GUILayoutOption[]
						{
							GUILayout.Width(50f)
						});
						// Guest sessions show "-" instead of a level badge; otherwise the badge is
						// indexed by level - 1, so levels are taken as starting at 1.
						if (netPlayer.profile.public_session_token == "guest")
						{
							GUILayout.Label("-", "Lobby centered label", new GUILayoutOption[]
							{
								guilayoutOption
							});
						}
						else
						{
							Color color3 = GUI.color;
							GUI.color = Color.white;
							GUILayout.Label(game.levelBadges_small[netPlayer.profile.level - 1], "Lobby centered label", new GUILayoutOption[]
							{
								guilayoutOption
							});
							GUI.color = color3;
						}
						// Non-positive pings show as 0; pings above 350 are wrapped in a red color
						// tag.
						text = ((netPlayer.ping <= 0) ? "0" : netPlayer.ping.ToString());
						if (netPlayer.ping > 350)
						{
							text = "<color=#ff0000>" + text + "</color>";
						}
						GUILayout.Label(text, "Lobby centered label", new GUILayoutOption[]
						{
							guilayoutOption
						});
						GUI.enabled = true;
					}
				}
				else
				{
					GUILayout.Label(string.Empty, "Lobby player name", new GUILayoutOption[]
					{
						GUILayout.Width(10f)
					});
					GUILayout.Space(8f);
					GUI.color = color;
					GUILayout.Label(matchPlayer.username, "Lobby player name", new GUILayoutOption[]
					{
						GUILayout.Width(100f)
					});
					GUILayout.Label("Disconnected", "Lobby centered label", new GUILayoutOption[0]);
				}
				GUILayout.EndHorizontal();
			}
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}

		/// <summary>
		/// Flexible spaces on every side center two team tables side by side inside the main
		/// camera's viewport width, above a bar giving mode, map and friendly-fire state.
		/// </summary>
		private void _drawMatchStats()
		{
			GUI.color = new Color(1f, 1f, 1f, 0.95f);
			GUILayout.BeginVertical(new GUILayoutOption[]
			{
				GUILayout.Height((float)Screen.height)
			});
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Width((float)Screen.width * Camera.main.rect.width)
			});
			GUILayout.FlexibleSpace();
			GUI.color = new Color(1f, 1f, 1f, 0.95f);
			this._drawTeam(0);
			GUI.color = new Color(1f, 1f, 1f, 0.95f);
			this._drawTeam(1);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUI.color = new Color(1f, 1f, 1f, 0.95f);
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal("InGame match options", new GUILayoutOption[0]);
			GUI.color = new Color32(152, 150, 138, 230);
			GUILayout.Label("Mode:", "Lobby player name", new GUILayoutOption[0]);
			GUILayout.Space(5f);
			GUILayout.Label(game.gameModes[game.match.selectedGameModeIndex].config.modeName, "Lobby player name", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.Label("Map:", "Lobby player name", new GUILayoutOption[0]);
			GUILayout.Space(5f);
			GUILayout.Label(game.currentMap.name_en, "Lobby player name", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.Label("Friendly Fire:", "Lobby player name", new GUILayoutOption[0]);
			GUILayout.Space(5f);
			GUILayout.Label(game.match.opt_friendlyFire ? "ON" : "OFF", "Lobby player name", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUI.color = Color.white;
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUI.color = Color.white;
		}

		/// <summary>
		/// Stacks one icon per cooldown-enabled item upward from 140 px above the bottom, visiting
		/// gadget slots 2, 1, 0 and then secondary and primary, so the first one found sits lowest.
		/// Each icon takes 32 px plus an 8 px gap.
		/// </summary>
		private void _drawCooldowns()
		{
			NetPlayer netPlayer = NetPlayer.myNetPlayer;
			Rect position = new Rect(0f, 0f, 32f, 32f);
			position.x = (float)Screen.width * Camera.main.rect.width - position.width - 5f;
			position.y = (float)(Screen.height - 140);
			Rect position2 = position;
			position2.width = 32f;
			for (int i = 4; i >= 0; i--)
			{
				Weapon weapon = null;
				switch (i)
				{
				case 0:
					weapon = netPlayer.equip.weapon_primary;
					break;
				case 1:
					weapon = netPlayer.equip.weapon_secondary;
					break;
				case 2:
					weapon = netPlayer.equip.gadget_wpn[0];
					break;
				case 3:
					weapon = netPlayer.equip.gadget_wpn[1];
					break;
				case 4:
					weapon = netPlayer.equip.gadget_wpn[2];
					break;
				}
				if (weapon != null && weapon.settings != null && weapon.settings.hasCooldownIcon)
				{
					position2.y += 32f;
					// Fraction of the shot interval elapsed since the last shot; 0.5 s after a
					// shot with a 2 s interval gives 0.25, an 8 px bar. Clamp01 caps it at a full
					// 32 px.
					float num = (Time.realtimeSinceStartup - weapon.lastShotTime.val) / weapon.settings.minTimeBetweenShots.val;
					// The rect starts at the icon's bottom edge with a negative height, so the
					// fill is measured upward from there.
					position2.height = 32f * -Mathf.Clamp01(num);
					GUI.color = new Color32(213, 120, 1, byte.MaxValue);
					GUI.DrawTexture(position2, game.tex_white, ScaleMode.StretchToFill, true);
					GUI.color = Color.white;
					position2.y -= 32f;
					position.y = position2.y;
					// The fill is drawn even when there is no cooldown icon; the icon itself is
					// skipped.
					if (weapon.settings.icon_cooldown)
					{
						GUI.color = this.cooldownIconColor;
						GUI.DrawTexture(position, weapon.settings.icon_cooldown, ScaleMode.StretchToFill, true);
						GUI.color = Color.white;
					}
					position2.y -= 40f;
				}
			}
		}
	}
}
