/*
 * Each frame, enables the shield collider only while the owning player holds a shield-type weapon
 * and has hp above zero.
 */
using UnityEngine;
using RENNOTIA.Util;
using RENNOTIA.OGAT;

namespace RENNOTIA.OGAT
{
  public class Shield : MonoBehaviour 
  {
    public NetPlayer netPlayer;
  
    void OnEnable() 
    {
    }

    void Update()
    {
      if (netPlayer == null) 
      {
        // The owner is found lazily, two levels up the hierarchy.
        netPlayer = transform.parent.parent.GetComponent<NetPlayer>();
      }
      Weapon w = netPlayer.weapon;
      if (w != null) 
      {
        collider.enabled = (w.settings.weaponType == PlayerWeapon.WeaponType.SHIELD && netPlayer.hp > 0);
      } 
      else 
      {
        collider.enabled = false;
      }
    }
  }
}
