/*
 * Plays the attached audio while in game with the countdown above zero and at or below 10.1, and
 * stops it once the game leaves the in-game state.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class EndOfMatchClockSound : MonoBehaviour
	{
		private void Update()
		{
			if (Game.instance.currentState == Game.instance.state_inGame && Game.instance.countdown.val <= 10.1f && Game.instance.countdown.val > 0f && !this.audio.isPlaying)
			{
				this.audio.Play();
			}
			if (Game.instance.currentState != Game.instance.state_inGame && this.audio.isPlaying)
			{
				this.audio.Stop();
			}
		}
	}
}
