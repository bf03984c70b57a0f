/*
 * Turns the flashlight off while this object's trigger overlaps any non-trigger collider on the
 * active layers. Overlaps are counted, so the light returns only when the last one leaves.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class FlashlightWallAvoider : MonoBehaviour
	{
		public Light flashlight;

		public LayerMask activeLayers;

		public int nTrigger;

		private void OnEnable()
		{
			// Restarts the count from zero so earlier overlaps don't keep the light off.
			this.nTrigger = 0;
			this.updatePos();
		}

		private void OnLevelWasLoaded(int nLevel)
		{
			this.nTrigger = 0;
			this.updatePos();
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.isTrigger)
			{
				return;
			}
			if (!LayerMaskHelper.ContainsLayer(this.activeLayers, other.gameObject.layer))
			{
				return;
			}
			this.nTrigger++;
			this.updatePos();
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.isTrigger)
			{
				return;
			}
			if (!LayerMaskHelper.ContainsLayer(this.activeLayers, other.gameObject.layer))
			{
				return;
			}
			this.nTrigger--;
			this.updatePos();
		}

		private void updatePos()
		{
			// Clamped at zero so an unmatched exit can't drive the count negative.
			this.nTrigger = Mathf.Max(0, this.nTrigger);
			if (this.nTrigger > 0)
			{
				this.flashlight.enabled = false;
			}
			else
			{
				this.flashlight.enabled = true;
			}
		}
	}
}
