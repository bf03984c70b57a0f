/*
 * Makes this object a slowdown bush volume. On enable it moves itself to the Slowdown layer.
 * Actors entering or leaving its trigger are told so through their Actor component, and both local
 * and remote players are handled, with this BushCollider passed along.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class BushCollider : MonoBehaviour
    {
        public AudioClip sfx_bush_enter;
        public AudioClip sfx_bush_exit;
        public AudioClip[] sfx_footstep_bush;

        /// <summary>
        /// Filled in OnEnable. Until then, -1 matches no collider.
        /// </summary>
        int _actorLayer = -1;

        /// <summary>
        /// Kept within 0 to 1 in the inspector.
        /// </summary>
        [Range(0f, 1f)]
        public float slowdown = 1f;

        void OnEnable()
        {
            _actorLayer = LayerMask.NameToLayer("actors");
            this.gameObject.layer = LayerMask.NameToLayer("Slowdown");
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == _actorLayer)
            {
                Debug.Log("Bush Trigger enter");
                // The LocalPlayer or RemotePlayer and the Actor are looked up on the collider's
                // own object, not its parent. Colliders with neither component are ignored.
                LocalPlayer lp = other.gameObject.GetComponent<LocalPlayer>();
                if (lp != null)
                {
                    Debug.Log("Bush Trigger enter LP");
                    lp.GetComponent<Actor>().enterBush(this);
                }
                else
                {
                    RemotePlayer rp = other.gameObject.GetComponent<RemotePlayer>();
                    if (rp != null)
                    {
                        rp.GetComponent<Actor>().enterBush(this);
                    }
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == _actorLayer)
            {
                LocalPlayer lp = other.gameObject.GetComponent<LocalPlayer>();
                if (lp != null)
                {
                    lp.GetComponent<Actor>().exitBush(this);
                }
                else
                {
                    RemotePlayer rp = other.gameObject.GetComponent<RemotePlayer>();
                    if (rp != null)
                    {
                        rp.GetComponent<Actor>().exitBush(this);
                    }
                }
            }
        }
    }
}
