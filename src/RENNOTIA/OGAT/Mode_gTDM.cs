/*
 * Variant of Mode_TDM whose only override is LoadConfig.
 */
namespace RENNOTIA.OGAT
{
	public class Mode_gTDM : RENNOTIA.OGAT.Mode_TDM
	{
		public Mode_gTDM()
		{
		}
		/// <summary>
		/// Premium COMPETITIVE setup with both a time limit and a life cap; the description gives
		/// both teams the same objective text.
		/// </summary>
		public override void LoadConfig()
		{
			config = new RENNOTIA.OGATMOD.GameMode.ModeConfig();
			config.modeType = RENNOTIA.OGATMOD.GameMode.Category.COMPETITIVE;
			config.requirePremium = true;
			config.requireStandalone = false;
			config.requireDedicated = false;
			config.locked = false;
			config.hasKD = true;
			config.hasTimeLimit = true;
			config.hasAutoJoin = true;
			config.hasMaxLives = true;
			config.hasAutoswap = true;
			config.blueRedRatio = 0.5f;
			config.quitWhenTeamEmpty = true;
			config.modeName = "Guards - Team deathmatch";
			config.modeNameShort = "gTDM";
			config.description = "In this gamemode the Red and Blue teams have to kill more members of the other team than the other one to win.\n";
			config.description += "\nBlue Team Objective: Reach the target score(or the highest) within the time limit to win the game.\n";
			config.description += "\nRed Team Objective: Reach the target score(or the highest) within the time limit to win the game.";
		}
	}
}
