// Stand-in for UnityEngine.GUIUtility / GUILayoutUtility / GUILayoutOption / ScaleMode / FocusType / TextEditor (IMGUI helpers; nothing is laid out).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2,
	}

	public enum FocusType
	{
		Native = 0,
		Keyboard = 1,
		Passive = 2,
	}

	public sealed class GUILayoutOption
	{
		internal readonly string type;
		internal readonly object value;

		internal GUILayoutOption(string type, object value)
		{
			this.type = type;
			this.value = value;
		}
	}

	public class TextEditor
	{
		public int pos;
		public int selectPos;

		public void SelectNone()
		{
			selectPos = pos;
		}
	}

	public static class GUIUtility
	{
		static int s_NextControlId;
		static readonly Dictionary<KeyValuePair<Type, int>, object> s_StateObjects = new Dictionary<KeyValuePair<Type, int>, object>();

		public static int hotControl { get; set; }

		public static int keyboardControl { get; set; }

		public static int GetControlID(FocusType focus)
		{
			return ++s_NextControlId;
		}

		public static object GetStateObject(Type t, int controlID)
		{
			KeyValuePair<Type, int> key = new KeyValuePair<Type, int>(t, controlID);
			object o;
			if (!s_StateObjects.TryGetValue(key, out o))
			{
				o = Activator.CreateInstance(t);
				s_StateObjects[key] = o;
			}
			return o;
		}

		/// <summary>
		/// Returns the point unchanged in this stub, unlike Unity, which maps it through GUI.matrix
		/// and the current GUI clip.
		/// </summary>
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
		{
			return screenPoint;
		}

		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Matrix4x4 m = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0f, 0f, angle), Vector3.one);
			Matrix4x4 back = Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one);
			GUI.matrix = m * back * GUI.matrix;
		}

		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
		{
			Matrix4x4 m = Matrix4x4.TRS(pivotPoint, Quaternion.identity, new Vector3(scale.x, scale.y, 1f));
			Matrix4x4 back = Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one);
			GUI.matrix = m * back * GUI.matrix;
		}

		internal static void _beginFrame()
		{
			s_NextControlId = 0;
		}

		internal static void _reset()
		{
			s_NextControlId = 0;
			hotControl = 0;
			keyboardControl = 0;
			s_StateObjects.Clear();
		}
	}

	public static class GUILayoutUtility
	{
		/// <summary>
		/// Always a fixed 100 by 20 rect here, whatever was drawn; Unity gives the rect of the last
		/// layout control.
		/// </summary>
		public static Rect GetLastRect()
		{
			return new Rect(0f, 0f, 100f, 20f);
		}
	}
}
