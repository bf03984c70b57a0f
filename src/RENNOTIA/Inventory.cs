/*
 * Defines serializable inventory items and two containers that hold them: a weight-limited bag and
 * a loadout. Each item wraps a settings asset, and weapons and magazines also carry a round count;
 * items sort by their English name. InventoryBag turns its contents into a pipe-separated string
 * in save and rebuilds them in load, loading each asset through loadFromResources. It also sums
 * weight so checkFull can refuse items. Equip holds two weapon slots and three gadget slots, each
 * gadget slot holding either a weapon or a consumable, and can hand replaced items back to a bag.
 */
using UnityEngine;
using System.Collections.Generic;

using RENNOTIA.OGATMOD;
using RENNOTIA.Util;

namespace RENNOTIA
{
	namespace OGAT
	{
		[System.Serializable]
		public class Resource : System.IComparable
		{
			public ResourceType settings;
			
			public Resource (Resource r)
			{
				settings = r.settings;
			}
			public Resource(ResourceType rType)
			{
				settings = rType;
			}
			public override string ToString()
			{
				if (settings == null)
					return "NULL";
				return string.Format("{0}", settings.name_en);
			}
			/// <summary>
			/// Returns 0 only for the same instance, as Equals is not overridden, and otherwise
			/// orders by name_en; settings must be set on both sides, as it is read without a
			/// check.
			/// </summary>
			public int CompareTo(object obj)
			{
				var c = (Resource)obj;
				if (this.Equals(c))
					return 0;
				
				int ret = settings.name_en.CompareTo(c.settings.name_en);
				return ret;
			}
		}
		[System.Serializable]
		public class Magazine : System.IComparable
		{
			public MagazineType settings;
			public SafeInt numBullets = new SafeInt(0);
			
			public Magazine (Magazine m)
			{
				settings = m.settings;
				// Only the count is copied into this instance's own SafeInt, so the copy and the
				// original don't share a counter.
				numBullets.val = m.numBullets.val;
			}
			public Magazine(MagazineType mType)
			{
				settings = mType;
			}
			public override string ToString()
			{
				if (settings == null)
					return "NULL";
				return string.Format("{0} ({1})", settings.name_en, numBullets.val);
			}
			public int CompareTo(object obj)
			{
				var c = (Magazine)obj;
				if (this.Equals(c))
					return 0;
				
				int ret = settings.name_en.CompareTo(c.settings.name_en);
				return ret;
			}
		}
		[System.Serializable]
		public class Weapon : System.IComparable
		{
			[Header("___Weapon")]
			public PlayerWeapon settings;
			public SafeInt bulletsLeft = new SafeInt(0);
			[HideInInspector]
			public SafeFloat lastShotTime = new SafeFloat(0f);
			
			public Weapon () {
			}
			public Weapon (Weapon orig) {
				settings = orig.settings;
				bulletsLeft.val = orig.bulletsLeft.val;
			}
			public Weapon(PlayerWeapon pw) {
				settings = pw;
			}
			public override string ToString()
			{
				if (settings == null)
					return "NULL";
				// Only guns, rifles and throwables show a count, e.g. "Pistol (7)"; other weapons
				// show just the name.
				if (settings.weaponType == PlayerWeapon.WeaponType.GUN ||
				    settings.weaponType == PlayerWeapon.WeaponType.RIFLE ||
				    settings.weaponType == PlayerWeapon.WeaponType.THROWABLE) {
					return string.Format("{0} ({1})", settings.name_en, bulletsLeft.val);
				} else {
					return string.Format("{0}", settings.name_en);
				}
			}
			public void fullMagazine()
			{
				if (settings.magazineType == null) {
					// basic weapons don't have magazines
					bulletsLeft.val = 1;
				} else {
					// Otherwise a full load is the magazine type's capacity.
					bulletsLeft.val = settings.magazineType.maxNumBullets;
				}
			}
			public int CompareTo(object obj)
			{
				var c = (Weapon)obj;
				if (this.Equals(c))
					return 0;
				
				// Weapons without settings sort after those with them.
				if (c.settings == null)
					return -1;
				if (settings == null)
					return 1;
				int ret = settings.name_en.CompareTo(c.settings.name_en);
				return ret;
			}
		}
		[System.Serializable]
		public class Consumable : System.IComparable
		{
			public ConsumableType settings;
			
