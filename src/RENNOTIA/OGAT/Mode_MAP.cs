/*
 * A networked tile map editor game mode. It finds six tile layers (floor, layout, misc, furniture,
 * gameplay, nature) lazily in the scene. The local player picks a tile in a 200-pixel panel on the
 * right edge of the screen, and a ghost copy of that tile follows the pointer. placeObject and
 * deleteObject send "newObj"/"delObj" to the server, which rebroadcasts them so each client's
 * C_handleMsg parses and applies them. On the wire, coordinates are centered, so receivers add 50
 * to map them onto a 100x100 cell grid. A joining player gets the whole map through sendMap:
 * "mapBegin" clears client layers, one "setObj" goes out per occupied cell, and "mapEnd" combines
 * every layer.
 */
using System.Collections;
using UnityEngine;
using System.IO;

namespace RENNOTIA.OGAT
{
    public class Mode_MAP : RENNOTIA.OGATMOD.GameMode
    {
		public enum Page { PLAY_PAGE, BUILD_PAGE, SETTINGS_PAGE };
		/// <summary>
		/// Starts on the build page; C_drawToolPanel switches the local weapon to index 0 on this
		/// page and to index 1 on the play page.
		/// </summary>
		public Page page = Page.BUILD_PAGE;

		public Vector2 scrollPos = Vector2.zero;
		[Header("___Custom___")]
		public MapLayer activeLayer;
		PlayerInput pInput;
		/// <summary>
		/// Holds the ambient light saved when "Sun on/off" turns gray light on, so that turning it
		/// off restores the earlier value.
		/// </summary>
		Color originalAmbient = Color.black;

		public ClassSelection _classSelectionUI;
		
		/// <summary>
		/// A live instance of the selected tile with the ghost material and no enabled colliders;
		/// its position and Y angle are what placeObject and deleteObject send.
		/// </summary>
		public Transform ghost;
		public Material mat_ghost;
		public Transform selectedTile;
		/// <summary>
		/// Degrees around Y. C_selectTile rounds it down to a multiple of the tile's minAngle, and
		/// it is forced to 0 while the floor layer is active.
		/// </summary>
		public int selectedTileRoty;
		public MapLayer _layerFloor;
		public MapLayer _layerLayout;
		public MapLayer _layerMisc;
		public MapLayer _layerFurniture;
		public MapLayer _layerGameplay;
		public MapLayer _layerNature;

		/// <summary>
		/// Uses the serialized reference when it is set, otherwise finds the scene object by name
		/// on first read and caches it; the named object must exist in the scene by then. The five
		/// properties below follow the same pattern.
		/// </summary>
		MapLayer layer_floor
		{
			get
			{
				if (_layerFloor == null)
				{
					_layerFloor = GameObject.Find("Layer FLOOR").GetComponent<MapLayer>();
				}
				return _layerFloor;
			}
		}

		MapLayer layer_layout
		{
			get
			{
				if (_layerLayout == null)
				{
					_layerLayout = GameObject.Find("Layer LAYOUT").GetComponent<MapLayer>();
				}
				return _layerLayout;
			}
		}

		MapLayer layer_misc
		{
			get
			{
				if (_layerMisc == null)
				{
					_layerMisc = GameObject.Find("Layer MISC").GetComponent<MapLayer>();
				}
				return _layerMisc;
			}
		}

		MapLayer layer_gameplay
		{
			get
			{
				if (_layerGameplay == null)
				{
					_layerGameplay = GameObject.Find("Layer GAMEPLAY").GetComponent<MapLayer>();
				}
				return _layerGameplay;
			}
		}

		MapLayer layer_nature
		{
			get
			{
				if (_layerNature == null)
				{
					_layerNature = GameObject.Find("Layer NATURE").GetComponent<MapLayer>();
				}
				return _layerNature;
			}
		}

		MapLayer layer_furniture
		{
			get
			{
				if (_layerFurniture == null)
				{
					_layerFurniture = GameObject.Find("Layer FURNITURE").GetComponent<MapLayer>();
				}
				return _layerFurniture;
			}
		}

		/// <summary>
		/// Unity calls this after a scene load; yielding one frame first means the floor lookup and
		/// the selection of tile 0 (which builds the ghost) run on the frame after the load.
		/// </summary>
		IEnumerator OnLevelWasLoaded(int nLevel)
		{
			yield return null;
			activeLayer = layer_floor;
			C_selectTile(activeLayer, 0);
		}

