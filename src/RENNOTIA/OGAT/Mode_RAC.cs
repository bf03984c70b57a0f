/*
 * Runs a racing mode on top of Mode_RP_Base, in which clients report lap times and best times are
 * shared between players. A "LapTime" message reaches S_handleMsg, which counts the lap and, if
 * the time beats the caller's stored best, sends "BestTime" to everyone. C_handleMsg stores that
 * time in the named player's "LapTime" property. A spectator who connects is sent "MatchStart" and
 * then the stored best time of each other player. Most overrides call the base method first and
 * then add the race steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

namespace RENNOTIA.OGAT
{
    public class Mode_RAC : Mode_RP_Base
    {
        /// <summary>
        /// Set to false at each match start.
        /// </summary>
        public bool raceEnded;

        // UI
        [Header("UI")]
        public Image panel_lapTimes;

        public int maxLaps = 10;

        public Mode_RAC() :
                base()
        {
        }

        public override void OnEnableInGameGUI()
        {
            base.OnEnableInGameGUI();
            // panel_lapTimes is used with no null check, so it must be assigned. It is shown and
            // hidden together with the base in-game GUI.
            panel_lapTimes.gameObject.SetActive(true);
        }

        public override void OnDisableInGameGUI()
        {
            base.OnDisableInGameGUI();
            panel_lapTimes.gameObject.SetActive(false);
        }

        /// <summary>
        /// This is a FUN mode: unlocked, premium-only, with no kills/deaths, max lives or autoswap,
        /// but with a time limit and autojoin.
        /// </summary>
        public override void LoadConfig()
        {
            config = new ModeConfig();

            config.modeType = Category.FUN;
            config.requirePremium = true;
            config.requireStandalone = false;
            config.requireDedicated = false;
            config.locked = false;
            config.hasKD = false;
            config.hasTimeLimit = true;
            config.hasAutoJoin = true;
            config.hasMaxLives = false;
            config.hasAutoswap = false;
            config.blueRedRatio = 0.50f;
            config.quitWhenTeamEmpty = false;

            config.modeName = "Racing";
            config.modeNameShort = "RAC";
            config.description = "Let's race!\n";
            config.matchDurationStr = "Match duration: 15 minutes";

            config.blueTeamLabel = "Blue";
            config.redTeamLabel = "Red";
        }

        public override void gm_onInit()
        {
            base.gm_onInit();

            Match match = game.match;


            // 15 * 60 = 900, which agrees with the 15 minutes given in matchDurationStr.
            match.matchLength.val = 15 * 60;

        }

        public override void S_onMatchStart()
        {
            base.S_onMatchStart();

            raceEnded = false;

            string msg = "Race!";
            // Objectives 0 and 1 get the same "Race!" text with 10, and their small texts are
            // blanked; prefixing string.Empty leaves msg unchanged.
            setMatchObjectiveMsg(0, string.Empty + msg, 10);
            setMatchObjectiveSmallMsg(0, string.Empty, string.Empty);

            setMatchObjectiveMsg(1, string.Empty + msg, 10);
            setMatchObjectiveSmallMsg(1, string.Empty, string.Empty);
        }
        public override void S_onPlayerConnected(NetPlayer newPlayer)
        {
            base.S_onPlayerConnected(newPlayer);
    
            Debug.LogWarning("Player connected " + newPlayer.profile.username);
            // Only spectators get the catch-up messages, so their view of the best times matches
            // the players'.
            if (newPlayer.spectator)
            {
                _sendGameMsgToPlayer(newPlayer, "MatchStart", string.Empty, string.Empty, string.Empty);

                foreach(NetPlayer np in NetPlayer.players)
                {
                    if (np == newPlayer)
                        continue;

                    // Players with no stored lap time are sent 0.
                    _sendGameMsgToPlayer(newPlayer, "BestTime", np.profile.uid, np.getProperty("LapTime", 0f).ToString(), string.Empty);
                }
            }
        }

        public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
        {
            base.S_onPlayerJoinMatch(newPlayer);

            // Blanks the small objective text for the joining player only.
            setMatchObjectiveSmallMsg(newPlayer, string.Empty, string.Empty);
        }

        public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
        {
            base.S_onPlayerDeath(shooter, victim);
        }

        public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
        {
            if (msgType == "LapTime")
            {
                // -1 means no best lap is stored yet, and it is swapped for 1e10 so that any real
                // time counts as a best. Example: with nothing stored and arg1 "62.5", 62.5 <
                // 1e10, so BestTime is sent.
                float bestLapTime = caller.getProperty("LapTime", -1f);
                if(bestLapTime < 0) { bestLapTime = 10000000000f; }// no limit for lap time

                // float.Parse uses the current culture and throws on text that is not a number;
                // then the lap is neither announced nor counted.
                float curTime = float.Parse(arg1);

                if (curTime < bestLapTime)
                {
                    // The stored best is not updated here; it changes when "BestTime" is handled
                    // in C_handleMsg.
                    _sendGameMsgToAll("BestTime", caller.profile.uid, arg1, string.Empty);
                }

                // counting the number of completed laps
                float nLaps = caller.getProperty("nLaps", 0f) + 1;
                // Every LapTime message adds one lap, best time or not; the count is kept as a
                // float, so a stored 2 becomes 3.
                caller.setProperty("nLaps", nLaps);
            }
            else
            {
                base.S_handleMsg(caller, msgType, arg1, arg2, arg3);
            }
        }

        /// <summary>
        /// Waits 3 seconds, then calls endMatch(true). It only runs when started as a coroutine.
        /// </summary>
        IEnumerator WaitForEndMatch()
        {
            yield return new WaitForSeconds(3);
            endMatch(true);
        }

        protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
        {
            if (msgType == "BestTime")
            {
                // arg1 carries the player's uid and arg2 the time. That player's LapTime becomes
                // the value later read by the server comparison and the spectator catch-up.
                NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
                np.setProperty("LapTime", float.Parse(arg2));
            }
            else
            {
                base.C_handleMsg(msgType, arg1, arg2, arg3);
            }
        }

        protected override void gm_GUI()
        {
            base.gm_GUI();
        }
        /// <summary>
        /// A timeout finishes the race with blueTeamWin false, and no win counters or stats are
        /// changed.
        /// </summary>
        public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
        {
            _log("match timeout");

            isFinished = true;
            blueTeamWin = false;
        }
    }
} // end namespace
