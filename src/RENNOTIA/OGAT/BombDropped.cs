/*
 * Marks a dropped bomb on the ground. It is outlined and tracked with an on-screen icon for
 * special forces and spectators, and plain for everyone else. On the server, a special forces
 * player touching its trigger is reported to the game mode as being over the dropped bomb, with
 * that player's uid.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class BombDropped : MonoBehaviour
    {
        public Material mat_normal;
        public Material mat_outline;

        public Texture2D tex_bombIcon;

        int _actorLayer;

        void OnEnable()
        {
            Debug.Log("Bomb dropped - enable");
            _actorLayer = LayerMask.NameToLayer("actors");

            // Only the first material slot is swapped. The array is read out, changed and assigned
            // back because renderer.materials returns a copy.
            if (NetPlayer.myNetPlayer.team == (int)Team.TEAM_DE.SPECIAL_FORCES || NetPlayer.myNetPlayer.spectator)
            {
                Material[] mats = this.renderer.materials;
                mats[0] = mat_outline;
                this.renderer.materials = mats;
            }
            else
            { 
                Material[] mats = this.renderer.materials;
                mats[0] = mat_normal;
                this.renderer.materials = mats;
            }
        }

        void OnDisable()
        {
            Debug.Log("Bomb dropped - disable");
        }

        void OnTriggerEnter(Collider other)
        {
            // Pickup is decided on the server, so clients ignore the trigger.
            if (!Network.isServer)
            {
                return;
            }

            if (other.gameObject.layer == _actorLayer)
            {
                NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
                if (player != null)
                {
                    if (player.team == (int)Team.TEAM_DE.SPECIAL_FORCES)
                    {
                        // The server's own NetPlayer is passed as the sender, and the touching
                        // player's uid is passed as the argument.
                        Game.instance.gameMode.S_handleMsg(NetPlayer.myNetPlayer, "overDroppedBomb", player.profile.uid, string.Empty, string.Empty);
                    }
                }
            }
        }

        void OnGUI()
        {
            if (NetPlayer.myNetPlayer.spectator
                    || NetPlayer.myNetPlayer.team == (int)Team.TEAM_DE.SPECIAL_FORCES)
            {
                Vector3 screenCoords = Camera.main.WorldToScreenPoint(this.transform.position);
                // The icon is centered on the bomb's screen point and raised 30 pixels, with y
                // flipped because GUI coordinates grow downward.
                Rect flagRect = new Rect(
                    screenCoords.x - tex_bombIcon.width / 2,
                    Screen.height - screenCoords.y - tex_bombIcon.height / 2 - 30, tex_bombIcon.width,
                    tex_bombIcon.height);

                GUI.DrawTexture(flagRect, tex_bombIcon, ScaleMode.StretchToFill);
            }
        }
    }
}
