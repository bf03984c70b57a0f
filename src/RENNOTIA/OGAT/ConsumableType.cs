/*
 * Describes a consumable item through inspector fields for text, graphics, stat changes, weight
 * and sounds, and finds such an item by name among all loaded resources.
 */
using UnityEngine;
using RENNOTIA.OGATMOD;

namespace RENNOTIA.OGAT {
    public class ConsumableType : MonoBehaviour {
        [Header("___Info___")]
        public string name_en = "Unnamed";
        public string description_en = "No description";

        [Header("___Gfx___")]    
        public Texture2D icon;
        public Transform groundPrefab;

        [Header("___Stats change___")]
        public int hp;
        public int stamina;
        public int stress;
        public int hunger;
        public int thirst;
        public int heat;
        public int cold;

        public float weight = 0.1f;

        //AUDIO
        [Header("___Sounds___")]

        public AudioClip sound_pickup;
        public AudioClip sound_consume;
        public AudioClip sound_drop;

        /// <summary>
        /// Filled from every resource on the first lookup and reused afterwards, never reloaded.
        /// </summary>
        private static ConsumableType[] _allConsumableType = null;

        public static ConsumableType loadFromResources(string name) {
            if (_allConsumableType == null) {
                _allConsumableType = Resources.LoadAll<ConsumableType>(string.Empty);
            }

            for (int i = 0; i < _allConsumableType.Length; i++) {
                // Matches on GameMode.getItemID applied to the asset name, not the raw name; the
                // first match in load order wins.
                if (GameMode.getItemID(_allConsumableType[i].name, true) == name) {
                    return _allConsumableType[i];
                }
            }

            // With no match an error is logged and null returned, so callers must handle null.
            Debug.LogError("[ConsumableType.loadFromResources] resource not found: " + name);
            return null;
        }
    }
}
