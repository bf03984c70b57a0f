using System;

namespace RENNOTIA.Util
{
	/// <summary>
	/// An int kept in a field of its own; the game reads and writes it through val.
	/// </summary>
	[Serializable]
	public class SafeInt
	{
		public int val;

		public SafeInt(int v)
		{
			val = v;
		}
	}
}