			public Consumable () {
			}
			public Consumable (Consumable orig) {
				settings = orig.settings;
			}
			public Consumable (ConsumableType ct) {
				settings = ct;
			}
			public override string ToString()
			{
				if (settings == null)
					return "NULL";
				return string.Format("{0}", settings.name_en);
			}
			public int CompareTo(object obj)
			{
				var c = (Consumable)obj;
				if (this.Equals(c))
					return 0;
				
				// Same order as Weapon: entries without settings go last.
				if (settings == null)
					return 1;
				if (c.settings == null)
					return -1;
				int ret = settings.name_en.CompareTo(c.settings.name_en);
				return ret;
			}
		}
		
		[System.Serializable]
		public class InventoryBag
		{
			public string name = string.Empty;
			public float maxWeight = 10f;
			
			public List<Weapon> weapons = new List<Weapon>();
			public List<Consumable> consumables = new List<Consumable>();
			public List<Magazine> magazines = new List<Magazine>();
			public List<Resource> resources = new List<Resource>();
			
			public InventoryBag () {
			}
			/// <summary>
			/// Builds a new item object per entry, so editing counts in the copy leaves the
			/// original untouched.
			/// </summary>
			public InventoryBag(InventoryBag orig)
			{
				name = orig.name;
				maxWeight = orig.maxWeight;
				clear();

				foreach (Weapon w in orig.weapons) {
					weapons.Add(new Weapon(w));
				}
				// all the same, no deep copy needed
				foreach (Consumable c in orig.consumables) {
					consumables.Add(new Consumable(c));
				}
				foreach (Magazine m in orig.magazines) {
					Magazine newM = new Magazine(m);
					// set magazines to full by default
					//	for things like buying starting magazines
					newM.numBullets.val = newM.settings.maxNumBullets;
					magazines.Add(newM);
				}
				foreach (Resource r in orig.resources) {
					// all the same, no deep copy needed
					resources.Add(new Resource(r));
				}
			}
			
