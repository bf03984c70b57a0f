/*
 * Drives a hoverable toggle button as a small state machine run from Update. Pointer handlers and
 * ActivateToggle/DeactivateToggle only set flags or a state and re-enable the component. Update
 * then moves through Idle, HoverIn, Hover, ToggleIn, Toggled, ToggleOut and HoverOut, starting a
 * SubAnimation as it enters a step and waiting for that animation's active flag to clear. The
 * component disables itself only in resting states with no pending input, so it does no work until
 * the next pointer event.
 */
using RENNOTIA.OGAT;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RENNOTIA.UI
{
    public class ToggleButton : MonoBehaviour
    {
	    // Rect transform
	    private RectTransform rt;

	    // Graphic
	    public Image toggledImage;
	    public Image iconOff;
	    public Image iconOn;

	    // Animations
	    public SubAnimation animHoverIn, animHoverOut, animToggleIn, animToggleOutAlpha;

	    // Booleans
	    public bool mouseOver;
	    /// <summary>
	    /// Starts Idle; Start moves it straight to Toggled when toggled is already set.
	    /// </summary>
	    public State state = State.Idle;
	    public enum State {Idle, HoverIn, Hover, ToggleIn, Toggled, ToggleOut, HoverOut};
	    public UnityEvent OnToggled;

	    // Click Action
	    public bool clicked, toggled = false, canToggleOff = false;

	    // On enable
	    void OnEnable () {
		    // Cached here because Start passes it to every animation's Init.
		    rt = GetComponent<RectTransform>();
	    }

	    // Start
	    void Start () {
		    animHoverIn.Init(rt);
		    animHoverOut.Init(rt);
		    animToggleIn.Init(rt);
		    animToggleOutAlpha.Init(rt);
		    if (toggled) {
			    animToggleIn.Instant();
			    state = State.Toggled;
		    }
		    
	    }

	    public void OnPointerEnter() {
		    mouseOver = true;
		    // Re-enabling is what wakes Update, which switched itself off while idle.
		    enabled = true;
	    }
	    public void OnPointerExit() {
		    mouseOver = false;
		    enabled = true;
	    }
	    public void OnPointerClick() {
		    clicked = true;
		    enabled = true;
	    }

		/// <summary>
		/// A programmatic toggle: unlike a click, it neither invokes OnToggled nor plays the click
		/// sound, and it is ignored when already toggled.
		/// </summary>
		public void ActivateToggle () {
			if (toggled)
				return;
			toggled = true;
			enabled = true;
			state = State.ToggleIn;
			animHoverIn.Instant(); // Snap hover in
			animToggleIn.Start(); // Play toggle in animation
		}

		public void DeactivateToggle () {
			if (!toggled)
				return;
			toggled = false;
			enabled = true;
			state = State.ToggleOut;
			animToggleOutAlpha.Start();
		}
	    
	    void Update () {
		    switch (state) {
			    case State.Idle:
				    if (mouseOver) {
					    state = State.HoverIn;
					    animHoverIn.Start();
				    }
				    else
					    enabled = false;
				    break;
			    case State.HoverIn:
				    if (!animHoverIn.active)
					    state = State.Hover;
				    break;
			    case State.Hover:
				    if (!mouseOver) {
					    state = State.HoverOut;
					    animHoverOut.Start();
				    }
				    else if (clicked) {
					    state = State.ToggleIn;
					    animToggleIn.Start();
					    clicked = false;
					    toggled = true;
					    OnToggled.Invoke();
						AudioManager.playClick();
				    }
					else
						enabled = false;
				    break;
			    case State.ToggleIn:
				    if (!animToggleIn.active)
					    state = State.Toggled;
				    break;
			    case State.Toggled:
				    // Without canToggleOff, a click here is discarded, since clicked is cleared
				    // below in either case.
				    if (canToggleOff && clicked) {
					    state = State.ToggleOut;
					    toggled = false;
					    animToggleOutAlpha.Start();
					    OnToggled.Invoke();
						AudioManager.playClick();
				    }
					else
						enabled = false;
				    clicked = false;
				    break;
			    case State.ToggleOut:
				    if (!animToggleOutAlpha.active)
					    state = State.Idle;
				    break;
			    case State.HoverOut:
				    if (!animHoverOut.active)
					    state = State.Idle;
				    break;
		    }
		    animHoverIn.Update();
		    animHoverOut.Update();
		    animToggleIn.Update();
		    animToggleOutAlpha.Update();
		    // The icons crossfade with toggledImage's alpha; at alpha 0.25, iconOff gets 0.75 and
		    // iconOn gets 0.25.
		    if (iconOff != null) {
			    Color c = iconOff.color;
			    c.a = 1f - toggledImage.color.a;
			    iconOff.color = c;
		    }
		    if (iconOn != null) {
			    Color c = iconOn.color;
			    c.a = toggledImage.color.a;
			    iconOn.color = c;
		    }
	    }
    }
}
