/*
 * Moves a networked bot with physics and replicates its heading, movement direction and position
 * through its network view. FixedUpdate pushes the rigidbody along movDir and caps its speed, and
 * Update eases the yaw toward rotYTarget. OnSerializeNetworkView is where the owner writes those
 * fields and other peers read them back into the same fields. On enable the bot reparents itself
 * under the game object, and its owner network-destroys it when a level loads.
 */
using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
    public class Bot : MonoBehaviour
    {
        public Vector3 movDir = Vector3.zero;
        public SafeFloat movForce = new SafeFloat(100);
        public SafeFloat maxSpeed = new SafeFloat(5);
        public SafeFloat rotYSpeed = new SafeFloat(0.075f);
        public float rotYTarget = 0;
        private float dirVel = 0;
        public float hp = 100;

        /// <summary>
        /// Counter that selects which serialization calls send data. OnEnable seeds it randomly, so
        /// different bots start at different phases.
        /// </summary>
        public int numSync = 0;

        void OnEnable()
        {
            Debug.LogWarning("BOT ENABLE");

            this.transform.parent = Game.instance.transform;
            numSync = UnityEngine.Random.Range(0, 100);
        }

        void OnLevelWasLoaded(int nLevel)
        {
            if (this.networkView.isMine)
            {
                Debug.LogError("Distruggo BOT");
                // Buffered RPCs for this view are removed before the object is destroyed across
                // the network.
                Network.RemoveRPCs(this.networkView.viewID);
                Network.Destroy(gameObject);
            }
        }

        void FixedUpdate()
        {
            // Drag is 20 when the velocity points less than 0.3 along movDir, including when
            // movDir is zero, and 10 otherwise.
            float movDot = Vector3.Dot(rigidbody.velocity.normalized, movDir);
            rigidbody.drag = movDot < 0.3 ? 20 : 10;

            rigidbody.AddForce(movDir * movForce.val);
            float speed = rigidbody.velocity.magnitude;
            // Speed above maxSpeed is clamped by rescaling the velocity vector.
            if (speed > maxSpeed.val)
            {
                rigidbody.velocity = rigidbody.velocity.normalized * maxSpeed.val;
                speed = maxSpeed.val;
            }
        }

        void Update()
        {
            float newY = this.transform.eulerAngles.y;
            // SmoothDampAngle handles the wrap at 0/360, and dirVel carries its rate between
            // frames.
            newY = Mathf.SmoothDampAngle(newY, rotYTarget, ref dirVel, rotYSpeed.val);
            this.transform.eulerAngles = new Vector3(0, newY, 0);
        }

        void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
            // The counter cycles through 0 to 7 on every call, whether reading or writing.
            numSync = (numSync + 1) % 8;
            Vector3 pPos = Vector3.zero;

            if (stream.isWriting)
            {
                // Even counts send the short packet, and a count of 0 adds position. So the owner
                // sends on 4 of every 8 calls (0, 2, 4, 6), with position on 1 of them. Odd counts
                // send nothing.
                bool some = (numSync % 2 == 0);
                bool all = (numSync % 8 == 0);

                if (!some && !all)
                {
                    return;
                }

                // A flag of 1 tells readers that the two position shorts follow.
                char flags = all ? (char)1 : (char)0;
                stream.Serialize(ref flags);

                if (some || all)
                {
                    // Each value is quantized to one byte over its range: yaw over 0 to 360, and
                    // the movement components over -1 to 1.
                    char byteRotY = (char)Utils.float2byte(rotYTarget, 0, 360);
                    stream.Serialize(ref byteRotY); // 1

                    char byteMovDir = (char)Utils.float2byte(movDir.x, -1, 1);
                    stream.Serialize(ref byteMovDir); // 2

                    byteMovDir = (char)Utils.float2byte(movDir.z, -1, 1);
                    stream.Serialize(ref byteMovDir); // 3

                }

                if (all)
                {
                    pPos = rigidbody.position;

                    // Only x and z are sent, each as a short encoded against Config.mapSize.
                    short shortPointX = Utils.encodePlayerPos(pPos.x, Config.mapSize);
                    stream.Serialize(ref shortPointX); // 4,5
                    short shortPointZ = Utils.encodePlayerPos(pPos.z, Config.mapSize);
                    stream.Serialize(ref shortPointZ); // 6,7
                }
            }
            else
            {
                // 0
                char flags = (char)0;
                // Reading mirrors the write order: flags, yaw byte, x and z direction bytes, then
                // the position shorts when the flag is 1.
                stream.Serialize(ref flags);

                bool used = (flags == 1) ? true : false;

                char byteRotY = (char)0;
                stream.Serialize(ref byteRotY);
                rotYTarget = Utils.byte2float((byte)byteRotY, 0, 360);

                char byteMovDir = (char)0;
                stream.Serialize(ref byteMovDir);
                movDir.x = Utils.byte2float((byte)byteMovDir, -1, 1);
                // Decoded components under 0.01 in magnitude are snapped to zero, so FixedUpdate
                // applies no leftover force to a stopped bot.
                if (Mathf.Abs(movDir.x) < 0.01f)
                {
                    movDir.x = 0;
                }

                stream.Serialize(ref byteMovDir);
                movDir.z = Utils.byte2float((byte)byteMovDir, -1, 1);
                if (Mathf.Abs(movDir.z) < 0.01f)
                {
                    movDir.z = 0;
                }

                movDir.y = 0;

                if (used)
                {
                    // Height is kept from the local rigidbody because y is not sent.
                    pPos.y = rigidbody.position.y;

                    short shortPointX = 0;
                    stream.Serialize(ref shortPointX);
                    pPos.x = Utils.decodePlayerPos(shortPointX, Config.mapSize);

                    short shortPointZ = 0;
                    stream.Serialize(ref shortPointZ);
                    pPos.z = Utils.decodePlayerPos(shortPointZ, Config.mapSize);

                    float d = Vector3.Distance(rigidbody.position, pPos);
                    // An error over 0.5 units snaps straight to the received position. A smaller
                    // error is closed by a quarter per update, so 0.4 off becomes 0.3.
                    if (d > 0.5f)
                    {
                        Debug.Log("warp bot");
                        rigidbody.position = pPos;
                    }

                    rigidbody.position = Vector3.Lerp(rigidbody.position, pPos, 0.25f);
                }
            }
        }
    }
}