			public void clear ()
			{
				weapons.Clear();
				consumables.Clear();
				magazines.Clear();
				resources.Clear();
			}
			/// <summary>
			/// Sums settings weight over all four lists, skipping null entries and entries with no
			/// settings.
			/// </summary>
			public float totalWeight
			{
				get {
					float ret = 0f;
					for (int i = 0 ; i < weapons.Count ; i++) {
						if (weapons[i] == null || weapons[i].settings == null)
							continue;
						// A throwable counts once per remaining item: weight 0.5 with 4 left adds
						// 2.0.
						if (weapons[i].settings.weaponType == PlayerWeapon.WeaponType.THROWABLE) {
							ret += weapons[i].settings.weight * weapons[i].bulletsLeft.val;
						} else {
							ret += weapons[i].settings.weight;
						}
					}
					for (int i = 0 ; i < consumables.Count ; i++) {
						if (consumables[i] == null || consumables[i].settings == null)
							continue;
						ret += consumables[i].settings.weight;
					}
					for (int i = 0 ; i < magazines.Count ; i++) {
						if (magazines[i] == null || magazines[i].settings == null)
							continue;
						ret += magazines[i].settings.weight;
					}
					for (int i = 0 ; i < resources.Count ; i++) {
						if (resources[i] == null || resources[i].settings == null)
							continue;
						ret += resources[i].settings.weight;
					}
					return ret;
				}
			}
			/// <summary>
			/// Expects the bag name first, then sections each opened by a marker part W, C, F, M or
			/// R followed by its items, e.g. "Bag|W|Knife,1|R|Wood|". Empty parts, such as the one
			/// after a trailing pipe, are skipped.
			/// </summary>
			public void load(string data)
			{
				clear();
				
				string[] parts = data.Split('|');
				name = parts[0];

				string type = string.Empty;
				for (int i = 1 ; i < parts.Length ; i++) {
					string p = parts[i];
					if (p == string.Empty)
						continue;
					
					// (SET NEXT TYPE)
					if (p == "W") {
						type = "W";
					} else if (p == "C") {
						type = "C";
					} else if (p == "F") {
						type = "F";
					} else if (p == "M") {
						type = "M";
					} else if (p == "R") {
						type = "R";
					} else {
						// The marker letter is put before the item name to form the asset name, so
						// Knife under W loads WKnife; W and M parts must carry an integer count
						// after a comma or int.Parse throws.
						var itemName = p.Split(',')[0];
						// (EXISTING ITEM)
						if (type == "C") {
							ConsumableType c = ConsumableType.loadFromResources(type + itemName);
							consumables.Add(new Consumable(c));
						} else if (type == "F") {
							ConsumableType f = ConsumableType.loadFromResources(type + itemName);
							consumables.Add(new Consumable(f));
						} else if (type == "W") {
							PlayerWeapon w = PlayerWeapon.loadFromResources(type + itemName);
							Weapon wpn = new Weapon(w);
							wpn.bulletsLeft.val = int.Parse(p.Split(',')[1]);
							weapons.Add(wpn);
						} else if (type == "M") {
							MagazineType m = MagazineType.loadFromResources(type + itemName);
							Magazine mag = new Magazine(m);
							mag.numBullets.val = int.Parse(p.Split(',')[1]);
							magazines.Add(mag);
						} else if (type == "R") {
							ResourceType r = ResourceType.loadFromResources(type + itemName);
							Resource res = new Resource(r);
							resources.Add(res);
						} else {
							// An item that comes before any marker is logged and dropped.
							Debug.LogError("Inventory item not found: "+itemName);
						}
					}
				}
			}
			/// <summary>
			/// Writes the name, then each nonempty section as a marker and its items, every part
			/// ending in a pipe; the lists are sorted in place first, so the bag's order changes.
			/// </summary>
			public string save()
			{
				string ret = name+"|";
				if (weapons.Count != 0) {
					ret += "W|";
					weapons.Sort();
					foreach (Weapon wpn in weapons) {
						if (wpn.settings == null) {
							continue;
						}
						// Each weapon is written as its item ID and remaining count; weapons
						// without settings are left out.
						ret += OGATMOD.GameMode.getItemID(wpn.settings.name, false) + "," + wpn.bulletsLeft.val + "|";
					}
				}
				if (magazines.Count != 0) {
					ret += "M|";
					magazines.Sort();
					foreach (Magazine mag in magazines) {
						ret += OGATMOD.GameMode.getItemID(mag.settings.name, false) + "," + mag.numBullets.val;
						ret += "|";
					}
				}
				if (consumables.Count != 0) {
					ret += "C|";
					consumables.Sort();
					// Consumables whose name starts with F are written under F, the rest
					// under C.
					foreach (Consumable c in consumables) {
						if (c.settings == null || c.settings.name.StartsWith("F")) {
							continue;
						}
						ret += OGATMOD.GameMode.getItemID(c.settings.name, false)+"|";
					}
					// The F marker is written whenever there are consumables, even if none of them
					// starts with F.
					ret += "F|";
					foreach (Consumable c in consumables) {
						if (c.settings == null || !c.settings.name.StartsWith("F")) {
							continue;
						}
						ret += OGATMOD.GameMode.getItemID(c.settings.name, false)+"|";
					}
				}
				if (resources.Count != 0) {
					ret += "R|";
					resources.Sort();
					foreach (Resource r in resources) {
						if (r.settings == null) {
							continue;
						}
						ret += OGATMOD.GameMode.getItemID(r.settings.name, false) + "|";
					}
				}
				return ret;
			}
			
			/// <summary>
			/// Returns true only when the new total would exceed maxWeight; reaching it exactly is
			/// allowed, e.g. 9.5 + 0.5 against 10 returns false.
			/// </summary>
			public bool checkFull(float newItemWeight)
			{
				float total = totalWeight + newItemWeight;
				if (total > maxWeight) {
					return true;
				}
				return false;
			}
		}
		
		// for loadouts
		[System.Serializable]
		public class Equip
		{
			public Weapon weapon_primary;
			public Weapon weapon_secondary;
			/// <summary>
			/// Index i of gadget_cons and gadget_wpn form one slot; the setGadget overloads keep at
			/// most one of the pair set.
			/// </summary>
			public Consumable[] gadget_cons  = new Consumable[3];
			public Weapon[] gadget_wpn  = new Weapon[3];
			
