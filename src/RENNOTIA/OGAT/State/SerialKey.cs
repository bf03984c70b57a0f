/*
 * Runs the activation-key screen. OnGUI draws shadowed character art, two shadowed text bubbles, a
 * blinking store button and a key field whose text is uppercased with spaces removed. The activate
 * button is enabled while the field is non-empty and no request is running. Pressing it sets
 * sendingRequest and starts _sendActivationRequest, which posts the key and the user's uid. On
 * success it loads the returned profile and switches to the "serialKeyOK" state; otherwise it
 * shows an error for seven seconds. sendingRequest is shared by the GUI and the coroutine, keeping
 * the field and button disabled until the coroutine clears it at its end.
 */
using UnityEngine;
using System.Collections;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT.State
{
    public class SerialKey : StateBase
    {
        private const string textColor = "#323232";

        /// <summary>
        /// Set when the button is pressed and cleared only at the end of the coroutine. While set,
        /// the field and button are disabled, so only one request runs at a time.
        /// </summary>
        public bool sendingRequest = false;

        public string serialKey = string.Empty;
        public string txt_instruction = string.Empty;
        public string txt_error = string.Empty;
        public Texture2D tex_guardian;
        public Texture2D tex_juggernaut;
        public Texture2D tex_greenlight;


        void OnEnable()
        {
            // The key is cleared on each enable, but txt_error is not cleared here.
            serialKey = string.Empty;
        }

        public override void OnEnterState (string prevStateName)
        {
            txt_instruction = "Please enter your activation key";
        }

        public override void OnExitState (string nextStateName)
        {
        }

        void OnGUI()
        {
            string txt_vignette_RightText = string.Format("Preordering the game you will have exclusive <color={0}>early access</color> to all the features in development." +
                                                          "\nThis includes: <color={1}>new classes, weapons, gamemodes, social features (and more!) plus a copy of the full-game once finished!</color>." +
                                                          "\n(*) For more details such as the complete list of all available features and content visit our store page", "#2663a4", "#d57801");
            string txt_vignette_LeftText = string.Format("To activate your <color={0}>early access</color> account, all you need is a <color={0}>serial key</color>. " +
                                                         "You can get one in our store by purchasing one of the available packages in the store." +
                                                         "\n\nOnce you get the key just write it in the form below and press the activation button!", "#2663a4");

            GUI.skin = game.guiSkin;

            NetworkGame.instance.beginWindow(true);

            GUI.DrawTexture(new Rect(10F, 30F + 25F, tex_greenlight.width, tex_greenlight.height), tex_greenlight);

            Rect r_guardian = new Rect(0F,0F, tex_guardian.width, tex_guardian.height);
            // Right-aligns the guardian art to the 960-wide window.
            r_guardian.x = 960F - r_guardian.width;
            r_guardian.x -= 0F;
            r_guardian.y = 140F;
            _drawCharacter(r_guardian, tex_guardian);

            Rect r_juggernaut = new Rect(0F,0F, tex_juggernaut.width, tex_juggernaut.height);
            // Bottom-aligns the juggernaut art to a height of 640, then nudges it 10 left and 10
            // down.
            r_juggernaut.y = 640 - tex_juggernaut.height;
            r_juggernaut.x -= 10F;
            r_juggernaut.y += 10F;
            _drawCharacter(r_juggernaut, tex_juggernaut);

            Rect r_vignetteRight = new Rect(310F, 60F, 500F, 150F);
            _drawVignette(r_vignetteRight, string.Format("<color={0}>{1}</color>", textColor, txt_vignette_RightText), "Tutorial vignette right");

            Rect r_vignetteLeft  = new Rect(150F, 285F, 500F, 150F);
            _drawVignette(r_vignetteLeft, string.Format("<color={0}>{1}</color>", textColor, txt_vignette_LeftText), "Tutorial vignette left");

            Rect r_c = new Rect(100F, 215F, 262F, 54F);
            r_c.x = (960F - r_c.width) / 2F;
            // Toggles the button style every half second. At 1.3 s, (int)2.6 = 2 is even and gives
            // "StoreBtn"; at 1.6 s, 3 is odd and gives "StoreBtnAlt".
            string btnStyle = (int)(Time.realtimeSinceStartup * 2F) % 2 == 0 ? "StoreBtn" : "StoreBtnAlt";
            if (GUI.Button (r_c, string.Empty, btnStyle)) RENNOTIA.Util.Utils.OpenURL("http://www.game-store.example/store?f=ogat1");

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical(GUILayout.Width(460F));
            GUILayout.Space(400F);

            GUILayout.Label(txt_instruction, "SerialCenteredText");

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUI.enabled = !sendingRequest;

            // Normalises the key on every frame before it is shown: " ab cd " becomes "AB CD"
            // after upper-casing and trimming, then "ABCD".
            string serToUpper = serialKey.ToUpper();
            serToUpper = serToUpper.Trim();
            serToUpper = serToUpper.Replace(" ", string.Empty);

            // Names the field so the focus check below can tell whether the user is typing in it.
            GUI.SetNextControlName("serial");
            serialKey = GUILayout.TextField(serToUpper, "SerialTextInput");
            GUI.enabled = true;

            // The grey placeholder appears only while the field is empty and not focused.
            if (serialKey.Length == 0 && GUI.GetNameOfFocusedControl() != "serial")
            {
                Rect r_sk = GUILayoutUtility.GetLastRect();
                GUI.Label(r_sk, "<color=#555>XXXX-XXXX-XXXX-XXXX</color>", "SerialCenteredText");
            }

            GUI.enabled = _serialSyntaxValid() && !sendingRequest;
            if (UI.LayoutButton(string.Empty, "ActivateSerialBtn"))
            {
                sendingRequest = true;
                StartCoroutine(_sendActivationRequest());
            }

            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            if (txt_error != string.Empty)
                GUILayout.Label("<color=#a22>" + txt_error + "</color>", "SerialCenteredText");

            GUILayout.FlexibleSpace();

            GUILayout.Label(string.Format("Do you need help or have any questions? Email us at <color={0}>support@studio.example</color>", "#d57801"), "Paragraph");

            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            NetworkGame.instance.endWindow();
        }

        /// <summary>
        /// The only check is that the key is non-empty; the format is not tested.
        /// </summary>
        bool _serialSyntaxValid()
        {
            if (serialKey.Length == 0)
            {
                return false;
            }
            return true;
        }

        IEnumerator _sendActivationRequest()
        {
            WWWForm form = new WWWForm();
            form.AddField("k", this.serialKey);
            form.AddField("uid", NetworkGame.instance._userProfile.uid);
            // Posts fields "k" (the key) and "uid" in a form request.
            WWW _activationWWW = new WWW("https://game-backend.example/api/activateKey", form);

            txt_instruction = "Please wait...";

            yield return _activationWWW;
            // Waits two more seconds after the response before acting on it.
            yield return new WaitForSeconds(2F);

            if (_activationWWW.isDone)
            {
                if (_activationWWW.error != null)
                {
                    // Transport errors are only logged. The instruction is cleared and no error
                    // text is set.
                    Debug.LogError(_activationWWW.error);
                    txt_instruction = string.Empty;
                }
                else
                {
                    string response = _activationWWW.text;
                    Debug.LogWarning("Response: '" + response + "'");
                    // A reply starting with "<" counts as success and is parsed as the user
                    // profile after a three-second pause that shows "Activated".
                    if (response.StartsWith("<"))
                    {
                        txt_instruction = "Activated";
                        yield return new WaitForSeconds(3F);
                        NetworkGame.instance._userProfile.loadFromWebAppXML(response);
                        Analytics.NewEvent("SerialActivated", 0F, NetworkGame.instance._userProfile.uid);
                        game.useState("serialKeyOK");
                    }
                    else
                    {
                        txt_instruction = string.Empty;
                        // Known codes "e0" and "e1" map to readable messages; any other reply is
                        // shown as it is.
                        if (response == "e0")
                        {
                            txt_error = "Error: invalid serial key";
                        }
                        else if (response == "e1")
                        {
                            txt_error = "Error: this serial key has already been used";
                        }
                        else
                        {
                            txt_error = "Error: " + response;
                        }
                        // The error stays for seven seconds, then the prompt comes back.
                        yield return new WaitForSeconds(7F);
                        txt_error = string.Empty;
                        txt_instruction = "Please enter your serial key";
                    }
                }
                _activationWWW.Dispose();
                _activationWWW = null;
            }
            // Reached whether or not the request finished, so the field and button are enabled
            // again.
            sendingRequest = false;
        }

        private void _drawCharacter(Rect r, Texture2D tex)
        {
            // Draws a 25% black copy 3 pixels down and right, then the texture at the given spot,
            // giving a drop shadow. The rect is a struct copy, so the caller's rect does not
            // change.
            GUI.color = new Color (0F, 0F, 0F, 0.25F);
            r.x += 3F;
            r.y += 3F;
            GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);
            GUI.color = Color.white;
            r.x -= 3F;
            r.y -= 3F;
            GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);
        }

        private void _drawVignette(Rect r, string text, string style)
        {
            // Same shadow approach as _drawCharacter, using a 40% black label under the real one.
            GUI.color = new Color(0F, 0F, 0F, 0.4F);
            r.x += 3F;
            r.y += 3F;
            GUI.Label(r, text, style);
            GUI.color = Color.white;
            r.x -= 3F;
            r.y -= 3F;
            GUI.Label(r, text, style);
        }
    }
}
