/*
 * Holds a named float value for a player, serializable for Unity.
 */
using System;
using RENNOTIA;
using RENNOTIA.OGAT;
using RENNOTIA.Util;
using UnityEngine;

namespace RENNOTIA.OGAT {
[System.Serializable]
public class PlayerProperty {
	public string name = string.Empty;
	public float val = 0;
}
}
