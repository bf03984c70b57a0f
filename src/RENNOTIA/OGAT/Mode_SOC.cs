/*
 * Runs a networked soccer match. The server spawns a ball at match start, relays kicks, counts
 * goals and picks the winner at timeout. Every peer applies the relayed messages in C_handleMsg to
 * move the ball, play sounds, reset for kickoff and draw the score and an off-screen ball arrow.
 * Server-side S_ methods change score_blue, score_red and goldenKillActive, then broadcast them
 * with _sendGameMsgToAll so clients overwrite the same fields. A "goal" message reaches
 * S_handleMsg, and S_onGoal updates the scores and lastKicker's points, waits five seconds, then
 * either sends "kickOff" or ends the match in golden goal. Each kickoff raises one team's center
 * collider, and the server lowers both ten seconds later with "hideCenter".
 */
using UnityEngine;
using System.Collections;

namespace RENNOTIA.OGAT
{
    public class Mode_SOC: RENNOTIA.OGATMOD.GameMode
    {
        [Header("___Custom___")]
        public SoccerBall prefab_soccerBall;
        public AudioClip clip_goal;
        public AudioClip clip_kickoff;
        public Texture2D texArrow;

        /// <summary>
        /// Filled lazily with FindObjectOfType in the client paths and the arrow drawer, because
        /// _createBall does not store the instance it spawns.
        /// </summary>
        public SoccerBall ball;
        
        /// <summary>
        /// On clients these are overwritten by every SetScore message.
        /// </summary>
        public int score_red;
        public int score_blue;
        
        /// <summary>
        /// Set when a timeout ends level. S_onGoal then ends the match after the next goal instead
        /// of sending a kickoff.
        /// </summary>
        public bool goldenKillActive;

        /// <summary>
        /// Set on each peer from the uid in every relayed kickBall. S_onGoal reads its team and
        /// profile, so at least one kick must have been relayed before a goal.
        /// </summary>
        public NetPlayer lastKicker;

        /// <summary>
        /// One of the two center blockers stands at y 0 while the other is parked at y -10; see
        /// C_showCenterCollider.
        /// </summary>
        public Transform centerColliderBlue;
        public Transform centerColliderRed;
        public Transform ballSpawnPoint;
        /// <summary>
        /// Ball's distance from the spawn point on the horizontal plane, recomputed in FixedUpdate.
        /// </summary>
        public float distFromCenter;
        
        public override void LoadConfig()
        {
            //-- [PREFERENCES] -- 
            config = new ModeConfig();
            
            config.modeType = Category.FUN;
            
            config.requirePremium = false;
            config.requireStandalone = false;
            config.requireDedicated = false;
            
            config.locked = false;
            
            config.hasKD = false;
            config.hasTimeLimit = true;
            config.hasAutoJoin = true;
            config.hasMaxLives = true;
            config.hasAutoswap = true;

            config.blueRedRatio = 0.5f;

            config.quitWhenTeamEmpty = true;

            config.modeName = "Soccer";
            config.modeNameShort = "SOC";
            
            config.blueTeamLabel = "Blue";
            config.redTeamLabel = "Red";
        }
        
        public override void gm_onInit()
        {
            Match match = game.match;

            match.respawnTime_blue.val = 10f;
            match.respawnTime_red.val = 10f;

            match.spawnKillProtectionTime_blue.val = 3f;
            match.spawnKillProtectionTime_red.val = 5f;

            match.matchLength.val = 300f;
        }

        /// <summary>
        /// Clears the scores and golden goal and broadcasts 0-0 before the ball coroutine runs, so
        /// every client starts from the same state.
        /// </summary>
        public override void S_onMatchStart()
        {
            _log("Match start!");
            
            _sendGameMsgToAll("MatchStart", string.Empty, string.Empty, string.Empty);

            goldenKillActive = false;

            score_red = 0;
            score_blue = 0;

            _cleanPlayerScore();

            setMatchObjectiveSmallMsg(TEAM_BLUE, string.Empty, string.Empty);
            setMatchObjectiveSmallMsg(TEAM_RED, string.Empty, string.Empty);
            
            _sendGameMsgToAll("SetScore", "0", "0", string.Empty);

            // Runs as a coroutine because _createBall waits a second before spawning.
            game.StartCoroutine(_createBall());
        }

