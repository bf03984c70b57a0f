/*
 * Draws a centred caption along the bottom edge of the screen with a one-pixel black outline, and
 * recomputes the layout only when the screen size changes. drawGUI makes GUI calls, so it works
 * only when called during a GUI event.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class Watermark : MonoBehaviour {
		public GUIStyle style_website;

		Rect watermarkRect = new Rect(0f,0f,300f,17f);

		Rect bgRect1 = new Rect(0f,0f,0f,0f);
		Rect bgRect2 = new Rect(0f,0f,0f,0f);
		Rect bgRect3 = new Rect(0f,0f,0f,0f);
		Rect bgRect4 = new Rect(0f,0f,0f,0f);

		string text;

		public RENNOTIA.UniPatcher.VersionInfo versionInfoPrefab;

		/// <summary>
		/// lastW and lastH start at 0, so the first drawGUI call runs the layout step.
		/// </summary>
		int lastW,lastH;

		// Use this for initialization
		void Start () {
			// On a dedicated server the component disables itself before the caption text is
			// built.
			if(Game.instance != null && Config.dedicated_server_active)
			{
				enabled = false;
				return;
			}

			text = "Of Guards And Thieves (beta r"+versionInfoPrefab.revisionNumber+"."+versionInfoPrefab.micro+")       www.game.example";
		}


		void _onScreenSizeChanged()
		{
			lastW = Screen.width;
			lastH = Screen.height;

			// Example: on a 1920x1080 screen the 300x17 rect sits at x=810, y=1063.
			watermarkRect.y = Screen.height - watermarkRect.height;
			watermarkRect.x = (Screen.width - watermarkRect.width)/2;

			
			// Four copies, each shifted one pixel diagonally, are drawn in black underneath to
			// form the outline.
			bgRect1 = watermarkRect;
			bgRect1.x += 1;
			bgRect1.y += 1;
			
			bgRect2 = watermarkRect;
			bgRect2.x -= 1;
			bgRect2.y += 1;
			
			bgRect3 = watermarkRect;
			bgRect3.x += 1;
			bgRect3.y -= 1;
			
			bgRect4 = watermarkRect;
			bgRect4.x -= 1;
			bgRect4.y -= 1;
		}
		
		public void drawGUI () {

	
			if(Game.instance != null)
			{
				if(Game.instance.noHUDMode)return;
			}

				
			if(lastW != Screen.width || lastH != Screen.height)
			{
				_onScreenSizeChanged();
			}
			


			// The black copies are drawn first so the grey label paints over them, and the colour
			// is reset to white afterwards for any later GUI code.
			GUI.color = Color.black;
			GUI.Label(bgRect1, text, style_website);
			GUI.Label(bgRect2, text, style_website);
			GUI.Label(bgRect3, text, style_website);
			GUI.Label(bgRect4, text, style_website);
			GUI.color = Color.grey;		
			GUI.Label(watermarkRect, text, style_website);
			GUI.color = Color.white;
		}
	}
}
