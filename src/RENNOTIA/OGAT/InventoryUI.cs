/*
 * Draws the local player's inventory screen with Unity's immediate-mode GUI and turns button
 * clicks into game messages sent to the server. Update decides what is visible: the inventory key
 * toggles it only in listed game modes, death hides it, and an opened dropped backpack is closed
 * once the player is more than 2 units away. OnGUI then draws the equip-and-bag panel on the
 * right, the dropped-backpack panel on the left, and last a hover tooltip that decodes the tag
 * each row stored in GUI.tooltip. The panels never edit item lists themselves; they send requests
 * that carry list indexes, and some also play a local sound.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
public class InventoryUI : MonoBehaviour {
	/// <summary>
	/// Short mode names, compared with Game.instance.gameMode.config.modeNameShort, in which the
	/// inventory key works; with an empty array the key never opens the inventory.
	/// </summary>
	public string[] enabledGamemodes;
	
	public static InventoryUI instance = null;
	public bool _showInventory;
	public bool showInventory {
		get {
			return _showInventory;
		}
		// Hiding the inventory also forgets the open dropped backpack, so both panels close
		// together; showing it leaves _backpack untouched.
		set {
			_showInventory = value;
			if (!_showInventory) {
				_backpack = null;
			}
		}
	}
	/// <summary>
	/// The dropped backpack currently opened for looting, or null; OnGUI draws it whenever it is
	/// non-null, whatever showInventory says.
	/// </summary>
	public DroppedBackpack _backpack;
	private Vector2 scrollPosInventory = new Vector2();
	private Vector2 scrollPosBackpack = new Vector2();
	
	void OnEnable() {
		instance = this;
	}
	
	/// <summary>
	/// After a scene change both panels are closed, because the setter also clears _backpack.
	/// </summary>
	void OnLevelWasLoaded(int nLevel) {
		showInventory = false;
	}
	
	void Update() {
		if (Config.dedicated_server_active) return;
		if (Game.instance.currentState != Game.instance.state_inGame) return;
		if (NetPlayer.myNetPlayer.spectator) return;
		// The key is ignored while the free camera is active; in an enabled mode each press flips
		// the panel on or off.
		if (PlayerInput.instance.GetKeyDown(InputKey.INVENTORY) && !PlayerCamera.instance.freeCamActive) {
			bool enableInventory = false;
			string selectedGamemode = Game.instance.gameMode.config.modeNameShort;
			foreach (string gamemode in enabledGamemodes) {
				if (gamemode == selectedGamemode) enableInventory = true;
			}
			if (enableInventory) showInventory = !showInventory;
		}
		
		// se sono troppo distante dal backpack, lo chiudo
		if (_backpack != null) {
			// Measured every frame between the local actor and the backpack object; beyond 2 units
			// only the backpack panel closes and the inventory stays as it is.
			float d = (Vector3.Distance(NetPlayer.myNetPlayer.actor.transform.position, _backpack.transform.position));
			if (d > 2.0f) {
				_backpack = null;
			}
		}
		
		if (NetPlayer.myNetPlayer != null) {
			// A dead player loses both panels, since clearing showInventory also clears _backpack.
			if (NetPlayer.myNetPlayer.hp <= 0) {
				showInventory = false;
			}
		}
	}
	
	void OnGUI() {
		if (Config.dedicated_server_active) return;
		if (Game.instance.currentState != Game.instance.state_inGame) return;
		// Order matters: the panels are laid out first so their rows set GUI.tooltip during this
		// pass, and _handleTooltips reads it last, drawing its box over them.
		GUI.depth = 100;
		
		GUI.skin = Game.instance.guiSkin;
		if (showInventory) _drawInventory();
		if (_backpack != null) _drawBackpack();
		_handleTooltips();
	}
	
	/// <summary>
	/// Shows an item icon in a box while the pointer is over a row tagged by _drawInventory.
	/// Equipped rows use fixed tags (prim, sec, gad0 to gad2) and bag rows use a letter plus the
	/// list index, so "w3" resolves to np.backpack.weapons[3]. Rows tagged "r", and the
	/// dropped-backpack rows, which carry no tag, find no item and return before drawing.
	/// </summary>
	void _handleTooltips() {
		if (GUI.tooltip != string.Empty) {
			NetPlayer np = NetPlayer.myNetPlayer;
			Weapon weapon = null;
			Consumable consumable = null;
			Magazine mag = null;
			
			// tooltip for equipped items
			if (GUI.tooltip == "prim") weapon = np.equip.weapon_primary;
			if (GUI.tooltip == "sec") weapon = np.equip.weapon_secondary;
			// A gadget slot may hold a weapon or a consumable; each of the two arrays that is
			// filled at this index is picked up.
			if (GUI.tooltip == "gad0") {
				if (np.equip.gadget_wpn[0] != null) weapon = np.equip.gadget_wpn[0];
				if (np.equip.gadget_cons[0] != null) consumable = np.equip.gadget_cons[0];
			}
			if (GUI.tooltip == "gad1") {
				if (np.equip.gadget_wpn[1] != null) weapon = np.equip.gadget_wpn[1];
				if (np.equip.gadget_cons[1] != null) consumable = np.equip.gadget_cons[1];
			}
			if (GUI.tooltip == "gad2") {
				if (np.equip.gadget_wpn[2] != null) weapon = np.equip.gadget_wpn[2];
				if (np.equip.gadget_cons[2] != null) consumable = np.equip.gadget_cons[2];
			}
			
			// tooltip for backpack items
			if (GUI.tooltip.StartsWith("w")) {
				int weaponIndex = int.Parse(GUI.tooltip.Substring(1));
				weapon = np.backpack.weapons[weaponIndex];
			}
			else if (GUI.tooltip.StartsWith("m")) {
				int magIndex = int.Parse(GUI.tooltip.Substring(1));
				mag = np.backpack.magazines[magIndex];
			}
			else if (GUI.tooltip.StartsWith("c")) {
				int consumableIndex = int.Parse(GUI.tooltip.Substring(1));
				consumable = np.backpack.consumables[consumableIndex];
			}
			
			// Nothing is drawn unless at least one of the three candidates has settings.
			if (weapon == null || weapon.settings == null) {
				if (consumable == null || consumable.settings == null) {
					if (mag == null || mag.settings == null) {
						return;
					}
				}
			}
			
			Vector2 scrPos = GUIUtility.ScreenToGUIPoint(Input.mousePosition);
			
			// The 281x140 box sits just left of the inventory panel: that panel spans
			// Screen.width-360 to Screen.width-10, so the box's right edge lands at
			// Screen.width-370. Subtracting the bottom-up pointer y from Screen.height gives a
			// top-down y, and -70 centres the box on it; with Screen.height 1080 and y 300 the top
			// is at 710.
			Rect tooltipRect = new Rect(Screen.width - 370 - 281, Screen.height - scrPos.y - 70, 281, 140);
			tooltipRect.x = Mathf.Min(Screen.width - tooltipRect.width, tooltipRect.x);
			
			// The background is drawn at 80% opacity, then the colour is reset so the icon draws
			// fully opaque.
			GUI.color = new Color(1, 1, 1, 0.8f);
			GUI.Label(tooltipRect, string.Empty, "tooltip");
			GUI.color = Color.white;
			
			// The box is resized to the icon's own texture size and centred inside the 281x140
			// area; a 200x100 icon moves right by 40.5 and down by 20.
			if (weapon != null && weapon.settings != null) {
				tooltipRect.width = weapon.settings.icon.width;
				tooltipRect.height = weapon.settings.icon.height;
				tooltipRect.x += (281 - tooltipRect.width) / 2.0f;
				tooltipRect.y += (140 - tooltipRect.height) / 2.0f;
				
				GUI.DrawTexture(tooltipRect, weapon.settings.icon, ScaleMode.StretchToFill, true);
			}
			
			if (mag != null && mag.settings != null && mag.settings.icon != null) {
				tooltipRect.width = mag.settings.icon.width;
				tooltipRect.height = mag.settings.icon.height;
				tooltipRect.x += (281 - tooltipRect.width) / 2.0f;
				tooltipRect.y += (140 - tooltipRect.height) / 2.0f;
				
				GUI.DrawTexture(tooltipRect, mag.settings.icon, ScaleMode.StretchToFill, true);
			}
			
			if (consumable != null && consumable.settings != null && consumable.settings.icon != null) {
				tooltipRect.width = consumable.settings.icon.width;
				tooltipRect.height = consumable.settings.icon.height;
				tooltipRect.x += (281 - tooltipRect.width) / 2.0f;
				tooltipRect.y += (140 - tooltipRect.height) / 2.0f;
				
				GUI.DrawTexture(tooltipRect, consumable.settings.icon, ScaleMode.StretchToFill, true);
			}
		}
	}
	
	/// <summary>
	/// Lays out the right-hand panel: an Equip section with five fixed slots, then a scrolling list
	/// of the player's own bag. Every row is begun with a GUIContent whose tooltip is the tag
	/// _handleTooltips decodes. Buttons only send requests to the server, plus a local sound for
	/// drops and uses, so the lists shown here are never edited by this method.
	/// </summary>
	public void _drawInventory() {
		GUILayoutOption optLabelWidth = GUILayout.MinWidth(70);		
		NetPlayer np = NetPlayer.myNetPlayer;
		
		// 350 wide and 200 shorter than the screen, right-aligned with a 10 px margin and centred
		// vertically, which puts its top at y = 100.
		Rect rc = new Rect(0, 0, 350, Screen.height - 200);
		rc.x = Screen.width - rc.width - 10;
		rc.y = (Screen.height - rc.height) / 2.0f;
		
		GUI.skin = Game.instance.guiSkin;
		GUILayout.BeginArea(rc);
		
		GUILayout.BeginVertical("Panel", GUILayout.ExpandHeight(true));
		
		GUILayout.Label("Equip", "Panel header dark");
			
		GUILayout.BeginVertical("Panel body");
		
		GUILayout.BeginHorizontal(new GUIContent(string.Empty, "prim"), "InvItemBackground");
		
		GUILayout.Label("PRIMARY", "Paragraph", optLabelWidth);
		
		// se c'e' una primary equip, la mostro
		if (np.equip.weapon_primary != null && np.equip.weapon_primary.settings != null) {
			GUILayout.Label(np.equip.weapon_primary.ToString(), "Paragraph");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("MOVE TO BAG", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "UnEquipWpn", "prim", string.Empty, string.Empty);
				np.setCurrentWeaponIndex(np.weaponIndex);
			}
		}
		
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal(new GUIContent(string.Empty, "sec"), "InvItemBackground");
		
		GUILayout.Label("SECONDARY", "Paragraph", optLabelWidth);
		
		// se c'e' una secondary equip, la mostro
		if (np.equip.weapon_secondary != null && np.equip.weapon_secondary.settings != null) {
			GUILayout.Label(np.equip.weapon_secondary.ToString(), "Paragraph");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("MOVE TO BAG", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "UnEquipWpn", "sec", string.Empty, string.Empty);
			}
		}
		
		GUILayout.EndHorizontal();
		
		// Gadget slots are labelled 1 to 3 but tagged and sent with the 0-based index i; if a slot
		// holds both a weapon and a consumable only the weapon is listed.
		for (int i = 0; i < 3; i++) {
			GUILayout.BeginHorizontal(new GUIContent(string.Empty, "gad" + i), "InvItemBackground");
			GUILayout.Label(string.Format("Gadget {0}", i + 1), "Paragraph", optLabelWidth);
			
			// se c'e' un gadget equip, lo mostro
			if (np.equip.gadget_wpn[i] != null && np.equip.gadget_wpn[i].settings != null) {
				GUILayout.Label(np.equip.gadget_wpn[i].ToString(), "Paragraph");
				GUILayout.FlexibleSpace();
				if (GUILayout.Button("MOVE TO BAG", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "UnEquipGad", i.ToString(), string.Empty, string.Empty);
				}
			}
			else if (np.equip.gadget_cons[i] != null && np.equip.gadget_cons[i].settings != null) {
				GUILayout.Label(np.equip.gadget_cons[i].ToString(), "Paragraph");
				GUILayout.FlexibleSpace();
				if (GUILayout.Button("MOVE TO BAG", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "UnEquipGad", i.ToString(), string.Empty, string.Empty);
				}
			}

			GUILayout.EndHorizontal();
		}
		
		GUILayout.EndVertical();
		
		GUILayout.EndVertical();
		
		GUILayout.BeginVertical("Panel", GUILayout.ExpandHeight(true));
		
		InventoryBag bag = np.backpack;		
		GUILayout.Label(string.Format("{0} - {1:0.0} / {2} kg", bag.name, bag.totalWeight, bag.maxWeight), "Panel header dark");
		
		GUILayout.BeginVertical("Panel body");
		
		scrollPosInventory = GUILayout.BeginScrollView(scrollPosInventory, false, true);
		
		// mostro le armi che ci sono nella backpack
		for (int i = 0; i < bag.weapons.Count; i++) {
			Weapon wpn = bag.weapons[i];
			if (wpn == null || wpn.settings == null) continue;
			
			GUILayout.BeginHorizontal(new GUIContent(string.Empty, "w" + i), "InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvWeaponIcon");
			GUILayout.Label(wpn.ToString(), "Paragraph");
			GUILayout.FlexibleSpace();
			// The weapon's equip slot decides the buttons: primary and secondary weapons get one
			// EQUIP aimed at "prim" or "sec", gadgets get three aimed at "g1" to "g3", which are
			// 1-based unlike the index sent by "UnEquipGad". Any other slot value gets no equip
			// button.
			switch (wpn.settings.equipSlot) {
			case PlayerWeapon.EquipSlot.PRIMARY_WPN:
				if (GUILayout.Button("EQUIP", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "EquipWpn", i.ToString(), "prim", string.Empty);
				}
				break;
			case PlayerWeapon.EquipSlot.SECONDARY_WPN:
				if (GUILayout.Button("EQUIP", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "EquipWpn", i.ToString(), "sec", string.Empty);
				}
				break;
			case PlayerWeapon.EquipSlot.GADGET:
				if (GUILayout.Button("E1", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "EquipWpn", i.ToString(), "g1", string.Empty);
				}
				if (GUILayout.Button("E2", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "EquipWpn", i.ToString(), "g2", string.Empty);
				}
				if (GUILayout.Button("E3", "InvSmallBtn")) {
					Server.sendGameMsgToServer(np, "EquipWpn", i.ToString(), "g3", string.Empty);
				}
				break;
			}
			if (GUILayout.Button("DROP", "InvSmallBtn")) {
				// The drop sound plays at once at the player's position, without waiting for any
				// reply.
				Server.sendGameMsgToServer(np, "DropWpn", i.ToString(), string.Empty, string.Empty);
				AudioManager.instance.playOneShot(wpn.settings.sound_dropped, 0.5f, 1.0f, np.actor.transform.position);
			}
			
			GUILayout.EndHorizontal();
		}
		
		if (bag.weapons.Count != 0) GUILayout.Space(10);
		
		// mostro i magazzini
		for (int i = 0; i < bag.magazines.Count; i++) {
			Magazine mag = bag.magazines[i];
			if (mag == null || mag.settings == null) continue;
			
			GUILayout.BeginHorizontal(new GUIContent(string.Empty, "m" + i), "InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvMagazineIcon");
			GUILayout.Label(mag.ToString(), "Paragraph");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("USE", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "UseMagazine", i.ToString(), string.Empty, string.Empty);
				AudioManager.instance.playOneShot(mag.settings.sound_use, 0.5f, 1.0f, np.actor.transform.position);
			}
			if (GUILayout.Button("DROP", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "DropMagazine", i.ToString(), string.Empty, string.Empty);
				AudioManager.instance.playOneShot(mag.settings.sound_drop, 0.5f, 1.0f, np.actor.transform.position);
			}
			
			GUILayout.EndHorizontal();
		}
		
		if (bag.magazines.Count != 0) GUILayout.Space(10);
		
		// mostro i consumabili
		for (int i = 0; i < bag.consumables.Count; i++) {
			Consumable consumable = bag.consumables[i];
			if (consumable == null || consumable.settings == null) continue;
			
			GUILayout.BeginHorizontal(new GUIContent(string.Empty, "c" + i), "InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvConsumableIcon");
			GUILayout.Label(consumable.settings.name_en, "Paragraph");
			GUILayout.FlexibleSpace();
			
			if (GUILayout.Button("USE", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "UseConsumable", i.ToString(), string.Empty, string.Empty);
				AudioManager.instance.playOneShot(consumable.settings.sound_consume, 0.5f, 1.0f, np.actor.transform.position);
			}
			if (GUILayout.Button("DROP", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "DropConsumable", i.ToString(), string.Empty, string.Empty);
				AudioManager.instance.playOneShot(consumable.settings.sound_drop, 0.5f, 1.0f, np.actor.transform.position);
			}
			
			GUILayout.EndHorizontal();
		}
		
		// The gap above the resource list depends on the resource count, not on the consumables
		// above it.
		if (bag.resources.Count != 0) GUILayout.Space(10);
		
		// mostro le resources
		for (int i = 0; i < bag.resources.Count; i++) {
			Resource resource = bag.resources[i];
			if (resource == null || resource.settings == null) continue;
			
			GUILayout.BeginHorizontal(new GUIContent(string.Empty, "r" + i), "InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvResourceIcon");
			GUILayout.Label(resource.settings.name_en, "Paragraph");
			GUILayout.FlexibleSpace();
			
			if (GUILayout.Button("DROP", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "DropResource", i.ToString(), string.Empty, string.Empty);
				AudioManager.instance.playOneShot(resource.settings.sound_drop, 0.5f, 1.0f, np.actor.transform.position);
			}
			
			GUILayout.EndHorizontal();
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();

		GUILayout.EndVertical();

		GUILayout.EndVertical();
		
		GUILayout.EndArea();
		
		GUI.color = Color.white;
	}
	
	/// <summary>
	/// Draws the opened dropped backpack as a mirror of the bag list, on the left at x = 10. Rows
	/// carry no tooltip tag, and each TAKE button sends "TakeFromBag" with the item kind letter,
	/// the list index and the backpack object's name, so the message names both the item and the
	/// backpack.
	/// </summary>
	private void _drawBackpack() {
		NetPlayer np = NetPlayer.myNetPlayer;
		InventoryBag bag = _backpack.bag;
		
		Rect rc = new Rect(0, 0, 350, Screen.height - 200);
		rc.x = 10;
		rc.y = (Screen.height - rc.height) / 2.0f;
		
		GUI.skin = Game.instance.guiSkin;
		GUILayout.BeginArea(rc);
		
		GUILayout.BeginVertical("Panel", GUILayout.ExpandHeight(true));
		
		GUILayout.Label(string.Format("{0} - {1:0.0} / {2} kg", bag.name, bag.totalWeight, bag.maxWeight), "Panel header dark");
		
		GUILayout.BeginVertical("Panel body");
		
		scrollPosBackpack = GUILayout.BeginScrollView(scrollPosBackpack, false, true);
		
		// mostro le armi che ci sono nella backpack
		for (int i = 0; i < bag.weapons.Count; i++) {
			Weapon wpn = bag.weapons[i];
			if (wpn == null || wpn.settings == null) continue;
			
			GUILayout.BeginHorizontal("InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvWeaponIcon");
			GUILayout.Label(wpn.ToString(), "Paragraph");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("TAKE", "InvSmallBtn")) {
				// Only weapons are checked against the player's own bag before sending: if
				// checkFull reports no room for the weapon's weight, a notice shows for 3 seconds
				// and nothing is sent. Magazines and consumables are requested without this check.
				if (np.backpack.checkFull(wpn.settings.weight)) {
					MatchObjectiveUI mou = FindObjectOfType(typeof(MatchObjectiveUI)) as MatchObjectiveUI;
					mou.setObjectiveText("Backpack is full", 3.0f);
				}
				else {
					Server.sendGameMsgToServer(np, "TakeFromBag", "w", i.ToString(), _backpack.name);
					AudioManager.instance.playOneShot(wpn.settings.sound_pickup, 0.5f, 1.0f, np.actor.transform.position);
				}
			}
			
			GUILayout.EndHorizontal();
		}
		
		if (bag.weapons.Count != 0) GUILayout.Space(10);
		
		// mostro i magazzini
		for (int i = 0; i < bag.magazines.Count; i++) {
			Magazine mag = bag.magazines[i];
			if (mag == null || mag.settings == null) continue;
			
			GUILayout.BeginHorizontal("InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvMagazineIcon");
			GUILayout.Label(mag.ToString(), "Paragraph");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("TAKE", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "TakeFromBag", "m", i.ToString(), _backpack.name);
				AudioManager.instance.playOneShot(mag.settings.sound_pickup, 0.5f, 1.0f, np.actor.transform.position);
			}
			
			GUILayout.EndHorizontal();
		}
		
		if (bag.magazines.Count != 0) GUILayout.Space(10);
		
		// mostro i consumabili
		for (int i = 0; i < bag.consumables.Count; i++) {
			Consumable consumable = bag.consumables[i];
			if (consumable == null || consumable.settings == null) continue;
			
			GUILayout.BeginHorizontal("InvItemBackground");
			
			GUILayout.Label(string.Empty, "InvConsumableIcon");
			GUILayout.Label(consumable.settings.name_en, "Paragraph");
			GUILayout.FlexibleSpace();
			
			if (GUILayout.Button("TAKE", "InvSmallBtn")) {
				Server.sendGameMsgToServer(np, "TakeFromBag", "c", i.ToString(), _backpack.name);
				AudioManager.instance.playOneShot(consumable.settings.sound_pickup, 0.5f, 1.0f, np.actor.transform.position);
			}
			
			GUILayout.EndHorizontal();
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();
		
		GUILayout.EndVertical();

		GUILayout.EndVertical();
		
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Opens the given dropped backpack together with the inventory so both lists show side by
	/// side; Update closes the backpack again once the player is more than 2 units from it.
	/// </summary>
	public void showBackpack(DroppedBackpack backpack) {
		_backpack = backpack;
		showInventory = true;
	}
}

}
