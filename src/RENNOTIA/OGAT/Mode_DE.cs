/*
 * Runs a bomb defusal match in which server-side S_ hooks react to match events and player
 * requests and broadcast string messages that C_handleMsg applies to each client's local state
 * (carrier, bomb area, defuser, dropped bomb). At match start one red player is picked at random
 * to carry the bomb. A completed plant starts a coroutine that, after Config.explosionTime,
 * damages nearby players and ends the match as a red win unless a defusal has cleared _bombActive
 * first. A defusal or a timeout gives blue the win. gm_GUI draws an edge-of-screen arrow toward
 * the bomb for team 1 players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RENNOTIA.OGATMOD;

namespace RENNOTIA.OGAT
{
    //Bomb Defusal
    public class Mode_DE : GameMode
    {
        /// <summary>
        /// Area where the bomb is being planted or is planted; empty when there is none, and
        /// _drawDroppedBombArrow treats a non-empty value as meaning _bombArea.bomb can be read.
        /// </summary>
        [SerializeField]
        private string _bombAreaID = string.Empty;
        /// <summary>
        /// Picked directly at match start on the server; on clients it is replaced or cleared when
        /// a "setCarrier" message is handled.
        /// </summary>
        [SerializeField]
        private NetPlayer bombCarrier;
        /// <summary>
        /// Set true by S_onBombPlanted and back to false by S_bombDefused; the explosion coroutine
        /// checks it after its wait.
        /// </summary>
        [SerializeField]
        private bool _bombActive = false;
        /// <summary>
        /// Prefab behind the droppedBomb property, created once on first use.
        /// </summary>
        public Transform droppedBombPrefab;
        [SerializeField]
        public Transform _droppedBomb;
        /// <summary>
        /// Set by the "beginBombActivation" client message and cleared on cancel or plant; the
        /// attack hooks read it to decide whether a plant must be cancelled.
        /// </summary>
        [SerializeField]
        private bool _plantingBomb;
        
        /// <summary>
        /// Drawn by _drawDroppedBombArrow only when the bomb's screen position is outside the view.
        /// </summary>
        public Texture2D texArrow;

        [Header("___Custom___")]
        public BombArea _bombArea;

        [SerializeField]
        public NetPlayer bombDefuser;

        /// <summary>
        /// The first read creates a hidden instance parked at (-99,-99,-99); later reads return the
        /// same one. _drawDroppedBombArrow reads the _droppedBomb field instead, so it never
        /// creates the instance.
        /// </summary>
        Transform droppedBomb
        {
            get
            {
                if (_droppedBomb == null)
                {
                    _droppedBomb = Instantiate(droppedBombPrefab) as Transform;
                    _droppedBomb.position = new Vector3(-99, -99, -99);
                    _droppedBomb.gameObject.SetActive(false);
                }
                return _droppedBomb;
            }
        }

        public override void LoadConfig()
        {
            config = new ModeConfig();
            config.modeType = Category.COMPETITIVE;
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

            config.modeName = "Bomb defusal";
            config.modeNameShort = "DE";
            config.description
                = "In this gamemode Counter-Terrorists have to prevent Terrorists from placing a bomb " +
                "in one of the designated places on the map. Both the places are valid to win. One of " +
                "the terrorists carry a bomb that, all together, terrorists have to plant and defend until it explodes.\n";

            config.description += "\nCounter-terrorists Objective: Prevent the placement of the bomb at designated points, or defuse it before the explosion.\n";
            config.description += "\nTerrorists Objective: Plant the bomb in one of the designated points and protect it until the explosion.\n";

            config.blueTeamLabel = "Counter-Terrorists";
            config.redTeamLabel = "Terrorists";
        }
        
        /// <summary>
        /// matchLength is in seconds (5 * 60 = 300), and maxRespawns is set to 0.
        /// </summary>
        public override void gm_onInit()
        {
            var m = game.match;
            m.respawnTime_blue.val = 10f;
            m.respawnTime_red.val = 10f;
            m.spawnKillProtectionTime_blue.val = 3f;
            m.spawnKillProtectionTime_red.val = 5f;

            m.matchLength.val = 5 * 60f;
            m.maxRespawns.val = 0;
        }
        
        /// <summary>
        /// Cancel messages go to every client. The defusal cancel carries _bombAreaID, which may be
        /// empty; the client only touches an area when that argument is non-empty.
        /// </summary>
        public override void S_onShotEnv(NetPlayer shooter)
        {
            // players cannot defuse or plant while shooting something
            if (shooter == bombCarrier && _plantingBomb)
                _sendGameMsgToAll("cancelBombActivation", _bombAreaID, shooter.profile.uid, string.Empty);

            if (shooter == bombDefuser)
                _sendGameMsgToAll("cancelBombDefusal", _bombAreaID, shooter.profile.uid, string.Empty);
        }

        /// <summary>
        /// Damage is added to the score and clamped at zero, e.g. 40 + 25 gives 65, and the new
        /// score is broadcast as text.
        /// </summary>
        public override void S_onShotPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            shooter.score = Mathf.Max(0, shooter.score + damage);
            _sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

            // players cannot defuse or plant while shooting someone
            if (shooter == bombCarrier && _plantingBomb)
                _sendGameMsgToAll("cancelBombActivation", _bombAreaID, shooter.profile.uid, string.Empty);

            if (shooter == bombDefuser)
                _sendGameMsgToAll("cancelBombDefusal", _bombAreaID, shooter.profile.uid, string.Empty);
        }

        public override void S_onStabEnv(NetPlayer shooter)
        {
            // players cannot defuse or plant while stabbing
            if (shooter == bombCarrier && _plantingBomb)
                _sendGameMsgToAll("cancelBombActivation", _bombAreaID, shooter.profile.uid, string.Empty);

            if (shooter == bombDefuser)
                _sendGameMsgToAll("cancelBombDefusal", _bombAreaID, shooter.profile.uid, string.Empty);
        }

        /// <summary>
        /// Same scoring and cancel rules as S_onShotPlayer; this override always returns true.
        /// </summary>
        public override bool S_onStabPlayer(NetPlayer shooter, NetPlayer victim, float damage)
        {
            shooter.score = Mathf.Max(0, shooter.score + damage);
            _sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

            // players cannot defuse or plant while stabbing someone
            if (shooter == bombCarrier && _plantingBomb)
                _sendGameMsgToAll("cancelBombActivation", _bombAreaID, shooter.profile.uid, string.Empty);

            if (shooter == bombDefuser)
                _sendGameMsgToAll("cancelBombDefusal", _bombAreaID, shooter.profile.uid, string.Empty);

            return true;
        }



        /// <summary>
        /// Every piece of bomb state is reset before a carrier is chosen, so values left from an
        /// earlier match cannot leak into this one.
        /// </summary>
        public override void S_onMatchStart()
        {
            _log("Match start!");
            _sendGameMsgToAll("MatchStart", string.Empty, string.Empty, string.Empty);

            bombCarrier = null;
            _bombActive = false;
            _bombAreaID = string.Empty;
            _bombArea = null;
            _plantingBomb = false;
            bombDefuser = null;

            _cleanPlayerScore();

            // select bombCarrier 
            List<NetPlayer> reds = _getRedPlayers();

            // Random.Range with int arguments excludes the upper bound, so with three reds the
            // index is 0, 1 or 2.
            if (reds.Count > 0)
            {
                bombCarrier = reds[UnityEngine.Random.Range(0, reds.Count)];
                S_setBombCarrier(bombCarrier);
                _sendSysChatMsg("You've got the bomb!", bombCarrier);
            }

            // With no red players the loop body never runs, so bombCarrier.profile is not read
            // while bombCarrier is null.
            foreach (NetPlayer p in reds)
            {
                if (p != bombCarrier)
                {
                    _sendSysChatMsg(string.Format
                        ("<color={0}>{1}</color> has the bomb!",
                            "#cc3431",
                            bombCarrier.profile.username),
                        p);
                }
            }


            // Index 0 carries the defenders' text and index 1 the planters' text; the same pairing
            // is used again in S_onPlayerJoinMatch and on "bombPlanted".
            string obj0 = "Defend both the Target Areas from bombs";
            setMatchObjectiveMsg(0, obj0, 10);
            setMatchObjectiveSmallMsg(0, obj0, string.Empty);

            string obj1 = "Plant the Bomb on one of the Target Areas and defend it until it explodes";
            setMatchObjectiveMsg(1, obj1, 10);
            setMatchObjectiveSmallMsg(1, obj1, string.Empty);
        }

        /// <summary>
        /// Sends the same two small objective texts that match start sets, without the timed large
        /// message.
        /// </summary>
        public override void S_onPlayerJoinMatch(NetPlayer newPlayer)
        {
            string obj0 = "Defend both the Target Areas from bombs";
            setMatchObjectiveSmallMsg(0, obj0, string.Empty);

            string obj1 = "Plant the Bomb on one of the Target Areas and defend it until it explodes";
            setMatchObjectiveSmallMsg(1, obj1, string.Empty);
        }

        /// <summary>
        /// Worked example: a teammate kill at score 50 gives max(0, 50 - 100) = 0, and an enemy
        /// kill gives 150.
        /// </summary>
        public override void S_onPlayerDeath(NetPlayer shooter, NetPlayer victim)
        {
            // killing an enemy gives +X points, killing a friendly gives -X points          
            float score = 100;
            if (shooter.team == victim.team)
                score *= -1;

            shooter.score = Mathf.Max(0, shooter.score + score);
            _sendGameMsgToAll("_playerScore", shooter.profile.uid, shooter.score.ToString(), string.Empty);

            // Only x and z of the death position are sent; the client places the dropped bomb at y
            // = 0.
            if (victim == bombCarrier)
            {
                _log("bomb dropped");
                _sendSysChatMsg(string.Format("<color={0}>{1}</color> dropped the bomb",
                    "#cc3431", victim.profile.username), false, true);

                S_setBombCarrier(null);
                Vector3 pos = victim.actor.transform.position;
                _sendGameMsgToAll("bombDropped", pos.x.ToString(), pos.z.ToString(), string.Empty);
            }

            // Runs for every death, whether or not the victim carried the bomb.
            _respawnPlayer(victim, shooter);
        }

        /// <summary>
        /// Replays the current state to a late joiner. S_setBombCarrier broadcasts to everyone, and
        /// reading droppedBomb here creates the instance if none exists yet.
        /// </summary>
        public override void S_onPlayerConnected(NetPlayer newPlayer)
        {
            _sendGameMsgToPlayer(newPlayer, "MatchStart", string.Empty, string.Empty, string.Empty);
            S_setBombCarrier(bombCarrier);

            if (droppedBomb.gameObject.activeSelf)
            {
                Vector3 pos = droppedBomb.position;
                _sendGameMsgToPlayer(newPlayer, "bombDropped", pos.x.ToString(), pos.z.ToString(), string.Empty);
            }

            // The time limit is turned off on clients once a bomb is planted, so a late joiner is
            // told about that here.
            if (!config.hasTimeLimit)
                _sendGameMsgToPlayer(newPlayer, "noTimeLimit", string.Empty, string.Empty, string.Empty);
        }

        public override void S_onPlayerDisconnected(NetPlayer leaver)
        {
            if (leaver.profile != null)
                _log("Player disconnected: " + leaver.profile.username);
            else
                _log("Player disconnected: no profile");

            // Mirrors the drop handling in S_onPlayerDeath, using the leaver's last actor
            // position.
            if (leaver == bombCarrier)
            {
                _sendSysChatMsg(string.Format(
                    "<color={0}>{1}</color> dropped the bomb",
                    "#cc3431",
                    leaver.profile.username), false, true);
                S_setBombCarrier(null);

                Vector3 pos = leaver.actor.transform.position;
                _sendGameMsgToAll("bombDropped", pos.x.ToString(), pos.z.ToString(), string.Empty);
            }
        }

        /// <summary>
        /// Blue wins on timeout. StopAllCoroutines halts any pending explosion or defusal coroutine
        /// on this component so it cannot end the match a second time.
        /// </summary>
        public override void S_onMatchTimeout(out bool blueTeamWin, out bool isFinished)
        {
            _log("match timeout");
            blueTeamWin = true;
            isFinished = true;

            StopAllCoroutines();

            _addTeamScore(true);

            _sendSysChatMsg("The guards defended the map with success!", true, true);
        }

        /// <summary>
        /// Dispatches client requests by msgType; for the planting messages arg1 is the bomb area
        /// ID.
        /// </summary>
        public override void S_handleMsg(NetPlayer caller, string msgType, string arg1, string arg2, string arg3)
        {
            if (msgType == "plantBombStart")
            {
                // A new plant is ignored once a bomb is already active.
                if (_bombActive)
                    return;

                NetPlayer p = caller;

                _sendGameMsgToAll("beginBombActivation", arg1, p.profile.uid, string.Empty);

                _sendSysChatMsg(string.Format(
                    "<color={0}>{1}</color> is planting the bomb",
                    "#cc3431",
                    p.profile.username),
                    false, true
                );

            }
            else if (msgType == "plantBombCancel")
            {
                _sendGameMsgToAll("cancelBombActivation", arg1, caller.profile.uid, string.Empty);
            }
            else if (msgType == "plantBombComplete")
            {
                S_onBombPlanted(arg1, caller);
            }
            else if (msgType == "defuseBombStart")
            {
                // An existing defuser is only logged; the caller still replaces it. _bombArea.UID
                // depends on S_onBombPlanted having set _bombArea on this instance.
                if (bombDefuser != null)
                    Debug.LogError("There's already a defuser " + bombDefuser.profile.username);

                bombDefuser = caller;
                _sendGameMsgToAll("defuseBombStart", caller.profile.uid, _bombArea.UID, string.Empty);

                _sendSysChatMsg(string.Format(
                    "<color={0}>{1}</color> is defusing the bomb",
                    "#2663a4",
                    caller.profile.username),
                    true, false);
            }
            else if (msgType == "diffuseBombCancel")
            {
                // bombDefuser is cleared only while a bomb is active and only when the caller is
                // the current defuser, but the cancel broadcast is sent in every case.
                if (_bombActive)
                {
                    if (caller == bombDefuser)
                    {
                        _sendSysChatMsg(string.Format(
                            "<color={0}>{1}</color> stopped defusing the bomb",
                            "#2663a4",
                            bombDefuser.profile.username),
                         true, false);
                        bombDefuser = null;
                    }
                    else
                        Debug.LogWarning("It's not the defuser!");
                }

                _sendGameMsgToAll("cancelBombDefusal", (_bombArea != null) ? _bombArea.UID : string.Empty, caller.profile.uid, string.Empty);
            }
            else if (msgType == "diffuseBombComplete")
            {
                // Completion counts only while the bomb is active and only for the area it was
                // planted in.
                string bombAreaID = arg1;

                if (_bombActive)
                    if (bombAreaID == _bombAreaID)
                        StartCoroutine(S_bombDefused());
            }
            else if (msgType == "overDroppedBomb")
            {
                // arg1 is the UID of the player who reached the dropped bomb; they become the new
                // carrier.
                NetPlayer p = NetPlayer.findNetPlayerByUID(arg1);
                S_setBombCarrier(p);
                _sendSysChatMsg(string.Format("<color={0}>{1}</color> grabbed the bomb",
                                "#cc3431", p.profile.username), false, true);
            }
            else
            {
                Debug.LogError("[DE] Unhandled msg: " + msgType);
                Debug.Log("msg type: " + msgType);
                Debug.Log("arg1: " + arg1);
                Debug.Log("arg2: " + arg2);
                Debug.Log("arg3: " + arg3);
            }
        }

        // called on server
        void S_onBombPlanted(string bombAreaID, NetPlayer caller)
        {
            _bombAreaID = bombAreaID;
            _bombArea = _findBombArea(_bombAreaID);
            _bombActive = true;

            S_setBombCarrier(null);

            _sendSysChatMsg("The bomb has been planted", true, true);
            _sendGameMsgToAll("bombPlanted", bombAreaID, caller.profile.uid, string.Empty);

            StartCoroutine(S_bombExplosion());
        }
        // called on server
        void S_setBombCarrier(NetPlayer player)
        {
            if (player == null)
                _sendGameMsgToAll("setCarrier", string.Empty, string.Empty, string.Empty);
            else
                _sendGameMsgToAll("setCarrier", player.profile.uid, string.Empty, string.Empty);
        }

        /// <summary>
        /// Waits Config.explosionTime seconds, then gives up if a defusal cleared _bombActive in
        /// the meantime.
        /// </summary>
        IEnumerator S_bombExplosion()
        {
            yield return new WaitForSeconds(Config.explosionTime.val);

            if (!_bombActive)
                yield break;

            _log("BOMB EXPLOSION");

            Vector3 bombPos = _bombArea.bomb.transform.position;
            float explosionRadius = 5;

            foreach (var np in NetPlayer.players)
            {
                float dist = Vector3.Distance(np.actor.transform.position, bombPos);

                // Strict comparison: a player 4.9 units away is hit, one at exactly 5 is not.
                // Setting hp to 1 before a self-inflicted shot lets the shot finish them.
                if (dist < explosionRadius)
                {
                    np.hp = 1;
                    Server.shotPlayer(np, np, np.actor.transform.position);
                }
            }

            _sendGameMsgToAll("bombExplosion", _bombAreaID, string.Empty, string.Empty);
            _sendSysChatMsg("The bomb exploded. Terrorists won!", true, true);

            // Red team scores; the 3 second wait lets clients show the explosion before
            // endMatch(false).
            _addTeamScore(false);

            yield return new WaitForSeconds(3);

            endMatch(false);
        }

        /// <summary>
        /// _bombActive is cleared first so the explosion coroutine exits after its wait. The chat
        /// line reads bombDefuser, set by "defuseBombStart".
        /// </summary>
        IEnumerator S_bombDefused()
        {
            _bombActive = false;
            _sendSysChatMsg(string.Format(
                "The bomb has been defused by <color={0}>{1}</color>",
                "#2663a4",
                bombDefuser.profile.username),
                true, true);
            _sendGameMsgToAll("bombDiffused", _bombAreaID, string.Empty, string.Empty);

            _addTeamScore(true);

            yield return new WaitForSeconds(3);
            endMatch(true);
        }

        protected override void gm_GUI()
        {
            // Nothing is drawn while class selection is open; only team 1 gets the bomb arrow.
            if (game.state_inGame.classSelection.enabled)
                return;

            GUI.depth = -100;

            if (NetPlayer.myNetPlayer.team == 1)
                _drawDroppedBombArrow();
        }

        /// <summary>
        /// Applies server broadcasts to local state; unknown types are logged with all arguments.
        /// </summary>
        protected override void C_handleMsg(string msgType, string arg1, string arg2, string arg3)
        {
            if (msgType == "MatchStart")
            {

                // A new match turns the time limit back on after a plant turned it off.
                config.hasTimeLimit = true;
            }
            else if (msgType == "setCarrier")
            {
                // An empty arg1 clears every player's hasBomb flag. Otherwise all flags are
                // cleared, the named player is marked, and the dropped bomb is hidden because it
                // has been picked up.
                if (arg1 == string.Empty)
                {
                    if (bombCarrier != null)
                    {
                        bombCarrier.hasBomb = false;
                        bombCarrier = null;
                    }

                    foreach (var np in NetPlayer.players)
                        np.hasBomb = false;
                }
                else
                {
                    foreach (NetPlayer i in NetPlayer.players)
                        i.hasBomb = false;

                    bombCarrier = NetPlayer.findNetPlayerByUID(arg1);
                    bombCarrier.hasBomb = true;
                    droppedBomb.gameObject.SetActive(false);
                }

            }
            else if (msgType == "bombPlanted")
            {
                BombArea bombArea = _findBombArea(arg1);
                bombArea.setBombActive();
                _plantingBomb = false;

                NetPlayer p = NetPlayer.findNetPlayerByUID(arg2);
                p.actor.resetFaceTarget();

                // Turning off the time limit while a bomb is planted lets the countdown decide the
                // round instead of the timer.
                config.hasTimeLimit = false;

                string obj0 = "The bomb has been planted. Find and defuse it!";
                setMatchObjectiveMsg(0, obj0, 3);
                setMatchObjectiveSmallMsg(0, obj0, string.Empty);

                string obj1 = "The bomb has been planted. Defend it until explosion!";
                setMatchObjectiveMsg(1, obj1, 3);
                setMatchObjectiveSmallMsg(1, obj1, string.Empty);
            }
            else if (msgType == "bombExplosion")
            {
                BombArea bombArea = _findBombArea(arg1);
                bombArea.explode();

                // Clearing the area ID stops the arrow code from reading the exploded bomb.
                _bombAreaID = string.Empty;
                _bombArea = null;
            }
            else if (msgType == "beginBombActivation")
            {
                // Stores the area being planted and turns the planter to face it; arg2 is the
                // planter's UID.
                _bombAreaID = arg1;
                _bombArea = _findBombArea(_bombAreaID);
                _bombArea.beginBombActivation();

                _plantingBomb = true;

                Debug.LogWarning("Begin bomb activation");

                NetPlayer p = NetPlayer.findNetPlayerByUID(arg2);
                p.actor.setFaceTarget(_bombArea.transform.position);
            }
            else if (msgType == "bombDiffused")
            {
                BombArea bombArea = _findBombArea(arg1);
                bombArea.diffuse();

                _bombAreaID = string.Empty;
                _bombArea = null;
                bombDefuser = null;
            }
            else if (msgType == "cancelBombActivation")
            {
                // Acts only while _bombActive is false; the area and ID are cleared so the arrow
                // falls back to the carrier or dropped bomb.
                if (!_bombActive)
                {
                    BombArea bombArea = _findBombArea(arg1);
                    bombArea.cancelBombActivation();

                    _plantingBomb = false;

                    _bombAreaID = string.Empty;
                    _bombArea = null;

                    Debug.LogWarning("cancel bomb activation");

                    NetPlayer p = NetPlayer.findNetPlayerByUID(arg2);
                    p.actor.resetFaceTarget();
                }
            }
            else if (msgType == "cancelBombDefusal")
            {
                // arg1 may be empty when no area is known, so the area lookup is skipped; the
                // defuser is cleared regardless.
                if (arg1 != string.Empty)
                {
                    BombArea bombArea = _findBombArea(arg1);
                    bombArea.cancelBombDefusal();
                }

                bombDefuser = null;

                NetPlayer p = NetPlayer.findNetPlayerByUID(arg2);
                p.actor.resetFaceTarget();
            }
            else if (msgType == "bombDropped")
            {
                // The position arrives as x and z text; y is fixed at 0 and the object is made
                // visible.
                droppedBomb.position = new Vector3(float.Parse(arg1), 0, float.Parse(arg2));
                droppedBomb.gameObject.SetActive(true);
            }
            else if (msgType == "noTimeLimit")
            {
                config.hasTimeLimit = false;
            }
            else if (msgType == "defuseBombStart")
            {
                NetPlayer p = NetPlayer.findNetPlayerByUID(arg1);
                bombDefuser = p;

                BombArea area = _findBombArea(arg2);
                p.actor.setFaceTarget(area.transform.position);
            }
            else
            {
                Debug.LogError("Unhandled message: " + msgType);
                Debug.Log("msg type: " + msgType);
                Debug.Log("arg1: " + arg1);
                Debug.Log("arg2: " + arg2);
                Debug.Log("arg3: " + arg3);
            }
        }

        /// <summary>
        /// Target priority: a planted or in-progress area, then the carrier, then the dropped bomb
        /// instance even if it is hidden; with none of these nothing is drawn.
        /// </summary>
        void _drawDroppedBombArrow()
        {
            if (game.currentState != game.state_inGame)
                return;

            if (game.state_inGame.classSelection.enabled)
                return;

            Vector3 pos;

            if (_bombAreaID != string.Empty)
                pos = _bombArea.bomb.transform.position;
            else if (bombCarrier != null)
                pos = bombCarrier.actor.transform.position;
            else if (_droppedBomb != null)
                pos = _droppedBomb.position;
            else
                return;

            pos.y = 0;

            Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
            Rect rect = new Rect(0, 0, 0, 0);
            rect.x = screenPos.x;
            // Screen space has y up while GUI space has y down, so y is flipped: screen y 100 on a
            // 1080 px screen becomes GUI y 980.
            rect.y = Screen.height - screenPos.y;

            // The arrow is drawn only when the target falls outside the screen.
            if (rect.x < 0 || rect.x > Screen.width || rect.y < 0 || rect.y > Screen.height)
            {
                rect.x -= texArrow.width / 2;
                rect.y -= texArrow.width / 2;
                rect.width = texArrow.width;
                rect.height = texArrow.height;

                // Angle in degrees from screen centre to the arrow centre in GUI coordinates: a
                // target directly right gives 0 and directly below gives 90.
                float angle = Mathf.Atan2(rect.center.y - Screen.height / 2, rect.center.x - Screen.width / 2) * 180 / Mathf.PI;

                // Keeps the arrow on screen with a 5 px margin, or 25 px at the top.
                rect.x = Mathf.Clamp(rect.x, 5, Screen.width - 5 - rect.width);
                rect.y = Mathf.Clamp(rect.y, 25, Screen.height - 5 - rect.height);

                // RotateAroundPivot changes GUI.matrix, so the saved matrix is restored after
                // drawing so that later GUI calls are not rotated.
                Matrix4x4 tmp = GUI.matrix;

                GUIUtility.RotateAroundPivot(angle, rect.center);
                GUI.DrawTexture(rect, texArrow, ScaleMode.StretchToFill, true);
                GUI.matrix = tmp;
            }
        }
    }
}
