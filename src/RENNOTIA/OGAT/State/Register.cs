/*
 * Runs the account registration form. Each frame it redraws the username, password, confirmation
 * and email fields, checks them locally and shows inline errors. On entering the state, and
 * whenever the username changes, a coroutine waits one second and, if the name is still current,
 * asks the server about it; the reply sets the uniqueness and invalid-character flags that the
 * form reads. The Register button is enabled only when every local check passes, no registration
 * is running and the name is marked unique. It posts the form and, on an ok reply, switches to
 * login and signs in with the new password.
 */
using UnityEngine;
using System.Collections;
using RENNOTIA.Util;


namespace RENNOTIA.OGAT.State {
	public class Register : StateBase {
		public NetworkGame _netGame;
		public UserProfile _userProfile;


		private string _password1 = string.Empty;
		private string _password2 = string.Empty;
		private string _email = string.Empty;
		private string _errorMessage = string.Empty;


		private bool _remote_username_invalid;
		/// <summary>
		/// Starts as true so the button is not blocked before the first reply, and each check that
		/// starts resets it to true.
		/// </summary>
		private bool _remote_username_unique = true;
		/// <summary>
		/// True while a registration request is in flight; it disables the Register button so a
		/// second request cannot start in the meantime.
		/// </summary>
		private bool _registerInProgress;

		//-----------------------------------------------------------	
		private void OnDisable(){
			// Stopping the coroutines drops pending username checks and registrations, so their
			// replies cannot write to the fields after the component is disabled.
			StopAllCoroutines();
		}

		//-----------------------------------------------------------	
		public override void OnEnterState(string prevStateName) {
			_errorMessage = string.Empty;

			StartCoroutine(_checkUsernameUnicity (_userProfile.username));
		}

		public override void OnExitState(string nextStateName) { }