        /// <summary>
        /// Only clears both teams' small objective line; a joining player is not sent the score
        /// here.
        /// </summary>
        public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
        {
            setMatchObjectiveSmallMsg(TEAM_BLUE, string.Empty, string.Empty);
            setMatchObjectiveSmallMsg(TEAM_RED, string.Empty, string.Empty);
        }

        /// <summary>
        /// Called by Unity after a scene load. The "_empty" scene is skipped; otherwise the scene
        /// references are looked up again, and the decoration object is hidden when WorldCupDeco is
        /// off.
        /// </summary>
        private void OnLevelWasLoaded(int nLevel)
        {
            if(Application.loadedLevelName != "_empty")
            {
                _findColliders();
                
                // getOption throws if WorldCupDeco is missing from options.
                if(!getOption("WorldCupDeco"))
                {
                    Debug.Log("Hide world cup decorations");
                    GameObject go = GameObject.Find("___SOC_WorldCup");
                    
                    if(go != null)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only spectators trigger a resend, and the score goes to all players, not just the
        /// newcomer.
        /// </summary>
        public override void S_onPlayerConnected(NetPlayer newPlayer)
        {
            if(newPlayer.spectator)
            {
                _sendGameMsgToAll("SetScore", score_blue.ToString(), score_red.ToString(), string.Empty);
            }
        }

        /// <summary>
        /// Destroys any SoccerBall left over, waits one second, refreshes the scene references,
        /// spawns one ball at the spawn point and broadcasts kickOff.
        /// </summary>
        IEnumerator _createBall()
        {
            SoccerBall[] balls = (object) FindObjectsOfType(typeof(SoccerBall)) as SoccerBall[];
            if(balls.Length > 0)
            {
                Debug.LogError("WTF? Balls: " + balls.Length);
                for(int i = 0; i < balls.Length; i++)
                {
                    balls[i].destroyBall();
                }
            }

            yield return new WaitForSeconds(1f);
            
            _findColliders();

            Vector3 startPos = ballSpawnPoint.position;
            // Group 0. The returned instance is not kept.
            Network.Instantiate(prefab_soccerBall, startPos, Quaternion.identity, 0);
            
            // Argument "0" makes C_kickoff call C_showCenterCollider(0), so the blue center
            // collider goes up.
            _sendGameMsgToAll("kickOff", "0", string.Empty, string.Empty);

        }

        /// <summary>
        /// Looks up objects by exact name. GameObject.Find returns null for a missing or inactive
        /// object, and reading .transform then throws.
        /// </summary>
        void _findColliders()
        {
            centerColliderBlue = GameObject.Find("center collider blue").transform;
            centerColliderRed = GameObject.Find("center collider red").transform;
            ballSpawnPoint = GameObject.Find("BallSpawnPoint").transform;
        }

        public override void S_onChatCmd(NetPlayer caller, string cmd)
        {
            Debug.LogError("Unhandled chat cmd: " + cmd);
        }

        public override void S_onShotEnv(NetPlayer shooter)
        {
            _log("Shot env!");
        }

        public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            _log("shot player");
        }

        /// <summary>
        /// Every death respawns the victim; scores are not touched.
        /// </summary>
        public override void S_onPlayerDeath(NetPlayer killer, NetPlayer victim)
        {
            _log("player death");
            
            _respawnPlayer(victim, killer);
        }

        public override void S_onStabEnv(NetPlayer shooter)
        {
            
        }

        /// <summary>
        /// Linear search of options by id. An unknown id throws instead of returning false.
        /// </summary>
        bool getOption(string id)
        {
            foreach(Option o in options)
            {
                if(o.id == id) return o.value;
            }

            throw new System.Exception("GameMode option not found: " + id);
        }

        /// <summary>
        /// Returns true only when the knives option is on.
        /// </summary>
        public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            if(getOption("knives")) return true;
            
            return false;
        }

        public override void S_onPlayerDisconnected(NetPlayer leaver)
        {
            if(leaver.profile != null)
                _log("Player disconnected: " + leaver.profile.username);
            else
                _log("Player disconnected: no profile");
        }

        /// <summary>
        /// Higher score wins, gets team score, destroys the ball and broadcasts kill/death data. On
        /// a tie it sets golden goal, leaves isFinished false and returns early, so the ball stays
        /// in play; blueTeamWin is still assigned, as out parameters require.
        /// </summary>
        public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
        {
            _log("match timeout");
            
            isFinished = true;

            if(score_blue > score_red)
            {
                blueTeamWin = true;
                _addTeamScore(blueTeamWin);
                _sendSysChatMsg("Blue team is victorious!", true, true);
            }
            else if(score_red > score_blue)
            {
                blueTeamWin = false;
                _addTeamScore(blueTeamWin);
                _sendSysChatMsg("Red team is victorious!", true, true);
            }
            else
            {
                _sendSysChatMsg("Extra time: golden goal time! Next goal will end the match!", true, true);
                isFinished = false;
                blueTeamWin = true;
                goldenKillActive = true;
                _sendGameMsgToAll("goldenGoal", string.Empty, string.Empty, string.Empty);

                string msg = "Golden goal time! Next goal will end the match!";
                
                string msgCenter = "        " + msg; // un po a destra
                setMatchObjectiveMsg(TEAM_BLUE, msg, 3f);
                setMatchObjectiveSmallMsg(TEAM_BLUE, msgCenter, string.Empty);
                setMatchObjectiveMsg(TEAM_RED, msg, 3f);
                setMatchObjectiveSmallMsg(TEAM_RED, msgCenter, string.Empty);

                return;
            }

            // Reached only when one side is ahead.
            ball.destroyBall();
            
            Server.instance.broadcastPlayerKillsDeathsLevel();
        }

        /// <summary>
        /// Base handling runs first for every message. kickBall is echoed to all with the caller's
        /// uid put in front, so the sender's direction and force arrive at clients as arg2 and
        /// arg3.
        /// </summary>
        public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
        {
            base.S_handleMsg(caller, msgType, arg1, arg2, arg3);

            if(msgType == "kickBall")
            {
                _sendGameMsgToAll("kickBall", caller.profile.uid, arg1, arg2); 
            }
            else if(msgType == "goal")
            {
                // A goal is accepted on a dedicated server or when the caller's networkView is
                // owned here; other goal reports are logged and dropped.
                if(Config.dedicated_server_active || caller.networkView.isMine)
                {
                    StartCoroutine(S_onGoal(arg1));
                    return;
                }
                else
                {
                    Debug.LogError("Unhandled server message: " + msgType);    
                }
            }
            else
            {
                Debug.LogError("Unhandled server message: " + msgType);
            }
            
        }

        /// <summary>
        /// "red" gives blue a point and any other value gives red a point. Example: at 1-1 with
        /// whoScored "red" and a blue lastKicker, the score becomes blue 2, the message says "Goal
        /// by" and the kicker gains 100. A kicker from the other team makes it an own goal.
        /// </summary>
        IEnumerator S_onGoal(string whoScored)
        {
            bool ownGoal = false;
            if(whoScored == "red")
            {
                score_blue ++;
                // Format slots: {0} red color, {1} red score, {2} blue color, {3} blue score.
                string msg = string.Format("Blue team scores! <color={2}>Blue: {3}</color> - <color={0}>Red: {1}</color>", 
                        COLOR_RED, score_red, COLOR_BLUE, score_blue);

                if(lastKicker.team == TEAM_BLUE) 
                    msg += string.Format("\n\nGoal by <color={0}>{1}</color>", COLOR_BLUE, lastKicker.profile.username);
                else
                {   //autogoal
                    ownGoal = true;
                    msg += string.Format("\n\nOwn goal by <color={0}>{1}</color>", COLOR_RED, lastKicker.profile.username);
                }

                setMatchObjectiveMsg(TEAM_BLUE, msg, 5f);
                setMatchObjectiveMsg(TEAM_RED, msg, 5f);
                _sendSysChatMsg(string.Format("<color={0}>{1} scored</color>", COLOR_RED, lastKicker.profile.username), true, true);

            }
            else
            {
                score_red ++;
                string msg = string.Format("Red team scores! <color={2}>Blue: {3}</color> - <color={0}>Red: {1}</color>", 
                        COLOR_RED, score_red, COLOR_BLUE, score_blue);
                
                if(lastKicker.team == TEAM_BLUE)
                {//auto goal
                    ownGoal = true;
                    msg += string.Format("\n\nOwn goal by <color={0}>{1}</color>", COLOR_BLUE, lastKicker.profile.username);
                }
                else
                    msg += string.Format("\n\nGoal by <color={0}>{1}</color>", COLOR_RED, lastKicker.profile.username);

                setMatchObjectiveMsg(TEAM_BLUE, msg, 5f);
                setMatchObjectiveMsg(TEAM_RED, msg, 5f);
                _sendSysChatMsg(string.Format("<color={0}>{1} scored</color>", COLOR_BLUE, lastKicker.profile.username), true, true);
            }

            _sendGameMsgToAll("goal", whoScored, string.Empty, string.Empty);
            _sendGameMsgToAll("SetScore", score_blue.ToString(), score_red.ToString(), string.Empty);

            if(ownGoal)
            {//togli 
                Debug.Log("Tolgo score");
                // An own goal costs 100 points, floored at 0: a kicker on 60 drops to 0, one on
                // 250 to 150.
                lastKicker.score = Mathf.Max(0f, lastKicker.score - 100f);
                _sendGameMsgToAll("_playerScore", lastKicker.profile.uid, lastKicker.score.ToString(), string.Empty);
            }
            else
            {//aggiungi
                lastKicker.score = Mathf.Max(0f, lastKicker.score + 100f);
                _sendGameMsgToAll("_playerScore", lastKicker.profile.uid, lastKicker.score.ToString(), string.Empty);
            }

            // Leaves the 5 s goal message on screen before the restart.
            yield return new WaitForSeconds(5f);

            // In golden goal the scores now differ, so the timeout call picks a winner and
            // destroys the ball before endMatch.
            if(goldenKillActive)
            {
                bool blueTeamWin;
                bool isFinished;
                S_onMatchTimeout(out blueTeamWin,out isFinished);
                endMatch(blueTeamWin);
            }
            else
            {
                // Sends "0" only when whoScored is "blue", which clients read as team 0 and raise
                // the blue collider; any other value sends "1".
                _sendGameMsgToAll("kickOff", (whoScored == "blue" ? "0" : "1"), string.Empty, string.Empty);    
            }
        }

        /// <summary>
        /// Runs on every peer for broadcast messages, whose arguments arrive as strings formatted
        /// by the server.
        /// </summary>
        protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
        {
            if(msgType == "MatchStart")
            {
                config.hasTimeLimit = true;
            }
            else if(msgType == "kickBall")
            {//qualcuno ha calciato
                NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
                // lastKicker is recorded before the ownership check, so the kicker's own peer also
                // knows who kicked.
                lastKicker = np;

                if(np.networkView.isMine)
                {//non dovrei mai ricevere questo msg, permetto solo a chi ha mandato il msg..
                    return;
                }

                // Direction comes as "x|y|z": "1|0|0.5" becomes (1, 0, 0.5).
                string[] sv = arg2.Split(new char[]{'|'});
                Vector3 v = new Vector3(float.Parse(sv[0]), float.Parse(sv[1]), float.Parse(sv[2]));
                
                float force = float.Parse(arg3);

                if(ball == null)
                    ball = (object) FindObjectOfType(typeof(SoccerBall)) as SoccerBall;

                // The kick is applied only if the kicker's actor is within 3 units of the ball on
                // this peer; farther kicks are ignored.
                if(Vector3.Distance(np.actor.transform.position, ball.transform.position) < 3f)
                    ball.kickBall(np, v, force);
            }
            else if(msgType == "stun")
            {
                // Only logs the player; nothing is applied.
                NetPlayer np = NetPlayer.findNetPlayerByUID(arg1);
                _log("Devo stunnare " + np.profile.username);
            }
            else if(msgType == "kickOff")
            {
                int whichTeamScored = int.Parse(arg1); //0 blue 1 red

                game.StartCoroutine(C_kickoff(whichTeamScored));

                AudioManager.instance.playOneShot2D(clip_kickoff, 0.3f);

                // Only the server schedules the hide, so one hideCenter goes out per kickoff.
                if(Network.isServer)
                {
                    StartCoroutine(S_hideCenterColliderTimeout());
                }
            }
            else if(msgType == "goal")
            {
                // Looked up here so the ball reference exists before the kickoff that follows a
                // goal.
                if(ball == null)
                    ball = (object) FindObjectOfType(typeof(SoccerBall)) as SoccerBall;
                
                AudioManager.instance.playOneShot2D(clip_goal, 0.2f);
            }
            else if(msgType == "SetScore")
            {
                score_blue = int.Parse(arg1);
                score_red = int.Parse(arg2);
            }
            else if(msgType == "goldenGoal")
            {
                Debug.LogWarning("Golden goal time begin");
                // Pushes the countdown far out and turns the time limit off, so golden goal runs
                // without a clock.
                game.countdown.val = 100000f;
                config.hasTimeLimit = false;
            }
            else if(msgType == "hideCenter")
            {
                C_hideCenterCollider();
            }
        }

        /// <summary>
        /// Teleports the ball to the spawn point with zero velocity. The trail is set to a negative
        /// time for a frame around the move so no streak is drawn, then restored. Goal triggers are
        /// rearmed and the kickoff team's center collider raised.
        /// </summary>
        IEnumerator C_kickoff(int whichTeamScored)
        {
            if(ball == null)
                ball = (object) FindObjectOfType(typeof(SoccerBall)) as SoccerBall;
        
            TrailRenderer trail = ball.GetComponent<TrailRenderer>();
            float oldTime = trail.time;
            trail.time = -1f;
            yield return null;
            
            // Looked up again by name rather than read from ballSpawnPoint.
            Vector3 startPos = GameObject.Find("BallSpawnPoint").transform.position;
            ball.rigidbody.velocity = Vector3.zero;
            ball.rigidbody.angularVelocity = Vector3.zero;
            ball.rigidbody.position = startPos;
            ball.transform.position = startPos;
            
            yield return null;
            trail.time = oldTime;
           
            // Clearing goalState lets each trigger report a new goal.
            GoalTrigger[] triggers = (object) FindObjectsOfType(typeof(GoalTrigger)) as GoalTrigger[];
            foreach(GoalTrigger gt in triggers)
            {
                gt.goalState = false;
            }

            // Any value other than 0 raises the red collider.
            if(whichTeamScored == 0)
            {
                C_showCenterCollider(0);
            }
            else
            {
                C_showCenterCollider(1);
            }
        }

        void FixedUpdate()
        {
            if(ball != null && ballSpawnPoint != null)
            {
                Vector3 vBall = ball.transform.position;
                vBall.y = 0f;

                Vector3 vCenter = ballSpawnPoint.position;
                vCenter.y = 0f;

                distFromCenter = Vector3.Distance(vBall, vCenter);
            }
        }
        
        /// <summary>
        /// Returns while class selection is open. A depth of -100 places this GUI in front of GUI
        /// with higher depth.
        /// </summary>
        protected override void gm_GUI()
        {
            if(game.state_inGame.classSelection.enabled) return;
				GUI.depth = -100;
				GUI.skin = game.guiSkin;

            _drawBallArrow();

            _drawScore(score_blue, score_red);
        }

        /// <summary>
        /// Both colliders take the blue collider's x and z. The chosen team's goes to y 0 and the
        /// other to y -10; 0 keeps blue up, any other value red.
        /// </summary>
        void C_showCenterCollider(int team)
        {
            // Looks them up again if a scene reload left either null.
            if(centerColliderRed == null || centerColliderBlue == null)
                _findColliders();

            if(team == 0)
            {
                Vector3 centerPos = centerColliderBlue.transform.position;
                centerPos.y = -10f;
                centerColliderRed.position = centerPos;

                centerPos.y = 0f;
                centerColliderBlue.position = centerPos;
            }
            else
            {
                Vector3 centerPos = centerColliderBlue.transform.position;
                centerPos.y = -10f;
                centerColliderBlue.position = centerPos;

                centerPos.y = 0f;
                centerColliderRed.position = centerPos;
            }
        }

        /// <summary>
        /// Parks both at y -10 at the blue collider's x and z.
        /// </summary>
        void C_hideCenterCollider()
        {
            if(centerColliderRed == null || centerColliderBlue == null)
                _findColliders();

            Vector3 centerPos = centerColliderBlue.transform.position;
            centerPos.y = -10f;
            centerColliderBlue.position = centerPos;
            centerColliderRed.position = centerPos;            
        }

        /// <summary>
        /// Draws an arrow only when the ball's screen point is outside the window. Screen y is
        /// flipped because GUI y runs downward. Example on 800x600 with the ball at screen (900,
        /// 300): the angle is 0 and x is clamped to 800-5-width.
        /// </summary>
        void _drawBallArrow()
        {
            if(this.game.currentState != this.game.state_inGame) return;

            // Non doveva mai spawnare??
            if(ball == null)
            {
                ball = (object) FindObjectOfType(typeof(SoccerBall)) as SoccerBall;
                return;
            }

            Vector3 posTarget = ball.transform.position;

            Vector3 posScreen = Camera.main.WorldToScreenPoint(posTarget);
            Rect drawingArea = new Rect(0,0,0,0);
            drawingArea.x = posScreen.x;
            drawingArea.y = Screen.height-posScreen.y;
            
            if(drawingArea.x < 0 || drawingArea.x > Screen.width || drawingArea.y < 0 || drawingArea.y > Screen.height)
            {//fuori dallo schermo
                // Both offsets use width, which centers a square texture on the ball point.
                drawingArea.x -= texArrow.width/2;
                drawingArea.y -= texArrow.width/2;
                
                drawingArea.width = texArrow.width;
                drawingArea.height = texArrow.height;
                
                // Taken before clamping, so it points from screen center toward the real ball
                // position.
                float angle = Mathf.Atan2(drawingArea.center.y - Screen.height/2, drawingArea.center.x - Screen.width/2) * Mathf.Rad2Deg;
                
                // Keeps 5 px from the edges and 25 px from the top.
                drawingArea.x = Mathf.Clamp(drawingArea.x, 5, Screen.width-5-drawingArea.width);
                drawingArea.y = Mathf.Clamp(drawingArea.y, 25, Screen.height-5-drawingArea.height);
                
                // Saves and restores the matrix so the rotation affects only this texture.
                Matrix4x4 oldMat = GUI.matrix;
                GUIUtility.RotateAroundPivot(angle, drawingArea.center);
                GUI.DrawTexture(drawingArea, texArrow);
                GUI.matrix = oldMat;
            }
        }
        
        /// <summary>
        /// Server-only and started on each kickOff; ten seconds later every peer lowers both center
        /// colliders.
        /// </summary>
        IEnumerator S_hideCenterColliderTimeout()
        {
            yield return new WaitForSeconds(10f);
            _sendGameMsgToAll("hideCenter", string.Empty, string.Empty, string.Empty);
        }
        
    }
}
