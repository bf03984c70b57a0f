/*
 * Draws the options screen as an immediate-mode window and stores each choice in PlayerPrefs.
 * OnEnable loads the local toggles with their defaults. Each OnGUI pass lays out a key-binding
 * column beside a column of gameplay, graphics and network panels, and a toggle writes its
 * PlayerPrefs key only on the pass it was clicked. Rebinding takes two steps: a Change button
 * records the wanted key in waitingForKeybind, and handleKeypress, run at the end of every OnGUI
 * pass, writes the next pressed key into the binding table and saves it.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT.State {
	public class Settings : StateBase {
		/// <summary>
		/// Local copies of the options the panels edit; OnEnable overwrites them from PlayerPrefs,
		/// so these initialisers only matter before it runs.
		/// </summary>
		private bool useSSAO;
		private bool useAAFX;
		private bool showGrass = true;
		private bool showMyPlayerOutline = true;
		private bool useDebugMsg;
		/// <summary>
		/// Binding table read by drawInputKey and written by handleKeypress; it must be assigned
		/// before the first OnGUI pass.
		/// </summary>
		public PlayerInput pInput;
		
		private bool useUPnP = true;
		private NATConnectionTest natTester;
		
		/// <summary>
		/// Key waiting for a new binding; NONE means no rebind is pending, and only one key can
		/// wait at a time.
		/// </summary>
		private InputKey waitingForKeybind = InputKey.NONE;
		
		/// <summary>
		/// Runs on every enable, so reopening the screen reloads saved values. Flags are stored as
		/// ints with 1 meaning on, and the second argument is the default for a never-saved key, so
		/// SSAO and UPnP start on and anti-aliasing starts off.
		/// </summary>
		private void OnEnable() {
			useSSAO = PlayerPrefs.GetInt("use_ssao", 1)==1;
			useUPnP = PlayerPrefs.GetInt("use_upnp", 1)==1;
			useAAFX = PlayerPrefs.GetInt("use_aafx", 0)==1;
			
			showGrass = PlayerPrefs.GetInt("ShowGrass", 1)==1;
			showMyPlayerOutline = PlayerPrefs.GetInt("ShowMyPlayerOutline", 1)==1;
			useDebugMsg = PlayerPrefs.GetInt("ShowDebugMsg", 0)==1;
		}
		
		
		public override void OnEnterState(string prevStateName) {
		}
		
		public override void OnExitState(string nextStateName) {
		}
		
		private void OnGUI() {
			
			// 930/2 is integer division, giving 465 px for each of the two columns.
			int windowWidth = Mathf.RoundToInt( 930/2 );
			GUI.skin = game.guiSkin;
			NetworkGame.instance.beginWindow(true);
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Space(5);
			
			GUILayout.FlexibleSpace();
			
			GUILayout.BeginVertical(GUILayout.Width(windowWidth));
			GUILayout.FlexibleSpace();
			
			_drawInputConf();
			
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			
			GUILayout.FlexibleSpace();
			
			GUILayout.BeginVertical(GUILayout.Width(windowWidth));
			GUILayout.FlexibleSpace();
			
				_drawGameplaySettings();
				
				GUILayout.Space( 10 );
				
				_drawGfxSettings();
				GUILayout.Space(10);
				
				_drawNetworkSettings();
				
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			
			
			GUILayout.FlexibleSpace();
			
			GUILayout.EndHorizontal();
			NetworkGame.instance.drawFooter();
			
			
			NetworkGame.instance.endWindow();
			
			handleKeypress();
		}
		
		private void _drawGameplaySettings()
		{
			GUILayout.BeginVertical("Panel");
			GUILayout.Label("Gameplay settings", "Panel header dark");
			
			GUILayout.BeginVertical("Panel body");
			
				// LayoutToggle returns true only on the pass the value flipped, so PlayerPrefs is
				// written once per click, not every frame.
				if ( UI.LayoutToggle( ref showMyPlayerOutline, "Show outline for my player" ) ) {
					PlayerPrefs.SetInt("ShowMyPlayerOutline", showMyPlayerOutline ? 1 : 0);
				}
				// These two flags live on the shared Game object, so game code sees the change at
				// once; this class never loads them back from PlayerPrefs.
				if ( UI.LayoutToggle( ref game.showThiefObjectiveArrow, "Show thief objective arrow" ) ) {
					PlayerPrefs.SetInt("opt_showThiefArrow", game.showThiefObjectiveArrow ? 1 : 0);
				}
				if ( UI.LayoutToggle( ref game.useChatBeep, "Use chat beep" ) ) {
					PlayerPrefs.SetInt("opt_chatBeep", game.useChatBeep ? 1 : 0);
				}
				
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}
		
		private void _drawGfxSettings()
		{
			GUILayout.BeginVertical("Panel");
			GUILayout.Label("Graphic settings", "Panel header dark");
			
			GUILayout.BeginVertical("Panel body");
			
				if ( UI.LayoutToggle( ref useSSAO, "Use Screen Space Ambient Occlusion" ) ) {
					PlayerPrefs.SetInt("use_ssao", useSSAO ? 1 : 0);
				}
				if ( UI.LayoutToggle( ref useAAFX, "Use Anti-Aliasing" ) ) {
					PlayerPrefs.SetInt("use_aafx", useAAFX ? 1 : 0);
				}
				if ( UI.LayoutToggle( ref showGrass, "Show grass" ) ) {
					PlayerPrefs.SetInt("ShowGrass", showGrass ? 1 : 0);
				}
			
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}
		
		private void _drawNetworkSettings()
		{
			GUILayout.BeginVertical("Panel");
			GUILayout.Label("Network settings", "Panel header dark");
			
			GUILayout.BeginVertical("Panel body");
				if ( UI.LayoutToggle( ref useUPnP, "Use Universal Plug&Play (Recommended)" ) ) {
					PlayerPrefs.SetInt("use_upnp", useUPnP ? 1 : 0);
				}
				
				// Fetched once from the NetworkGame object and cached; the label shows whatever
				// test message that component holds at draw time.
				if (natTester == null) {
					natTester = NetworkGame.instance.GetComponent<NATConnectionTest>();
				}
				
				GUILayout.Space(10);
				GUILayout.Label(natTester.testMessage, "Paragraph");
				
				GUILayout.Space(10);
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}
		
		private void _drawInputConf()
		{
			GUILayout.BeginVertical("Panel");
			GUILayout.Label("Input configuration", "Panel header dark");
			
			GUILayout.BeginVertical("Panel body");
			
			GUILayout.Label("Player Movement", "H2");
			GUILayout.Space(5);
			
			drawInputKey("Up", InputKey.UP);
			drawInputKey("Down", InputKey.DOWN);
			drawInputKey("Left", InputKey.LEFT);
			drawInputKey("Right", InputKey.RIGHT);
			
			GUILayout.Space(10);
			GUILayout.Label("In-game actions", "H2");
			GUILayout.Space(5);
			
			drawInputKey("Action", InputKey.ACTION);
			drawInputKey("Reload", InputKey.RELOAD);
			drawInputKey("Scoreboard", InputKey.SCOREBOARD);
			
			GUILayout.Space(10);
			GUILayout.Label("Extra in-game actions (Sandbox modes)", "H2");
			GUILayout.Space(5);
			
			drawInputKey("Inventory", InputKey.INVENTORY);
			drawInputKey("Flashlight On/Off", InputKey.FLASHLIGHT);
			drawInputKey("Open map", InputKey.OPENMAP);
			
			GUILayout.Space(10);
			GUILayout.Label("In-game communication", "H2");
			GUILayout.Space(5);
			
			drawInputKey("Chat message (team only)", InputKey.TEAMCHAT);
			drawInputKey("Chat message (all)", InputKey.ALLCHAT);
			
			
			GUILayout.Space(20);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			// Resets and saves through the PlayerInput singleton, whereas the rows above read
			// pInput.
			if (GUILayout.Button("Restore default settings", "button_small_font")) {
				PlayerInput.instance.settings.LoadDefaults();
				PlayerInput.instance.settings.SaveConf();
			}
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}
		
		/// <summary>
		/// The bound key is stored as an int and cast back to KeyCode only to show its name. While
		/// this key is pending, a Press new key prompt replaces the Change button; clicking Change
		/// on another row moves the pending key there.
		/// </summary>
		private void drawInputKey(string description, InputKey key) {
			GUILayout.BeginHorizontal();
			GUILayout.Label(description, "Paragraph", GUILayout.Width(170));
			GUILayout.Label(((KeyCode)pInput.settings.keys[(int)key]).ToString(), "Paragraph", GUILayout.Width(100));
			if (waitingForKeybind == key) {
				GUILayout.Label("Press new key", "H1");
			} else if (GUILayout.Button("Change", "button_micro_font", GUILayout.Width(90))) {
				waitingForKeybind = key;
			}
			
			GUILayout.EndHorizontal();
			GUILayout.Space(10);
		}
		
		/// <summary>
		/// Only a KeyDown event with a rebind pending changes anything: its keyCode replaces the
		/// entry at the enum's index, the table is saved, and the pending key is cleared so later
		/// presses are ignored. Any key, Escape included, becomes the binding.
		/// </summary>
		private void handleKeypress() {
			if (Event.current != null && Event.current.type == EventType.KeyDown) {
				if (waitingForKeybind == InputKey.NONE) { return; }
				
				pInput.settings.keys[(int)waitingForKeybind] = (int)Event.current.keyCode;
				pInput.settings.SaveConf();
				
				waitingForKeybind = InputKey.NONE;
			}
		}
	}
}
