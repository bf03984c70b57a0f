/*
 * Gates startup on graphics hardware. On enable it reports the GPU vendor, the web player page
 * addresses and a screen resolution bucket through Analytics. On each OnGUI pass it tests shader
 * level, deferred rendering on the main camera, shadows, image effects and render textures. If
 * every test passes, it switches straight to the "logo" state before drawing anything; otherwise a
 * centered panel lists each result with failures in red and offers only a Quit button that sets
 * NetworkGame's _mustQuit flag.
 */
using UnityEngine;
using System;

namespace RENNOTIA.OGAT.State
{
    public class HWCheck : StateBase
    {
        public HWCheck() { }

        public override void OnEnterState(string prevStateName)
        {
        }

        public override void OnExitState(string nextStateName)
        {
        }

        /// <summary>
        /// Strips trademark marks, Windows driver-model suffixes and generic words from the device
        /// name, then reports the remainder as a "GPU" event; the spaces around each removed piece
        /// stay behind.
        /// </summary>
        void SendGPUName()
        {
            string gpuDeviceName = SystemInfo.graphicsDeviceName;

            gpuDeviceName = gpuDeviceName.Replace("(R)", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("(TM)", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("(Microsoft Corporation - WDDM v1.1)", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("(Microsoft Corporation - WDDM 1.1)", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("(Microsoft Corporation - WDDM)", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("Series", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("OpenGL Engine", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("Express Chipset", string.Empty);

            gpuDeviceName = gpuDeviceName.Replace("Family", string.Empty);
            gpuDeviceName = gpuDeviceName.Replace("Graphics", string.Empty);


            Analytics.NewEvent("GPU", 0, gpuDeviceName);

        }

        /// <summary>
        /// Removes the scheme and everything from the last "?" on, so a URL ending in "?id=7" keeps
        /// only host and path. A "?" at index 0 is left alone because the test requires a position
        /// above 0.
        /// </summary>
        string getShortURL(string url)
        {
            url = url.Replace("https://", string.Empty);
            url = url.Replace("http://", string.Empty);

            if (url.LastIndexOf("?") > 0)
            {
                url = url.Substring(0, url.LastIndexOf("?"));
            }

            return url;
        }

        void OnEnable()
        {
            Debug.LogWarning("== HWCHECK ==");

            // Lowercased so the Contains checks below match regardless of case. Each check runs on
            // the result of the ones before it: "intel corporation" becomes "Intel" first, so the
            // "ati" inside "corporation" no longer matches the later test. A vendor that matches
            // nothing is reported in lowercase.
            string gpuVendor = SystemInfo.graphicsDeviceVendor.ToLower();

            if (gpuVendor.Contains("intel"))
                gpuVendor = "Intel";

            if (gpuVendor.Contains("nvidia"))
                gpuVendor = "NVIDIA";

            if (gpuVendor.Contains("ati"))
                gpuVendor = "ATI";

            // AMD is reported under the same "ATI" label.
            if (gpuVendor.Contains("amd"))
                gpuVendor = "ATI";

            Analytics.NewEvent("GPUVendor", 0, gpuVendor);



            // Page URL and embedding source are only reported when running in the web player.
            if (Application.isWebPlayer)
            {
                Analytics.NewEvent("absURL", 0, getShortURL(Application.absoluteURL));
                Analytics.NewEvent("srcVal", 0, getShortURL(Application.srcValue));
            }

            // Buckets are tested from largest down and each return stops at the first match. Both
            // dimensions must reach the threshold, so 1920x1000 is reported as "HDReady" and
            // 1280x700 as "Small".
            if ((Screen.currentResolution.width >= 1920) && ((Screen.currentResolution.height >= 1080)))
            {
                Analytics.NewEvent("ScreenRes", 0, "FullHD");
                return;
            }
            if ((Screen.currentResolution.width >= 1280) && ((Screen.currentResolution.height >= 720)))
            {
                Analytics.NewEvent("ScreenRes", 0, "HDReady");
                return;
            }
            Analytics.NewEvent("ScreenRes", 0, "Small");



        }

        void OnGUI()
        {
            GUI.skin = game.guiSkin;

            NetworkGame.instance.beginWindow(false);

            // A full-screen-height column with flexible space above, below and on both sides
            // centers the panel on screen.
            GUILayout.BeginVertical(GUILayout.Height(Screen.height));

                GUILayout.FlexibleSpace();

                GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
                    GUILayout.FlexibleSpace();
                    _drawHWCheck();
                    GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.FlexibleSpace();

            GUILayout.EndVertical();
            

			NetworkGame.instance.endWindow();
        }


        /// <summary>
        /// Runs every test rather than stopping at the first failure. graphicsShaderLevel is
        /// Unity's shader model times ten, so 30 means shader model 3.0.
        /// </summary>
        bool hasMinRequirements()
        {
            bool result = true;

            if (SystemInfo.graphicsShaderLevel < 30)
            {
                result = false;
            }

            // Reads the path the main camera actually uses, so a camera set to deferred lighting
            // on hardware that cannot run it fails here.
            bool camDeferred = (Camera.main.actualRenderingPath == RenderingPath.DeferredLighting);
            if (!camDeferred)
            {
                result = false;
            }

            if (!SystemInfo.supportsShadows)
                result = false;

            if (!SystemInfo.supportsImageEffects)
                result = false;

            if (!SystemInfo.supportsRenderTextures)
                result = false;

            return result;
        }

        /// <summary>
        /// Always true, so the GPU line in the panel is never tinted red.
        /// </summary>
        bool supportedVideoCard
        {
            get
            {
                return true;
            }
        }

        void _drawHWCheck()
        {
            // Checked on every OnGUI pass; returning before any BeginVertical keeps layout groups
            // balanced when the state switches away.
            if (hasMinRequirements())
            {
                game.useState("logo");
                return;
            }

            GUILayoutOption[] options = new GUILayoutOption[]{
                GUILayout.Width(400),
                GUILayout.Height(280)
            };

            GUILayout.BeginVertical("Panel", options);
                GUILayout.Label("Checking minimum system requirements", "Panel header dark");

                GUILayout.FlexibleSpace();

                GUILayout.BeginVertical("Panel body");

                // Each check sets the tint to red on failure and resets it to white after its
                // label, so one failure does not color the lines that follow.
                if(!supportedVideoCard)
                    GUI.color = Color.red;

                GUILayout.Label("GPU: " + SystemInfo.graphicsDeviceName, "Paragraph");
                GUI.color = Color.white;

                GUILayout.Space(20);

                if (SystemInfo.graphicsShaderLevel < 30)
                    GUI.color = Color.red;

                GUILayout.Label("Shader model: " + SystemInfo.graphicsShaderLevel, "Paragraph");
                GUI.color = Color.white;

                bool camDeferred = (Camera.main.actualRenderingPath == RenderingPath.DeferredLighting);
                if (!camDeferred)
                    GUI.color = Color.red;

                GUILayout.Label("Deferred rendering: " + camDeferred, "Paragraph");
                GUI.color = Color.white;

                if (!SystemInfo.supportsShadows)
                    GUI.color = Color.red;

                GUILayout.Label("Shadows: " + SystemInfo.supportsShadows, "Paragraph");
                GUI.color = Color.white;

                if (!SystemInfo.supportsImageEffects)
                    GUI.color = Color.red;

                GUILayout.Label("Image effects: " + SystemInfo.supportsImageEffects, "Paragraph");
                GUI.color = Color.white;

                if (!SystemInfo.supportsRenderTextures)
                    GUI.color = Color.red;

                GUILayout.Label("Render textures: " + SystemInfo.supportsRenderTextures, "Paragraph");
                GUI.color = Color.white;

                GUILayout.Space(20);

                // Shown unconditionally, because this part of the panel is only reached after a
                // check has failed.
                GUI.color = Color.red;
                GUILayout.Label("Your system doesn't meet the minimum requirements to run the game.", "Paragraph");
                GUI.color = Color.white;

                GUILayout.Space(20);

                GUILayout.BeginHorizontal();

                GUILayout.FlexibleSpace();
                if (UI.LayoutButton("Quit", "button", GUILayout.Width(100)))
                {
                    NetworkGame.instance._mustQuit = true;
                }
                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();

                GUILayout.FlexibleSpace();


                GUILayout.EndVertical();
            
            GUILayout.EndVertical();
            
        }
    }

}
