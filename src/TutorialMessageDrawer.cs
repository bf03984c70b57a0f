/*
 * While its object is active, draws a centered 400 by 400 box with the current message; triggers
 * turn it on with showMessage and off with hideMessage.
 */
using UnityEngine;

public class TutorialMessageDrawer : MonoBehaviour 
{
	public GUIStyle style_message;

	[HideInInspector]
	public string txt_message = string.Empty;

	void Start()
	{
		// We are going to activate it from triggerboxes
		gameObject.SetActive(false);
	}

	void OnGUI()
	{
		Rect gui_r = new Rect(0, 0, 400, 400);
		// For example, on a 1280-wide screen, x is (1280 - 400) / 2 = 440.
		gui_r.x = (Screen.width - gui_r.width) / 2;
		gui_r.y = (Screen.height - gui_r.height) / 2;

		GUI.Box(gui_r, string.Empty);
		GUI.Label(gui_r, txt_message, style_message);
	}

	public void showMessage(string txt)
	{
		txt_message = txt;
		gameObject.SetActive(true);
	}

	public void hideMessage()
	{
		txt_message = string.Empty;
		gameObject.SetActive(false);
	}
}