		CamSettings camSettings;
		bool lightsOn = false;

		public override void LoadConfig()
		{
			config = new ModeConfig();
			
			config.modeType = Category.WIP;

			//Requirements
			config.requirePremium = true;
			config.requireStandalone = false;
			config.requireDedicated = false;

			config.locked = true;

			config.hasKD = false;
			config.hasTimeLimit = false;
			config.hasAutoJoin = true;
			config.hasMaxLives = false;
			config.hasAutoswap = false;

			config.blueRedRatio = 0.5f;
			config.quitWhenTeamEmpty = false;

			config.modeName = "Map editor";
			config.modeNameShort = "MAP";
			config.blueTeamLabel = "Blue";
			config.redTeamLabel = "Red";
		}

		public override void gm_onInit()
		{
			Match match = game.match;
			match.respawnTime_blue.val = 5.0f;
			match.respawnTime_red.val = 5.0f;
			match.spawnKillProtectionTime_blue.val = 3.0f;
			match.spawnKillProtectionTime_red.val = 5.0f;

			//Set the crosshair viewport
			Rect camRect = new Rect(0f, 0f, 1f, 1f);
			// Shrinks the main camera to leave the 200-pixel panel uncovered; on a 1280-pixel
			// screen the width is 1080/1280 = 0.84375, and clicks right of 1080 pixels are ignored
			// by placeObject and deleteObject.
			camRect.width = (Screen.width - 200f) / (float)Screen.width;
			Camera.main.rect = camRect;

			pInput = FindObjectOfType(typeof(PlayerInput)) as PlayerInput;
			
			PlayerCamera pCam = PlayerCamera.instance;
			// Keeps the camera settings entry whose mode is "MAP" (the last one, if several
			// match); the settings page sliders edit this entry directly.
			for (int i = 0; i < pCam.settings.Length; i++)
			{
				if (pCam.settings[i].mode == config.modeNameShort)
				{
					camSettings = pCam.settings[i];
				}
			}
		}

		/// <summary>
		/// Sends one cell as a "setObj" message "layerId|tileset|prefab|x|z|rotY" with centered
		/// coordinates, skipping empty cells (prefabIndex -1); a null dest means every player.
		/// </summary>
		void _sendTile(NetPlayer dest, MapLayer layer, int x, int z)
		{
			// Half the 100-cell grid, so cell (60, 45) goes out as 10|-5, and C_placeObject adds
			// the 50 back.
			int gridSize = 50;
			MapLayer.TileInfo ti = layer.getTile(x, z);
			if (ti.prefabIndex != -1)
			{
				string data = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 
					layer.id, 
					ti.tilesetIndex, 
					ti.prefabIndex, 
					x - gridSize, 
					z - gridSize, 
					ti.rotY);

				if (dest == null)
				{
					_sendGameMsgToAll("setObj", data, string.Empty, string.Empty);
				}
				else
				{
					_sendGameMsgToPlayer(dest, "setObj", data, string.Empty, string.Empty);
				}

			}
		}

		/// <summary>
		/// Streams the layer's save file in 1000-byte chunks, one per second, each tagged with its
		/// starting offset. The last chunk may be short: only the bytes read are passed.
		/// </summary>
		IEnumerator sendMapFile(NetPlayer dest, string mapName, MapLayer layer)
		{
			Debug.Log("[sendMapFile] layer: " + layer.saveStreamName);
			// The file is looked up as <savegame dir>/maps/<mapName>/<layer stream name>.
			string filename = string.Format("{0}/maps/{1}/{2}", RENNOTIA.Util.Utils.getSavegameDir(), mapName, layer.saveStreamName);
			Debug.Log("[sendMapFile] filename: " + filename);
			FileStream file = new FileStream(filename, FileMode.Open);

			Debug.Log("File size: " + file.Length);
			byte[] chunkArray = new byte[1000];
            
			while (true)
			{
				// The offset is taken before Read advances the stream, so a 2500-byte file goes
				// out as chunks at 0, 1000 and 2000 with lengths 1000, 1000 and 500.
				int pos = (int)file.Position;
				int read = file.Read(chunkArray, 0, 1000);
				
				Debug.Log("Read: " + read);
				
				// Read returns 0 only at end of file, which ends the loop.
				if (read == 0)
					break;
				
				byte[] chunk = new byte[read];
				System.Array.Copy(chunkArray, chunk, read);
				Server.do_sendData(
					"level", 
					pos, 
					chunk, 
					dest
				);
				yield return new WaitForSeconds(1);
			}
			file.Close();

			yield break;
		}

