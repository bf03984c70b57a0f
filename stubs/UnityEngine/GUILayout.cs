// Stand-in for UnityEngine.GUILayout (automatic-layout IMGUI: controls are recorded by GUIHost, groups only nest).
namespace UnityEngine
{
	public class GUILayout
	{
		static GUIStyle _style(string name) { return GUI.skin.GetStyle(name); }

		// ---- Label ----
		public static void Label(string text, params GUILayoutOption[] options) { GUIHost._label("label", new GUIContent(text), _style("label")); }
		/// <summary>
		/// Every GUILayoutOption argument in this stub is ignored; Unity uses them to size the
		/// control.
		/// </summary>
		public static void Label(Texture image, params GUILayoutOption[] options) { GUIHost._label("label", new GUIContent(image), _style("label")); }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { GUIHost._label("label", content, _style("label")); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUIHost._label("label", new GUIContent(text), style); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { GUIHost._label("label", new GUIContent(image), style); }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUIHost._label("label", content, style); }

		// ---- Button ----
		public static bool Button(string text, params GUILayoutOption[] options) { return GUIHost._button(new GUIContent(text), _style("button")); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return GUIHost._button(new GUIContent(image), _style("button")); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUIHost._button(content, _style("button")); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._button(new GUIContent(text), style); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._button(new GUIContent(image), style); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._button(content, style); }

		// ---- Toggle ----
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUIHost._toggle(value, new GUIContent(text), _style("toggle")); }
		public static bool Toggle(bool value, Texture image, params GUILayoutOption[] options) { return GUIHost._toggle(value, new GUIContent(image), _style("toggle")); }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return GUIHost._toggle(value, content, _style("toggle")); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._toggle(value, new GUIContent(text), style); }
		public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._toggle(value, new GUIContent(image), style); }
		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._toggle(value, content, style); }

		// ---- TextField / PasswordField ----
		public static string TextField(string text, params GUILayoutOption[] options) { return GUIHost._textField(text, -1, '\0', false, _style("textfield")); }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUIHost._textField(text, maxLength, '\0', false, _style("textfield")); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._textField(text, -1, '\0', false, style); }
		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._textField(text, maxLength, '\0', false, style); }

		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return GUIHost._textField(password, -1, maskChar, true, _style("textfield")); }
		public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) { return GUIHost._textField(password, maxLength, maskChar, true, _style("textfield")); }
		public static string PasswordField(string password, char maskChar, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._textField(password, -1, maskChar, true, style); }
		public static string PasswordField(string password, char maskChar, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return GUIHost._textField(password, maxLength, maskChar, true, style); }

		// ---- HorizontalSlider ----
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return GUIHost._slider(value, leftValue, rightValue, _style("horizontalslider"));
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
		{
			// Unity draws the thumb with the thumb style; here that style is ignored.
			return GUIHost._slider(value, leftValue, rightValue, slider);
		}

		// ---- spacing ----
		public static void Space(float pixels) { }
		/// <summary>
		/// Unity reserves room in the current layout group; both spacing calls do nothing here.
		/// </summary>
		public static void FlexibleSpace() { }

		// ---- groups (they only nest) ----
		public static void BeginArea(Rect screenRect) { }
		/// <summary>
		/// Unity draws the text or style as the area's background; here nothing is recorded, and
		/// Begin and End calls of any group are not checked for pairing, which Unity reports as an
		/// error.
		/// </summary>
		public static void BeginArea(Rect screenRect, string text) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
		public static void EndArea() { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }

		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		/// <summary>
		/// Unity returns the position after the user scrolls; here the argument comes back
		/// unchanged, and the show flags and style are ignored.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		// ---- options ----
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }
	}
}
