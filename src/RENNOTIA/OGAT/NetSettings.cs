/*
 * Holds one network environment's endpoints and applies them to the global chat, the master server
 * and the NAT facilitator. It can also fetch player statistics from the chat host over HTTP on
 * port 8880 into numPlayers and the two history lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOTIA.OGAT
{
	[Serializable]
	public class NetSettings
	{
		public string name = string.Empty;

		public string chat_ip = string.Empty;
		public int chat_port = -1;

		public string masterServer_ip = string.Empty;
		public int masterServer_port = -1;

		public string natFacilitator_ip = string.Empty;
		public int natFacilitator_port = -1;

		public int numPlayers = -1;
		public List<int> playersHistory = new List<int>();
		public List<int> inGameHistory = new List<int>();

		/// <summary>
		/// Static, so it names the last applied settings across all instances.
		/// </summary>
		public static string currentSettingsName = string.Empty;

		public void UseSettings()
		{
			currentSettingsName = this.name;
			
			// Chat is reset only when its endpoint changes, but the network is always disconnected
			// before the new master server and NAT endpoints are set and the server list is
			// cleared.
			bool chatChanged = (Game.instance._globalChat.ip != this.chat_ip ||
				Game.instance._globalChat.port != this.chat_port);
			
			if (chatChanged) {
				Game.instance._globalChat.ip = this.chat_ip;
				Game.instance._globalChat.port = this.chat_port;
				Game.instance._globalChat.resetConnection();
			}
			
			Network.Disconnect();
			
			MasterServer.ipAddress = this.masterServer_ip;
			MasterServer.port = this.masterServer_port;
			Network.natFacilitatorIP = this.natFacilitator_ip;
			Network.natFacilitatorPort = this.natFacilitator_port;

			Game.instance.state_serverList.serverList.reset();
		}

		/// <summary>
		/// Runs on the caller's MonoBehaviour, because this class is not one.
		/// </summary>
		public void askServerInfo(MonoBehaviour parent)
		{
			parent.StartCoroutine(_askServerInfo());
		}
		
		private IEnumerator _askServerInfo()
		{
			NetSettings ns = this;

			string URL = ns.chat_ip + ":8880";
			WWW www = new WWW(URL);

			yield return www;

			if (www.error != null) {
				Debug.Log("Error contacting chatserver: " + www.error);
			}
			else {
				// The first line is the player count and each later non-blank line holds two
				// space-separated numbers; for example, "42\n10 3\n12 5" gives 42, [10, 12] and
				// [3, 5]. The lists are cleared only when the request succeeds.
				string[] lines = www.text.Split('\n');
				
				ns.numPlayers = int.Parse(lines[0]);
				ns.playersHistory.Clear();
				ns.inGameHistory.Clear();

				for (int i = 1; i < lines.Length; i++) {
					string line = lines[i].Trim();

					if (line == string.Empty) {
						continue;
					}

					string[] tokens = line.Split(' ');
					int players = int.Parse(tokens[0]);
					int inPlay = int.Parse(tokens[1]);

					ns.playersHistory.Add(players);
					ns.inGameHistory.Add(inPlay);
				}
			}
		}
	}
}
