/*
 * Runs the news menu state: entering it shows the header and news page panels, hides the
 * serial-entry button and logs an analytics event, and leaving it hides only the news page. Each
 * frame OnGUI applies the game skin and opens and closes a backgroundless window around a fixed
 * 160-pixel space. The public button handlers each log an analytics event and then either open an
 * external web page or start a local single-player server. The changelog and highlight drawers
 * read their text, image and link from game.newsData.
 */
using UnityEngine;
using RENNOTIA.OGAT.Platforms;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT.State {
	//-----------------------------------------------------------	
	public class News : StateBase {

		public Steamworks steam;

		[Header("UI")]
		public Transform page_news;
		public Transform panel_header;
		public Transform btn_enterSerial;
		public RENNOTIA.UI.Button btn_singlePlayer;

		private Vector2 newsScroll = Vector2.zero;

		/// <summary>
		/// The header panel is turned on here but not turned off in OnExitState, so it stays
		/// visible for the state that follows.
		/// </summary>
		public override void OnEnterState(string prevStateName) {
			panel_header.gameObject.SetActive(true);
			page_news.gameObject.SetActive(true);
			btn_enterSerial.gameObject.SetActive(false);

			Analytics.NewEvent("NewPlayerStats", 1, "2_News", true);
		}

		public override void OnExitState(string nextStateName) {
			page_news.gameObject.SetActive(false);
		}

		private void OnGUI() {
			GUI.skin = game.guiSkin;

			// The begin and end window calls sit in the same OnGUI pass so the layout groups they
			// open stay balanced.
			NetworkGame.instance.beginWindow(hideBackground:true);
			GUILayout.Space(160);
			NetworkGame.instance.endWindow();
		}

		//-----------------------------------------------------------	
		public void OpenFacebookPage() {
			Analytics.NewEvent("btn", 0, "OpenFacebook");
			RENNOTIA.Util.Utils.OpenURL("https://www.facebook.com/ExampleGameStudio");
		}

		//-----------------------------------------------------------	
		public void OpenForums() {
			Analytics.NewEvent("btn", 0, "OpenForums");
			RENNOTIA.Util.Utils.OpenURL("http://www.studio.example/community");
		}

		//-----------------------------------------------------------	
		public void OpenWiki() {
			Analytics.NewEvent("btn", 0, "OpenWiki");
			RENNOTIA.Util.Utils.OpenURL("http://ogat.gamepedia.com/Of_Guards_and_Thieves_Wiki");
		}
		
		//-----------------------------------------------------------	
		public void StartSinglePlayer() {
			// The server is started first, then the first game mode and the map index returned by
			// getFirstMapIndex are written to game.match, so these selections apply to the match
			// as it stands after Server_start.
			game.Server_start("Training", "DummyPwd", true);
		    game.match.selectedGameModeIndex = 0;
		    game.match.selectedMapIndex = game.getFirstMapIndex();
		}

		//-----------------------------------------------------------	
		private void _drawChangelog() {
			GUILayout.BeginVertical("News Panel");
			GUILayout.Label("Changelog", "Panel header dark");
			// The scroll position lives in a field because IMGUI redraws every frame; assigning
			// the returned value back keeps the view where the user left it.
			newsScroll = GUILayout.BeginScrollView(newsScroll);
			GUILayout.BeginVertical("Panel body");
			GUILayout.Label(game.newsData.newsText, "Paragraph");
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUILayout.EndVertical();
		}

		//-----------------------------------------------------------	
		private void _drawNewsHilight() {
			// An empty highlight title means nothing is drawn at all, not even the surrounding
			// horizontal group.
			if (game.newsData.newsHilightTitle == string.Empty) {
				return;
			}
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical("News Hilight Panel");
			GUILayout.Label(game.newsData.newsHilightTitle, "Panel header dark");
			GUILayout.BeginVertical("Panel body");
			// The null check comes first, so LayoutButton is only called when an image exists;
			// clicking it logs an event and opens newsHilightURL.
			if (game.newsData.imgNewsCenter != null && UI.LayoutButton(game.newsData.imgNewsCenter, "News hilight img")) {
				Analytics.NewEvent("btn", 0, "OpenNewsHilight");
				RENNOTIA.Util.Utils.OpenURL(game.newsData.newsHilightURL);
			}
			GUILayout.Space(5);
			GUILayout.Label(game.newsData.newsHilightText, "Paragraph");
			GUILayout.EndVertical();
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}
	}
}
