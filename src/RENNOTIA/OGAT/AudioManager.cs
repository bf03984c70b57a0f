using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// Plays one-shot sounds: UI sounds without a position, world sounds at a position through a
	/// fixed ring of voices (the oldest voice is taken over when all are busy).
	/// </summary>
	public class AudioManager : MonoBehaviour
	{
		public static AudioManager instance = null;

		public AudioSFXSettings audioSettings;

		[Header("___UI sounds___")]
		public AudioClip sfx_click;
		public AudioClip sfx_invalidAction;

		public int numVoices = 16;

		AudioSource _source2D;
		AudioSource[] _voices;
		int _nextVoice = 0;

		void Awake()
		{
			instance = this;
			_source2D = gameObject.AddComponent<AudioSource>();
			_voices = new AudioSource[numVoices];
			for (int i = 0; i < numVoices; i++) {
				GameObject go = new GameObject("AudioManager voice " + i);
				go.transform.parent = transform;
				_voices[i] = go.AddComponent<AudioSource>();
			}
		}

		public static void playClick()
		{
			instance.playOneShot2D(instance.sfx_click, 1f);
		}

		public static void playInvalidAction()
		{
			instance.playOneShot2D(instance.sfx_invalidAction, 1f);
		}

		public void playOneShot(AudioClip clip, float vol, float pitch, Vector3 pos)
		{
			AudioSource voice = _voices[_nextVoice];
			_nextVoice = (_nextVoice + 1) % _voices.Length;
			voice.transform.position = pos;
			voice.pitch = pitch;
			voice.PlayOneShot(clip, vol);
		}

		public void playOneShot2D(AudioClip clip, float vol)
		{
			_source2D.PlayOneShot(clip, vol);
		}
	}
}
