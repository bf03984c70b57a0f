/*
 * Holds an Inspector-configured resource item: its icon, ground prefab, pickup and drop sounds,
 * English text and weight. The static loadFromResources loads every ResourceType under Resources
 * once and returns the first one whose item ID equals the given name, or logs an error and returns
 * null.
 */
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
    public class ResourceType: MonoBehaviour {
        [Header("___Gfx___")]
        public Texture2D icon;

        public Transform groundPrefab;

        [Header("___Sounds___")]
        public AudioClip sound_pickup;

        public AudioClip sound_drop;

        [Header("___Info___")]
        public string name_en = "Unnamed";

        public string description_en = "No description";

        public float weight = 0.1f;

        private static ResourceType[] _allResourceType = null;

        public static ResourceType loadFromResources(string name) {
            if(_allResourceType == null) {
                _allResourceType = Resources.LoadAll<ResourceType>("");
            }
            for(int i=0; i<_allResourceType.Length; i++) {
                if(RENNOTIA.OGATMOD.GameMode.getItemID(_allResourceType[i].name, true) == name) {
                    return _allResourceType[i];
                }
            }
            Debug.LogError("[ResourceType.loadFromResources] resource not found: " + name);
            return null;
        }
    }}
