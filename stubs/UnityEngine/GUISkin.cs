// Stand-in for UnityEngine.GUISkin (a set of IMGUI styles by name; a style missing from it is made on demand).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUISkin : ScriptableObject
	{
		readonly Dictionary<string, GUIStyle> _styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		public GUIStyle GetStyle(string styleName)
		{
			if (styleName == null) styleName = "";
			GUIStyle s;
			if (!_styles.TryGetValue(styleName, out s))
			{
				s = new GUIStyle();
				s.name = styleName;
				_styles[styleName] = s;
			}
			return s;
		}

		public GUIStyle FindStyle(string styleName)
		{
			return GetStyle(styleName);
		}
	}
}
