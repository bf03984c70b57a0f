/*
 * A hover and click state machine for a UI element. The pointer callbacks only set flags, and
 * Update turns those flags into state changes, starting the matching SubAnimation and waiting for
 * it to finish before moving on. onClicked fires and the click sound plays only from the Hover
 * state.
 */
using UnityEngine;

namespace RENNOTIA.UI
{
public class Button : MonoBehaviour
{
	private bool clicked = false;
	public bool mouseOver = false;

	RectTransform rt;
	public SubAnimation animHoverIn;
	public SubAnimation animHoverOut;
	public SubAnimation animClick;

	State state;

	public UnityEngine.Events.UnityEvent onClicked;

	void OnEnable()
	{
		rt = GetComponent<RectTransform>();
		mouseOver = false;
		clicked = false;
	}

	void Start()
	{
		// Init needs rt, which OnEnable fetches; OnEnable runs before Start.
		animHoverIn.Init(rt);
		animHoverOut.Init(rt);
		animClick.Init(rt);
	}

	public void OnPointerEnter()
	{
		mouseOver = true;
	}

	public void OnPointerExit()
	{
		mouseOver = false;
	}

	public void OnPointerClick()
	{
		clicked = true;
	}

	void Update()
	{
		switch(state)
		{
		case State.Idle:
			if(mouseOver)
			{
				state = State.HoverIn;
				animHoverIn.Start();
			}
			break;

		case State.HoverIn:
			if(!animHoverIn.active)
			{
				state = State.Hover;
			}
			break;

		case State.Hover:
			if(!mouseOver)
			{
				state = State.HoverOut;
				animHoverOut.Start();
				// A click still pending when the pointer leaves is discarded here, so it cannot
				// fire on the next hover.
				clicked = false;
			}
			else if(clicked)
			{
				state = State.Click;
				animClick.Start();
				clicked = false;
				onClicked.Invoke();
				RENNOTIA.OGAT.AudioManager.playClick();
			}
			break;

		case State.Click:
			if(!animClick.active)
			{
				state = State.Hover;
			}
			break;

		case State.HoverOut:
			if(!animHoverOut.active)
			{
				state = State.Idle;
			}
			break;
		}

		// All three animations advance every frame whatever the state; an idle one returns at
		// once.
		animHoverIn.Update();
		animHoverOut.Update();
		animClick.Update();
	}

	public enum State
	{
		Idle,
		HoverIn,
		Hover,
		Click,
		HoverOut
	}
}
}
