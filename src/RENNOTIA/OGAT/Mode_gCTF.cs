/*
 * Variant of Mode_CTF whose only override is LoadConfig, so every capture-the-flag rule comes from
 * the base class.
 */
namespace RENNOTIA.OGAT
{
	public class Mode_gCTF : RENNOTIA.OGAT.Mode_CTF
	{
		public Mode_gCTF()
		{
		}
		/// <summary>
		/// Replaces the whole config object with a premium COMPETITIVE setup that tracks kills and
		/// deaths, has no time limit, caps lives, enables auto-join and auto-swap, and uses an even
		/// 0.5 blue/red ratio. No team labels are set here, and the description is built from two
		/// concatenated passages.
		/// </summary>
		public override void LoadConfig()
		{
			this.config = new RENNOTIA.OGATMOD.GameMode.ModeConfig();
			this.config.modeType = RENNOTIA.OGATMOD.GameMode.Category.COMPETITIVE;
			this.config.requirePremium = true;
			this.config.requireStandalone = false;
			this.config.requireDedicated = false;
			this.config.locked = false;
			this.config.hasKD = true;
			this.config.hasTimeLimit = false;
			this.config.hasAutoJoin = true;
			this.config.hasMaxLives = true;
			this.config.hasAutoswap = true;
			this.config.blueRedRatio = 0.5f;
			this.config.quitWhenTeamEmpty = true;
			
			this.config.modeName = "Capture the flag (Guards only)";
			this.config.modeNameShort = "gCTF";
			this.config.description = "In this mode, there are two teams (Blue and Red). At the start of this gamemode, there will be 4 special \"bases\" that will be "
				+ "spawned onto the map. Your home flag location, your capture point, the enemy's flag location and finally the enemy's capture point.";
			this.config.description += "\n\nThe objective in this mode is to bring the enemy's flag to your capture point while being able to defend your own flag "
				+ "from getting into the enemy's capture point. Learn the four \"bases\" locations for every map before playing! In this mode, knowledge of the map "
				+ "is essential. Knowing where the enemy is located and being able to quickly move past him via shortcuts can be the difference between winning "
				+ "and losing. It is a good idea to organize your teams into groups such as an attacking group and a defending group.";
		}
	}
}