		//-----------------------------------------------------------	
		private void OnGUI() {
			GUI.skin = game.guiSkin;
			GUILayout.BeginHorizontal(GUILayout.Width(Screen.width));
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical(GUILayout.Height(Screen.height));
			GUILayout.FlexibleSpace();
			_drawRegisterMenu();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		//-----------------------------------------------------------	
		private void _drawRegisterMenu() {
			GUILayoutOption MaxWidth = GUILayout.MaxWidth(700);
			GUILayoutOption[] LW = { GUILayout.Width(220), GUILayout.Height(30), GUILayout.MaxHeight(30) };
			bool passOk = _password1 == _password2 && _password1.Trim() != string.Empty;
			bool emailOk = _email.Trim() != string.Empty && _email.IndexOf('@') > 0 && _email.IndexOf('@') < _email.Length -1 && _email.IndexOf('.') > 0 && _email.LastIndexOf('.') < _email.Length -2;
			bool usernameOk = Utils.isUsernameValid(_userProfile.username);

			GUILayout.BeginVertical("Panel", MaxWidth);
				GUILayout.Label("register", "Panel header dark");			

				GUILayout.BeginVertical("Panel footer dark");
					GUILayout.Space(15);

					if (_errorMessage != string.Empty) {
						GUI.color = Color.red;
						GUILayout.Label( _errorMessage , "Small heading", GUILayout.Height(29));
						GUI.color = Color.white;
					}

					// Username
					GUILayout.BeginHorizontal();
						GUILayout.Label("Username", "Register Small heading");
						string _newUsername = GUILayout.TextField(_userProfile.username, "Text field centered", LW);


						// Pipes are stripped, leading spaces trimmed and the name cut to 28
						// characters before the comparison, so typing only a pipe or a leading
						// space does not count as a change.
						_newUsername = _newUsername.Replace("|", string.Empty);
						_newUsername = _newUsername.TrimStart();

						if (_newUsername.Length > 28)
							_newUsername = _newUsername.Substring(0, 28);

						// A check starts for each distinct edit; earlier checks stop on their own
						// after the one-second wait because their name no longer matches.
						if (_newUsername != _userProfile.username) {
							StartCoroutine(_checkUsernameUnicity(_newUsername));

							_userProfile.username = _newUsername;
						}

						if (_userProfile.username == string.Empty) {
							// GetLastRect returns the rect of the text field just laid out, so the
							// hint is drawn over the empty field as a placeholder.
							GUI.Label(GUILayoutUtility.GetLastRect(), "<i>Insert your username here</i>", "TextField help");
						}

						// Username length
						if (_userProfile.username.Length < 3) {
							// Length is checked first, so a name under 3 characters shows only
							// this message, in line with _checkUsernameUnicity, which sends no
							// request for such names.
							GUILayout.Label("<color=#ff0000>Username is too short</color>", "Register Small heading");
						} else {
							// Check if the username contains invalid characters
							if (_remote_username_invalid || !usernameOk) {
								GUILayout.Label("<color=#ff0000>Error: invalid characters</color>", "Register Small heading");
							} else if (!_remote_username_unique) {
								GUILayout.Label("<color=#ff0000>Username already taken</color>", "Register Small heading");
							}
						}
					GUILayout.EndHorizontal();
				
					GUILayout.Space(15);
				
					// Password
					GUILayout.BeginHorizontal();
					GUILayout.Label("Password", "Register Small heading");
					_password1 = GUILayout.PasswordField(_password1, '*', "Text field centered", LW);
					if (_password1 == string.Empty) {
						GUI.Label(GUILayoutUtility.GetLastRect(), "<i>Insert your password here</i>", "TextField help");
					}	
					if (_password1.Length != 0 && _password1.Length < 6) {
						GUILayout.Label("<color=#ff0000>Too short (min 6 characters)</color>", "Register Small heading");
					} 
					GUILayout.EndHorizontal();

					GUILayout.Space(10);

					// Password verification
					GUILayout.BeginHorizontal();
					GUILayout.Label("Confirm password", "Register Small heading");
					_password2 = GUILayout.PasswordField(_password2, '*',"Text field centered", LW);
					if (_password2 == string.Empty) {
						GUI.Label(GUILayoutUtility.GetLastRect(), "<i>Insert your password here</i>", "TextField help");
					}	
					if (_password2.Length != 0 && !passOk) {
						GUILayout.Label("<color=#ff0000>Passwords doesn't match</color>", "Register Small heading");
					} 
					GUILayout.EndHorizontal();
				
					GUILayout.Space(15);
				
					// Email
					GUILayout.BeginHorizontal();
					GUILayout.Label("Email", "Register Small heading");
					// The text field caps input at 42 characters; spaces are then removed after
					// each edit.
					_email = GUILayout.TextField(_email, 42,"Text field centered", LW);                  
					_email = _email.Replace(" ", string.Empty);
					_email = _email.Trim();
					if (_email == string.Empty) {
						GUI.Label(GUILayoutUtility.GetLastRect(), "<i>Insert your email here</i>", "TextField help");
					}	
					if (_email.Length != 0 && !emailOk) {
						GUILayout.Label("<color=#ff0000>Invalid email</color>", "Register Small heading");
					} 
					GUILayout.EndHorizontal();
				
					GUILayout.Space(20);


					GUILayout.BeginHorizontal(MaxWidth);
					GUILayout.FlexibleSpace();

					GUILayout.BeginVertical( GUILayout.Width(150) );
					// Only the Register button is drawn with this enabled state; the flag is reset
					// to true before Cancel, so Cancel stays clickable.
					GUI.enabled = (passOk && usernameOk && emailOk && !_registerInProgress && _remote_username_unique);
					if (UI.LayoutButton("Register", "button")) {
						StartCoroutine(_registerNewProfile());
					}
					GUI.enabled = true;
					if (UI.LayoutButton("Cancel", "button")) {
						game.useState("login");
					}
					GUILayout.EndVertical();
					
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();

					GUILayout.Space(15);
					
				GUILayout.EndVertical();
			GUILayout.EndVertical();
		}

		//-----------------------------------------------------------
		private IEnumerator _checkUsernameUnicity(string username) {
			// Names under 3 characters send no request and leave the uniqueness flag unchanged.
			if (username.Length < 3) {
				yield break;
			}
			_remote_username_unique = true;

			// The one-second wait absorbs bursts of typing: if the name changed in the meantime,
			// this check ends and the newer one decides.
			yield return new WaitForSeconds(1);
			
			if (_userProfile.username != username) {
				yield break;
			}

			Debug.Log("Check username " + username);
			WWWForm form = new WWWForm();
			form.AddField("u", _userProfile.username);
			WWW www = new WWW("https://game.example/api/userCheck", form);
			
			yield return www;
			
			// The server's reply sets both flags: ok marks the name unique, err2 marks it invalid,
			// and any other reply marks it not unique without setting the invalid flag.
			_remote_username_unique = (www.text == "ok");
			_remote_username_invalid = (www.text == "err2");
		}

		//-----------------------------------------------------------
		private IEnumerator _registerNewProfile() {
			_registerInProgress = true;
			WWWForm form = new WWWForm();
			form.AddField("u", _userProfile.username);
			form.AddField("p", _password1);
			form.AddField("e", _email);
			WWW www = new WWW("https://game.example/api/register", form);

			yield return www;
			// A network error sets a message, but the reply text is still checked below, so the
			// last branch may replace that message.
			if (www.error != null) {
				_errorMessage = "Registration error, plase contact support";
			}
										
			if (www.text == "ok") {
				// The password is passed to the login state after switching to it (Login.OnEnable
				// loads the remembered one), so doLogin can sign in with the new account.
				game.useState("login");
				game.state_login.login_pwd = _password1;
				game.state_login.doLogin();
			}
			else if (www.text == "e0") {
				Debug.LogError("ERROR: Username not unique");
				_errorMessage = "Error: username is not unique";
			}
			else {
				Debug.LogError("err: " + www.text);
				_errorMessage = "Error: " + www.text;
			}
			// Cleared after every outcome, success included, so the Register button becomes usable
			// again after a failure.
			_registerInProgress = false;
		}
	}
}
