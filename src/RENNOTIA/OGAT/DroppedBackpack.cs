/*
 * Component that only holds a reference to an InventoryBag.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class DroppedBackpack : MonoBehaviour
	{
		public InventoryBag bag;
	}
}
