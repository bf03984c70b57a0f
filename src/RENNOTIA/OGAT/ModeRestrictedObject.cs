/*
 * Deactivates its object at start unless the current game mode's short name is in
 * gameModesRequired, or when no Game exists.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
public class ModeRestrictedObject : MonoBehaviour {

	public string[] gameModesRequired;

	// Use this for initialization
	void Start () {

		if(Game.instance != null) {
			foreach(string mode in gameModesRequired) {
				if(Game.instance.gameMode.config.modeNameShort == mode)
					return;
			}

			gameObject.SetActive(false);
		}
		else {
			gameObject.SetActive(false);
		}
	}
}}
