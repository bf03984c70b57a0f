/*
 * Declares a component whose only member is a private Socket field.
 */
using UnityEngine;
using System.Net.Sockets;

namespace RENNOTIA.OGAT {
	public class RemoteControl : MonoBehaviour {
		Socket _socket;
	}
}
