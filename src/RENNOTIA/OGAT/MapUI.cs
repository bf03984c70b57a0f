/*
 * Draws the current map's texture as a centred square overlay with the local player's icon placed
 * from world coordinates. The map key toggles it only while a texture exists, and enabling the
 * component or loading a level hides it.
 */
using UnityEngine;


namespace RENNOTIA.OGAT {
public class MapUI : MonoBehaviour {
	public bool showUI;
	public Texture2D playerIcon;

	public float size = 800f;

	void OnLevelWasLoaded(int nLevel) {
		showUI = false;
	}

	void OnEnable() {
		showUI = false;
	}

	void Update() {
		if(PlayerInput.instance.GetKeyDown(InputKey.OPENMAP)
		   && Game.instance.currentMap.mapTexture != null)
			showUI = !showUI;
	}

	void OnGUI() {
		if(!showUI)
			return;

		Texture2D mapTexture = Game.instance.currentMap.mapTexture;

		if(mapTexture == null)
			return;

		GUI.depth = 80;

		size = Screen.height - 100;

		Rect mapSize = new Rect((Screen.width-size)/2, (Screen.height-size)/2, size, size);

		GUI.DrawTexture(mapSize, mapTexture);

		NetPlayer p = NetPlayer.myNetPlayer;

		Vector3 pos = p.actor.transform.position;

		drawPlayerIcon(pos, mapSize, Color.white);

	}

	void drawPlayerIcon(Vector3 pos, Rect container, Color col) {
		float mapSize = Game.instance.currentMap.mapSize;
		float mapTexScale = Game.instance.currentMap.mapTexScale;

		// World x and z become -1..1 across mapSize, with z negated because GUI y grows downward,
		// and are then scaled onto the square: with mapSize 200, x 50, scale 1 and size 980, x
		// goes 0.5, 245, 735 before the offsets and the shift that centres the 32-pixel icon.
		Rect p = new Rect(pos.x / (mapSize/2), -pos.z / (mapSize/2), 32, 32);
		
		p.x *= mapTexScale;
		p.y *= mapTexScale;

		p.x *= size/2f;
		p.y *= size/2f;
		
		p.x += size/2;
		p.y += size/2;

		p.x += Game.instance.currentMap.mapTexOffset.x;
		p.y += Game.instance.currentMap.mapTexOffset.y;

		p.x += container.x;
		p.y += container.y;

		p.x -= p.width/2;
		p.y -= p.height/2;

		GUI.color = col;
		GUI.DrawTexture(p, playerIcon);
		GUI.color = Color.white;
	}
}}
