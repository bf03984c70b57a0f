/*
 * Shows one shared tooltip that follows the mouse. OnEnable registers it as the static instance,
 * ShowTooltip and HideTooltip start the fade animations, and Update repositions it and keeps the
 * text alpha matched to the background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA.UI
{
    public class Tooltip : MonoBehaviour
    {
	    public static Tooltip instance = null;

	    public Text text;
	    RectTransform rt;
	    Image background;

	    // Animations
	    public SubAnimation fadeIn, fadeOut;

	    // On enable
	    void OnEnable () {
			instance = this;
		    rt = GetComponent <RectTransform>();
		    background = GetComponent<Image>();
	    }

	    // Start
	    void Start () {
		    fadeIn.Init(rt);
		    fadeOut.Init(rt);
		    fadeOut.Instant();
	    }

	    public void ShowTooltip(string msg, Vector2 size) {
			rt.sizeDelta = size;
			text.text = msg;
			fadeOut.Instant();
			fadeIn.Start();
	    }
	    public void HideTooltip() {
			fadeIn.Instant();
			fadeOut.Start();
	    }
	    void Update () {
		    Vector2 pos = Input.mousePosition + new Vector3(10, -15, 0);
		    // Keeps the right edge on screen; with a screen width of 1050, a size of 100 and the
		    // mouse at 1000, x goes from 1010 to 950.
		    if (pos.x + rt.sizeDelta.x > Screen.width)
			    pos.x = Screen.width - rt.sizeDelta.x;
		    rt.position = pos;
		    fadeIn.Update();
		    fadeOut.Update();
		    Color c = text.color;
		    c.a = background.color.a;
		    text.color = c;
	    }
    }
}
