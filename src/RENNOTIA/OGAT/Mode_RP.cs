/*
 * Sets up a role-play mode on Mode_RP_Base. Its config needs premium, a standalone build and a
 * dedicated server, and has no kills/deaths or time limit. Init runs the base first and then sets
 * its own timings, and the GUI adds a clock while showDayTime is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA.OGAT
{
	public class Mode_RP : Mode_RP_Base
	{
		public Mode_RP(): base() { }

		public override void LoadConfig()
        {
    		config = new ModeConfig();
            config.modeType = Category.WIP;
            config.requirePremium = true;
            config.requireStandalone = true;
            config.requireDedicated = true;
            config.locked = false;
    		config.hasKD = false;
            config.hasTimeLimit = false;
            config.hasAutoJoin = true;
            config.hasMaxLives = true;
            config.hasAutoswap = true;
    		config.blueRedRatio = 0.50f;
            config.quitWhenTeamEmpty = false;

    		config.modeName = "Role play";
    		config.modeNameShort = "RP";
    		config.description = string.Empty;
    	}

        public override void gm_onInit()
        {
            base.gm_onInit();

        	Match match = game.match;

            match.respawnTime_blue.val = 10;
        	match.respawnTime_red.val = 10;

        	match.spawnKillProtectionTime_blue.val = 3;
        	match.spawnKillProtectionTime_red.val = 5;

            // 5 * 60 = 300 is still stored, even though hasTimeLimit is false in the config.
            match.matchLength.val = 5 * 60;
        }

        /// <summary>
        /// The base gm_onDestroy is not called, so nothing runs on destroy.
        /// </summary>
        public override void gm_onDestroy()
        {
        }

        protected override void gm_GUI()
        {
            base.gm_GUI();

            // The clock is drawn after the base GUI, and only while showDayTime is true.
            if (showDayTime)
            {
                _drawTime();
            }
        }
	}
} // end namespace
