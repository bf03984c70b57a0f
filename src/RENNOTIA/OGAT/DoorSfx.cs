/*
 * Plays a door creak while the door's rigidbody swings about Y, with volume rising with the swing
 * speed. It is disabled on a dedicated server.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class DoorSfx : MonoBehaviour
	{
		private const float	minIntervalBetweenSounds = 2.0f;
		private const float	minAngVel = 0.1f;
		private const float	maxAngVel = 5.0f;
		private const float	volume = 0.01f;
		
		public AudioClip doorSoundA;
		public AudioClip doorSoundB;
		
		float lastSoundStart = 0;
		
		void OnEnable()
		{
			if (Config.dedicated_server_active)
			{
				enabled = false;
			}
		}
		
		void FixedUpdate()
		{
			float angVel = Mathf.Abs(rigidbody.angularVelocity.y);
			
			if (angVel > minAngVel)
			{
				// adjust volume
				audio.volume = Mathf.Clamp01(angVel / maxAngVel) * volume;
	
				// play stuff
				if (Time.realtimeSinceStartup - lastSoundStart > minIntervalBetweenSounds)
				{
					lastSoundStart = Time.realtimeSinceStartup;
					
					audio.Stop();
					audio.clip = doorSoundA;
					audio.Play();
				}
			}
		}
	}
}
