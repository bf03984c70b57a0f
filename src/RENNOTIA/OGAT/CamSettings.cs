using System;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// How PlayerCamera looks at the player in one game mode: the pitch in degrees and the
	/// distance from the player.
	/// </summary>
	[Serializable]
	public class CamSettings
	{
		public string mode = string.Empty;
		public SafeFloat rotx = new SafeFloat(60f);
		public SafeFloat dist = new SafeFloat(20f);
	}
}
