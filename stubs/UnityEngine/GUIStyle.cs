// Stand-in for UnityEngine.GUIStyle (an IMGUI style; holds what is set, sizes text at 8 px a character).
namespace UnityEngine
{
	[System.Serializable]
	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public bool wordWrap;
		public bool richText;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			richText = other.richText;
		}

		public Vector2 CalcSize(GUIContent content)
		{
			string t = content == null ? "" : GUIHost._plain(content.text);
			return new Vector2(8f * t.Length, fontSize > 0 ? fontSize : 16f);
		}

		/// <summary>The style of that name in the current GUI.skin (made on demand, never null).</summary>
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}
	}
}
