/*
 * Holds a serial key string and the player's Steam ID as plain public fields.
 */
using UnityEngine;
using RENNOTIA.OGAT.State;

namespace RENNOTIA.OGAT.Platforms
{
    public class Steamworks : MonoBehaviour
    {
        public string ogat_serial_key = string.Empty;

        public string mySteamID = string.Empty;

    }

}