		/// <summary>
		/// Brackets the tiles with "mapBegin" and "mapEnd" because clients clear their layers on
		/// the first and combine them on the second, while "setObj" places tiles without combining.
		/// All six layers of each cell are sent, and the coroutine pauses 0.1 s after each of the
		/// 100 x columns, so a full send takes at least about 10 seconds.
		/// </summary>
		IEnumerator sendMap(NetPlayer dest)
		{
			float startTime = Time.realtimeSinceStartup;
			if (dest == null)
			{
				_sendGameMsgToAll("mapBegin", string.Empty, string.Empty, string.Empty);
			}
			else
			{
				_sendGameMsgToPlayer(dest, "mapBegin", string.Empty, string.Empty, string.Empty);
			}

			//Send individual tiles
			//I can't ever send them all in one go, as they are really just too much data.
			for (int x = 0; x < 100; ++x)
			{
				for (int z = 0; z < 100; ++z)
				{
					_sendTile(dest, layer_floor, x, z);
					_sendTile(dest, layer_layout, x, z);
					_sendTile(dest, layer_misc, x, z);
					_sendTile(dest, layer_furniture, x, z);
					_sendTile(dest, layer_gameplay, x, z);
					_sendTile(dest, layer_nature, x, z);
				}

				//Wait a bit to avoid uberlag
				yield return new WaitForSeconds(0.1f);
			}

			if (dest == null)
			{
				_sendGameMsgToAll("mapEnd", string.Empty, string.Empty, string.Empty);
			}
			else
			{
				_sendGameMsgToPlayer(dest, "mapEnd", string.Empty, string.Empty, string.Empty);
			}
			Debug.Log("Map sent in " + (Time.realtimeSinceStartup - startTime));
		}


		/// <summary>
		/// Runs on every GUI pass from gm_GUI. The ghost is shown only while the build tools are
		/// held, and it is snapped to whole units at height 0.1: a pointer at (3.6, 0, -2.4) puts
		/// it at (4, 0.1, -2).
		/// </summary>
		void C_moveObjectGhost()
		{
			if (ghost == null)
				return;

			if (NetPlayer.myNetPlayer.weapon.settings.weaponType != PlayerWeapon.WeaponType.BUILDTOOLS)
			{
				ghost.gameObject.SetActive(false);
				return;
			}
			else
			{
				ghost.gameObject.SetActive(true);
			}


			// Floor tiles are always placed unrotated.
			if (activeLayer == layer_floor)
				selectedTileRoty = 0;

			Vector3 pos = pInput.pointerMesh2.position;
			pos.x = Mathf.Round(pos.x);
			pos.y = 0.1f;
			pos.z = Mathf.Round(pos.z);

			ghost.position = pos;
			ghost.rotation = Quaternion.Euler(0, selectedTileRoty, 0);
		}

		
		/// <summary>
		/// A player who joins the match gets the map as it stands.
		/// </summary>
		public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
		{
			StartCoroutine(sendMap(newPlayer));
		}

		/// <summary>
		/// A tile placed or deleted by an editing player goes to everyone (the server's own handler
		/// included), in the form the client handlers read.
		/// </summary>
		public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
		{
			if (msgType == "newObj" || msgType == "delObj")
			{
				_sendGameMsgToAll(msgType, arg1, arg2, arg3);
			}
			else
			{
				Debug.LogError("[MAP] Unhandled server msg: " + msgType);
			}
		}

