/*
 * Runs a Hostage Rescue mode with teams labelled Guards (blue) and Thieves (red). LoadConfig
 * builds its settings, and gm_onInit sets respawn, spawn-protection and length values on
 * game.match. On the server, most combat and disconnect hooks only log. Match start clears player
 * scores. A timeout awards the match to the guards, adds one blue win, broadcasts kills, deaths
 * and levels, and posts a system chat message.
 */
using UnityEngine;


namespace RENNOTIA.OGAT
{
	public class Mode_RES : RENNOTIA.OGATMOD.GameMode
	{
		[Header("___Custom___")]
		public int dummy;

		public Mode_RES() :
                base()
        {
        }

		/// <summary>
		/// The new ModeConfig starts from its defaults. This mode is WIP, locked and premium-only,
		/// uses kills/deaths, a time limit, max lives and autoswap, and splits the teams 0.50
		/// blue/red.
		/// </summary>
		public override void LoadConfig()
        {
    		config = new ModeConfig();
            config.modeType = Category.WIP;
            config.requirePremium = true;
            config.requireStandalone = false;
            config.requireDedicated = false;
            config.locked = true;
    		config.hasKD = true;
            config.hasTimeLimit = true;
            config.hasAutoJoin = true;
            config.hasMaxLives = true;
            config.hasAutoswap = true;
    		config.blueRedRatio = 0.50f;
            config.quitWhenTeamEmpty = true;

    		config.modeName = "Hostage Rescue";
    		config.modeNameShort = "RES";

    		config.blueTeamLabel = "Guards";
    		config.redTeamLabel = "Thieves";
    	}

        public override void gm_onInit()
        {
        	Match match = game.match;

            // Both teams respawn after 6, while spawn-kill protection is 3 for the guards and 5
            // for the thieves.
            match.respawnTime_blue.val = 6;
        	match.respawnTime_red.val = 6;

        	match.spawnKillProtectionTime_blue.val = 3;
        	match.spawnKillProtectionTime_red.val = 5;

            // 5 * 60 gives 300.
            match.matchLength.val = 5 * 60;
        }

        public override void S_onMatchStart()
        {
            _log("Match start!");

            _cleanPlayerScore();
        }

        public override void S_onShotEnv(NetPlayer shooter)
        {
            _log("Shot env!");
        }

        public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            _log("shot player");
        }

        public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
        {
            _log("player death");
        }

        public override void S_onStabEnv(NetPlayer shooter)
        {
            _log("stab environment");
        }

        /// <summary>
        /// Every stab gets true back, whatever the players or damage.
        /// </summary>
        public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            _log("stab player");

            return true;
        }

        public override void S_onPlayerDisconnected(NetPlayer leaver)
        {    
            // The profile is checked for null before its username is read; a leaver without one is
            // logged with fixed text.
            if (leaver.profile != null)
            {
                _log("Player disconnected: " + leaver.profile.username);
            }
            else
            {
                _log("Player disconnected: no profile");
            }
        }
        /// <summary>
        /// The guards win every timeout: both out values are set, the blue win count goes up by
        /// one, and stats and a chat message are sent.
        /// </summary>
        public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
        {
            _log("match timeout");

            blueTeamWin = true;
            isFinished = true;

            game.match.nWin_blue.val += 1;

            Server.instance.broadcastPlayerKillsDeathsLevel();
            _sendSysChatMsg("The guards defended the map with success!", true,true);
        }

        protected override void gm_GUI()
        {
        }
    }
} // end namespace
