// Stand-in for the engine's NetworkView component and its id types (NetworkViewID, NetworkPlayer, NetworkMessageInfo).
using System;

namespace UnityEngine
{
	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }

	public struct NetworkPlayer
	{
		internal int index;

		internal NetworkPlayer(int index) { this.index = index; }

		public string ipAddress { get { return NetCore.PlayerAddress(index); } }
		public int port { get { return NetCore.PlayerPort(index); } }
		/// <summary>
		/// guid is just the player index as text here, not the unique identifier string Unity
		/// gives, and externalIP below only repeats ipAddress instead of the address seen from
		/// outside the player's NAT.
		/// </summary>
		public string guid { get { return index.ToString(); } }
		public string externalIP { get { return ipAddress; } }

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
		public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other).index == index; }
		public override int GetHashCode() { return index.GetHashCode(); }
		public override string ToString() { return index.ToString(); }
	}

	public struct NetworkViewID
	{
		internal int id;

		// Ids are allocated in ranges per peer: the peer with player index p hands out p*IdRange+1 .. p*IdRange+IdRange-1.
		internal const int IdRange = 100000;

		internal NetworkViewID(int id) { this.id = id; }

		public static NetworkViewID unassigned { get { return new NetworkViewID(0); } }
		// Scene views (negative ids) belong to the server.
		public NetworkPlayer owner { get { return new NetworkPlayer(id < 0 ? 0 : id / IdRange); } }
		public bool isMine { get { return id != 0 && owner == Network.player; } }

		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override bool Equals(object other) { return other is NetworkViewID && ((NetworkViewID)other).id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
		public override string ToString() { return "ViewID " + id; }
	}

	public struct NetworkMessageInfo
	{
		internal NetworkPlayer _sender;
		internal double _timestamp;
		internal NetworkView _view;

		public NetworkPlayer sender { get { return _sender; } }
		public double timestamp { get { return _timestamp; } }
		public NetworkView networkView { get { return _view; } }
	}

	public class NetworkView : Behaviour
	{
		internal NetworkViewID _viewID;
		public Component observed;
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		public int group;

		public NetworkViewID viewID
		{
			get { return NetCore.ViewIdOf(this); }
			set { NetCore.SetViewID(this, value); }
		}

		public NetworkPlayer owner { get { return viewID.owner; } }
		public bool isMine { get { return viewID.isMine; } }

		public void RPC(string name, RPCMode mode, params object[] args) { NetCore.SendRPC(this, name, mode, args); }
		public void RPC(string name, NetworkPlayer target, params object[] args) { NetCore.SendRPC(this, name, target, args); }
	}
}
