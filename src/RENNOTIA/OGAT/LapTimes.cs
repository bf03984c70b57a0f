/*
 * Once a second, refreshes a lap board. It shows the first checkpoint's last lap and lists every
 * networked player's LapTime property, best first, with the local player coloured. Rows beyond the
 * player count are hidden.
 */
using RENNOTIA.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA.OGAT
{
	public class LapTimes : MonoBehaviour
	{
		/// <summary>
		/// Sort entry in which a negative time means no lap yet, so those entries sort after every
		/// real time.
		/// </summary>
		class PlayerLapTime : System.IComparable
		{
			public NetPlayer player;
			public float lapTime;

			public int CompareTo(object obj)
			{
				PlayerLapTime up = (PlayerLapTime) obj;

				float f1 = lapTime;
				float f2 = up.lapTime;
				// -1 becomes infinity, so two players without a lap compare equal.
				if (f1 < 0) f1 = Mathf.Infinity;
				if (f2 < 0) f2 = Mathf.Infinity;

				// Equals is reference equality here, so two different players are compared by
				// time alone.
				if (Equals(up))
					return 0;

				return f1.CompareTo(f2);
			}
		}

		private RacingCheckpoint firstCheckpoint;

		private float elapsed = 0;
		private List<PlayerLapTime> times = new List<PlayerLapTime>(); 
		private List<string> timesStr = new List<string>();

		[Header("UI")]
		public Text text_lastLap;
		public Text[] text_time;

		private void OnEnable()
		{
			var checkpoints = FindObjectsOfType<RacingCheckpoint>();
			
			Debug.Log("Found checkpoints: " + checkpoints.Length);

			// If several checkpoints are marked first, the last one found is kept; Update needs at
			// least one.
			foreach (var checkpoint in checkpoints)
			{
				if (checkpoint.isFirst)
					firstCheckpoint = checkpoint;
			}

			for (int i = 0; i < text_time.Length; i++)
			{
				text_time[i].enabled = false;
			}
		}

		void Update()
		{
			elapsed += Time.deltaTime;

			// Frame time accumulates and the board refreshes once per second, keeping the
			// remainder: 1.25 s leaves 0.25.
			if (elapsed < 1.0f)
				return;

			elapsed -= 1.0f;

			text_lastLap.text = string.Format("{0:00.000} Last lap", firstCheckpoint.lapTime);

			// compute the best player lap time
			times.Clear();
			for (int i = 0; i < NetPlayer.players.Count; i++)
			{
				var p = NetPlayer.players[i];
				var lct = new PlayerLapTime();
				lct.player = p;
				// -1 marks a player without a recorded lap.
				lct.lapTime = p.getProperty("LapTime", -1f);
				times.Add(lct);
			}

			times.Sort();


			timesStr.Clear();
			for (int i = 0; i < times.Count; i++)
			{
				// There must be at least as many text rows as players.
				text_time[i].enabled = true;

				// Players without a lap show as 00.000 after the real times.
				float t = Mathf.Max(0.0f, times[i].lapTime);
				if (times[i].player == NetPlayer.myNetPlayer)
				{
					text_time[i].text = string.Format("<color={0}>{1:00.000} {2}</color>", "#d57801", t, times[i].player.profile.username);
				}
				else
					text_time[i].text = string.Format("{0:00.000} {1}", t, times[i].player.profile.username);
			}

			for (int i = times.Count; i < text_time.Length; i++)
			{
				text_time[i].enabled = false;
			}
		}
	}
}
