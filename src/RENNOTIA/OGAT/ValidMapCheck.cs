using UnityEngine;

namespace RENNOTIA.OGAT
{
/// <summary>
/// Checks the loaded scene against the selected map and the host's account, and flags the match to
/// quit when either check fails.
/// </summary>
public class ValidMapCheck : MonoBehaviour {
	public MapInfo mapInfo;

		void OnEnable()
		{
			// Halved so the value stored in Config is half of MapInfo.mapSize, e.g. 200 becomes
			// 100; set again in Start.
			Config.mapSize = mapInfo.mapSize/2;
		}

	// Use this for initialization
	void Start () {

			Config.mapSize = mapInfo.mapSize/2;
			
			// Se è cambiata (causa caricamento asincrono) selezione all'ultimo minuto di mappa, blocco la partita
			if (Game.instance.currentMap.levelName != mapInfo.levelName)
				NetworkGame.instance._mustQuit = true;


			// Only a listen server checks, and an empty accountType counts as no premium account.
			if (!Config.dedicated_server_active &&
				Network.isServer &&
				NetPlayer.myNetPlayer.profile.accountType.Length == 0 &&
				mapInfo.premiumOnly)
			{
				Debug.LogError(string.Format("No premium account for {0} in map {1}",NetPlayer.myNetPlayer.profile.username,mapInfo.levelName));
				NetworkGame.instance._mustQuit = true;
				return;
			}
	}
}
}
