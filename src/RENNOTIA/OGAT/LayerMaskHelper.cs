/*
 * Tests whether a layer's bit is set in a LayerMask's bitmask.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public static class LayerMaskHelper
	{
		public static bool ContainsLayer(LayerMask mask, int layer)
		{
			return (mask.value & (1 << layer)) != 0;
		}
	}
}
