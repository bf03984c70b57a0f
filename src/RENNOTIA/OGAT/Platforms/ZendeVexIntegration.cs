/*
 * Sets up the Zendevex SDK when the object wakes and immediately tries an automatic login. The
 * result is logged as a success, a failure or a cancellation. Static helpers wrap the SDK's
 * login/register, profile and logout calls, and each reports its callback outcome only to the
 * Unity log. A separate IMGUI method draws a debug panel with the current user's properties and
 * buttons that call those helpers. The panel shrinks to a small box while minimized or while the
 * SDK shows its own GUI.
 */
using UnityEngine;
using System;

using RENNOTIA.OGAT.State;
using ZENDEVEX;

namespace RENNOTIA.OGAT.Platforms
{
    public class ZendeVexIntegration : MonoBehaviour
    {

        void Awake()
        {
            // The SDK is set up before the auto-login request made next in the same Awake.
            Zendevex.I.Initialize("YOUR_ZENDEVEX_APP_ID", false);
            AutoLoginExampleCode();
        }

        static void AutoLoginExampleCode()
        {
            // An exception means failure; otherwise the login state decides between success and
            // cancellation.
            Zendevex.I.AutoLogin(
            delegate(Zendevex.User user, Exception autoLoginException)
            {
                if (autoLoginException != null)
                {
                    Debug.LogError("Auto login failed.");
                    Debug.LogException(autoLoginException);
                }

                else if (Zendevex.User.LoggedIn())
                    Debug.Log("Auto login success. " + DisplayUser());

                else
                    Debug.Log("User cancelled AutoLogin.");
            });
        }
        /// <summary>
        /// Unlike the other helpers, this one is public and can be called from outside the class.
        /// </summary>
        public static void LoginRegisterExampleCode()
        {
            Zendevex.I.LoginRegister(delegate(Exception loginRegisterException)
            {
                if (loginRegisterException != null)
                {
                    Debug.LogError("Login / Register failed.");
                    Debug.LogException(loginRegisterException);
                }

                else if (Zendevex.User.LoggedIn())
                    Debug.Log("User logged in: " + DisplayUser());

                else Debug.Log("User decided not to login.");
            });
        }

        static void ProfileExampleCode()
        {
            Zendevex.I.Profile(delegate(Exception profileException)
            {
                if (profileException != null)
                {
                    Debug.LogError("Unable to display ZENDEVEX Profile.");
                    Debug.LogException(profileException);
                }

                else
                    Debug.Log("User closed the ZENDEVEX Profile window after viewing.");
            });
        }

        static void LogoutExampleCode()
        {
            Zendevex.I.Logout(delegate(Exception logoutException)
            {
                if (logoutException != null)
                {
                    Debug.LogError("Something went wrong when logging out.");
                    Debug.LogException(logoutException);
                }

                else
                    Debug.Log("User logged out successfully.");
            });
        }

        /// <summary>
        /// Pixel sizes for the debug panel; BORDER_X2 is the total inset for both sides.
        /// </summary>
        private const int BORDER = 10;
        private const int BORDER_X2 = BORDER + BORDER;
        private const int BOX_WIDTH = 600;
        private const int BOX_WIDTH_SMALL = 400;
        private const int BOX_HEIGHT_SMALL = 90;
        private const float BUTTON_HEIGHT = 30;

        public static bool AutoLoginDisplayWindow { get; set; }

        /// <summary>
        /// When set, Login/Register and Logout stay enabled whatever the login state.
        /// </summary>
        bool _allowErroneousApiCalls;
        bool _minimized;

        /// <summary>
        /// Builds a one-line summary of the current user for log messages.
        /// </summary>
        static string DisplayUser()
        {
            return
                "Nickname: " + Zendevex.User.Current.Nickname
                + " Email: " + Zendevex.User.Current.Email
                + " Logged In: " + Zendevex.User.LoggedIn()
                ;
        }

