using UnityEngine;
using RENNOTIA.OGAT;

namespace RENNOTIA.UniPatcher
{
    /// <summary>
    /// Patcher screen holding the updater, watermark and firewall references plus the styles used
    /// to draw progress and the start button.
    /// </summary>
    public class UpdaterUI : MonoBehaviour
    {
        // Updater ref
        Updater _updater;
        Watermark _watermark;

        // Graphics
        public GUISkin guiSkin; // The default skin
        public Texture2D gameBackground; // Title background image

        // Styles
        public GUIStyle style_progressMsg;
        public GUIStyle style_progressBG;
        public GUIStyle style_progressFG;
        public GUIStyle style_startGame;
        public Texture2D charactersTex; // Title characters image
        public float charScaling = 0.5f; // Characters image scaling
        public Vector2 charOffset = Vector2.zero; // Characters image offset
        public GUIStyle style_message;

        // Firewall check
        Firewall _firewall;

        // First frame
        void Start()
        {
            // Loads the "_main" scene on the first frame, so this screen hands straight over to
            // the game.
            Application.LoadLevel( "_main" );
        }
    }
}
