using UnityEngine;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// The match chat's text field and lines. The lines are kept and drawn by the GlobalChat beside
	/// it (its match view), so this hands them on there.
	/// </summary>
	public class Chat : MonoBehaviour
	{
		public string chat_msg = string.Empty;

		GlobalChat _globalChat { get { return GetComponent<GlobalChat>(); } }

		public void reset()
		{
			chat_msg = string.Empty;
			_globalChat.resetMatchChat();
		}

		/// <summary>
		/// An empty actorName is a system line. Otherwise the name takes its team's colour
		/// (team -1: none), and a team-only line is marked as such.
		/// </summary>
		public void addLine(int team, string actorName, string line, bool teamOnly)
		{
			if (actorName == string.Empty) {
				_globalChat.addMatchLine("system", line);
				return;
			}
			string name = actorName;
			if (team == (int)Team.TEAM.BLUE) {
				name = string.Format("<color={0}>{1}</color>", Config.color_blue_team, actorName);
			}
			else if (team == (int)Team.TEAM.RED) {
				name = string.Format("<color={0}>{1}</color>", Config.color_red_team, actorName);
			}
			if (teamOnly) {
				name = "(TEAM) " + name;
			}
			_globalChat.addMatchLine(name, line);
		}
	}
}
