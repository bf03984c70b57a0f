// Stand-in for the engine's IMGUI event handling: records the controls drawn each frame and takes the host's clicks and typing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static class GUIHost
	{
		public class Control
		{
			/// <summary>"label", "box", "button", "toggle", "field", "password" or "slider".</summary>
			public string Kind;
			/// <summary>Caption without rich-text tags; "[img]name" for an image only; "{style}" for a button with neither.
			/// For fields the text shown (masked for passwords).</summary>
			public string Text;
			/// <summary>Toggle "true"/"false", field text (masked for passwords), slider value; else null.</summary>
			public string Value;
			public bool Enabled;
			/// <summary>Name given with GUI.SetNextControlName, or null.</summary>
			public string Name;
			public string Style;
			public string Tooltip;
			/// <summary>Order among the frame's text fields, or among its sliders (0, 1, ...); -1 for other controls.</summary>
			public int Index = -1;
			/// <summary>For labels and boxes: the text as the game drew it, rich-text tags kept.</summary>
			public string Raw;
		}

		static List<Control> s_Controls = new List<Control>();
		static List<Control> s_Current = new List<Control>();

		// Clicks: resolved against the last completed frame (caption, occurrence of that caption), applied in the coming one.
		static List<KeyValuePair<string, int>> s_PendingClicks = new List<KeyValuePair<string, int>>();
		static List<KeyValuePair<string, int>> s_ActiveClicks = new List<KeyValuePair<string, int>>();
		static readonly Dictionary<string, int> s_Seen = new Dictionary<string, int>();

		// Typing: delivered once, the next frame the field is drawn enabled.
		static readonly Dictionary<string, string> s_TypeByName = new Dictionary<string, string>();
		static readonly Dictionary<int, string> s_TypeByIndex = new Dictionary<int, string>();
		static int s_FieldIndex;

		// Sliders: a value set by the host, taken once, the next frame the slider is drawn enabled.
		static readonly Dictionary<int, float> s_SlideByIndex = new Dictionary<int, float>();
		static int s_SliderIndex;

		internal static string s_NextControlName;
		internal static string s_FocusedControl = "";
		internal static string s_Tooltip = "";

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.BeforeGUI += _beginFrame;
			Engine.AfterGUI += _endFrame;
			Engine.ResetHooks += _reset;
		}

		// ---- host API ----

		/// <summary>The controls recorded in the last completed frame.</summary>
		public static List<Control> Controls { get { return s_Controls; } }

		/// <summary>One line per control of the last completed frame, e.g. "[button] Login", "[field:username] abc".</summary>
		public static string Screen()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Control c in s_Controls)
			{
				string kind = c.Kind;
				if (c.Kind == "field" || c.Kind == "password")
					kind = c.Kind + ":" + (c.Name ?? c.Index.ToString(CultureInfo.InvariantCulture));
				else if (c.Kind == "slider")
					kind = "slider:" + c.Index.ToString(CultureInfo.InvariantCulture);
				else if (c.Kind == "toggle")
					kind = c.Value == "true" ? "toggle x" : "toggle -";
				if (!c.Enabled) kind += " disabled";
				sb.Append('[').Append(kind).Append("] ").Append((c.Text ?? "").Replace("\r", "").Replace("\n", " / ")).Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>Clicks (several may be queued), in the coming frame, the first enabled button/toggle of the last frame whose text equals the caption,
		/// else the first whose text contains it. False (nothing happens) if the last frame shows none.</summary>
		public static bool Click(string caption)
		{
			if (caption == null) return false;
			Control hit = null;
			foreach (Control c in s_Controls)
				if (_clickable(c) && c.Enabled && c.Text == caption) { hit = c; break; }
			if (hit == null)
				foreach (Control c in s_Controls)
					if (_clickable(c) && c.Enabled && c.Text.Contains(caption)) { hit = c; break; }
			if (hit == null) return false;
			int occ = 0;
			foreach (Control c in s_Controls)
			{
				if (c == hit) break;
				if (_clickable(c) && c.Text == hit.Text) occ++;
			}
			s_PendingClicks.Add(new KeyValuePair<string, int>(hit.Text, occ));
			return true;
		}

		/// <summary>Sets what a TextField/PasswordField returns from the coming frame on: by the name given with
		/// GUI.SetNextControlName, or by its order ("0", "1", ...) among the frame's text fields.</summary>
		public static void Type(string nameOrIndex, string text)
		{
			int idx;
			if (int.TryParse(nameOrIndex, NumberStyles.None, CultureInfo.InvariantCulture, out idx))
				s_TypeByIndex[idx] = text ?? "";
			else
				s_TypeByName[nameOrIndex ?? ""] = text ?? "";
		}

		/// <summary>Drags the slider at this order among the frame's sliders ("0", "1", ...) to the value (kept within its range),
		/// from the coming frame on.</summary>
		public static void Slide(int index, float value)
		{
			s_SlideByIndex[index] = value;
		}

		/// <summary>True if a control of the last completed frame has this text (or contains it).</summary>
		public static bool Has(string caption)
		{
			if (caption == null) return false;
			foreach (Control c in s_Controls)
				if (c.Text != null && c.Text.Contains(caption)) return true;
			return false;
		}

		// ---- recorder (called by GUI / GUILayout) ----

		static bool _clickable(Control c)
		{
			return c.Kind == "button" || c.Kind == "toggle";
		}

		static readonly Regex s_Tags = new Regex("</?(color|b|i|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

		internal static string _plain(string text)
		{
			if (string.IsNullOrEmpty(text)) return "";
			return s_Tags.Replace(text, "");
		}

		static string _caption(GUIContent content)
		{
			if (content == null) return "";
			string t = _plain(content.text);
			if (t.Length == 0 && content.image != null) return "[img]" + content.image.name;
			return t;
		}

		static string _styleName(GUIStyle style)
		{
			return style == null ? "" : style.name;
		}

		static Control _add(string kind, string text, string value, GUIStyle style, string tooltip)
		{
			Control c = new Control();
			c.Kind = kind;
			c.Text = text;
			c.Value = value;
			c.Enabled = GUI.enabled;
			c.Name = s_NextControlName;
			c.Style = _styleName(style);
			c.Tooltip = tooltip ?? "";
			s_NextControlName = null;
			s_Current.Add(c);
			return c;
		}

		internal static void _label(string kind, GUIContent content, GUIStyle style)
		{
			string t = _caption(content);
			if (t.Length == 0)
			{
				s_NextControlName = null;
				return;
			}
			_add(kind, t, null, style, content == null ? null : content.tooltip).Raw = content.text;
		}

		// A button: true when this is the control the host clicked.
		internal static bool _button(GUIContent content, GUIStyle style)
		{
			string t = _caption(content);
			if (t.Length == 0) t = "{" + _styleName(style) + "}";
			Control c = _add("button", t, null, style, content == null ? null : content.tooltip);
			return _hit(c);
		}

		internal static bool _toggle(bool value, GUIContent content, GUIStyle style)
		{
			string t = _caption(content);
			if (t.Length == 0) t = "{" + _styleName(style) + "}";
			Control c = _add("toggle", t, value ? "true" : "false", style, content == null ? null : content.tooltip);
			return _hit(c) ? !value : value;
		}

		static bool _hit(Control c)
		{
			int occ;
			s_Seen.TryGetValue(c.Text, out occ);
			s_Seen[c.Text] = occ + 1;
			if (!c.Enabled) return false;
			int i = s_ActiveClicks.IndexOf(new KeyValuePair<string, int>(c.Text, occ));
			if (i < 0) return false;
			s_ActiveClicks.RemoveAt(i);
			if (c.Tooltip.Length > 0) s_Tooltip = c.Tooltip;
			return true;
		}

		internal static string _textField(string text, int maxLength, char maskChar, bool password, GUIStyle style)
		{
			if (text == null) text = "";
			int index = s_FieldIndex++;
			string name = s_NextControlName;
			if (GUI.enabled)
			{
				string typed;
				if (name != null && s_TypeByName.TryGetValue(name, out typed))
				{
					s_TypeByName.Remove(name);
					s_FocusedControl = name;
					text = typed;
				}
				else if (s_TypeByIndex.TryGetValue(index, out typed))
				{
					s_TypeByIndex.Remove(index);
					text = typed;
				}
				if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			}
			string shown = password ? new string(maskChar, text.Length) : text;
			Control c = _add(password ? "password" : "field", shown, shown, style, null);
			c.Index = index;
			return text;
		}

		internal static float _slider(float value, float leftValue, float rightValue, GUIStyle style)
		{
			int index = s_SliderIndex++;
			float dragged;
			if (GUI.enabled && s_SlideByIndex.TryGetValue(index, out dragged))
			{
				s_SlideByIndex.Remove(index);
				value = Math.Min(Math.Max(dragged, Math.Min(leftValue, rightValue)), Math.Max(leftValue, rightValue));
			}
			string v = value.ToString("0.###", CultureInfo.InvariantCulture);
			_add("slider", v, v, style, null).Index = index;
			return value;
		}

		// ---- frame ----

		static void _beginFrame()
		{
			s_Current = new List<Control>();
			s_Seen.Clear();
			s_FieldIndex = 0;
			s_SliderIndex = 0;
			s_NextControlName = null;
			s_Tooltip = "";
			s_ActiveClicks = s_PendingClicks;
			s_PendingClicks = new List<KeyValuePair<string, int>>();
			GUI._beginFrame();
			GUIUtility._beginFrame();
			Event._beginFrame();
		}

		static void _endFrame()
		{
			s_Controls = s_Current;
			s_ActiveClicks.Clear();
		}

		static void _reset()
		{
			s_Controls = new List<Control>();
			s_Current = new List<Control>();
			s_PendingClicks.Clear();
			s_ActiveClicks.Clear();
			s_Seen.Clear();
			s_TypeByName.Clear();
			s_TypeByIndex.Clear();
			s_FieldIndex = 0;
			s_SlideByIndex.Clear();
			s_SliderIndex = 0;
			s_NextControlName = null;
			s_FocusedControl = "";
			s_Tooltip = "";
			GUI._reset();
			GUIUtility._reset();
			Event._reset();
		}
	}
}
