/*
 * Shows its message through the drawer while a collider tagged Player is inside the trigger, and
 * hides it when that collider leaves.
 */
using UnityEngine;

public class TutorialMessageTrigger : MonoBehaviour 
{
	public TutorialMessageDrawer messageDrawer;
	public string message = string.Empty;

	void OnTriggerEnter(Collider other)
	{
		if (!other.CompareTag("Player"))
			return;

		messageDrawer.showMessage(message);
	}

	void OnTriggerExit(Collider other)
	{
		if (!other.CompareTag("Player"))
			return;

		messageDrawer.hideMessage();
	}
}