		/// <summary>
		/// "newObj" places the tile and combines its cell at once. "setObj" comes from the bulk
		/// sendMap stream and leaves combining to "mapEnd". "delObj" carries the layer id in arg1
		/// and "x|z" in arg2. Malformed messages are logged and dropped.
		/// </summary>
		protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
		{
			if (msgType == "newObj")
			{
				int layer, tileset, tileID;
				float x, z;
				short roty;
				if (!_parseTileData(arg1, out layer, out tileset, out tileID, out x, out z, out roty))
				{
					Debug.LogError("[MAP] Malformed msg: " + msgType);
					return;
				}

				C_placeObject(layer, tileset, tileID, x, z, roty, true);
			}
			else if (msgType == "setObj")
			{
				int layer, tileset, tileID;
				float x, z;
				short roty;
				if (!_parseTileData(arg1, out layer, out tileset, out tileID, out x, out z, out roty))
				{
					Debug.LogError("[MAP] Malformed msg: " + msgType);
					return;
				}

				C_placeObject(layer, tileset, tileID, x, z, roty, false);
			}
			else if (msgType == "delObj")
			{
				int layer;
				float x, z;
				string[] data = arg2 == null ? new string[0] : arg2.Split('|');

				if (data.Length < 2
					|| !int.TryParse(arg1, out layer)
					|| !float.TryParse(data[0], out x)
					|| !float.TryParse(data[1], out z))
				{
					Debug.LogError("[MAP] Malformed msg: " + msgType);
					return;
				}

				C_removeObject(layer, x, z);
			}

			else if (msgType == "mapBegin")
			{
				// The server's layers hold the map being sent, so only clients wipe theirs before
				// the stream.
				if (!Network.isServer)
				{
					layer_floor.clear();
					layer_layout.clear();
					layer_nature.clear();
					layer_misc.clear();
					layer_gameplay.clear();
					layer_furniture.clear();
				}
			}
			else if (msgType == "mapEnd")
			{
				// Combining runs once per layer after the whole stream, because the "setObj" tiles
				// were written uncombined.
				layer_floor.combineAll();
				layer_layout.combineAll();
				layer_nature.combineAll();
				layer_misc.combineAll();
				layer_gameplay.combineAll();
				layer_furniture.combineAll();
			}
			else
			{
				Debug.LogError("[MAP] Unhandled msg: " + msgType);
			}
		}

		/// <summary>
		/// The panel covers the same 200-pixel strip that gm_onInit removed from the camera.
		/// Choosing the play or build page changes the local weapon index and reports it to the
		/// server as "_wpnCh".
		/// </summary>
		void C_drawToolPanel()
		{
			Rect r = new Rect(Screen.width - 200, 0, 200, Screen.height);

			GUILayout.BeginArea(r, string.Empty, "Panel");
			{
				GUILayout.BeginVertical("Panel body");
				{
					GUILayout.BeginHorizontal();
					{
						if (UI.LayoutButton("Play", page == Page.PLAY_PAGE ? "button_small_font_selected" : "button_small_font"))
						{
							page = Page.PLAY_PAGE;
						}

						if (UI.LayoutButton("Build", page == Page.BUILD_PAGE ? "button_small_font_selected" : "button_small_font"))
						{
							page = Page.BUILD_PAGE;
						}

						if (UI.LayoutButton("Settings", page == Page.SETTINGS_PAGE ? "button_small_font_selected" : "button_small_font"))
						{
							page = Page.SETTINGS_PAGE;
						}

					}
					GUILayout.EndHorizontal();

					if (page == Page.PLAY_PAGE)
					{
						if (NetPlayer.myNetPlayer.weaponIndex != 1)
						{
							NetPlayer.myNetPlayer.setCurrentWeaponIndex(1);
							Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_wpnCh", "1", string.Empty, string.Empty);
						}

						C_drawPlayPage();
					}
					else if (page == Page.BUILD_PAGE)
					{
						if (NetPlayer.myNetPlayer.weaponIndex != 0)
						{
							NetPlayer.myNetPlayer.setCurrentWeaponIndex(0);
							Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_wpnCh", "0", string.Empty, string.Empty);
						}
						
						PlayerWeapon.WeaponType wType = NetPlayer.myNetPlayer.weapon.settings.weaponType;
						// The tile picker is drawn only once the weapon change has actually given
						// the build tools.
						if (wType == PlayerWeapon.WeaponType.BUILDTOOLS)
						{
							C_drawBuildPage();
						}
					}
					else if (page == Page.SETTINGS_PAGE)
					{
						C_drawSettingsPage();
					}

				}
				GUILayout.EndVertical();

			}
			GUILayout.EndArea();
		}
		void C_drawPlayPage()
		{

		}


