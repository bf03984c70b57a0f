/*
 * Shows two HUD texts: a big centred message for a set number of seconds, and a small objective
 * line with an optional icon at the top left. Each text is drawn twice, an uncoloured copy in
 * black offset 2 pixels down and right as a shadow, then the coloured text on top.
 */
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
public class MatchObjectiveUI : MonoBehaviour {
	public Texture2D icon;

	[SerializeField]
	float countdown = 5;

	public string _messageBig_color = string.Empty;
	public string _messageBig_black = string.Empty;

	public string _messageSmall_color = string.Empty;
	public string _messageSmall_black = string.Empty;

	public void setObjectiveText(string message, float duration) {
		_messageBig_color = message;
		_messageBig_black = Utils.getUncoloredString (message);
		countdown = duration;
	}

	public void setSmallObjText(string message) {
		_messageSmall_color = message;
		_messageSmall_black = Utils.getUncoloredString (message);
	}

	void Update() {
		// The countdown stops at 0, and a later setObjectiveText restarts the message for its full
		// duration.
		countdown -= Time.deltaTime;

		if(countdown < 0)
			countdown = 0;
	}

	void OnGUI() {
		// Nothing draws on a dedicated server, outside the in-game state, during class selection
		// or in no-HUD mode.
		if(Config.dedicated_server_active)
			return;
		
		if(Game.instance.currentState != Game.instance.state_inGame)
			return;
		
		if(Game.instance.state_inGame.classSelection.enabled)
			return;
		
		if(Game.instance.noHUDMode)
			return;

		GUI.skin = Game.instance.guiSkin;

		if(countdown > 0) {
			Rect r = new Rect (0, 0, Screen.width, 50);
			r.y = (Screen.height - r.height)/2 - 200;
			
			GUI.color = Color.black;
			r.x += 2;
			r.y += 2;
			GUI.Label(r, _messageBig_black, "InGame msg");
			r.x -= 2;
			r.y -= 2;
			
			GUI.color = Color.white;
			GUI.Label(r, _messageBig_color, "InGame msg");
		}

		_drawObjective ();
	}

	void _drawObjective()
	{
		// A spectator or an open in-game menu hides only the objective line; the big message still
		// draws.
		if(NetPlayer.myNetPlayer.spectator)
			return;
		
		Game game = Game.instance;
		
		if(game.state_inGame.showInGameMenu)
			return;
		
		if(icon != null) {
			Rect icon0 = new Rect (5, 5, 48, 48);
			GUI.color = new Color(1,1,1,0.75F);
			GUI.Label(icon0, string.Empty, "Time left bg");
			GUI.color = Color.white;
			GUI.DrawTexture(icon0, icon);
		}
		
		Rect objTxt = new Rect (60, 8, 500, 48);
		GUI.color = Color.black;
		objTxt.x += 2;
		objTxt.y += 2;
		GUI.Label(objTxt, _messageSmall_black, "Objective text");
		GUI.color = Color.white;
		objTxt.x -= 2;
		objTxt.y -= 2;
		GUI.Label(objTxt, _messageSmall_color, "Objective text");
	}
}
}
