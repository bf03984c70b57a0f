namespace RENNOTIA.OGAT
{
	/// <summary>
	/// Team numbers as NetPlayer.team holds them, under the names each kind of mode gives them.
	/// </summary>
	public class Team
	{
		public enum TEAM { BLUE = 0, RED = 1, SPECTATOR = 2 }
		public enum TEAM_CTF { BLUE = TEAM.BLUE, RED = TEAM.RED }
		public enum TEAM_DE { DEFENDERS = TEAM.BLUE, SPECIAL_FORCES = TEAM.RED }
	}
}