		/// <summary>
		/// Draws the layer toggles and tileset toggles side by side, then the current tileset's
		/// tile icons in two columns: even indices on the left, odd on the right, so five prefabs
		/// give 0, 2, 4 and 1, 3. Clicking an icon goes through C_selectTile, which rebuilds the
		/// ghost.
		/// </summary>
		void C_drawBuildPage()
		{
			if (activeLayer == null)
				activeLayer = layer_floor;
            
			GUILayout.Space(10);
            
			GUILayout.BeginHorizontal();
			{
				GUILayout.BeginVertical();
				{
					C_drawLayers();
				}
				GUILayout.EndVertical();

				GUILayout.BeginVertical();
				{
					GUILayout.Label("Tileset", "H1");
					int maxTileset = activeLayer.tilesets.Length;
					for (int i = 0; i < maxTileset; ++i)
					{
						if (UI.LayoutToggle(i == activeLayer.currentTileset, activeLayer.tilesets[i].name))
						{
							activeLayer.currentTileset = i;
						}
					}
				}
				GUILayout.EndVertical();

			}
			GUILayout.EndHorizontal();



			GUILayout.Space(20);

			// Read after the tileset toggles, so a tileset switch made in this pass already lists
			// the new tileset's tiles.
			int maxTileID = activeLayer.tilesets[activeLayer.currentTileset].prefab_list.Length;


			GUILayout.Label("Tiles", "H1");
			scrollPos = GUILayout.BeginScrollView(
				scrollPos
			);
			{
				GUILayout.BeginHorizontal();
				{
					GUILayout.Space(5);
					GUILayout.BeginVertical();
					{
						for (int i = 0; i < maxTileID; i += 2)
						{
							Transform prefab = activeLayer.tilesets[activeLayer.currentTileset].prefab_list[i];
							Texture2D tex = prefab.GetComponent<TileProperties>().icon;

							if (UI.LayoutButton(tex,
								(i == activeLayer.currentTile ? "tile_selected" : "tile")
								))
							{
								C_selectTile(activeLayer, i);
							}

						}
					}
					GUILayout.EndVertical();

					GUILayout.BeginVertical();
					{
						for (int i = 1; i < maxTileID; i += 2)
						{
							Transform prefab = activeLayer.tilesets[activeLayer.currentTileset].prefab_list[i];
							Texture2D tex = prefab.GetComponent<TileProperties>().icon;

							if (UI.LayoutButton(tex,
								(i == activeLayer.currentTile ? "tile_selected" : "tile")
								))
							{
								C_selectTile(activeLayer, i);
							}

						}
					}
					GUILayout.EndVertical();

				}
				GUILayout.EndHorizontal();

			}
			GUILayout.EndScrollView();
		}

		/// <summary>
		/// Makes index the layer's current tile and rebuilds the ghost from that prefab.
		/// </summary>
		void C_selectTile(MapLayer layer, int index)
		{
			layer.currentTile = index;

			selectedTile = layer.tilesets[layer.currentTileset].prefab_list[layer.currentTile];

			TileProperties prop = selectedTile.GetComponent<TileProperties>();
			// Integer division rounds the kept angle down to the new tile's step: 135 with a
			// minAngle of 90 becomes 90.
			selectedTileRoty = (selectedTileRoty / prop.minAngle) * prop.minAngle;

			// Destroying the old preview first keeps only one ghost in the scene.
			if (ghost != null) Destroy(ghost.gameObject);
			ghost = Instantiate(selectedTile) as Transform;

			MeshRenderer[] rendList = ghost.GetComponentsInChildren<MeshRenderer>();
			foreach (Renderer rend in rendList)
			{
				// The materials property hands back an array, so every slot is replaced and the
				// array is assigned back to take effect.
				Material[] m = rend.materials;
				for (int i = 0; i < m.Length; ++i)
				{
					m[i] = mat_ghost;
				}
				rend.materials = m;
			}

			Collider[] collList = ghost.GetComponentsInChildren<Collider>();
			foreach (Collider coll in collList)
			{
				// Disabling colliders leaves the preview copy with no physical presence in the
				// scene.
				coll.enabled = false;
			}
		}

