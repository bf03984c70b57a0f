/*
 * Describes a magazine item: its icon, ground prefab, sounds, weight and capacity.
 * loadFromResources loads every MagazineType in Resources on first use and caches them statically.
 * It returns the one whose GameMode.getItemID(name, true) equals the requested name, or logs an
 * error and returns null.
 */
using RENNOTIA.OGATMOD;
using UnityEngine;
using RENNOTIA.OGAT;

namespace RENNOTIA.OGAT {
	public class MagazineType : MonoBehaviour {
		public Texture2D icon;
	
		[Header("___Mesh config___")]
		public Transform groundPrefab;
	
		[Header("___Sounds___")]
		public AudioClip sound_pickup;
		public AudioClip sound_use;
		public AudioClip sound_drop;
		
		[Header("___Info___")]
		public string name_en = string.Empty;
		public float weight = 1f;
		public int maxNumBullets = 10;
		
		static MagazineType[] _allMagTypes = null;
		
		public static MagazineType loadFromResources(string name) {
			if(_allMagTypes == null) _allMagTypes = Resources.LoadAll<MagazineType>(string.Empty);
			
			for(int i=0; i<_allMagTypes.Length; i++) {
				if(GameMode.getItemID(_allMagTypes[i].name, true) == name) {
					return _allMagTypes[i];
				}
			}
				
			Debug.LogError("[PlayerWeapon.loadFromResources] resource not found: " + name);
			return null;
		}

	}
}
