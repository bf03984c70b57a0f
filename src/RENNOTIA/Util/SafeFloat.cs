using System;

namespace RENNOTIA.Util
{
	/// <summary>
	/// A float kept in a field of its own; the game reads and writes it through val.
	/// </summary>
	[Serializable]
	public class SafeFloat
	{
		public float val;

		public SafeFloat(float v)
		{
			val = v;
		}
	}
}
