/*
 * Shows a modal warning that the signed-in profile is not yet activated, and offers to re-send the
 * activation email or to postpone. OnGUI draws one of two panels depending on requestSent. Before
 * a request, it shows the warning with two buttons. After one, it shows a confirmation with a
 * Continue button. Pressing the re-send button starts the _resendActivation coroutine, which posts
 * the user id and session token to the backend. The same click sets requestSent, so the next GUI
 * pass draws the confirmation. Both exit buttons switch the game to the "news" state.
 */
using UnityEngine;
using System.Collections;

namespace RENNOTIA.OGAT.State
{
	public class ActivationReminder : StateBase
	{
		/// <summary>
		/// Set once the re-send button is pressed and never cleared in this class, so the
		/// confirmation panel stays for the rest of this object's life.
		/// </summary>
		bool requestSent;

		public ActivationReminder() { }

		public override void OnEnterState(string prevStateName) {}
		public override void OnExitState(string nextStateName) {}
		
		/// <summary>
		/// Runs on every GUI event, so every Begin call below must be matched by an End in the same
		/// pass, inside the beginWindow/endWindow pair.
		/// </summary>
		void OnGUI()
		{
			GUI.skin = game.guiSkin;
			
			NetworkGame.instance.beginWindow(false);
			
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // A fixed 450-pixel column between two flexible spaces centres the panel horizontally,
            // and the flexible spaces inside the column centre it vertically.
            GUILayout.BeginVertical(GUILayout.Width(450));
                GUILayout.FlexibleSpace();
                GUILayout.BeginVertical("Panel");
                    GUILayout.Label("Warning", "Panel header dark");
                    GUILayout.Space(20);

                    if(requestSent)
                    {
                        GUILayout.BeginHorizontal();
                            // The email comes from the shared user profile on NetworkGame, the
                            // same object the coroutine reads the uid and token from.
                            string text = string.Format("A new activation request has been sent to your email address: <color={0}>{1}</color>\n", "#d57801", NetworkGame.instance._userProfile.email);
                            text += string.Format("\nIf you do not receive the email please contact <color={0}>support@northgate-studio.example</color>", "#d57801");
                            GUILayout.Space(20);
                            GUILayout.Label(text, "Paragraph");
                            GUILayout.Space(20);
                        GUILayout.EndHorizontal();
                        GUILayout.Space(20);

                        GUILayout.BeginHorizontal();
                            GUILayout.FlexibleSpace();

                            if (UI.LayoutButton("Continue", "button_small_font"))
                            {
                                game.useState("news");
                            }

                            GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                    }
                    else
                    {
                        GUILayout.BeginHorizontal();
                            // The color tags render only if the "Paragraph" style has rich text
                            // enabled; otherwise they appear as literal text.
                            string text = string.Format("Your user profile <color={0}>{1}</color> is more than 7 days old and still has not been activated.\n", "#d57801", NetworkGame.instance._userProfile.username);
                            text += "To prevent the automatic profile destruction, please activate your profile now.\n";
                            text += string.Format("\nThe email associated with your profile is: <color={0}>{1}</color>", "#d57801", NetworkGame.instance._userProfile.email);

                            GUILayout.Space(20);
                            GUILayout.Label(text, "Paragraph");
                            GUILayout.Space(20);
                        GUILayout.EndHorizontal();
                        GUILayout.Space(20);

                        GUILayout.BeginHorizontal();
                            GUILayout.FlexibleSpace();

                            if (UI.LayoutButton("Re-send me the activation email!", "button_small_font"))
                            {
                                // requestSent is set right after the coroutine starts, without
                                // waiting for the server's reply, so the confirmation shows while
                                // the request may still be in flight.
                                StartCoroutine(_resendActivation());
                                requestSent = true;
                            }

                            GUILayout.FlexibleSpace();
                            if (UI.LayoutButton("I'll do it later", "button_small_font"))
                            {
                                game.useState("news");
                            }

                            GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                    }

                    GUILayout.Space(20);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
			
			NetworkGame.instance.endWindow();
		}

        /// <summary>
        /// Builds a form with the fields "uid" and "st" from the profile and posts it with the WWW
        /// class. Yielding the WWW suspends the coroutine until the request completes. The response
        /// body is only logged; nothing here checks it or changes state.
        /// </summary>
        IEnumerator _resendActivation()
        {            
            WWWForm form = new WWWForm();
            form.AddField("uid", NetworkGame.instance._userProfile.uid);
            form.AddField("st", NetworkGame.instance._userProfile.session_token);

            Debug.Log("Asking to resend the activation email");

            const string URL = "https://game-backend.example/api/resendActivation";
            WWW qq = new WWW(URL, form);
			
            yield return qq;

            Debug.Log(qq.text);
        }
	}
}
