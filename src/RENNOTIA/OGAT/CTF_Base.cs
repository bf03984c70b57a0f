/*
 * On the server, reports a flag carrier reaching their own team's base to the CTF game mode. A
 * player on the actors layer is ignored when their team differs from owner_team. S_playerEnterBase
 * is called only if that player is carrying either flag.
 */
using UnityEngine;
using RENNOTIA;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
    public class CTF_Base : MonoBehaviour
    {
        /// <summary>
        /// This enum is used for owner_team, while player teams are compared against
        /// OGAT.Team.TEAM_CTF values.
        /// </summary>
        public enum Team
        {
            BLUE,
            RED
        }

        public CTF_Base.Team owner_team = Team.BLUE;

        int _actorLayer;

        void Start()
        {
            _actorLayer = LayerMask.NameToLayer("actors");
        }

        void OnTriggerEnter(Collider other)
        {
            if (!Network.isServer)
            {
                return;
            }

            if (other.gameObject.layer == _actorLayer)
            {
                NetPlayer player = other.gameObject.transform.parent.GetComponent<NetPlayer>();
                if (player != null)
                {
                    // A team that differs from the base owner means this is not the player's own
                    // base, so nothing happens.
                    if (player.team == (int)OGAT.Team.TEAM_CTF.RED && owner_team != CTF_Base.Team.RED)
                    {
                        return;
                    }
                    else if (player.team == (int)OGAT.Team.TEAM_CTF.BLUE && owner_team != CTF_Base.Team.BLUE)
                    {
                        return;
                    }

                    Mode_CTF gm = Game.instance.gameMode as Mode_CTF;
                    if(gm.redFlagCarrier == player || gm.blueFlagCarrier == player)
                    {
                        gm.S_playerEnterBase(player);
                    }

                }
            }
        }
    }
}
