/*
 * Moves a player's character with rigidbody forces, turns it toward a target heading, plays
 * footstep and bush sounds through the sibling ActorSFX, and feeds movement and weapon state to
 * the child Animator. Each physics step, FixedUpdate checks the game state, sounds a footstep
 * after enough travel and swaps in a stop-and-face heading when one is set. It then pushes along
 * movDir with drag chosen by how well velocity matches it, caps speed by the facing-relative
 * angle, and calls _handleAnimations, which recomputes that angle. Update separately damps the
 * transform's yaw toward rotYTarget every frame. enterBush and exitBush keep the bushes list and
 * the strongest slowdown among them.
 */
using RENNOTIA.Util;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOTIA.OGAT
{
    /// <summary>
    /// Needs a NetPlayer on the parent object and a Rigidbody and ActorSFX on this object; other
    /// code steers the actor by writing the public fields, which are read every physics step.
    /// </summary>
    public class Actor : MonoBehaviour
    {
        /// <summary>
        /// Direction of the push applied each physics step; its length scales the force, and a
        /// length under 0.01 sets the animator's Static flag.
        /// </summary>
        public Vector3 movDir = Vector3.zero;
        /// <summary>
        /// Base push force; FixedUpdate scales it by 0.1–0.45 inside bushes, by 0.075 when slowdown
        /// is set, and by 1 otherwise.
        /// </summary>
        public SafeFloat movForce = new SafeFloat(100);
        /// <summary>
        /// Yaw in degrees that Update damps the body toward; the stop-and-face logic writes values
        /// wrapped into 0–360.
        /// </summary>
        public SafeFloat rotYTarget = new SafeFloat(0);
        /// <summary>
        /// Smooth time for SmoothDampAngle, so smaller values turn the body faster.
        /// </summary>
        public SafeFloat rotYSpeed = new SafeFloat(0.075f);
        public bool slowdown = false;
        public bool bushSlowdown = false;
        /// <summary>
        /// Highest slowdown value among the bushes currently entered, recomputed by enterBush and
        /// exitBush; 0 with no bushes.
        /// </summary>
        public float bushSlowdownFactor = 0;
        public int inLight = 0;

        /// <summary>
        /// Where the last footstep sounded; reset on enable so the distance check measures from the
        /// current spot rather than an old position.
        /// </summary>
        private Vector3 lastFootstepPos = Vector3.zero;

        public Animator myAnimator;

        private float frontBack;
        private float rightLeft;
        /// <summary>
        /// SmoothDampAngle velocity state, carried between Update calls.
        /// </summary>
        private float dirVel;
        /// <summary>
        /// One-shot request: _handleAnimations passes it to Taunt01 and then clears it.
        /// </summary>
        public bool taunt;

        public bool isRemote;
        public NetPlayer netPlayer;

        public List<BushCollider> bushes = new List<BushCollider>();
        /// <summary>
        /// Direction of travel relative to body facing, in degrees, kept in 0–360: 0 means moving
        /// forward, 180 backward, 90 and 270 sideways.
        /// </summary>
        public float animAngle;

        /// <summary>
        /// Remaining animation steps during which KnifeAtk1 stays true.
        /// </summary>
        private int showKnifeAtk;

        /// <summary>
        /// (-1000, -1000, -1000) means no target; FixedUpdate treats any x above -999 as a set
        /// target.
        /// </summary>
        public Vector3 stopAndFaceTarget = new Vector3(-1000, -1000, -1000);

        /// <summary>
        /// Hashes compared against AnimatorStateInfo.nameHash on layer 1 (idle knife) and layer 0
        /// (taunt).
        /// </summary>
        private static int idleKnifeState = Animator.StringToHash("Attacks.Idle knife");
        private static int tauntState = Animator.StringToHash("Base Layer.Taunt");

        private void Start()
        {
            netPlayer = transform.parent.GetComponent<NetPlayer>();
            myAnimator = GetComponentInChildren<Animator>();
            // Physics may only move the body in the horizontal plane; yaw comes from Update
            // writing transform.eulerAngles instead.
            rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
        }

        private void OnEnable()
        {
            lastFootstepPos = transform.position;
        }

        private void FixedUpdate()
        {
            if (Game.instance.currentState != Game.instance.state_inGame) return;

            // remote players might still have null class
            if (Network.isServer)
            {
                if (netPlayer == null)
                {
                    return;
                }

                if (netPlayer.playerClass == null)
                {
                    return;
                }
            }

            // Movement is blocked while the base layer plays the taunt state or a face target is
            // set; blocked movement applies no force and heavy drag.
            bool allowMovement = true;
            if (myAnimator != null)
            {
                AnimatorStateInfo stateInfo = myAnimator.GetCurrentAnimatorStateInfo(0);

                if (stateInfo.nameHash == tauntState)
                {
                    allowMovement = false;
                }
            }

            // Travel distance between footsteps, shorter inside bushes so steps sound more often.
            float curStep = 1.6f;
            if (bushes.Count > 0)
            {
                curStep = 1.0f;
            }

            // No footsteps while driving.
            if (netPlayer.car == null)
            {
                if ((transform.position - lastFootstepPos).magnitude > curStep)
                {
                    lastFootstepPos = transform.position;

                    ActorSFX actorSfx = GetComponent<ActorSFX>();
                    // The first bush in the list supplies the footstep clips; null selects the
                    // plain ground sound.
                    if (bushes.Count > 0)
                    {
                        actorSfx.playFootstep(bushes[0]);
                    }
                    else
                    {
                        actorSfx.playFootstep(null);
                    }
                }
            }

            if (stopAndFaceTarget.x > -999)
            {
                allowMovement = false;

                // Heading toward the target, wrapped once into 0–360 before becoming the new yaw
                // target, so the actor stops and turns in place.
                float tmpBodyAngle = Utils.computeActorHeading((stopAndFaceTarget - transform.position).normalized);
                if (tmpBodyAngle > 360)
                {
                    tmpBodyAngle = tmpBodyAngle - 360;
                }
                if (tmpBodyAngle < 0)
                {
                    tmpBodyAngle = tmpBodyAngle + 360;
                }
                rotYTarget.val = tmpBodyAngle;
            }

            if (allowMovement)
            {
                // Drag is 10 when velocity roughly follows movDir and 20 otherwise. Moving
                // sideways to the input gives dot 0 and drag 20, and a resting body has a zero
                // normalized velocity, so it also starts at drag 20.
                float dot = Vector3.Dot(rigidbody.velocity.normalized, movDir);
                rigidbody.drag = dot < 0.3 ? 20 : 10;

                // Bush slowdown wins over the plain slowdown flag; Lerp(0.45, 0.1, f) gives 0.275
                // of the force at f = 0.5 and 0.1 at f = 1.
                if (bushSlowdown && bushSlowdownFactor > 0)
                {
                    rigidbody.AddForce(movDir * movForce.val * Mathf.Lerp(0.45f, 0.1f, bushSlowdownFactor));
                }
                else if (slowdown)
                {
                    rigidbody.AddForce(movDir * movForce.val * 0.075f);
                }
                else
                {
                    rigidbody.AddForce(movDir * movForce.val);
                }
            }
            else
            {
                rigidbody.drag = 20;
            }

            // Folds the angle read through netPlayer.actor to 0–180 so left and right count alike,
            // then blends maxSpeed into backwardSpeed: 270 becomes 90, which gives the midpoint of
            // the two.
            float decAngle = netPlayer.actor.animAngle;
            if (decAngle > 180)
            {
                decAngle = 360 - decAngle;
            }
            float curMaxSpeed = Mathf.Lerp(netPlayer.playerClass.maxSpeed.val, netPlayer.playerClass.backwardSpeed.val, decAngle / 180);

            // Example: maxSpeed 6, backwardSpeed 3 and a folded angle of 90 give 4.5; a modifier
            // of 1 keeps 4.5, and a weapon speedWeight of 0.5 leaves a cap of 4.
            curMaxSpeed *= netPlayer.speedModifier.val;
            if (netPlayer.weapon != null)
            {
                curMaxSpeed -= netPlayer.weapon.settings.speedWeight;
            }

            // force the max speed
            if (rigidbody.velocity.magnitude > curMaxSpeed)
            {
                // Rescales rather than zeroes, so direction is kept and only the magnitude is cut
                // to the cap.
                rigidbody.velocity = rigidbody.velocity.normalized * curMaxSpeed;
            }

            _handleAnimations();
        }

        /// <summary>
        /// Stops movement and makes FixedUpdate turn the actor toward targetPos until
        /// resetFaceTarget restores the sentinel.
        /// </summary>
        public void setFaceTarget(Vector3 targetPos)
        {
            stopAndFaceTarget = targetPos;
        }

        public void resetFaceTarget()
        {
            stopAndFaceTarget = new Vector3(-1000, -1000, -1000);
        }

        private void _handleAnimations()
        {
            // Dedicated servers skip all animation work, so animAngle and the blend values are not
            // updated there.
            if (Config.dedicated_server_active) return;
            if (Game.instance.currentState != Game.instance.state_inGame) return;

            // get animator
            if (myAnimator == null)
            {
                // Retried every step until a child Animator exists.
                myAnimator = GetComponentInChildren<Animator>();
            }

            if (myAnimator == null) return;

            // get desired body angle from velocity
            float keyAngle = Utils.computeActorHeading(rigidbody.velocity.normalized);
            // Heading of travel minus body yaw; each pair of checks below adds or subtracts 360 up
            // to twice to bring the difference into 0–360.
            animAngle = keyAngle - rigidbody.rotation.eulerAngles.y;

            if (animAngle < 0)
            {
                animAngle += 360;
            }

            if (animAngle < 0)
            {
                animAngle += 360;
            }

            if (animAngle > 360)
            {
                animAngle -= 360;
            }

            if (animAngle > 360)
            {
                animAngle -= 360;
            }

            // While moving, FrontBack and RightLeft ease toward the cos and sin of animAngle at 7
            // × fixedDeltaTime per step (0.14 with a 0.02 s step). At 90 degrees the targets are 0
            // and 1, a pure sideways blend. When still, both lose 25% per step.
            if (rigidbody.velocity.magnitude > 0.01f)
            {
                float xVel = Mathf.Cos(animAngle * Mathf.Deg2Rad);
                frontBack = Mathf.Lerp(frontBack, xVel, 7 * Time.fixedDeltaTime);

                float zVel = Mathf.Sin(animAngle * Mathf.Deg2Rad);
                rightLeft = Mathf.Lerp(rightLeft, zVel, 7 * Time.fixedDeltaTime);
            }
            else
            {
                frontBack = Mathf.Lerp(frontBack, 0, 0.25f);
                rightLeft = Mathf.Lerp(rightLeft, 0, 0.25f);
            }

            // Respawn is cleared on every step, so a true value set elsewhere lasts only until
            // this runs.
            myAnimator.SetBool("Respawn", false);

            myAnimator.SetFloat("FrontBack", frontBack);
            myAnimator.SetFloat("RightLeft", rightLeft);

            // Static follows the input direction, not the actual velocity.
            myAnimator.SetBool("Static", movDir.magnitude < 0.01f);

            // No weapon counts as knife, and being in a car overrides any weapon with DRIVING.
            PlayerWeapon.WeaponType wpnType = PlayerWeapon.WeaponType.KNIFE;
            if (netPlayer.weapon != null)
            {
                wpnType = netPlayer.weapon.settings.weaponType;
            }

            if (netPlayer.car != null)
            {
                wpnType = PlayerWeapon.WeaponType.DRIVING;
            }

            // Build tools share the knife pose.
            myAnimator.SetBool("UsingKnife", wpnType == PlayerWeapon.WeaponType.KNIFE || wpnType == PlayerWeapon.WeaponType.BUILDTOOLS);
            myAnimator.SetBool("UsingRifle", wpnType == PlayerWeapon.WeaponType.RIFLE);
            myAnimator.SetBool("UsingGun", wpnType == PlayerWeapon.WeaponType.GUN);
            myAnimator.SetBool("UsingZombie", wpnType == PlayerWeapon.WeaponType.ZOMBIE);
            myAnimator.SetBool("UsingShield", wpnType == PlayerWeapon.WeaponType.SHIELD);
            myAnimator.SetBool("UsingThrowable", wpnType == PlayerWeapon.WeaponType.THROWABLE);
            myAnimator.SetBool("UsingPlaceable", wpnType == PlayerWeapon.WeaponType.PLACEABLE);
            myAnimator.SetBool("UsingCar", wpnType == PlayerWeapon.WeaponType.DRIVING);
            // showKnifeAtk drops by one per step, so the 5 set by doKnifeAttack keeps the bool
            // true for five steps.
            myAnimator.SetBool("KnifeAtk1", showKnifeAtk > 0);
            showKnifeAtk = Mathf.Max(0, showKnifeAtk - 1);

            myAnimator.SetBool("Taunt01", taunt);
            taunt = false;

            // Layer 1 holds the attack animations. Its weight is 0 when hp is 1 or less, with no
            // weapon, or with a non-melee type; for knife, zombie and throwable it is 1 only while
            // that layer is not in its idle knife state.
            if (netPlayer.hp <= 1)
            {
                myAnimator.SetLayerWeight(1, 0);
            }
            else
            {
                if (netPlayer.weapon != null)
                {
                    if (wpnType == PlayerWeapon.WeaponType.KNIFE || wpnType == PlayerWeapon.WeaponType.ZOMBIE || wpnType == PlayerWeapon.WeaponType.THROWABLE)
                    {
                        AnimatorStateInfo stateInfo = myAnimator.GetCurrentAnimatorStateInfo(1);
                        if (stateInfo.nameHash == idleKnifeState)
                        {
                            myAnimator.SetLayerWeight(1, 0);
                        }
                        else
                        {
                            myAnimator.SetLayerWeight(1, 1);
                        }
                    }
                    else
                    {
                        myAnimator.SetLayerWeight(1, 0);
                    }
                }
                else
                {
                    myAnimator.SetLayerWeight(1, 0);
                }
            }
        }

        public void doKnifeAttack()
        {
            showKnifeAtk = 5;
        }

        private void Update()
        {
            // Runs every frame with no game-state check; yaw damping is skipped while in a car.
            float keyAngle = transform.eulerAngles.y;

            if (netPlayer.car == null)
            {
                keyAngle = Mathf.SmoothDampAngle(keyAngle, rotYTarget.val, ref dirVel, rotYSpeed.val);

                // Resets both the angle and its damping velocity so a NaN does not persist in
                // dirVel.
                if (float.IsNaN(keyAngle))
                {
                    keyAngle = 0;
                    dirVel = 0;
                }
                transform.eulerAngles = new Vector3(0, keyAngle, 0);
            }
        }

        /// <summary>
        /// The enter sound plays only for the first bush. The list accepts the same bush twice, and
        /// the factor becomes the largest slowdown among all entries.
        /// </summary>
        public void enterBush(BushCollider bush)
        {
            // check if the bushes list is empty
            if (bushes.Count == 0)
            {
                ActorSFX actorSfx = GetComponent<ActorSFX>();
                actorSfx.playBushEnter(bush);
            }

            bushes.Add(bush);

            // compute slowdown factor
            bushSlowdownFactor = 0;
            foreach (BushCollider cbush in bushes)
            {
                bushSlowdownFactor = Mathf.Max(bushSlowdownFactor, cbush.slowdown);
            }

            Debug.Log("Bush Slowdown: " + bushSlowdownFactor);
        }

        public void exitBush(BushCollider bush)
        {
            // check if we are about to remove the last bush from the list
            if (bushes.Count == 1)
            {
                ActorSFX actorSfx = GetComponent<ActorSFX>();
                actorSfx.playBushExit(bush);
            }

            bushes.Remove(bush);

            // compute slowdown factor
            bushSlowdownFactor = 0;
            foreach (BushCollider cbush in bushes)
            {
                bushSlowdownFactor = Mathf.Max(bushSlowdownFactor, cbush.slowdown);
            }
        }

        /// <summary>
        /// Empties the list and zeroes the factor without playing any bush sound.
        /// </summary>
        public void resetBushes()
        {
            bushes.Clear();
            bushSlowdownFactor = 0;
        }

    }
}
