/*
 * Runs the Faceless game mode, in which the blue team (humans) hunts for notes while the red team
 * (faceless) tries to kill them. The server and clients coordinate through named game messages. At
 * match start the server broadcasts "startMatch". Every receiver resets note counts, and the
 * server picks up to eight random sheets for each blue player, sends each player only its own
 * sheet UIDs, and tells red players to hide every sheet. Each "TakeSheet" request shrinks that
 * player's list and broadcasts the new count, and the humans win once four are taken. A timeout
 * always gives the win to the faceless, and match settings changed in gm_onInit are put back in
 * gm_onDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIA.OGAT
{
    public class Mode_SL: RENNOTIA.OGATMOD.GameMode
    {
        /// <summary>
        /// Number of notes a human must take to win. Eight sheets are assigned per player, so the
        /// win fires when four of them remain.
        /// </summary>
        const int MAX_SHEETS = 4;
        
        // ------------ [ CUSTOM ] ---------------
		[Header("___Custom___")]
		public Texture2D texArrow;

        // ----------------- PRIVATE ------------------
        private SlenderSheet[] _sheets;

        // ----------------- PUBLIC --------------------
        [System.Serializable]
        public class PlayerSheets
        {
            public NetPlayer player;
            public List<SlenderSheet> sheets = new List<SlenderSheet>();
        }

        /// <summary>
        /// Server-side list with one entry per blue player, holding the sheets that player has not
        /// taken yet. It is cleared at match start and refilled when "startMatch" is handled on the
        /// server.
        /// </summary>
        public List<PlayerSheets> playersSheets = new List<PlayerSheets>();

        /// <summary>
        /// Saved in gm_onInit before the mode overrides the value, and written back in
        /// gm_onDestroy.
        /// </summary>
        [HideInInspector]
        public int oldNLives;

        [HideInInspector]
        public bool oldUseAutoSwap;

        /// <summary>
        /// Lazily finds every SlenderSheet in the scene once and caches the array. _dropStaleSheets
        /// clears the cache so the next access searches again.
        /// </summary>
        SlenderSheet[] sheets
        {
            get
            {
                if(_sheets == null)
                {
                    _sheets = FindObjectsOfType(typeof(SlenderSheet)) as SlenderSheet[];
                    _log("Trovati sheets: " + _sheets.Length);
                }

                return _sheets;
            }
        }

        public override void LoadConfig()
        {
            //-- [PREFERENCES] -- 
            config = new ModeConfig();
            
            config.modeType = Category.FUN;
            
            config.requirePremium = true;
            config.requireStandalone = false;
            config.requireDedicated = false;
            
            config.locked = false;
            
            config.hasKD = true;
            config.hasTimeLimit = true;
            config.hasAutoJoin = false;
            config.hasMaxLives = false;
            config.hasAutoswap = false;

            config.blueRedRatio = 0.7f;

            config.quitWhenTeamEmpty = true;

            config.modeName = "Faceless";
            config.modeNameShort = "SL";
            
            config.blueTeamLabel = "Human";
            config.redTeamLabel = "Faceless";
            
            config.description = "Humans have to find 4 sheets around the map within 5 minutes, without being killed by the Faceless.\n";
            config.description += "Faceless is a very dangerous enemy, can be invisible and suddenly appear behind you.\n";
            config.description += "If you look him in the face for too long, you will be wounded to death, be careful and run away to survive!\n";
            config.description += "Faceless have to kill the humans before they found the 4 sheets. If time runs out humans lose.\n";

            config.description += "\nHINTS:\n";
            config.description += "* To collect Sheets press the E key when you are close enough.\n";
            config.description += "* Sheets are placed randomly in each game, so you should check carefully for them in order to win the game.\n";
            config.description += "* Every player has different sheets position, everyone has to play for themselves.\n";
            config.description += "* Some times sheets are not easy to spot, make sure to check carefully.\n";
            config.description += "* Check all libraries and shelves!\n";
            config.description += "* Humans doesn't have any weapon to defend themselves, they have only one flashlight, so Faceless can't be killed in any way.\n";
            config.description += "* When you meet a Faceless, RUN AWAY!!!\n";

            config.description += "\n* Faceless can turn invisibility on/off with the Right Mouse Button.\n";


            config.description += "* Faceless can use invisibility only when it is NOT illuminated.\n";
            config.description += "* Faceless can not cause damage or fear when it is invisible.\n";

            config.description += "\nBalance suggestion: use 4:1 team ratio (4 Humans : 1 Faceless)\n";

            config.matchDurationStr = "Match duration: 5 minutes";
        }

        public override void gm_onInit()
        {
            // Blue respawns after 15 seconds and red after 5. The 300-second length gives the five
            // minutes stated in the description. The previous respawn limit and auto-swap flag are
            // stored first so gm_onDestroy can restore them.
            Match match = game.match;

            match.respawnTime_blue.val = 15f;
            match.respawnTime_red.val = 5f;
            match.matchLength.val = 300f;

            oldNLives = match.maxRespawns.val;
            match.maxRespawns.val = 1;
            
            oldUseAutoSwap = match.opt_autoTeamSwap;
            match.opt_autoTeamSwap = false;
            
            match.spawnKillProtectionTime_blue.val = 3f;
            match.spawnKillProtectionTime_red.val = 5f;

            // Inizializza le note per tutti
            foreach(NetPlayer np in NetPlayer.players)
            {
                // Starts each player's note counter at zero, which _sendSheetsInfo later reads.
                np.setProperty("sheets",0f);
            }
        }

        public override void gm_onDestroy()
        {
            game.match.maxRespawns.val = oldNLives;
            game.match.opt_autoTeamSwap = oldUseAutoSwap;
        }

        void _dropStaleSheets()
        {
            // A destroyed Unity object compares equal to null, so any destroyed entry (for example
            // after the scene changes) discards the whole cache and forces a fresh search.
            if(_sheets != null && System.Array.Exists(_sheets, s => s == null))
                _sheets = null;
        }

        void _selectSheets(NetPlayer np)
        {
            // Refreshes the cache before indexing it, so destroyed sheets are not picked.
            _dropStaleSheets();
            PlayerSheets playerSheets = new PlayerSheets();
            playerSheets.player = np;

            // seleziona al massimo 8 sheets a caso
            for(int i = 0; i < 1000; i++)
            {
                // Random.Range with ints excludes the upper bound, so the index always falls
                // inside the array. Duplicates are skipped, and the loop stops at eight distinct
                // sheets or after 1000 tries. With fewer than eight sheets in the scene, the tries
                // end up collecting every one of them.
                int index = Random.Range(0, sheets.Length);
                SlenderSheet sheet = sheets[index];
                if( playerSheets.sheets.Contains(sheet) ) continue; //<-- cercalo su un altro index..
                
                playerSheets.sheets.Add(sheet);

                if(playerSheets.sheets.Count == 8) break;
            }

            playersSheets.Add(playerSheets);
        }

        PlayerSheets _getPlayerSheets(NetPlayer np)
        {
            foreach(PlayerSheets playerSheets in playersSheets)
            {
                if(playerSheets.player == np)
                    return playerSheets;
            }
            return null;
        }

        void _sendSelectedSheetsToPlayer(NetPlayer np)
        {
            // Requires that _selectSheets has already run for this player; otherwise it logs an
            // error and sends nothing.
            PlayerSheets playerSheets = _getPlayerSheets(np);
            if(playerSheets == null)
            {
                Debug.LogError("Can't find PlayerSheets");
                return;
            }

            // Joins the UIDs with "|" and no trailing separator, so UIDs 3, 7 and 12 become
            // "3|7|12". The client parses this in the "selectedSheets" branch.
            string uids = string.Empty;

            for(int i = 0; i < playerSheets.sheets.Count; i++)
            {
                if(i == 0) 
                    uids += playerSheets.sheets[i].UID;
                else
                    uids += "|" + playerSheets.sheets[i].UID;
            }

            // Sent to this player alone, so every human sees a different set of sheets.
            _sendGameMsgToPlayer(np, "selectedSheets", uids, string.Empty, string.Empty);
        }

        void _sendSheetsInfo(NetPlayer np)
        {
            // Humans see a "Notes found: n/4" line built from their "sheets" property, while
            // faceless get an empty line.
            if(np.team == TEAM_BLUE)
            {
                string str = string.Format("Notes found: {0}/{1}", np.getProperty("sheets",0f), MAX_SHEETS);
                setMatchObjectiveSmallMsg(np, str, "?");
            }
            else
            {
                setMatchObjectiveSmallMsg(np, string.Empty, "?");
            }
        }
        
        public override void S_onMatchStart()
        {
            _log("[Server] Match start!");

            // Removes the previous match's assignments. Fresh ones are made only when the
            // "startMatch" message comes back to the server.
            playersSheets.Clear();

            setMatchObjectiveSmallMsg(TEAM_BLUE, string.Empty, string.Empty);
            setMatchObjectiveSmallMsg(TEAM_RED, string.Empty, string.Empty);

            _cleanPlayerScore();

            _sendGameMsgToAll("startMatch", string.Empty, string.Empty, string.Empty);
            
            foreach(NetPlayer np in NetPlayer.players)
            {
                if(np.spectator)   continue;
                
                _sendSheetsInfo(np);
            }
        }
        
        public override void S_onPlayerConnected(NetPlayer player)
        {
            foreach(NetPlayer np in NetPlayer.players)
            {
                if(np.team == TEAM_RED)
                {
                    // Tells the newcomer the current invisibility state of every red player so
                    // their look and speed match. All sheets are then hidden until the newcomer
                    // gets its own selection.
                    _sendGameMsgToPlayer(player, "toggleInvisible", np.profile.uid, np.useInvisibleMat ? "1" : "0", string.Empty);
                }
            }

            _sendGameMsgToPlayer(player, "hideSheets", string.Empty, string.Empty, string.Empty);
        }

        public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
        {
            _log("TODO: creare i fogli per il nuovo giocatore");
        }
        
        public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
        {
            // A kill gives the shooter 100 points and a team kill takes 100 away, with the score
            // never below zero. A shooter at 50 who kills a teammate drops to 0, not -50.
            float score = 100f;

            if(shooter.team == victim.team)
                score *= -1f;

            shooter.score = Mathf.Max(0f, shooter.score + score);
            
            _sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

            _respawnPlayer(victim, shooter);
        }

        public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            // Faceless can't stab each other....
            if(shooter.team == TEAM_RED && victim.team == TEAM_RED)
                return false;

            // Same-team damage counts against the shooter. The result is clamped at zero and
            // broadcast so all clients show the new score.
            if(shooter.team == victim.team)
                damage *= -1f;

            shooter.score = Mathf.Max(0f, shooter.score + damage);
            
            _sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

            return true;
        }
        
        public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            if(shooter.team == victim.team)
                damage *= -1f;
            
            shooter.score = Mathf.Max(0f, shooter.score + damage);
            
            _sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);
        }

        public override void S_onPlayerDisconnected(NetPlayer leaver)
        {
            if(leaver.profile != null)
                _log("Player disconnected: " + leaver.profile.username);
            else
                _log("Player disconnected: no profile");
        }

        public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
        {
            _log("match timeout");
                
            // When time runs out the humans always lose, so the red team gets the team score and
            // the match is marked finished.
            blueTeamWin = false;
            isFinished = true;
            
            _addTeamScore(blueTeamWin);
            
            Server.instance.broadcastPlayerKillsDeathsLevel();
            
            _sendSysChatMsg("Faceless team won!", true, true);
        }

        public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
        {
            if(msgType == "TakeSheet")
            {
                PlayerSheets playerSheets = _getPlayerSheets(caller);
                if(playerSheets == null)
                {
                    Debug.LogError("[takesheet] Playersheet NULL?");
                    return;
                }
                
                // Matches the client's UID string against this player's remaining sheets. A UID
                // not in the list is only logged.
                foreach(SlenderSheet sheet in playerSheets.sheets)
                {
                    if(arg1 == sheet.UID.ToString())
                    {
                        // Removes the sheet and returns straight away, so the foreach never goes
                        // on over the changed list.
                        playerSheets.sheets.Remove(sheet);

                        // With eight assigned, the broadcast value works out to 8 minus the
                        // remaining count. Seven left sends "1", and four left sends "4", which
                        // also starts the end-of-match coroutine.
                        _sendGameMsgToAll("nsheets", caller.profile.uid, (MAX_SHEETS - (playerSheets.sheets.Count-MAX_SHEETS)).ToString(), string.Empty);

                        if(playerSheets.sheets.Count == MAX_SHEETS)
                        {
                            StartCoroutine(S_allSheetsCollected(caller));
                        }
                        return;
                    }
                }
                Debug.LogError("Player took a sheet not in his sheets list");
            }
            else if(msgType == "toggleInvisible")
            {
                // Broadcasts the inverse of the caller's current flag without changing it here.
                // Every client, the server included, applies the new state in C_handleMsg's
                // "toggleInvisible" branch.
                _sendGameMsgToAll(msgType, caller.profile.uid, !caller.useInvisibleMat ? "1" : "0", string.Empty);
            }
            else
            {
                Debug.LogError("Unhandled server message: " + msgType);
            }
        }
        
        protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
        {
            if(msgType == "startMatch")
            {
                _log("Start match");

                foreach(NetPlayer np in NetPlayer.players)
                {
                    np.setProperty("sheets",0f);
                }

                // Every peer resets counters, but only the server assigns sheets. Blue players get
                // their selections first, then red players are told to hide every sheet.
                if(Network.isServer)
                {
                    playersSheets.Clear();

                    foreach(NetPlayer np in NetPlayer.players)
                    {
                        if(np.team == TEAM_BLUE)
                        {
                            _selectSheets(np);
                            _sendSelectedSheetsToPlayer(np);
                        }
                    }

                    foreach(NetPlayer np in NetPlayer.players)
                    {
                        if(np.team == TEAM_RED)
                        {
                            _sendGameMsgToPlayer(np, "hideSheets", string.Empty, string.Empty, string.Empty);
                        }
                    }
                }
            }
            else if(msgType == "nsheets")
            {
                NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);

                // Stores the broadcast count for that player and then refreshes the objective line
                // built from it.
                np.setProperty("sheets", int.Parse(arg2));

                _sendSheetsInfo(np);
            }
            else if(msgType == "selectedSheets")
            {
                Debug.LogWarning("Receiving selected sheets");

                _dropStaleSheets();
                // RemoveEmptyEntries means an empty UID string yields no IDs, in which case every
                // sheet is deactivated.
                string[] uids = arg1.Split(new string[]{"|"}, System.StringSplitOptions.RemoveEmptyEntries);
                List<int> iuids = new List<int>();
                
                foreach(string uid in uids)
                    iuids.Add(int.Parse(uid));

                foreach(SlenderSheet sheet in sheets)
                {
                    // Activates exactly the sheets whose UID was sent and deactivates all others,
                    // so each human sees only their own set.
                    sheet.gameObject.SetActive( iuids.Contains(sheet.UID) );
                }
            }
            else if(msgType == "hideSheets")
            {
                // nasconde fogli
                _log("Hide all sheets");

                _dropStaleSheets();

                foreach(SlenderSheet sheet in sheets)
                {
                    sheet.gameObject.SetActive(false);
                }
            }
            else if(msgType == "toggleInvisible")
            {
                NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
                // Applies the state chosen by the server, swaps the player's materials, and sets
                // the speed modifier to 4 while invisible or 1 when visible.
                np.useInvisibleMat = arg2 == "1";
                np.applyMaterials();
                
                np.speedModifier.val = np.useInvisibleMat ? 4 : 1;
            }
            else
            {
                Debug.LogError("Unhandled client message: " + msgType);
                Debug.Log("MsgType: " + msgType);
                Debug.Log("Arg1: " + arg1);
                Debug.Log("Arg2: " + arg2);
                Debug.Log("Arg3: " + arg3);
            }
        }

        protected override void gm_GUI()
        {
        }
        
        /// <summary>
        /// Clears the objective lines, announces the winner in blue to both teams, and credits the
        /// blue team. It then waits five seconds so the message can be read before endMatch(true)
        /// ends the match in the humans' favour.
        /// </summary>
        IEnumerator S_allSheetsCollected(NetPlayer winner)
        {
            _sendSysChatMsg(string.Format("End of the match"), true, true);

            setMatchObjectiveSmallMsg(TEAM_BLUE, string.Empty, string.Empty);
            setMatchObjectiveSmallMsg(TEAM_RED, string.Empty, string.Empty);

            string msg = string.Format("<color={0}>{1}</color> collected all the notes", COLOR_BLUE, winner.profile.username);
            setMatchObjectiveMsg(TEAM_BLUE, msg, 10f);
            setMatchObjectiveMsg(TEAM_RED, msg, 10f);
            
            _sendSysChatMsg(msg, true, true);
            _addTeamScore(true);

            yield return new WaitForSeconds(5f);
            endMatch(true);
        }
    }
}
