/*
 * Spawns random item prefabs on the ground inside a circular area, only on the network server;
 * elsewhere the GameObject destroys itself on enable. spawnItems picks a count, a point in the
 * disc and a prefab, snaps the point to the floor by raycast, calls the static spawnItem, then
 * sets ammunition counts.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT {
public class ItemSpawner : MonoBehaviour {

	public Transform[] itemsPool;
	public int minItemsToSpawn;
	public int maxItemsToSpawn;
	public static int progressiveID = 0;
	
	public LayerMask placeOnFloorLayers;
	
	private static int layer = -1;
	
	// Use this for initialization
	void Start () {
		progressiveID = 0;
	}
	
	void OnEnable() {
		if (!Network.isServer) {
			Destroy(gameObject);
			return;
		}
	}
	
	public void spawnItems() {
		float radius = transform.localScale.x / 2.0f;
		// The int overload excludes the upper bound: min 2 and max 5 gives 2, 3 or 4 items.
		int num = UnityEngine.Random.Range(minItemsToSpawn, maxItemsToSpawn);
		
		for (int i = 0; i < num; i++) {
			Vector2 xz = UnityEngine.Random.insideUnitCircle * radius;
			Vector3 pos = transform.position;
			pos.x += xz.x;
			pos.z += xz.y;
			_placeOnFloor(ref pos);
			
			int randomIndex = UnityEngine.Random.Range(0, itemsPool.Length);
			
			string name = string.Format("I{0}", progressiveID);
			progressiveID++;
			
			try {
				Transform objInfo = spawnItem(itemsPool[randomIndex], name, pos, UnityEngine.Random.Range(0, 360));
				ObjectInfo oi = objInfo.GetComponent<ObjectInfo>();
				if (oi != null) {
					// One bullet by default, raised to a full magazine when the item has a weapon
					// with a magazine type or is itself a magazine.
					oi.numBullets = 1;
					if (oi.weaponType != null && oi.weaponType.magazineType != null) {
						oi.numBullets = oi.weaponType.magazineType.maxNumBullets;
					}
					else if (oi.magazineType != null) {
						oi.numBullets = oi.magazineType.maxNumBullets;						
					}
				}
			}
			catch (Exception e) {
				Debug.LogError(itemsPool[randomIndex].name + " " + e);
			}
		}
	}
	
	void _placeOnFloor(ref Vector3 pos) {
		// Casting from 50 above over 100 units finds floor up to 50 above or below the point; if
		// nothing is hit the point stays 50 up.
		pos.y += 50;
		
		RaycastHit hit;
		Ray ray = new Ray(pos, new Vector3(0, -1, 0));
		if (Physics.Raycast(ray, out hit, 100, placeOnFloorLayers)) {
			pos.y = hit.point.y;
		}
	}
	
	/// <summary>
	/// Keeps the prefab's own x and z rotation and local y offset, replaces only the yaw, and adds
	/// a kinematic, gravity-free Rigidbody when none exists.
	/// </summary>
	public static Transform spawnItem(Transform prefab, string name, Vector3 pos, int roty) {
		if (layer == -1) layer = LayerMask.NameToLayer("ObjInfo");
		
		Vector3 rot = prefab.transform.localEulerAngles;
		rot.y = roty;
		
		pos.y += prefab.transform.localPosition.y;
		
		Transform t = Instantiate(prefab, pos, Quaternion.Euler(rot)) as Transform;
		t.gameObject.layer = layer;
		t.gameObject.name = name;
		
		if (t.rigidbody == null) {
			Rigidbody r = t.gameObject.AddComponent<Rigidbody>();
			r.isKinematic = true;
			r.useGravity = false;
		}
		
		GameObject go = GameObject.Find("_GROUND ITEMS_");
		if (go == null) {
			go = new GameObject("_GROUND ITEMS_");
		}
		t.parent = go.transform;
		
		return t;
	}
	
}

}
