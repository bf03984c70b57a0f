using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIA {
	// Handles caching of assets - Assumes the cache has enough space to hold all asset bundles
	//
	// For each added bundle we check whether it is already in cache. If a bundle isn't in cache we download it,
	// then its assets are added to the asset pool.
	//
	// That way you can guarantee that the level (and all its assets) are ready before you call LoadLevel.
	//
	public class AssetCache : MonoBehaviour {
		
		/// <summary>
		/// Set only by OnEnable; every static entry point calls InitIfNecessary first, so it is
		/// non-null there.
		/// </summary>
		private static AssetCache instance = null;
		
		public static void AddBundles (string[] bundleURLs) {
			InitIfNecessary();
			instance.StartCoroutine(instance.DownloadIfNecessaryInternal(bundleURLs));
		}
		
		public static Object LoadAsset (string assetName) {
			InitIfNecessary();
			return instance.LoadAssetInternal(assetName);
		}
		
		public static bool IsDone () {
			InitIfNecessary();
			return instance.isDone;
		}
		
		// Automatically create an instance if one doesn't yet exist
		private static void InitIfNecessary () {
			if (instance != null) {
				return;
			}
			GameObject go  = new GameObject("AssetCache");
			// AddComponent runs OnEnable at once, so instance is assigned before the caller uses
			// it.
			go.AddComponent<AssetCache>();
		}
		
		private void OnEnable () {
			instance = this;
			// Keeps the pool alive across level loads so cached objects stay reachable.
			DontDestroyOnLoad(this);
		}
		
		private IEnumerator DownloadIfNecessaryInternal (string[] bundleURLs) {
			isDone = false;
			foreach (string url in bundleURLs) {
				Debug.Log("Downloading: " + url);
				// With version 0, a URL already in Unity's cache is read locally instead of
				// downloaded again.
				using (WWW www = WWW.LoadFromCacheOrDownload(url, 0)) {
					yield return www;
					
					if (www.error != null) {
						throw new System.Exception("WWW download had an error:" + www.error);
					}
						
					AssetBundle bundle = www.assetBundle;
					Object[] objs = bundle.LoadAll();
					
					Debug.Log("Found objects: " + objs.Length);
					
					foreach (Object obj in objs) {
						// The object named "manifest" is released instead of pooled.
						if (obj.name == "manifest") {
							Resources.UnloadAsset(obj);
						}
						else {
							AddToCache(obj);
						}
					}
					
					// Unload data, but keep objects
					bundle.Unload(false);
				}
				
			}
			// Reached only when every URL loaded; a download error throws, ending the coroutine
			// with isDone still false.
			isDone = true;
		}
		
		/// <summary>
		/// Unknown names throw rather than return null.
		/// </summary>
		private Object LoadAssetInternal (string assetName) {
			// Has the asset already been added to the cache?
			for (int i = 0; i < assetIDList.Count; i++) {
				if (assetIDList[i] == assetName) {
					return assetObjList[i];
				}
			}
			
			// The asset wasn't in the cache.
			throw new System.Exception(string.Format("Request asset '{0}' was not found in the cache", assetName));
		}
		
		public bool isDone = false;
		
		/// <summary>
		/// Parallel lists: the name at index i belongs to the object at index i, so both must
		/// change together.
		/// </summary>
		public List<string> assetIDList = new List<string>();
		public List<Object> assetObjList = new List<Object>();
		
		private void AddToCache (Object obj) {
			Debug.Log(obj.name);
			
			for (int i = 0; i < assetIDList.Count; i++) {
				// A repeated name keeps the newest object. The earlier one is unloaded only when it is
				// of the same type; another type (a prefab's own mesh) may still be used by the newest.
				if (assetIDList[i] == obj.name) {
					if (assetObjList[i].GetType() == obj.GetType()) {
						Resources.UnloadAsset(assetObjList[i]);
					}
					assetObjList[i] = obj;
					return;
				}
			}
			
			assetIDList.Add(obj.name);
			assetObjList.Add(obj);
		}
	}
}
