/*
 * An armed bomb blinks its timer material and LED, beeping on each on-phase, and blinks faster as
 * time runs toward the configured explosion time. activateBomb stores the start time that Update
 * reads, and explodeBomb or diffuse clear the armed flag so blinking stops.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class Bomb : MonoBehaviour
    {
        public AudioSFXSettings audioSfxSettings;

        public Material timerOff;
        public Material timerOn;
        [SerializeField]
        private bool _activated;
        public Light ledLight;
        public Transform explosionFX;
        public AudioClip explosionClip1;
        public AudioClip explosionClip2;
        public AudioClip clip_beep;

        private bool blinkOn;
        public float timeFromLastBlink;

        public float activationTime;

        // Use this for initialization
        void Start()
        {
            var materials = renderer.materials;
            // Slot 1 of the material array is the timer face; the whole array is reassigned so the
            // renderer takes the change.
            materials[1] = timerOff;
            renderer.materials = materials;
            ledLight.enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (!activated)
                return;

            float elapsed = Time.realtimeSinceStartup - activationTime;
            // Lerp clamps its fraction to 0..1, so the interval goes from 1s at arming (0.5s per
            // toggle) through 0.6s at half time (0.3s) to 0.2s at or after the explosion time
            // (0.1s).
            float blinkPerSecond = Mathf.Lerp(1f, 0.2f, elapsed / Config.explosionTime.val);
            blinkPerSecond = blinkPerSecond * 0.5f;
            timeFromLastBlink += Time.deltaTime;
            if (timeFromLastBlink > blinkPerSecond)
            {
                // Subtracting rather than zeroing carries leftover time into the next interval.
                timeFromLastBlink -= blinkPerSecond;
                blinkOn = !blinkOn;
                if (blinkOn)
                    AudioManager.instance.playOneShot(clip_beep, audioSfxSettings.bomb_beep, 1f, transform.position);
                var materials = renderer.materials;
                materials[1] = blinkOn ? timerOn : timerOff;
                renderer.materials = materials;
                ledLight.enabled = blinkOn;
            }
        }

        public void activateBomb()
        {
            _activated = true;
            timeFromLastBlink = 0;
            // Elapsed time is measured in unscaled real time from this moment.
            activationTime = Time.realtimeSinceStartup;
        }

        public bool activated{
            get{ return _activated;}
        }

        public void explodeBomb()
        {
            _activated = false;

            // The mesh is hidden and the explosion effect object is shown in its place.
            renderer.enabled = false;
            explosionFX.gameObject.SetActive(true);
            AudioManager.instance.playOneShot(explosionClip1, audioSfxSettings.bomb_explosionA, 1f, transform.position);
            AudioManager.instance.playOneShot(explosionClip2, audioSfxSettings.bomb_explosionB, 1f, transform.position);
        }

        public void diffuse()
        {
            Debug.LogError("Fare suono di bomba disattivata");
            _activated = false;
            renderer.enabled = false;
        }
    }

}
