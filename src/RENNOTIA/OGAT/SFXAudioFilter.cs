/*
 * Scales every sample passing through this object's audio by the global SFX gain, loaded from the
 * volume preference on enable, and tracks a decaying peak level.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class SFXAudioFilter : MonoBehaviour 
	{
		public AudioSFXSettings audioSFXSettings;
		float _peak, _peakSlow;
		public float _volume = 1;

		void OnEnable()
		{
			useGUILayout = false;
			audioSFXSettings.globalGain = PlayerPrefs.GetFloat("volume", 0.5f);
		}
		
		void OnAudioFilterRead(float[] data, int channels)
		{
			_volume = audioSFXSettings.globalGain;
			_peak *= 0.95f;

			int n = data.Length;
			for (int i = 0; i < n; i++)
			{
				data[i] *= _volume;

				_peak = Mathf.Max(data[i], _peak);
				_peakSlow = Mathf.Max(_peakSlow, _peak);			
			}
		}
	}
}
