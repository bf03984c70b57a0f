/*
 * Plays an actor's sound effects as one-shots at its position through AudioManager. Each gets a
 * random volume and pitch in a fixed range and is scaled by the matching multiplier in
 * audioSFXSettings. Weapon shot and reload sounds layer two clips, A and B, whose volumes split by
 * ABMix: A gets ABMix and B gets 1 − ABMix.
 */
using System;
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class ActorSFX : MonoBehaviour
    {
        /// <summary>
        /// Per-category volume multipliers, applied after the random volume.
        /// </summary>
        public AudioSFXSettings audioSFXSettings;

        public AudioClip sfx_click;
        public AudioClip sfx_footsteps;
        public AudioClip sfx_nobullets;
        public AudioClip sfx_stab_swoosh;
        public AudioClip sfx_stab_hit;

        /// <summary>
        /// Plays at the given volume with pitch 1 and no randomness.
        /// </summary>
        public void playSnd(AudioClip clip, float vol)
        {
            AudioManager.instance.playOneShot(clip, vol, 1, transform.position);
        }

        public void playFootstep(BushCollider bush)
        {
            if (Game.instance.currentState != Game.instance.state_inGame) return;

            if (bush != null)
            {
                // Bush steps use volume 0.3–1.0, pitch 0.9–1.1 and a random clip; the int Range
                // excludes its upper bound so every index can be picked, and the array needs at
                // least one clip.
                float tmpVol = 0.3f + (UnityEngine.Random.value * 0.7f);
                float tmpPitch = 0.9f + (UnityEngine.Random.value * 0.2f);
                int footstepClip = UnityEngine.Random.Range(0, bush.sfx_footstep_bush.Length);
                AudioManager.instance.playOneShot(bush.sfx_footstep_bush[footstepClip], tmpVol * audioSFXSettings.player_footsteps_bush, tmpPitch, transform.position);
            }
            else
            {
                // Plain steps use the single sfx_footsteps clip at volume 0.5–0.8.
                float tmpVol = 0.5f + (UnityEngine.Random.value * 0.3f);
                float tmpPitch = 0.9f + (UnityEngine.Random.value * 0.2f);
                AudioManager.instance.playOneShot(sfx_footsteps, tmpVol * audioSFXSettings.player_footsteps, tmpPitch, transform.position);
            }

        }

        public void playGunshot(PlayerWeapon wpn)
        {
            float volMix = wpn.sound_action.ABMix;

            // The random part, value × r − r/2, is centred on zero: A_volume 1 with A_volumeRandom
            // 0.2 gives 0.9–1.1. With ABMix 0.7, clip A plays at 70% and B at 30%, and both are
            // always played.
            float vol1 = wpn.sound_action.A_volume + (UnityEngine.Random.value * wpn.sound_action.A_volumeRandom - wpn.sound_action.A_volumeRandom / 2);
            float pitch1 = wpn.sound_action.A_pitch + (UnityEngine.Random.value * wpn.sound_action.A_pitchRandom - wpn.sound_action.A_pitchRandom / 2);
            AudioManager.instance.playOneShot(wpn.sound_action.clip_shotA, vol1 * audioSFXSettings.player_gunshot_generic * volMix, pitch1, transform.position);

            float vol2 = wpn.sound_action.B_volume + (UnityEngine.Random.value * wpn.sound_action.B_volumeRandom - wpn.sound_action.B_volumeRandom / 2);
            float pitch2 = wpn.sound_action.B_pitch + (UnityEngine.Random.value * wpn.sound_action.B_pitchRandom - wpn.sound_action.B_pitchRandom / 2);
            AudioManager.instance.playOneShot(wpn.sound_action.clip_shotB, vol2 * audioSFXSettings.player_gunshot_generic * (1 - volMix), pitch2, transform.position);
        }

        public void playStab(bool hit)
        {
            float tmpVolSwoosh = 0.5f + (UnityEngine.Random.value * 0.3f);
            // The swoosh lands at 0.125–0.2; the hit clip plays even on a miss, cut to a tenth
            // (0.08–0.1).
            tmpVolSwoosh *= 0.25f;
            float tmpPitchSwoosh = 0.85f + (UnityEngine.Random.value * 0.3f);
            AudioManager.instance.playOneShot(sfx_stab_swoosh, tmpVolSwoosh * audioSFXSettings.player_knife_swoosh, tmpPitchSwoosh, transform.position);

            float tmpVolHit = 0.8f + (UnityEngine.Random.value * 0.2f);
            if (!hit) tmpVolHit *= 0.1f;
            float tmpPitchHit = 0.85f + (UnityEngine.Random.value * 0.3f);
            AudioManager.instance.playOneShot(sfx_stab_hit, tmpVolHit * audioSFXSettings.player_knife_hit, tmpPitchHit, transform.position);
        }

        public void playReload(PlayerWeapon wpn, bool isLocal)
        {
            // Same two-clip layering as playGunshot, using sound_reload and the player_reload
            // multiplier.
            float volMix = wpn.sound_reload.ABMix;

            float vol1 = wpn.sound_reload.A_volume + (UnityEngine.Random.value * wpn.sound_reload.A_volumeRandom - wpn.sound_reload.A_volumeRandom / 2);
            float pitch1 = wpn.sound_reload.A_pitch + (UnityEngine.Random.value * wpn.sound_reload.A_pitchRandom - wpn.sound_reload.A_pitchRandom / 2);
            AudioManager.instance.playOneShot(wpn.sound_reload.clip_shotA, vol1 * audioSFXSettings.player_reload * volMix, pitch1, transform.position);

            float vol2 = wpn.sound_reload.B_volume + (UnityEngine.Random.value * wpn.sound_reload.B_volumeRandom - wpn.sound_reload.B_volumeRandom / 2);
            float pitch2 = wpn.sound_reload.B_pitch + (UnityEngine.Random.value * wpn.sound_reload.B_pitchRandom - wpn.sound_reload.B_pitchRandom / 2);
            AudioManager.instance.playOneShot(wpn.sound_reload.clip_shotB, vol2 * audioSFXSettings.player_reload * (1 - volMix), pitch2, transform.position);
        }

        public void playNoBullets(bool isLocal)
        {
            float tmpVol = 0.5f + (UnityEngine.Random.value * 0.3f);
            // Empty clicks from remote players play at 30% of the local volume.
            AudioManager.instance.playOneShot(sfx_nobullets, tmpVol * (isLocal ? 1.0f : 0.3f) * audioSFXSettings.player_noBullets, 1, transform.position);
        }

        public void playBushEnter(BushCollider bush)
        {
            // Enter and exit use the bush's own clips at volume 0.5–0.8 and pitch 0.9–1.1.
            float tmpVol = 0.5f + (UnityEngine.Random.value * 0.3f);
            float tmpPitch = 0.9f + (UnityEngine.Random.value * 0.2f);
            tmpVol = tmpVol * audioSFXSettings.player_bush_enter;
            AudioManager.instance.playOneShot(bush.sfx_bush_enter, tmpVol, tmpPitch, transform.position);
        }

        public void playBushExit(BushCollider bush)
        {
            float tmpVol = 0.5f + (UnityEngine.Random.value * 0.3f);
            float tmpPitch = 0.9f + (UnityEngine.Random.value * 0.2f);
            tmpVol = tmpVol * audioSFXSettings.player_bush_exit;
            AudioManager.instance.playOneShot(bush.sfx_bush_exit, tmpVol, tmpPitch, transform.position);
        }
    }
}
