// Stand-in for UnityEngine.Input / KeyCode (keyboard, mouse and axes as the host says they are held or pressed this frame).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		F13 = 294,
		F14 = 295,
		F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightApple = 309,
		LeftApple = 310,
		LeftWindows = 311,
		RightWindows = 312,
		AltGr = 313,
		Help = 315,
		Print = 316,
		SysReq = 317,
		Break = 318,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Mouse3 = 326,
		Mouse4 = 327,
		Mouse5 = 328,
		Mouse6 = 329,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly List<KeyCode> s_Down = new List<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		// Host requests, applied at the start of the coming frame.
		static readonly List<KeyCode> s_PendingPress = new List<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> s_PendingHeld = new List<KeyValuePair<KeyCode, bool>>();
		// Keys pressed with Press: released at the start of the frame after next.
		static readonly List<KeyCode> s_ReleaseNext = new List<KeyCode>();
		static readonly List<KeyCode> s_ReleaseNow = new List<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Vector3 s_MousePosition;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.FrameStart += _frameStart;
			Engine.FrameEnd += _frameEnd;
			Engine.ResetHooks += _reset;
		}

		// ---- host side ----

		/// <summary>The key goes down in the coming frame, is held that frame and goes up in the frame after.</summary>
		public static void Press(KeyCode key) { s_PendingPress.Add(key); }

		/// <summary>From the coming frame on the key is held (true) or released (false).</summary>
		public static void SetHeld(KeyCode key, bool held) { s_PendingHeld.Add(new KeyValuePair<KeyCode, bool>(key, held)); }

		public static void PressMouse(int button) { Press(_mouseKey(button)); }

		public static void SetMouseHeld(int button, bool held) { SetHeld(_mouseKey(button), held); }

		public static void SetMousePosition(Vector3 position) { s_MousePosition = position; }

		/// <summary>The value GetAxis returns for the name until changed.</summary>
		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		// ---- game side ----

		public static Vector3 mousePosition { get { return s_MousePosition; } }

		public static bool anyKeyDown { get { return s_Down.Count > 0; } }

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

		public static bool GetMouseButton(int button) { return GetKey(_mouseKey(button)); }

		public static bool GetMouseButtonDown(int button) { return GetKeyDown(_mouseKey(button)); }

		public static bool GetMouseButtonUp(int button) { return GetKeyUp(_mouseKey(button)); }

		/// <summary>
		/// Unity smooths keyboard axes by their gravity and sensitivity and throws an
		/// ArgumentException for an axis name not set up in the project; this stub jumps straight
		/// between -1, 0 and 1 from WASD and the arrow keys, returns 0 for any other name and lets
		/// SetAxis override either.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float v;
			if (s_Axes.TryGetValue(axisName, out v)) return v;
			if (axisName == "Horizontal")
				return (_held(KeyCode.D, KeyCode.RightArrow) ? 1f : 0f) - (_held(KeyCode.A, KeyCode.LeftArrow) ? 1f : 0f);
			if (axisName == "Vertical")
				return (_held(KeyCode.W, KeyCode.UpArrow) ? 1f : 0f) - (_held(KeyCode.S, KeyCode.DownArrow) ? 1f : 0f);
			return 0f;
		}

		// ---- internals ----

		static KeyCode _mouseKey(int button) { return (KeyCode)((int)KeyCode.Mouse0 + button); }

		static bool _held(KeyCode a, KeyCode b) { return s_Held.Contains(a) || s_Held.Contains(b); }

		static void _goDown(KeyCode key)
		{
			if (!s_Down.Contains(key)) s_Down.Add(key);
			s_Held.Add(key);
		}

		static void _goUp(KeyCode key)
		{
			if (s_Held.Remove(key)) s_Up.Add(key);
		}

		// First keyboard key (not a mouse button) that went down this frame, for Event.current.
		internal static KeyCode _firstKeyDown()
		{
			foreach (KeyCode k in s_Down)
			{
				if (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) return k;
			}
			return KeyCode.None;
		}

		static void _frameStart()
		{
			foreach (KeyCode k in s_ReleaseNow) _goUp(k);
			s_ReleaseNow.Clear();
			foreach (KeyCode k in s_PendingPress)
			{
				if (!s_Held.Contains(k)) s_ReleaseNext.Add(k);
				_goDown(k);
			}
			s_PendingPress.Clear();
			foreach (KeyValuePair<KeyCode, bool> p in s_PendingHeld)
			{
				if (p.Value)
				{
					if (!s_Held.Contains(p.Key)) _goDown(p.Key);
					s_ReleaseNext.Remove(p.Key);
				}
				else
				{
					_goUp(p.Key);
				}
			}
			s_PendingHeld.Clear();
		}

		static void _frameEnd()
		{
			s_Down.Clear();
			s_Up.Clear();
			s_ReleaseNow.AddRange(s_ReleaseNext);
			s_ReleaseNext.Clear();
		}

		static void _reset()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_PendingPress.Clear();
			s_PendingHeld.Clear();
			s_ReleaseNext.Clear();
			s_ReleaseNow.Clear();
			s_Axes.Clear();
			s_MousePosition = Vector3.zero;
		}
	}
}
