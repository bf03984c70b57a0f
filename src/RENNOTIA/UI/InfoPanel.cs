/*
 * Click handlers for the panel's two buttons; each only writes a log line.
 */
using UnityEngine;

namespace RENNOTIA.UI
{
public class InfoPanel : MonoBehaviour {

	public void OnDontShowAgainClicked()
	{
		Debug.Log("Don't show again");
	}

	public void OnCloseClicked()
	{
		Debug.Log("Close");
	}
}
}