			public Equip () {
			}
			public void clear () {
				weapon_primary = null;
				weapon_secondary = null;
				System.Array.Clear(gadget_cons, 0, gadget_cons.Length);
				System.Array.Clear(gadget_wpn, 0, gadget_wpn.Length);
			}
			/// <summary>
			/// With a bag, the replaced primary goes into its weapons if it has settings; with
			/// null, it is simply dropped.
			/// </summary>
			public void setPrimaryWeapon (Weapon wpn, InventoryBag oldGadgetBag) {
				Weapon prevWpn = null;
				if (oldGadgetBag != null) {
					prevWpn = weapon_primary;
				}
				weapon_primary = wpn;
				
				if (prevWpn != null && prevWpn.settings != null) {
					oldGadgetBag.weapons.Add(prevWpn);
				}
			}
			public void setSecondaryWeapon (Weapon wpn, InventoryBag oldGadgetBag) {
				Weapon prevWpn = null;
				if (oldGadgetBag != null) {
					prevWpn = weapon_secondary;
				}
				weapon_secondary = wpn;
				
				if (prevWpn != null && prevWpn.settings != null)  {
					oldGadgetBag.weapons.Add(prevWpn);
				}
			}
			/// <summary>
			/// index must be 0 to 2. The slot's previous weapon and consumable both go back to the
			/// bag when one is given; the consumable half is cleared.
			/// </summary>
			public void setGadget (int index, Weapon wpn, InventoryBag oldGadgetBag) {
				Weapon prevWpn = null;
				Consumable prevCon = null;
				if (oldGadgetBag != null) {
					prevWpn = gadget_wpn[index];
					prevCon = gadget_cons[index];
				}
				gadget_wpn[index] = wpn;
				gadget_cons[index] = null;
				
				if (prevWpn != null) {
					oldGadgetBag.weapons.Add(prevWpn);
				}
				if (prevCon != null) {
					oldGadgetBag.consumables.Add(prevCon);
				}
			}
			/// <summary>
			/// Never returns the replaced items anywhere; passing null empties the slot.
			/// </summary>
			public void setGadget (int index, Consumable cons) {
				gadget_wpn[index] = null;
				gadget_cons[index] = cons;
			}
			/// <summary>
			/// Expects at least five pipe-separated parts: primary, secondary and three gadgets,
			/// empty for an empty slot. Weapon parts are "name,count" and the name is used as the
			/// asset name as it stands, with no marker prefix added.
			/// </summary>
			public void load (string data) {
				string[] parts = data.Split('|');
				if (parts[0] == string.Empty) {
					weapon_primary = null;
				} else {
					Weapon w = new Weapon(PlayerWeapon.loadFromResources(parts[0].Split(',')[0]));
					w.bulletsLeft.val = int.Parse(parts[0].Split(',')[1]);
					weapon_primary = w;
				}
				if (parts[1] == string.Empty) {
					weapon_secondary = null;
				} else {
					Weapon w = new Weapon(PlayerWeapon.loadFromResources(parts[1].Split(',')[0]));
					w.bulletsLeft.val = int.Parse(parts[1].Split(',')[1]);
					weapon_secondary = w;
				}
				
				for (int i = 0 ; i < 3;  i++) {
					string p = parts[2+i];
					if (p == string.Empty) {
						// null picks the consumable overload, which clears both halves of the
						// slot.
						setGadget(i, null);
					} else {
						if (p.StartsWith("W")) {
							var itemName = p.Split(',')[0];
							var magAmount = int.Parse(p.Split(',')[1]);
							Weapon w = new Weapon(PlayerWeapon.loadFromResources(itemName));
							w.bulletsLeft.val = magAmount;
							// A null bag means whatever the slot held is discarded rather than
							// returned.
							setGadget(i, w, null);
						}
						if (p.StartsWith("C")) {
							// The whole part, C included, is the asset name, and consumables carry
							// no count; a part starting with neither W nor C leaves the slot as it
							// was.
							ConsumableType c = ConsumableType.loadFromResources(p);
							setGadget(i, new Consumable(c));
						}
					}
				}
			}
		}
	}
}
