/*
 * Draws the signed-in user's profile page each frame from NetworkGame.instance._userProfile. A
 * centered 500-pixel column holds a scroll view with the username and account type; non-guest
 * sessions also get account details, an XP bar and win/play progress bars for each game mode. The
 * profile is read anew on every OnGUI call, so the page follows any change to that object without
 * refreshing. Entering and leaving the state do nothing, and the scroll position is the only value
 * kept between frames.
 */
using UnityEngine;


namespace RENNOTIA.OGAT.State {
	//-----------------------------------------------------------	
	public class Profile : StateBase {
		private Vector2 scroll = Vector2.zero; 



		public override void OnEnterState(string prevStateName) {
		}

		public override void OnExitState(string nextStateName) {
		}

		/// <summary>
		/// The flexible spaces on either side of the fixed 500-pixel column center it horizontally,
		/// and the one below the profile pushes it to the top; the footer is drawn after the
		/// horizontal group closes, so it sits below the column inside the window.
		/// </summary>
		private void OnGUI() {
			GUI.skin = game.guiSkin;

			NetworkGame.instance.beginWindow(hideBackground:true);

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical(GUILayout.Width(500));
			_drawProfile();
			GUILayout.FlexibleSpace();
  		GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();


	    NetworkGame.instance.drawFooter();
      NetworkGame.instance.endWindow();
		}

