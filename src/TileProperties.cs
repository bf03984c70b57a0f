/*
 * Holds per-tile data: an icon, a static flag and a minimum angle.
 */
using UnityEngine;

public class TileProperties : MonoBehaviour {
	public Texture2D icon;
	public bool isStatic = true;
	public int minAngle = 90;
}
