/*
 * Data component with inspector-set output and required consumables, weapons and magazines, plus
 * an English name string.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class CraftingRecipe : MonoBehaviour
	{		
		public ConsumableType outputConsumable;
		public PlayerWeapon outputWeapon;
		public MagazineType outputMagazine;
		
		public ConsumableType[] requiredConsumables;
		public PlayerWeapon[] requiredWeapons;
		public MagazineType[] requiredMagazines;
		
		public string name_en = string.Empty;
	}
}