		/// <summary>
		/// Loads every layer from the save of the match's custom map UID.
		/// </summary>
		public void loadMap()
		{
			layer_floor.loadFromFile(game.match.customMapUID);
			layer_layout.loadFromFile(game.match.customMapUID);
			layer_misc.loadFromFile(game.match.customMapUID);
			layer_nature.loadFromFile(game.match.customMapUID);
			layer_furniture.loadFromFile(game.match.customMapUID);
			layer_gameplay.loadFromFile(game.match.customMapUID);
		}

		/// <summary>
		/// Saving is offered only on the server. The camera sliders clamp tilt to 30–90 and
		/// distance to 12–30.
		/// </summary>
		void C_drawSettingsPage()
		{
			if (Network.isServer)
			{
				GUILayout.Label("Map UID: " + game.match.customMapUID, "Paragraph");
				
				if (UI.LayoutButton("Save", "button_small_font"))
				{
					CustomMaps.instance.saveMap(
						game.match.customMapUID,
						game.match.customMapTitle,
						NetworkGame.instance._userProfile.uid);
				}
			}
			
			if (UI.LayoutButton("Sun on/off", "button_small_font"))
			{
				// Turning the sun on saves the current ambient light first, so turning it off puts
				// that value back.
				if (lightsOn == true)
				{
					lightsOn = false;
					RenderSettings.ambientLight = originalAmbient;
				}
				else
				{
					lightsOn = true;
					originalAmbient = RenderSettings.ambientLight;
					RenderSettings.ambientLight = Color.gray;
				}
			}

			GUILayout.BeginHorizontal();
			{
				GUILayout.Label("Cam rot", "Mini label");
                camSettings.rotx.val = GUILayout.HorizontalSlider(camSettings.rotx.val, 30f, 90f, GUILayout.Width(110));
			}
			GUILayout.EndHorizontal();


			GUILayout.BeginHorizontal();
			{
				GUILayout.Label("Cam dist", "Mini label");
				camSettings.dist.val = GUILayout.HorizontalSlider(camSettings.dist.val, 12f, 30f, GUILayout.Width(110));
			}
			GUILayout.EndHorizontal();

			GUILayout.FlexibleSpace();
		}

		/// <summary>
		/// Each toggle selects its layer, re-selects the tile that layer last used (rebuilding the
		/// ghost) and resets the rotation to 0.
		/// </summary>
		void C_drawLayers()
		{
			GUILayout.Label("Layers", "H1");

			if (UI.LayoutToggle(activeLayer == layer_floor, "Floors"))
			{
				activeLayer = layer_floor;
				C_selectTile(activeLayer, activeLayer.currentTile);
				selectedTileRoty = 0;
			}
			if (UI.LayoutToggle(activeLayer == layer_layout, "Layout"))
			{
				activeLayer = layer_layout;
				C_selectTile(activeLayer, activeLayer.currentTile);
				selectedTileRoty = 0;
			}
			if (UI.LayoutToggle(activeLayer == layer_misc, "Misc"))
			{
				activeLayer = layer_misc;
				C_selectTile(activeLayer, activeLayer.currentTile);
				selectedTileRoty = 0;
			}
			if (UI.LayoutToggle(activeLayer == layer_nature, "Nature"))
			{
				activeLayer = layer_nature;
				C_selectTile(activeLayer, activeLayer.currentTile);
				selectedTileRoty = 0;
			}
			if (UI.LayoutToggle(activeLayer == layer_furniture, "Furniture"))
			{
				activeLayer = layer_furniture;
				C_selectTile(activeLayer, activeLayer.currentTile);
				selectedTileRoty = 0;
			}

			if (UI.LayoutToggle(activeLayer == layer_gameplay, "Gameplay"))
			{
				activeLayer = layer_gameplay;
				C_selectTile(activeLayer, activeLayer.currentTile);
				selectedTileRoty = 0;
			}
		}


		/// <summary>
		/// The ghost is updated on every GUI pass; the panel is drawn only in game while class
		/// selection is hidden.
		/// </summary>
		protected override void gm_GUI()
		{
			C_moveObjectGhost();
			
			if (game.currentState == game.state_inGame && _classSelectionUI.enabled == false)
			{
				C_drawToolPanel();
			}
		}

