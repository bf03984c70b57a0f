/*
 * Records one player's identity, team, shot and damage stats and the distinct classes they played,
 * and orders players for the score list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

namespace RENNOTIA.OGAT {
[System.Serializable]
public class MatchPlayer : System.IComparable {
	[SerializeField]
	public string username = string.Empty;
	[SerializeField]
	public string uid = string.Empty;
	public string public_session_token = string.Empty;
	public int team = -1;

	public int stat_nShots = 0;
	public int stat_nShotsOnTarget = 0;
	public float stat_damageTaken = 0;
	public float stat_damageCaused = 0;
	public int stat_kills;
	public int stat_deaths;

	public List<int> classes = new List<int>();

	public void addClass(int classIndex) {
		if(classes.Contains(classIndex))
			return;

		classes.Add(classIndex);
	}

	// for sorting puroses in TAB
	public int CompareTo(object obj) {

		// Players with no live NetPlayer sort last and spectators after active players; the rest
		// go by higher score first, e.g. 12 before 8, and equal scores by username.
		if(obj == null)
			return 1;

		MatchPlayer other = (MatchPlayer)obj;

		NetPlayer thisNetPlayer = NetPlayer.findNetPlayerByUID(this.uid);
		NetPlayer otherNetPlayer = NetPlayer.findNetPlayerByUID(other.uid);

		if (thisNetPlayer == null)
			return 1;

		if (otherNetPlayer == null)
			return -1;

		if(thisNetPlayer.Equals(otherNetPlayer))
			return 0;

		if(thisNetPlayer.spectator && !otherNetPlayer.spectator)
			return 1;
		
		if(otherNetPlayer.spectator && !thisNetPlayer.spectator)
			return -1;

		// arrange in order by score
		if(thisNetPlayer.score != otherNetPlayer.score)
			return thisNetPlayer.score >= otherNetPlayer.score ? -1 : 1;
		else
			return thisNetPlayer.profile.username.CompareTo( otherNetPlayer.profile.username);
	}

}
}
