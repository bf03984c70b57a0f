// Stand-in for UnityEngine.GUI (immediate-mode GUI: nothing is drawn, the controls are recorded by GUIHost).
namespace UnityEngine
{
	public class GUI
	{
		static GUISkin s_DefaultSkin;
		static GUISkin s_Skin;

		public static Color color = Color.white;
		public static bool enabled = true;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null) s_Skin = _defaultSkin();
				return s_Skin;
			}
			set { s_Skin = value; }
		}

		/// <summary>The tooltip of the control the host clicked this frame, else "".</summary>
		public static string tooltip
		{
			// Unity's GUI.tooltip follows the control under the mouse; here only a host click sets
			// it, and it is emptied at each frame start.
			get { return GUIHost.s_Tooltip; }
			set { GUIHost.s_Tooltip = value ?? ""; }
		}

		static GUISkin _defaultSkin()
		{
			if (s_DefaultSkin == null)
			{
				s_DefaultSkin = new GUISkin();
				s_DefaultSkin.name = "GameSkin";
			}
			return s_DefaultSkin;
		}

		static GUIStyle _style(string name) { return skin.GetStyle(name); }

		// ---- Label ----
		public static void Label(Rect position, string text) { GUIHost._label("label", new GUIContent(text), _style("label")); }
		/// <summary>
		/// Unity draws these at position; every Label and Box here ignores it, and empty text with
		/// no image records nothing.
		/// </summary>
		public static void Label(Rect position, Texture image) { GUIHost._label("label", new GUIContent(image), _style("label")); }
		public static void Label(Rect position, GUIContent content) { GUIHost._label("label", content, _style("label")); }
		public static void Label(Rect position, string text, GUIStyle style) { GUIHost._label("label", new GUIContent(text), style); }
		public static void Label(Rect position, Texture image, GUIStyle style) { GUIHost._label("label", new GUIContent(image), style); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { GUIHost._label("label", content, style); }

		// ---- Box ----
		public static void Box(Rect position, string text) { GUIHost._label("box", new GUIContent(text), _style("box")); }
		public static void Box(Rect position, Texture image) { GUIHost._label("box", new GUIContent(image), _style("box")); }
		public static void Box(Rect position, GUIContent content) { GUIHost._label("box", content, _style("box")); }
		public static void Box(Rect position, string text, GUIStyle style) { GUIHost._label("box", new GUIContent(text), style); }
		public static void Box(Rect position, Texture image, GUIStyle style) { GUIHost._label("box", new GUIContent(image), style); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { GUIHost._label("box", content, style); }

		// ---- Button ----
		public static bool Button(Rect position, string text) { return GUIHost._button(new GUIContent(text), _style("button")); }
		/// <summary>
		/// Unity returns true when the mouse is released over position; here true comes only from a
		/// host click queued in the frame before.
		/// </summary>
		public static bool Button(Rect position, Texture image) { return GUIHost._button(new GUIContent(image), _style("button")); }
		public static bool Button(Rect position, GUIContent content) { return GUIHost._button(content, _style("button")); }
		public static bool Button(Rect position, string text, GUIStyle style) { return GUIHost._button(new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return GUIHost._button(new GUIContent(image), style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return GUIHost._button(content, style); }

		// ---- TextField ----
		public static string TextField(Rect position, string text) { return GUIHost._textField(text, -1, '\0', false, _style("textfield")); }
		public static string TextField(Rect position, string text, int maxLength) { return GUIHost._textField(text, maxLength, '\0', false, _style("textfield")); }
		public static string TextField(Rect position, string text, GUIStyle style) { return GUIHost._textField(text, -1, '\0', false, style); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return GUIHost._textField(text, maxLength, '\0', false, style); }

		// ---- DrawTexture (nothing recorded) ----
		public static void DrawTexture(Rect position, Texture image) { }
		/// <summary>
		/// Unity draws the image into position; these ignore all their arguments.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }

		// ---- focus ----
		public static void SetNextControlName(string name) { GUIHost.s_NextControlName = name; }
		public static string GetNameOfFocusedControl() { return GUIHost.s_FocusedControl; }
		public static void FocusControl(string name) { GUIHost.s_FocusedControl = name ?? ""; }

		// Start of each frame's OnGUI calls: per-pass state back to the engine's defaults.
		internal static void _beginFrame()
		{
			color = Color.white;
			enabled = true;
			matrix = Matrix4x4.identity;
			s_Skin = null;
		}

		internal static void _reset()
		{
			_beginFrame();
			depth = 0;
			s_DefaultSkin = null;
		}
	}
}
