/*
 * Shows the death screen in game: a killed-by line with the respawn countdown, a class-change hint
 * and a tilted photo of the killer sliding in from the right. showRespawnMessage stores the
 * killer's details and enables the component. Update waits for a key other than C once the local
 * countdown reaches zero, asks the server to respawn with the selected class and skin, and
 * disables itself. Update and OnGUI do nothing outside the in-game state or while class selection
 * is open.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class RespawnUI : MonoBehaviour 
	{
		string _killerName = string.Empty;
		string _killerAccType = string.Empty;
		int _killerAvatarIndex;

		public bool canRespawn = false;
		public RenderTexture killerPhoto; 
	
		public Texture2D polaroid_frame;
		public Color polaroid_color = Color.white;
		public Vector2 photoScaling = new Vector2(0.4f, 0.4f);
		public float timeNorm = 0;
		public GUIStyle style_text;

		void OnLevelWasLoaded(int nLevel)
		{
			timeNorm = 0f;
			enabled = false;
		}

		public void showRespawnMessage(string killerName, string killerAccType, int killerAvatarIndex)
		{
			_killerName = killerName;
			_killerAccType = killerAccType;
			_killerAvatarIndex = killerAvatarIndex;
			enabled = true;
			canRespawn = false;
			// The slide factor is timeNorm squared, so from -0.25 the photo starts 6.25% of the
			// way in, returns to its off-screen start at 0, then slides in.
			timeNorm = - 0.25f;
		}

		void Update()
		{
			if (Game.instance.currentState != Game.instance.state_inGame)
				return;

			if(Game.instance.state_inGame.classSelection.enabled)
				return;

			// The respawn request depends on the countdown, not on canRespawn, which only chooses
			// the text.
			if (Input.anyKeyDown && ! Input.GetKeyDown(KeyCode.C) && NetPlayer.myNetPlayer.respawnCountdown <= 0f)
			{
				Server.setClassIndex(NetPlayer.myNetPlayer, Game.instance.state_inGame.classSelection.selectedClassIndex, Game.instance.state_inGame.classSelection.selectedSkinIndex);
				Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_RespawnMe", string.Empty, string.Empty, string.Empty);
				enabled = false;
			}
		}


		void OnGUI()
		{
			if (Game.instance.state_inGame.classSelection.enabled)
				return;

			if (Game.instance.currentState != Game.instance.state_inGame)
				return;

			GUI.skin = Game.instance.guiSkin;

			Rect r = new Rect(0, 0, Screen.width * Camera.main.rect.width, 50);
			r.y = (Screen.height - r.height)/2;
			r.y -= 100;

			string txt;
			if(canRespawn)
				txt = string.Format("<color={0}>Press any key to respawn</color>", "#d57801");
			else
				txt = string.Format("Killed by <color={0}>{1}</color>\nRespawn in {2}", "#d57801", _killerName, Mathf.CeilToInt(NetPlayer.myNetPlayer.respawnCountdown) );
			
			// A black copy with colour tags removed, 2 pixels down and right, acts as the shadow
			// under the coloured text.
			GUI.color = Color.black;
			r.x += 2;
			r.y += 2;
			GUI.Label(r, RENNOTIA.Util.Utils.getUncoloredString(txt), "InGame msg");

			r.x -= 2;
			r.y -= 2;
			GUI.color = Color.white;
			GUI.Label(r, txt, "InGame msg");


			r.y += 200;
			txt = string.Format("Press <color={0}>[C]</color> to change class", "#d57801");
			
			GUI.color = Color.black;
			r.x += 2;
			r.y += 2;
			GUI.Label(r, RENNOTIA.Util.Utils.getUncoloredString(txt), "InGame msg");

			r.x -= 2;
			r.y -= 2;
			GUI.color = Color.white;
			GUI.Label(r, txt, "InGame msg");

			_drawPhoto();
		}


		void _drawPhoto()
		{
			timeNorm += Time.deltaTime * 0.5f;

			float s = Screen.height;
			float w = Screen.width * Camera.main.rect.width;

			Rect r = new Rect(w - s - 10, (Screen.height-s)/2, s, s);
			// Lerp clamps its factor to 0..1; timeNorm 0.5 gives 0.25, a quarter of the way from
			// 100 pixels past the right edge to the resting spot.
			r.x = Mathf.Lerp(w + 100, w - s * photoScaling.x * 1.8f - 20, timeNorm * timeNorm);

			// Saved before the 5-degree rotation and scaling around the photo centre and restored
			// at the end, so later GUI calls are unaffected.
			Matrix4x4 guiMat = GUI.matrix;

			Vector2 rotationPoint = r.center;
			GUIUtility.RotateAroundPivot(5, rotationPoint );
			GUIUtility.ScaleAroundPivot(photoScaling, rotationPoint );
				
			GUI.color = polaroid_color;
			GUI.DrawTexture(r, killerPhoto, ScaleMode.StretchToFill, false);
			
			float pad = 0.15f;
			r.x -= r.width * pad;
			r.y -= r.height * pad - r.height * 0.1f;
			r.width += r.width * pad * 2f;
			r.height += r.height * pad * 2f;
			GUI.DrawTexture(r, polaroid_frame, ScaleMode.StretchToFill, true);			

			// Font size scales with screen height up to 1080 pixels: 720 gives 10 + 50 × 0.667 ≈
			// 43, and the account type uses 60% of that, 26.
			style_text.fontSize = (int)Mathf.Lerp(10, 60, Screen.height / 1080f);
			r.y -= (int)Mathf.Lerp(0, 150, Screen.height / 1080f);
			GUI.Label(r, _killerName, style_text);

			style_text.fontSize = Mathf.RoundToInt(style_text.fontSize * 0.6f);
			r.y += (int) (50f * (Screen.height / 1080f));
			GUI.Label(r, _killerAccType, style_text);

			r.x += r.width * 0.145f;
			r.y = r.height - r.height * 0.205f;
			r.width *=  0.1f;
			r.height = r.width;

			Texture2D avatar = Game.instance.avatars[_killerAvatarIndex].img;

			// Four half-transparent copies offset one pixel each way form an outline behind the
			// opaque avatar.
			GUI.color = new Color(1f, 1f, 1f, 0.5f);
			float x = r.x, y = r.y;
			r.x = x + 1;
			GUI.DrawTexture(r, avatar, ScaleMode.StretchToFill, true);
			r.x = x - 1;
			GUI.DrawTexture(r, avatar, ScaleMode.StretchToFill, true);
			r.x = x;

			r.y = y + 1;
			GUI.DrawTexture(r, avatar, ScaleMode.StretchToFill, true);
			r.y = y - 1;
			GUI.DrawTexture(r, avatar, ScaleMode.StretchToFill, true);
			r.y = y;

			GUI.color = Color.white;
			GUI.DrawTexture(r, avatar, ScaleMode.StretchToFill, true);


			GUI.matrix = guiMat;
			GUI.color = Color.white;
			
		}

	}
}