		public void deleteObject()
		{
			_log("Delete object");

			// Ignores clicks over the panel: with a rect width of 0.84375 on a 1280-pixel screen,
			// any x above 1080 is dropped.
			if (Input.mousePosition.x > Screen.width * Camera.main.rect.width)
				return;

			int layer = activeLayer.id;
			// The ghost position goes out with two decimals as "x|z" in arg2, and the layer id
			// goes in arg1, which is the layout C_handleMsg reads for "delObj".
			string data = string.Format("{0:0.00}|{1:0.00}", 
				ghost.position.x, 
				ghost.position.z);
			_sendGameMsgToServer(NetPlayer.myNetPlayer, "delObj", layer.ToString(), data, string.Empty);
		}

		public void placeObject()
		{
			if (Input.mousePosition.x > Screen.width * Camera.main.rect.width)
				return;
			
			int layer = activeLayer.id;
			int tileset = activeLayer.currentTileset;
			int tileID = activeLayer.currentTile;
			// Builds "layer|tileset|tile|x|z|roty" in the order _parseTileData reads, for example
			// "0|1|3|4.00|-2.00|90", with the ghost's Y angle rounded to whole degrees.
			string data = string.Format("{0}|{1}|{2}|{3:0.00}|{4:0.00}|{5}",
				layer,
				tileset,
				tileID,
				ghost.position.x,
				ghost.position.z,
				Mathf.RoundToInt(ghost.eulerAngles.y)
			);
			_sendGameMsgToServer(NetPlayer.myNetPlayer, "newObj", data, string.Empty, string.Empty);
		}

		/// <summary>
		/// Matches the id against the six layers in turn; an unknown id is logged and returns null,
		/// which C_placeObject and C_removeObject treat as nothing to do.
		/// </summary>
		MapLayer _getLayerByID(int layerID)
		{
			if (layerID == layer_floor.id) return layer_floor;
			if (layerID == layer_layout.id) return layer_layout;
			if (layerID == layer_misc.id) return layer_misc;
			if (layerID == layer_nature.id) return layer_nature;
			if (layerID == layer_furniture.id) return layer_furniture;
			if (layerID == layer_gameplay.id) return layer_gameplay;
			Debug.LogError("Unhandled layerID: " + layerID);
			return null;
		}

		bool _parseTileData(string arg, out int layer, out int tileset, out int tileID, out float x, out float z, out short roty)
		{
			// The out values are zeroed first so they are assigned even when parsing stops early.
			layer = tileset = tileID = 0;
			x = z = 0f;
			roty = 0;
			string[] data = arg == null ? new string[0] : arg.Split('|');
			// Needs at least six '|' fields, ignores any extras, and stops at the first field that
			// fails to parse.
			return data.Length >= 6
				&& int.TryParse(data[0], out layer)
				&& int.TryParse(data[1], out tileset)
				&& int.TryParse(data[2], out tileID)
				&& float.TryParse(data[3], out x)
				&& float.TryParse(data[4], out z)
				&& short.TryParse(data[5], out roty);
		}

		bool _isInsideGrid(float x, float z)
		{
			// Valid cells run from 0 up to but not including 100 on both axes.
			return x >= 0f && x < 100f && z >= 0f && z < 100f;
		}

		void C_placeObject(int layerID, int tileset, int tileID, float x, float z, short roty, bool combine) 
		{
			// Maps centered coordinates back to cells: x -2.00 becomes 48, and z 49.7 becomes
			// 99.7, which is inside the grid and truncates to cell 99.
			x += 50;
			z += 50;

			MapLayer l = _getLayerByID(layerID);
			if (l == null || !_isInsideGrid(x, z))
				return;
			// Out-of-range tileset or tile indices are dropped before anything is written to the
			// layer.
			if (tileset < 0 || tileset >= l.tilesets.Length)
				return;
			if (tileID < 0 || tileID >= l.tilesets[tileset].prefab_list.Length)
				return;
			l.updateFloorTile((short)x, (short)z, roty, (short)tileset, (short)tileID);
			if (combine) l.combine((short)x, (short)z);
		}

		void C_removeObject(int layerID, float x, float z)
		{
			x += 50;
			z += 50;

			MapLayer l = _getLayerByID(layerID);
			if (l == null || !_isInsideGrid(x, z))
				return;
			// Writes prefab -1, the empty marker that _sendTile skips, and combines the cell at
			// once.
			l.updateFloorTile((short)x, (short)z, 0, 0, -1);
			l.combine((short)x, (short)z);
		}

    }
}
