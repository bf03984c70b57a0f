/*
 * Tracks custom maps. On enable it becomes the static instance and lists the map folders under the
 * savegame directory. Coroutines call a web service to fetch the server map list, request a new
 * map ID or upload a map, each sending the user ID and session token in the query string. After
 * one successful fetch the list is not requested again. Saving writes six named scene layers under
 * a single map UID.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
	public class CustomMaps : MonoBehaviour
	{
		/// <summary>
		/// Set in OnEnable, so the most recently enabled component is the one used.
		/// </summary>
		public static CustomMaps instance = null;
		/// <summary>
		/// Becomes true only after a reply parses, and from then on UpdateMapList returns at once.
		/// </summary>
		private bool mapListDownloaded = false;

		public string mapsDir = string.Empty;

		/// <summary>
		/// One server map entry, filled from the id, title, authorId and hash keys of the list
		/// reply.
		/// </summary>
		[System.Serializable]
		public class CustomMapInfo
		{
			public string UID = string.Empty;
			public string title = string.Empty;
			public string authorUID = string.Empty;
			public string hash = string.Empty;
		}
		public System.Collections.Generic.List<CustomMapInfo> maps = new System.Collections.Generic.List<CustomMapInfo>();

		/// <summary>
		/// Names of the folders under mapsDir, used as local map IDs.
		/// </summary>
		public System.Collections.Generic.List<string> localMapIDs = new System.Collections.Generic.List<string>();

		void OnEnable()
		{
			instance = this;

			mapsDir = string.Format("{0}/maps", Utils.getSavegameDir());

			localMapIDs.Clear();

			// Recupero solo le mappe locali
			if (!Application.isWebPlayer)
			{
				// The maps folder must exist here, since GetDirectories throws when it is missing.
				string[] dirs = System.IO.Directory.GetDirectories(mapsDir);
				foreach (string s in dirs)
				{
					// For a folder path made of mapsDir, a separator and "abc", skipping length +
					// 1 leaves "abc".
					localMapIDs.Add(s.Substring(mapsDir.Length + 1)); // Tolgo la dimensione di mapsDir dalla stringa.
				}
			}
		}

		public void UpdateMapList(UserProfile myProfile)
		{
			if (mapListDownloaded)
				return;

			// Profiles with an empty accountType never request the list.
			if (myProfile.accountType == string.Empty)
				return;

			StartCoroutine(GetMapList(myProfile.uid, myProfile.session_token));
		}

		/// <summary>
		/// Reset when a creation request starts and set from the reply's MapID, so it stays empty
		/// after a failed request.
		/// </summary>
		string newMapId = string.Empty;
		public void CreateNewMap(string profileUID, string sessionToken)
		{
			StartCoroutine(_createNewMap(profileUID, sessionToken));
		}

		public CustomMapInfo getMapByUID(string uid)
		{
			// Linear search that returns the first UID match, or null.
			for(int i=0; i<maps.Count; i++)
			{
				if(maps[i].UID == uid)
				{
					return maps[i];
				}
			}

			return null;
		}

		public IEnumerator downloadIfNecessary(string customMapUID)
		{
			Debug.Log("Scarico la mappa");
			yield return new WaitForSeconds(5f);
			Debug.Log("Mappa scaricata");
		}

		public void saveMap(string mapUID, string mapTitle, string authorUID)
		{
			Debug.Log("SaveMap: " + mapUID);

			System.Collections.Hashtable meta = new System.Collections.Hashtable();
			meta["hash"] = System.DateTime.UtcNow.Ticks.ToString();
			meta["author"] = authorUID;
			meta["title"] = mapTitle;

			// Recupero tutti e 6 i layer e li salvo
			MapLayer floor    = GameObject.Find("Layer FLOOR").GetComponent<MapLayer>(); 
			MapLayer walls    = GameObject.Find("Layer LAYOUT").GetComponent<MapLayer>(); 
			MapLayer doors    = GameObject.Find("Layer MISC").GetComponent<MapLayer>(); 
			MapLayer deco     = GameObject.Find("Layer NATURE").GetComponent<MapLayer>(); 
			MapLayer furn     = GameObject.Find("Layer FURNITURE").GetComponent<MapLayer>(); 
			MapLayer gameplay = GameObject.Find("Layer GAMEPLAY").GetComponent<MapLayer>();
		
			// All six lookups run before any save, so a missing or inactive layer object throws
			// before anything is written.
			floor.save(mapUID);
			walls.save(mapUID);
			doors.save(mapUID);
			deco.save(mapUID);
			furn.save(mapUID);
			gameplay.save(mapUID);
		}

		public void UploadMap(string mapUID, string myUID, string sessionToken)
		{
			StartCoroutine(_uploadMap(mapUID, myUID, sessionToken));
		}

		IEnumerator _uploadMap(string mapUID, string myUID, string sessionToken)
		{
			Debug.Log("Uploading map: " + mapUID);


			// The logged URL below leaves out the token.
			var url = string.Format("{0}?uid={1}&tok={2}", "https://game-service.example/api/uploadMap", myUID, sessionToken);

			Debug.Log(string.Format("{0}?uid={1}", "https://game-service.example/api/uploadMap", myUID));

			var www = new WWW(url);
			// Yielding the WWW resumes the coroutine once the request has finished.
			yield return www;

			Debug.Log("Errors: " + www.error);
			Debug.Log(www.text);
		}

		IEnumerator GetMapList(string myUID, string sessionToken)
		{
			Debug.Log("GetMapList");

			var url = string.Format("{0}?uid={1}&tok={2}", "https://game-service.example/api/getMaps", myUID, sessionToken);

			Debug.Log(string.Format("{0}?uid={1}", "https://game-service.example/api/getMaps", myUID));

			var www = new WWW(url);
			yield return www;

			// On an error the old list stays, and the next lobby entry asks for it again.
			if (www.error != null)
			{
				Debug.LogError("[GetMapList] Errors: " + www.error);
				yield break;
			}

			// The reply must be a JSON object whose maps array holds id, title, authorId and hash
			// strings. A missing key or other type throws partway through and leaves
			// mapListDownloaded false.
			maps.Clear();

			var data = (System.Collections.Generic.Dictionary<string, object>) MiniJSON.Deserialize(www.text);
			var mapsArray = (System.Collections.Generic.List<object>)data["maps"];

			for (int i = 0; i < mapsArray.Count; i++)
			{
				var map = (System.Collections.Generic.Dictionary<string, object>) mapsArray[i];
				Debug.Log(map["id"]);

				var cmi = new CustomMapInfo();
				cmi.UID        = (string)map["id"];
				cmi.title      = (string)map["title"];
				cmi.authorUID  = (string)map["authorId"];
				cmi.hash       = (string)map["hash"];
				maps.Add(cmi);
			}

			mapListDownloaded = true;
		}

		private IEnumerator _createNewMap(string profileUID, string sessionToken)
		{
			Debug.Log("Asking the creation of a new map");

			// Cleared first, so after a failed request it holds no older ID.
			newMapId = string.Empty;


			var url = string.Format("{0}?uid={1}&tok={2}", "https://game-service.example/api/createMap", profileUID, sessionToken);
			var www = new WWW(url);

			yield return www;

			Debug.Log("Errors: " + www.error);
			Debug.Log(www.text);
			if (www.error != null)
				yield break;

			var ht = (System.Collections.Generic.Dictionary<string, object>)MiniJSON.Deserialize(www.text);
			// The reply must be a JSON object with a string MapID.
			newMapId = (string)ht["MapID"];

		}
	}
}
