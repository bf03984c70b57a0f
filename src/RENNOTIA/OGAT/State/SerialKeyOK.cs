using UnityEngine;

namespace RENNOTIA.OGAT.State
{
	// Serial key screen.
	public class SerialKeyOK : StateBase
	{
		const string textColor = "#323232";
		
		// Assigned in the inspector via drag-and-drop.
		public Texture2D tex_guardian;
		public Texture2D tex_juggernaut;
		public Texture2D tex_greenlight;
		
		public override void OnEnterState(string prevStateName)
		{
		
		}
		
		public override void OnExitState(string nextStateName)
		{
		
		}

		// Draw the whole screen.
		void OnGUI()
		{
			string text1 = string.Format("Thank you for purchasing \"Of Guards And Thieves\"!\nPlease visit the WIKI to find out what exclusive content is available. The game is still under development and many other features will be made available soon!\nIf you have comments or suggestions please join the official forums and share your ideas!");
			string text2 = string.Format("...and remember, if you like the game tell your friends to join us!\n\nThanks again and have fun!\n<color={0}>Lumen Forge team</color>", "#d57801");
		
			// Define the skin.
			GUI.skin = game.guiSkin;
			NetworkGame.instance.beginWindow(true);
			
			// Green Light.
			GUI.DrawTexture(new Rect((float)10.0, (float)55.0, (float)tex_greenlight.width, (float)tex_greenlight.height), tex_greenlight);	
			
			// Guardian.
			Rect r = new Rect(0, 0, tex_guardian.width, tex_guardian.height);
			
			// Right-aligns the art against the 960-wide layout that the Start button below is also
			// centred in. A 300-wide texture lands at x = 660.
			r.x = (float)960.0 - r.width; // place it on the right.
			r.x = r.x;
			r.y = (float)140.0;
			
			_drawCharacter(r, tex_guardian);
			
			
			// Juggernaut.
			r = new Rect(0, 0, tex_juggernaut.width, tex_juggernaut.height);
			
			// Bottom-aligns the art against a 640-high layout. It is then nudged 10 left and 10
			// down, so it slightly overhangs the left and bottom edges.
			r.y = (float)(640 - tex_juggernaut.height); // place it on the left.
			r.x = (float)r.x - (float)10.0;
			r.y = (float)r.y + (float)10.0;
			
			_drawCharacter(r, tex_juggernaut);
			
			
			// Vignette shadow.
			Rect vignetteRect = new Rect((float)310.0, (float)60.0, (float)500.0, (float)150.0);
			
			// The text is wrapped in one colour tag, so the shadow pass in _drawVignette tints the
			// same dark text.
			_drawVignette(vignetteRect, string.Format("<color={0}>{1}</color>", textColor, text1), "Tutorial vignette right"); // For Guardian.
			
			
			// Vignette shadow.
			vignetteRect = new Rect((float)150.0, (float)290.0, (float)500.0, (float)120.0);
			
			_drawVignette(vignetteRect, string.Format("<color={0}>{1}</color>", textColor, text2), "Tutorial vignette left"); // For Juggernaut.
			
			
			// 'Start Playing' button.
			r = new Rect((float)0, (float)520.0, (float)235.0, (float)70.0);
			
			// Centres the button horizontally: (960 - 235) / 2 = 362.5.
			r.x = ((float)960.0 - r.width) / (float)2.0;
			
			if (GUI.Button(r, "Start playing", "StartBtn"))
			{
				game.useState("serverList");
			}
			
			NetworkGame.instance.endWindow();
		}
		
		// Draws a character.
		void _drawCharacter(Rect r, Texture2D tex)
		{
			// Draw the texture with a shadow in it.
			
			// Draw shadow.
			GUI.color = new Color((float)0.0, (float)0.0, (float)0.0, (float)0.25);
			
			r.x = (float)r.x + (float)3.0;
			r.y = (float)r.y + (float)3.0;
			
			GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);
			
			// Draw actual texture.
			GUI.color = Color.white;
			
			// Undoes the 3-pixel shadow offset, so the texture lands exactly on the caller's rect.
			r.x = (float)r.x - (float)3.0;
			r.y = (float)r.y - (float)3.0;
			
			GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);
		}
		
		// Draws the vignettes.
		void _drawVignette(Rect r, string text, string style)
		{
			// Vignettes are the bubbles over the characters.
		
			// Draw shadow.
			GUI.color = new Color((float)0.0, (float)0.0, (float)0.0, (float)0.40);
			
			r.x = (float)r.x + (float)3.0;
			r.y = (float)r.y + (float)3.0;
			
			GUI.Label(r, text, style);
			
			// Draw actual text.
			GUI.color = Color.white;
			
			r.x = (float)r.x - (float)3.0;
			r.y = (float)r.y - (float)3.0;
			
			GUI.Label(r, text, style);
		}
	}
}
