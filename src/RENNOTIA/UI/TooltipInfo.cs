/*
 * Forwards pointer enter and exit to the shared Tooltip when a text is set, and on disable hides
 * it if the pointer was still over the element, so the tooltip does not stay visible.
 */
using UnityEngine;
using UnityEngine.UI;
using RENNOTIA.UI;

namespace RENNOTIA.UI
{
    public class TooltipInfo : MonoBehaviour
    {
	    private bool mouseOver = false;
	    public string tooltip = string.Empty;
	    public Vector2 tooltipSize = new Vector2(100, 30);

	    // On disable
	    void OnDisable () {
			if (mouseOver && tooltip != string.Empty)
				Tooltip.instance.HideTooltip();
	    }

	    public void OnPointerEnter() {
		    mouseOver = true;
			if (tooltip != string.Empty)
				Tooltip.instance.ShowTooltip(tooltip, tooltipSize);
	    }
	    public void OnPointerExit() {
		    mouseOver = false;
			if (tooltip != string.Empty)
				Tooltip.instance.HideTooltip();
	    }
    }
}
