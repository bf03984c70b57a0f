/*
 * Shows a server-statistics screen. An update button asks the first network settings entry for
 * fresh server info. Below the window a bar chart plots that entry's history lists: for each
 * sample a grey bar gives the playersHistory count and a white bar drawn over it the inGameHistory
 * count. Hovering a bar prints its player count under the chart.
 */
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	public class Stats : StateBase
	{
		public Texture2D tex_white;
		public Texture2D tex_grey;
		public Color graphColor = Color.blue;
		/// <summary>
		/// Count drawn at full graph height; a bar's height is count / 200 * 400 px.
		/// </summary>
		private int maxPlayers = 200;
		
		public override void OnEnterState(string prevStateName)
		{
		
		}
		
		public override void OnExitState(string nextStateName)
		{
		
		}
		
		
		private void OnGUI()
		{
			NetSettings set = Game.instance.netSettings[0];
			GUI.skin = game.guiSkin;
			
			NetworkGame.instance.beginWindow(true);
			
			GUILayout.BeginHorizontal();
			
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical(GUILayout.Width(500));
				
				if ( UI.LayoutButton( "update", "button" ) ) {
					set.askServerInfo(this);
				}
				
			
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			NetworkGame.instance.drawFooter();
			
			
			NetworkGame.instance.endWindow();
			
			
			// The tint applies to every texture drawn until it is reset to white at the end.
			GUI.color = graphColor;
			float zoom = 3;
			
			Rect labelRect = new Rect( 0, 0, 300, 100 );
			Vector2 mousePos = Input.mousePosition;
			mousePos.y = Screen.height - mousePos.y;
			
			Rect graphRect = new Rect(10, 400, zoom, 0);
			
			// 3 px per bar times 288 samples gives 864 px; every x is offset by half of screen
			// width minus 864 to centre the strip.
			int dataWidth = ( (int)graphRect.width * 96*3 );
			for (int i=0;i<set.playersHistory.Count;i++)
			{
				if (i >= set.playersHistory.Count)
					continue;
				
				int num = set.playersHistory[i];
				
				graphRect.x = graphRect.width * i;
				graphRect.x += ( Screen.width - dataWidth ) / 2;
				// Bars grow upward from y = 550; for example 50 players gives 50/200*400 = 100 px,
				// spanning y 450 to 550.
				graphRect.height = (float)num / maxPlayers * 400;
				graphRect.y = 550 - graphRect.height;
				
				GUI.DrawTexture( graphRect, tex_grey );
				
				bool mouseOverBar = graphRect.Contains( mousePos );
				
				if ( mouseOverBar ) {
					labelRect.x = graphRect.x;
					labelRect.y = graphRect.y;
				}
				
				
				// inGameHistory must hold at least as many entries as playersHistory or this index
				// throws.
				num = set.inGameHistory[i];
				graphRect.height = (float)num / maxPlayers * 400;
				graphRect.y = 550 - graphRect.height;
				
				GUI.DrawTexture( graphRect, tex_white );
				
				if ( mouseOverBar ) {
					labelRect.y -= 40;
					// The label ends up at the bar's x and y = 560, just below the baseline.
					labelRect.y = 560;
					GUI.Label( labelRect, set.playersHistory[i].ToString(), "Paragraph" );
				}
			}
			
			// grey lines
			GUI.color = Color.grey;
			Rect graphLineRect = new Rect( 0, 150, dataWidth, 1 );
			graphLineRect.x += ( Screen.width - dataWidth ) / 2;
			
			graphLineRect.y = 550 - 0;
			GUI.DrawTexture( graphLineRect, tex_grey );
			// Each step is 40000/200 = 200 px, the height of 100 players, so the lines sit at y
			// 550, 350, 150 and on upward.
			graphLineRect.y -= 40000f / maxPlayers;
			GUI.DrawTexture( graphLineRect, tex_grey );
			graphLineRect.y -= 40000f / maxPlayers;
			GUI.DrawTexture( graphLineRect, tex_grey );
			graphLineRect.y -= 40000f / maxPlayers;
			GUI.DrawTexture( graphLineRect, tex_grey );
			graphLineRect.y -= 40000f / maxPlayers;
			GUI.DrawTexture( graphLineRect, tex_grey );
			graphLineRect.y -= 40000f / maxPlayers;
			GUI.DrawTexture( graphLineRect, tex_grey );
			
			GUI.color = Color.white;
		}
	}
}
