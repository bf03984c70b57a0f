/*
 * Logs the force of a broken joint and detaches this object from its parent.
 */
using UnityEngine;

public class BreakableCarPart : MonoBehaviour {

	void OnJointBreak(float breakForce)
	{
		Debug.Log("A joint has just been broken!, force: " + breakForce);
		transform.parent = null;
	}
}
