/*
 * Lets the player pick an avatar image from game.avatars and save the choice to the backend.
 * OnEnterState seeds selectedIndex from the profile. OnGUI draws the avatars as a grid in which
 * only those compatible with the account type are clickable buttons. The save button starts
 * _saveChanges, which writes the index into the profile, posts it and then switches to "news".
 */
using UnityEngine;

namespace RENNOTIA.OGAT.State
{
    public class AvatarSelection : StateBase
    {
        public Texture2D tex_locked;
        public Texture2D tex_black;

		Vector2 scrollPos = Vector2.zero;
		/// <summary>
		/// Index into game.avatars of the highlighted avatar; it changes only in memory until the
		/// player saves.
		/// </summary>
		int selectedIndex = 0;
		
		public AvatarSelection() {}

		public override void OnEnterState(string prevStateName) { selectedIndex = NetworkGame.instance._userProfile.avatarIndex; }
		public override void OnExitState(string nextStateName) {}

		void OnGUI()
		{
			GUI.skin = game.guiSkin; 
			
			NetworkGame.instance.beginWindow(true);
			
			GUILayout.BeginVertical("Panel");
				scrollPos = GUILayout.BeginScrollView(scrollPos);
					
					GUILayout.Label("Select your avatar image", "Panel header dark");
				
					GUILayout.BeginHorizontal();
						GUILayout.FlexibleSpace();
					
						for (int i=0; i < game.avatars.Length; i++)
						{
							// Starts a new row every nine avatars by closing the current
							// horizontal group at i = 0, 9, 18 and so on. For example, 20 avatars
							// give rows of 9, 9 and 2.
							if(i%9==0)
							{
								GUILayout.FlexibleSpace();
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
								GUILayout.FlexibleSpace();
							}
							
							// Locked avatars are drawn as labels, not buttons, so clicking them
							// cannot select them.
							bool enabled = AccountTypes.isCompatible(NetworkGame.instance._userProfile.accountType, game.avatars[i].accountRequired);
							
							if (i == selectedIndex)
							{
								if(enabled)
								{
									if(UI.LayoutButton(game.avatars[i].img,"AvatarSelectionBtnON"))
									{
										selectedIndex = i;
									}
								}
								else
								{
									GUILayout.Label(game.avatars[i].img,"AvatarSelectionBtnOFF");
								}
							}
							else
							{
								if(enabled)
								{
									if(UI.LayoutButton(game.avatars[i].img,"AvatarSelectionBtnOFF"))
									{
										selectedIndex = i;
									}
								}
								else
								{
									GUILayout.Label(game.avatars[i].img,"AvatarSelectionBtnDisabled");
									
									// Builds the locked overlay from the rect of the label just
									// laid out. The rect is inset by 3 pixels on each side and
									// darkened with tex_black at 0.8 alpha. A 32×32 lock icon is
									// then drawn 5 pixels in from the inset corner, which is 8
									// pixels from the label's corner.
									Rect r = GUILayoutUtility.GetLastRect();
									
									r.x += 3;
									r.width -= 6;
									r.y += 3;
									r.height -= 6;
									
									GUI.color = new Color(1,1,1,0.8f);
									GUI.DrawTexture(r,tex_black);
									
									// Restores GUI.color to white so the icon and the following
									// controls are not tinted.
									GUI.color = Color.white;
									r.width = 32;
									r.height = 32;
									r.x +=5;
									r.y +=5;
									
									GUI.Label(r,tex_locked);
								}
							}
						}
					
						GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
					
				GUILayout.EndScrollView();
				GUILayout.Space(10);
				
				GUILayout.FlexibleSpace();
				
				if (UI.LayoutButton("Save your changes","Button"))
				{
					StartCoroutine(_saveChanges());
				}
			GUILayout.EndVertical();
			
			NetworkGame.instance.endWindow();
		}

		System.Collections.IEnumerator _saveChanges()
		{			
			// The profile is updated locally before the request is sent, so it holds the new index
			// whatever the server answers.
			NetworkGame.instance._userProfile.avatarIndex = selectedIndex;
			
			WWWForm postData = new WWWForm();
			postData.AddField("uid", NetworkGame.instance._userProfile.uid);
			postData.AddField("st", NetworkGame.instance._userProfile.session_token);

			postData.AddField("ai", selectedIndex.ToString());
			
			const string URL = "https://game-backend.example/api/setAvatar";
			WWW qq = new WWW(URL, postData);
			
			// The response is not inspected; the state switches to "news" once the request
			// finishes.
			yield return qq;
			
			game.useState("news");
		}
	}
}
