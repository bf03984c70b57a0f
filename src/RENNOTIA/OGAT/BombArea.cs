/*
 * Handles the local player's bomb planting and defusing at one site. It is a trigger volume that
 * only reacts to the local player. While that player stands inside, Update turns holding the
 * action key into a countdown and sends start, complete and cancel messages, tagged with UID, to
 * the server. reset is the one place that cancels an action in progress and refills both
 * countdowns. The plant countdown only runs after beginBombActivation has set canPlantBomb, and
 * the public methods at the end change the bomb and the planted and diffused flags from outside.
 * OnGUI draws the prompt and progress bar from the same countdowns.
 */
using System;
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
    public class BombArea : MonoBehaviour
    {
        /// <summary>
        /// Site identifier sent as the argument of every server message from this area.
        /// </summary>
        public string UID = "A";

        /// <summary>
        /// Seconds of holding left before the plant completes. reset refills it to
        /// Config.maxPlantTime, and it is clamped at zero while counting down.
        /// </summary>
        public float plantCountdown;
        /// <summary>
        /// Defuse counterpart of plantCountdown, refilled to Config.maxDiffuseTime.
        /// </summary>
        public float diffuseCountdown;

        public int _actorLayer;

        /// <summary>
        /// Set only by the local player's own NetPlayer. Update and OnGUI do nothing while it is
        /// false.
        /// </summary>
        public bool localPlayerInTrigger = false;

        public bool plantingBomb = false;
        public bool diffusingBomb = false;
        public bool planted = false;
        public bool diffused = false;

        public Bomb bomb;

        [SerializeField]
        private bool canPlantBomb = false;

        string startPlantingMsg = string.Empty;
        string diffuseMsg = string.Empty;

        void OnEnable()
        {
            reset();
            // Both prompts embed the key bound to ACTION, read on each enable.
            string key = PlayerInput.instance.GetKeyString(InputKey.ACTION);
            startPlantingMsg = string.Format("Press <color={0}>[{1}]</color> to start planting the bomb", "#d57801", key);
            diffuseMsg = string.Format("Press <color={0}>{1}</color> to diffuse the bomb", "#d57801", key);
        }
        void OnDisable()
        {
            this.StopAllCoroutines();
        }

        void Start()
        {
            _actorLayer = LayerMask.NameToLayer("actors");
            reset();

            // The bomb model stays hidden until beginBombActivation shows it.
            bomb.renderer.enabled = false;
        }

        void OnTriggerEnter(Collider other)
        {
            // Only colliders on the actors layer count, and the NetPlayer is looked up on the
            // collider's parent.
            if (other.gameObject.layer == _actorLayer)
            {
                NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
                if (player != null && player == NetPlayer.myNetPlayer)
                {
                    localPlayerInTrigger = true;
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == _actorLayer)
            {
                NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
                if (player != null && player == NetPlayer.myNetPlayer)
                {
                    localPlayerInTrigger = false;
                    // Leaving the area cancels any plant or defuse in progress.
                    reset();
                }
            }
        }

        void Update()
        {
            if (!localPlayerInTrigger) return;

            PlayerInput input = PlayerInput.instance;
            // Releasing the key refills both countdowns before the checks below, so progress only
            // builds up over an unbroken hold.
            if(input.GetKeyUp(InputKey.ACTION))
            {
                reset();
            }

            if(NetPlayer.myNetPlayer.team == (int)Team.TEAM_DE.DEFENDERS && !diffused && bomb.activated)
            {
                // Completion is detected on a frame after the countdown has been clamped to zero.
                // It also needs diffusingBomb, which is set only when the game mode reported no
                // current defuser.
                if(!diffused && this.diffusingBomb && this.diffuseCountdown < float.Epsilon)
                {
                    Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "diffuseBombComplete", UID);
                    diffused = true;
                    reset();
                    return;
                }

                if (input.GetKey(InputKey.ACTION))
                {
                    Mode_DE gm = Game.instance.gameMode as Mode_DE;
                    // defuseBombStart is sent once per hold, and only while the game mode has no
                    // bombDefuser.
                    if(gm.bombDefuser == null && !this.diffusingBomb)
                    {
                        this.diffusingBomb = true;
                        Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "defuseBombStart", UID);
                    }

                    // Clamping at zero lets the less-than-epsilon check above fire on a later
                    // frame.
                    diffuseCountdown = Mathf.Max(0, diffuseCountdown - Time.deltaTime);
                }
            }

            // This branch depends on carrying the bomb, not on team, and stops once planted is
            // set.
            if(NetPlayer.myNetPlayer.hasBomb && !planted)
            {
                if(this.plantingBomb && this.plantCountdown < float.Epsilon)
                {
                    Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "plantBombComplete", UID);
                    // planted is set before reset, so reset does not send plantBombCancel after
                    // the completion message.
                    planted = true;
                    reset();
                    return;
                }

                if (input.GetKey(InputKey.ACTION))
                {
                    if(!this.plantingBomb)
                    {
                        this.plantingBomb = true;
                        Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "plantBombStart", UID);
                    }

                    if(canPlantBomb)
                        plantCountdown = Mathf.Max(0, plantCountdown - Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Sends plantBombCancel only for an unfinished plant while the bomb is not activated, and
        /// diffuseBombCancel whenever diffusingBomb is still set. It then clears both flags and
        /// refills both countdowns. Callers that want no cancel message clear the flag before
        /// calling.
        /// </summary>
        void reset()
        {
            if(!planted && plantingBomb && !bomb.activated)
            {
                Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "plantBombCancel", UID);
            }

            if(diffusingBomb)
            {
                Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "diffuseBombCancel", UID);
            }

            plantingBomb = false;
            diffusingBomb = false;
            plantCountdown = Config.maxPlantTime.val;
            diffuseCountdown = Config.maxDiffuseTime.val;
        }

        void OnGUI()
        {
            if (localPlayerInTrigger)
            {
                if (Game.instance.currentState != Game.instance.state_inGame)
                {
                    return;
                }

                GUI.skin = Game.instance.guiSkin;

                if (NetPlayer.myNetPlayer.team == (int)Team.TEAM_DE.SPECIAL_FORCES
                    && !planted)
                {
                    if (NetPlayer.myNetPlayer.hasBomb)
                    {
                        // The prompt shows only until the first 0.1 s of the plant countdown has
                        // elapsed.
                        if (plantCountdown > Config.maxPlantTime.val - 0.1f)
                        {
                            _drawMsg(startPlantingMsg);
                        }

                        if (this.plantingBomb)
                        {
                            Rect rect = new Rect(0, 0, 200, 10);
                            rect.x = (Screen.width - rect.width) / 2;
                            rect.y = (Screen.height - rect.height) / 2;
                            rect.y -= 100;
                            GUI.Label(rect, "label", "Timed Action BG");


                            // Bar width is the elapsed fraction of 200 pixels. For example, with
                            // maxPlantTime 5 and 2 s left, 1 - 2/5 = 0.6, giving 120 pixels. The
                            // foreground is skipped until it is wider than 2 pixels, that is past
                            // 1%.
                            float percentage = (1 - (plantCountdown / Config.maxPlantTime.val));
                            rect.width = rect.width * percentage;
                            if (rect.width > 2)
                            {
                                GUI.Label(rect, "label", "Timed Action FG");
                            }
                        }
                    }
                }
                else if(NetPlayer.myNetPlayer.team == (int)Team.TEAM_DE.DEFENDERS
                    && bomb.activated)
                {
                    Mode_DE gm = Game.instance.gameMode as Mode_DE;
                    if(gm.bombDefuser == null)
                    {
                        // The prompt shows only while less than 0.01 s of the defuse countdown has
                        // elapsed.
                        if (diffuseCountdown > Config.maxDiffuseTime.val - 0.01f)
                        {
                            _drawMsg(diffuseMsg);
                        }
                    }
                    else
                    {
                        _drawMsg(string.Format("Another player is already defusing the bomb. Defend him!", "#d57801"));
                    }

                    if(this.diffusingBomb)
                    {
                        Rect rect = new Rect(0, 0, 200, 10);
                        rect.x = (Screen.width - rect.width) / 2;
                        rect.y = (Screen.height - rect.height) / 2;
                        rect.y -= 100;
                        GUI.Label(rect, "label", "Timed Action BG");


                        // Same fraction as the plant bar, computed against Config.maxDiffuseTime.
                        float percentage = (1 - (diffuseCountdown / Config.maxDiffuseTime.val));
                        rect.width = rect.width * percentage;
                        if (rect.width > 2)
                        {
                            GUI.Label(rect, "label", "Timed Action FG");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the message in a full-width band 50 pixels from the top. A black copy with color
        /// tags stripped goes 2 pixels down and right as a shadow, then the colored text is drawn
        /// in white over it.
        /// </summary>
        void _drawMsg(string msg)
        {
            Rect rect = new Rect(0, 0, Screen.width, 50);
            rect.x = (Screen.width - rect.width) / 2;
            rect.y = 50;

            GUI.color = Color.black;
            rect.x += 2; rect.y += 2;
            GUI.Label(rect, Utils.getUncoloredString(msg), "InGame msg");
            GUI.color = Color.white;
            rect.x -= 2; rect.y -= 2;
            GUI.Label(rect, msg, "InGame msg");
        }

        /// <summary>
        /// Shows the bomb and lets the plant countdown run.
        /// </summary>
        public void beginBombActivation()
        {
            bomb.renderer.enabled = true;
            canPlantBomb = true;
        }

        /// <summary>
        /// plantingBomb is cleared before reset, so no plantBombCancel is sent from here.
        /// </summary>
        public void cancelBombActivation()
        {
            bomb.renderer.enabled = false;
            canPlantBomb = false;
            plantingBomb = false;
            reset();
        }

        /// <summary>
        /// diffusingBomb is cleared before reset, so no diffuseBombCancel is sent from here.
        /// </summary>
        public void cancelBombDefusal()
        {
            diffusingBomb = false;
            reset();
        }

        /// <summary>
        /// Marking the site planted stops the planting branches of Update and OnGUI.
        /// </summary>
        public void setBombActive()
        {
            bomb.activateBomb();
            this.planted = true;
        }

        public void explode()
        {
            bomb.explodeBomb();
        }

        /// <summary>
        /// Marking diffused stops the defuse branch in Update.
        /// </summary>
        public void diffuse()
        {
            this.diffused = true;
            bomb.diffuse();
        }

    }
}