        void OnGUINOOOOOOOOOO()
        {
            // The full panel is 600 wide and inset 10 px, so its height is screen height minus 20;
            // a 720 px screen gives 700.
            var rect = new Rect(BORDER, BORDER, BOX_WIDTH, Screen.height - (BORDER_X2));

            // Minimized or ShowingZendevexGui - smaller size
            if (Zendevex.I.IsShowingGui() || _minimized)
            {
                rect.height = BOX_HEIGHT_SMALL;
                rect.width = BOX_WIDTH_SMALL;
            }

            GUI.Box(rect, "ZENDEVEX");

            // The layout area is inset by BORDER inside the box on every side.
            GUILayout.BeginArea(new Rect(rect.x + BORDER, rect.y + BORDER, rect.width - (BORDER_X2), rect.height - (BORDER_X2)));
            GUILayout.Space(20);
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();

            var zendevexOverrideStyle = new GUIStyle
            {
                fontSize = 9,
                wordWrap = true,
            };

            // The title shows whether the properties belong to a live login or to cached values.
            var titleText = (Zendevex.User.LoggedIn() ? "LOGGED IN" : "CACHED (PlayerPrefs)") + " User Properties";
            GUILayout.Label(titleText, zendevexOverrideStyle);
            GUILayout.Label("Nickname:" + Zendevex.User.Current.Nickname, zendevexOverrideStyle);
            GUILayout.Label("Email:" + Zendevex.User.Current.Email, zendevexOverrideStyle);
            GUILayout.Label("Session Token:" + Zendevex.User.Current.SessionToken, zendevexOverrideStyle);
            GUILayout.Label("Pid:" + Zendevex.User.Current.Pid, zendevexOverrideStyle);
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            // The minimize toggle is hidden while the SDK's own GUI is open.
            if (!Zendevex.I.IsShowingGui())
            {
                if (GUILayout.Button(_minimized ? "Maximize" : "Minimize"))
                {
                    _minimized = !_minimized;
                }
            }

            GUILayout.EndHorizontal();


            if (Zendevex.I.IsShowingGui())
            {
                // nothing
            }
            else if (_minimized)
            {
                GUILayout.Label(" Minimized.");
            }
            else
            {
                _allowErroneousApiCalls = GUILayout.Toggle(_allowErroneousApiCalls, "Allow erroneous Api calls");
                GUILayout.FlexibleSpace();

                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();

                GUI.color = Color.cyan;
                GUI.enabled = _allowErroneousApiCalls;
                GUI.enabled = true;

                GUILayout.Label("Users (Authentication)");

                if (GUILayout.Button("AutoLogin", GUILayout.MaxHeight(BUTTON_HEIGHT)))
                {
                    AutoLoginExampleCode();
                }

                // Login/Register is enabled only while logged out, unless the override flag is
                // set.
                GUI.enabled = _allowErroneousApiCalls || !Zendevex.User.LoggedIn();
                if (GUILayout.Button("Login / Register", GUILayout.MaxHeight(BUTTON_HEIGHT)))
                {
                    LoginRegisterExampleCode();
                }

                // With the flag off, this evaluates to the login state, so Logout is enabled
                // exactly when Login/Register is not. With the flag on, both are enabled. The User
                // Profile button inherits the same state.
                GUI.enabled = _allowErroneousApiCalls || !GUI.enabled;
                if (GUILayout.Button("Logout", GUILayout.MaxHeight(BUTTON_HEIGHT)))
                {
                    LogoutExampleCode();
                }

                if (GUILayout.Button("User Profile", GUILayout.MaxHeight(BUTTON_HEIGHT)))
                {
                    ProfileExampleCode();
                }

                GUILayout.FlexibleSpace();

                GUI.color = Color.green;

                // Re-enables GUI so controls drawn after this panel are not greyed out.
                GUI.enabled = true;

                GUILayout.FlexibleSpace();

                GUILayout.EndVertical();

                GUILayout.EndHorizontal();
            }

            GUILayout.EndArea();
        }


    }

}
