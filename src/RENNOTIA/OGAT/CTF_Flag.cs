/*
 * A capture-the-flag flag that remembers where it started, asks the server to let the local player
 * take it on touch, and draws an icon over it. Touches by the flag's own team are ignored. Only
 * the local player's own touch sends _takeFlag with this flag's UID, so each client reports only
 * itself.
 */
using UnityEngine;
using RENNOTIA;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
    public class CTF_Flag : MonoBehaviour
    {
        public enum Team
        {
            BLUE,
            RED
        }

        public Team owner_team = Team.BLUE;

        int _actorLayer;
        public Texture2D icon2D;
        public string UID = string.Empty;

        [HideInInspector]
        public Vector3 startPosition = Vector3.zero;

        void Start()
        {
            startPosition = this.transform.position;
            _actorLayer = LayerMask.NameToLayer("actors");
        }

        public void resetToStartPos()
        {
            this.transform.position = startPosition;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == _actorLayer)
            {
                NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
                if (player != null)
                {
                    // Players of the owning team do nothing here.
                    if (player.team == (int)OGAT.Team.TEAM_CTF.BLUE && owner_team == CTF_Flag.Team.BLUE)
                    {
                        return;
                    }
                    else if (player.team == (int)OGAT.Team.TEAM_CTF.RED && owner_team == CTF_Flag.Team.RED)
                    {
                        return;
                    }
                    // Other players' touches are left to their own clients.
                    if (player == NetPlayer.myNetPlayer)
                    {
                        Server.sendGameMsgToServer(NetPlayer.myNetPlayer, "_takeFlag", UID);
                    }
                }
            }
        }

        void OnGUI()
        {
            // Nothing is drawn while Config.dedicated_server_active is set.
            if (Config.dedicated_server_active) return;

            // Spectators and the opposing team see the icon, and the owning team does not.
            if (NetPlayer.myNetPlayer.spectator
                || (owner_team == Team.BLUE && NetPlayer.myNetPlayer.team == (int)OGAT.Team.TEAM_CTF.RED)
                || (owner_team == CTF_Flag.Team.RED && NetPlayer.myNetPlayer.team == (int)OGAT.Team.TEAM_CTF.BLUE))
            {
                Vector3 screenCoords = Camera.main.WorldToScreenPoint(this.transform.position);
                // The icon is centered on the flag's screen point and raised 30 pixels, with y
                // flipped from screen to GUI coordinates.
                Rect flagRect = new Rect(
                                                screenCoords.x - icon2D.width / 2,
                                                Screen.height - screenCoords.y - icon2D.height/ 2 - 30, icon2D.width,
                                                icon2D.height);

                GUI.DrawTexture(flagRect, icon2D, ScaleMode.StretchToFill);
            }
        }
    }
}
