/*
 * Stores a string ID that arrives by RPC and logs each arrival.
 */
using UnityEngine;

public class NetIDSetter : MonoBehaviour {
	public string netID = string.Empty;

	[RPC]
	void setID(string newID) {
		Debug.Log("Arriva l'id: " + newID);
		netID = newID;
	}
}
