/*
 * Spawns a throwable weapon's prefab over the network at the owner's actor and runs Granade.launch
 * as a coroutine on this manager, while other weapon types only log an error. It then tags the
 * projectile with the owner's weapon index and reports the throw.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace RENNOTIA.OGAT 
{
	public class GranadeManager : MonoBehaviour {


		public void launch(NetPlayer owner, Vector3 dir, PlayerWeapon wpn) {
			
			if(wpn.weaponType != PlayerWeapon.WeaponType.THROWABLE) {
				Debug.LogError("Weapon is not throwable!");
				return;
			}

			Transform t = Network.Instantiate(wpn.instanceObj,
			                                  owner.actor.transform.position,  
			                                  Quaternion.identity, 0) as Transform;

			Granade g = t.GetComponent<Granade>();
			StartCoroutine(g.launch(dir, owner));
			
			g.weaponIndex = owner.weaponIndex;
			
			Server.sendGameMsgToServer(owner, "_throw", owner.weaponIndex.ToString(), "", "");
		}
	}
}
