/*
 * Shows a prop as either its full or its broken child object and lets callers find an instance by
 * UID. Start shows the full version and sets HP to startHP. showBroken swaps to the broken version
 * and plays breakSound at the object's position.
 */
using System;
using RENNOTIA;
using RENNOTIA.Util;
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class BreakableObject : MonoBehaviour
    {
        public Transform obj_full;
        public Transform obj_broken;

        public int startHP = 100;
        public int HP = 10;
        public AudioClip breakSound;
        public float volume = .5f;

        public string UID = string.Empty;

        public static BreakableObject findByUID(string uid)
        {
            // Scans every BreakableObject in the scene and returns the first UID match. No match
            // throws instead of returning null.
            BreakableObject[] many = FindObjectsOfType(typeof(BreakableObject)) as BreakableObject[];
            for(int i = 0; i < many.Length; i++)
            {
                if(many[i].UID == uid)
                {
                    return many[i];
                }
            }

            throw new Exception("BreakableObject not found");
        }

        void Start()
        {
            obj_full.gameObject.SetActive(true);
            obj_broken.gameObject.SetActive(false);

            HP = startHP;
        }

        public void showBroken()
        {
            obj_full.gameObject.SetActive(false);
            obj_broken.gameObject.SetActive(true);

            AudioManager.instance.playOneShot(breakSound, volume, 1f, this.transform.position);
        }

        public bool isBroken
        {
            get
            {
                // Broken state is read from the broken object's active flag, so it follows
                // showBroken.
                return obj_broken.gameObject.activeSelf;
            }
        }
    }
}
