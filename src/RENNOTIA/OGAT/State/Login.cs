/*
 * Drives the login screen state. On enable it restores a remembered password, and on Kongregate it
 * skips straight to "news". While the zendevex user is not logged in, OnGUI draws the SDK's own
 * login UI. Once logged in, OnGUI starts _doLogin_zendevex a single time and shows either a
 * downloading panel or a choose-username panel. Each login coroutine posts a form to the web app
 * and branches on the plain-text reply: "err" sets loginError, a not-registered code opens the
 * username panel, and other replies are loaded as profile XML before moving to the next state.
 * Register coroutines post the chosen name and then re-run the matching login, while
 * _checkUsernameUnicity debounces server checks of each edited name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using RENNOTIA.OGAT.State;
using RENNOTIA.OGAT.Platforms;
using RENNOTIA.Util;
using UnityEngine;
using ZENDEVEX;

namespace RENNOTIA.OGAT.State {
	public class Login : StateBase {
		[Header("UI")]
		public Transform page_bg;

		public NetworkGame _netGame;
		public Watermark _watermark;
		/// <summary>
		/// Shared profile: the text fields edit its username, every login and register form sends
		/// it, and successful logins load the server's XML reply into it.
		/// </summary>
		public UserProfile _userProfile;

		/// <summary>
		/// Set only by _doLogin_standalone for its whole run; while true, the standalone menu shows
		/// a disabled "Login in progress" button instead of "Login".
		/// </summary>
		public bool loginInProgress = false;
		public bool login_remember = false;
		private bool _registerInProgress = false;
		private bool _downloadingProfile = false;
		/// <summary>
		/// Empty means no error. Each panel draws a non-empty value in red, or reserves 30px of
		/// space instead so the layout keeps its height.
		/// </summary>
		public string loginError = string.Empty;
		/// <summary>
		/// Filled from the "up" pref in OnEnable and cleared after a successful standalone login.
		/// </summary>
		public string login_pwd = string.Empty;
		/// <summary>
		/// True while _checkUsernameUnicity is running; the Register button stays disabled until
		/// the check finishes.
		/// </summary>
		private bool checkingUnique = false;
		/// <summary>
		/// Results of the last server name check. "Unique" starts true so Register is not blocked
		/// before any check has run.
		/// </summary>
		private bool _remote_username_unique = true;
		private bool _remote_username_invalid = false;

		// Steam
		public Steamworks steamworks;
		private bool _showRegister_steam = false;		// Toggle "choose username" panel for steam

		// Facebook
		public OGATFacebook facebook;
		private bool _showRegister_fb = false;			// Toggle "choose username" panel for fb

		// ID.net
		public ZendeVexIntegration zendeVex;
		/// <summary>
		/// Set once the zendevex login coroutine has been started, which stops OnGUI from starting
		/// it again every frame; this class never clears it.
		/// </summary>
		public bool _loginActive_zendevex = false;				// Toggle "Downloading your user profile"...
		/// <summary>
		/// Set when the zendevex login reply is "e0". It makes OnGUI show the choose-username panel
		/// and makes Register call _doRegister_zendevex.
		/// </summary>
		public bool _showRegister_zendevex = false;



		public Login()
		: base("Login") {
		}


		void OnEnable() {
			// Any non-empty "up" pref restores the password and ticks "Remember password", so the
			// checkbox matches the saved state.
			if(PlayerPrefs.GetString("up", string.Empty) != string.Empty) {
				login_pwd = PlayerPrefs.GetString("up", string.Empty);
				login_remember = true;
			}


			if(KongregateAPI.instance != null && KongregateAPI.instance.isKongregate) {
				Debug.Log("Kong detected: directly going to news");
				Game.instance.useState("news");		// We're on kong: skip this page to establish Kong connection and go to news
			} 
		}

		void OnDisable () {
			// Stops the pending web requests and delayed username checks started by this
			// behaviour, so they cannot change fields after the state is disabled.
			StopAllCoroutines();
		}


		public override void OnEnterState (string prevStateName) {
			Debug.Log ("[Login.OnEnterState]");
			// The page background is hidden while this state is shown and turned back on in
			// OnExitState.
			page_bg.gameObject.SetActive (false);

		}


		/// <summary>
		/// On leaving, sends account type, then platform, then level to Analytics, reading the
		/// profile through NetworkGame.instance rather than the _userProfile field.
		/// </summary>
		public override void OnExitState (string nextStateName) {
			Debug.Log ("[Login.OnExitState]");

			page_bg.gameObject.SetActive (true);

			// Analytics
			UserProfile userProfile = NetworkGame.instance._userProfile;
			Analytics.NewEvent("AccType", 0f, userProfile.accountTypePretty);

			SendPlatformStats();

			Analytics.NewEvent("Level", userProfile.level, userProfile.level.ToString());
		}


		/// <summary>
		/// Builds an "os-kind-store" tag. Example: a Windows desktop build with a non-empty
		/// facebook.userID gives "win" + "-exe" + "-Facebook" = "win-exe-Facebook".
		/// </summary>
		private void SendPlatformStats() {
			string platformID = "unknown";
			if (Application.platform == RuntimePlatform.LinuxPlayer) {
				platformID = "linux";
			} else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer) {
				platformID = "osx";
			} else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer) {
				platformID = "win";
			} else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
				// Both editors map to "unity"; any other platform stays "unknown".
				platformID = "unity";
			}

			if (Application.isWebPlayer) {
				platformID = platformID + "-" + "web";
			} else {
				platformID = platformID + "-" + "exe";
			}

			string store = "unknown";

			// The store is overwritten in order (zendevex, then kong, then Facebook), so a
			// non-empty Facebook user ID wins over Kongregate.
			store = "zendevex";
			if (KongregateAPI.instance != null && KongregateAPI.instance.isKongregate) {
				store = "kong";
			}
			if (facebook.userID != string.Empty) {
				store = "Facebook";
			}
			platformID = platformID + "-" + store;

			// Send count event
			Analytics.NewEvent("Platform", 0f, platformID);
		}


		void OnGUI() {
			GUI.skin = game.guiSkin;
			// Full-screen vertical and horizontal groups with flexible space on both sides keep
			// the single panel centred on screen.
			GUILayout.BeginVertical(GUILayout.Height(Screen.height));
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal(GUILayout.Width(Screen.width));
			GUILayout.FlexibleSpace();

		    // While zendevex reports no logged-in user, the SDK's own login/register UI is drawn
		    // instead of any panel from this class.
		    if (ZENDEVEX.Zendevex.User.LoggedIn() == false) {
		    	// ID.net: Login required
				ZendeVexIntegration.LoginRegisterExampleCode();
			} else {
				//	ID.net login DONE

				// Automagically get login data when logged correctly
				if (!_loginActive_zendevex && ZENDEVEX.Zendevex.User.Current.Pid != string.Empty) {

					// The flag is set before the coroutine starts, so the next OnGUI call (often
					// in the same frame) cannot start a second request.
					_loginActive_zendevex = true;
					StartCoroutine(_doLogin_zendevex());
				}

				// Once the server reports no account, the register panel takes priority over the
				// downloading panel, since _loginActive_zendevex stays true.
				if (_showRegister_zendevex) {
					_drawChooseUsernameAndRegister();
				} else {
					if (_loginActive_zendevex) {	// Downloading info
						_drawDownloadingProfilePanel();
					}
				}
			} // end ID.net!

			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			
			// Drawn after the centred layout has closed, so the watermark sits on top and outside
			// it.
			_watermark.drawGUI ();
		}


		/// <summary>
		/// Shared by the zendevex, Facebook and Steam flows. The Register button picks its
		/// coroutine from the _showRegister_* flags: zendevex is checked first, then Facebook, and
		/// Steam is used otherwise.
		/// </summary>
		void _drawChooseUsernameAndRegister() {
			var layouts = new[] {
				GUILayout.Width(220), 
				GUILayout.Height(30),
				GUILayout.MaxHeight(30)
			};

			// Judged on the name as it was before this frame's edit, so a newly typed name is
			// validated on the next frame.
			bool usernameIsCorrect = Utils.isUsernameValid (_userProfile.username);

			GUILayout.BeginVertical((GUIStyle)"Panel", GUILayout.Width(700));
			GUILayout.Label("Profile creation", (GUIStyle)"Panel header dark");
			GUILayout.BeginVertical((GUIStyle)"Panel footer dark");
			if(loginError != string.Empty) {
				GUI.color = Color.red;
				GUILayout.Label(loginError, (GUIStyle)"Small heading", GUILayout.Height(29));
				GUI.color = Color.white;
			} else {
				GUILayout.Space(30);
			}
			GUILayout.Space(20);
			GUILayout.BeginHorizontal();
			GUILayout.Label("Choose your username", (GUIStyle)"Register Small heading");

			string userProfileUsername_new = GUILayout.TextField(_userProfile.username, "Text field centered", layouts);
			// Removes every '|' and then any leading spaces; e.g. " |ab|c" becomes "abc".
			userProfileUsername_new = userProfileUsername_new.Replace("|", string.Empty);
			userProfileUsername_new = userProfileUsername_new.TrimStart();	// Kinda silly, but a leading space renders the text below the textarea

			// Funny trick to limit string length
			if (userProfileUsername_new.Length > 28) {
				// e.g. a pasted 30-character name keeps only its first 28 characters.
				userProfileUsername_new = userProfileUsername_new.Substring(0, 28);
			}

			// Only a real change starts a check. Each keystroke starts its own
			// _checkUsernameUnicity, which waits and then drops itself if the name has changed
			// again.
			if (userProfileUsername_new != _userProfile.username) {
				// Do somethin useful for username-gram
				StartCoroutine(_checkUsernameUnicity(userProfileUsername_new));
				_userProfile.username = userProfileUsername_new;
			}

			if (_userProfile.username == string.Empty) {
				// The placeholder is drawn over the rect of the text field just laid out.
				GUI.Label(GUILayoutUtility.GetLastRect(), "<i>Insert your username here</i>", "TextField help");
			}

			// Only one message is shown, in this priority: too short (under 3 characters), then
			// invalid characters (found locally or by the server), then already taken.
			if (_userProfile.username.Length < 3) {
				GUILayout.Label("<color=#ff0000>Username is too short</color>", (GUIStyle)"Register Small heading");
			}
			else if(_remote_username_invalid == true || usernameIsCorrect == false) {
				GUILayout.Label("<color=#ff0000>Error: invalid characters</color>", (GUIStyle)"Register Small heading");
			}
			else if(_remote_username_unique == false) {
				GUILayout.Label("<color=#ff0000>Username already taken</color>", (GUIStyle)"Register Small heading");
			}
			GUILayout.EndHorizontal();

			GUILayout.Space(50);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical(GUILayout.Width(150));
			// Register is enabled only when no check is pending, the name is locally valid, no
			// registration is running, and the last check said the name is unique.
			GUI.enabled = !checkingUnique && usernameIsCorrect && !_registerInProgress && _remote_username_unique;
			if(UI.LayoutButton("Register", "button")) {
				if (_showRegister_zendevex) {
					//	ID.net
					StartCoroutine(_doRegister_zendevex());

				}  else if (_showRegister_fb == true) {
					// Facebook
					StartCoroutine(_doRegister_facebook());

				} else {
					// Steam
					StartCoroutine(_doRegister_steam());
				}
			}
			GUI.enabled = true;
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();

			GUILayout.EndVertical();
		}


		/// <summary>
		/// Username/password form. "Create new account" clears the error and switches to the
		/// "register" state, and "Forgot password?" opens a reset page with the URL-escaped
		/// username.
		/// </summary>
		void _drawLoginMenuStandalone() {
			GUILayout.BeginVertical((GUIStyle)"Panel", GUILayout.Width(600));
			GUILayout.Label("Login", (GUIStyle)"Panel header dark");
			GUILayout.BeginVertical((GUIStyle)"Panel footer dark");
			if(loginError != string.Empty) {
				GUI.color = Color.red;
				GUILayout.Label(loginError, (GUIStyle)"Small heading", GUILayout.Height(29));
				GUI.color = Color.white;
			} else {
				GUILayout.Space(30);
			}
		
			GUILayout.Space(10);
			GUILayout.BeginHorizontal();
			GUILayout.Space(20);
			GUILayout.Label("Username", (GUIStyle)"Login Small heading");

			// Unlike the register panel, this field has no filtering or length cap.
			_userProfile.username = GUILayout.TextField(_userProfile.username, (GUIStyle)"Text Field Centered", GUILayout.Width(200));

			if (_userProfile.username.Trim() == string.Empty) {
				Rect rt = GUILayoutUtility.GetLastRect();
				GUI.Label(rt, "<i>Insert your username here</i>", "TextField help");
			}

			GUILayout.FlexibleSpace();
			if(UI.LayoutButton("Create new account (free!)", "button_small_font", GUILayout.Width(200))) {
				loginError = string.Empty;
				game.useState("register");
			}
			GUILayout.Space(15);
			GUILayout.EndHorizontal();
			
			GUILayout.Space(10);
			GUILayout.BeginHorizontal();
			GUILayout.Space(20);
			GUILayout.Label("Password", (GUIStyle)"Login small heading");

			var layouts = new[] {
				GUILayout.Width(200), GUILayout.Height(29)
			};

			// "*"[0] is the char '*', used as the mask character.
			login_pwd = GUILayout.PasswordField(login_pwd, "*"[0], "Text Field Centered", layouts);
			if(login_pwd == string.Empty) {
				Rect rt = GUILayoutUtility.GetLastRect();
				GUI.Label(rt, "<i>Insert your password here</i>", "TextField help");
			}
			GUILayout.FlexibleSpace();

			if(UI.LayoutButton("Forgot password?", "button_small_font", GUILayout.Width(200))) {
				Utils.OpenURL(string.Format("{0}?reset=1&u={1}", "https://webapp.example/resetPwd", WWW.EscapeURL(_userProfile.username)));
			}
			GUILayout.Space(15);
			GUILayout.EndHorizontal();

			GUILayout.Space(5);
			GUILayout.BeginHorizontal();
			GUILayout.Space(125);
			// The toggle is read by _doLogin_standalone only after a successful login, to decide
			// whether to keep the password.
			UI.LayoutToggle(ref login_remember, "Remember password");
			GUILayout.EndHorizontal();

			GUILayout.Space(10);
			GUILayout.BeginHorizontal();
			GUILayout.Space(125);
			if(loginInProgress) {
				GUI.enabled = false;
				if(UI.LayoutButton("Login in progress", "button", GUILayout.Width(200))) {
					doLogin();
				}
				GUI.enabled = true;
			} else {
				// Login needs both fields non-empty; a username made only of spaces passes this
				// test.
				GUI.enabled = (_userProfile.username != string.Empty) && (login_pwd != string.Empty);
				if(UI.LayoutButton("Login", "button", GUILayout.Width(200))) {
					doLogin();
				}
				GUI.enabled = true;
			}

			GUILayout.EndHorizontal();

			GUILayout.Space(30);
			
			GUI.color = new Color(0.5f, 0.5f, 0.5f, 0.1f);
			GUILayout.Label("----------", "Separator");
			GUI.color = Color.white;
			
			GUILayout.Space(30);
			GUILayout.BeginHorizontal();
			GUILayout.Space(125);
			if(UI.LayoutButton("Play as guest - no registration required", "button_small_font")) {
				// Random.Range(int, int) excludes its maximum, so names run from Guest_1000 to
				// Guest_9998. No server request is made; the tokens become "guest" and uid becomes
				// the username.
				_userProfile.username = "Guest_" + UnityEngine.Random.Range(1000, 9999);
				_userProfile.session_token = "guest";
				_userProfile.public_session_token = "guest";
				_userProfile.uid = _userProfile.username;
				
				game.useState("instructions");
			}
			GUILayout.Space(125);
			GUILayout.EndHorizontal();

			GUILayout.Space(40);
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}


		void _drawDownloadingProfilePanel() {
			GUILayout.BeginVertical((GUIStyle)"Panel", GUILayout.Width(600));
			GUILayout.Label("Downloading user profile...", (GUIStyle)"Panel header dark");
			GUILayout.BeginVertical((GUIStyle)"Panel footer dark");
			if(loginError != string.Empty) {
				GUI.color = Color.red;
				GUILayout.Label(loginError, (GUIStyle)"Small heading", GUILayout.Height(29));
				GUI.color = Color.white;
			} else {
				GUILayout.Space(30);
			}
			GUILayout.Space(10);
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}


		public void doLogin() {
			StartCoroutine(_doLogin_standalone());
		}


		private IEnumerator _doLogin_standalone() {
			loginInProgress = true;
			// loginInProgress is already true during this half-second delay, so the button shows
			// the in-progress state.
			yield return new WaitForSeconds(0.5f);

			WWWForm form = new WWWForm();
			form.AddField("u", _userProfile.username);
			form.AddField("p", login_pwd);
			// --
			WWW www = new WWW("https://webapp.example/api/login", form);
			yield return www;
			// A transport or HTTP error sets loginError and logs each response header name and
			// value.
			if(www.error != null) {
				Debug.LogError("Error in login");
				loginError = "Error during login request";
				foreach(string k in www.responseHeaders.Keys) {
					Debug.Log(k);
					Debug.Log(www.responseHeaders[k]);
				}

				Debug.LogError("Error in login. " + www.error);
			} else {
				// Only the exact reply "err" means rejected credentials; any other body is treated
				// as profile XML.
				if(www.text == "err") {
					Debug.LogError("Error in login");
					loginError = "Wrong username or password";
				} else {
					// The password is written to "up" only when "Remember password" is ticked;
					// otherwise "up" is cleared, so the next OnEnable restores nothing.
					if(login_remember) {
						PlayerPrefs.SetString("up", login_pwd);
					} else {
						PlayerPrefs.SetString("up", string.Empty);
					}
					login_pwd = string.Empty;
					
					PlayerPrefs.SetString("username", _userProfile.username);
					
					_userProfile.loadFromWebAppXML(www.text);
	
					// Next state: if the tutorial has been shown, go to "activationReminder" when
					// game.needActivation is set and to "news" otherwise; if not, go to
					// "instructions".
					bool showedTutorial = (PlayerPrefs.GetInt("showedTutorial", 0) == 1);
					if(showedTutorial) {
						if(game.needActivation) {
							game.useState("activationReminder");
						} else {
							game.useState("news");
						}
					} else {
						game.useState("instructions");
					}
				}
			}
			// Reached on every branch once the request has completed, which re-enables the Login
			// button.
			loginInProgress = false;
		}



		// ID.net Login
		private IEnumerator _doLogin_zendevex() {
			Debug.LogWarning("======= DO ZENDEVEX LOGIN =======");
			Debug.Log("PlayerID: " + ZENDEVEX.Zendevex.User.Current.Pid);
			
			// Identifies the player by zendevex player ID and email only; no password is sent.
			WWWForm form = new WWWForm();
			form.AddField("zendevexPID", ZENDEVEX.Zendevex.User.Current.Pid);
			form.AddField("zendevexEmail", ZENDEVEX.Zendevex.User.Current.Email);
			// --
			WWW www = new WWW("https://webapp.example/api/login", form);

			yield return www;

			Debug.Log("[_doLogin_zendevex] Response: " + www.text);

			// On error, _loginActive_zendevex stays true, so the downloading panel remains visible
			// and shows loginError.
			if(www.error != null) {
				Debug.LogError("[_doLogin_zendevex] Error during login request");
				loginError = "Error during login request.";
				foreach(string k in www.responseHeaders.Keys) {
					Debug.Log(k);
					Debug.Log(www.responseHeaders[k]);
				}
				
				Debug.LogError("[_doLogin_zendevex] Error in login. " + www.error);
			}
			else {
				if(www.text == "err") {
					Debug.LogError("[_doLogin_zendevex] Error in login");
					loginError = "Wrong username or password";
				}
				else {
					// "e0" opens the choose-username panel, prefills it with the zendevex
					// nickname, and checks that name at once.
					if(www.text == "e0") {
						// Player not exists so register a new one
						Debug.Log("Devo scegliere lo username e registrarmi");
						loginError = string.Empty;
						_showRegister_zendevex = true;
						
						// Preset _username with ID.net nickname
						_userProfile.username = ZENDEVEX.Zendevex.User.Current.Nickname;
						StartCoroutine(_checkUsernameUnicity(_userProfile.username));

						
					} else {
						_userProfile.loadFromWebAppXML(www.text);
						bool showedTutorial = (PlayerPrefs.GetInt("showedTutorial", 0) == 1);
						if(showedTutorial) {
							if(game.needActivation) {
								game.useState("activationReminder");
							} else {
								game.useState("news");
							}
						} else {
							game.useState("instructions");
						}
					}
				}
			}
		}
		

		// Facebook login
		private IEnumerator _doLogin_facebook() {
			Debug.Log("[_doLogin_facebook] UID: " + facebook.userID);

			WWWForm form = new WWWForm();
			// Identifies the player by Facebook user ID alone.
			form.AddField("fbid", facebook.userID);
			// --
			WWW www = new WWW("https://webapp.example/api/login", form);

			yield return www;

			if(www.error != null) {
				Debug.LogError("Login sent. Err: " + www.error);
			}

			if(www.error != null) {
				Debug.LogError("[_doLogin_facebook] Error in facebook login. UID " + facebook.userID);
				loginError = "Error during login request";
				foreach(string k in www.responseHeaders.Keys) {
					Debug.Log(k);
					Debug.Log(www.responseHeaders[k]);
				}
				
				Debug.LogError("[_doLogin_facebook] Error in login. " + www.error);
			}
			else {
				if(www.text == "err") {
					Debug.LogError("[_doLogin_facebook] Error in login");
					loginError = "Wrong username or password";
				}
				else {
					// Unlike the zendevex flow, the username is not prefilled; the current profile
					// name is checked.
					if(www.text == "e0") {
						Debug.Log("[_doLogin_facebook] Devo scegliere lo username e registrarmi");
						loginError = string.Empty;
						_showRegister_fb = true;

						StartCoroutine(_checkUsernameUnicity(_userProfile.username));
						
					} else {
						_userProfile.loadFromWebAppXML(www.text);
						bool showedTutorial = (PlayerPrefs.GetInt("showedTutorial", 0) == 1);
						// The Facebook and Steam flows skip the needActivation check used by the
						// standalone and zendevex flows.
						if(showedTutorial) {
							game.useState("news");
						} else {
							game.useState("instructions");
						}
					}
				}
			}
		}


		// Steam login
		private IEnumerator _doLogin_steam() {
			// An empty or null serial is replaced by "DEMO" and stored back on steamworks, so a
			// later _doRegister_steam sends "DEMO" as well.
			if(steamworks.ogat_serial_key == string.Empty || steamworks.ogat_serial_key == null) {
				steamworks.ogat_serial_key = "DEMO";
			}
			// Token saved by _doRegister_steam after a successful registration; it is empty until
			// then.
			string authToken = PlayerPrefs.GetString("sat", string.Empty);
			WWWForm form = new WWWForm();
			form.AddField("si", steamworks.mySteamID);
			form.AddField("k", steamworks.ogat_serial_key);
			form.AddField("sat", authToken);
			// --
			WWW www = new WWW("https://webapp.example/api/login", form);

			yield return www;

			if(www.error != null) {
				Debug.LogError("Login sent. Err: " + www.error);
			}
			Debug.Log("[_doLogin_steam] Status: " + www.text);

			if(www.error != null) {
				Debug.LogError("[_doLogin_steam] Error in steam login. " + _userProfile.username);
				loginError = "Error during login request";
				foreach(string k in www.responseHeaders.Keys) {
					Debug.Log(k);
					Debug.Log(www.responseHeaders[k]);
				}
				
				Debug.LogError("[_doLogin_steam] Error in login. " + www.error);
			}
			else {
				if(www.text == "err") {
					Debug.LogError("[_doLogin_steam] Error in login");
					loginError = "Wrong username or password";
				}
				else {
					// Steam uses two codes: "e0" reports a missing serial, and "e1" opens the
					// choose-username panel.
					if(www.text == "e0") {
						Debug.LogError("[_doLogin_steam] Serial not found in DB: " + steamworks.ogat_serial_key);
						loginError = "Invalid serial key. Please contact support";

					}
					else if(www.text == "e1") {
						loginError = string.Empty;
						_showRegister_steam = true;		// Show "choose username" panel
						StartCoroutine(_checkUsernameUnicity(_userProfile.username));
					}
					else {
						_userProfile.loadFromWebAppXML(www.text);
						bool showedTutorial = (PlayerPrefs.GetInt("showedTutorial", 0) == 1);
						if(showedTutorial) {
							game.useState("news");
						} else {
							game.useState("instructions");
						}
					}
				}
			}
		}


		private IEnumerator _doRegister_facebook() {
			Debug.LogWarning("Do Facebook register");

			// The register reply is only logged. After one second the login is re-run, and that
			// reply decides the outcome. _registerInProgress is cleared as soon as the login
			// coroutine starts, not when it finishes.
			_registerInProgress = true;
			WWWForm form = new WWWForm();
			form.AddField("u", _userProfile.username);
			form.AddField("fbid", facebook.userID);
			form.AddField("fbmail", facebook.mail);
			form.AddField("fbgender", facebook.gender);
			// --
			WWW www = new WWW("https://webapp.example/api/register", form);
			yield return www;

			Debug.Log("err: " + www.error);
			Debug.Log("data: " + www.text);
			yield return new WaitForSeconds(1);
			StartCoroutine(_doLogin_facebook());
			_registerInProgress = false;
		}


		// Login/Register methods for ID.net user
		private IEnumerator _doRegister_zendevex() {
			Debug.LogWarning("Do ID.net register");
			// Same sequence as the Facebook register, using the zendevex player ID and email plus
			// the chosen username.
			_registerInProgress = true;
			
			WWWForm form = new WWWForm();
			form.AddField("zendevexPID", ZENDEVEX.Zendevex.User.Current.Pid);  
			form.AddField("zendevexEmail", ZENDEVEX.Zendevex.User.Current.Email);  
			form.AddField("u", _userProfile.username);

			// --
			WWW www = new WWW("https://webapp.example/api/register", form);
			yield return www;

			Debug.Log("err: " + www.error);
			Debug.Log("data: " + www.text);
			yield return new WaitForSeconds(1);
			StartCoroutine(_doLogin_zendevex());
			_registerInProgress = false;
		}



		// Login/Register methods for Steamworks
		private IEnumerator _doRegister_steam() {
			Debug.Log("[_doSteamRegister]");
			// Unlike the other register flows, this one reads its reply: "ok|token" stores the
			// token and logs in, and anything else becomes loginError.
			_registerInProgress = true;
			WWWForm form = new WWWForm();
			form.AddField("si", steamworks.mySteamID);
			form.AddField("k", steamworks.ogat_serial_key);
			form.AddField("u", _userProfile.username);
			// --
			WWW www = new WWW("https://webapp.example/api/register", form);
			yield return www;

			Debug.Log("err: " + www.error);
			Debug.Log("data: " + www.text);
			// e.g. the reply "ok|abc" splits into ["ok", "abc"]; "abc" is saved as "sat" and sent
			// back by _doLogin_steam.
			string[] tokens = www.text.Split('|');
			if(tokens[0] == "ok") {
				string sat = tokens[1];
				Debug.Log("SAT received");
				PlayerPrefs.SetString("sat", sat);
				yield return new WaitForSeconds(1);
				StartCoroutine(_doLogin_steam());
			} else {
				// Any non-"ok" reply is shown to the player verbatim.
				loginError = www.text;
			}

			_registerInProgress = false;
		}


		/**
		* Given a username, checks if it is unique by performing a HTTP request to 
		* the OGAT Web Application REST API.
		*/
		private IEnumerator _checkUsernameUnicity(string username) {
			checkingUnique = true;

			// Names under 2 characters end the coroutine before any request, leaving the earlier
			// results in place.
			if (username.Length < 2) {
				yield break;
			}
			// Reset before the wait so an earlier "taken" result does not keep Register disabled
			// during the new check.
			_remote_username_unique = true;
			// Debounce: typing "abc" then "abcd" within a second makes the first coroutine see
			// "abcd" != "abc" and stop, so only the second one queries the server.
			yield return new WaitForSeconds(1);
			if (_userProfile.username != username) {
				// The text is stale because the user typed something else
				yield break;
			}

			WWWForm form = new WWWForm();
			form.AddField("u", _userProfile.username);
			// --
			WWW www = new WWW("https://webapp.example/api/userCheck", form);
			yield return www;

			// Only "ok" means unique and "err2" marks invalid; any other reply, including an empty
			// one after a network error, counts as taken but not invalid.
			_remote_username_unique = (www.text == "ok");
			_remote_username_invalid = (www.text == "err2");
			checkingUnique = false;
		}

	} // End of class Login
} // End of namespace RENNOTIA.OGAT.State
