/*
 * Draws a debug GUI that queues one local bundle into AssetCache and shows whether loading has
 * finished. Once it has, the GUI fetches named assets cast to their expected types, and it can
 * also clear Unity's download cache and preview the loaded texture and text.
 */
using UnityEngine;
using System.Collections.Generic;
using RENNOTIA;
public class Tester : MonoBehaviour {
	
	private Texture2D myTex;
	
	private string textData = string.Empty;
	
	private void OnGUI () {
		if (GUILayout.Button("Add Bundles to cache")) {
			List<string> urls = new List<string>();
			
			string url = "file://" + "C:/Users/devuser/Desktop/Projects/_OGAT_/OGAT_unity/scenes.unity3d";
			urls.Add(url);
			AssetCache.AddBundles(urls.ToArray());
		}
		
		GUILayout.Label("Is ready: " + AssetCache.IsDone());
		GUILayout.Space(30.0f);
		
		// Only enable the buttons to retrieve objects if the cache is ready
		GUI.enabled = AssetCache.IsDone();
		{
			if (GUILayout.Button("Play audio 1")) {
				// The cast throws if the object cached under this name is not an AudioClip.
				audio.clip = (AudioClip)AssetCache.LoadAsset("SongA");
				audio.Play();
			}
			
			if (GUILayout.Button ("Load texture")) {
				myTex = (Texture2D)AssetCache.LoadAsset("Image_001");
			}
			
			if (GUILayout.Button ("Load JSON data")) {
				TextAsset textAsset = (TextAsset)AssetCache.LoadAsset("My JSON Data");
				textData = textAsset.text;
			}
		}
		// Restores input so the cache buttons below work while loading.
		GUI.enabled = true;
			
		GUILayout.Space(30.0f);
		if (GUILayout.Button("Clear cache")) {
			Caching.CleanCache();
		}
		GUILayout.Label("Cache size: " + Caching.spaceOccupied);
		
		// Texture and Text preview
		GUILayout.Label(myTex);
		GUILayout.Label(textData);
	}
}
