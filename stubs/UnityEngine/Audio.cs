// Stand-in for the engine's audio (AudioSource, AudioClip, AudioListener): holds what is set, plays nothing; Play sets isPlaying.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		bool _playing;

		// what PlayOneShot was last given, and how often it was called (for the host to read)
		public AudioClip lastOneShot;
		public float lastOneShotVolume;
		public int oneShotCount;

		public bool isPlaying { get { return _playing; } }

		public void Play()
		{
			_playing = true;
		}

		public void Stop()
		{
			_playing = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			lastOneShot = clip;
			lastOneShotVolume = volumeScale;
			oneShotCount++;
		}
	}

	public class AudioListener : Behaviour
	{
	}
}
