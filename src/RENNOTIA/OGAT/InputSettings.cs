using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// Key bindings: keys[(int)InputKey] holds the KeyCode (as int) of each action, kept in
	/// PlayerPrefs under "key_" + that index.
	/// </summary>
	public class InputSettings
	{
		public int[] keys = new int[(int)InputKey.ALLCHAT + 1];

		public void LoadDefaults()
		{
			keys[(int)InputKey.NONE] = (int)KeyCode.None;
			keys[(int)InputKey.FORWARD] = (int)KeyCode.W;
			keys[(int)InputKey.BACKWARD] = (int)KeyCode.S;
			keys[(int)InputKey.LEFT] = (int)KeyCode.A;
			keys[(int)InputKey.RIGHT] = (int)KeyCode.D;
			keys[(int)InputKey.ACTION] = (int)KeyCode.E;
			keys[(int)InputKey.RELOAD] = (int)KeyCode.R;
			keys[(int)InputKey.SCOREBOARD] = (int)KeyCode.Tab;
			keys[(int)InputKey.INVENTORY] = (int)KeyCode.I;
			keys[(int)InputKey.FLASHLIGHT] = (int)KeyCode.F;
			keys[(int)InputKey.OPENMAP] = (int)KeyCode.M;
			keys[(int)InputKey.TEAMCHAT] = (int)KeyCode.T;
			keys[(int)InputKey.ALLCHAT] = (int)KeyCode.Y;
		}

		/// <summary>
		/// Defaults first, then every saved binding over them.
		/// </summary>
		public void LoadSavedConf()
		{
			LoadDefaults();
			for (int i = 1; i < keys.Length; i++) {
				keys[i] = PlayerPrefs.GetInt(_prefKey(i), keys[i]);
			}
		}

		public void SaveConf()
		{
			for (int i = 1; i < keys.Length; i++) {
				PlayerPrefs.SetInt(_prefKey(i), keys[i]);
			}
		}

		static string _prefKey(int key)
		{
			return "key_" + key;
		}
	}
}
