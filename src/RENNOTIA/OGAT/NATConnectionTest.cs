/*
 * Runs a NAT connection test and polls it every frame, storing a readable message and whether to
 * use NAT punchthrough. The component turns itself off once a final result arrives.
 */
using UnityEngine;
using System.Collections;

namespace RENNOTIA.OGAT {
public class NATConnectionTest : MonoBehaviour {
	public bool doneTesting;
	public string testStatus = "Testing network connection capabilities.";
	public string testMessage = "Test in progress";
	
	public ConnectionTesterStatus connectionTestResult = ConnectionTesterStatus.Undetermined;
	
	public bool useNat = true;

	IEnumerator Start()
	{
		// After a two-second delay the forced call starts a fresh test, whose progress the plain
		// calls in Update then read.
		yield return new WaitForSeconds(2);
		Network.TestConnectionNAT(true);
	}

	// Update is called once per frame
	void Update () {
		// doneTesting set during one frame disables the component on the next, which ends the
		// polling.
		if(doneTesting) {
			enabled = false;
			return;
		}

		connectionTestResult = Network.TestConnectionNAT();
		
		switch (connectionTestResult)
		{
		case ConnectionTesterStatus.Error:
			testMessage = "Error";
			Debug.Log("[NAT TEST] " + testMessage);
			useNat = true;
			doneTesting = true;
			break;
			
		// Undetermined and PublicIPIsConnectable don't set doneTesting, so polling goes on until
		// another status comes back.
		case ConnectionTesterStatus.Undetermined:
			testMessage = "Undetermined NAT capabilities";
			break;
			
		case ConnectionTesterStatus.PublicIPIsConnectable:
			testMessage = "Public IP";
			break;
			
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			testMessage = "Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers. Running a server is ill advised as not everyone can connect.";
			Debug.Log("[NAT TEST] " + testMessage);
			useNat = true;
			doneTesting = true;
			break;
			
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			testMessage = "Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers. Running a server is ill advised as not everyone can connect.";
			Debug.Log("[NAT TEST] " + testMessage);
			useNat = true;
			doneTesting = true;
			break;
			
		case ConnectionTesterStatus.NATpunchthroughFullCone:
			testMessage = "NAT punchthrough capable. Can connect to all servers and receive connections from all clients. Enabling NAT punchthrough functionality.";
			Debug.Log("[NAT TEST] " + testMessage);
			useNat = true;
			doneTesting = true;
			break;
			
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
			testMessage = "NAT punchthrough capable. Can connect to all servers and receive connections from all clients. Enabling NAT punchthrough functionality.";
			Debug.Log("[NAT TEST] " + testMessage);
			useNat = true;
			doneTesting = true;
			break;
			
		// An unlisted status still ends the test but leaves useNat at its current value.
		default:
			testMessage = "Unhandled connection status: " + connectionTestResult;
			Debug.LogError("[NAT TEST] unhandled connection status: " + connectionTestResult);
			doneTesting = true;
			break;

		}
	}
}}
