/*
 * Opens and closes a UI panel. SetOpen or ToggleOpen record the wanted state and wake the
 * component. Update then runs the hover-in or hover-out animation until the shown state matches,
 * and disables itself until the next call.
 */
using UnityEngine;

namespace RENNOTIA.UI
{
public class Panel : MonoBehaviour
{
	public RectTransform rt;
	public SubAnimation animHoverIn;
	public SubAnimation animHoverOut;

	public State state;
	public bool opened = false;

	void Start()
	{
		animHoverIn.Init(rt);
		animHoverOut.Init(rt);
	}

	public void SetOpen(bool open)
	{
		enabled = true;
		opened = open;
	}

	public void ToggleOpen()
	{
		enabled = true;
		opened = !opened;
	}

	void Update()
	{
		switch(state)
		{
		case State.Idle:
			if(opened)
			{
				state = State.HoverIn;
				animHoverIn.Start();
			}
			break;

		case State.HoverIn:
			if(!animHoverIn.active)
			{
				// If the panel is closed while opening, the close animation starts as soon as the
				// open animation ends; HoverOut does the same in reverse.
				if(opened)
				{
					state = State.Hover;
					// Disabling stops Update, and state stays Hover until SetOpen or ToggleOpen
					// re-enables the component.
					enabled = false;
				}
				else
				{
					Debug.Log("Chiudo subito");
					state = State.HoverOut;
					animHoverOut.Start();
				}
			}
			break;

		case State.Hover:
			if(!opened)
			{
				state = State.HoverOut;
				animHoverOut.Start();
			}
			break;

		case State.HoverOut:
			if(!animHoverOut.active)
			{
				if(!opened)
				{
					state = State.Idle;
					enabled = false;
				}
				else
				{
					Debug.Log("Apro subito");
					state = State.HoverIn;
					animHoverIn.Start();
				}
			}
			break;
		}

		animHoverIn.Update();
		animHoverOut.Update();
	}

	public enum State
	{
		Idle,
		HoverIn,
		Hover,
		HoverOut
	}
}
}
