/*
 * Static immediate-mode GUI helpers shared by the screens, all meant to be called from OnGUI with
 * styles taken from the active skin. The LayoutButton overloads wrap GUILayout.Button and play a
 * click sound on the pass that reports a press. The toggles draw two buttons that both flip a
 * flag. The progress bars scale a foreground label over a background rect, and the int selector
 * steps a value with arrow buttons, then clamps it.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class UI
	{
		/// <summary>
		/// Reused empty options array, so overloads without layout options don't pass a new one on
		/// each call.
		/// </summary>
		private static GUILayoutOption[] nullOpt = new GUILayoutOption[0];
		/// <summary>
		/// Returns the GUILayout.Button result, true only on the event pass the click lands; the
		/// sound plays on that same pass.
		/// </summary>
		public static bool LayoutButton (string text, string styleName)
		{
			bool r = GUILayout.Button(text, styleName, nullOpt);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}

		public static bool LayoutButton (string text, GUIStyle style)
		{
			bool r = GUILayout.Button(text, style, nullOpt);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}

		public static bool LayoutButton (GUIContent cnt, string styleName)
		{
			bool r = GUILayout.Button(cnt, styleName, nullOpt);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}
		
		public static bool LayoutButton (Texture2D img, string styleName)
		{
			bool r = GUILayout.Button(img, styleName, nullOpt);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}
		
		public static bool LayoutButton (string text, string styleName, GUILayoutOption option)
		{
			bool r = GUILayout.Button(text, styleName, option);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}

		public static bool LayoutButton (GUIContent cnt, string styleName, GUILayoutOption option)
		{
			bool r = GUILayout.Button(cnt, styleName, option);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}

		public static bool LayoutButton (string text, string styleName, GUILayoutOption[] options)
		{
			bool r = GUILayout.Button(text, styleName, options);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}

		public static bool LayoutButton (string text, GUIStyle style, GUILayoutOption[] options)
		{
			bool r = GUILayout.Button(text, style, options);
			if (r)
			{
				AudioManager.playClick();
			}
			
			return r;
		}
		
		
		// Toggle
		public static bool LayoutToggle (ref bool val, GUIContent content)
		{
			bool retVal = false;
			GUILayout.BeginHorizontal();
			
			if (GUILayout.Button(content, val ? "Toggle ON" : "Toggle OFF")) {
				val = !val;
				retVal = true;
				AudioManager.playClick();
			}
			
			if (GUILayout.Button(content, "Toggle text")) {
				val = !val;
				retVal = true;
				AudioManager.playClick();
			}
			
			GUILayout.EndHorizontal();
			return retVal;
		}


		// Toggle
		public static bool LayoutToggle (bool val, string text)
		{
			return LayoutToggle(ref val, text);
		}
		
		// Toggle
		public static bool LayoutToggle (ref bool val, string text)
		{
			bool retVal = false;
			GUILayout.BeginHorizontal();
			
			if (GUILayout.Button(String.Empty, val ? "Toggle ON" : "Toggle OFF")) {
				val = !val;
				retVal = true;
				AudioManager.playClick();
			}
			
			if (GUILayout.Button(text, "Toggle text")) {
				val = !val;
				retVal = true;
				AudioManager.playClick();
			}
			
			GUILayout.EndHorizontal();
			return retVal;
		}
		
		
		// Progress bars
		public static void LayoutXPBar(UserProfile prof)
		{
			// Progress is measured within the current level: if level 3 starts at 1000 XP and
			// level 4 at 1500, then 1200 XP gives a span of 500, percent 0.4 and the text Level 3
			// - 1200/1500.
			int curLvl = LevelsProgression.getLevelByXP(prof.xp);
			int curLvlXP = LevelsProgression.getMinXPForLevel(curLvl + 1) - LevelsProgression.getMinXPForLevel(curLvl);
			
			float percent = (float)(prof.xp - LevelsProgression.getMinXPForLevel(curLvl)) / (float)curLvlXP;
			
			int nextXP = LevelsProgression.getMinXPForLevel(curLvl + 1);
			
			float val = percent;
			GUILayout.BeginHorizontal();
			GUILayout.Label(String.Empty, "progress bg");
			// The empty background label reserves the bar's space; its rect is then reused to draw
			// the fill and the text over it.
			Rect r = GUILayoutUtility.GetLastRect();
			float width = r.width;
			
			r.x += 1;
			r.width -= 2;
			// The fill is inset 1 px on each side and never narrower than 5 px, so an empty bar
			// still shows a sliver; width is restored so the text spans the whole bar.
			r.width = Mathf.Max(5, r.width * val);
			GUI.Label(r, String.Empty, "progress fg");
			r.width = width;
			GUI.Label(r, String.Format("Level {0} - {1}/{2}", curLvl, prof.xp, nextXP), "progress text");
			GUILayout.EndHorizontal();
		}
		
		public static void LayoutProgressbar(string textDescription, float val, float max, bool isPercent = true, bool noMax = false)
		{
			// A val of zero forces 0, so val 0 with max 0 yields 0, not NaN. For example val 30
			// and max 120 give 0.25, shown as 25% or 30/120.
			float nVal = val / max;
			if (val == 0) {
				nVal = 0;
			}
			
			GUILayout.BeginHorizontal();
			GUILayout.Label(textDescription, "progress label", GUILayout.Width(170));
			GUILayout.Label(String.Empty, "progress bg");
			
			Rect r = GUILayoutUtility.GetLastRect();
			float width = r.width;
			
			r.x += 1;
			r.width -= 2;
			r.width = Mathf.Max(5, r.width * nVal);
			GUI.Label(r, String.Empty, "progress fg");
			r.width = width;
			
			// isPercent wins over noMax, which only applies when isPercent is false.
			if (isPercent) {
				GUI.Label(r, String.Format("{0}%", (int)(nVal * 100)), "progress text");
			} else {
				if (noMax) {
					GUI.Label(r, String.Format("{0}", (int)val), "progress text");
				} else {
					GUI.Label(r, String.Format("{0}/{1}", (int)val, (int)max), "progress text");
				}
			}
			
			GUILayout.EndHorizontal();
		}
		
		/// <summary>
		/// The description fills the given rect; the bar starts 140 px to its right and is 100 px
		/// wide, so the fill is at most 98 px.
		/// </summary>
		public static void Progressbar(Rect r, string textDescription, float val, float max, bool isPercent)
		{
			float nVal = val / max;
			if (val == 0) {
				nVal = 0;
			}
			
			GUI.Label(r, textDescription, "Mini label");
			r.x += 140;
			r.width = 100;
			GUI.Label(r, String.Empty, "progress bg");
			float width = r.width;
			
			r.x += 1;
			r.width -= 2;
			r.width = Mathf.Max(5, r.width * nVal);
			GUI.Label(r, String.Empty, "progress fg");
			r.width = width;
			
			if (isPercent) {
				GUI.Label(r, String.Format("{0}%", (int)(nVal * 100)), "progress text");
			} else {
				GUI.Label(r, String.Format("{0}/{1}", (int)val, (int)max), "progress text");
			}
		}
		
		/// <summary>
		/// Returns the new value, which the caller must store. It is clamped to [min, max] after
		/// the buttons run, so with max 10 a click on &gt; at 10 gives 11, then 10. minText
		/// replaces the number whenever val equals min.
		/// </summary>
		public static int LayoutIntSelector(string text, int val, int min, int max, string minText)
		{
			GUILayout.BeginHorizontal( GUILayout.MinWidth(270) );
			
			GUILayout.Space(5);
			GUILayout.Label(text, "Paragraph", GUILayout.Width(100));
			
			GUILayout.BeginHorizontal("IntSel bg");
			if (GUILayout.Button("<", "IntSel Dec")) {
				val--;
				AudioManager.playClick();
			}
			
			if (val == min) {
				GUILayout.Label(minText, "IntSel Text");
			} else {
				GUILayout.Label(val.ToString(), "IntSel Text");
			}
			
			if (GUILayout.Button(">", "IntSel Inc")) {
				val++;
				AudioManager.playClick();
			}
			GUILayout.EndHorizontal();
			
			GUILayout.EndHorizontal();
			
			val = Mathf.Clamp(val, min, max);
			return val;
		}
	}
}
