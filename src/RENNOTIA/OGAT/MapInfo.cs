/*
 * Per-map data: icons and texture placement, names, size, lock and premium flags, and one boolean
 * for each game mode. It has no behaviour.
 */
using UnityEngine;

namespace RENNOTIA.OGAT {
	public class MapInfo : MonoBehaviour {
		public bool locked;
		public string[] characteristics;
		public Texture2D mapIcon, mapTexture;
		public string levelName = string.Empty;
		public string name_en = string.Empty;
		public float mapTexScale = 1;
		public Vector2 mapTexOffset = Vector2.zero;
		public int mapSize = 200;
		public bool mode_GaT, mode_DE, mode_VIP, mode_ZR, mode_MC, mode_SOC, mode_TDM, mode_gTDM, mode_MAP, mode_TR, mode_MB, mode_IG, mode_RP, mode_CTF, mode_igCTF, mode_gCTF, mode_SL, mode_sbTDM, mode_RAC, premiumOnly;
	}
}
