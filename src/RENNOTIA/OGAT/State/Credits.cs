/*
 * Shows the credits screen: OnGUI sets the skin, opens the shared window, draws the credit labels
 * and the shared footer, and closes the window.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	public class Credits : StateBase
	{
		public Credits() {}

		/// <summary>
		/// Stops any coroutines still running on this component when it is disabled.
		/// </summary>
		private void OnDisable()
		{
			StopAllCoroutines();
		}

		public override void OnEnterState(string prevStateName) {}
		public override void OnExitState(string nextStateName) {}
		
		void OnGUI()
		{
            GUI.skin = game.guiSkin;
			
			NetworkGame.instance.beginWindow(true);
			
			_drawCredits();
			
			NetworkGame.instance.drawFooter();
			
			NetworkGame.instance.endWindow();
		}
		
		/// <summary>
		/// Lays out a title, then a centred column of two-label rows, with the left style for the
		/// name and the right style for the role. 40-pixel spaces split the rows into groups.
		/// </summary>
		void _drawCredits()
		{
			GUILayout.FlexibleSpace();
			
			// The title uses the same highlight color tag as the other screens, so the "Credits
			// title" style needs rich text for it to render.
			GUILayout.Label(string.Format("<color={0}>{1} (c) 2013-2015 Northgate Studio</color>", "#d57801", "Of Guards And Thieves"), "Credits title");
			
				// Flexible spaces on both sides centre the column horizontally.
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
		
				GUILayout.BeginVertical();
			
					GUILayout.Space(40);
					
					GUILayout.Label("Handcrafted by", "Credits title");
					
					GUILayout.BeginHorizontal();
						GUILayout.Label( "Dana Whitfield",        "Credits author left");
						GUILayout.Label( "Programming, game design", "Credits author right");
					GUILayout.EndHorizontal();
					
					GUILayout.BeginHorizontal();
						GUILayout.Label( "Rowan Ellery",          "Credits author left");
						GUILayout.Label( "2D/3D art, game design", "Credits author right");
					GUILayout.EndHorizontal();
					
					GUILayout.Space(40);
					
					GUILayout.BeginHorizontal();
						GUILayout.Label( "Freesound.org",     "Credits author left");
						GUILayout.Label( "Sound effects",          "Credits author right");
					GUILayout.EndHorizontal();
					
					GUILayout.BeginHorizontal();
						GUILayout.Label( "FreeSFX.co.uk",     "Credits author left");
						GUILayout.Label( "Sound effects",          "Credits author right");
					GUILayout.EndHorizontal();
					
					GUILayout.BeginHorizontal();
						GUILayout.Label( "incompetech.com",   "Credits author left");
						GUILayout.Label( "Music",          "Credits author right");
					GUILayout.EndHorizontal();
				
				GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
				
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
		}
	}
}
