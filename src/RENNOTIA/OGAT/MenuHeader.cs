/*
 * Keeps the menu header in step with the game state. It shows the username and an account badge,
 * marks the toggle for the current screen, and switches screens on clicks. It also toggles
 * fullscreen, restoring the window size noted at start.
 */
using UnityEngine;
using UnityEngine.UI;
using RENNOTIA.UI;
using RENNOTIA.OGAT;

namespace RENNOTIA.OGAT
{
	public class MenuHeader : MonoBehaviour
	{
		public ToggleButton btn_fullscreen;

		public ToggleButton btn_home;
		public ToggleButton btn_serverList;
		public Transform btn_lobby;
		public ToggleButton btn_profile;
		public ToggleButton btn_clan;
		public ToggleButton btn_friends;
		public ToggleButton btn_messages;
		public ToggleButton btn_settings;
		public ToggleButton btn_stats;

		public Game game;

		public ToggleButton btn_quit;

		[Header("Profile info")]
		public Text txt_username;
		public Image img_badge;
		public Sprite tex_premium;
		public Sprite tex_developer;

		/// <summary>
		/// Window size recorded at Start when not fullscreen; it stays zero if the game started
		/// fullscreen.
		/// </summary>
		public Vector2 oldScreenRes;

		void Start()
		{
			if (!Screen.fullScreen)
			{
				oldScreenRes.x = Screen.width;
				oldScreenRes.y = Screen.height;
			}
		}

		void OnEnable()
		{
			// The quit button is hidden each time the header is enabled.
			btn_quit.gameObject.SetActive(false);
			UpdateProfileInfo();
		}

		public void UpdateProfileInfo()
		{
			var myProfile = NetworkGame.instance._userProfile;

			txt_username.text = myProfile.username;
			// Any non-empty account type shows a badge: the developer sprite for dev, and the
			// premium sprite otherwise.
			img_badge.gameObject.SetActive(myProfile.accountType != string.Empty);

			if (myProfile.accountType == "dev")
			{
				img_badge.sprite = tex_developer;
			}
			else if (myProfile.accountType != string.Empty)
			{ 
				img_badge.sprite = tex_premium;
			}
		}

		public void UpdateButtonState()
		{
			btn_stats.gameObject.SetActive(NetworkGame.instance._userProfile.accountType == "dev");
			
			var state = game.currentState;

			// The lobby entry appears only in the lobby or while a map loads.
			btn_lobby.gameObject.SetActive(state == game.state_lobby || state == game.state_loadMap);

			SetBtnPressed(btn_home, state == game.state_news);
			// The server list stays pressed for both the server list and master server selection.
			SetBtnPressed(btn_serverList, state == game.state_serverList || state == game.state_masterServerSelection);
			SetBtnPressed(btn_profile, state == game.state_profile);
			// Clan, friends and messages match no state, so they are always released.
			SetBtnPressed(btn_clan, false);
			SetBtnPressed(btn_friends, false);
			SetBtnPressed(btn_messages, false);
			SetBtnPressed(btn_settings, state == game.state_settings);
			SetBtnPressed(btn_stats, state == game.state_stats);
			SetBtnPressed(btn_fullscreen, Screen.fullScreen);
		}

		private void SetBtnPressed(ToggleButton btn, bool pressed)
		{
			// Clears the UI selection before each toggle change; an object named EventSystem must
			// exist or this throws.
			var eventSys = GameObject.Find("EventSystem");
			eventSys.GetComponent<UnityEngine.EventSystems.EventSystem>().SetSelectedGameObject(null);

			if (pressed)
			{
				btn.ActivateToggle();
			}
			else
			{
				btn.DeactivateToggle();
			}
		}

		public void OnHeaderBtnClicked(ToggleButton btn)
		{
			if (btn == btn_home)
			{
				game.useState("news");
			}
			else if (btn == btn_serverList)
			{
				game.useState("serverList");
			}
			else if (btn == btn_profile)
			{
				game.useState("profile");
			}
			else if (btn == btn_settings)
			{
				game.useState("settings");
			}
			else if (btn == btn_stats)
			{
				game.useState("stats");
			}
			else
			{
				Debug.LogError("Unhandled btn: " + btn);
			}

			// Re-syncs every toggle after the switch, including after an unhandled button.
			UpdateButtonState();
		}

		public void OnQuitBtnClicked()
		{
			// Only sets a flag on NetworkGame rather than quitting here.
			NetworkGame.instance._mustQuit = true;
		}

		public void OnFullscreenBtnClicked(ToggleButton btn)
		{
			if (btn.toggled)
			{
				// Fullscreen uses the display's current resolution.
				Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, fullscreen: true);
			}
			else
			{
				// A zero width means no windowed size was recorded at Start. The fallback is
				// 1280×720 on displays at least that large, otherwise 960×640.
				if (oldScreenRes.x != 0)
				{
					// Imposto la risoluzione che avevo precedentemente
					Screen.SetResolution((int)oldScreenRes.x, (int)oldScreenRes.y, fullscreen: false);
				}
				else
				{
					// se per qualche motivo non ho una risoluzione valorizzata, setto io una risoluzione rispetto a quella nativa dello schermo.
					if (Screen.currentResolution.width >= 1280 && Screen.currentResolution.height >= 720)
						Screen.SetResolution(1280, 720, fullscreen: false);
					else
						Screen.SetResolution(960, 640, fullscreen: false);
				}
			}
		}
	}
}
