using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// The shared sound mix: the overall gain and one volume factor per kind of sound effect.
	/// </summary>
	public class AudioSFXSettings : MonoBehaviour
	{
		public float globalGain = 1f;

		[Header("___Player___")]
		public float player_click = 1f;
		public float player_footsteps = 1f;
		public float player_footsteps_bush = 1f;
		public float player_bush_enter = 1f;
		public float player_bush_exit = 1f;
		public float player_gunshot_generic = 1f;
		public float player_knife_swoosh = 1f;
		public float player_knife_hit = 1f;
		public float player_reload = 1f;
		public float player_noBullets = 1f;

		[Header("___Objects___")]
		public float interactiveObject = 1f;
		public float bomb_beep = 1f;
		public float bomb_explosionA = 1f;
		public float bomb_explosionB = 1f;
		public float brain_eat = 1f;
		public float brain_glass_hit = 1f;
		public float brain_glass_broken = 1f;
	}
}