		//-----------------------------------------------------------	
		private void _drawProfile() {
			// Fetched every frame instead of cached, so the labels follow a replaced or updated
			// _userProfile.
			UserProfile UP = NetworkGame.instance._userProfile;


			scroll = GUILayout.BeginScrollView(scroll);

			// Common part
			GUILayout.Label("Username: " + UP.username, "Paragraph");

			GUILayout.BeginHorizontal();
			GUILayout.Label("Account type: " + UP.accountTypePretty, "Paragraph");
			// An empty accountType draws no badge; dev draws the developer texture, and any other
			// non-empty type draws the premium texture with the Profile badge style.
			if (UP.accountType != string.Empty) {
				if (UP.accountType == "dev"){
					GUILayout.Label(game.state_lobby.tex_developer, "Paragraph");
				}
				else {
					GUILayout.Label(game.state_lobby.tex_premium, "Profile badge");
				}
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			// Guest sessions are recognized by the literal token guest; they see only the username
			// and account type, with no details or stats.
			if (UP.public_session_token != "guest") {
				GUILayout.Label("Email: " + UP.email, "Paragraph");
				GUILayout.Label("Creation date: " + UP.creationDate, "Paragraph");
				// Prints the inverse of game.needActivation, so it reads True once no activation
				// is needed.
				GUILayout.Label("Activated: " + !game.needActivation, "Paragraph");
				GUILayout.Label("Country: " + UP.countryFull, "Paragraph");
				GUILayout.Label("Clan: " + UP.clan, "Paragraph");
				GUILayout.Label("Serial key: " + UP.serialKey, "Paragraph");
			}
			if (UP.public_session_token == "guest") {
				// No more stats
			}
			else {
				GUILayout.Space(10);
				UI.LayoutXPBar(UP);

				GUILayout.Space(10);
				GUILayout.Space(10);

				// Generic
				UI.LayoutProgressbar(string.Format("Total victories: {0}/{1}", UP.nWins, UP.nPlays), UP.nWins, UP.nPlays);
				
				
				// GAT
				GUILayout.Space(20);
				GUILayout.Label("Guards and Thieves (GaT)", "H2");
				
				// Each row passes the same two counts into the label text and into the bar, wins
				// first and plays second; for example, 3 wins in 12 plays reads 3/12.
				UI.LayoutProgressbar(string.Format("Guard victories: {0}/{1}", UP.nWins_guard, UP.nPlays_guard), UP.nWins_guard, UP.nPlays_guard);
				UI.LayoutProgressbar(string.Format("Thief victories: {0}/{1}", UP.nWins_thief, UP.nPlays_thief), UP.nWins_thief, UP.nPlays_thief);
				
				
				// ZR
				GUILayout.Space(20);
				GUILayout.Label("Zombie Rush (ZR)", "H2");
				
				UI.LayoutProgressbar(string.Format("Survivor victories: {0}/{1}", UP.nWins_survivor, UP.nPlays_survivor), UP.nWins_survivor, UP.nPlays_survivor);
				UI.LayoutProgressbar(string.Format("Zombie victories: {0}/{1}", UP.nWins_zombie, UP.nPlays_zombie), UP.nWins_zombie, UP.nPlays_zombie);
				
				
				// DE
				GUILayout.Space(20);
				GUILayout.Label("Bomb Defusal (DE)", "H2");
				
				UI.LayoutProgressbar(string.Format("Counter-terror victories: {0}/{1}", UP.nWins_counterTerr, UP.nPlays_counterTerr), UP.nWins_counterTerr, UP.nPlays_counterTerr);
				UI.LayoutProgressbar(string.Format("Terrorist victories: {0}/{1}", UP.nWins_terrorist, UP.nPlays_terrorist), UP.nWins_terrorist, UP.nPlays_terrorist);


				// Team deathmatch
				GUILayout.Space(20);
				GUILayout.Label("Team Deathmatch (TDM)", "H2");
				
				// The TDM rows reuse the Guard and Thief labels while reading the tdm_blue and
				// tdm_red counters, so Guard stands for blue and Thief for red here.
				UI.LayoutProgressbar(string.Format("Guard victories: {0}/{1}", UP.nWins_tdm_blue, UP.nPlays_tdm_blue), UP.nWins_tdm_blue, UP.nPlays_tdm_blue);
				UI.LayoutProgressbar(string.Format("Thief victories: {0}/{1}", UP.nWins_tdm_red, UP.nPlays_tdm_red), UP.nWins_tdm_red, UP.nPlays_tdm_red);

				GUILayout.Space(20);
				GUILayout.Label("Guards - Team Deathmatch (gTDM)", "H2");
				UI.LayoutProgressbar(string.Format("Blue victories: {0}/{1}", UP.nWins_gtdm_blue, UP.nPlays_gtdm_blue), UP.nWins_gtdm_blue, UP.nPlays_gtdm_blue);
				UI.LayoutProgressbar(string.Format("Red victories: {0}/{1}", UP.nWins_gtdm_red, UP.nPlays_gtdm_red), UP.nWins_gtdm_red, UP.nPlays_gtdm_red);


				// Madball
				int _MBTotalW = UP.nWins_mb_blue + UP.nWins_mb_red;
				// Mad Ball shows a single bar with the blue and red counters summed, as Soccer,
				// Instagib, igCTF, gCTF and Slender do below; for example, 4 and 3 wins over 10
				// and 9 plays reads 7/19.
				int _MBTotalP = UP.nPlays_mb_blue + UP.nPlays_mb_red;

				GUILayout.Space(20);
				GUILayout.Label("Mad Ball (MB)", "H2");
				UI.LayoutProgressbar(string.Format("Victories: {0}/{1}", _MBTotalW, _MBTotalP), _MBTotalW, _MBTotalP);


				// Soccer
				int _SOCTotalW = UP.nWins_soc_blue + UP.nWins_soc_red;
				int _SOCTotalP = UP.nPlays_soc_blue + UP.nPlays_soc_red;

				GUILayout.Space(20);
				GUILayout.Label("Soccer (SOC)", "H2");
				UI.LayoutProgressbar(string.Format("Victories: {0}/{1}", _SOCTotalW, _SOCTotalP), _SOCTotalW, _SOCTotalP);


				// Instagib
				int _IGTotalW = UP.nWins_ig_blue + UP.nWins_ig_red;
				int _IGTotalP = UP.nPlays_ig_blue + UP.nPlays_ig_red;

				GUILayout.Space(20);
				GUILayout.Label("Instagib (IG)", "H2");
				UI.LayoutProgressbar(string.Format("Victories: {0}/{1}", _IGTotalW, _IGTotalP), _IGTotalW, _IGTotalP);
				

				// VIP
				GUILayout.Space(20);
				GUILayout.Label("V.I.P. Escape (VIP)", "H2");
				// VIP keeps one bar per side, labeling the blue counters Guards and the red
				// counters Killers.
				UI.LayoutProgressbar(string.Format("Guards victories: {0}/{1}", UP.nWins_vip_blue, UP.nPlays_vip_blue), UP.nWins_vip_blue, UP.nPlays_vip_blue);
				UI.LayoutProgressbar(string.Format("Killers victories: {0}/{1}", UP.nWins_vip_red, UP.nPlays_vip_red), UP.nWins_vip_red, UP.nPlays_vip_red);


				// Capture the flag
				GUILayout.Space(20);
				GUILayout.Label("Capture the flag (CTF)", "H2");
				UI.LayoutProgressbar(string.Format("Blue victories: {0}/{1}", UP.nWins_ctf_blue, UP.nPlays_ctf_blue), UP.nWins_ctf_blue, UP.nPlays_ctf_blue);
				UI.LayoutProgressbar(string.Format("Red victories: {0}/{1}", UP.nWins_ctf_red, UP.nPlays_ctf_red), UP.nWins_ctf_red, UP.nPlays_ctf_red);

				// Capture the flag - Instagib
				int _igCTFTotalW = UP.nWins_igctf_blue + UP.nWins_igctf_red;
				int _igCTFTotalP = UP.nPlays_igctf_blue + UP.nPlays_igctf_red;

				GUILayout.Space(20);
				GUILayout.Label("Capture the flag - Instagib (igCTF)", "H2");
				UI.LayoutProgressbar(string.Format("Victories: {0}/{1}", _igCTFTotalW, _igCTFTotalP), _igCTFTotalW, _igCTFTotalP);

				// Capture the flag - Guards
				int _gCTFTotalW = UP.nWins_gctf_blue + UP.nWins_gctf_red;
				int _gCTFTotalP = UP.nPlays_gctf_blue + UP.nPlays_gctf_red;

				GUILayout.Space(20);
				GUILayout.Label("Capture the flag - Guards only (gCTF)", "H2");
				UI.LayoutProgressbar(string.Format("Victories: {0}/{1}", _gCTFTotalW, _gCTFTotalP), _gCTFTotalW, _gCTFTotalP);


				// Slender
				int _slTotalW = UP.nWins_sl_blue + UP.nWins_sl_red;
				int _slTotalP = UP.nPlays_sl_blue + UP.nPlays_sl_red;

				GUILayout.Space(20);
				GUILayout.Label("Slender (SL)", "H2");
				UI.LayoutProgressbar(string.Format("Victories: {0}/{1}", _slTotalW, _slTotalP), _slTotalW, _slTotalP);
			}
		    
			// Runs for guests too, so it closes the BeginScrollView above on both branches.
			GUILayout.EndScrollView();
		}

	}
}
