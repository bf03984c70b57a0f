using UnityEngine;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT
{
	/// <summary>
	/// A class prefab a player picks in ClassSelection: the modes it is offered in, its skins,
	/// its stats and the weapons and gadgets it spawns with.
	/// </summary>
	public class PlayerClass : MonoBehaviour
	{
		[Header("___Info___")]
		public string className = string.Empty;
		public string[] modes = new string[0];
		public ClassModel[] skins = new ClassModel[0];
		public string requiredAccount = string.Empty;

		[Header("___Stats___")]
		public SafeFloat max_hp = new SafeFloat(100f);
		public SafeFloat maxSpeed = new SafeFloat(5f);
		public SafeFloat backwardSpeed = new SafeFloat(3f);
		public bool walkableWindow;

		[Header("___Equipment___")]
		public PlayerWeapon weapon_primary;
		public PlayerWeapon weapon_secondary;
		public PlayerWeapon gadget1_wpn;
		public PlayerWeapon gadget2_wpn;
		public PlayerWeapon gadget3_wpn;
		public ConsumableType gadget1_cons;
		public ConsumableType gadget2_cons;
		public ConsumableType gadget3_cons;

		public bool isValidForAccount(NetPlayer np)
		{
			return AccountTypes.isCompatible(np.profile.accountType, requiredAccount);
		}
	}
}
