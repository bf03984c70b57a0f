/*
 * Makes a group of toggle buttons mutually exclusive: when one reports a toggle, every other
 * member of toggleGroup is deactivated, and two wrappers forward activate and deactivate calls.
 */
using UnityEngine;

public class Example : MonoBehaviour {

	public RENNOTIA.UI.ToggleButton[] toggleGroup;

	public void OnToggled(RENNOTIA.UI.ToggleButton btn)
	{
		Debug.Log("Toggled " + btn.name + "IsToggled: " + btn.toggled);
		foreach(RENNOTIA.UI.ToggleButton tb in toggleGroup)
		{
			if(tb != btn)
			{
				tb.DeactivateToggle();
			}
		}
	}

	public void ActivateToggle(RENNOTIA.UI.ToggleButton toggle)
	{
		toggle.ActivateToggle();
	}

	public void DeactivateToggle(RENNOTIA.UI.ToggleButton toggle)
	{
		toggle.DeactivateToggle();
	}
}
