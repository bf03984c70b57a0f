/*
 * Keeps a 100×100 grid of floor tiles, each built from a prefab picked by tileset and prefab index
 * and parented under a generated FLOOR object at local (x,0,z). _createTileArray builds the grid
 * and one combined-mesh object for each 10×10 region. updateFloorTile, loadFromFile and clear
 * change tiles, and combine merges a region's static tile meshes into that region's shared mesh
 * and disables the source renderers. save and loadFromFile stream prefab indices, and optionally
 * halved rotations, in x-major order to a per-map file, so both must run with the same
 * saveTileAsByte and saveRotY settings.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Security.Cryptography;
using System.IO;

using System.Linq;

using System.Xml.Schema;


using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
public class MapLayer : MonoBehaviour {

	public const int MAP_SIZE = 100;
	const int REGION_SIZE = 10;

	[Serializable]
	public class Tileset {
		public string name;
		public Texture2D icon;
		public Transform[] prefab_list;
	}

	public int id;
	public Tileset[] tilesets;
	public int currentTileset;
	public int currentTile;

	Transform floorRoot;
	public class TileInfo {
		public short tilesetIndex;
		public short prefabIndex;
		public short rotY;		// rotation in degrees, should be in 2degree intervals
		public Transform tile;
	}
	TileInfo[,] tiles;

	public Material defaultMaterial;
	public bool castShadow;

	/// <summary>
	/// One slot per region: the 10×10 regions of REGION_SIZE tiles fill the MAP_SIZE (100) slots,
	/// indexed (regionX/10)*10 + regionZ/10.
	/// </summary>
	public Mesh[] combinedMesh = new Mesh[MAP_SIZE];
	public GameObject[] combinedObject = new GameObject[MAP_SIZE];

	public bool saveTileAsByte = true;
	public string saveStreamName = "floor";
	public bool saveRotY = false;

	public TileInfo getTile(int x, int z) {
		return tiles[x,z];
	}

	void Start() {
		_createTileArray();
	}

	/// <summary>
	/// Returns one short per tile, x outer and z inner, followed by the raw unhalved rotY when
	/// saveRotY is set, so 10000 or 20000 values.
	/// </summary>
	public short[] getBinaryData() {
		List<short> data = new List<short>();
		
		for(int x = 0; x < MAP_SIZE; x++){
			for(int z = 0; z < MAP_SIZE; z++){
				TileInfo tile = tiles[x,z];
				
				data.Add(tile.prefabIndex);
				
				if(saveRotY)
					data.Add(tile.rotY);
			}
		}

		return data.ToArray();
	}

	public void save(string mapName) {
		string streamFilename =  string.Format("{0}/maps/{1}/{2}", Utils.getSavegameDir (), mapName, saveStreamName);

		Directory.CreateDirectory (string.Format("{0}/maps/{1}", Utils.getSavegameDir(), mapName));
		Debug.Log ("Saving " + this.name + " data in " + streamFilename);
		FileStream s = new FileStream(streamFilename, FileMode.Create);
		BinaryWriter w = new BinaryWriter(s);

		for(int x = 0; x < MAP_SIZE; x++){
			for(int z = 0; z < MAP_SIZE; z++){
				TileInfo tile = tiles[x,z];

				// In byte mode an empty tile's -1 is written as 255, which loadFromFile maps back
				// to -1, so byte mode holds prefab indices 0 to 254 only.
				if(this.saveTileAsByte) {
					w.Write((byte)tile.prefabIndex);
				}
				else {
					w.Write(tile.prefabIndex);
				}

				if(this.saveRotY) {
					// The rotation is stored halved to fit a byte and doubled on load, e.g. 270
					// becomes 135 and then 270 again; an odd angle comes back as the even value
					// below it.
					w.Write((byte)(tile.rotY / 2));
				}

			}
		}

		w.Close();
	}

	public void loadFromFile(string mapName) {

		string streamFilename = string.Format("{0}/maps/{1}/{2}", Utils.getSavegameDir (), mapName, saveStreamName);
		Debug.Log ("Load from file: " + streamFilename);

		// Loading can run before Start, so the grid is created on demand.
		if(tiles == null)
			_createTileArray();

		FileStream s = new FileStream(streamFilename,FileMode.Open);
		BinaryReader w = new BinaryReader(s);

		for(int x = 0; x < MAP_SIZE; x++){
			for(int z = 0; z < MAP_SIZE; z++){
				TileInfo tile = tiles[x,z];

				if(this.saveTileAsByte) {
					tile.prefabIndex = w.ReadByte();

					if(tile.prefabIndex == 255)
						tile.prefabIndex = -1;
				}
				else {
					tile.prefabIndex = w.ReadInt16();
				}

				if(this.saveRotY) {
					tile.rotY = (short)(w.ReadByte() * 2);
				}

				// destroy the prefab, if it's there
				if(tile.tile != null) {
					Destroy(tile.tile.gameObject);
				}

				// Tiles are instantiated at the origin and then placed by local position under
				// floorRoot, one unit per tile.
				Vector3 position = new Vector3(x,0,z);
				Quaternion rotation = Quaternion.Euler(0,tile.rotY,0);

				if(tile.prefabIndex != -1) {
					try {
					// tilesetIndex is not in the stream, so each tile uses the tilesetIndex its
					// TileInfo already holds, which is 0 on a new grid; a bad index is logged and
					// the loop goes on to the next tile.
					tile.tile = Instantiate(tilesets[tile.tilesetIndex].prefab_list[tile.prefabIndex], Vector3.zero, rotation) as Transform;
					tile.tile.parent = floorRoot;
					tile.tile.localPosition = position;
					}
					catch(Exception e) {
						Debug.LogException(e);
					}
				}
				else {
					tile.tile = null;
				}
			}
		}

		w.Close();

		// Newly loaded tiles draw through their own renderers until combineAll merges them into
		// the region meshes.
		combineAll();
	}

	public void clear() {
		for(int x = 0; x < MAP_SIZE; x++){
			for(int z = 0; z < MAP_SIZE; z++){

				TileInfo tile = tiles[x,z];

				// destroy the prefab, if it's there
				if(tile.tile != null) {
					Destroy(tile.tile.gameObject);
				}

				// Only the prefab is reset; rotY and tilesetIndex keep their values.
				tile.prefabIndex = -1;
				tile.tile = null;
			}
		}

		// With no tiles left, every region mesh is rebuilt empty.
		combineAll();
	}

	public void combineAll() {
		Debug.Log ("Combine all - " + this.name);
		for(int regionX = 0; regionX < MAP_SIZE; regionX += REGION_SIZE){
			for(int regionZ = 0; regionZ < MAP_SIZE; regionZ += REGION_SIZE){
				combine(regionX, regionZ);
			}
		}
	}

	void _createTileArray() {
		// Any earlier floor root and region objects are destroyed first, so calling this again
		// starts a fresh empty map.
		if(floorRoot != null)
			Destroy(floorRoot.gameObject);

		floorRoot = new GameObject("FLOOR").transform;
		floorRoot.parent = transform;
		floorRoot.localPosition = Vector3.zero;

		tiles = new TileInfo[MAP_SIZE, MAP_SIZE];

		for(int x = 0; x < MAP_SIZE; x++){
			for(int z = 0; z < MAP_SIZE; z++){
				TileInfo tile = new TileInfo();
				tile.prefabIndex = -1;
				tiles[x, z] = tile;
			}
		}

		combinedMesh = new Mesh[MAP_SIZE];
		int id = 0;

		for(int regionX = 0; regionX < MAP_SIZE; regionX += REGION_SIZE){
			for(int regionZ = 0; regionZ < MAP_SIZE; regionZ += REGION_SIZE){

				GameObject go = new GameObject(string.Format("Combined {0},{1}",regionX,regionZ));
				go.transform.parent = transform;
				// Set at the world origin because combine bakes each part's localToWorldMatrix
				// into the vertices.
				go.transform.position = Vector3.zero;

				Mesh mesh = new Mesh();
				mesh.name = go.name;

				if(combinedObject[id] != null) {
					Destroy(combinedObject[id]);
				}

				combinedObject[id] = go;
				combinedMesh[id] = mesh;

				MeshFilter mf = go.AddComponent<MeshFilter>();
				mf.mesh = mesh;

				MeshRenderer mr = go.AddComponent<MeshRenderer>();
				mr.sharedMaterial = defaultMaterial;
				mr.castShadows = castShadow;

				id++;

				combine(regionX,regionZ);
			}
		}
	}

	/// <summary>
	/// Replaces one tile's prefab without rebuilding the region mesh; combine(x, z) refreshes that.
	/// </summary>
	public void updateFloorTile(int x, int z, short roty, short tilesetIndex, short prefabID) {
		if(tiles == null)
			_createTileArray();

		TileInfo tile = tiles[x,z];

		tile.rotY = roty;
		tile.tilesetIndex = tilesetIndex;
		tile.prefabIndex = prefabID;

		// destroy the prefab, if it's there
		if(tile.tile != null) {
			Destroy(tile.tile.gameObject);
		}

		Vector3 position = new Vector3(x,0,z);
		Quaternion rotation = Quaternion.Euler(0,tile.rotY,0);

		// prefabID -1 means an empty tile; any other value must index prefab_list of the given
		// tileset.
		if(prefabID != -1) {
			tile.tile = Instantiate(tilesets[tilesetIndex].prefab_list[tile.prefabIndex], Vector3.zero, rotation) as Transform;
			tile.tile.parent = floorRoot;
			tile.tile.localPosition = position;
		}
		else {
			tile.tile = null;
		}
	}

	public void combine(int tileX, int tileZ) {

		// Any tile coordinate is rounded down to its region, e.g. tileX 37 gives startX 30 and
		// endX 40.
		int startX = (tileX / REGION_SIZE) * REGION_SIZE;
		int startZ = (tileZ / REGION_SIZE) * REGION_SIZE;
		int endX = startX + REGION_SIZE;
		int endZ = startZ + REGION_SIZE;

		List<CombineInstance> combine = new List<CombineInstance>();

		for(int x = startX; x < endX; x++){
			for(int z = startZ; z < endZ; z++){

				if(tiles[x,z].tile == null)
					continue;

				TileProperties properties = tiles[x,z].tile.GetComponent<TileProperties>();
				// Tiles whose TileProperties is marked non-static keep their own renderers and are
				// left out; tiles without a TileProperties count as static.
				if(properties != null && !properties.isStatic)
					continue;

				Transform tile = tiles[x,z].tile.transform;

				MeshRenderer[] mr = tile.GetComponentsInChildren<MeshRenderer>();

				foreach(MeshRenderer m in mr) {
					if(m == null)
						continue;

					Mesh meshToUse = m.gameObject.GetComponent<MeshFilter>().sharedMesh;

					// Create CombineInstance struct
					CombineInstance ci = new CombineInstance();

					// assign mesh
					ci.mesh = meshToUse;

					// assign transform matrix.
					ci.transform = m.transform.localToWorldMatrix;

					// add this mesh to the list of meshes...
					combine.Add(ci);

					// Disabling the source renderer leaves only the combined copy visible, so the
					// geometry isn't drawn twice.
					m.enabled = false;
				}
			}
		}

		// Matches the order _createTileArray used: tileX 37 and tileZ 52 give 30 + 5, region 35.
		int regionId = ((tileX / REGION_SIZE) * REGION_SIZE) + (tileZ / REGION_SIZE);
		Mesh combinationTarget = combinedMesh[regionId];
		// true merges all parts into one submesh, so the region draws with its single material.
		combinationTarget.CombineMeshes(combine.ToArray(), true);

		combinedObject[regionId].name = string.Format ("Combined {0:00},{1:00} - {2}", tileX, tileZ, combine.Count);
	}
}}
