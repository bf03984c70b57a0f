/*
 * Displays a "Map editor mode" label while the component is enabled.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class MapEditor : MonoBehaviour {

		void OnGUI () {
			GUILayout.Label("Map editor mode");
		}
	}
}
