/*
 * Holds an Inspector-configured weapon definition: its type and equip slot, magazine, damage with
 * a distance curve, timings, aim error, sounds, mesh, icons and English text. Gameplay numbers are
 * held as SafeFloat. The static loadFromResources loads every PlayerWeapon under Resources once
 * and finds one by the item ID that GameMode.getItemID derives from its asset name.
 */
using UnityEngine;
using System;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
    public class PlayerWeapon: MonoBehaviour {

        /// <summary>
        /// The numeric values are explicit. PlayerInput branches on BUILDTOOLS and KNIFE.
        /// </summary>
        public enum WeaponType {
            RIFLE = 0,
            KNIFE = 1,
            GUN = 2,
            ZOMBIE = 3,
            BUILDTOOLS = 4,
            SHIELD = 5,
            THROWABLE = 6,
            PLACEABLE = 7,
            DRIVING = 8,
        };

        public enum EquipSlot {
            PRIMARY_WPN = 0,
            SECONDARY_WPN = 1,
            GADGET = 2,
        };

        public WeaponType weaponType;
        public EquipSlot equipSlot = EquipSlot.GADGET;

        [Header("___Magazines___")]
        public MagazineType magazineType;
        public float speedWeight;

        public SafeFloat damage;
        /// <summary>
        /// The damageByDistance curve is assigned in the Inspector next to the base damage.
        /// </summary>
        public AnimationCurve damageByDistance;

        public SafeFloat minTimeBetweenShots;

        /// <summary>
        /// PlayerInput reads an autoRepeat flag to allow continuous fire while the mouse button is
        /// held.
        /// </summary>
        public bool autoRepeat;

        [Header("___Sounds___")]
        public WeaponSound sound_action;
        public WeaponSound sound_reload;
        public AudioClip sound_pickup;
        public AudioClip sound_dropped;


        [Serializable]
        public class WeaponSound {
            [Header("Snd A")]
            public AudioClip clip_shotA;
            [Header("Snd B")]
            public AudioClip clip_shotB;
            [Range(0,1)]
            public float ABMix = 0.5f;
            [Range(0,1)]
            public float A_volume = 0.5f;
            [Range(0,1)]
            public float A_volumeRandom = 0.1f;
            [Range(0.5f,1.5f)]
            public float A_pitch = 1.0f;
            [Range(0,1)]
            public float A_pitchRandom = 0.1f;
            [Range(0,1)]
            public float B_volume = 0.5f;
            [Range(0,1)]
            public float B_volumeRandom = 0.1f;
            [Range(0.5f,1.5f)]
            public float B_pitch = 1.0f;
            [Range(0,1)]
            public float B_pitchRandom = 0.1f;
        }




        [Header("___Mesh config___")]
        public Mesh mesh;
        public Transform groundPrefab;


        public AnimationCurve aimErrorCurve;

        public Texture2D icon;
        public Texture2D icon_inGame;
        public Texture2D icon_cooldown;

        public Transform instanceObj;

        public bool hasCooldownIcon;

        [Header("___Info___")]
        public string name_en = "Unnamed";
        public string description_en = "No description";

        [Header("___Misc___")]
        public float weight = 1.0f;

        /// <summary>
        /// Timing and aim values start with the defaults given here and can be overridden per
        /// asset.
        /// </summary>
        public SafeFloat reloadTime = new SafeFloat(0.75f);

        public SafeFloat aimErrorMin = new SafeFloat(0.0f);
        public SafeFloat aimErrorCooldown = new SafeFloat(0.005f);
        public SafeFloat aimErrorWarmUp = new SafeFloat(0.1f);

        public bool hasFlashlight = true;
        public bool hasMuzzleFlash = true;
        public bool showOutOfBulletsMsg = true;


        /// <summary>
        /// The cache is filled on the first lookup and never reloaded afterwards.
        /// </summary>
        private static PlayerWeapon[] _allPlayerWeapon = null;

        /// <summary>
        /// The search is a linear scan that returns the first asset whose item ID equals name. If
        /// none matches, it logs an error and returns null, so callers must handle null.
        /// </summary>
        public static PlayerWeapon loadFromResources(string name) {
            if(_allPlayerWeapon == null) {
                _allPlayerWeapon = Resources.LoadAll<PlayerWeapon>("");
            }
            for(int i=0; i<_allPlayerWeapon.Length; i++) {
                if(RENNOTIA.OGATMOD.GameMode.getItemID(_allPlayerWeapon[i].name, true) == name) {
                    return _allPlayerWeapon[i];
                }
            }
            Debug.LogError("[PlayerWeapon.loadFromResources] resource not found: '" + name+"'");
            return null;
        }




    }}
