/*
 * When an actor touches this collider, every enabled collider under its player is set to pass
 * through it if the player's team equals validTeam, and to collide with it otherwise.
 */
using RENNOTIA.Util;
using UnityEngine;

namespace RENNOTIA.OGAT
{	
  public class TeamOnlyCollider : MonoBehaviour 
  {
    public int validTeam = -1;
    
    private void OnCollisionEnter(Collision coll) 
    {
      Actor act = coll.gameObject.GetComponent<Actor>();
      if (act != null) 
      {
        Collider[] cols = act.netPlayer.GetComponentsInChildren<Collider>();
        foreach (Collider c in cols) 
        {
          if (c.enabled) 
          {
            Physics.IgnoreCollision(collider, c, act.netPlayer.team == validTeam ? true : false);
          }
        }
      }
    }
  }
}
